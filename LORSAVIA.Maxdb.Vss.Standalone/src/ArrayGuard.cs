/*
 * Reports whether an array has any elements, and throws ArgumentNullException when the array
 * itself is null.
 */
#region

using JetBrains.Annotations;

#endregion

internal static class ArrayGuard
{
    #region Methods

    internal static bool HasElements<T>([ItemNotNull] T[] array)
    {
        if (array == null)
        {
            throw new System.ArgumentNullException();
        }

        return array.Length != 0;
    }

    #endregion
}
