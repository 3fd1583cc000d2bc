using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Windows are scenes of the same name. A window replaces the ones before it, except the pages
/// that open over the current window and close back to it; popups are additive "Popup" scenes.
/// </summary>
public static class WindowManager {
	/// <summary>
	/// The window in view, not counting the pages over it.
	/// </summary>
	public static string curWindow = string.Empty;
	/// <summary>
	/// When set, the back key calls it instead of going back a window.
	/// </summary>
	public static GenericCB backButtonCB;
	/// <summary>
	/// Read by the next popup when it starts.
	/// </summary>
	public static global::Popup.Params popParams;
	/// <summary>
	/// Counted up and down by Popup itself. A window load zeroes it, since the popups go with the
	/// old window; one that was closing then still counts itself down, so it stops at 0.
	/// </summary>
	public static int openPops {
		get { return pops; }
		set { pops = Mathf.Max(0, value); }
	}
	private static int pops = 0;

	private static readonly List<string> pages = new List<string>() { "Shop", "ClanSettings", "GameStats", "Avatar", "SearchUser" };
	private static Dictionary<string, Dictionary<string, object>> winParams = new Dictionary<string, Dictionary<string, object>>();
	/// <summary>
	/// Open windows, the top last; a window loaded again drops the ones above it.
	/// </summary>
	private static List<string> windows = new List<string>();

	public static void LoadWindow(string name, Dictionary<string, object> p = null) {
		winParams[name] = p ?? new Dictionary<string, object>();
		if (pages.Contains(name)) {
			SceneManager.LoadScene(name, LoadSceneMode.Additive);
		}
		else {
			// Everything but the kept objects goes, the pages and popups with it.
			windows.RemoveAll(w => pages.Contains(w));
			int i = windows.IndexOf(name);
			if (i >= 0) {
				windows.RemoveRange(i, windows.Count - i);
			}
			openPops = 0;
			curWindow = name;
			SceneManager.LoadScene(name);
		}
		windows.Add(name);
	}

	public static Dictionary<string, object> GetWinParams(string name) {
		Dictionary<string, object> p;
		if (!winParams.TryGetValue(name, out p)) {
			p = new Dictionary<string, object>();
			winParams[name] = p;
		}
		return p;
	}

	/// <summary>
	/// Closes the page on top; the window under it stays as it was.
	/// </summary>
	public static void CloseTopWindow() {
		if (!pages.Contains(TopWindow())) {
			return;
		}
		foreach (GameScene win in Object.FindObjectsOfType<GameScene>()) {
			if (win.gameObject.scene.name == TopWindow()) {
				foreach (GameObject go in win.gameObject.scene.GetRootGameObjects()) {
					Object.Destroy(go);
				}
			}
		}
		windows.RemoveAt(windows.Count - 1);
	}

	private static string TopWindow() {
		return windows.Count > 0 ? windows[windows.Count - 1] : string.Empty;
	}

	/// <summary>
	/// The phone's back key: popups close themselves, so nothing happens while one is open.
	/// </summary>
	public static void Back() {
		if (openPops > 0) {
			return;
		}
		if (backButtonCB != null) {
			backButtonCB();
		}
		else if (pages.Contains(TopWindow())) {
			CloseTopWindow();
		}
		else if (windows.Count > 1) {
			string prev = windows[windows.Count - 2];
			Helpers.ShowLoading(delegate {
				LoadWindow(prev, winParams[prev]);
			});
		}
	}

	public static void Popup(global::Popup.Params p) {
		popParams = p;
		SceneManager.LoadScene("Popup", LoadSceneMode.Additive);
	}

	public static void ClosePopup(Scene scene) {
		FindPopup(scene).Close();
	}

	public static void ConfirmPopup(Scene scene) {
		FindPopup(scene).Confirm();
	}

	private static global::Popup.Popup FindPopup(Scene scene) {
		foreach (GameObject go in scene.GetRootGameObjects()) {
			global::Popup.Popup pop = go.GetComponentInChildren<global::Popup.Popup>();
			if (pop != null) {
				return pop;
			}
		}
		return null;
	}
}
