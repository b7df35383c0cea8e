// Stand-in for Il2CppInterop, the bridge BepInEx uses to reach the game's IL2CPP objects: here
// every object is a plain managed one, so a cast is a managed cast.
using System.Collections;
using System.Collections.Generic;

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        /// <summary>
        /// The object as T, or null when it is of another type.
        /// </summary>
        public T TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    /// <summary>
    /// An array the game hands out; it converts to a managed array.
    /// </summary>
    public class Il2CppArrayBase<T> : IEnumerable<T>
    {
        private readonly T[] _items;

        public Il2CppArrayBase(T[] items) { _items = items; }

        public int Length => _items.Length;

        public T this[int index] => _items[index];

        public static implicit operator T[](Il2CppArrayBase<T> array) => array?._items;

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }
}
