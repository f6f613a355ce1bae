/*
 * Tags a command class with one WriterCommands value, fixed at construction and read-only
 * afterwards.
 */
namespace LORSAVIA.MaxDb.Vss
{
    using System;

    /// <summary>
    /// At most one tag per class, and subclasses do not inherit it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class WriterCommandAttribute : Attribute
    {
        public WriterCommandAttribute(WriterCommands writerCommand)
        {
            WriterCommand = writerCommand;
        }

        public WriterCommands WriterCommand { get; }
    }
}
