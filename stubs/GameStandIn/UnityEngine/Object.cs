// Stand-in for Unity's UnityEngine core types (the engine the game runs on): objects live in a
// list that scene loads clear, components hang on game objects, and Instantiate copies a whole
// game object with its components.
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
    public enum FindObjectsInactive
    {
        Exclude,
        Include,
    }

    public enum FindObjectsSortMode
    {
        None,
    }

    public class Object : Il2CppSystem.Object
    {
        internal static readonly List<Object> Live = new List<Object>();

        internal bool destroyed;
        internal bool keptOnLoad;

        public string name;

        public Object()
        {
            name = GetType().Name;
            Live.Add(this);
        }

        /// <summary>
        /// Unity's test: false for null and for an object its scene took away.
        /// </summary>
        public static implicit operator bool(Object obj) => obj is not null && !obj.destroyed;

        /// <summary>
        /// As in Unity, an object its scene took away equals null.
        /// </summary>
        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => base.GetHashCode();

        public static T Instantiate<T>(T original) where T : Object => (T)original.Copy();

        public static void DontDestroyOnLoad(Object target)
        {
            target.keptOnLoad = true;
            if (target is Component component)
                component.gameObject.keptOnLoad = true;
        }

        /// <summary>
        /// Takes the object away, a game object with its components.
        /// </summary>
        public static void Destroy(Object obj)
        {
            obj.destroyed = true;
            Live.Remove(obj);
            if (obj is GameObject gameObject)
                gameObject.components.ForEach(Destroy);
        }

        /// <summary>
        /// The live components of type T (subclasses included), active ones only unless
        /// inactive ones are asked for.
        /// </summary>
        public static Il2CppArrayBase<T> FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            var found = Live.OfType<T>().Where(obj => !obj.destroyed);
            if (findObjectsInactive == FindObjectsInactive.Exclude)
                found = found.Where(obj => obj is not Component component || component.gameObject.activeSelf);
            return new Il2CppArrayBase<T>(found.ToArray());
        }

        internal virtual Object Copy()
        {
            var copy = (Object)MemberwiseClone();
            copy.keptOnLoad = false;
            Live.Add(copy);
            return copy;
        }

        /// <summary>
        /// A scene load takes away every object not kept with DontDestroyOnLoad.
        /// </summary>
        internal static void UnloadScene()
        {
            foreach (var obj in Live.Where(obj => !obj.keptOnLoad).ToList())
            {
                obj.destroyed = true;
                Live.Remove(obj);
            }
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject()
        {
            transform = AddComponent<Transform>();
        }

        public GameObject(string name) : this()
        {
            this.name = name;
        }

        public Transform transform { get; private set; }

        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        internal override Object Copy()
        {
            var copy = new GameObject(name) { activeSelf = activeSelf };
            copy.transform.position = transform.position;
            foreach (var component in components.Where(component => component is not Transform))
            {
                var clone = (Component)component.CopyAlone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        internal Object CopyAlone() => base.Copy();

        internal override Object Copy()
        {
            var copy = (GameObject)gameObject.Copy();
            return copy.components[gameObject.components.IndexOf(this)];
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;

        public bool isActiveAndEnabled => enabled && gameObject.activeSelf;
    }

    public class Sprite : Object
    {
    }
}
