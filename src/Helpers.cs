using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Pathfinding.Serialization.JsonFx;

/// <summary>
/// Shared helpers of every screen: texts, loaders, messages, wizards, files, images, wealth and
/// the common actions. The members are static; the instance hosts coroutines and the sounds.
/// </summary>
public class Helpers : Singleton<Helpers> {

	public static event GenericCB OnWealthChange;
	public static AvatarCB avatarCB;
	/// <summary>
	/// Server time minus the seconds since startup (Init sets it); the device clock until then.
	/// </summary>
	public static long serverTime = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	/// <summary>
	/// The boot splash; null once a window has hidden it.
	/// </summary>
	public static GameObject splash;

	public Achievement currentAch;

	private static MenuHandler.MenuHandler menu;
	private static GameObject loading, inline, tooltip, wizard;
	private static string tooltipId = string.Empty;
	private static List<WizardItem> wizItems = new List<WizardItem>();
	private static WizardItem wizCur;
	private static Dictionary<string, bool> muted = new Dictionary<string, bool>() { {"snd", false}, {"msc", false} };
	private static Dictionary<string, object> fileCache = new Dictionary<string, object>();
	private AudioSource clickSrc;

	protected Helpers() {
	}

	public static MenuHandler.MenuHandler menuHandler {
		get {
			if (menu == null) {
				menu = FindObjectOfType<MenuHandler.MenuHandler>();
			}
			return menu;
		}
		set { menu = value; }
	}

	/* ======== TEXT ========== */

	/// <summary>
	/// persian: shaped for a Text; false gives the raw text for Replace, wrapping or messages.
	/// </summary>
	public static string Lang(string cat, string key, bool persian = true) {
		string txt = LangManager.LangManager.Instance.Lang(cat, key);
		return persian ? Persian(txt) : txt;
	}

	/// <summary>
	/// Shapes Persian text; {yell}..{/yell} becomes the yellow colour tag.
	/// </summary>
	public static string Persian(string text) {
		if (text == null) {
			return string.Empty;
		}
		string res = text.FaConvert();
		// A converted Persian line is reversed, so its closing tag comes first.
		bool rtl = Regex.IsMatch(res, "[\u0600-\u06FF\uFB50-\uFEFF]");
		return res.Replace(rtl ? "{/yell}" : "{yell}", "<color=#ffd100>").Replace(rtl ? "{yell}" : "{/yell}", "</color>");
	}

	/// <summary>
	/// Breaks raw text into lines of at most chars visible characters (tags not counted), then
	/// shapes it; chars of 0 or less keeps the lines as they are.
	/// </summary>
	public static string PersianWrap(string text, int chars) {
		List<string> lines = new List<string>();
		foreach (string para in (text ?? string.Empty).Replace("\r", string.Empty).Split('\n')) {
			string line = string.Empty;
			foreach (string word in para.Split(' ')) {
				if (line != string.Empty && chars > 0 && Regex.Replace(line + " " + word, "<[^>]*>|\\{/?yell\\}", string.Empty).Length > chars) {
					lines.Add(line);
					line = word;
				} else {
					line = line == string.Empty ? word : line + " " + word;
				}
			}
			lines.Add(line);
		}
		return Persian(string.Join("\n", lines.ToArray()));
	}

	/// <summary>
	/// Characters that fit on a line of that width, a glyph being about half the font size wide.
	/// </summary>
	public static int WrapSize(float width, int fontSize) {
		return fontSize > 0 ? (int)(width / (fontSize * .5f)) : 0;
	}

	public static string NumberFormat(int num) {
		return num.ToString("N0", CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// User text without rich-text tags and outer spaces.
	/// </summary>
	public static string CleanText(string text) {
		return Regex.Replace(text ?? string.Empty, "<[^>]*>", string.Empty).Trim();
	}

	/// <summary>
	/// The plain form of a text with the game's style tags, for sharing outside the game.
	/// </summary>
	public static string ReplaceTags(string text) {
		return Regex.Replace(text, "\\{/?yell\\}", string.Empty);
	}

	public static bool IsEmail(string text) {
		return Regex.IsMatch(text, "^[^@\\s]+@[^@\\s]+\\.[^@\\s]+$");
	}

	/// <summary>
	/// On the Persian calendar: %y year, %m month, %d day, %H hour, %I minute.
	/// </summary>
	public static string PersianDate(string format, System.DateTime date) {
		PersianCalendar pc = new PersianCalendar();
		return format.Replace("%y", pc.GetYear(date).ToString()).Replace("%m", pc.GetMonth(date).ToString("00"))
			.Replace("%d", pc.GetDayOfMonth(date).ToString("00")).Replace("%H", date.Hour.ToString("00"))
			.Replace("%I", date.Minute.ToString("00"));
	}

	public static System.TimeSpan Secs2Obj(int secs) {
		return System.TimeSpan.FromSeconds(secs);
	}

	/// <summary>
	/// Raw text such as "2 days and 3 hours"; seconds adds the seconds, largest keeps only the
	/// largest part.
	/// </summary>
	public static string Date2Text(System.TimeSpan span, bool seconds, bool largest) {
		int[] vals = new int[] { span.Days, span.Hours, span.Minutes, span.Seconds };
		string[] units = new string[] { "day", "hour", "minute", "second" };
		List<string> parts = new List<string>();
		for (int i = 0; i < (seconds ? 4 : 3); i++) {
			if (vals[i] > 0 && !(largest && parts.Count > 0)) {
				parts.Add(vals[i] + " " + Lang("generic", units[i], false));
			}
		}
		return string.Join(" " + Lang("generic", "and", false) + " ", parts.ToArray());
	}

	/// <summary>
	/// hh:mm:ss when hours is true or an hour or more is left, else mm:ss; below 0 counts as 0.
	/// </summary>
	public static string CountdownText(int secs, bool hours = false) {
		secs = Mathf.Max(secs, 0);
		if (hours || secs >= 3600) {
			return string.Format("{0:00}:{1:00}:{2:00}", secs / 3600, secs / 60 % 60, secs % 60);
		}
		return string.Format("{0:00}:{1:00}", secs / 60, secs % 60);
	}

	/// <summary>
	/// Counts secs down in text once a second, then calls onEnd; stops if the text is destroyed.
	/// </summary>
	public static void Countdown(Text text, int secs, GenericCB onEnd, bool hours) {
		Instance.StartCoroutine(CountdownCR(text, CurTime() + secs, onEnd, hours));
	}

	private static IEnumerator CountdownCR(Text text, long end, GenericCB onEnd, bool hours) {
		int rem = (int)(end - CurTime());
		while (text != null) {
			text.text = CountdownText(rem, hours);
			if (rem <= 0) {
				if (onEnd != null) {
					onEnd();
				}
				yield break;
			}
			yield return new WaitForSeconds(1);
			rem = (int)(end - CurTime());
		}
	}

	/// <summary>
	/// Server time in unix seconds.
	/// </summary>
	public static long CurTime() {
		return serverTime + (long)Time.realtimeSinceStartup;
	}

	/* ======== LOADING ========== */

	private static GameObject Layer(string name, int order, bool keep) {
		GameObject go = new GameObject(name);
		go.AddComponent<Canvas>().sortingOrder = order;
		if (keep) {
			DontDestroyOnLoad(go);
		}
		return go;
	}

	private static Text AddText(GameObject parent, string name, string text) {
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		Text txt = go.AddComponent<Text>();
		txt.text = text;
		return txt;
	}

	private static void AddButton(GameObject parent, string name, string label, UnityAction click) {
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		go.AddComponent<Button>().onClick.AddListener(click);
		AddText(go, "Text", label);
	}

	/// <summary>
	/// Covers the screen while the boot loads; shown by the first LoadInitData.
	/// </summary>
	private static void ShowSplash() {
		splash = Layer("Splash", 1002, true);
		AddText(splash, "Text", Lang("generic", "loading"));
	}

	/// <summary>
	/// True when a splash was up and is now hidden.
	/// </summary>
	public static bool HideSplash() {
		if (splash == null) {
			return false;
		}
		Destroy(splash);
		splash = null;
		return true;
	}

	/// <summary>
	/// Shows the full-screen loader, then runs cb (which loads the next window, whose script
	/// hides the loader).
	/// </summary>
	public static void ShowLoading(GenericCB cb) {
		if (loading == null) {
			loading = Layer("Loading", 1000, true);
			AddText(loading, "Text", Lang("generic", "loading"));
		}
		loading.SetActive(true);
		cb();
	}

	public static void HideLoading(GenericCB cb = null) {
		if (loading != null) {
			loading.SetActive(false);
		}
		if (cb != null) {
			cb();
		}
	}

	/// <summary>
	/// The small loader shown over the window while a user action waits for the server.
	/// </summary>
	public static void InlineLoading(bool show = true) {
		if (inline == null) {
			inline = Layer("Inline Loading", 1001, true);
		}
		inline.SetActive(show);
	}

	/* ======== MESSAGES ========== */

	/// <summary>
	/// text is raw; type is "error" or "success".
	/// </summary>
	public static void ShowMessage(string text, string type = "error") {
		WindowManager.Popup(new Popup.Params() { contentText = text, type = type });
	}

	/// <summary>
	/// A tooltip with no target, in the middle of the screen.
	/// </summary>
	public static void Tooltip(string text, float delay = 0f) {
		Tooltip(string.Empty, null, text, delay);
	}

	/// <summary>
	/// Shows raw text by the target after delay seconds, for a time that grows with its length;
	/// the same id again hides it.
	/// </summary>
	public static void Tooltip(string id, RectTransform target, string text, float delay = 0f) {
		bool same = tooltip != null && id != string.Empty && id == tooltipId;
		if (tooltip != null) {
			Destroy(tooltip);
			tooltip = null;
		}
		if (same) {
			return;
		}
		tooltipId = id;
		tooltip = Layer("Tooltip", 600, false);
		if (target != null) {
			tooltip.transform.position = target.position;
		}
		AddText(tooltip, "Text", PersianWrap(text, 30));
		tooltip.SetActive(delay <= 0);
		Instance.StartCoroutine(TooltipCR(tooltip, delay, 3f + text.Length / 20f));
	}

	private static IEnumerator TooltipCR(GameObject tip, float delay, float secs) {
		if (delay > 0) {
			yield return new WaitForSeconds(delay);
			if (tip != null) {
				tip.SetActive(true);
			}
		}
		yield return new WaitForSeconds(secs);
		if (tip != null) {
			Destroy(tip);
		}
	}

	/// <summary>
	/// The help text of a tooltip button, from lang's tooltip category.
	/// </summary>
	public static void GenericTooltip(string key) {
		ClickSound();
		Tooltip(Lang("tooltip", key, false));
	}

	/// <summary>
	/// Marks a form field that needs input: red for a second and a half.
	/// </summary>
	public static void InputError(GameObject field) {
		Instance.StartCoroutine(InputErrorCR(field.GetComponent<Image>()));
	}

	private static IEnumerator InputErrorCR(Image img) {
		Color old = img.color;
		img.color = new Color(1f, .6f, .6f, 1f);
		yield return new WaitForSeconds(1.5f);
		if (img != null) {
			img.color = old;
		}
	}

	/// <summary>
	/// Writes raw text wrapped into the hint's Text and shows it.
	/// </summary>
	public static void SetHintText(GameObject hint, string text) {
		Text txt = hint.GetComponentInChildren<Text>();
		txt.text = PersianWrap(text, WrapSize(txt.rectTransform.rect.width, txt.fontSize));
		hint.SetActive(true);
	}

	/* ======== WIZARDS ========== */

	/// <summary>
	/// Shows the steps one by one; steps that set their flag and were seen before are skipped.
	/// </summary>
	public static void ShowWizard(List<WizardItem> items) {
		HideWizardStep();
		wizItems = items.FindAll(it => !it.setFlag || !IsWizardSeen(it.id));
		NextWizard();
	}

	/// <summary>
	/// Closes the current step and shows the next one.
	/// </summary>
	public static void NextWizard() {
		HideWizardStep();
		if (wizItems.Count == 0) {
			return;
		}
		wizCur = wizItems[0];
		wizItems.RemoveAt(0);
		Instance.StartCoroutine(WizardStepCR(wizCur));
	}

	private static void HideWizardStep() {
		WizardItem it = wizCur;
		wizCur = null;
		if (wizard != null) {
			Destroy(wizard);
			wizard = null;
		}
		if (it != null && it.onHide != null) {
			it.onHide();
		}
	}

	private static IEnumerator WizardStepCR(WizardItem it) {
		if (it.delay > 0) {
			yield return new WaitForSeconds(it.delay);
		}
		if (wizCur != it) {
			yield break;
		}
		if (it.setFlag) {
			SetWizardSeen(it.id);
		}
		wizard = Layer("Wizard", 500 + it.zIndex, false);
		AddText(wizard, "Text", PersianWrap(it.text, 40));
		if (it.input != string.Empty) {
			GameObject field = new GameObject("Input");
			field.transform.SetParent(wizard.transform, false);
			InputField input = field.AddComponent<InputField>();
			AddText(field, "Placeholder", it.input);
			AddButton(wizard, "Submit", Lang("generic", "confirm"), delegate {
				ClickSound();
				if (it.onSubmit == null || it.onSubmit(input.text)) {
					NextWizard();
				}
			});
		} else if (it.click && it.target != null) {
			// The step waits for the click on its target, which does the target's own action too.
			it.target.GetComponent<Button>().onClick.AddListener(delegate {
				if (wizCur == it) {
					NextWizard();
				}
			});
		} else {
			AddButton(wizard, "Next", Lang("generic", "next"), delegate {
				ClickSound();
				NextWizard();
			});
		}
		if (it.onShow != null) {
			it.onShow();
		}
	}

	public static bool IsWizardSeen(string id) {
		return ("\n" + GetFile("wizards.dta") + "\n").Contains("\n" + id + "\n");
	}

	private static void SetWizardSeen(string id) {
		if (!IsWizardSeen(id)) {
			SaveFile("wizards.dta", GetFile("wizards.dta") + id + "\n");
		}
	}

	/* ======== FILES ========== */

	public static string GetFilePath(string name) {
		return Path.Combine(Application.persistentDataPath, name);
	}

	/// <summary>
	/// The file's text, "" when it is missing; cache keeps it in memory for the next reads.
	/// </summary>
	public static object GetFile(string name, bool cache = true) {
		string path = GetFilePath(name);
		object res;
		if (cache && fileCache.TryGetValue(path, out res)) {
			return res;
		}
		res = File.Exists(path) ? File.ReadAllText(path) : string.Empty;
		if (cache) {
			fileCache[path] = res;
		}
		return res;
	}

	public static void SaveFile(string name, string text) {
		File.WriteAllText(GetFilePath(name), text);
		fileCache[GetFilePath(name)] = text;
	}

	public static void SaveFile(string name, byte[] data) {
		File.WriteAllBytes(GetFilePath(name), data);
		fileCache.Remove(GetFilePath(name));
	}

	public static void DeleteFile(string name) {
		File.Delete(GetFilePath(name));
		fileCache.Remove(GetFilePath(name));
	}

	/// <summary>
	/// The answers that the Question window saved for the round, keyed "0", "1", ... in question
	/// order; empty when there is no file.
	/// </summary>
	public static Dictionary<string, QuestionAnswer> ReadRoundFile(int roundId) {
		Dictionary<string, QuestionAnswer> res = new Dictionary<string, QuestionAnswer>();
		string json = GetFile(Question.Data.filePre + roundId) as string;
		if (json != string.Empty) {
			List<QuestionAnswer> answers = JsonReader.Deserialize<List<QuestionAnswer>>(json);
			for (int i = 0; i < answers.Count; i++) {
				res.Add(i.ToString(), answers[i]);
			}
		}
		return res;
	}

	/* ======== IMAGES ========== */

	/// <summary>
	/// Puts the avatar in target's "Photo"; photo is an avatar id or an image URL.
	/// </summary>
	public static void Avatar(GameObject target, string photo, bool clan = false) {
		RawImage img = target.transform.Find("Photo").GetComponent<RawImage>();
		if ((photo ?? string.Empty).StartsWith("http")) {
			LoadImage(photo, delegate(object[] r) {
				if (r.Length > 0 && img != null) {
					img.texture = r[0] as Texture;
				}
			});
		} else {
			img.texture = Resources.Load<Texture>((clan ? "Avatars/Clan/" : "Avatars/") + photo);
		}
	}

	/// <summary>
	/// Opens the Avatar page; the picked id goes to cb. Without a list the page fetches one,
	/// behind the inline loader.
	/// </summary>
	public static void ChangeAvatar(AvatarCB cb, bool clan = false, AvatarData[] avatars = null, bool justFree = false) {
		ClickSound();
		avatarCB = cb;
		Dictionary<string, object> prms = new Dictionary<string, object>() { {"clan", clan} };
		if (avatars != null) {
			prms.Add("avatars", avatars);
		} else {
			InlineLoading(true);
		}
		if (justFree) {
			prms.Add("justFree", true);
		}
		WindowManager.LoadWindow("Avatar", prms);
	}

	public static Texture CatIcon(int catId, bool alt = false) {
		return Resources.Load<Texture>("Categories/" + catId + (alt ? "_alt" : string.Empty));
	}

	public static Texture Card(int cardId) {
		return Resources.Load<Texture>("Cards/" + cardId);
	}

	public static Sprite CardBG(int cardId) {
		return Resources.Load<Sprite>("Cards/BG/" + cardId);
	}

	public static Texture Badge(int type) {
		return Resources.Load<Texture>("Badges/" + type);
	}

	/// <summary>
	/// Always calls back: r[0] is the Texture2D, r is empty when the image could not be had.
	/// </summary>
	public static void LoadImage(string url, ImageCB cb) {
		Instance.StartCoroutine(LoadImageCR(url, cb));
	}

	private static IEnumerator LoadImageCR(string url, ImageCB cb) {
		if (url.StartsWith("file://")) {
			string path = url.Substring(7);
			Texture2D tex = new Texture2D(2, 2);
			cb(File.Exists(path) && tex.LoadImage(File.ReadAllBytes(path)) ? new object[] { tex } : new object[0]);
			yield break;
		}
		WWW www = new WWW(url);
		yield return www;
		cb(www.error == null ? new object[] { www.texture } : new object[0]);
	}

	/* ======== WEALTH ========== */

	/// <summary>
	/// Sets the wealth given by "coin", "diamond" and "life" and tells the listeners.
	/// </summary>
	public static void UpdateWealth(Dictionary<string, int> wealth) {
		UserParamsData prm = DataManager.initData.user.param;
		if (wealth.ContainsKey("coin")) {
			prm.money = wealth["coin"];
		}
		if (wealth.ContainsKey("diamond")) {
			prm.diamonds = wealth["diamond"];
		}
		if (wealth.ContainsKey("life")) {
			prm.lives = wealth["life"];
		}
		if (OnWealthChange != null) {
			OnWealthChange();
		}
	}

	/// <summary>
	/// The lives left, or -1 while unlimited life lasts.
	/// </summary>
	public static int CurrentLives() {
		UserParamsData prm = DataManager.initData.user.param;
		if (prm.flags.ContainsKey("unlimited_life") && System.Convert.ToInt64(prm.flags["unlimited_life"]) > CurTime()) {
			return -1;
		}
		return prm.lives;
	}

	/// <summary>
	/// True when a game can be played; otherwise offers lives from the shop.
	/// </summary>
	public static bool CheckLives() {
		if (CurrentLives() != 0) {
			return true;
		}
		LowWealth("life");
		return false;
	}

	/// <summary>
	/// Says what is short (coin, diamond, life, life_donation) and offers that Shop tab; the Shop
	/// hands cb the tab and whether something was bought.
	/// </summary>
	public static void LowWealth(string kind = "wealth", PurchaseCB cb = null) {
		int tab = System.Array.IndexOf(Shop.Data.tabTitles, kind == "life_donation" ? "life" : kind);
		WindowManager.Popup(new Popup.Params() {
			type = "confirm",
			contentText = Lang("generic", "msg_low_" + kind, false),
			confirmLabel = Lang("shop", "shop"),
			onConfirm = delegate(GameObject cont) {
				Dictionary<string, object> prms = new Dictionary<string, object>() { {"tab", Mathf.Max(tab, 0)} };
				if (cb != null) {
					prms.Add("cb", cb);
				}
				InlineLoading();
				WindowManager.LoadWindow("Shop", prms);
				return true;
			}
		});
	}

	/// <summary>
	/// Reloads DataManager.initData, then runs cb. The first load covers the boot with the splash.
	/// </summary>
	public static void LoadInitData(GenericCB cb) {
		if (DataManager.initData == null && splash == null) {
			ShowSplash();
		}
		APIManager.CallAPI<InitialData>("ap_get_init_data", new Dictionary<string, object>(), delegate(GeneralResult res, APIRetType ret) {
			if (ret == APIRetType.Success) {
				DataManager.initData = res as InitialData;
				Dictionary<string, object> flags = DataManager.initData.user.param.flags;
				foreach (string snd in new string[] { "snd", "msc" }) {
					if (flags.ContainsKey(snd)) {
						MuteSound(snd, System.Convert.ToInt32(flags[snd]) == 0);
					}
				}
				if (OnWealthChange != null) {
					OnWealthChange();
				}
				cb();
			} else if (res.txt != string.Empty) {
				ShowMessage(res.txt);
			}
		});
	}

	/* ======== ACTIONS ========== */

	/// <summary>
	/// Joins a single-player round and opens Question on it.
	/// </summary>
	public static void StartSingleplayerGame() {
		ShowLoading(delegate {
			APIManager.CallAPI<RoundData>("ap_set_singleplayer_join", new Dictionary<string, object>(), delegate(GeneralResult res, APIRetType ret) {
				if (ret == APIRetType.Success) {
					WindowManager.LoadWindow("Question", new Dictionary<string, object>() { {"single", true}, {"round", res as RoundData} });
				} else {
					HideLoading();
					if (res.txt != string.Empty) {
						ShowMessage(res.txt);
					}
				}
			});
		});
	}

	/// <summary>
	/// Asks the user uid for a friendly game; cb runs once the server took the request.
	/// </summary>
	public static void SendFriendlyGameRequest(int uid, GenericCB cb) {
		InlineLoading(true);
		APIManager.CallAPI<GeneralResult>("ap_set_friendly_game", new Dictionary<string, object>() { {"uid", uid} }, delegate(GeneralResult res, APIRetType ret) {
			InlineLoading(false);
			if (ret == APIRetType.Success) {
				ShowMessage(Lang("games", "msg_friendly_request_sent", false), "success");
				if (cb != null) {
					cb();
				}
			} else if (res.txt != string.Empty) {
				ShowMessage(res.txt);
			}
		});
	}

	/// <summary>
	/// Shares the screen with text; the host has no share sheet, so only the text goes out.
	/// </summary>
	public static void ShareScreenShot(string text, GenericCB after) {
		Instance.ShareText(text, "screenshot");
		if (after != null) {
			after();
		}
	}

	/// <summary>
	/// Hands text to the phone's share sheet; here it goes to the log.
	/// </summary>
	public void ShareText(string text, string extra) {
		Log("Share (" + extra + "): " + text, "log");
	}

	/// <summary>
	/// Shows a rewarded video; award of 0 or less means none was watched.
	/// </summary>
	public static void ShowTapsell(TapsellCB cb) {
		Tapsell.ShowAd(delegate(int award) {
			cb(award);
		});
	}

	/// <summary>
	/// Shows the queued popups one at a time; an achievement shows the AchievementPop, whose
	/// end calls this again.
	/// </summary>
	public static void ProcessPops() {
		if (DataManager.GetPop() == "ach") {
			Instance.currentAch = DataManager.GetAchPop();
			Instantiate(Resources.Load<GameObject>("Prefabs/AchievementPop"));
		}
	}

	public static void ClickSound() {
		if (Instance.clickSrc == null) {
			Instance.clickSrc = Instance.gameObject.AddComponent<AudioSource>();
			Instance.clickSrc.clip = Resources.Load<AudioClip>("Sounds/click");
		}
		PlaySound(Instance.clickSrc);
	}

	/// <summary>
	/// Plays src unless sounds are off.
	/// </summary>
	public static void PlaySound(AudioSource src) {
		if (!muted["snd"] && src != null) {
			src.Play();
		}
	}

	/// <summary>
	/// kind "snd" for the sounds, "msc" for the music.
	/// </summary>
	public static void MuteSound(string kind, bool mute) {
		muted[kind] = mute;
	}

	private static bool AnalyticsOn() {
		return DataManager.initData == null || DataManager.initData.config == null || DataManager.initData.config.analytics;
	}

	public static void GALogScreen(string name) {
		if (AnalyticsOn()) {
			Analytics.LogScreen(name);
		}
	}

	public static void GALogEvent(string cat, string action, int value) {
		if (AnalyticsOn()) {
			Analytics.LogEvent(cat, action, string.Empty, value);
		}
	}

	/// <summary>
	/// A random id made on first use and kept in a file.
	/// </summary>
	public static string DeviceId() {
		string id = GetFile("device.dta") as string;
		if (id == string.Empty) {
			id = System.Guid.NewGuid().ToString("N");
			SaveFile("device.dta", id);
		}
		return id;
	}

	/// <summary>
	/// 16 hex digits, as Android's id.
	/// </summary>
	public static string AndroidId() {
		return DeviceId().Substring(0, 16);
	}

	public static string Config(string cat, string key) {
		return ConfigManager.Config(cat, key);
	}

	/// <summary>
	/// type "error", "warning" or "log".
	/// </summary>
	public static void Log(string msg, string type = "log") {
		if (type == "error") {
			Debug.LogError(msg);
		} else if (type == "warning") {
			Debug.LogWarning(msg);
		} else {
			Debug.Log(msg);
		}
	}
}
