// Stands in for Unity's player on a phone: runs the game on the stand-in engine, prints the screen, reads the user's actions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Player
{
	public static class Program
	{
		public static int Main (string[] args)
		{
			return PlayerScreen.Run (args, Console.In, Console.Out);
		}
	}

	public static class PlayerScreen
	{
		// Runs the game: options --replies DIR (repeatable; default: the built GameServer/replies) and --data DIR.
		public static int Run (string[] args, TextReader input, TextWriter output)
		{
			output = TextWriter.Synchronized (output);
			List<string> replies = new List<string> ();
			string data = Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.UserProfile), ".trivia-player");
			for (int i = 0; i + 1 < args.Length; i += 2) {
				if (args[i] == "--replies")
					replies.Add (args[i + 1]);
				else if (args[i] == "--data")
					data = args[i + 1];
			}
			if (replies.Count == 0)
				replies.Add (GameServer.GameServer.DefaultReplies);
			Directory.CreateDirectory (data);

			string address = XDocument.Load (Path.Combine (AppContext.BaseDirectory, "Resources", "Configs", "settings.xml"))
				.Root.Element ("api").Elements ("item").First (e => (string)e.Attribute ("key") == "address").Value;
			GameServer.GameServer server = new GameServer.GameServer (new Uri (address).Port, replies.ToArray ());
			server.Log = output;
			server.Start ();
			try {
				Engine.Reset (data);
				SceneManager.LoadScene ("MenuHandler");
				Engine.RunUntilIdle ();
				output.Write (Print ());
				string line;
				while (!Engine.quitRequested && (line = input.ReadLine ()) != null) {
					string[] w = line.Trim ().Split (new[] { ' ' }, 2);
					string rest = w.Length > 1 ? w[1].Trim () : "";
					if (w[0] == "quit")
						break;
					try {
						if (w[0] != "show" && w[0] != "")
							Command (w[0], rest);
					} catch (Exception e) {
						e = e is TargetInvocationException ? e.InnerException : e;
						output.WriteLine ("! " + e.Message + " " + e.StackTrace?.Split ('\n')[0].Trim ());
					}
					output.Write (Print ());
				}
			} finally {
				server.Stop ();
			}
			return 0;
		}

		static void Command (string cmd, string rest)
		{
			string[] pa = rest.Split (new[] { ' ' }, 2);
			switch (cmd) {
			case "click":
				Button b = Get<Button> (rest);
				EventSystem.current.SetSelectedGameObject (b.gameObject);
				// A touch: the mouse button 0 is down for the next frame.
				Engine.Click ();
				// Unlike a touch, no raycast is made here, so the button gets the click even when
				// a popup or another scene lies over it.
				b.onClick.Invoke ();
				break;
			case "type":
				InputField f = Get<InputField> (pa[0]);
				EventSystem.current.SetSelectedGameObject (f.gameObject);
				f.text = pa.Length > 1 ? pa[1] : "";
				f.onEndEdit.Invoke (f.text);
				break;
			case "toggle":
				Toggle t = Get<Toggle> (rest);
				EventSystem.current.SetSelectedGameObject (t.gameObject);
				t.isOn = !t.isOn;
				break;
			// A real player has no such command: it runs a public method of the top scene's script
			// directly, without going through the screen.
			case "call":
				Call (pa[0], pa.Length > 1 ? pa[1] : null);
				break;
			case "back":
				Engine.PressKey (KeyCode.Escape);
				break;
			case "notify":
				OneSignal.Receive (rest);
				break;
			case "open":
				OneSignal.Open (rest);
				break;
			case "wait":
				Engine.Run (float.Parse (rest, System.Globalization.CultureInfo.InvariantCulture));
				break;
			default:
				throw new Exception ("commands: click PATH, call METHOD [ARG], type PATH TEXT, toggle PATH, back, notify JSON, open JSON, wait SECONDS, show, quit");
			}
			Engine.RunUntilIdle ();
		}

		// A public method of the top window's script: the root script of the last loaded scene.
		static void Call (string name, string arg)
		{
			Scene top = Engine.Scenes.Last ();
			GameObject root = top.GetRootGameObjects ()[0];
			MonoBehaviour script = Components (root).OfType<MonoBehaviour> ().OrderBy (c => c.GetType ().Name == top.name ? 0 : 1).First ();
			int n = arg == null ? 0 : 1;
			MethodInfo m = script.GetType ().GetMethods ().FirstOrDefault (x => x.Name == name && x.GetParameters ().Length >= n && x.GetParameters ().Count (p => !p.IsOptional) <= n);
			if (m == null)
				throw new Exception (script.GetType () + " has no public method " + name + (arg == null ? "()" : "(arg)"));
			m.Invoke (script, m.GetParameters ().Select (p => p.Position < n ? Convert (arg, p.ParameterType) : p.DefaultValue).ToArray ());
		}

		static object Convert (string s, Type t)
		{
			return t.IsEnum ? Enum.Parse (t, s) : System.Convert.ChangeType (s, t, System.Globalization.CultureInfo.InvariantCulture);
		}

		static T Get<T> (string path) where T : Behaviour
		{
			GameObject go = FindPath (path);
			if (go == null)
				throw new Exception ("no object " + path);
			T c = Components (go).OfType<T> ().FirstOrDefault ();
			if (c == null)
				throw new Exception ("no " + typeof(T).Name + " on " + path);
			// A real tap on a hidden or non-interactable control does nothing; here it throws, so
			// the loop prints an error line and then the screen again.
			if (!c.isActiveAndEnabled || c is Selectable s && !s.interactable)
				throw new Exception (path + " is not shown or not interactable");
			return c;
		}

		// The screen: each active object of each open scene that shows a text, a button, a toggle or an input field.
		public static string Print ()
		{
			StringWriter w = new StringWriter ();
			foreach (Scene s in Engine.Scenes) {
				w.WriteLine ("== " + s.name);
				foreach (GameObject root in s.GetRootGameObjects ())
					Walk (root, root.name, w);
			}
			return w.ToString ();
		}

		static void Walk (GameObject go, string path, TextWriter w)
		{
			if (!go.activeInHierarchy)
				return;
			List<Component> cs = Components (go);
			Text text = cs.OfType<Text> ().FirstOrDefault ();
			InputField input = cs.OfType<InputField> ().FirstOrDefault ();
			Toggle toggle = cs.OfType<Toggle> ().FirstOrDefault ();
			List<string> parts = new List<string> ();
			Button button = cs.OfType<Button> ().FirstOrDefault ();
			if (button != null)
				parts.Add (button.interactable ? "[button]" : "[button off]");
			if (toggle != null)
				parts.Add (toggle.isOn ? "[x]" : "[ ]");
			if (input != null)
				parts.Add ("[input] \"" + input.text.Replace ("\n", "\\n") + "\"");
			else if (text != null && !string.IsNullOrEmpty (text.text))
				parts.Add ("\"" + text.text.Replace ("\n", "\\n") + "\"");
			if (parts.Count > 0)
				w.WriteLine (path + "  " + string.Join (" ", parts));
			foreach (var c in Children (go))
				Walk (c.Value, path + "/" + c.Key, w);
		}

		// Children by name; a name that repeats among siblings gets [n] (counted from 0) after its first use.
		static List<KeyValuePair<string, GameObject>> Children (GameObject go)
		{
			List<KeyValuePair<string, GameObject>> list = new List<KeyValuePair<string, GameObject>> ();
			Dictionary<string, int> seen = new Dictionary<string, int> ();
			foreach (Transform t in go.transform) {
				string n = t.gameObject.name;
				seen[n] = seen.TryGetValue (n, out int k) ? k + 1 : 0;
				list.Add (new KeyValuePair<string, GameObject> (seen[n] == 0 ? n : n + "[" + seen[n] + "]", t.gameObject));
			}
			return list;
		}

		// The object at a path that Print shows, searched from the last loaded scene; null when none.
		public static GameObject FindPath (string path)
		{
			string[] parts = path.Split ('/');
			foreach (Scene s in Engine.Scenes.Reverse ()) {
				foreach (GameObject root in s.GetRootGameObjects ()) {
					if (root.name != parts[0])
						continue;
					GameObject go = root;
					for (int i = 1; go != null && i < parts.Length; i++)
						go = Children (go).Where (c => c.Key == parts[i]).Select (c => c.Value).FirstOrDefault ();
					if (go != null)
						return go;
				}
			}
			return null;
		}

		static List<Component> Components (GameObject go)
		{
			return go.GetComponents<Component> ().ToList ();
		}
	}
}
