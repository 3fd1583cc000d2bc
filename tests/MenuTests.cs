/*
 * Drives the top menu and its side-panel popups through scripted Play runs, checking the printed
 * screens and the logged API calls. Init turns the default init reply into a variant through a
 * text edit, so a test can change counters, the mission cost or the clan. Output split on the
 * DontDestroyOnLoad header gives the screen after each step, and Play.Screen gives the final one.
 * Pop is the path prefix of popup content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class MenuTests
	{
		const string Pop = "Popup/content/content/";

		/// <summary>
		/// Reads the default ap_get_init_data reply and returns it passed through change. The edits
		/// are plain text replaces, so they take effect only while the default JSON keeps the exact
		/// spacing they search for.
		/// </summary>
		static string Init (Func<string, string> change)
		{
			return change (File.ReadAllText (Path.Combine (GameServer.GameServer.DefaultReplies, "ap_get_init_data.json")));
		}

		// Each counter shows its number only while there is something: unread messages, unread notes, an unseen mission.
		[Fact]
		public void TopMenuShowsTheCountersAndTheWealth ()
		{
			// With the default init data the counters read 2 unread messages, 1 note and 1
			// mission, and coins use thousands grouping.
			string screen = Play.Screen (Play.Run (null));
			Assert.Contains ("MenuHandler/msgCount/msgCount/msgCount  \"2\"", screen);
			Assert.Contains ("MenuHandler/noteCount/noteCount/noteCount  \"1\"", screen);
			Assert.Contains ("MenuHandler/missCount/missCount/missCount  \"1\"", screen);
			Assert.Contains ("MenuHandler/wealthCoins  \"12,500\"", screen);
			Assert.Contains ("MenuHandler/wealthDiamonds  \"40\"", screen);
			Assert.Contains ("MenuHandler/wealthLives  \"4\"", screen);
			Assert.Contains ("MenuHandler/itemsPanel/content/Clan/Text  \"" + Play.Fa ("کلن من") + "\"", Play.Run (null, "click MenuHandler/openButton"));

			// The regex swaps the whole mission object for null, and the replaces zero the unread
			// counts and the clan id, so each counter should vanish and the Clan item should show
			// its other label.
			string none = Init (j => Regex.Replace (j, "\"mission\":\\{[^}]*\\}", "\"mission\":null")
				.Replace ("\"unread_messages\":2", "\"unread_messages\":0").Replace ("\"unread\":1", "\"unread\":0").Replace ("\"clan_id\":31", "\"clan_id\":0"));
			string output = Play.Run (new Dictionary<string, string> { { "ap_get_init_data", none } }, "click MenuHandler/openButton");
			screen = Play.Screen (output);
			Assert.Contains ("== Home", screen);
			// No path containing Count/ means that none of the three counters shows a number.
			Assert.DoesNotContain ("Count/", screen);
			Assert.Contains ("MenuHandler/itemsPanel/content/Clan/Text  \"" + Play.Fa ("کلن‌ها") + "\"", screen);
		}

		/// <summary>
		/// Each side item opens a popup titled with the lang text of its menu key, and the side
		/// panel closes.
		/// </summary>
		[Theory]
		[InlineData ("Notes", "notes")]
		[InlineData ("Mission", "mission")]
		[InlineData ("Contact", "contact")]
		[InlineData ("Switch", "switch")]
		[InlineData ("About", "about")]
		public void SideItemsOpenTheirPopups (string item, string title)
		{
			string output = Play.Run (null, "click MenuHandler/openButton", "click MenuHandler/itemsPanel/content/" + item);
			string screen = Play.Screen (output);
			Assert.Contains ("Popup/title  \"" + Helpers.Lang ("menu", title) + "\"", screen);
			Assert.DoesNotContain ("MenuHandler/itemsPanel", screen);
		}

		// A read note has no button; reading an unread one tells the server and clears the counter; a failure keeps it.
		[Theory]
		[InlineData (true)]
		[InlineData (false)]
		public void NotesPopupMarksANoteRead (bool ok)
		{
			// A null reply map keeps the default ap_set_note_read reply; the failing case returns
			// er 1.
			Dictionary<string, string> replies = ok ? null : new Dictionary<string, string> { { "ap_set_note_read", "{\"er\":1,\"txt\":\"\"}" } };
			// Note 1 is unread and has a button, while note 2 is already read and has none.
			string output = Play.Run (replies, "click MenuHandler/noteCount", "click " + Pop + "notesPop(Clone)/1/Button");
			string[] screens = output.Split ("== DontDestroyOnLoad");
			Assert.Contains (Pop + "notesPop(Clone)/1/Button  [button]", screens [2]);
			Assert.Contains (Pop + "notesPop(Clone)/2/Text  \"" + Play.Fa ("سارا درخواست دوستی شما را پذیرفت") + "\"", screens [2]);
			Assert.DoesNotContain ("notesPop(Clone)/2/Button", screens [2]);
			Assert.Contains ("API ap_set_note_read {api_key=a1b2c3d4e5f6, note_id=1}", output);
			// The server is called in both cases, but only on failure do the button and the
			// counter of 1 stay.
			Assert.Equal (!ok, screens [3].Contains ("notesPop(Clone)/1/Button"));
			Assert.Equal (!ok, screens [3].Contains ("MenuHandler/noteCount/noteCount/noteCount  \"1\""));
		}

		// The mission popup shows the mission and clears its counter; skip costs diamonds: enough → the server, too few → the shop offer.
		[Theory]
		[InlineData (10, true)]
		[InlineData (50, false)]
		public void MissionPopupSkipsForDiamonds (int cost, bool enough)
		{
			// Only the skip cost changes: 10 is within the 40 diamonds the default user holds, 50
			// is not.
			string init = Init (j => j.Replace ("\"mission_skip_cost\":10", "\"mission_skip_cost\":" + cost));
			string output = Play.Run (new Dictionary<string, string> { { "ap_get_init_data", init } }, "click MenuHandler/missCount", "click " + Pop + "missionPop(Clone)/missionSkip");
			string[] screens = output.Split ("== DontDestroyOnLoad");
			// Opening the popup clears the mission counter before any skip.
			Assert.DoesNotContain ("missCount/missCount", screens [2]);
			Assert.Contains (Pop + "missionPop(Clone)/missionProgress/missionProgressPercent  \"33%\"", screens [2]);
			Assert.Contains (Pop + "missionPop(Clone)/missionPrize/Coin  \"500\"", screens [2]);
			Assert.Contains (Pop + "missionPop(Clone)/missionSkip/Text  \"" + Play.Fa ("رد کردن مأموریت با " + cost + " الماس") + "\"", screens [2]);
			// The skip API is called only when the diamonds suffice; otherwise the popup stays and
			// a diamond message shows.
			Assert.Equal (enough, output.Contains ("API ap_set_mission_skip {api_key=a1b2c3d4e5f6}"));
			string screen = Play.Screen (output);
			Assert.Equal (!enough, screen.Contains ("missionPop(Clone)"));
			Assert.Contains (Play.Fa (enough ? "تازه‌ات." : "الماس"), screen);
			// After a skip, the init data is fetched again.
			if (enough)
				Assert.Contains ("API ap_get_init_data", output.Substring (output.IndexOf ("API ap_set_mission_skip")));
		}

		// The subject comes from its own popup; an empty body is refused; the message goes with the subject's number.
		[Fact]
		public void ContactSendsTheSubjectAndTheBody ()
		{
			// Picks subject 2 in its own popup, confirms with an empty body, closes the notice,
			// then types a body with bold tags and surrounding spaces and confirms again.
			string output = Play.Run (null, "click MenuHandler/openButton", "click MenuHandler/itemsPanel/content/Contact",
				"click " + Pop + "contactPop(Clone)/Subject/Input", "toggle " + Pop + "contactSubjectPop(Clone)/2",
				"call Confirm", "call Close",
				"type " + Pop + "contactPop(Clone)/Body/Input  سلام <b>دنیا</b> ", "call Confirm");
			string[] screens = output.Split ("== DontDestroyOnLoad");
			Assert.DoesNotContain ("contactSubjectPop(Clone)/Item", screens [4]);
			Assert.Contains (Pop + "contactPop(Clone)/Subject/Input/Output  \"" + Play.Fa ("گزارش مشکل") + "\"", screens [5]);
			Assert.True (screens [6].Contains ("Popup/contentText  \"" + Play.Fa ("لطفاً"), StringComparison.Ordinal));
			// The body is sent with its tags stripped and outer spaces trimmed, and type=2 is the
			// toggled subject's number.
			Assert.Contains ("API ap_set_contact_message {api_key=a1b2c3d4e5f6, type=2, body=سلام دنیا}", output);
			// A single send proves the empty-body confirm sent nothing.
			Assert.Single (Regex.Matches (output, "API ap_set_contact_message"));
			string screen = Play.Screen (output);
			Assert.DoesNotContain ("contactPop(Clone)", screen);
			Assert.Contains (Play.Fa ("ممنون!"), screen);
		}

		// The user code of another account logs this device into it: the new key is kept and the init data reloads with it.
		[Fact]
		public void SwitchLogsIntoTheOtherAccount ()
		{
			string dir = Path.Combine (Path.GetTempPath (), "trivia-test-" + Guid.NewGuid ().ToString ("N"));
			string data = Path.Combine (dir, "data"), replies = Path.Combine (dir, "replies");
			Directory.CreateDirectory (data);
			Directory.CreateDirectory (replies);
			// The data folder starts with the current key in info.dta, and ap_login is overridden
			// to return a new key.
			File.WriteAllText (Path.Combine (data, "info.dta"), "{\"apiKey\":\"a1b2c3d4e5f6\"}");
			File.WriteAllText (Path.Combine (replies, "ap_login.json"), "{\"er\":0,\"txt\":\"\",\"result\":\"k2k2\"}");
			string output = Play.WithArgs (new[] { "--data", data, "--replies", replies, "--replies", GameServer.GameServer.DefaultReplies },
				"click MenuHandler/openButton", "click MenuHandler/itemsPanel/content/Switch",
				"type " + Pop + "switchPop(Clone)/Username/Input sara", "type " + Pop + "switchPop(Clone)/Pass/Input 4821", "call Confirm");
			// The login carries the old key, the typed user code and pass, and a device id whose
			// value is not pinned.
			Assert.Contains ("API ap_login {api_key=a1b2c3d4e5f6, username=sara, pass=4821, device_id=", output);
			Assert.Contains ("API ap_get_init_data {api_key=k2k2}", output);
			// The new key is used for the reload and also written back to info.dta.
			Assert.Equal ("{\"apiKey\":\"k2k2\"}", File.ReadAllText (Path.Combine (data, "info.dta")));
			Assert.Contains ("== Home", Play.Screen (output));
			Assert.DoesNotContain ("switchPop(Clone)", Play.Screen (output));
		}

		// Page help opens the window's page, back returns, home goes home, reload fetches the init data again.
		[Fact]
		public void TopButtonsNavigate ()
		{
			// Each of the five steps prints its own screen, so pieces 2 to 6 follow ClanList,
			// help, back, home and reload in order.
			string output = Play.Run (null, "call ToPage ClanList", "click MenuHandler/pageHelp", "click MenuHandler/backButton", "click MenuHandler/homeButton", "click MenuHandler/reloadButton");
			string[] screens = output.Split ("== DontDestroyOnLoad");
			Assert.Contains ("== Page", screens [3]);
			Assert.Contains ("Page/title  \"" + Play.Fa ("فهرست کلن‌ها") + "\"", screens [3]);
			// The help page has no help button of its own, and Home shows no back button.
			Assert.DoesNotContain ("pageHelp", screens [3]);
			Assert.Contains ("== ClanList", screens [4]);
			Assert.Contains ("== Home", screens [5]);
			Assert.DoesNotContain ("backButton", screens [5]);
			Assert.Contains ("API ap_get_init_data", screens [5]);
			Assert.Contains ("== Home", screens [6]);
		}

		// A push received while playing shows the banner, unless it is for another account; one that names a game opens it
		// on a touch of the banner, a plain one is not touchable; any touch closes the banner.
		[Fact]
		public void NotificationBannerShowsAndOpensItsWindow ()
		{
			// Sends a plain push, opens the side panel, sends a push for uid 999 and one naming
			// game 77, then touches the banner.
			string output = Play.Run (null, "notify {\"androidNotificationId\":9101,\"body\":\"خبر تازه\"}", "click MenuHandler/openButton",
				"notify {\"body\":\"برای دیگری\",\"additionalData\":{\"uid\":999,\"gid\":5}}",
				"notify {\"androidNotificationId\":9102,\"body\":\"نوبت توست\",\"additionalData\":{\"gid\":77}}", "click MenuHandler/inlineNote/button");
			string[] screens = output.Split ("== DontDestroyOnLoad");
			Assert.Contains ("MenuHandler/inlineNote/text  \"" + Play.Fa ("خبر تازه") + "\"", screens [2]);
			// A push without a game id shows a banner whose button is off.
			Assert.Contains ("MenuHandler/inlineNote/button  [button off]", screens [2]);
			// Opening the side panel closes the banner, and the push for another account neither
			// shows nor fetches game 5.
			Assert.DoesNotContain ("inlineNote", screens [3]);
			Assert.DoesNotContain ("inlineNote", screens [4]);
			Assert.DoesNotContain ("gid=5", output);
			Assert.Contains ("MenuHandler/inlineNote/text  \"" + Play.Fa ("نوبت توست") + "\"", screens [5]);
			Assert.Contains ("MenuHandler/inlineNote/button  [button]", screens [5]);
			// Game 77 is fetched once, on the touch, not when its push arrives; the touch opens
			// Result and closes the banner.
			Assert.DoesNotContain ("ap_get_game", screens [4]);
			Assert.Single (Regex.Matches (output, "API ap_get_game \\{api_key=a1b2c3d4e5f6, gid=77\\}"));
			Assert.Contains ("== Result", screens [6]);
			Assert.DoesNotContain ("inlineNote", screens [6]);
		}
	}
}
