// Stand-in for UnityEngine.InputSystem.Utilities (Input System): a read-only view of an array.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Utilities
{
    public readonly struct ReadOnlyArray<T> : IReadOnlyList<T>
    {
        private readonly T[] items;

        public ReadOnlyArray(T[] items) => this.items = items ?? Array.Empty<T>();

        public int Count => items?.Length ?? 0;
        /// <summary>
        /// A bad index throws IndexOutOfRangeException here; Input System throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public T this[int index] => items[index];

        public int IndexOf(Predicate<T> predicate) => items == null ? -1 : Array.FindIndex(items, predicate);

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)(items ?? Array.Empty<T>())).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
