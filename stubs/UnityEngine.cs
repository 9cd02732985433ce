// Plain stand-in for the Unity engine: only the members that the plug-in and its host call.
// GameObjects hold components and children; there is no scene, rendering or inactive state.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        int id = ++nextId;
        public virtual string name { get; set; }

        public int GetInstanceID() { return id; }

        /// <summary>Copies a GameObject with its components and children, as for a prefab.</summary>
        public static GameObject Instantiate(GameObject original)
        {
            // The copy keeps the original's name, unlike Unity, which appends "(Clone)". The
            // copied components get no Awake call here, while Unity runs Awake on them.
            GameObject copy = new GameObject(original.name);
            foreach (Component c in original.components)
            {
                Component cc = (Component)c.MemberwiseClone();
                cc.id = ++nextId;
                cc.gameObject = copy;
                copy.components.Add(cc);
            }
            foreach (GameObject child in original.children) Instantiate(child).SetParent(copy);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
        public T GetComponentInParent<T>() where T : Component { return gameObject.GetComponentInParent<T>(); }
        public T GetComponentInChildren<T>() where T : Component { return gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour { }

    public class Sprite : Object { }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly List<GameObject> children = new List<GameObject>();
        GameObject parent;

        public GameObject(string name) { this.name = name; }

        /// <summary>Makes this object a child of the given one.</summary>
        public void SetParent(GameObject newParent)
        {
            // A previous parent keeps this object in its children here, unlike Unity's
            // Transform.SetParent, which detaches it first.
            parent = newParent;
            newParent.children.Add(this);
        }

        /// <summary>Adds the component and calls its Awake, as the engine does.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            components.Add(c);
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, null);
            return c;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component c in components) if (c is T t) return t;
            return null;
        }

        /// <summary>Itself first, then its parents.</summary>
        public T GetComponentInParent<T>() where T : Component
        {
            for (GameObject go = this; go != null; go = go.parent)
            {
                T t = go.GetComponent<T>();
                if (t != null) return t;
            }
            return null;
        }

        /// <summary>Itself first, then its children.</summary>
        public T GetComponentInChildren<T>() where T : Component
        {
            T[] all = GetComponentsInChildren<T>(false);
            return all.Length > 0 ? all[0] : null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            List<T> found = new List<T>();
            foreach (Component c in components) if (c is T t) found.Add(t);
            foreach (GameObject child in children) found.AddRange(child.GetComponentsInChildren<T>(includeInactive));
            return found.ToArray();
        }
    }
}
