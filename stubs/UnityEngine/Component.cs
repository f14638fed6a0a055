// Stands in for the Unity engine: UnityEngine.Component and UnityEngine.Behaviour.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_GameObject;

		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject != null ? m_GameObject.transform : null; } }
		public string tag
		{
			get { return m_GameObject != null ? m_GameObject.tag : "Untagged"; }
			set { if (m_GameObject != null) m_GameObject.tag = value; }
		}

		// The quick accessors of Unity 4: the object's first component of that kind, or null.
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Collider2D collider2D { get { return GetComponent<Collider2D>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		/// <summary>
		/// A component counts as alive only while neither it nor its game object has been
		/// destroyed; the cast to object bypasses any == operator defined on Object.
		/// </summary>
		internal override bool IsAlive { get { return !m_Destroyed && (object)m_GameObject != null && !m_GameObject.m_Destroyed; } }

		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
		public Component GetComponent(string type) { return m_GameObject.GetComponent(type); }
		public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
		public Component GetComponentInChildren(Type t) { return m_GameObject.GetComponentInChildren(t); }
		public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }
		public Component GetComponentInParent(Type t) { return m_GameObject.GetComponentInParent(t); }
		public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
		public Component[] GetComponents(Type type) { return m_GameObject.GetComponents(type); }
		public void GetComponents<T>(List<T> results) { m_GameObject.GetComponents(results); }
		public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
		public T[] GetComponentsInParent<T>() { return m_GameObject.GetComponentsInParent<T>(); }
		public T[] GetComponentsInParent<T>(bool includeInactive) { return m_GameObject.GetComponentsInParent<T>(includeInactive); }
		public bool CompareTag(string tag) { return m_GameObject.CompareTag(tag); }

		public void SendMessage(string methodName) { m_GameObject.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { m_GameObject.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { m_GameObject.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { m_GameObject.SendMessage(methodName, value, options); }
		public void SendMessageUpwards(string methodName) { m_GameObject.SendMessageUpwards(methodName); }
		public void SendMessageUpwards(string methodName, object value) { m_GameObject.SendMessageUpwards(methodName, value); }
		public void SendMessageUpwards(string methodName, SendMessageOptions options) { m_GameObject.SendMessageUpwards(methodName, options); }
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { m_GameObject.SendMessageUpwards(methodName, value, options); }
		public void BroadcastMessage(string methodName) { m_GameObject.BroadcastMessage(methodName); }
		public void BroadcastMessage(string methodName, object parameter) { m_GameObject.BroadcastMessage(methodName, parameter); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { m_GameObject.BroadcastMessage(methodName, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { m_GameObject.BroadcastMessage(methodName, parameter, options); }
	}

	public class Behaviour : Component
	{
		internal bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				Lifecycle.EnabledChanged(this);
			}
		}

		public bool isActiveAndEnabled
		{
			get { return m_Enabled && IsAlive && m_GameObject.activeInHierarchy; }
		}
	}

	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}
}
