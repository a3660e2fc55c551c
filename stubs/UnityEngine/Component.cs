// Stand-in for UnityEngine.Component and UnityEngine.Behaviour: the parts of a GameObject, enabled state.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject m_gameObject;
        // Life state kept by Host: Awake called, Start called, OnEnable called and not yet undone by OnDisable.
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool started;
        [NonSerialized] internal bool live;

        public GameObject gameObject { get { return m_gameObject; } }

        public Transform transform { get { return m_gameObject.m_transform; } }

        internal override string GetName() { return m_gameObject.name; }
        internal override void SetName(string value) { m_gameObject.name = value; }

        internal override bool IsDestroyed() { return destroyed || m_gameObject == null || m_gameObject.destroyed; }

        // Whether OnEnable/Update and the like may run: a Behaviour also needs to be enabled.
        internal virtual bool IsEnabled() { return true; }

        /// <summary>
        /// A tag that is not defined simply gives false here, unlike Unity, which throws.
        /// </summary>
        public bool CompareTag(string tag) { return m_gameObject.tag == tag; }

        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(); }
        public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }

        public void SendMessage(string methodName) { m_gameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { m_gameObject.SendMessage(methodName, value); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { m_gameObject.SendMessage(methodName, value, options); }
    }

    public class Behaviour : Component
    {
        [SerializeField] internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                Host.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled { get { return m_Enabled && m_gameObject.activeInHierarchy; } }

        internal override bool IsEnabled() { return m_Enabled; }
    }
}
