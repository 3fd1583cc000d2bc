/*
 * Runs the menu layer that stays across window loads: top buttons, side panel, wealth bar, the
 * menu popups and the inline notification banner. MenuHandler registers itself as
 * Helpers.menuHandler in Awake and wires every button in Start. In Update it watches the current
 * window name to adjust the top buttons and slide the wealth bar. Other code calls ShowInlineNote,
 * ActivateTopMenu and UpdateInfo, and UpdateInfo redraws badges and wealth from
 * DataManager.initData. The notes, mission, contact, switch and about popups reuse template
 * objects in Dom, while Data records which templates are filled, the note rows and the last
 * mission shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace MenuHandler
{
	public delegate void InlineNotificationCB();

	/// <summary>
	/// Scene references for the banner; typeIcons is indexed by notification type, and out-of-range
	/// types use index 0.
	/// </summary>
	[Serializable]
	public class InlineNotificationDom
	{
		public Animator anim;
		public Text text;
		public RawImage icon;
		public Button button;
		public Texture[] typeIcons;
	}

	/// <summary>
	/// One-line banner with a type icon. Show starts the animator, and any press while the banner
	/// is active calls Close, which plays Hide. AnimCB, called while closing, resets the animator
	/// and deactivates the object.
	/// </summary>
	public class InlineNotification : MonoBehaviour
	{
		/// <summary>
		/// Set from Close until AnimCB finishes hiding; while it is set, Show ignores new messages.
		/// </summary>
		[HideInInspector]
		public bool closing;

		[SerializeField]
		private InlineNotificationDom dom = new InlineNotificationDom ();

		public void Show (string msg, int type = 0, InlineNotificationCB cb = null)
		{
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
			if (closing) {
				dom.anim.Rebind ();
				dom.anim.enabled = false;
				closing = false;
				gameObject.SetActive (false);
			}
		}

		void Update ()
		{
			// Any held primary button, including a touch, starts closing, so the banner hides on
			// the first tap anywhere.
			if (Input.GetMouseButton (0)) {
				Close ();
			}
		}
	}

	public class Data
	{
		/// <summary>
		/// A ready flag means that popup's static texts were already filled; each is filled once.
		/// </summary>
		public bool aboutPopReady = false;

		/// <summary>
		/// The mission last shown in its popup. UpdateInfo counts a mission as new while its
		/// description differs from this one.
		/// </summary>
		public MissionData prevMission;

		/// <summary>
		/// items_cont is true while the side panel is closed; wlth is true while the wealth bar is
		/// slid out on Home.
		/// </summary>
		public Dictionary<string, bool> partsCleaned = new Dictionary<string, bool> {
			{ "items_cont", false },
			{ "wlth", false }
		};

		// Wealth transition values
		public Vector2 inside = new Vector2 (-160f, 0f);
		/// <summary>
		/// anchoredPosition targets for the wealth bar: outside on Home, inside elsewhere.
		/// </summary>
		public Vector2 outside = new Vector2 (5f, 0f);

		public bool switchPopReady = false;
		public bool contactPopReady = false, contactSubPopReady = false;
		/// <summary>
		/// Last contact subject chosen, 1 to 3; it starts at 1 and is kept between popups.
		/// </summary>
		public int actContactSubject = 1;

		/// <summary>
		/// Notes already built as rows in notesPop, keyed by note id.
		/// </summary>
		public Dictionary<int, Notification> notes = new Dictionary<int, Notification> ();
		/// <summary>
		/// Ids of notes whose mark-read button has been destroyed.
		/// </summary>
		public List<int> noButNotes = new List<int> ();

		// Strings
		public string clanLang = string.Empty;
		/// <summary>
		/// Clan item labels, chosen by whether the user has a clan; both are read once in Start.
		/// </summary>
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

	public class MenuHandler : MonoBehaviour
	{
		public Dom dom = new Dom ();

		private Data data = new Data ();
		/// <summary>
		/// Last window name seen by Update; a change triggers TopButtons.
		/// </summary>
		private string curWindow = string.Empty;
		/// <summary>
		/// The mission popup's copy of its content, kept so SkipMission can close that popup.
		/// </summary>
		private GameObject missionCont;

		void Awake ()
		{
			// Keeps this object, and the menu with it, across scene loads.
			DontDestroyOnLoad (gameObject);
			Helpers.menuHandler = this;
			// The first scene holds the data manager; its Start reads the stored account before the first reply.
			DataManager.Instance.enabled = true;
		}

		void Start ()
		{
			// Each listener is added once here.
			data.clanLang = Helpers.Lang ("home", "my_clan", true);
			data.clansLang = Helpers.Lang ("generic", "clans", true);
			// Removed again in OnDestroy.
			Helpers.OnWealthChange += this.Wealth;

			Wire (dom.homeButton, ToHome);
			Wire (dom.backButton, Back);
			Wire (dom.openButton, delegate {
				ToggleMenu (true);
			});
			Wire (dom.closeButton, delegate {
				ToggleMenu (false);
			});
			Wire (dom.itemsBg, delegate {
				ToggleMenu (false);
			});
			Wire (dom.reloadButton.transform, Reload);
			Wire (dom.pageHelp.transform, PageHelp);
			Wire (dom.msgCount.transform.parent.parent, delegate {
				ToPage ("Inbox");
			});
			Wire (dom.noteCount.transform.parent.parent, ShowNotes);
			Wire (dom.missCount.transform.parent.parent, ShowMission);

			// Side items, by the name of their object in the panel
			Dictionary<string, UnityAction> items = new Dictionary<string, UnityAction> {
				{ "Inbox", delegate { ToPage ("Inbox"); } },
				{ "Friends", delegate { ToPage ("Friends"); } },
				{ "Clan", delegate { ToPage ("Clan"); } },
				{ "Listing", delegate { ToPage ("Listing"); } },
				{ "Questions", delegate { ToPage ("Questions"); } },
				{ "Settings", delegate { ToPage ("Settings"); } },
				{ "Shop", delegate { ToShop (0); } },
				{ "Notes", ShowNotes },
				{ "Mission", ShowMission },
				{ "Contact", ShowContact },
				{ "Switch", ShowSwitch },
				{ "About", ShowAbout }
			};
			List<CanvasGroup> groups = new List<CanvasGroup> ();
			foreach (KeyValuePair<string, UnityAction> item in items) {
				// Each side item is found in the panel by object name, and the lower-cased name is
				// also its label's language key, so every name must exist in the panel.
				Transform obj = dom.itemsPanel.content.Find (item.Key);
				Wire (obj, item.Value);
				obj.GetComponentInChildren<Text> ().text = Helpers.Lang ("menu", item.Key.ToLower (), true);
				groups.Add (obj.GetComponent<CanvasGroup> ());
			}
			dom.items = groups.ToArray ();
			// Starts closed, which also marks items_cont so Back goes to the window manager.
			ToggleMenu (false);
		}

		void OnDestroy ()
		{
			Helpers.OnWealthChange -= this.Wealth;
		}

		void Update ()
		{
			// Nothing else takes the phone's back key for windows.
			if (Input.GetKeyUp (KeyCode.Escape)) {
				Back ();
			}
			// Polls for window changes; TopButtons runs once per change.
			if (WindowManager.curWindow != curWindow) {
				curWindow = WindowManager.curWindow;
				TopButtons ();
			}
		}

		private void Wire (Component target, UnityAction action)
		{
			// The target must carry a Button on the same object.
			target.GetComponent<Button> ().onClick.AddListener (action);
		}

		/* Called by others */

		public void ShowInlineNote (string text, int type, InlineNotificationCB cb)
		{
			// Activated first because the banner deactivates itself after hiding, and an inactive
			// object runs neither Update nor its animator.
			dom.inlineNote.gameObject.SetActive (true);
			dom.inlineNote.Show (text, type, cb);
		}

		public void ActivateTopMenu ()
		{
			// Shows the top menu and wealth bar, starts their animator and fills the badges.
			dom.topMenu.SetActive (true);
			dom.wealthBar.gameObject.SetActive (true);
			dom.anim.enabled = true;
			UpdateInfo ();
		}

		public void ToggleMenu (bool show)
		{
			// items_cont is set to the opposite of show, so Back knows whether to close the panel
			// or go back a window. The open and close buttons swap, and opening starts the
			// fade-in.
			data.partsCleaned ["items_cont"] = !show;
			dom.itemsBg.gameObject.SetActive (show);
			dom.itemsPanel.gameObject.SetActive (show);
			dom.openButton.gameObject.SetActive (!show);
			dom.closeButton.gameObject.SetActive (show);
			if (show) {
				StartCoroutine (ItemsIn ());
			}
		}

		// The background fades in, then the items one after another.
		private IEnumerator ItemsIn ()
		{
			foreach (CanvasGroup item in dom.items) {
				item.alpha = 0f;
			}
			// Example: at 60 frames a second t grows by about 0.083 per frame, so the background
			// takes about 12 frames (a fifth of a second); then each item appears on its own
			// frame.
			for (float t = 0f; t < 1f; t += Time.deltaTime * 5f) {
				dom.itemsBg.alpha = t;
				yield return null;
			}
			dom.itemsBg.alpha = 1f;
			foreach (CanvasGroup item in dom.items) {
				item.alpha = 1f;
				yield return null;
			}
		}

		public void UpdateInfo ()
		{
			// Counts notes with unread above 0 on both the top badge and the panel badge, shows a
			// mission badge of 1 or 0, and sets the clan label and the wealth.
			InitialData init = DataManager.initData;
			Count (dom.msgCount, init.unread_messages);
			int notes = 0;
			foreach (Notification note in init.notes) {
				if (note.unread > 0) {
					notes++;
				}
			}
			Count (dom.noteCount, notes);
			dom.notesCount.SetActive (notes > 0);
			dom.notesCount.GetComponentInChildren<Text> ().text = notes.ToString ();
			// The mission counts until its popup has shown it.
			bool newMission = init.mission != null && (data.prevMission == null || data.prevMission.mission_desc != init.mission.mission_desc);
			Count (dom.missCount, newMission ? 1 : 0);
			// Users with clan_id above 0 see the own-clan label; others see the clans label.
			dom.itemsPanel.content.Find ("Clan").GetComponentInChildren<Text> ().text = init.clan_id > 0 ? data.clanLang : data.clansLang;
			Wealth ();
		}

		/* Top menu */

		private void Count (Text count, int num)
		{
			count.text = num.ToString ();
			// The badge's parent is hidden for counts of zero or less.
			count.transform.parent.gameObject.SetActive (num > 0);
		}

		private void Wealth ()
		{
			// Also the handler for Helpers.OnWealthChange.
			UserParamsData param = DataManager.initData.user.param;
			dom.wealthCoins.text = Helpers.NumberFormat (param.money);
			dom.wealthDiamonds.text = Helpers.NumberFormat (param.diamonds);
			dom.wealthLives.text = param.lives.ToString ();
		}

		private void TopButtons ()
		{
			// Home shows its own wealth, so the bar slides out there.
			bool home = curWindow == "Home";
			dom.homeButton.gameObject.SetActive (!home);
			dom.backButton.gameObject.SetActive (!home);
			// The help button shows only when the language manager has a page for this window
			// name.
			dom.pageHelp.SetActive (LangManager.LangManager.PageExists (curWindow));
			// Every window change closes the side panel.
			ToggleMenu (false);
			// The slide runs only when Home is entered or left. Stopping by name halts a slide
			// still running, which works because the slide was also started by name.
			if (data.partsCleaned ["wlth"] != home) {
				data.partsCleaned ["wlth"] = home;
				StopCoroutine ("SlideWealth");
				StartCoroutine ("SlideWealth");
			}
		}

		private IEnumerator SlideWealth ()
		{
			// Moves the bar from its current place toward the target over about a quarter second
			// (t grows by 4 per second), then snaps to the target exactly.
			Vector2 from = dom.wealthBar.anchoredPosition;
			Vector2 to = data.partsCleaned ["wlth"] ? data.outside : data.inside;
			for (float t = 0f; t < 1f; t += Time.deltaTime * 4f) {
				dom.wealthBar.anchoredPosition = Vector2.Lerp (from, to, t);
				yield return null;
			}
			dom.wealthBar.anchoredPosition = to;
		}

		public void ToHome ()
		{
			Helpers.ClickSound ();
			ToggleMenu (false);
			// When Home is already shown, the only effect is closing the panel.
			if (WindowManager.curWindow != "Home") {
				Helpers.ShowLoading (delegate {
					WindowManager.LoadWindow ("Home");
				});
			}
		}

		public void Back ()
		{
			Helpers.ClickSound ();
			// The first press closes an open side panel; only when the panel is closed does it go
			// back a window.
			if (!data.partsCleaned ["items_cont"]) {
				ToggleMenu (false);
			} else {
				WindowManager.Back ();
			}
		}

		public void Reload ()
		{
			Helpers.ClickSound ();
			ToggleMenu (false);
			Helpers.ShowLoading (delegate {
				// Reloads through the same path as startup, which loads Home unless a pending
				// notification opens a window.
				dom.init.GetInitialInfo ();
			});
		}

		public void PageHelp ()
		{
			Helpers.ClickSound ();
			ToggleMenu (false);
			Helpers.ShowLoading (delegate {
				// Opens the help page named after the current window.
				WindowManager.LoadWindow ("Page", new Dictionary<string, object> { { "page", curWindow } });
			});
		}

		public void ToPage (string page)
		{
			Helpers.ClickSound ();
			ToggleMenu (false);
			Dictionary<string, object> prms = null;
			// Friends opens for the current user; Clan without a clan (clan_id 0) opens ClanList
			// instead.
			if (page == "Friends") {
				prms = new Dictionary<string, object> { { "user_id", DataManager.initData.user.id } };
			} else if (page == "Clan" && DataManager.initData.clan_id == 0) {
				page = "ClanList";
			}
			Helpers.ShowLoading (delegate {
				WindowManager.LoadWindow (page, prms);
			});
		}

		public void ToShop (int tab = 0)
		{
			Helpers.ClickSound ();
			ToggleMenu (false);
			// Unlike ToPage, this shows the inline indicator and loads Shop directly with the tab
			// index.
			Helpers.InlineLoading ();
			WindowManager.LoadWindow ("Shop", new Dictionary<string, object> { { "tab", tab } });
		}

		/* Notes */

		public void ShowNotes ()
		{
			Helpers.ClickSound ();
			ToggleMenu (false);
			Notification[] notes = DataManager.initData.notes;
			// With no notes only an error message is shown.
			if (notes.Length == 0) {
				Helpers.ShowMessage (Helpers.Lang ("menu", "msg_no_notes", false), "error");
				return;
			}
			// Rows stay in the template by note id; read notes lose their button.
			foreach (int id in new List<int> (data.notes.Keys)) {
				// Rows for notes no longer in the initial data are destroyed first.
				if (Array.FindIndex (notes, n => n.id == id) < 0) {
					Destroy (dom.notesPop.transform.Find (id.ToString ()).gameObject);
					data.notes.Remove (id);
				}
			}
			foreach (Notification note in notes) {
				Transform row;
				// Existing rows are reused and only the cached note is replaced; new notes get a
				// row named by their id, filled once.
				if (data.notes.ContainsKey (note.id)) {
					row = dom.notesPop.transform.Find (note.id.ToString ());
				} else {
					row = Instantiate (dom.notePref, dom.notesPop.transform, false).transform;
					row.name = note.id.ToString ();
					row.gameObject.SetActive (true);
					row.Find ("Icon").GetComponent<RawImage> ().texture = NoteIcon (note.type);
					row.Find ("Text").GetComponent<Text> ().text = Helpers.Persian (note.text);
					row.Find ("Button").GetComponentInChildren<Text> ().text = Helpers.Lang ("menu", "mark_read", true);
				}
				data.notes [note.id] = note;
				// A note that has become read loses its button once; noButNotes prevents a second
				// Destroy.
				if (note.unread == 0 && !data.noButNotes.Contains (note.id)) {
					Destroy (row.Find ("Button").gameObject);
					data.noButNotes.Add (note.id);
				}
			}
			WindowManager.Popup (new Popup.Params {
				title = Helpers.Lang ("menu", "notes", true),
				contentObject = dom.notesPop,
				color = "blue",
				confirmLabel = string.Empty,
				onInit = delegate (GameObject cont) {
					// Listeners go on the popup's copy, found by the same row names, so the row
					// passed to ReadNote is the copy's row. id is copied into a local so each
					// closure keeps its own note.
					foreach (Notification note in notes) {
						if (!data.noButNotes.Contains (note.id)) {
							int id = note.id;
							Transform row = cont.transform.Find (id.ToString ());
							row.Find ("Button").GetComponent<Button> ().onClick.AddListener (delegate {
								ReadNote (id, row);
							});
						}
					}
				}
			});
		}

		private Texture NoteIcon (int type)
		{
			// Types 1, 2 and 3 map to the friend, game and unlock icons; any other type gets the
			// check icon.
			switch (type) {
			case 1:
				return dom.noteIconFriend;
			case 2:
				return dom.noteIconGame;
			case 3:
				return dom.noteIconUnlock;
			}
			return dom.noteIconCheck;
		}

		private void ReadNote (int id, Transform row)
		{
			Helpers.ClickSound ();
			Helpers.InlineLoading ();
			APIManager.CallAPI<GeneralResult> ("ap_set_note_read", new Dictionary<string, object> { { "note_id", id } }, delegate (GeneralResult res, APIRetType ret) {
				if (ret == APIRetType.Success) {
					// The button is destroyed in both the popup copy and the template, so
					// reopening the popup shows the note without one; UpdateInfo then redraws the
					// badges.
					data.notes [id].unread = 0;
					data.noButNotes.Add (id);
					Destroy (row.Find ("Button").gameObject);
					Destroy (dom.notesPop.transform.Find (id + "/Button").gameObject);
					UpdateInfo ();
				} else {
					Helpers.ShowMessage (Helpers.Lang ("generic", "msg_server_error_continue", false), "error");
				}
				Helpers.InlineLoading (false);
			});
		}

		/* Mission */

		public void ShowMission ()
		{
			Helpers.ClickSound ();
			ToggleMenu (false);
			MissionData mission = DataManager.initData.mission;
			if (mission == null) {
				Helpers.ShowMessage (Helpers.Lang ("menu", "msg_no_mission", false), "error");
				return;
			}
			// Marking this mission as seen clears its badge in UpdateInfo.
			data.prevMission = mission;
			UpdateInfo ();

			// The wrap length comes from the text's width and font size.
			dom.missionDesc.text = Helpers.PersianWrap (mission.mission_desc, Helpers.WrapSize (dom.missionDesc.rectTransform.rect.width, dom.missionDesc.fontSize));
			// -1 is a mission without progress.
			dom.missionProgress.SetActive (mission.progress >= 0);
			if (mission.progress >= 0) {
				dom.missionProgressLabel.text = Helpers.Lang ("menu", "progress", true);
				dom.missionProgressPercent.text = mission.progress + "%";
				// Example: progress 40 sets the bar's right anchor to 0.4 of its parent.
				dom.missionProgressBar.anchorMax = new Vector2 (mission.progress / 100f, dom.missionProgressBar.anchorMax.y);
			}
			dom.missionPrizeLabel.text = Helpers.Lang ("generic", "prize", true);
			// Each prize icon shows only for amounts above 0.
			MissionPrize ("Coin", mission.mission_money);
			MissionPrize ("Diamond", mission.mission_diamonds);
			MissionPrize ("Score", mission.mission_scores);
			// The skip button shows only when skipping costs something.
			dom.missionSkip.SetActive (mission.mission_skip_cost > 0);
			dom.missionSkip.GetComponentInChildren<Text> ().text = Helpers.Persian (Helpers.Lang ("menu", "skip_mission", false).Replace ("{num}", mission.mission_skip_cost.ToString ()));

			WindowManager.Popup (new Popup.Params {
				title = Helpers.Lang ("menu", "mission", true),
				contentObject = dom.missionPop,
				color = "blue",
				confirmLabel = string.Empty,
				onInit = delegate (GameObject cont) {
					missionCont = cont;
					// The popup shows a copy, which has none of the template's listeners.
					cont.transform.Find (dom.missionSkip.name).GetComponent<Button> ().onClick.AddListener (SkipMission);
				}
			});
		}

		private void MissionPrize (string name, int amount)
		{
			Transform prize = dom.missionPrize.Find (name);
			prize.gameObject.SetActive (amount > 0);
			prize.GetComponentInChildren<Text> ().text = Helpers.NumberFormat (amount);
		}

		// The skip button of the mission popup.
		public void SkipMission ()
		{
			Helpers.ClickSound ();
			// Without enough diamonds the low-wealth handler runs and no request is sent.
			if (DataManager.initData.user.param.diamonds < DataManager.initData.mission.mission_skip_cost) {
				Helpers.LowWealth ("diamond", null);
				return;
			}
			Helpers.InlineLoading ();
			APIManager.CallAPI<GeneralResult> ("ap_set_mission_skip", null, delegate (GeneralResult res, APIRetType ret) {
				if (ret == APIRetType.Success) {
					// The initial data is reloaded before the popup is closed through its
					// content's scene and the badges are redrawn.
					Helpers.LoadInitData (delegate {
						Helpers.InlineLoading (false);
						WindowManager.ClosePopup (missionCont.scene);
						Helpers.ShowMessage (Helpers.Lang ("menu", "msg_mission_skipped", false), "success");
						UpdateInfo ();
					});
				} else {
					Helpers.InlineLoading (false);
					// Falls back to a generic server error text when the reply has none.
					Helpers.ShowMessage (res.txt != string.Empty ? res.txt : Helpers.Lang ("generic", "msg_server_error_continue", false), "error");
				}
			});
		}

		/* Contact */

		public void ShowContact ()
		{
			Helpers.ClickSound ();
			ToggleMenu (false);
			// The subject label is refreshed from the remembered subject each time; the other
			// labels are set once.
			dom.contactPop.transform.Find ("Subject/Input/Output").GetComponent<Text> ().text = Helpers.Lang ("menu", "contact_type_" + data.actContactSubject, true);
			if (!data.contactPopReady) {
				dom.contactPop.transform.Find ("Subject/Input/Label").GetComponent<Text> ().text = Helpers.Lang ("generic", "subject", true);
				dom.contactPop.transform.Find ("Body/Input/Box").GetComponent<Text> ().text = Helpers.Lang ("generic", "msg_contact_body", true);
				dom.contactPop.transform.Find ("Body/Desc/BG/Text").GetComponent<Text> ().text = Helpers.Lang ("generic", "msg_contact_body_desc", true);
				data.contactPopReady = true;
			}
			WindowManager.Popup (new Popup.Params {
				title = Helpers.Lang ("menu", "contact", true),
				contentObject = dom.contactPop,
				color = "blue",
				confirmLabel = Helpers.Lang ("generic", "send", true),
				onInit = delegate (GameObject cont) {
					// The subject field opens the picker; the choice is stored and written into
					// this popup copy.
					cont.transform.Find ("Subject/Input").GetComponent<Button> ().onClick.AddListener (delegate {
						ContactSubject (delegate (int type) {
							data.actContactSubject = type;
							cont.transform.Find ("Subject/Input/Output").GetComponent<Text> ().text = Helpers.Lang ("menu", "contact_type_" + type, true);
						});
					});
				},
				onConfirm = delegate (GameObject cont) {
					string body = Helpers.CleanText (cont.transform.Find ("Body").GetComponentInChildren<InputField> ().text);
					// An empty body keeps the popup open with an error.
					if (body == string.Empty) {
						Helpers.ShowMessage (Helpers.Lang ("menu", "msg_enter_contact", false), "error");
						return false;
					}
					Helpers.InlineLoading ();
					APIManager.CallAPI<GeneralResult> ("ap_set_contact_message", new Dictionary<string, object> {
						{ "type", data.actContactSubject },
						{ "body", body }
					}, delegate (GeneralResult res, APIRetType ret) {
						if (ret == APIRetType.Success) {
							WindowManager.ClosePopup (cont.scene);
							Helpers.ShowMessage (Helpers.Lang ("menu", "msg_contact_success", false), "success");
						} else if (res.txt != string.Empty) {
							Helpers.ShowMessage (res.txt, "error");
						}
						Helpers.InlineLoading (false);
					});
					// Closed from the reply on success only.
					return false;
				}
			});
		}

		// Subjects 1 to 3 are cloned from the "Item" template; each toggle is named by its subject.
		private void ContactSubject (ReportSubCB cb)
		{
			// Only the first call clones the three toggles and destroys the template; later calls
			// set isOn from the toggle names.
			if (!data.contactSubPopReady) {
				GameObject item = dom.contactSubjectPop.transform.Find ("Item").gameObject;
				// The template joins the toggle group before cloning, so every clone is in the
				// group.
				item.GetComponent<Toggle> ().group = dom.contactSubjectPop.GetComponent<ToggleGroup> ();
				for (int i = 1; i <= 3; i++) {
					GameObject subj = Instantiate (item, dom.contactSubjectPop.transform, false);
					subj.name = i.ToString ();
					subj.transform.Find ("Label").GetComponent<Text> ().text = Helpers.Lang ("menu", "contact_type_" + i, true);
					subj.GetComponent<Toggle> ().isOn = i == data.actContactSubject;
				}
				Destroy (item);
				data.contactSubPopReady = true;
			} else {
				foreach (Toggle tg in dom.contactSubjectPop.GetComponentsInChildren<Toggle> ()) {
					tg.isOn = tg.name == data.actContactSubject.ToString ();
				}
			}
			WindowManager.Popup (new Popup.Params {
				title = Helpers.Lang ("generic", "subject", true),
				contentObject = dom.contactSubjectPop,
				color = "blue",
				confirmLabel = string.Empty,
				cancelLabel = string.Empty,
				onConfirm = delegate (GameObject cont) {
					// The subject comes from the name of the first toggle that is on; with none
					// on, cb is not called.
					foreach (Toggle tg in cont.GetComponentsInChildren<Toggle> ()) {
						if (tg.isOn) {
							cb (Convert.ToInt32 (tg.name));
							break;
						}
					}
					return true;
				}
			});
		}

		/* Switch account and about */

		public void ShowSwitch ()
		{
			Helpers.ClickSound ();
			ToggleMenu (false);
			// The description and field labels are filled once.
			if (!data.switchPopReady) {
				dom.switchPop.transform.Find ("Desc").GetComponent<Text> ().text = Helpers.Lang ("menu", "msg_switch_desc", false);
				dom.switchPop.transform.Find ("Username/Label").GetComponent<Text> ().text = Helpers.Lang ("generic", "username", true);
				dom.switchPop.transform.Find ("Pass/Label").GetComponent<Text> ().text = Helpers.Lang ("generic", "user_code", true);
				data.switchPopReady = true;
			}
			WindowManager.Popup (new Popup.Params {
				title = Helpers.Lang ("menu", "switch", true),
				contentObject = dom.switchPop,
				color = "blue",
				wrapTexts = new List<string> { "Desc" },
				onConfirm = delegate (GameObject cont) {
					string username = Helpers.CleanText (cont.transform.Find ("Username").GetComponentInChildren<InputField> ().text);
					string pass = Helpers.CleanText (cont.transform.Find ("Pass").GetComponentInChildren<InputField> ().text);
					// Both fields are required after cleaning.
					if (username == string.Empty || pass == string.Empty) {
						Helpers.ShowMessage (Helpers.Lang ("menu", "msg_enter_switch", false), "error");
						return false;
					}
					Helpers.InlineLoading ();
					// The user code of another account logs this device into it.
					APIManager.CallAPI<RegisterResult> ("ap_login", new Dictionary<string, object> {
						{ "username", username },
						{ "pass", pass },
						{ "device_id", Helpers.DeviceId () },
						{ "android_id", Helpers.AndroidId () }
					}, delegate (GeneralResult res, APIRetType ret) {
						Helpers.InlineLoading (false);
						// On success the new api key is saved, the popup closes and initial data
						// reloads for that account; on failure the popup stays open with an error.
						if (ret == APIRetType.Success) {
							DataManager.accData.apiKey = (res as RegisterResult).result;
							DataManager.SaveAccountInfo ();
							WindowManager.ClosePopup (cont.scene);
							Helpers.ShowLoading (delegate {
								dom.init.GetInitialInfo ();
							});
						} else {
							Helpers.ShowMessage (res.txt != string.Empty ? res.txt : Helpers.Lang ("menu", "msg_switch_fail", false), "error");
						}
					});
					// The popup closes from the reply, not from this return.
					return false;
				}
			});
		}

		public void ShowAbout ()
		{
			Helpers.ClickSound ();
			ToggleMenu (false);
			// The description and version text are filled once.
			if (!data.aboutPopReady) {
				dom.aboutPop.transform.Find ("Desc").GetComponent<Text> ().text = Helpers.Lang ("menu", "msg_about", false);
				dom.aboutPop.transform.Find ("Version").GetComponent<Text> ().text = Helpers.Persian (Helpers.Lang ("settings", "version_desc", false).Replace ("{version}", Application.version));
				data.aboutPopReady = true;
			}
			WindowManager.Popup (new Popup.Params {
				title = Helpers.Lang ("menu", "about", true),
				contentObject = dom.aboutPop,
				color = "blue",
				confirmLabel = string.Empty,
				wrapTexts = new List<string> { "Desc" }
			});
		}
	}

}
