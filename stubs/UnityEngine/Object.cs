// Stand-in for the Unity engine's object model (Object, Component, Behaviour, MonoBehaviour,
// GameObject): only the members that the game calls, with Unity's null comparison, Instantiate's
// copy and Destroy. It is not the engine; Engine.cs runs its frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;
        internal bool destroyed;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        /// <summary>
        /// Copies the whole hierarchy of a GameObject (or of a component's GameObject) into the
        /// scene. Fields that point into the copied hierarchy point at the copy; assets stay shared.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            Component component = original as Component;
            GameObject source = component != null ? component.gameObject : (GameObject)(Object)original;
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<Component> copies = new List<Component>();
            GameObject copy = Copy(source, null, map, copies);
            copy.name = source.name + "(Clone)";
            foreach (Component c in copies)
            {
                MoveReferences(c, map);
            }
            Engine.Wake(copy);
            return (T)map[original];
        }

        private static GameObject Copy(GameObject source, Transform parent, Dictionary<object, object> map, List<Component> copies)
        {
            GameObject copy = new GameObject(source.name);
            copy.isStatic = source.isStatic;
            copy.active = source.active;
            copy.transform.Attach(parent);
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components)
            {
                if (c is Transform)
                {
                    continue;
                }
                // MemberwiseClone copies every field, private and non-serialized ones included.
                // Unity's Instantiate copies only serialized fields, so private fields without
                // SerializeField start from their initializers on a Unity clone but keep the
                // original's values here.
                Component cc = (Component)c.MemberwiseClone();
                cc.awoken = false;
                cc.started = false;
                copy.Add(cc);
                map[c] = cc;
                copies.Add(cc);
            }
            foreach (Transform child in source.transform.children)
            {
                Copy(child.gameObject, copy.transform, map, copies);
            }
            return copy;
        }

        private static void MoveReferences(Component copy, Dictionary<object, object> map)
        {
            for (Type t = copy.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(copy);
                    if (value is IList && field.FieldType.IsGenericType)
                    {
                        IList list = (IList)Activator.CreateInstance(field.FieldType);
                        foreach (object item in (IList)value)
                        {
                            list.Add(Moved(item, map));
                        }
                        value = list;
                    }
                    field.SetValue(copy, Moved(value, map));
                }
            }
            copy.Copied();
        }

        private static object Moved(object value, Dictionary<object, object> map)
        {
            object moved;
            if (value != null && map.TryGetValue(value, out moved))
            {
                return moved;
            }
            return value;
        }

        /// <summary>
        /// Destroys a GameObject with its children at once, or removes a component.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null)
            {
                return;
            }
            GameObject go = obj as GameObject;
            if (go != null)
            {
                Engine.Destroy(go);
                return;
            }
            Component component = (Component)obj;
            // The component is removed and compares equal to null at once. Unity marks it and
            // destroys it only after the current frame's updates.
            component.destroyed = true;
            component.gameObject.components.Remove(component);
        }

        /// <summary>
        /// The cast throws for a component, while Unity also accepts a component and keeps its
        /// GameObject. This stub also keeps a child object without checking that it is a root, a
        /// check that Unity makes.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            ((GameObject)target).kept = true;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aIsNull = ReferenceEquals(a, null) || a.destroyed;
            bool bIsNull = ReferenceEquals(b, null) || b.destroyed;
            if (aIsNull || bIsNull)
            {
                return aIsNull && bIsNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object obj)
        {
            return obj != null;
        }
    }

    public class Component : Object
    {
        internal bool awoken;
        internal bool started;

        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        /// <summary>
        /// Runs once a frame for the components that play something (animations, sounds).
        /// </summary>
        internal virtual void Tick()
        {
        }

        /// <summary>
        /// Runs on a component copied by Instantiate, after its references were moved.
        /// </summary>
        internal virtual void Copied()
        {
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        internal bool kept;
        internal bool asset;
        public bool isStatic;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            Engine.objects.Add(this);
        }

        public Transform transform { get; private set; }

        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        internal GameObject root
        {
            get { return transform.parent == null ? this : transform.parent.gameObject.root; }
        }

        public void SetActive(bool value)
        {
            active = value;
            if (value)
            {
                Engine.Wake(this);
            }
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component
        {
            T component = Activator.CreateInstance<T>();
            Add(component);
            Engine.Wake(this);
            return component;
        }

        internal void Add(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            Engine.components.Add(component);
        }

        /// <summary>
        /// Calls the named method on every behaviour of this object that has it.
        /// </summary>
        public void SendMessage(string methodName)
        {
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList())
            {
                Engine.Call(behaviour, methodName);
            }
        }
    }
}
