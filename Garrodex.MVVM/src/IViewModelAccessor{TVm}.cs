/*
 * Generic accessor that narrows Current to TVm, makes it settable, and reports property changes.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Garrodex.MVVM
{
    public interface IViewModelAccessor<TVm> : IViewModelAccessor,
        INotifyPropertyChanged where TVm : IViewModel
    {
        /// <summary>
        /// Hides the read-only base Current, so implementers supply both the typed and untyped
        /// getters.
        /// </summary>
        new TVm Current { get; set; }

        void AttachCurrent(Expression<Func<TVm>> accessorExpression);
    }
}
