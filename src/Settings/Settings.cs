/*
 * Drives the settings scene. It loads the user's full profile, or embedded JSON when no initial
 * data exists, and copies the editable fields into a baseline SubmitData (oData) and a working
 * copy (nData). It then fills the personal, security and invite tabs from nData. Inputs, toggles
 * and choice popups write into nData by reflected field name, and each write compares nData with
 * oData to enable or grey the submit and cancel buttons. Submit validates the active tab through a
 * reflected Validate method and posts nData; on success nData becomes the new baseline, while
 * Reset copies the baseline back and redraws.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Pathfinding.Serialization.JsonFx;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Toggle = UnityEngine.UI.Toggle;
using Generic.Tabs;

namespace Settings {

	public class Settings : GameScene {

		/// <summary>
		/// Lower-case tab key; it must equal the lower-cased name of a content ScrollRect and, once
		/// capitalised, the suffix of a Validate method.
		/// </summary>
		[SerializeField]
		private string activeTab = "";
		[SerializeField]
		private Dom dom = new Dom();
		/// <summary>
		/// Keys of popups whose option rows are already built or localised, so later openings only
		/// re-check the current value.
		/// </summary>
		private List<string> readyPopups = new List<string>();
		/// <summary>
		/// Tab contents keyed by lower-cased GameObject name, filled once by InitContents.
		/// </summary>
		private Dictionary<string, GameObject> contents = new Dictionary<string, GameObject>();

		/// <summary>
		/// Full user record from the server; null until GetData finishes, so no handler may run
		/// before InitPage.
		/// </summary>
		private UserData data;
		/// <summary>
		/// Character count per wrapped line for the long Persian descriptions, measured from
		/// passDesc before any text is set.
		/// </summary>
		private int wrapLen = 0;
		/// <summary>
		/// Baseline of the last saved values; IsDataChanged compares nData against it.
		/// </summary>
		private SubmitData oData = new SubmitData();
		/// <summary>
		/// Working copy that every input edits and that Submit serializes.
		/// </summary>
		private SubmitData nData = new SubmitData();

		private static GenericCB oc = null;

	    #region SETUP

		void Start () {
			base.Start ();
			// Nothing else populates the page; every later step runs from GetData's callback or
			// its fallback branch.
			GetData ();
		}

		private void GetData() {
			// test
			if (DataManager.initData == null) {
				// With no initial data loaded, both initData and the user record come from
				// embedded JSON literals and the page is built with no API call.
				DataManager.initData = JsonReader.Deserialize<InitialData> (@"{""user"":{""id"":1,""role"":3,""username"":""mansooramin"",""name"":""منصور"",""group_id"":1,""access"":0,""photo"":"""",""invitation_code"":""3001"",""diamond"":108,""coin"":506,""life"":77,""ticket"":33,""lastlogin"":1503979644,""prc"":99,""room"":null,""new_daily_gift_available"":false,""new_daily_gift_level"":3,""daily_gift_wait"":0,""dgm"":[{""c"":20,""t"":""c"",""n"":500},{""c"":5,""t"":""l"",""n"":1},{""c"":30,""t"":""c"",""n"":900},{""c"":15,""t"":""d"",""n"":10}],""verified"":true,""notif_message"":""انتقال طرفداران کاربر را منصور ( 1 ) تایید کرد"",""xch"":[1000,500,100,100],""get_ticket"":[{""c"":100,""t"":3,""n"":1},{""c"":500,""t"":3,""n"":7},{""c"":1000,""t"":3,""n"":15}],""sale"":[5,11,21],""new_message"":{""body"":""کاربر برای شما یک جایزه به ارزش 1 الماس ارسال کرده است"",""g"":""ultra"",""bodyVars"":[""کاربر"",""1"",""الماس""],""imgs"":[]},""new_private"":[],""new_notif"":[{""time"":1503979600,""id"":1062,""kind"":""friend_request"",""sender"":174,""content"":[""174"",""حسین مهراجی""],""unseen"":false,""seen"":1503979643,""edit_at"":0,""count"":1}]},""config"":{""daily_gift_chance"":{""level1"":0.8,""diamond"":0.02,""life"":0.1,""level0"":0.08},""daily_bonus_range"":{""coin"":[100000,150000],""diamond"":[15,30],""life"":[10,15]},""games"":{""farsi"":{""points"":{""player"":[10,10,10,10,10,10,-10,-10,-10,-10,-10],""adv"":[-10,-10,-10,-10,-10,50,10,10,10,10,10]},""xch"":{""other"":[{""rate"":5,""offer"":25},{""rate"":10,""offer"":100},{""rate"":50,""offer"":1000},{""rate"":100,""offer"":10000},{""rate"":5000,""offer"":1000000}]},""time"":{""reg-q"":[40,100],""choice-q"":[15,100],""fill-q"":[40,100],""event-q"":[40,100],""mood-q"":[30,100],""memo-q"":[20,100],""describe-q"":[70,100],""logical-q"":[30,100],""sort-q"":[40,100],""translate-q"":[50,100],""m-choice-q"":[20,100]},""type"":{""a"":[10,999,30],""b"":[10,999,15],""c"":[10,999,1]},""round"":10,""match"":{""item"":{}},""discReason"":[-3,-1],""initLoad"":5000,""startToken"":{}},""gerdoo"":{""points"":{},""xch"":{""capital"".........""static"":6},""timeout"":15}},""pages"":{""ld"":{""time"":5,""offer"":25},""gift_inv"":{""time"":60,""offer"":1,""xch"":6},""profile_share"":{""offer"":5,""once"":true}},""ap_get_friends"":50,""tournament"":{""round"":4,""duration"":180},""store?"":[{""l"":"""",""p"":""ir.ralvirio.bamboo"",""t"":""google_play"",""pre"":"".............================..........."">{33} cased.");
				
				data = JsonReader.Deserialize<UserData> (@"{""friends"":[{""id"":174,""role"":63,""username"":""fardan5"",""name"":""حسین مهراجی"",""group_id"":1,""access"":0.................................................""practices"":[],""param"":{""einvite"":1,""bonus"":0,""already_invited"":[],""already_shared"":[],""pm"":10,""snd"":1,""msc"":1,""fr"":1,""last_match"":11,""flags"":{""rec"":0,""image"":0,""pm"":10,""snd"":1,""msc"":1,""fr"":1},""q_level"":15,""sawsan_given_qs"":[],""sawsan_answered_qs"":[]}}");
				
				InitPage ();
			} else {
				// A "tab" window parameter preselects the tab; otherwise activeTab keeps its
				// serialized value.
				var p = WindowManager.GetWinParams(sceneName);
				if(p.ContainsKey("tab")) {
					activeTab = p["tab"].ToString();
				}
				
				APIManager.CallAPI<UserData> (
					"ap_get_full_user",
					new Dictionary<string, object>(),
					delegate(GeneralResult res, APIRetType ret) {
						// On failure InitPage never runs, so the page stays unpopulated; the loading
						// is hidden and the server's error shown.
						if(ret == APIRetType.Success) {
							data = res as UserData;
							InitPage ();
						} else {
							Helpers.HideLoading ();
							if(res.txt != string.Empty) {
								Helpers.ShowMessage (res.txt, "error");
							}
						}
					}
				);
			}
		}

		private void InitPage() {
			// Server values become the baseline; the flag fields are read only when present,
			// otherwise they keep SubmitData's defaults.
			oData.first_name = data.first_name;
			oData.province = data.province;
			oData.sex = data.sex;
			oData.email = data.email;
			oData.password = data.password;
			if(data.param.flags.ContainsKey("pm")) {
				oData.pm = Convert.ToInt32(data.param.flags["pm"]);
			}
			if(data.param.flags.ContainsKey("fr")) {
				oData.fr = Convert.ToInt32(data.param.flags["fr"]);
			}
			if(data.param.flags.ContainsKey("snd")) {
				oData.snd = Convert.ToInt32(data.param.flags["snd"]);
			}
			if(data.param.flags.ContainsKey("msc")) {
				oData.msc = Convert.ToInt32(data.param.flags["msc"]);
			}

			// Copies oData into nData so both start equal and no change is detected on open.
			SyncData ();

			// The coroutine runs up to its first yield right away, so the Tabs component gets
			// activeTab before InitContents reads it.
			StartCoroutine (InitTabs ());
			InitContents ();
			InitFooter ();
			// Must be computed before Init(true), because InitSecurity and InitInvite pass wrapLen
			// to PersianWrap.
			wrapLen = Helpers.WrapSize (dom.passDesc.GetComponent<RectTransform> ().rect.width, dom.passDesc.GetComponent<Text> ().fontSize);

			// first = true also sets the static labels; Reset calls Init(false) to refresh only
			// the values.
			Init (true);
		}

		private void Init(bool first = false) {
			InitPersonal (first);
			InitSecurity (first);
			InitInvite (first);
		}	

		private void InitPersonal(bool first = false) {
			if(first) {
				dom.avatarLabel.text = Helpers.Lang("settings", "avatar", true);
				dom.nameInput.transform.Find ("Label").GetComponent<Text> ().text = Helpers.Lang ("generic", "name", true);
				dom.usernameInput.transform.Find ("Label").GetComponent<Text> ().text = Helpers.Lang ("generic", "username", true);
				var cost = DataManager.initData.config.username_change_diam;
				// Replaces the {cost} placeholder with the localised diamond word and the
				// configured cost, wrapped in a colour tag.
				dom.usernameDesc.text = Helpers.Lang("settings", "username_desc", true).Replace("{cost}", "<color=#ffd100>" + Helpers.Lang ("generic", "diamond", true) + " " + cost.ToString () + "</color>");
				dom.provinceLabel.text = Helpers.Lang("settings", "province", true);
				dom.sexLabel.text = Helpers.Lang("settings", "sex", true);
				dom.soundLabel.text = Helpers.Lang("settings", "sounds", true);
				dom.soundDesc.text = Helpers.Lang ("settings", "msg_sounds_desc", true);
				dom.musicLabel.text = Helpers.Lang("settings", "music", true);
				dom.musicDesc.text = Helpers.Lang ("settings", "msg_music_desc", true);
			}
			// The avatar is drawn from data.photo, not nData, so it is outside change detection
			// and Reset.
			Helpers.Avatar (dom.avatar, data.photo, false);
			dom.nameInput.text = nData.first_name;
			dom.provinceValue.text = Helpers.Persian(nData.province);
			// Label key is built from the numeric value, e.g. a sex of 2 reads "sex_2".
			dom.sexValue.text = Helpers.Lang ("settings", "sex_" + nData.sex, true);
			dom.soundToggle.SetValue (Convert.ToBoolean (nData.snd));
			dom.musicToggle.SetValue (Convert.ToBoolean (nData.msc));
		}

		private void InitSecurity(bool first = false) {
			if(first) {
				dom.emailInput.transform.Find ("Label").GetComponent<Text> ().text = Helpers.Lang ("generic", "email", true);
				dom.passInput.transform.Find ("Label").GetComponent<Text> ().text = Helpers.Lang("generic", "user_code", true);
				dom.passDesc.text = Helpers.PersianWrap (Helpers.Lang ("settings", "pass_desc", false), wrapLen);
				dom.pmLabel.text = Helpers.Lang("settings", "pm", true);
				dom.frLabel.text = Helpers.Lang("settings", "friend_request", true);
			}

			dom.emailInput.text = nData.email;
			dom.passInput.text = nData.password;
			// Same key scheme as sex: a pm of 10 reads "pm_10".
			dom.pmValue.text = Helpers.Lang ("settings", "pm_" + nData.pm, true);
			dom.frToggle.SetValue (Convert.ToBoolean (nData.fr));
		}

		private void InitInvite(bool first = false) {
			if(first) {
				dom.codeInput.transform.Find ("Label").GetComponent<Text> ().text = Helpers.Lang ("settings", "code", true);
				dom.codeDesc.text = Helpers.PersianWrap (Helpers.Lang ("settings", "code_desc", false), wrapLen);
				// Set only on the first pass, because the code is not part of nData and Reset
				// never changes it.
				dom.codeInput.text = data.invitation_code;
				
				// The inviter row and invite description start hidden and are shown only when
				// invited is not 1.
				if(data.invited != 1) {
					dom.inviterLabel.transform.parent.parent.gameObject.SetActive(true);
					dom.inviteDesc.transform.parent.gameObject.SetActive(true);

					dom.inviterLabel.text = Helpers.Lang ("settings", "inviter", true);
					dom.inviterDesc.text = Helpers.PersianWrap (Helpers.Lang ("settings", "inviter_desc", false), wrapLen);
					dom.inviteDesc.text = Helpers.PersianWrap (Helpers.Lang ("settings", "invite_tab_desc", false), wrapLen);
				}
				
				dom.inviteLabel.text = Helpers.Lang ("settings", "invite_via_share", true);
				dom.friendsLabel.text = Helpers.Lang ("settings", "invited_friends", true);
			}
		}

		private void InitFooter() {
			dom.submitButton.text = Helpers.Lang ("generic", "submit", true);
			dom.resetButton.text = Helpers.Lang ("generic", "cancel", true);

			// The {version} placeholder takes the build version from Application.version.
			dom.version.text = Helpers.Persian (Helpers.Lang ("settings", "version_desc", false)
			                                    .Replace ("{version}", Application.version)
			                                    );
		}

		IEnumerator InitTabs() {
			var tabs = dom.tabs.GetComponent<Generic.Tabs.Tabs> ();
			tabs.activeTab = activeTab;
			tabs.enabled = true;
			// wait for other function to finish doing every thing
			// so you can add your own button click functionality
			yield return new WaitForEndOfFrame ();
			tabs.clickCB = this.ActivateTab;

			// set titles
			foreach (var item in tabs.tabs) {
				// Each button's title key is "tab_" plus its tab key.
				item.Value.GetComponentInChildren<Text>().text = Helpers.Lang ("settings", "tab_" + item.Key, true);
			}

			// The loading screen stays up until the tab titles are set.
			Helpers.HideLoading ();
		}

		private void InitContents() {
			var conts = dom.contents.GetComponentsInChildren<ScrollRect> ();
			foreach(var c in conts) {
				// Lower-cased so it matches activeTab; Dictionary.Add throws on a duplicate name,
				// so this must run only once.
				var cName = c.gameObject.name.ToLower();
				contents.Add (cName, c.gameObject);
				// Only the starting tab is made visible and clickable here; the others keep their
				// authored CanvasGroup state.
				if(activeTab == cName) {
					var cgroup = c.gameObject.GetComponent<CanvasGroup>();
					cgroup.alpha = 1f;
					cgroup.blocksRaycasts = true;
					cgroup.interactable = true;
				}
			}
		}

	    #endregion

	    #region ACTIONS

		/// <summary>
		/// Fades both contents at once and updates activeTab, so Submit then validates the newly
		/// shown tab.
		/// </summary>
		private void ActivateTab(string newTab, string oldTab) {
			StartCoroutine (ToggleContent (oldTab, false));
			StartCoroutine (ToggleContent (newTab, true));
			activeTab = newTab;
		}

	    public string GetActiveTab() {
	        // Capitalises the first letter, e.g. "security" becomes "Security"; activeTab must be
	        // non-empty, since First throws on an empty string.
	        return activeTab.First().ToString().ToUpper() + activeTab.Substring(1);
	    }

		IEnumerator ToggleContent(string name, bool show) {
			// Interactivity switches at once, before the fade, so a hidden tab stops taking clicks
			// right away.
			var cont = contents [name].GetComponent<CanvasGroup> ();
			cont.interactable = show;
			cont.blocksRaycasts = show;
			
			// The step is fixed from the first frame's delta; at about 60 fps it is 0.0167 × 4 ≈
			// 0.067, so a fade takes about 15 frames.
			float speed = Time.deltaTime * 4f;

			if (show) {
				// show
				for (float t = 0f; t <= 1f; t += speed) {
					cont.alpha = t;
					yield return new WaitForEndOfFrame ();
				}
				// The loop can stop short of 1, so the end value is set explicitly (0 when
				// hiding).
				cont.alpha = 1f;
			} else { 
				// hide
				for (float t = 1f; t >= 0f; t -= speed) {
					cont.alpha = t;
					yield return new WaitForEndOfFrame ();
				}
				cont.alpha = 0f;
			}
		}

		public void ProvincesPopup() {
			Helpers.ClickSound ();
			var pe = readyPopups.Contains ("provinces");
			
			// Once built, the rows only need their toggles matched to the current province.
			if (pe) {
				var chks = dom.provincesPopup.GetComponentsInChildren<Checkbox> ();
				foreach (var c in chks) {
					c.GetComponent<Toggle>().isOn = (c.chkValue == nData.province);
				}
			} else {
				// create
				var pref = dom.provincesPopup.transform.GetChild (0).gameObject;
				foreach (var p in DataManager.provinces) {
					var go = GameObject.Instantiate (pref);
					go.transform.SetParent (dom.provincesPopup.transform, false);
					go.GetComponentInChildren<Text> ().text = Helpers.Persian (p);
					if (p == nData.province) {
						go.GetComponent<Toggle> ().isOn = true;
					}
					go.GetComponent<Checkbox>().chkValue = p;
				}
				
				GameObject.Destroy (pref);
				readyPopups.Add ("provinces");
			}
			
			// show popup
			WindowManager.Popup (new Popup.Params () {
				title = Helpers.Lang ("settings", "province", true),
				contentObject = dom.provincesPopup,
				color = "blue",
				confirmLabel = "",
				cancelLabel = "",
				scrollToToggle = true,
				onConfirm = delegate(GameObject cont) {
					// Takes the first toggle that is on; if none is, the province stays unchanged.
					var toggles = cont.GetComponentsInChildren<Toggle> ();
					foreach (var t in toggles) {
						if (t.isOn) {
							ChangeValue ("province", t.GetComponent<Checkbox>().chkValue);
							dom.provinceValue.text = Helpers.Persian (nData.province);
							break;
						}
					}
					return true;
				}
			});
		}

		public void SexPopup() {
			Helpers.ClickSound ();
			var pe = readyPopups.Contains ("sex");

			// The options already exist under sexPopup; only their labels are localised, on the
			// first opening.
			var chks = dom.sexPopup.GetComponentsInChildren<Checkbox> ();
			foreach (var c in chks) {
				if(!pe) {
					c.GetComponentInChildren<Text>().text = Helpers.Lang ("settings", "sex_" + c.chkValue, true);
				}
				// chkValue is compared as a string with the int field, e.g. "1" against
				// 1.ToString().
				c.GetComponent<Toggle>().isOn = (c.chkValue == nData.sex.ToString());
			}
			
			if(!pe) {
				readyPopups.Add ("sex");
			}
			
			// show popup
			WindowManager.Popup (new Popup.Params () {
				title = Helpers.Lang ("settings", "sex", true),
				contentObject = dom.sexPopup,
				color = "blue",
				confirmLabel = "",
				cancelLabel = "",
				onConfirm = delegate(GameObject cont) {
					var toggles = cont.GetComponentsInChildren<Toggle> ();
					foreach (var t in toggles) {
						if (t.isOn) {
							// chkValue must be a numeric string, because the sex field takes an
							// int.
							ChangeValue ("sex", Convert.ToInt32 (t.GetComponent<Checkbox>().chkValue));
							dom.sexValue.text = Helpers.Lang ("settings", "sex_" + nData.sex, true);
							break;
						}
					}
					return true;
				}
			});
		}

		public void PMPopup() {
			Helpers.ClickSound ();
			var pe = readyPopups.Contains ("pm");
			
			// Same pattern as SexPopup: existing options, labels set once, then the current pm is
			// re-checked.
			var chks = dom.pmPopup.GetComponentsInChildren<Checkbox> ();
			foreach (var c in chks) {
				if(!pe) {
					c.GetComponentInChildren<Text>().text = Helpers.Lang ("settings", "pm_" + c.chkValue, true);
				}
				c.GetComponent<Toggle>().isOn = (c.chkValue == nData.pm.ToString());
			}
			
			if(!pe) {
				readyPopups.Add ("pm");
			}
			
			// show popup
			WindowManager.Popup (new Popup.Params () {
				title = Helpers.Lang ("settings", "pm", true),
				contentObject = dom.pmPopup,
				color = "blue",
				confirmLabel = "",
				cancelLabel = "",
				onConfirm = delegate(GameObject cont) {
					var toggles = cont.GetComponentsInChildren<Toggle> ();
					foreach (var t in toggles) {
						if (t.isOn) {
							ChangeValue ("pm", Convert.ToInt32 (t.GetComponent<Checkbox>().chkValue));
							dom.pmValue.text = Helpers.Lang ("settings", "pm_" + nData.pm, true);
							break;
						}
					}
					return true;
				}
			});
		}

		public void PickAvatar() {
			// The chosen photo goes straight into data.photo instead of through ChangeValue, so
			// the submit and cancel buttons are not changed.
			Helpers.ChangeAvatar (delegate(string av) {
				data.photo = av;
				Helpers.Avatar(dom.avatar, data.photo, false);
				Helpers.InlineLoading(false);
			}, false);
		}

		public bool DetectChanges(bool justCheck = false) {
			var ret = IsDataChanged ();

			// justCheck returns the result without touching the buttons.
			if (justCheck) {
				return ret;
			}

			var sbtn = dom.submitButton.transform.parent.gameObject;
			// Submit and cancel are enabled together only while nData differs from oData;
			// otherwise both turn grey.
			sbtn.GetComponent<Button> ().interactable = ret;
			sbtn.GetComponent<Image> ().sprite = (!ret) ? dom.greyButton : dom.greenButton;

			var rbtn = dom.resetButton.transform.parent.gameObject;
			rbtn.GetComponent<Button> ().interactable = ret;
			rbtn.GetComponent<Image> ().sprite = (!ret) ? dom.greyButton : dom.redButton;

			return ret;
		}

		public void ChangeValueFromInput(string fieldName) {
			// Reads the field that fired the event from the current selection and does nothing
			// when no object is selected.
			var go = EventSystem.current.currentSelectedGameObject;
			if (go == null) {
				return;
			}
			
			ChangeValue (fieldName, go.GetComponent<InputField> ().text);
		}

		public void ChangeValueFromToggle(string fieldName) {
			var go = EventSystem.current.currentSelectedGameObject;
			if (go == null) {
				return;
			}
			
			var t = go.GetComponent<ToggleHandler> ();
			if (!t) {
				return;
			}
			// Toggles are stored as 0 or 1, because the flag fields are ints.
			var val = (t.IsOn () == false) ? 0 : 1;
			
			ChangeValue (fieldName, val);
		}

		private void ChangeValue(string fieldName, object value) {
			// Strings are trimmed before storing, e.g. "  abc " becomes "abc", so stray spaces do
			// not count as a change.
			if (value.GetType () == typeof(string)) {
				value = ((string)value).Trim ();
			}

			// fieldName must name a public field of SubmitData and value must fit its type;
			// GetField returns null for an unknown name.
			nData.GetType().GetField(fieldName).SetValue(nData, value);
			DetectChanges (false);
		}

		public bool ValidatePersonal() {
			var err = "";

			// The name is already trimmed by ChangeValue, so a name of only spaces fails here.
			if (nData.first_name == "") {
				err = Helpers.Lang ("settings", "err_enter_name", false);
			}

			if(err != "") {
				ShowError(dom.nameInput.transform.parent.gameObject, err);
				return false;
			}

			return true;
		}

		public bool ValidateSecurity() {
			var err = "";
			
			// email invalid
			if (nData.email != oData.email && nData.email != "" && !Helpers.IsEmail (nData.email)) {
				err = Helpers.Lang ("settings", "err_invalid_email", false);
			}
			
			if(err != "") {
				ShowError(dom.emailInput.transform.parent.gameObject, err);
				return false;
			}
			return true;
		}

		public bool ValidateInvite() {
			return true;
		}

		private void ShowError(GameObject field, string error) {
			Helpers.ShowMessage(error, "error");
		}

		public void Submit() {
			Helpers.ClickSound ();

			// validate
			var valAction = this.GetType().GetMethod("Validate" + this.GetActiveTab());
			var valid = (bool)valAction.Invoke(this, null);
			if (!valid) {
				return;
			}

			// show loading
			Helpers.InlineLoading (true);

			// submit
			string api = "ap_set_settings";
			var prms = new Dictionary<string,object> ();
			// The whole working copy is sent as one JSON string under "prm", not only the changed
			// fields.
			prms.Add ("prm", JsonWriter.Serialize (nData));

			APIManager.CallAPI<GeneralResult> (
				api,
				prms,
				delegate(GeneralResult res, APIRetType ret) {
					if(ret == APIRetType.Success) {
						// Sound and music are muted when their saved flag is 0.
						Helpers.MuteSound("snd", nData.snd == 0);
						Helpers.MuteSound("msc", nData.msc == 0);
						Helpers.ShowMessage (Helpers.Lang ("settings", "msg_success", false), "success");
						// Makes the saved values the new baseline, so DetectChanges then greys
						// both buttons.
						SyncData (true);
						DetectChanges (false);
					} else {
						var err = "";
						
						// no result
						if(res == null || res.txt == "") {
							err = Helpers.Lang ("generic", "err_cant_do", false);
						} else {
							// An error txt is read as an int array whose first element picks the
							// message, e.g. "[3]" gives key "err_3".
							var all = JsonReader.Deserialize<int[]>(res.txt);
							err = Helpers.Lang ("settings", "err_" + all[0], false);
						}
						
						Helpers.ShowMessage (err, "error");
					}
					
					// Runs on success and on failure, so the inline loading always closes.
					Helpers.InlineLoading (false);
				});
		}

		public void Reset() {
			Helpers.ClickSound ();

			// bring back data
			SyncData (false);
			DetectChanges (false);
			Init (false);
		}
		
	    #endregion

	    #region FUNCTIONS

		private void SyncData(bool newToOld = false) {
			// Copies each public field of SubmitData in the chosen direction: true saves nData as
			// oData, false restores nData from oData.
			var fields = oData.GetType().GetFields();
			foreach(var f in fields) {
				if(newToOld) {
					f.SetValue (oData, f.GetValue(nData));
				} else {
					f.SetValue (nData, f.GetValue(oData));
				}
			}
		}

		private bool IsDataChanged() {
			// check diff
			var t = oData.GetType ();
			var fields = t.GetFields();
			foreach(var f in fields) {
				// Only int and string fields are compared; fields of other types never count as
				// changed.
				if(f.FieldType == typeof(int)) {
					if(Convert.ToInt32(f.GetValue(nData)) != Convert.ToInt32(f.GetValue(oData))) {
						return true;
					}
				}
				else if(f.FieldType == typeof(string)) {
					if(f.GetValue(nData).ToString() != f.GetValue(oData).ToString()) {
						return true;
					}
				}
			}
			return false;
		}

		#endregion

	    #region BUTTON_ACTIONS

		public void Invite() {
			Helpers.ClickSound ();
			var msg = Helpers.Lang ("settings", "msg_invite_body", false);
			// Fills the {link} and {code} placeholders before the text is cleaned and its tags
			// replaced for sharing.
			msg = msg.Replace ("{link}", DataManager.initData.config.mobile_invite_link);
			msg = msg.Replace ("{code}", data.invitation_code);
			msg = Helpers.CleanText (msg);
			msg = Helpers.ReplaceTags(msg);
			Helpers.Instance.ShareText (msg, "");
		}

		public void ToFriendsList() {
			Helpers.ClickSound ();
			Helpers.ShowLoading (delegate {
				var win = "Friends";
				// Opens the Friends window for the current user's own id once the loading screen
				// is shown.
				var param = new Dictionary<string, object> {{ "user_id", DataManager.initData.user.id }};
				WindowManager.LoadWindow(win, param);
			});
		}

		#endregion

	}

}
