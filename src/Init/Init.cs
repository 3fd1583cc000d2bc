/*
 * Starts the app. It registers push notification handlers, checks whether this app version must be
 * updated, logs in or registers the device, and loads the initial data before opening the first
 * window. Static state links the notification callbacks to this startup: loadStatus tracks how far
 * loading has come, notification keeps a tapped notification until data is loaded, and noteIds
 * records notifications already acted on. MenuHandler calls GetInitialInfo again for reload and
 * account switch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Init
{
	public class Init : MonoBehaviour
	{
		/// <summary>
		/// Android ids of notifications already acted on; both handlers check it so the same
		/// notification is not handled again.
		/// </summary>
		private static List<int> noteIds = new List<int> { };
		/// <summary>
		/// True while the app is out of focus; received notifications are then not shown as a
		/// banner.
		/// </summary>
		private static bool appPaused = false;

		/*
		 * 0 = Loading
		 * 1 = Loaded
		 * 2 = No notification, go Home
		 */
		private static int loadStatus = 0;
		/// <summary>
		/// A tapped notification waiting for startup to finish; cleared when it is acted on.
		/// </summary>
		private static OSNotification notification = null;

		// Use this for initialization
		void Start ()
		{
			Helpers.GALogScreen ("Init");
			InitOneSignal ();
			CheckVersion ();
		}

		void OnApplicationFocus (bool focusStatus)
		{
			appPaused = !focusStatus;
		}

		private void InitOneSignal ()
		{
			// Handle notifications received and opened
			OneSignal.NotificationReceived m_NotificationReceivedDelegate = new OneSignal.NotificationReceived (OneSignalNotificationReceived);
			OneSignal.NotificationOpened m_NotificationOpenedDelegate = new OneSignal.NotificationOpened (OneSignalNotificationOpened);

			// With in-focus display set to none, notifications that arrive while the app is in
			// focus reach the user only through the inline banner.
			OneSignal.StartInit ("YOUR_ONESIGNAL_APP_ID", null)
				.InFocusDisplaying (OneSignal.OSInFocusDisplayOption.None)
				.HandleNotificationReceived (m_NotificationReceivedDelegate)
				.HandleNotificationOpened (m_NotificationOpenedDelegate)
				.EndInit ();
		}

		/// <summary>
		/// Shows a received notification as an inline banner. A uid in the payload must match the
		/// logged-in user. The icon type is 1, 2 or 3 when the payload holds gid, cid or cwid
		/// (checked in that order), otherwise 0. Tapping the banner opens the matching window
		/// through OneSignalNotification.
		/// </summary>
		public static void OneSignalNotificationReceived (OSNotification note)
		{
			if (appPaused || noteIds.Contains (note.androidNotificationId)) {
				return;
			}

			// Get data
			OSNotificationPayload payload = note.payload;

			// Check uid filter
			if (payload.additionalData != null && payload.additionalData.ContainsKey ("uid")) {
				int uid = Convert.ToInt32 (payload.additionalData ["uid"]);
				if (DataManager.initData.user.id != uid) {
					return;
				}
			}

			// Get type id
			int type = 0;
			if (payload.additionalData != null) {
				if (payload.additionalData.ContainsKey ("gid")) {
					type = 1;
				} else if (payload.additionalData.ContainsKey ("cid")) {
					type = 2;
				} else if (payload.additionalData.ContainsKey ("cwid")) {
					type = 3;
				}
			}

			// Show notification
			Helpers.menuHandler.ShowInlineNote (Helpers.Persian (payload.body), type, () => {
				OneSignalNotification (note);
			});
		}

		/// <summary>
		/// Tapped notifications without extra data are dropped. Before loading has finished the
		/// notification is stored; after that it is opened at once.
		/// </summary>
		public static void OneSignalNotificationOpened (OSNotificationOpenedResult result)
		{
			if (noteIds.Contains (result.notification.androidNotificationId)) {
				return;
			}
			if (result.notification.payload.additionalData == null) {
				return;
			}

			if (loadStatus > 0) {
				OneSignalNotification (result.notification);
			} else {
				notification = result.notification;
			}
		}

		/// <summary>
		/// Opens the window for the first of gid, cid or cwid in the payload and returns true, or
		/// returns false when none is present. The id is recorded first so later callbacks skip it.
		/// With loadStatus 1 the window is loaded directly; otherwise it is loaded behind the
		/// loading screen.
		/// </summary>
		private static bool OneSignalNotification (OSNotification note)
		{
			notification = null;
			noteIds.Add (note.androidNotificationId);

			OSNotificationPayload payload = note.payload;
			if (payload.additionalData != null) {
				if (payload.additionalData.ContainsKey ("gid")) {
					if (loadStatus == 1) {
						WindowManager.LoadWindow ("Result", new Dictionary<string, object> { 
							{ "game_id", payload.additionalData ["gid"] }
						});
					} else {
						Helpers.ShowLoading ((GenericCB)delegate {
							WindowManager.LoadWindow ("Result", new Dictionary<string, object> { 
								{ "game_id", payload.additionalData ["gid"] }
							});
						});
					}
					return true;
				} else if (payload.additionalData.ContainsKey ("cid")) {
					if (loadStatus == 1) {
						WindowManager.LoadWindow ("Clan", new Dictionary<string, object> { 
							{ "clan_id", payload.additionalData ["cid"] }
						});
					} else {
						Helpers.ShowLoading ((GenericCB)delegate {
							WindowManager.LoadWindow ("Clan", new Dictionary<string, object> { 
								{ "clan_id", payload.additionalData ["cid"] }
							});
						});
					}
					return true;
				} else if (payload.additionalData.ContainsKey ("cwid")) {
					if (loadStatus == 1) {
						WindowManager.LoadWindow ("ClanWar", new Dictionary<string, object> { 
							{ "war_id", payload.additionalData ["cwid"] }
						});
					} else {
						Helpers.ShowLoading ((GenericCB)delegate {
							WindowManager.LoadWindow ("ClanWar", new Dictionary<string, object> { 
								{ "war_id", payload.additionalData ["cwid"] }
							});
						});
					}
					return true;
				}
			}
			return false;
		}

		private void CheckVersion ()
		{
			// The reply gives the server time, stored minus the whole seconds since startup so it
			// can be turned back into the current time. Example: server time 1000 at 12.6 s stores
			// 1000 - 13 = 987. Status 1 forces an update; otherwise a stored api key skips login.
			APIManager.CallAPI<UpdateResult> ("ap_get_update_status", 
				new Dictionary<string, System.Object> { 
					{ "app_version", Application.version }
				},
				(res, ret) => {
					if (ret == APIRetType.Success) {
						UpdateResult result = res as UpdateResult;
						Helpers.serverTime = result.time - (int)Mathf.Round (Time.realtimeSinceStartup);
						if (result.status == 1) {
							ShouldUpdate (result.version);
						} else if (string.IsNullOrEmpty (DataManager.accData.apiKey)) {
							Login ();
						} else {
							GetInitialInfo ();
						}
					}
				}
			);
		}

		private void ShouldUpdate (string version)
		{
			Helpers.GALogEvent ("Update", "Should Update", 1);
			// Closing this popup quits the app.
			WindowManager.Popup (new Popup.Params {
				type = "error",
				contentText = Helpers.Lang ("generic", "msg_should_update", false).Replace ("{ver}", version),
				cancelLabel = Helpers.Lang ("generic", "quit", true),
				onClose = (GenericCB)delegate {
					Application.Quit ();
				}
			});
		}

		/// <summary>
		/// Logs in with the device ids; any failure falls back to registering a new account.
		/// </summary>
		private void Login ()
		{
			APIManager.CallAPI<RegisterResult> ("ap_login", 
				new Dictionary<string, System.Object> { 
					{ "pass", string.Empty },
					{ "device_id", Helpers.DeviceId () },
					{ "android_id", Helpers.AndroidId () }
				},
				(res, ret) => {
					if (ret == APIRetType.Success) {
						DataManager.accData.apiKey = (res as RegisterResult).result;
						DataManager.SaveAccountInfo ();
						GetInitialInfo ();
					} else {
						RegisterUser ();
					}
				}
			);
		}

		public void RegisterUser ()
		{
			APIManager.CallAPI<RegisterResult> ("ap_register", 
				new Dictionary<string, System.Object> { 
					{ "src", "bazaar" },
					{ "device_id", Helpers.DeviceId () },
					{ "android_id", Helpers.AndroidId () }
				},
				(res, ret) => {
					if (ret == APIRetType.Success) {
						DataManager.accData.apiKey = (res as RegisterResult).result;
						DataManager.SaveAccountInfo ();
						GetInitialInfo ();
					}
				}
			);
		}

		/// <summary>
		/// Loads the initial data, tags the push user with the user id (received notifications
		/// compare their uid to it) and shows the top menu. A pending tapped notification comes
		/// first; only when none opens a window does loadStatus become 2 and Home load.
		/// </summary>
		public void GetInitialInfo ()
		{
			Helpers.LoadInitData (delegate {
				OneSignal.SendTag ("uid", DataManager.initData.user.id.ToString ());
				loadStatus = 1;
				Helpers.menuHandler.ActivateTopMenu ();

				// Open pending notification
				if (notification != null) {
					if (OneSignalNotification (notification)) {
						return;
					}
				}

				loadStatus = 2;
				WindowManager.LoadWindow ("Home");
			});
		}
	}

}
