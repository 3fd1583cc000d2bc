/*
 * Defines the types behind a popup window. Anim reacts to the end of the close animation, Dom
 * holds the inspector references, and Data holds runtime flags and the colour pairs keyed by name.
 * Params is the option set that callers fill and pass to WindowManager.Popup, and ExtraButton
 * describes one additional button. When closing completes, Anim removes the popup's whole scene,
 * decrements WindowManager.openPops, and closes the top window if the popup was opened as a page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Popup
{
	public class Anim : MonoBehaviour
	{

		[SerializeField]
		private Popup pop;

		/// <summary>
		/// Acts only while data.closing is set, so calls at any other time are ignored.
		/// </summary>
		private void Closed()
		{
			if(pop.data.closing)
			{
				StartCoroutine(ClosedCR());
			}
		}
		/// <summary>
		/// Waits for the end of the frame, then destroys every root object in the popup's scene.
		/// Exceptions from that are swallowed, so the counter decrement and the page close below
		/// still run.
		/// </summary>
		private IEnumerator ClosedCR()
		{
			yield return new WaitForEndOfFrame();
			try
			{
				GameObject[] gos = gameObject.scene.GetRootGameObjects();
				foreach(GameObject go in gos)
				{
					Destroy(go);
				}
			}
			catch
			{

			}
			WindowManager.openPops --;
			if(pop.prms.isPage)
			{
				WindowManager.CloseTopWindow();
			}
		}
	}

	[Serializable]
	public class Dom
	{
		public Canvas canvas;
		public RectTransform canvasRect;
		public Animator anim;
		public RectTransform popup;
		public ScrollRect content;
		public Text contentText;
		public GameObject closeIcon;
		public AudioSource sound;

		[Header("Buttons")]
		public GameObject buttonHolder;
		public Text cancelButton;
		public Text confirmButton;
		public RectTransform extraButtons;
		public GameObject extraButtonPref;

		[Header("Title")]
		public Text title;
		public GameObject icon;

		public Texture2D checkIcon;
		public Texture2D confirmIcon;
	}

	public class Data
	{
		public bool closing = false;
		public bool isText = false;
		public bool scrollToToggle = false;
		/// <summary>
		/// Each key maps to a pair of colours.
		/// </summary>
		public Dictionary<string, List<Color>> bgColors = new Dictionary<string, List<Color>>()
		{
			{"blue", new List<Color>() { new Color(0f, 0.384f, 0.662f, 1f), new Color(0f, 0.505f, 0.87f, 1f)}},
			{"brown", new List<Color>() { new Color(0.286f, 0.168f, 0.074f, 1f), new Color(0.482f, 0.286f, 0.133f, 1f)}},
		};
		public Dictionary<string, List<Color>> titleColors = new Dictionary<string, List<Color>>()
		{
			{"success", new List<Color>() { new Color(0f, 0.337f, 0.039f, 1f), new Color(0f, 0.505f, 0.054f, 1f)}},
			{"confirm", new List<Color>() { new Color(0f, 0.513f, 0.752f, 1f), new Color(0f, 0.752f, 1f, 1f)}},
		};
	}
	public class ExtraButton
	{
		public string id;
		public string text;
		public string icon = string.Empty;
	}
	public class Params
	{
		public bool isPage;
		public GameObject contentObject;
		public InitCB onInit;
		public ConfirmCB onConfirm;
		public GenericCB onClose;
		public float height;
		public float maxHeight;
		public float width;
		public float topPad;
		public float botPad;
		public int contTopPad;
		public int contLeftPad;
		public int contRightPad;
		public int contBotPad;
		public GameObject prePop;
		public GameObject postPop;
		public bool scrollToToggle;
		public int zIndex;
		public ExtraCB onExtra;

		/// <summary>
		/// cancelLabel and confirmLabel default to "default". The listing screen clears both to
		/// empty strings.
		/// </summary>
		public string color = "white";
		public string cancelLabel = "default";
		public string confirmLabel = "default";
		public bool closeIcon = true;
		public string contentText = string.Empty;
		public string title = string.Empty;
		public string type = string.Empty;

		public List<string> wrapTexts = new List<string>();
		public List<ExtraButton> extraButtons = new List<ExtraButton>();
	}
}
