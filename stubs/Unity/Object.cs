// Stands in for Unity's Object, GameObject, Component, Behaviour, MonoBehaviour and the script attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		[NonSerialized] internal int id = ++nextId;
		[NonSerialized] internal bool destroyed, dying;
		[NonSerialized] string objName = "";

		public virtual string name { get { return objName; } set { objName = value; } }
		public int GetInstanceID() { return id; }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }
		public override bool Equals(object o) { return o is Object ob ? this == ob : o == null && destroyed; }
		public override int GetHashCode() { return id; }

		static bool Dead(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static bool operator ==(Object a, Object b) { return Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !Dead(o); }

		public static void Destroy(Object obj) { Engine.Destroy(obj); }
		public static void DontDestroyOnLoad(Object target) { Engine.KeepOnLoad(target); }

		public static Object Instantiate(Object original) { return Placeholders.Copy(original, null); }
		public static Object Instantiate(Object original, Transform parent) { return Placeholders.Copy(original, parent); }
		/// <summary>
		/// worldPositionStays is ignored, whereas Unity uses it to decide whether the copy keeps
		/// its world position or its local one under the parent.
		/// </summary>
		public static Object Instantiate(Object original, Transform parent, bool worldPositionStays) { return Placeholders.Copy(original, parent); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Placeholders.Copy(original, null); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Placeholders.Copy(original, parent); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Placeholders.Copy(original, parent); }

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static T[] FindObjectsOfType<T>() where T : Object { return Engine.objects.Where(g => g.activeInHierarchy && !g.destroyed).SelectMany(g => g.comps).OfType<T>().Where(c => !c.destroyed).ToArray(); }
		public static Object FindObjectOfType(Type type) { return Engine.objects.Where(g => g.activeInHierarchy && !g.destroyed).SelectMany(g => g.comps).FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed); }
	}

	public class GameObject : Object
	{
		[NonSerialized] internal List<Component> comps = new List<Component>();
		[NonSerialized] internal bool open, asset, active = true;
		[NonSerialized] internal Engine.SceneData sceneData;
		public Transform transform { get; private set; }

		public GameObject(string name) : this(name, false) { }
		internal GameObject(string name, bool asAsset)
		{
			this.name = name;
			asset = asAsset;
			// Every object gets a RectTransform here, whereas a new GameObject in Unity gets a
			// plain Transform.
			transform = new RectTransform();
			transform.go = this;
			comps.Add(transform);
			if (!asset) { sceneData = Engine.ActiveSceneData(); Engine.objects.Add(this); }
		}

		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && !asset && (transform.parentT == null || transform.parentT.go.activeInHierarchy); } }
		public Scene scene { get { return new Scene(Root().sceneData); } }
		internal GameObject Root() { Transform t = transform; while (t.parentT != null) t = t.parentT; return t.go; }

		public void SetActive(bool value)
		{
			if (value == active) return;
			List<Behaviour> was = Tree().SelectMany(g => g.comps.OfType<Behaviour>()).Where(b => b.Live).ToList();
			active = value;
			if (value) Engine.Activate(this);
			else foreach (Behaviour b in was) b.Deactivated();
		}

		internal IEnumerable<GameObject> Tree()
		{
			yield return this;
			foreach (Transform c in transform.kids.ToList()) foreach (GameObject g in c.go.Tree()) yield return g;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type) { return Add(type, null); }
		internal Component Add(Type type, Action<Component> init)
		{
			if (typeof(Transform).IsAssignableFrom(type)) return transform;
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			init?.Invoke(c);
			if (open) Placeholders.Fill(c);
			if (c is Behaviour b && activeInHierarchy) b.Wake();
			return c;
		}
		internal void Attach(Component c)
		{
			c.go = this;
			comps.Add(c);
			if (!asset && c is MonoBehaviour m) Engine.behaviours.Add(m);
		}

		Component Own(Type type) { return comps.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed); }
		internal Component OwnOrOpen(Type type)
		{
			Component c = Own(type);
			// On an open placeholder, a missing component is added and returned, where Unity's
			// GetComponent would return null.
			if (c == null && open && !type.IsAbstract && !type.IsInterface && typeof(Component).IsAssignableFrom(type)) c = AddComponent(type);
			return c;
		}
		public T GetComponent<T>() { return (T)(object)OwnOrOpen(typeof(T)); }
		public Component GetComponent(Type type) { return OwnOrOpen(type); }
		public T[] GetComponents<T>() { return comps.Where(c => c is T && !c.destroyed).Cast<T>().ToArray(); }

		IEnumerable<Component> Below(bool inactive)
		{
			if (!inactive && !activeInHierarchy && !asset) yield break;
			foreach (Component c in comps) if (!c.destroyed) yield return c;
			foreach (Transform k in transform.kids.ToList())
				if (inactive || k.go.active) foreach (Component c in k.go.Below(inactive)) yield return c;
		}
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			object c = Below(includeInactive || open).OfType<T>().FirstOrDefault();
			if (c != null || !open || typeof(T).IsAbstract || !typeof(Component).IsAssignableFrom(typeof(T))) return (T)c;
			// An open placeholder gets the missing component, on a new child if it holds other components.
			if (comps.Count == 1) return (T)(object)AddComponent(typeof(T));
			GameObject k = new GameObject(typeof(T).Name, asset) { open = true };
			Transform.Move(transform, k.transform, transform.kids.Count);
			return (T)(object)k.AddComponent(typeof(T));
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return Below(includeInactive).OfType<T>().ToArray(); }
		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parentT)
			{
				object c = t.go.Own(typeof(T));
				if (c != null) return (T)c;
			}
			// When no object up the chain has the component, an open placeholder gets one added to
			// itself instead of the null Unity gives.
			return (T)(object)OwnOrOpen(typeof(T));
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject go;
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public override string name { get { return go.name; } set { go.name = value; } }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public T[] GetComponents<T>() { return go.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return go.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
	}

	public class Behaviour : Component
	{
		[NonSerialized] internal bool awake, started, on = true;
		public bool enabled
		{
			get { return on; }
			set
			{
				bool was = on;
				on = value;
				if (was != value && awake && go.activeInHierarchy) Engine.Call(this, value ? "OnEnable" : "OnDisable");
				EnabledSet();
			}
		}
		public bool isActiveAndEnabled { get { return on && go.activeInHierarchy; } }
		internal bool Live { get { return awake && !destroyed && go.activeInHierarchy; } }
		internal virtual void EnabledSet() { }
		internal void Wake()
		{
			if (!awake)
			{
				awake = true;
				Engine.Call(this, "Awake");
			}
			if (on && !destroyed) { Engine.Call(this, "OnEnable"); EnabledSet(); }
		}
		internal virtual void Deactivated()
		{
			if (on) Engine.Call(this, "OnDisable");
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCo(this, routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Engine.Method(GetType(), methodName, value == null ? -1 : 1);
			IEnumerator e = (IEnumerator)m.Invoke(this, value == null && m.GetParameters().Length == 0 ? null : new[] { value });
			return Engine.StartCo(this, e, methodName);
		}
		public void StopCoroutine(string methodName) { Engine.StopCo(this, c => c.method == methodName); }
		public void StopCoroutine(IEnumerator routine) { Engine.StopCo(this, c => c.root == routine); }
		public void StopCoroutine(Coroutine routine) { Engine.StopCo(this, c => c == routine); }
		public void StopAllCoroutines() { Engine.StopCo(this, c => true); }
		internal override void Deactivated()
		{
			base.Deactivated();
			StopAllCoroutines();
		}
	}

	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Class)] public class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
}
