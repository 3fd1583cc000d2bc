// Stands in for the OneSignal push-notification SDK: keeps the handlers; the Player's `notify` (Receive) and `open` (Open) call them.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Pathfinding.Serialization.JsonFx;

public static class OneSignal
{
	public delegate void NotificationReceived (OSNotification notification);
	public delegate void NotificationOpened (OSNotificationOpenedResult result);
	public enum OSInFocusDisplayOption { None, InAppAlert, Notification }

	public class UnityBuilder
	{
		internal NotificationReceived received;
		internal NotificationOpened opened;

		public UnityBuilder InFocusDisplaying (OSInFocusDisplayOption display) { return this; }
		public UnityBuilder HandleNotificationReceived (NotificationReceived d) { received = d; return this; }
		public UnityBuilder HandleNotificationOpened (NotificationOpened d) { opened = d; return this; }

		public void EndInit ()
		{
			receivedHandler = received;
			openedHandler = opened;
		}
	}

	static NotificationReceived receivedHandler;
	static NotificationOpened openedHandler;
	static int lastId;
	public static Dictionary<string, string> Tags = new Dictionary<string, string> ();

	public static UnityBuilder StartInit (string appId, string googleProjectNumber)
	{
		return new UnityBuilder ();
	}

	public static void SendTag (string key, string value)
	{
		Tags[key] = value;
	}

	// Host hooks: json = {"body": "...", "additionalData": {...}[, "androidNotificationId": n]}.
	// Received while the game is in focus (InFocusDisplaying None): only the received handler runs.
	public static void Receive (string json)
	{
		if (receivedHandler != null)
			receivedHandler (Note (json));
	}

	// Tapped in the phone's tray: only the opened handler runs.
	public static void Open (string json)
	{
		if (openedHandler != null)
			openedHandler (new OSNotificationOpenedResult { notification = Note (json) });
	}

	static OSNotification Note (string json)
	{
		JObject o = JObject.Parse (json);
		return new OSNotification {
			androidNotificationId = o["androidNotificationId"] != null ? (int)o["androidNotificationId"] : ++lastId,
			payload = new OSNotificationPayload {
				body = (string)o["body"],
				additionalData = o["additionalData"] != null ? (Dictionary<string, object>)PlainObjectConverter.Plain (o["additionalData"]) : null
			}
		};
	}
}

public class OSNotification
{
	public int androidNotificationId;
	public OSNotificationPayload payload;
}

public class OSNotificationPayload
{
	public string body;
	public Dictionary<string, object> additionalData;
}

public class OSNotificationOpenedResult
{
	public OSNotification notification;
}
