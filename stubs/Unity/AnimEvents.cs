// Stands in for the game's animation clips: which animation events a played state sends, and the event receivers a scene holds.
// Beside Scenes, the only place in the stand-in that knows game classes (by name).
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class AnimEvents
	{
		// receiver class, state/parameter that was played ("enabled" = animator switched on), events sent in order
		static readonly (string type, string state, string[] events)[] table =
		{
			("Popup.Anim", "Unload", new[] { "Closed" }),
			("CountAnim", null, new[] { "CountDone", "Suicide" }),
			("MenuHandler.InlineNotification", "Hide", new[] { "AnimCB" }),
			("Generic.AchievementPop.AchievementPop", "enabled", new[] { "Fireworks" }),
			("Generic.AchievementPop.AchievementPop", "Close", new[] { "Suicide" }),
		};

		/// <summary>The state ends at once: its events reach the receivers on the animator's object (or its parents) later this frame.</summary>
		internal static void Played(Animator a, string state)
		{
			Engine.animEvents.Add(() =>
			{
				if (!a || !a.isActiveAndEnabled) return;
				for (Transform t = a.transform; t != null; t = t.parentT)
					foreach (MonoBehaviour r in t.go.comps.OfType<MonoBehaviour>().ToList())
						foreach (var row in table)
							if (row.type == r.GetType().FullName && (row.state == null || row.state == state))
								foreach (string e in row.events)
									if (r) Engine.Call(r, e);
			});
		}

		/// <summary>Receivers that a scene holds beside a script: Popup.Anim on the popup's animator, CountAnim on the question's countdown.</summary>
		internal static void Built(Component c)
		{
			if (c.GetType().FullName == "Popup.Popup") Add(Dom(c, "anim"), "Popup.Anim", "pop", c);
			if (c.GetType().FullName == "Question.Question") Add(Dom(c, "countHolder")?.GetComponent<Animator>(), "CountAnim", "question", c);
		}
		static Component Dom(Component c, string field)
		{
			object dom = c.GetType().GetField("dom", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(c);
			return dom?.GetType().GetField(field)?.GetValue(dom) as Component;
		}
		static void Add(Component at, string type, string field, Component target)
		{
			Type t = target.GetType().Assembly.GetType(type);
			if (at == null || t == null) return;
			at.go.Add(t, r => t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(r, target));
		}
	}
}
