// Stand-in for the Unity engine: the scene (Object, GameObject, Component, Transform, Camera), written
// from the calls of the library's scripts and of a host. Messages go to the method of that name declared
// on the component's most derived class that has one, public or not, as Unity sends them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        public static implicit operator bool(Object obj)
        {
            // This only tests for null; a destroyed object still converts to true, unlike Unity,
            // where a destroyed object converts to false.
            return obj != null;
        }

        // components of that type on active objects
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in GameObject.s_scene.ToArray())
                if (go.activeInHierarchy)
                    found.AddRange(go.m_components.FindAll(type.IsInstanceOfType));
            return found.ToArray();
        }

        // OnDestroy to the components of the object and of its children, then out of the scene and its parent
        public static void Destroy(GameObject obj)
        {
            foreach (Component comp in obj.GetComponentsInChildren<Component>(true))
                GameObject.SendMessage(comp, "OnDestroy");
            foreach (Transform t in obj.GetComponentsInChildren<Transform>(true))
                GameObject.s_scene.Remove(t.gameObject);
            // Removal from the scene happens immediately here, unlike Unity, which destroys the
            // object at the end of the current frame.
            obj.transform.parent = null;
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_scene = new List<GameObject>();
        internal readonly List<Component> m_components = new List<Component>();
        private bool m_bActive = true;

        /// <summary>
        /// Any string can be set here, unlike Unity, which throws for a tag that is not defined in
        /// the project.
        /// </summary>
        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            m_components.Add(transform);
            s_scene.Add(this);
        }

        public Transform transform { get; private set; }
        public bool activeSelf { get { return m_bActive; } }
        public bool activeInHierarchy
        {
            get { return m_bActive && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }

        // components of an object that becomes active get their Awake then, as a scene load does
        public void SetActive(bool value)
        {
            // Deactivating sends nothing here, unlike Unity, which sends OnDisable.
            m_bActive = value;
            foreach (Component comp in GetComponentsInChildren<Component>(false))
                Wake(comp);
        }

        public T GetComponent<T>() where T : Component
        {
            return (T)m_components.Find(c => c is T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            return transform.GetComponentsInChildren<T>(includeInactive);
        }

        // Awake is sent right away on an active object, else once the object becomes active
        public T AddComponent<T>() where T : Component
        {
            T comp = (T)Activator.CreateInstance(typeof(T), true);
            comp.gameObject = this;
            m_components.Add(comp);
            Wake(comp);
            return comp;
        }

        private static void Wake(Component comp)
        {
            if (comp.m_bAwake || !comp.gameObject.activeInHierarchy)
                return;
            comp.m_bAwake = true;
            // Only Awake is ever sent on creation; unlike Unity, this stub never sends OnEnable or
            // Start.
            SendMessage(comp, "Awake");
        }

        public void SendMessage(string methodName)
        {
            foreach (Component comp in m_components.ToArray())
                SendMessage(comp, methodName);
        }

        internal static void SendMessage(Component comp, string methodName)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type type = comp.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(methodName, flags, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    method.Invoke(comp, BindingFlags.DoNotWrapExceptions, null, null, null);
                    return;
                }
            }
        }
    }

    public class Component : Object
    {
        internal bool m_bAwake;

        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public Renderer renderer { get { return gameObject.renderer; } }
        public Animation animation { get { return GetComponent<Animation>(); } }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        // the components of this object and of everything below it
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            List<T> found = new List<T>();
            if (includeInactive || gameObject.activeInHierarchy)
            {
                foreach (Component comp in gameObject.m_components)
                    if (comp is T)
                        found.Add((T)comp);
                foreach (Transform child in transform)
                    found.AddRange(child.GetComponentsInChildren<T>(includeInactive));
            }
            return found.ToArray();
        }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class ScriptableObject : Object
    {
    }

    public class Transform : Component, IEnumerable
    {
        private Transform m_parent;
        private readonly List<Transform> m_children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 position
        {
            get { return m_parent == null ? localPosition : m_parent.position + localPosition; }
        }
        public int childCount { get { return m_children.Count; } }

        // the parent keeps its children in order
        public Transform parent
        {
            get { return m_parent; }
            set
            {
                if (m_parent != null)
                    m_parent.m_children.Remove(this);
                m_parent = value;
                if (value != null)
                    value.m_children.Add(this);
            }
        }

        public Transform GetChild(int index)
        {
            return m_children[index];
        }

        // "layer/elem": inactive children are reached too
        public Transform Find(string path)
        {
            Transform found = this;
            foreach (string part in path.Split('/'))
            {
                found = found.m_children.Find(child => child.name == part);
                if (found == null)
                    return null;
            }
            return found;
        }

        public Transform FindChild(string name)
        {
            return Find(name);
        }

        public IEnumerator GetEnumerator()
        {
            return m_children.ToArray().GetEnumerator();
        }
    }

    public class Camera : Behaviour
    {
        // the Camera on the first active object tagged MainCamera
        public static Camera main
        {
            get
            {
                GameObject go = GameObject.s_scene.Find(o => o.tag == "MainCamera" && o.activeInHierarchy && o.GetComponent<Camera>() != null);
                return go == null ? null : go.GetComponent<Camera>();
            }
        }
    }
}
