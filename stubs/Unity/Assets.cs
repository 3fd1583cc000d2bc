// Stands in for Unity's assets and non-UI components: Texture, Texture2D, Sprite, Material, AudioClip, Font, Animator, AudioSource, Canvas, CanvasGroup, TextGenerator.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		byte[] data = new byte[0];
		internal Texture2D() { }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		/// <summary>
		/// LoadImage keeps the bytes as given and leaves width and height unchanged, while Unity
		/// decodes PNG or JPG data and resizes the texture to the image. EncodeToPNG returns those
		/// same bytes, not a fresh encoding.
		/// </summary>
		public bool LoadImage(byte[] data) { this.data = data; return true; }
		public byte[] EncodeToPNG() { return data; }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect, name = texture.name }; }
	}

	public class Material : Object
	{
		Dictionary<string, float> floats = new Dictionary<string, float>();
		internal Material() { }
		public Material(Material source) { name = source.name; floats = new Dictionary<string, float>(source.floats); }
		public void SetFloat(string name, float value) { floats[name] = value; }
	}

	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		/// <summary>
		/// Play makes no sound and changes no state.
		/// </summary>
		public void Play() { }
	}

	/// <summary>No clips: a played state ends at once and sends its animation events (AnimEvents).</summary>
	public class Animator : Behaviour
	{
		[NonSerialized] Dictionary<string, bool> bools = new Dictionary<string, bool>();
		public void Play(string stateName) { AnimEvents.Played(this, stateName); }
		public void SetBool(string name, bool value)
		{
			bools[name] = value;
			if (value) AnimEvents.Played(this, name);
		}
		public void Rebind() { bools.Clear(); }
		internal override void EnabledSet() { if (on && go.activeInHierarchy) AnimEvents.Played(this, "enabled"); }
	}

	public class Canvas : Behaviour
	{
		public int sortingOrder;
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha = 1;
		public bool blocksRaycasts = true, interactable = true;
	}

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public struct TextGenerationSettings
	{
		public Vector2 generationExtents;
		public int fontSize;
	}

	public struct UILineInfo
	{
		public int startCharIdx;
		public int height;
	}

	/// <summary>No layout: one line per newline of the text.</summary>
	public class TextGenerator
	{
		List<UILineInfo> lineList = new List<UILineInfo>();
		public IList<UILineInfo> lines { get { return lineList; } }
		public bool Populate(string str, TextGenerationSettings settings)
		{
			lineList.Clear();
			lineList.Add(new UILineInfo { startCharIdx = 0, height = settings.fontSize });
			for (int i = 0; i < str.Length - 1; i++)
				if (str[i] == '\n') lineList.Add(new UILineInfo { startCharIdx = i + 1, height = settings.fontSize });
			return true;
		}
	}
}
