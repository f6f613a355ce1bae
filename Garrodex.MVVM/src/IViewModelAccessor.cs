/*
 * Declares a non-generic accessor that exposes a current view model and attaches one through an
 * expression.
 */
using System;
using System.Linq.Expressions;

namespace Garrodex.MVVM
{
    public interface IViewModelAccessor
    {
        IViewModel Current { get; }
        void AttachCurrent(Expression<Func<IViewModel>> accessorExpression);

    }
}
