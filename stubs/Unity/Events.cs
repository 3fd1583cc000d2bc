// Stands in for UnityEngine.Events (UnityAction, UnityEvent) and UnityEngine.EventSystems (UIBehaviour, EventSystem).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase { }

	public class UnityEvent : UnityEventBase
	{
		List<UnityAction> calls = new List<UnityAction>();
		public void AddListener(UnityAction call) { calls.Add(call); }
		public void RemoveAllListeners() { calls.Clear(); }
		/// <summary>
		/// Only listeners added in code are called. This stub has no persistent listeners wired in
		/// the inspector, which Unity's Invoke also calls.
		/// </summary>
		public void Invoke() { foreach (UnityAction c in calls.ToList()) c(); }
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) { calls.Add(call); }
		public void RemoveAllListeners() { calls.Clear(); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in calls.ToList()) c(arg0); }
	}
}

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour { }

	/// <summary>Not a component here: `current` always exists; the host selects an object before acting on it.</summary>
	public class EventSystem
	{
		public static EventSystem current { get; internal set; } = new EventSystem();
		public GameObject currentSelectedGameObject { get; private set; }
		public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
	}
}
