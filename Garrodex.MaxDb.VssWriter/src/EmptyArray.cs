/*
 * Caches one shared empty array per element type, taken from Array.Empty.
 */
using System;

internal static class EmptyArray<T>
{
    public static readonly T[] Empty = Array.Empty<T>();
}
