// Stands in for Unity's scene files, serialisation and Resources: placeholders for inspector fields, Instantiate's copy, Resources.Load.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	internal static class Placeholders
	{
		static readonly Assembly stubs = typeof(Object).Assembly;
		static readonly Type[] bases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour) };
		static readonly Stack<Component> filling = new Stack<Component>();

		/// <summary>The game's script named N: class N in namespace N, or global class N.</summary>
		internal static Type Script(string path)
		{
			try { Assembly.Load("Assembly-CSharp"); } catch { }
			string n = path.Split('/').Last();
			Type[] all = AppDomain.CurrentDomain.GetAssemblies()
				.Where(a => a != stubs && !a.IsDynamic && !Regex.IsMatch(a.GetName().Name, "^(System|Microsoft|netstandard|mscorlib|xunit|Newtonsoft)"))
				.SelectMany(a => { try { return a.GetTypes(); } catch { return new Type[0]; } })
				.Where(t => typeof(MonoBehaviour).IsAssignableFrom(t) && t.Name == n).ToArray();
			return all.FirstOrDefault(t => t.Namespace == n) ?? all.FirstOrDefault(t => t.Namespace == null) ?? all.FirstOrDefault(t => (t.Namespace ?? "").EndsWith("." + n));
		}

		static bool Game(Type t) { return t.Assembly != stubs && !(t.Namespace ?? "").StartsWith("System"); }

		/// <summary>Unity's serialised fields: public or [SerializeField], not static, not [NonSerialized].</summary>
		internal static IEnumerable<FieldInfo> Fields(Type type, bool inspector)
		{
			for (Type t = type; t != null && !bases.Contains(t) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute))) continue;
					bool marked = f.IsDefined(typeof(SerializeField));
					if (t.Assembly == stubs ? (inspector && !marked) : !(f.IsPublic || marked) || !Serial(f.FieldType)) continue;
					if (inspector && f.IsDefined(typeof(HideInInspector))) continue;
					yield return f;
				}
		}
		static bool Serial(Type t)
		{
			if (t.IsArray) return Serial(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serial(t.GetGenericArguments()[0]);
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.Assembly == stubs
				|| Game(t) && t.IsDefined(typeof(SerializableAttribute)) && !typeof(Delegate).IsAssignableFrom(t);
		}
		static object New(Type t)
		{
			return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
		}

		// Filling: what a scene would have wired in the inspector.
		internal static void Fill(Component c)
		{
			filling.Push(c);
			try
			{
				FillFields(c, c.GetType(), c.go, 0);
				if (Scenes.Lengths(c)) FillFields(c, c.GetType(), c.go, 0);
				Scenes.Built(c);
			}
			finally { filling.Pop(); }
			AnimEvents.Built(c);
		}
		static void FillFields(object o, Type type, GameObject owner, int depth)
		{
			foreach (FieldInfo f in Fields(type, true))
			{
				object v = f.GetValue(o), n = Value(v, f.FieldType, f.Name, owner, depth);
				if (!ReferenceEquals(v, n)) f.SetValue(o, n);
			}
		}
		static object Value(object v, Type t, string name, GameObject owner, int depth)
		{
			if (v is Object u && u) return v;
			// A GameObject field left empty gets a new open child object named after the field,
			// whereas in Unity an unassigned reference stays null.
			if (t == typeof(GameObject)) return Make(name, owner);
			if (typeof(Component).IsAssignableFrom(t))
			{
				Component up = filling.FirstOrDefault(t.IsInstanceOfType);
				// A component field first takes a matching component being filled higher up.
				// Otherwise it gets a new child holding that type, while Unity would leave the
				// field null.
				if (up != null || t.IsAbstract || filling.Count > 8) return up;
				return Make(name, owner).GetComponent(t);
			}
			// Other asset fields get a blank instance named after the field rather than null.
			if (typeof(Object).IsAssignableFrom(t)) return t.IsAbstract ? null : Blank(t, name);
			if (t == typeof(string)) return v ?? "";
			if (t.IsArray)
			{
				Type e = t.GetElementType();
				Array a = (Array)v ?? Array.CreateInstance(e, 0);
				for (int i = 0; i < a.Length; i++) a.SetValue(Value(a.GetValue(i), e, name + "[" + i + "]", owner, depth), i);
				return a;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return v ?? Activator.CreateInstance(t);
			if (t.IsClass && depth < 8 && Game(t) && t.IsDefined(typeof(SerializableAttribute)))
			{
				v = v ?? New(t);
				FillFields(v, t, owner, depth + 1);
			}
			return v;
		}
		static GameObject Make(string name, GameObject owner)
		{
			GameObject g = new GameObject(name, owner.asset) { open = true };
			Transform.Move(owner.transform, g.transform, owner.transform.kids.Count);
			g.transform.lazyHolder = true;
			return g;
		}
		internal static Object Blank(Type t, string name)
		{
			Object o = (Object)New(t);
			o.name = name;
			return o;
		}

		// Instantiate: the object tree with its components; serialised fields copied, references inside the tree remapped.
		internal static Object Copy(Object original, Transform parent)
		{
			GameObject g = original as GameObject ?? (original as Component)?.go;
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			if (g == null)
			{
				Object a = (Object)New(original.GetType());
				CopyFields(original, a, original.GetType(), map, 0);
				a.name = original.name + "(Clone)";
				return a;
			}
			GameObject root = Dup(g, map);
			root.transform.lazyHolder = false;
			root.name = g.name + "(Clone)";
			foreach (var p in map.ToList())
				if (p.Key is Component c && !(c is Transform)) CopyFields(c, p.Value, c.GetType(), map, 0);
				else if (p.Key is Transform t) CopyFields(t, p.Value, t.GetType(), map, 0);
			if (parent != null) Transform.Move(parent, root.transform, parent.kids.Count);
			Engine.Activate(root);
			return (Object)map[original];
		}
		static GameObject Dup(GameObject s, Dictionary<object, object> map)
		{
			GameObject d = new GameObject(s.name, false) { open = s.open, active = s.active };
			d.transform.lazyHolder = s.transform.lazyHolder;
			map[s] = d;
			map[s.transform] = d.transform;
			foreach (Component c in s.comps)
				if (!(c is Transform) && !c.destroyed)
				{
					Component n = (Component)Activator.CreateInstance(c.GetType(), true);
					if (c is Behaviour b) ((Behaviour)n).on = b.on;
					d.Attach(n);
					map[c] = n;
				}
			foreach (Transform k in s.transform.kids)
				if (!k.go.destroyed) Transform.Move(d.transform, Dup(k.go, map).transform, d.transform.kids.Count);
			return d;
		}
		static void CopyFields(object s, object d, Type type, Dictionary<object, object> map, int depth)
		{
			foreach (FieldInfo f in Fields(type, false)) f.SetValue(d, Copy(f.GetValue(s), f.FieldType, map, depth));
		}
		static object Copy(object v, Type t, Dictionary<object, object> map, int depth)
		{
			if (v == null || v is string || v is ValueType || v is Delegate) return v is Delegate ? null : v;
			if (map.TryGetValue(v, out object m)) return m;
			if (v is Events.UnityEventBase) return Activator.CreateInstance(v.GetType());
			if (v is Object) return v;
			Type vt = v.GetType();
			if (v is Array a)
			{
				Array n = Array.CreateInstance(vt.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(Copy(a.GetValue(i), vt.GetElementType(), map, depth + 1), i);
				return n;
			}
			if (v is IList l && vt.IsGenericType)
			{
				IList n = (IList)Activator.CreateInstance(vt);
				foreach (object x in l) n.Add(Copy(x, null, map, depth + 1));
				return n;
			}
			if (depth > 8 || !(vt.Assembly == stubs || Game(vt) && vt.IsDefined(typeof(SerializableAttribute)))) return v;
			object c = New(vt);
			CopyFields(v, c, vt, map, depth + 1);
			return c;
		}
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public static class Resources
	{
		internal static Dictionary<string, Object> cache = new Dictionary<string, Object>();

		/// <summary>A .xml/.txt/.json file under Resources as TextAsset; a path naming a script gives a prefab holding it; else a blank.</summary>
		public static Object Load(string path) { return Load(path, null); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		static Object Load(string path, Type type)
		{
			string key = path + "|" + type;
			if (cache.TryGetValue(key, out Object o)) return o;
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			string found = new[] { ".xml", ".txt", ".json" }.Select(x => file + x).FirstOrDefault(File.Exists);
			string last = path.Split('/').Last();
			Type script = Placeholders.Script(path);
			// Files come from a Resources folder beside the program, not from Unity's built
			// resources. A path that matches no file or script still yields an empty prefab or a
			// blank asset, where Unity's Resources.Load returns null. Only TextAsset requests, or
			// untyped ones whose folder exists, give null here.
			if (found != null && (type == null || type == typeof(TextAsset)))
				o = new TextAsset { name = last, text = File.ReadAllText(found) };
			else if (script != null && (type == null || type == typeof(GameObject)))
			{
				GameObject g = new GameObject(last, true) { open = true };
				g.AddComponent(script);
				o = g;
			}
			else if (type == null && Directory.Exists(Path.GetDirectoryName(file)) || type == typeof(TextAsset))
				return null;
			else if (type == null || type == typeof(GameObject) || type == typeof(Object))
				o = new GameObject(last, true) { open = true };
			else
				o = Placeholders.Blank(type, last);
			return cache[key] = o;
		}
	}
}
