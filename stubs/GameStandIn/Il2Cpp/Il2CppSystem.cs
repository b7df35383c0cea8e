// Stand-in for Il2CppSystem, the game's own copy of the .NET base library as IL2CPP exposes it.
using Il2CppInterop.Runtime.InteropTypes;

namespace Il2CppSystem
{
    public class Object : Il2CppObjectBase
    {
        /// <summary>
        /// The object's type as the game sees it (its GetType, renamed by the interop).
        /// </summary>
        public Type GetIl2CppType() => new Type(GetType().Name);
    }

    public class Type
    {
        public Type(string name) { Name = name; }

        public string Name { get; }
    }
}

namespace Il2CppSystem.Collections
{
    /// <summary>
    /// The game's enumerator shape, which its coroutines are driven through.
    /// </summary>
    public interface IEnumerator
    {
        bool MoveNext();

        object Current { get; }
    }
}

namespace Il2CppSystem.Collections.Generic
{
    /// <summary>
    /// The game's list type.
    /// </summary>
    public class List<T> : System.Collections.Generic.List<T>
    {
        public List() { }

        public List(System.Collections.Generic.IEnumerable<T> items) : base(items) { }
    }
}
