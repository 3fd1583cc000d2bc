/*
 * Runs the game through Play.Run scripts, or builds UI components by hand, and checks the printed
 * screens and the logged API requests for the shop, the prize page, the question form and list,
 * notifications opened from the tray, achievement popups and the shared widgets. A script test can
 * pass reply overrides built with R, usually a DefaultReply with one field swapped by text
 * replacement. Screens then cuts the output into one screen per command. Component tests call
 * Fresh, build GameObjects with Go, fill non-public fields with Set, and step the engine with
 * Frame or Run before asserting. SoomlaStore.TestPays and Init's loadStatus are static, and the
 * tests that change them set them themselves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Player;
using Soomla.Store;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	// Shop, prizes, questions, help pages, notifications, achievements, Popup and the shared components.
	public class RestTests
	{
		/// <summary>
		/// Every logged request starts with this parameter, written as "API name {Key, p=v, ...}",
		/// so assertions splice it into the expected line.
		/// </summary>
		const string Key = "api_key=a1b2c3d4e5f6";
		// A Shop item in the shop's popup, by tab/row/code.
		const string Item = "Popup/content/content/content/content/content/content(Clone)/";

		/// <summary>
		/// Builds a one-entry override map from an API name to its reply JSON for Play.Run's first
		/// argument; tests that replace no reply pass null there instead.
		/// </summary>
		static Dictionary<string, string> R (string api, string json)
		{
			return new Dictionary<string, string> { { api, json } };
		}

		/// <summary>
		/// Tests patch this stock reply with string.Replace, which matches text exactly, so the
		/// "from" fragment must match the file byte for byte, or the reply goes out unchanged and
		/// the test checks the wrong case.
		/// </summary>
		static string DefaultReply (string api)
		{
			return File.ReadAllText (Path.Combine (GameServer.GameServer.DefaultReplies, api + ".json"));
		}

		// The screen after each command (0: after the start), without the server's log.
		static string[] Screens (string output)
		{
			// Each chunk starts at a "== DontDestroyOnLoad" header, and the text before the first
			// header is dropped. Lines starting with "API " are removed so screen assertions can't
			// match request logs. For example, a script of three commands yields indices 0 to 3.
			return output.Split ("== DontDestroyOnLoad").Skip (1)
				.Select (s => string.Join ("\n", s.Split ('\n').Where (l => !l.StartsWith ("API ")))).ToArray ();
		}

		/// <summary>
		/// Lookup used with Says, which splits the result on spaces and shapes each word
		/// separately.
		/// </summary>
		static string L (string cat, string key)
		{
			return Helpers.Lang (cat, key, false);
		}

		// The screen shows the raw text, wrapped over any lines: every word of it, shaped.
		static bool Says (string screen, string raw)
		{
			// Each word is looked for on its own, so line breaks from wrapping don't matter. Word
			// order is not checked, and a repeated word is satisfied by one occurrence.
			return raw.Split (' ').All (w => screen.Contains (Helpers.Persian (w)));
		}

		static int Count (string output, string s)
		{
			// The pattern is escaped so braces, brackets and parentheses in API lines or paths are
			// counted literally; matches do not overlap.
			return Regex.Matches (output, Regex.Escape (s)).Count;
		}

		static void Set (object o, string field, object value)
		{
			// Reaches private inspector fields that the components otherwise get from the editor;
			// a misspelled name makes GetField return null and the call throw
			// NullReferenceException.
			o.GetType ().GetField (field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue (o, value);
		}

		/// <summary>
		/// SetParent with false keeps the new object's local position and scale. Components are
		/// added in the order given.
		/// </summary>
		static GameObject Go (string name, Transform parent = null, params Type[] comps)
		{
			GameObject g = new GameObject (name);
			if (parent != null)
				g.transform.SetParent (parent, false);
			foreach (Type t in comps)
				g.AddComponent (t);
			return g;
		}

		static void Fresh ()
		{
			// Each reset gets a new temp folder named by a 32-digit hex Guid, so cached files and
			// saved keys from earlier tests can't leak in.
			Engine.Reset (Path.Combine (Path.GetTempPath (), "trivia-test-" + Guid.NewGuid ().ToString ("N")));
		}

		[Fact]
		public void ShopSellsForCoinsSendsMoneyToTheMarketAndVideoToTapsell ()
		{
			// Screens map to commands as follows: s[1] is the shop, s[2] the money purchase
			// result, s[4] after switching to tab 2, s[5] the coin purchase result, s[7] the video
			// result, and s[9] after the final close of the shop itself.
			string o = Play.Run (null, "call ToShop 1", "click " + Item + "1/rowPref(Clone)/121", "call Close",
				"click Popup/content/content/tabsPref(Clone)/2/Tab", "click " + Item + "2/rowPref(Clone)/l1", "call Close",
				"click " + Item + "2/rowPref(Clone)[1]/vl", "call Close", "call Close");
			string[] s = Screens (o);
			Assert.Contains ("API ap_get_shop_prices {" + Key + "}", o);
			// The price is printed with a thousands separator after the localized currency word.
			Assert.Contains (Item + "1/rowPref(Clone)/121/Button/Text  \"" + Helpers.Lang ("generic", "tomans") + " 3,000\"", s[1]);
			Assert.Contains ("tabsPref(Clone)/1/Tab  [button off]", s[1]);
			// Money: the market answers unpaid, nothing is credited.
			Assert.Contains ("API ap_set_shop_buy {" + Key + ", c=121, s=bazaar}", o);
			Assert.True (Says (s[2], L ("shop", "msg_purchase_failed")));
			Assert.DoesNotContain ("ap_set_bank_buy", o);
			// Coins: bought, then the wealth is loaded again (the shop is over Home).
			Assert.Contains ("tabsPref(Clone)/2/Tab  [button off]", s[4]);
			// The coin purchase request must come before the last init data fetch, which is the
			// wealth reload.
			Assert.True (o.IndexOf ("c=l1, s=bazaar}") < o.LastIndexOf ("API ap_get_init_data"));
			Assert.True (Says (s[5], L ("shop", "msg_magic_purchased")));
			// Video: Tapsell has no ad.
			Assert.True (Says (s[7], L ("shop", "msg_skipped_video")));
			// When no ad is available, no request for the video action is logged.
			Assert.DoesNotContain ("ap_vas_action", o);
			Assert.Contains ("== Home", s[9]);
			Assert.DoesNotContain ("== Shop", s[9]);
		}

		[Fact]
		public void ShopPaidPurchaseIsCreditedAndReportedToTheLowWealthCaller ()
		{
			// This first run brings the game to Home, and the steps below drive the engine state
			// it leaves behind.
			Play.Run (null, "call ToShop 1", "call Close");
			string own = Path.Combine (Path.GetTempPath (), "trivia-test-" + Guid.NewGuid ().ToString ("N"));
			Directory.CreateDirectory (own);
			// A separate server with its own data folder on a fixed port, with its log discarded,
			// so its Requests list holds only this test's calls.
			GameServer.GameServer server = new GameServer.GameServer (8765, own, GameServer.GameServer.DefaultReplies) { Log = TextWriter.Null };
			string tab = null, screen;
			int bought = -1;
			server.Start ();
			// Makes the store report payment. The finally block puts it back so later tests see an
			// unpaid market again.
			SoomlaStore.TestPays = true;
			try {
				// The callback records which tab and how many items the low-wealth flow reports
				// back.
				Helpers.LowWealth ("diamond", (t, b) => { tab = t; bought = b; });
				// RunUntilIdle after each step lets popups open and requests finish before the
				// next lookup; Scenes.Last and FindPath read only the current state.
				Engine.RunUntilIdle ();
				WindowManager.ConfirmPopup (Engine.Scenes.Last ());
				Engine.RunUntilIdle ();
				PlayerScreen.FindPath (Item + "0/rowPref(Clone)/101").GetComponent<Button> ().onClick.Invoke ();
				Engine.RunUntilIdle ();
				screen = PlayerScreen.Print ();
				WindowManager.ClosePopup (Engine.Scenes.Last ());
				Engine.RunUntilIdle ();
				WindowManager.ClosePopup (Engine.Scenes.Last ());
				Engine.RunUntilIdle ();
			} finally {
				server.Stop ();
				SoomlaStore.TestPays = false;
			}
			Assert.Contains (server.Requests, r => r.api == "ap_set_bank_buy" && r.prms["i"] == "pl-1-7f3a9c" && r.prms["t"] == "test-101");
			// 65 diamonds, against the 40 that the default start shows, proves the purchase was
			// credited while the shop is over Home.
			Assert.Contains ("Home/diamonds  \"65\"", screen);
			Assert.True (Says (screen, L ("shop", "msg_purchase_success")));
			Assert.Equal ("diamond", tab);
			Assert.Equal (1, bought);
		}

		[Theory]
		[InlineData ("\"heart\":3", "\"heart\":0", "2/rowPref(Clone)[1]/vl", "msg_tapsell_no_more_lives", "3")]
		[InlineData ("\"lives\":4", "\"lives\":5", "2/rowPref(Clone)[1]/vl", "msg_tapsell_max_life", "")]
		[InlineData ("\"owt\":0", "\"owt\":0,\"unlimited_life\":1900000000", "2/rowPref(Clone)[1]/vl", "msg_tapsell_infinite_life", "")]
		[InlineData ("\"coins\":5", "\"coins\":0", "1/rowPref(Clone)[1]/vc", "msg_tapsell_no_more_coins", "5")]
		public void ShopVideoPastItsLimitAsksBeforeTheVideo (string from, string to, string item, string key, string num)
		{
			// Each row swaps one init data field so the player is already at the item's limit. For
			// the first row, "heart":3 becomes "heart":0.
			string init = DefaultReply ("ap_get_init_data").Replace (from, to);
			// item[0] is the tab digit, so "2/rowPref(Clone)[1]/vl" opens tab 2. Confirm accepts
			// the warning, and then the video is skipped for lack of an ad.
			string[] s = Screens (Play.Run (R ("ap_get_init_data", init), "call ToShop " + item[0], "click " + Item + item, "call Confirm"));
			// num fills {num}. Rows whose message has no placeholder pass "", and Replace leaves
			// their text unchanged.
			Assert.True (Says (s[2], L ("shop", key).Replace ("{num}", num)));
			Assert.True (Says (s[3], L ("shop", "msg_skipped_video")));
		}

		[Fact]
		public void PrizeShowsTheCampCachesItAndListsItsWinners ()
		{
			// Screens: s[1] is the prize page, s[2] the ranking, s[4] the prize page again after
			// Home, and s[5] the winners list; the last click opens a winner's profile.
			string o = Play.Run (null, "call ToPage Prize", "call Ranking", "click MenuHandler/homeButton", "call ToPage Prize",
				"call Winners", "click PrizeWinners/mainTable/mainRowPref(Clone)[1]");
			string[] s = Screens (o);
			// The page was opened twice but fetched once, so the second visit comes from the
			// cached reply.
			Assert.Equal (1, Count (o, "API ap_get_prize_info"));
			Assert.Contains ("Prize/chanceText  \"x2\"", s[1]);
			// The countdown is checked only as a 110-to-119-hour pattern, since the exact seconds
			// depend on timing.
			Assert.Matches ("Prize/timer  \"11\\d:\\d\\d:\\d\\d\"", s[1]);
			Assert.Equal (3, Count (s[1], "<color=#ffd100>■</color>"));
			Assert.DoesNotContain ("Loading/Text", s[1]);
			// Both camp images are saved under the data path when the page loads them.
			Assert.True (File.Exists (Helpers.GetFilePath ("prize_bg.png")) && File.Exists (Helpers.GetFilePath ("prize_fg.png")));
			Assert.Contains ("== Listing", s[2]);
			// The ranking opens the Listing window with tab 4.
			Assert.Equal (4, WindowManager.GetWinParams ("Listing")["tab"]);
			Assert.Contains ("Prize/chanceText  \"x2\"", s[4]);
			Assert.Contains ("mainRowPref(Clone)[1]/Name  \"" + Play.Fa ("حسین") + "\"", s[5]);
			Assert.Contains ("otherRowPref(Clone)/Prize  \"" + Play.Fa ("100 الماس") + "\"", s[5]);
			Assert.Contains ("API ap_get_profile {" + Key + ", uid=105}", o);
		}

		[Theory]
		[InlineData ("\"last_camp\":3", "\"last_camp\":0", "msg_first_camp")]
		[InlineData ("\"winners\":[", "\"winners\":[],\"old\":[", "msg_no_winners")]
		public void PrizeWinnersSaysWhenThereAreNone (string from, string to, string key)
		{
			// Reached only through the default reply. The second row keeps the JSON valid by
			// leaving an empty winners array and moving the original entries under "old".
			string o = Play.Run (R ("ap_get_prize_info", DefaultReply ("ap_get_prize_info").Replace (from, to)), "call ToPage Prize", "call Winners");
			Assert.True (Says (Screens (o)[2], L ("prize", key)));
			// Only the message is shown; the winners window never opens.
			Assert.DoesNotContain ("== PrizeWinners", o);
		}

		[Fact]
		public void PageShowsTheTitleAndBlocksOfItsFile ()
		{
			// s[2] is the screen after Rules opens the page from the prize screen.
			string screen = Screens (Play.Run (null, "call ToPage Prize", "call Rules"))[2];
			LangManager.PageContent page = LangManager.LangManager.GetPageContent ("prize");
			Assert.Contains ("Page/title  \"" + Play.Fa (page.title) + "\"", screen);
			// The page is expected to have three blocks, and each block's title must appear on
			// screen.
			Assert.Equal (3, page.blocks.Count);
			foreach (LangManager.PageBlock b in page.blocks)
				Assert.Contains ("/Title/Text  \"" + Play.Fa (b.title) + "\"", screen);
		}

		/// <summary>
		/// The first Submit has an empty form and the second is missing the fourth choice; only the
		/// last Submit has every field filled. The category toggle is s[4], and the final Submit is
		/// s[11].
		/// </summary>
		static readonly string[] questionForm = { "call ToPage AddQuestion", "call Submit", "call CatsPop", "toggle Popup/content/content/catsPop(Clone)/5",
			"type AddQuestion/bodyInput پایتخت صفویان؟", "type AddQuestion/choiceInputs[0] اصفهان", "type AddQuestion/choiceInputs[1] تبریز",
			"type AddQuestion/choiceInputs[2] قزوین", "call Submit", "type AddQuestion/choiceInputs[3] شیراز", "call Submit" };

		[Fact]
		public void AddQuestionSendsOnlyAFullFormThenClearsIt ()
		{
			string o = Play.Run (null, questionForm);
			string[] s = Screens (o);
			Assert.Contains ("categoryOutput  \"" + Play.Fa ("تاریخ") + "\"", s[4]);
			Assert.DoesNotContain ("== Popup", s[4]);
			// Only the complete form is sent, so the two earlier submits produce no request.
			Assert.Equal (1, Count (o, "API ap_set_question"));
			Assert.Contains ("API ap_set_question {" + Key + ", cat=5, txt=پایتخت صفویان؟, ans1=اصفهان, ans2=تبریز, ans3=قزوین, ans4=شیراز}", o);
			Assert.True (Says (s[11], L ("suggest", "msg_success")));
			Assert.Contains ("categoryOutput  \"---\"", s[11]);
			// Five empty inputs: the body and all four choices are cleared after success.
			Assert.Equal (5, Count (s[11], "[input] \"\""));
		}

		[Fact]
		public void AddQuestionRefusedKeepsTheForm ()
		{
			// The reply carries er 1 with a message, and the form keeps what was typed.
			string[] s = Screens (Play.Run (R ("ap_set_question", "{\"er\":1,\"txt\":\"این سوال تکراری است\"}"), questionForm));
			Assert.True (Says (s[11], "این سوال تکراری است"));
			Assert.Contains ("AddQuestion/bodyInput  [input] \"پایتخت صفویان؟\"", s[11]);
		}

		[Fact]
		public void QuestionsListsStatusAndPrizeInPages ()
		{
			// Eight questions whose status alternates through i % 2, so even ids get status 0.
			string qs = string.Join (",", Enumerable.Range (1, 8).Select (i =>
				"{\"question_id\":" + i + ",\"question_cat\":{\"cat_id\":5,\"cat_title\":\"تاریخ\"},\"question_status\":" + (i % 2) + "}"));
			string o = Play.Run (R ("ap_get_user_questions", "{\"er\":0,\"txt\":\"\",\"accepted\":4,\"prize\":2000,\"each_prize\":500,\"questions\":[" + qs + "]}"),
				"call ToPage Questions", "click Questions/Footer/pag/2");
			string[] s = Screens (o);
			string row = "Questions/list/tablePref(Clone)/rowPref(Clone)";
			Assert.Contains ("Questions/countNum  \"4\"", s[1]);
			Assert.Contains ("Questions/gainNum  \"2000\"", s[1]);
			Assert.Contains (row + "/Child0  \"500\"", s[1]);
			// Row [1] is question 2, with status 2 % 2 = 0, which shows the pending label.
			Assert.Contains (row + "[1]/Child1  \"" + Helpers.Lang ("suggest", "pending") + "\"", s[1]);
			// Child3 holds the question id, and rows are in id order: row [4] is question 5, and
			// page 1 stops there at five rows.
			Assert.Contains (row + "[4]/Child3  \"5\"", s[1]);
			Assert.DoesNotContain (row + "[5]", s[1]);
			Assert.Contains ("Questions/Footer/pag/1  [button off]", s[1]);
			// Page 2 holds questions 6 to 8, with question 8 in row [2]; question 1 must be gone.
			Assert.Contains (row + "[2]/Child3  \"8\"", s[2]);
			Assert.Contains (row + "/Child3  \"6\"", s[2]);
			Assert.DoesNotContain (row + "/Child3  \"1\"", s[2]);
			Assert.Contains ("Questions/Footer/pag/2  [button off]", s[2]);
		}

		// Tapped in the phone's tray: each opens its window, once per notification.
		[Fact]
		public void NotificationsOpenedFromTheTrayOpenTheirWindowOnce ()
		{
			// The first two opens carry the same notification id 107, so the game must be fetched
			// only once.
			string o = Play.Run (null, "open {\"body\":\"بازی تمام شد\",\"additionalData\":{\"gid\":5},\"androidNotificationId\":107}",
				"open {\"body\":\"بازی تمام شد\",\"additionalData\":{\"gid\":5},\"androidNotificationId\":107}",
				"open {\"body\":\"کلن\",\"additionalData\":{\"cid\":31},\"androidNotificationId\":108}",
				"open {\"body\":\"جنگ\",\"additionalData\":{\"cwid\":12},\"androidNotificationId\":109}");
			string[] s = Screens (o);
			// s[1] is the game result window opened by the first notification; s[4] is the clan
			// war window.
			Assert.Contains ("== Result", s[1]);
			Assert.DoesNotContain ("inlineNote/text", s[1]);
			Assert.Equal (1, Count (o, "API ap_get_game {" + Key + ", gid=5}"));
			Assert.Contains ("API ap_get_clan {" + Key + ", cid=31}", o);
			Assert.Contains ("API ap_get_clan_war {" + Key + ", wid=12}", o);
			Assert.Contains ("== ClanWar", s[4]);
		}

		[Fact]
		public void NotificationOpenedBeforeLoadingEndsIsRoutedAfterIt ()
		{
			// Forces Init's private static load state to 0 before the handler runs, so the opened
			// notification arrives before loading ends.
			typeof (Init.Init).GetField ("loadStatus", BindingFlags.NonPublic | BindingFlags.Static).SetValue (null, 0);
			Init.Init.OneSignalNotificationOpened (new OSNotificationOpenedResult {
				notification = new OSNotification { androidNotificationId = 201, payload = new OSNotificationPayload {
					body = "کلن", additionalData = new Dictionary<string, object> { { "cid", 31 } } } }
			});
			string o = Play.Run (null, "show");
			// The clan is fetched only after init data, and the run ends on the Clan window
			// without ever showing Home.
			Assert.True (o.IndexOf ("API ap_get_init_data") < o.IndexOf ("API ap_get_clan {" + Key + ", cid=31}"));
			Assert.Contains ("== Clan", Screens (o)[0]);
			Assert.DoesNotContain ("== Home", o);
		}

		[Fact]
		public void AchievementsOfAReplyPopOneAfterAnother ()
		{
			// Two achievements are spliced in after the prize field. Each button click dismisses
			// one, so s[3] shows none.
			string reply = DefaultReply ("ap_get_user_questions").Replace ("\"prize\":1000,", "\"prize\":1000,\"achs\":[{\"at\":2,\"apt\":1,\"ap\":100},{\"at\":1,\"apt\":2,\"ap\":5}],");
			string[] s = Screens (Play.Run (R ("ap_get_user_questions", reply), "call ToPage Questions",
				"click AchievementPop(Clone)/Button", "click AchievementPop(Clone)/Button"));
			// The level comes from the player's data (14 in the default reply), wrapped in the
			// color and size tags the popup uses.
			string level = Helpers.Lang ("generic", "msg_level_up").Replace ("{level}", "<color=#4a2100><size=80>14</size></color>");
			Assert.Contains ("AchievementPop(Clone)/Panel/Text  \"" + level + "\"", s[1]);
			Assert.Contains ("AchievementPop(Clone)/Panel/Coin Prize/Num/Text  \"100\"", s[1]);
			// The first achievement shows the level text and a 100-coin prize and no diamond
			// prize; the second shows only 5 diamonds.
			Assert.DoesNotContain ("Diamond Prize", s[1]);
			Assert.DoesNotContain ("Panel/Text", s[2]);
			Assert.Contains ("AchievementPop(Clone)/Panel/Diamond Prize/Num/Text  \"5\"", s[2]);
			Assert.DoesNotContain ("AchievementPop", s[3]);
		}
		[Fact]
		public void CountAnimEndsTheCountdownThenGoes ()
		{
			// s[1] is the first screen of the started game, by which time the countdown must
			// already be removed.
			string screen = Screens (Play.Run (null, "call StartSingleplayerGame"))[1];
			Assert.Contains ("Question/questionText  \"", screen);
			Assert.Null (PlayerScreen.FindPath ("Question/countHolder"));
		}

		static Popup.Popup Pop (Popup.Params p)
		{
			// Waits half a second for the popup to open, then takes the Popup component from the
			// first root object of the newest scene.
			WindowManager.Popup (p);
			Engine.Run (.5f);
			return Engine.Scenes.Last ().GetRootGameObjects ()[0].GetComponent<Popup.Popup> ();
		}

		[Theory]
		[InlineData ("error", null, "confirm")]
		[InlineData ("success", "confirm", null)]
		[InlineData ("confirm", "confirm", "cancel")]
		public void PopupTextTypesKeepTheirButtons (string type, string confirm, string cancel)
		{
			Fresh ();
			Pop (new Popup.Params { type = type, contentText = "پیام کوتاه", title = "T" });
			string screen = PlayerScreen.Print ();
			Assert.True (Says (screen, "پیام کوتاه"));
			Assert.DoesNotContain ("Popup/title", screen);
			// A null label means the button must not be printed at all. The title "T" is never
			// shown for these text types.
			foreach (var b in new[] { ("confirmButton", confirm), ("cancelButton", cancel) })
				if (b.Item2 == null)
					Assert.DoesNotContain (b.Item1, screen);
				else
					Assert.Contains ("Popup/" + b.Item1 + "  \"" + Helpers.Lang ("generic", b.Item2) + "\"", screen);
		}

		[Fact]
		public void PopupContentCallbacksDecideWhetherItCloses ()
		{
			Fresh ();
			GameObject cont = Go ("Cont");
			Go ("Label", cont.transform, typeof (Text)).GetComponent<Text> ().text = "x";
			// The source is left inactive; the test then expects the popup to show an active clone
			// of it, passed to onInit.
			cont.SetActive (false);
			GameObject got = null;
			bool keep = true;
			int confirms = 0, closes = 0;
			Popup.Popup pop = Pop (new Popup.Params { title = "T", color = "blue", contentObject = cont, onInit = g => got = g,
				onConfirm = g => { confirms++; return !keep; }, onClose = () => closes++ });
			Assert.Contains ("Popup/title  \"T\"", PlayerScreen.Print ());
			Assert.Contains ("/Cont(Clone)/Label  \"x\"", PlayerScreen.Print ());
			Assert.True (got != null && got != cont && got.activeSelf);
			Assert.Equal (new Color (0f, 0.384f, 0.662f, 1f), PlayerScreen.FindPath ("Popup/popup").GetComponent<Image> ().color);
			// While keep is true, onConfirm returns false and the popup stays open. The second
			// Confirm returns true and closes it.
			pop.Confirm ();
			Engine.Run (.5f);
			Assert.Contains (Engine.Scenes, sc => sc.name == "Popup");
			keep = false;
			pop.Confirm ();
			Engine.Run (.5f);
			Assert.DoesNotContain (Engine.Scenes, sc => sc.name == "Popup");
			// Closing by confirm does not call onClose, so closes stays 0.
			Assert.Equal ((2, 0), (confirms, closes));
			Pop (new Popup.Params { contentText = "x", onClose = () => closes++ });
			// Escape on a popup with default buttons closes it, calls onClose once and brings
			// openPops back to 0.
			Engine.PressKey (KeyCode.Escape);
			Engine.Run (.5f);
			Assert.Equal (1, closes);
			Assert.Equal (0, WindowManager.openPops);
			// Without a cancel button or close icon the back key leaves it open.
			pop = Pop (new Popup.Params { contentText = "x", cancelLabel = "", closeIcon = false });
			Engine.PressKey (KeyCode.Escape);
			Engine.Run (.5f);
			Assert.Equal (1, WindowManager.openPops);
			WindowManager.ClosePopup (pop.gameObject.scene);
			Engine.Run (.5f);
			Assert.Equal (0, WindowManager.openPops);
		}

		[Fact]
		public void TabsSwitchAndTellTheNewAndOldTab ()
		{
			Fresh ();
			GameObject bar = Go ("Tabs");
			foreach (string n in new[] { "Friends", "All" }) {
				GameObject b = Go (n, bar.transform, typeof (Button), typeof (Image));
				Go ("Text", b.transform, typeof (Text), typeof (Shadow));
			}
			Sprite act = Sprite.Create (new Texture2D (4, 4), new Rect (0, 0, 4, 4), Vector2.zero);
			Generic.Tabs.Tabs tabs = bar.AddComponent<Generic.Tabs.Tabs> ();
			// The active-tab sprite is an inspector field, so it is set through reflection.
			Set (tabs, "actTabSprite", act);
			List<string> calls = new List<string> ();
			// activeTab uses the lower-cased child name, here "friends" for the Friends button.
			tabs.activeTab = "friends";
			// Records each click as new<old.
			tabs.clickCB = (n, o) => calls.Add (n + "<" + o);
			// One frame lets the component apply the active tab, which becomes non-interactable
			// and gets the active sprite.
			Engine.Frame ();
			Button friends = bar.transform.Find ("Friends").GetComponent<Button> (), all = bar.transform.Find ("All").GetComponent<Button> ();
			Assert.False (friends.interactable);
			Assert.Same (act, friends.GetComponent<Image> ().sprite);
			all.onClick.Invoke ();
			Assert.Equal (new[] { "all<friends" }, calls);
			Assert.True (friends.interactable && !all.interactable);
			// The tab that was active loses its sprite and becomes clickable again.
			Assert.Null (friends.GetComponent<Image> ().sprite);
			Assert.Equal ("all", tabs.activeTab);
		}

		static GameObject Pager (float width, int items, List<int> got)
		{
			GameObject holder = Go ("Holder");
			((RectTransform)holder.transform).sizeDelta = new Vector2 (width, 50);
			GameObject pag = Go ("Pag", holder.transform, typeof (HorizontalLayoutGroup));
			Go ("Prev", pag.transform, typeof (Button));
			Go ("Text", Go ("Page", pag.transform, typeof (Button), typeof (Image)).transform, typeof (Text));
			Go ("Next", pag.transform, typeof (Button));
			// The Pagination component is added while its object is inactive, so its Unity setup
			// waits until SetActive(true), after the counts and callback are set.
			pag.SetActive (false);
			Pagination.Pagination p = pag.AddComponent<Pagination.Pagination> ();
			p.itemsCount = items;
			// Five items per page, so 12 items make 3 pages and 30 items make 6.
			p.itemsPerPage = 5;
			p.clickCB = n => got.Add (n);
			pag.SetActive (true);
			// A short run lets the layout measure the width before labels are counted.
			Engine.Run (.1f);
			return pag;
		}

		static string Labels (GameObject pag)
		{
			return string.Join (" ", pag.GetComponentsInChildren<Text> ().Select (t => t.text));
		}

		static Button Btn (GameObject pag, string name)
		{
			return pag.transform.Find (name).GetComponent<Button> ();
		}

		[Fact]
		public void PaginationPagesAndShiftsItsLabelsWhenTheyDoNotFit ()
		{
			Fresh ();
			List<int> got = new List<int> ();
			GameObject wide = Pager (900, 12, got);
			// At 900 wide, all three page labels fit and Next is removed.
			Assert.Equal ("1 2 3", Labels (wide));
			Assert.Null (wide.transform.Find ("Next"));
			// Clicks 3 and then 2 report [3, 2]; only the current page's button is disabled.
			Btn (wide, "3").onClick.Invoke ();
			Btn (wide, "2").onClick.Invoke ();
			Assert.True (Btn (wide, "1").interactable && Btn (wide, "3").interactable && !Btn (wide, "2").interactable);
			GameObject narrow = Pager (300, 30, got);
			Button next = Btn (narrow, "Next"), prev = Btn (narrow, "Prev");
			// At 300 wide only two labels fit. Prev is disabled on page 1.
			Assert.Equal ("1 2", Labels (narrow));
			Assert.False (prev.interactable);
			next.onClick.Invoke ();
			next.onClick.Invoke ();
			// Two Next clicks report 2 and 3, and on page 3 the labels shift to "2 3". Prev then
			// reports 2, which gives the full list [3, 2, 2, 3, 2].
			Assert.Equal ("2 3", Labels (narrow));
			prev.onClick.Invoke ();
			Assert.True (prev.interactable && next.interactable && !Btn (narrow, "2").interactable);
			Assert.Equal (new[] { 3, 2, 2, 3, 2 }, got);
		}

		[Fact]
		public void SwitchesSearchAndPersianFieldsFollowTheirValues ()
		{
			Fresh ();
			GameObject panel = Go ("Panel", null, typeof (Button));
			GameObject knob = Go ("Knob", Go ("Mid", panel.transform).transform, typeof (Button), typeof (Image), typeof (Outline));
			Switches sw = Go ("Switch").AddComponent<Switches> ();
			Set (sw, "SwitchObj", knob);
			// With the state set to true, the test expects the panel button to be non-interactable
			// and the knob at (78, -4).
			sw.CurrentState = true;
			Search se = Go ("Search").AddComponent<Search> ();
			Text label = Go ("Label", null, typeof (Text)).GetComponent<Text> (), query = Go ("Query", null, typeof (Text)).GetComponent<Text> ();
			Set (se, "Label", label);
			Set (se, "SearchInput", query);
			PersianInput pi = Go ("Input").AddComponent<PersianInput> ();
			Text raw = Go ("Raw", null, typeof (Text)).GetComponent<Text> (), shown = Go ("Shown", null, typeof (Text)).GetComponent<Text> ();
			((RectTransform)shown.transform).sizeDelta = new Vector2 (200, 50);
			shown.fontSize = 20;
			Set (pi, "inputText", raw);
			Set (pi, "outputText", shown);
			raw.text = "این یک متن فارسی بلند است برای شکستن";
			// One frame lets the search placeholder and the wrapped Persian output follow their
			// inputs.
			Engine.Frame ();
			Assert.False (panel.GetComponent<Button> ().interactable);
			Assert.Equal (new Vector3 (78, -4, 0), knob.transform.localPosition);
			knob.GetComponent<Button> ().onClick.Invoke ();
			// Clicking the knob moves it to (23, -4) and changes its color.
			Assert.Equal (new Vector3 (23, -4, 0), knob.transform.localPosition);
			Assert.Equal (new Color (0.8196f, 0.8509f, 0.8745f), knob.GetComponent<Image> ().color);
			Assert.Equal ("..." + Helpers.Lang ("clan", "search"), label.text);
			// The shown text must equal PersianWrap at width 18, and this long text must break
			// onto more than one line.
			Assert.Equal (Helpers.PersianWrap (raw.text, 18), shown.text);
			Assert.Contains ("\n", shown.text);
			query.text = "علی";
			raw.text = "";
			Engine.Frame ();
			// Typing a query clears the placeholder, and an empty raw input empties the shown
			// text.
			Assert.Equal ("", label.text);
			Assert.Equal ("", shown.text);
			PersianText pt = Go ("PT").AddComponent<PersianText> ();
			// Setting ptext shapes the text into the component's text.
			pt.ptext = "سلام دنیا";
			Assert.Equal (Helpers.Persian ("سلام دنیا"), pt.text);
		}

		[Fact]
		public void NoroozPrizeFishSwimsAndBubblesRiseAndGo ()
		{
			Fresh ();
			GameObject n = Go ("Norooz");
			RectTransform fish = (RectTransform)Go ("Fish", n.transform).transform, cont = (RectTransform)Go ("Bubbles", n.transform).transform;
			cont.sizeDelta = new Vector2 (200, 300);
			Sprite sprite = Sprite.Create (new Texture2D (8, 8), new Rect (0, 0, 8, 8), Vector2.zero);
			NoroozPrize np = n.AddComponent<NoroozPrize> ();
			Set (np, "fish", fish);
			Set (np, "bubbleCont", cont);
			Set (np, "bubblePref", Go ("Bubble", null, typeof (Image)));
			Set (np, "bubbleSprites", new[] { sprite });
			// The fish's width is sampled over time: 57 to 62 at 0.4 s, 55 at 0.8 s and 64 at 1.6
			// s.
			Engine.Run (.4f);
			Assert.InRange (fish.rect.width, 57f, 62f);
			Engine.Run (.4f);
			Assert.Equal (55f, fish.rect.width, 1);
			Engine.Run (.8f);
			Assert.Equal (64f, fish.rect.width, 1);
			// After ten seconds, 1 to 8 bubbles must be inside the container: x from -200 to 0, y
			// above 0 and up to 300, each using the given sprite.
			Engine.Run (10f);
			RectTransform[] bubbles = cont.Cast<RectTransform> ().ToArray ();
			Assert.InRange (bubbles.Length, 1, 8);
			Assert.All (bubbles, b => Assert.True (b.anchoredPosition.y > 0 && b.anchoredPosition.y <= 300 && b.anchoredPosition.x <= 0 && b.anchoredPosition.x >= -200));
			Assert.Same (sprite, bubbles[0].GetComponent<Image> ().sprite);
		}
	}
}
