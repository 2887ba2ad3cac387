// Stand-in for Unity's UnityEngine: Component (the base of everything attached to a GameObject).
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject { get { return m_gameObject; } }

        public Transform transform { get { return m_gameObject.transform; } }

        public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }

        public Renderer renderer { get { return m_gameObject.GetComponent<Renderer>(); } }

        public GUITexture guiTexture { get { return m_gameObject.GetComponent<GUITexture>(); } }

        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }

        public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }

        public void SendMessage(string methodName) { m_gameObject.SendMessage(methodName); }

        public void SendMessage(string methodName, object value) { m_gameObject.SendMessage(methodName, value); }

        internal virtual void OnAdded() { }
    }
}
