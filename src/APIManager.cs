using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Pathfinding.Serialization.JsonFx;

/// <summary>
/// Talks to the game server: posts the API name, the account's key and the parameters to the
/// address in settings, and hands the JSON reply, as a T, to the callback.
/// </summary>
public class APIManager : Singleton<APIManager> {

	public static string prizeImageAddress {
		get { return ConfigManager.Config("api", "prize_images"); }
	}

	protected APIManager() {
	}

	/// <summary>
	/// res is never null and res.txt never null; a request that fails gives Error with an empty
	/// txt, after the loaders are hidden and the player is told.
	/// </summary>
	public static void CallAPI<T>(string api, Dictionary<string, object> prms, APICB cb = null) where T : GeneralResult, new() {
		WWWForm form = new WWWForm();
		form.AddField("api", api);
		// The account is read from disk by DataManager's Start; calls before it go without a key.
		form.AddField("api_key", DataManager.accData != null ? DataManager.accData.apiKey : string.Empty);
		if (prms != null) {
			foreach (KeyValuePair<string, object> p in prms) {
				form.AddField(p.Key, FieldValue(p.Value));
			}
		}
		Instance.StartCoroutine(Instance.Call<T>(new WWW(ConfigManager.Config("api", "address"), form), cb));
	}

	private static string FieldValue(object v) {
		if (v is string) {
			return (string)v;
		}
		if (v != null && v.GetType().IsPrimitive && !(v is bool)) {
			return Convert.ToString(v, CultureInfo.InvariantCulture);
		}
		return JsonWriter.Serialize(v);
	}

	private IEnumerator Call<T>(WWW www, APICB cb) where T : GeneralResult, new() {
		yield return www;
		T res = null;
		if (www.error == null) {
			try {
				res = JsonReader.Deserialize<T>(www.text);
			}
			catch (Exception) {
			}
		}
		APIRetType ret = res != null && res.er == 0 ? APIRetType.Success : APIRetType.Error;
		if (res == null) {
			res = new T();
			Helpers.HideLoading();
			Helpers.InlineLoading(false);
			Helpers.ShowMessage(Helpers.Lang("generic", "msg_connection_error", false), "error");
		}
		if (res.txt == null) {
			res.txt = string.Empty;
		}
		// The wealth that the reply carries replaces the wallet's.
		if (res.gen != null) {
			Helpers.UpdateWealth(res.gen);
		}
		if (res.achs != null) {
			foreach (Achievement ach in res.achs) {
				DataManager.AddAchPop(ach);
			}
			// A pop on screen shows the next one when it goes.
			if (FindObjectOfType<Generic.AchievementPop.AchievementPop>() == null) {
				Helpers.ProcessPops();
			}
		}
		if (cb != null) {
			cb(res, ret);
		}
	}
}
