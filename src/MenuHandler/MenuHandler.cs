using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MenuHandler
{
	public delegate void InlineNotificationCB();

	[Serializable]
	public class InlineNotificationDom
	{
		public Animator anim;
		public Text text;
		public RawImage icon;
		public Button button;
		public Texture[] typeIcons;
	}

	public class InlineNotification : MonoBehaviour
	{
		[HideInInspector]
		public bool closing;

		[SerializeField]
		private InlineNotificationDom dom = new InlineNotificationDom ();

		public void Show (string msg, int type = 0, InlineNotificationCB cb = null)
		{
			// A banner that is closing ignores new messages until AnimCB resets it.
			if (closing) {
				return;
			}
			closing = false;

			// Set data
			dom.text.text = msg;

			// Reset actions
			dom.button.onClick.RemoveAllListeners ();

			// Set icon
			Texture icon = dom.typeIcons [dom.typeIcons.Length <= type ? 0 : type];
			dom.icon.texture = icon;
			LayoutElement layout = dom.icon.GetComponent<LayoutElement> ();
			// The icon slot takes the texture's size in pixels.
			layout.preferredWidth = icon.width;
			layout.preferredHeight = icon.height;

			// Set action
			if (type > 0 && cb != null) {
				dom.button.interactable = true;
				dom.button.onClick.AddListener (delegate {
					cb.Invoke ();
				});
			} else {
				dom.button.interactable = false;
			}

			// Play animation
			dom.anim.enabled = true;
		}

		private void Close ()
		{
			if (closing) {
				return;
			}
			closing = true;
			dom.anim.Play ("Hide");
		}

		private void AnimCB ()
		{
			// Run from the hide animation; it resets the animator and hides the banner so the next
			// Show starts from the beginning.
			if (closing) {
				dom.anim.Rebind ();
				dom.anim.enabled = false;
				closing = false;
				gameObject.SetActive (false);
			}
		}

		void Update ()
		{
			// Any touch or left click anywhere starts closing the banner.
			if (Input.GetMouseButton (0)) {
				Close ();
			}
		}
	}

	public class Data
	{
		public bool aboutPopReady = false;

		public MissionData prevMission;

		public Dictionary<string, bool> partsCleaned = new Dictionary<string, bool> {
			{ "items_cont", false },
			{ "wlth", false }
		};

		// Wealth transition values
		public Vector2 inside = new Vector2 (-160f, 0f);
		public Vector2 outside = new Vector2 (5f, 0f);

		public bool switchPopReady = false;
		public bool contactPopReady = false, contactSubPopReady = false;
		public int actContactSubject = 1;

		public Dictionary<int, Notification> notes = new Dictionary<int, Notification> ();
		public List<int> noButNotes = new List<int> ();

		// Strings
		public string clanLang = string.Empty;
		public string clansLang = string.Empty;
	}

	[Serializable]
	public class Dom
	{
		public Animator anim;
		public Init.Init init;
		public InlineNotification inlineNote;

		[Header ("Items")]
		public CanvasGroup itemsBg;
		public ScrollRect itemsPanel;
		[HideInInspector]
		public CanvasGroup[] items;

		[Header ("Popups")]
		public GameObject notesPop;
		public GameObject notePref;
		public Texture noteIconCheck;
		public Texture noteIconFriend;
		public Texture noteIconGame;
		public Texture noteIconUnlock;
		public GameObject notesCount;
		public GameObject switchPop;

		public GameObject contactPop;
		public GameObject contactSubjectPop;

		public GameObject aboutPop;

		public GameObject missionPop;
		public Text missionDesc;
		public GameObject missionProgress;
		public Text missionProgressLabel;
		public Text missionProgressPercent;
		public RectTransform missionProgressBar;
		public Transform missionPrize;
		public Text missionPrizeLabel;
		public GameObject missionChar;
		public GameObject missionSkip;

		[Header ("Top Menu")]
		public GameObject topMenu;
		public GameObject pageHelp;
		public Text msgCount;
		public Text noteCount;
		public Text missCount;
		public RectTransform topButtons;
		public RectTransform homeButton;
		public RectTransform backButton;
		public RectTransform closeButton;
		public RectTransform openButton;
		public GameObject reloadButton;

		[Header ("Wealth Bar")]
		public RectTransform wealthBar;
		public Text wealthCoins;
		public Text wealthDiamonds;
		public Text wealthLives;
	}

}
