// Stands in for Unity's UI (UnityEngine.UI): components that hold what the code sets; events call their listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		public Color color = Color.white;
		public Material material;
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
		public virtual void SetNativeSize() { }
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		[SerializeField] string m_Text = "";
		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
		public int fontSize = 14;
		public TextAnchor alignment;
		public TextGenerationSettings GetGenerationSettings(Vector2 extents) { return new TextGenerationSettings { generationExtents = extents, fontSize = fontSize }; }
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite;
		public override void SetNativeSize() { if (sprite != null) rectTransform.sizeDelta = sprite.rect.size; }
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture;
		public override void SetNativeSize() { if (texture != null) rectTransform.sizeDelta = new Vector2(texture.width, texture.height); }
	}

	public class Selectable : UIBehaviour
	{
		public enum Transition { None, ColorTint, SpriteSwap, Animation }
		public Transition transition = Transition.ColorTint;
		public bool interactable = true;
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged = new ToggleEvent();
		public ToggleGroup group;
		[SerializeField] bool m_IsOn;
		/// <summary>Setting a changed value fires onValueChanged; in a group, turning one on turns the others off.</summary>
		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value) return;
				if (!value && group != null && !group.allowSwitchOff && !group.ActiveToggles().Any(t => t != this)) return;
				m_IsOn = value;
				if (value && group != null) foreach (Toggle t in group.ActiveToggles().ToList()) if (t != this) t.isOn = false;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		public bool allowSwitchOff;
		IEnumerable<Toggle> Members() { return Engine.objects.Where(g => !g.destroyed).SelectMany(g => g.comps.OfType<Toggle>()).Where(t => t.group == this && t.isActiveAndEnabled); }
		public IEnumerable<Toggle> ActiveToggles() { return Members().Where(t => t.isOn); }
	}

	public class InputField : Selectable
	{
		public class OnChangeEvent : UnityEvent<string> { }
		public class SubmitEvent : UnityEvent<string> { }
		public OnChangeEvent onValueChanged = new OnChangeEvent();
		public SubmitEvent onEndEdit = new SubmitEvent();
		public Graphic placeholder;
		public Text textComponent;
		[SerializeField] string m_Text = "";
		/// <summary>Setting a changed text shows it in textComponent and fires onValueChanged.</summary>
		public string text
		{
			get { return m_Text; }
			set
			{
				value = value ?? "";
				if (m_Text == value) return;
				m_Text = value;
				if (textComponent != null) textComponent.text = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class ScrollRect : UIBehaviour
	{
		[SerializeField] public RectTransform content;
		public bool vertical = true;
		public Vector2 normalizedPosition;
		public float verticalNormalizedPosition { get { return normalizedPosition.y; } set { normalizedPosition.y = value; } }
	}

	public abstract class LayoutGroup : UIBehaviour
	{
		public RectOffset padding = new RectOffset();
	}
	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing;
	}
	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	public class LayoutElement : UIBehaviour
	{
		public float minWidth = -1, minHeight = -1, preferredWidth = -1, preferredHeight = -1, flexibleWidth = -1;
		public bool ignoreLayout;
	}

	public class Shadow : UIBehaviour
	{
		public Color effectColor = new Color(0, 0, 0, .5f);
	}
	public class Outline : Shadow { }
}
