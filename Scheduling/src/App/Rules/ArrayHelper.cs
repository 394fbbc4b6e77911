namespace App.Rules
{
    using System;

    internal static class ArrayHelper
    {
        internal static void Append<T>(ref T[] array, T item)
        {
            Array.Resize(ref array, array.Length + 1);
            array[array.Length - 1] = item;
        }

        /// <summary>
        /// Appends to the inner array at index, creating it when it is still null.
        /// </summary>
        internal static void Append<T>(T[][] arrays, int index, T item)
        {
            T[] inner = arrays[index] ?? new T[0];
            Append(ref inner, item);
            arrays[index] = inner;
        }
    }
}
