/*
 * Drives the home, games, categories, result, stats, cards and chat screens through Play.Run and
 * checks the printed output. Some tests also check objects left in Player.PlayerScreen, or the
 * data in DataManager. GameReplies holds shared helpers: Line escapes newlines so wrapped texts
 * match one printed line, Count and After pick request lines out of the output, and Find looks up
 * an object by path after a run. Most tests change a few fields of a default reply through
 * Play.Reply, or Init for ap_get_init_data, or they give a whole reply as raw JSON. RunSeenSingle
 * instead writes the replies and a wizard file to a temporary folder and passes them as
 * command-line arguments. One test swaps Console.Error for a StringWriter to capture the share
 * text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	/// <summary>Replies made from the default ones with a few fields changed.</summary>
	internal static class GameReplies
	{
		public static string Line (string path, string text)
		{
			// Each newline becomes the two characters \ and n, so wrapped texts such as
			// Helpers.PersianWrap results can match as one printed line.
			return path + "  \"" + text.Replace ("\n", "\\n") + "\"";
		}

		public static int Count (string output, string s)
		{
			// Counts whole lines that begin with s, compared ordinally. A prefix such as "API ap_"
			// therefore counts every request line.
			return output.Split ('\n').Count (l => l.StartsWith (s, StringComparison.Ordinal));
		}

		// The output after the first line that starts so (statics from an earlier run may add a boot request).
		public static string After (string output, string start)
		{
			// Keeps the output from the first matching line on, that line included. The very first
			// line of the output cannot match, since no newline comes before it. If no line
			// matches, IndexOf gives -1, the +1 makes it 0, and the whole output comes back.
			return output.Substring (output.IndexOf ("\n" + start, StringComparison.Ordinal) + 1);
		}

		public static GameObject Find (string path)
		{
			// Reads the scene as the last run left it, so it is only meaningful right after
			// Play.Run or Engine.Run.
			return Player.PlayerScreen.FindPath (path);
		}
	}

	public class GamesTests
	{
		static string Line (string path, string text) { return GameReplies.Line (path, text); }

		static string Fa (string text) { return Play.Fa (text); }

		// The game as a user who has seen the single-player wizard (wizards.dta written before the start).
		static string RunSeenSingle (Dictionary<string, string> replies, params string[] commands)
		{
			// Each call gets its own folder, named with a fresh Guid, so runs never share data or
			// reply files.
			string dir = Path.Combine (Path.GetTempPath (), "trivia-test-" + Guid.NewGuid ().ToString ("N"));
			Directory.CreateDirectory (Path.Combine (dir, "data"));
			Directory.CreateDirectory (Path.Combine (dir, "replies"));
			File.WriteAllText (Path.Combine (dir, "data", "wizards.dta"), "qs_sng_end\n");
			foreach (KeyValuePair<string, string> r in replies)
				File.WriteAllText (Path.Combine (dir, "replies", r.Key + ".json"), r.Value);
			// The test's own replies folder is listed ahead of
			// GameServer.GameServer.DefaultReplies.
			return Play.WithArgs (new[] { "--data", Path.Combine (dir, "data"), "--replies", Path.Combine (dir, "replies"), "--replies", GameServer.GameServer.DefaultReplies }, commands);
		}

		static string Init (Action<JObject> edit) { return Play.Reply ("ap_get_init_data", edit); }

		[Fact]
		public void Home_ShowsTheUserAndDonatesByDiamonds ()
		{
			// The steps open the charity tooltip, then the charity popup, then pay with diamonds.
			string output = Play.Run (null, "call Tooltip charity", "call CharityPop", "click Popup/content/content/charityPop(Clone)/Diamond Button");
			Assert.Contains (Line ("Popup/content/content/charityPop(Clone)/Donation/Num", "15"), output);
			// home is the output before the charity request, so the Home figures are checked as
			// first loaded.
			string home = output.Substring (0, output.IndexOf ("API ap_set_instant_charity_help", StringComparison.Ordinal));
			Assert.Contains (Line ("Home/crowns", "120"), home);
			Assert.Contains (Line ("Home/coins", "12,500"), home);
			Assert.Contains (Line ("Home/diamonds", "40"), home);
			Assert.Contains (Line ("Home/lives", "4"), home);
			Assert.Contains (Line ("Home/level", "14"), home);
			Assert.Contains (Line ("Home/gamesList/Num", "2"), home);
			Assert.Matches ("Home/lifeTime  \"\\d\\d:\\d\\d\"", home);
			Assert.Contains (Line ("Tooltip/Text", Helpers.PersianWrap ("هر ماه به یک خیریه کمک می‌کنیم. کمک تو هم به آن اضافه می‌شود.", 30)), home);
			// After includes the charity request line itself, so 2 means exactly one more request
			// follows it.
			Assert.Equal (2, GameReplies.Count (GameReplies.After (output, "API ap_set_instant_charity_help"), "API ap_"));
			Assert.Contains (Fa ("ممنون!"), Play.Screen (output));
		}

		[Fact]
		public void Home_ARefillTimeThatHasPassedAddsALife ()
		{
			// life_end 0 puts the refill time in the past. The default 4 lives become 5, the timer
			// shows 00:00, and DataManager holds 5 as well.
			string output = Play.Run (new Dictionary<string, string> { { "ap_get_init_data", Init (j => j["user"]["param"]["life_end"] = 0) } }, "show");
			Assert.Contains (Line ("Home/lives", "5"), Play.Screen (output));
			Assert.Contains (Line ("Home/lifeTime", "00:00"), Play.Screen (output));
			Assert.Equal (5, DataManager.initData.user.param.lives);
		}

		[Theory]
		[InlineData ("Diamond Button", "کافی", "ap_set_instant_charity_help")]
		[InlineData ("Video Button", "دیده", "ap_vas_action")]
		public void Home_CharityWithTooFewDiamondsOrNoVideoSendsNothing (string button, string word, string api)
		{
			// Only 2 diamonds: the Diamond button is refused with کافی, and the Video button shows
			// دیده. Neither sends its request.
			string output = Play.Run (new Dictionary<string, string> { { "ap_get_init_data", Init (j => j["user"]["param"]["diamonds"] = 2) } },
				"call CharityPop", "click Popup/content/content/charityPop(Clone)/" + button);
			Assert.DoesNotContain ("API " + api, output);
			Assert.Contains ("Popup/contentText", Play.Screen (output));
			Assert.Contains (Fa (word), Play.Screen (output));
		}

		[Theory]
		[InlineData (0, false, true, null)]
		[InlineData (4, false, true, "== Categories")]
		[InlineData (0, true, false, "== Result")]
		public void Home_MultiplayerNeedsALifeAndOpensCategoriesOrResult (int lives, bool unlimited, bool cats, string window)
		{
			// 0 lives with no unlimited flag stops before joining, with جانی. 4 lives open
			// Categories. Copying sale_end into unlimited_life lets 0 lives play, and the join
			// reply with empty cats then fetches game 5 and opens Result.
			Dictionary<string, string> replies = new Dictionary<string, string> {
				{ "ap_get_init_data", Init (j => {
					j["user"]["param"]["lives"] = lives;
					if (unlimited)
						j["user"]["param"]["flags"]["unlimited_life"] = j["sale_end"];
				}) }
			};
			if (!cats)
				replies["ap_set_multiplayer_join"] = "{\"er\":0,\"txt\":\"\",\"gid\":5,\"round_id\":0,\"cats\":[]}";
			string output = Play.Run (replies, "call StartMultiplayerGame");
			string screen = Play.Screen (output);
			if (window == null) {
				Assert.DoesNotContain ("API ap_set_multiplayer_join", output);
				Assert.Contains (Fa ("جانی"), screen);
				return;
			}
			Assert.Contains (window, screen);
			if (cats) {
				Assert.Contains ("Categories/panel/prfCatButton(Clone)[2]  [button] \"" + Fa ("سینما") + "\"", screen);
			} else {
				Assert.Contains ("API ap_get_game {api_key=a1b2c3d4e5f6, gid=5}", output);
				// With unlimited life, Home prints a three-part timer under Home/lifeTime/lifeTime
				// and no lives count.
				Assert.Matches ("Home/lifeTime/lifeTime  \"\\d\\d:\\d\\d:\\d\\d\"", output);
				Assert.DoesNotContain ("Home/lives  ", output);
			}
		}

		[Theory]
		[InlineData (true)]
		[InlineData (false)]
		public void Home_NameWizardSendsTheName (bool accepted)
		{
			Dictionary<string, string> replies = new Dictionary<string, string> { { "ap_get_init_data", Init (j => j["user"]["first_name"] = "") } };
			if (!accepted)
				replies["ap_set_firstname"] = "{\"er\":1,\"txt\":\"bad\"}";
			// An empty first_name brings up the name wizard. The steps go past its first page,
			// click missCount, type the name and submit it.
			string output = RunSeenSingle (replies, "click Wizard/Next", "click MenuHandler/missCount", "type Wizard/Input علی", "click Wizard/Submit");
			Assert.Contains ("API ap_set_firstname {api_key=a1b2c3d4e5f6, fn=علی}", output);
			string screen = Play.Screen (output);
			// An accepted name fetches init data once after ap_set_firstname. The er 1 reply
			// fetches none, keeps the wizard input on screen and shows پذیرفته.
			Assert.Equal (accepted ? 1 : 0, GameReplies.Count (GameReplies.After (output, "API ap_set_firstname"), "API ap_get_init_data"));
			Assert.Equal (!accepted, screen.Contains ("Wizard/Input"));
			Assert.Equal (!accepted, screen.Contains (Fa ("پذیرفته")));
		}

		[Fact]
		public void Home_PrizeWithoutACampaignSaysSo_AvatarPickIsSent ()
		{
			string output = Play.Run (new Dictionary<string, string> { { "ap_get_init_data", Init (j => j["prize_end"] = 0) } },
				"call ToPage Prize", "call Close", "call PickAvatar", "click Popup/content/content/content(Clone)/2");
			Assert.DoesNotContain ("== Prize", output);
			Assert.Contains (Fa ("جایزه‌داری"), output);
			Assert.Contains ("API ap_set_avatar {api_key=a1b2c3d4e5f6, avatar=2}", output);
			Assert.Equal ("2", GameReplies.Find ("Home/avatar/Photo").GetComponent<RawImage> ().texture.name);
		}

		[Fact]
		public void Games_SplitsOpenAndPreviousGames_ARowOpensItsResult ()
		{
			string output = Play.Run (null, "call ToPage Games", "click Games/prevGames/prevGamePref(Clone)[1]");
			// The checks start at the Games page, so nothing printed before it can satisfy them.
			string games = output.Substring (output.IndexOf ("== Games", StringComparison.Ordinal));
			Assert.Contains (Line ("Games/urTurnText/Num/Text", "2"), games);
			Assert.Contains (Line ("Games/opTurnText/Num/Text", "2"), games);
			Assert.Contains (Line ("Games/openGamesCont/prfOpenGamesRow(Clone)/Child3", Fa ("رضا")), games);
			Assert.Matches ("Games/openGamesCont/prfOpenGamesRow\\(Clone\\)/Child0  \"\\d\\d:\\d\\d:\\d\\d\"", games);
			Assert.Contains (Line ("Games/openGamesCont/prfOpenGamesRow(Clone)/Child2/Left", "2"), games);
			// The fourth open row, with a random opponent, prints no timer in Child0. The fifth
			// row shows --- in Child2.
			Assert.Contains (Line ("Games/openGamesCont/prfOpenGamesRow(Clone)[3]/Child3", Fa ("حریف تصادفی")), games);
			Assert.DoesNotContain ("prfOpenGamesRow(Clone)[3]/Child0", games);
			Assert.Contains (Line ("Games/openGamesCont/prfOpenGamesRow(Clone)[4]/Child2", "---"), games);
			Assert.Contains (Line ("Games/prevGames/prevGamePref(Clone)/Child2/Child1", "150"), games);
			Assert.Contains (Line ("Games/prevGames/prevGamePref(Clone)[2]/Child0", Fa ("بازی دوستانه")), games);
			// prevGamePref(Clone)[1] is the second previous game, game 4, and it opens its Result.
			Assert.Contains ("API ap_get_game {api_key=a1b2c3d4e5f6, gid=4}", output);
			Assert.Contains ("== Result", Play.Screen (output));
		}

		[Theory]
		[InlineData (false)]
		[InlineData (true)]
		public void Categories_APickOrARandomPickSendsTheRoundCategory (bool random)
		{
			string output = Play.Run (null, "call StartMultiplayerGame", random ? "call RandomCategory" : "click Categories/panel/prfCatButton(Clone)[1]", "wait 2");
			// Only the first ap_set_round_cat line is checked.
			string sent = output.Split ('\n').First (l => l.StartsWith ("API ap_set_round_cat", StringComparison.Ordinal));
			Assert.StartsWith ("API ap_set_round_cat {api_key=a1b2c3d4e5f6, gid=13, round_id=31, cat=", sent);
			// Button [1] sends cat=5 with rand=0. A random pick sends rand=1 with one of 2, 5 or
			// 6.
			Assert.EndsWith (random ? ", rand=1}" : "cat=5, rand=0}", sent);
			Assert.Contains (new[] { "cat=2,", "cat=5,", "cat=6," }, c => sent.Contains (c));
			Assert.Contains ("API ap_get_round {api_key=a1b2c3d4e5f6, round_id=31}", output);
			Assert.Contains ("== Question", Play.Screen (output));
		}

		[Fact]
		public void Categories_AFailedPickSaysWhyAndGivesTheChoiceBack ()
		{
			// The er 1 reply puts its txt, ناموجود, in a popup. After Close, button [1] must be
			// clickable again and the Loading object hidden.
			string output = Play.Run (new Dictionary<string, string> { { "ap_set_round_cat", "{\"er\":1,\"txt\":\"ناموجود\"}" } },
				"call StartMultiplayerGame", "click Categories/panel/prfCatButton(Clone)[1]", "call Close", "click Categories/panel/prfCatButton(Clone)[2]");
			Assert.Contains ("API ap_set_round_cat {api_key=a1b2c3d4e5f6, gid=13, round_id=31, cat=6, rand=0}", output);
			string screen = Play.Screen (output);
			Assert.Contains (Line ("Popup/contentText", Fa ("ناموجود")), screen);
			Assert.Contains ("Categories/panel/prfCatButton(Clone)[1]  [button]", screen);
			Assert.False (GameReplies.Find ("Loading").activeSelf);
		}

		[Fact]
		public void Result_GameInProgress_MyTurnSurrenderAndPlay ()
		{
			string output = Play.Run (null, "call ToPage Games", "click Games/openGamesCont/prfOpenGamesRow(Clone)",
				"click Result/roundsCont/normalRoundPref(Clone)/Left/2", "call Surrender", "call Confirm", "call PlayTurn");
			string result = output.Substring (output.IndexOf ("== Result", StringComparison.Ordinal));
			Assert.Contains (Line ("Result/homeName", Fa ("رضا")), result);
			Assert.Contains (Line ("Result/awayName", Fa ("منصور")), result);
			Assert.Contains (Line ("Result/homeCrowns", "98"), result);
			Assert.Contains (Line ("Result/homeScoreText", "1"), result);
			Assert.Contains (Line ("Result/awayScoreText", "2"), result);
			Assert.Contains (Line ("Result/awayRounds", "1"), result);
			Assert.Contains (Line ("Result/turnBtn/Text", Fa ("نوبت توست")), result);
			Assert.Contains (Line ("Result/chatsNumTxt", "2"), result);
			Assert.Contains (Fa ("اصفهان"), result.Split ('\n').First (l => l.StartsWith ("Tooltip/Text", StringComparison.Ordinal)));
			Assert.Contains (Line ("Wizard/Text", Helpers.PersianWrap ("نوبت توست! اینجا بزن تا دور بعد را بازی کنی.", 40)), result);
			Assert.Contains (Fa ("تسلیم"), result);
			Assert.Contains ("API ap_set_surrender {api_key=a1b2c3d4e5f6, gid=5}", output);
			// Game 5 is fetched twice in all, so one more fetch follows the first opening.
			Assert.Equal (2, GameReplies.Count (output, "API ap_get_game {api_key=a1b2c3d4e5f6, gid=5}"));
			Assert.Contains ("API ap_get_round {api_key=a1b2c3d4e5f6, round_id=12}", output);
		}

		/// <summary>
		/// A finished game (status 5, winner 1) with double XP. The guest's second round gets three
		/// correct answers and a score of 3.
		/// </summary>
		static string FinishedGame ()
		{
			return Play.Reply ("ap_get_game", j => {
				j["game_status"] = 5; j["winner_id"] = 1; j["dbl_exp"] = 1;
				j["host_crowns"] = 0; j["guest_crowns"] = 3; j["host_money"] = 20; j["guest_money"] = 150; j["host_xp"] = 40; j["guest_xp"] = 120;
				JToken r = j["rounds"][1];
				r["round_guest_answers"] = JArray.Parse ("[{\"qid\":101,\"ans\":1,\"time\":5,\"correct\":1},{\"qid\":102,\"ans\":2,\"time\":4,\"correct\":1},{\"qid\":103,\"ans\":3,\"time\":6,\"correct\":1}]");
				r["round_guest_score"] = 3;
			});
		}

		[Fact]
		public void Result_FinishedGame_RematchDoubleXpAndShare ()
		{
			// The share text goes to Console.Error, so it is captured in log. finally restores the
			// stream even if the run throws.
			TextWriter console = Console.Error;
			StringWriter log = new StringWriter ();
			Console.SetError (log);
			string output;
			try {
				output = Play.Run (new Dictionary<string, string> { { "ap_get_game", FinishedGame () } },
					"call ToPage Games", "click Games/openGamesCont/prfOpenGamesRow(Clone)", "call Rematch", "call Close", "call DoubleXP", "call Close", "call Share");
			} finally {
				Console.SetError (console);
			}
			Assert.Contains (Line ("Result/homeScoreText", "3"), output);
			Assert.Contains (Line ("Result/awayScoreText", "5"), output);
			Assert.Contains (Line ("Result/awayRounds/awayRounds", "2"), output);
			Assert.DoesNotContain ("Result/turnBtn", output);
			Assert.Contains ("API ap_set_friendly_game {api_key=a1b2c3d4e5f6, uid=2}", output);
			// Rematch sends a friendly game with uid 2, and the button then prints as off.
			Assert.Contains ("Result/rematchBtn  [button off]", Play.Screen (output));
			Assert.DoesNotContain ("API ap_vas_action", output);
			Assert.Contains (Fa ("جایزه‌ای"), output);
			Assert.Contains ("Share (screenshot): بیا با من مسابقه بده!", log.ToString ());
		}

		[Fact]
		public void GameStats_Game_ShowsTheTotalsAndClosesBackToResult ()
		{
			string output = Play.Run (new Dictionary<string, string> { { "ap_get_game", FinishedGame () } },
				"call ToPage Games", "click Games/openGamesCont/prfOpenGamesRow(Clone)", "call Stats", "call Close");
			string stats = output.Substring (output.IndexOf ("== GameStats", StringComparison.Ordinal));
			// stats[i] is read pairwise: Home is figures[2i] and Away is figures[2i+1]. So
			// stats[1] is the 3 to 5 score, and stats[2], [3] and [4] are FinishedGame's crowns
			// 0/3, money 20/150 and XP 40/120.
			string[] figures = { "0", "2", "3", "5", "0", "3", "20", "150", "40", "120" };
			for (int i = 0; i < 5; i++) {
				Assert.Contains (Line ("GameStats/stats[" + i + "]/Home", figures[2 * i]), stats);
				Assert.Contains (Line ("GameStats/stats[" + i + "]/Away", figures[2 * i + 1]), stats);
			}
			Assert.Contains (Line ("GameStats/homeName", Fa ("رضا")), stats);
			Assert.Contains (Line ("GameStats/roundsCont/roundPref(Clone)/Home", "1"), stats);
			Assert.Contains (Line ("GameStats/roundsCont/roundPref(Clone)/Away", "2"), stats);
			Assert.Contains (Line ("GameStats/roundsCont/roundPref(Clone)[1]/Away", "3"), stats);
			Assert.False (GameReplies.Find ("Inline Loading").activeSelf);
			string screen = Play.Screen (output);
			Assert.DoesNotContain ("== GameStats", screen);
			Assert.Contains ("== Result", screen);
		}

		[Fact]
		public void Result_TrueFalseRoundTitle_TurnRunsOutBackHome ()
		{
			// round_type 1 makes the second round's title name نادرست.
			string game = Play.Reply ("ap_get_game", j => {
				j["rounds"][1]["round_type"] = 1;
				j["rounds"][1]["round_wait_start"] = 1600000000;
			});
			string output = Play.Run (new Dictionary<string, string> { { "ap_get_game", game } },
				"call ToPage Games", "click Games/openGamesCont/prfOpenGamesRow(Clone)", "call Close");
			string result = output.Substring (output.IndexOf ("== Result", StringComparison.Ordinal));
			Assert.Contains (Fa ("نادرست"), result.Split ('\n').First (l => l.StartsWith ("Result/roundsCont/normalRoundPref(Clone)[1]/Cat", StringComparison.Ordinal)));
			Assert.Contains (Fa ("نوبت"), result.Split ('\n').First (l => l.StartsWith ("Popup/contentText", StringComparison.Ordinal)));
			// Exactly one init fetch follows the game fetch, and Close ends on Home.
			Assert.Equal (1, GameReplies.Count (GameReplies.After (output, "API ap_get_game"), "API ap_get_init_data"));
			Assert.Contains ("== Home", Play.Screen (output));
		}

		[Fact]
		public void Result_FirstRoundNotPlayedByBothLeavesTheBarsEmpty ()
		{
			// Without round 0, neither bar may have any width.
			Play.Run (new Dictionary<string, string> { { "ap_get_game", Play.Reply ("ap_get_game", j => ((JArray)j["rounds"]).RemoveAt (0)) } },
				"call ToPage Games", "click Games/openGamesCont/prfOpenGamesRow(Clone)");
			Assert.Equal (0f, GameReplies.Find ("Result/homeBar").GetComponent<RectTransform> ().rect.width);
			Assert.Equal (0f, GameReplies.Find ("Result/awayBar").GetComponent<RectTransform> ().rect.width);
		}

		[Fact]
		public void Result_HostOfANewRoundPicksTheCategory ()
		{
			// Swapping host and guest makes the player host. With game_status 1, the row leads
			// straight to Categories instead of Result.
			string game = Play.Reply ("ap_get_game", j => {
				JToken h = j["host"];
				j["host"] = j["guest"];
				j["guest"] = h;
				j["game_status"] = 1;
			});
			string output = Play.Run (new Dictionary<string, string> { { "ap_get_game", game } }, "call ToPage Games", "click Games/openGamesCont/prfOpenGamesRow(Clone)", "click Categories/panel/prfCatButton(Clone)");
			Assert.DoesNotContain ("== Result", output);
			Assert.Contains ("API ap_set_round_cat {api_key=a1b2c3d4e5f6, gid=5, round_id=12, cat=5, rand=0}", output);
		}

		[Fact]
		public void Cards_MultipliesValuesLocksAboveTheLevelAndSwaps ()
		{
			// Default cards cost 200, 4 and 300. Card 4 is locked with 20 on its lock, and tapping
			// it shows بالاتر.
			string output = Play.Run (null, "call StartMultiplayerGame", "call ToCardsPage", "click Cards/content/Row/4");
			Assert.Contains (Line ("Cards/chosenCards[0]/Inner/Price/Text", "200"), output);
			Assert.Contains (Line ("Cards/chosenCards[1]/Inner/Price/Text", "4"), output);
			Assert.Contains (Line ("Cards/chosenCards[2]/Inner/Price/Text", "300"), output);
			Assert.Contains (Line ("Cards/content/Row/4/Lock/Text", "20"), output);
			Assert.Contains (Fa ("بالاتر"), Play.Screen (output));

			// Level 25 unlocks card 4 (price 10). Tapping slot [1] puts card 4 there, giving cards
			// [1,4,3], and sends the grid back the price-4 card at Row/2.
			Dictionary<string, string> level = new Dictionary<string, string> { { "ap_get_init_data", Init (j => j["user"]["param"]["level"] = 25) } };
			output = Play.Run (level, "call StartMultiplayerGame", "call ToCardsPage", "click Cards/content/Row/4", "click Cards/chosenCards[1]");
			Assert.Contains (Line ("Cards/content/Row/4/Price/Text", "10"), output);
			Assert.Contains ("API ap_set_user_cards {api_key=a1b2c3d4e5f6, cards=[1,4,3]}", output);
			string screen = Play.Screen (output);
			Assert.Contains (Line ("Cards/chosenCards[1]/Inner/Price/Text", "10"), screen);
			Assert.Contains (Line ("Cards/content/content/content/Row/2/Price/Text", "4"), screen);

			// While the swapped card moves away, a second slot tap swaps nothing and the card put back in the grid can be lifted.
			Play.Run (level, "call StartMultiplayerGame", "call ToCardsPage", "click Cards/content/Row/4");
			// Invoking onClick directly makes all three taps happen before Engine.Run(1) lets the
			// swap move on. The print below then shows the result.
			foreach (string path in new[] { "Cards/chosenCards[1]", "Cards/chosenCards[2]", "Cards/content/content/content/Row/2" })
				GameReplies.Find (path).GetComponent<Button> ().onClick.Invoke ();
			Engine.Run (1);
			screen = Player.PlayerScreen.Print ();
			Assert.Contains (Line ("Cards/chosenCards[1]/Inner/Price/Text", "10"), screen);
			Assert.Contains (Line ("Cards/chosenCards[2]/Inner/Price/Text", "300"), screen);
			Assert.Contains ("Cards/selected/2  [button]", screen);
		}

		[Fact]
		public void Chat_ShowsTheGameChat_SendsAMessage_NotAnEmptyOne ()
		{
			// The first SendChat has an empty input and sends nothing, so only one
			// ap_set_game_chat is expected.
			string output = Play.Run (null, "call ToPage Games", "click Games/openGamesCont/prfOpenGamesRow(Clone)", "call ChatClick",
				"call SendChat", "type Chat/input سلام دوباره", "call SendChat");
			Assert.Contains ("API ap_get_game_chat {api_key=a1b2c3d4e5f6, gid=5}", output);
			Assert.Equal (1, GameReplies.Count (output, "API ap_set_game_chat"));
			Assert.Contains ("API ap_set_game_chat {api_key=a1b2c3d4e5f6, msg=سلام دوباره, gid=5}", output);
			string screen = Play.Screen (output);
			Assert.Contains (Line ("Chat/content/leftChat(Clone)/Title/Username", Fa ("رضا")), screen);
			Assert.Contains (Line ("Chat/content/rightChat(Clone)/Title/Username", Fa ("منصور")), screen);
			Assert.Contains (Line ("Chat/content/rightChat(Clone)[1]/Text", Fa ("سلام دوباره")), screen);
			Assert.Contains ("Chat/input  [input] \"\"", screen);
		}
	}
}
