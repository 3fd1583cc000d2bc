/*
 * Exercises the shared helpers with xUnit: text lookup and Persian shaping, wrapping by visible
 * length, number, countdown and Persian-calendar formatting, and file storage under a test data
 * root. The later tests start the app through Play and Engine with scripted commands. They then
 * search the printed screen text, made of lines with an object path and its quoted text, and the
 * logged API calls. Tests that read or write files first point the data root at a fresh directory
 * from NewDir, so runs share no files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
	public class HelpersTests
	{
		/// <summary>
		/// Builds a unique directory name from a GUID without dashes under the system temp path and
		/// creates it, so each caller gets an empty root of its own.
		/// </summary>
		static string NewDir ()
		{
			string dir = Path.Combine (Path.GetTempPath (), "trivia-test-" + Guid.NewGuid ().ToString ("N"));
			Directory.CreateDirectory (dir);
			return dir;
		}

		// Two-argument callers set labels, so the default is shaped; false gives the raw text; a missing key or category shows ****.
		[Fact]
		public void LangShapesByDefaultAndMarksWhatIsMissing ()
		{
			Assert.Equal ("خروج", Helpers.Lang ("generic", "quit", false));
			Assert.Equal (Helpers.Persian ("خروج"), Helpers.Lang ("generic", "quit"));
			Assert.NotEqual ("خروج", Helpers.Lang ("generic", "quit"));
			// A key absent from a known category falls back to the four-star marker, and an
			// unknown category gives the same marker even when shaping is off.
			Assert.Equal ("****", Helpers.Lang ("generic", "no_such_key"));
			Assert.Equal ("****", Helpers.Lang ("no_such_cat", "quit", false));
			// Null input to Persian yields an empty string.
			Assert.Equal ("", Helpers.Persian (null));
		}

		/// <summary>
		/// Traced at width 7: "one two" fills seven visible characters, so "three" moves down.
		/// Color tags count for nothing, and {yell} is rewritten to a color tag. A word longer than
		/// the width stays whole on its own line. Width 0 returns the text as is, its own newline
		/// included.
		/// </summary>
		[Theory]
		[InlineData ("one two three", 7, "one two\nthree")]
		[InlineData ("<color=#fff>one</color> two", 7, "<color=#fff>one</color> two")]
		[InlineData ("{yell}one{/yell} two", 7, "<color=#ffd100>one</color> two")]
		[InlineData ("averylongword x", 3, "averylongword\nx")]
		[InlineData ("one two\nthree four", 0, "one two\nthree four")]
		public void PersianWrapBreaksAtTheVisibleLength (string raw, int chars, string expected)
		{
			Assert.Equal (expected, Helpers.PersianWrap (raw, chars));
		}

		// Persian lines are shaped one by one and keep their order.
		[Fact]
		public void PersianWrapShapesEachLine ()
		{
			// Each wrapped line is shaped on its own and the lines are joined with \n in their
			// original order, so shaping never runs across a break.
			Assert.Equal (Helpers.Persian ("امروز سه") + "\n" + Helpers.Persian ("بازی را"), Helpers.PersianWrap ("امروز سه بازی را", 8));
			// WrapSize turns a width and a size into a character count: 200 and 40 give 10. A size
			// of 0 gives 0, the count at which PersianWrap leaves text unwrapped.
			Assert.Equal (10, Helpers.WrapSize (200, 40));
			Assert.Equal (0, Helpers.WrapSize (200, 0));
		}

		/// <summary>
		/// Commas group digits in threes from the right: 12500 becomes 12,500, while 999 has too
		/// few digits for a comma.
		/// </summary>
		[Theory]
		[InlineData (0, "0")]
		[InlineData (999, "999")]
		[InlineData (12500, "12,500")]
		[InlineData (1234567, "1,234,567")]
		public void NumberFormatGroupsThousands (int num, string expected)
		{
			Assert.Equal (expected, Helpers.NumberFormat (num));
		}

		/// <summary>
		/// Minutes and seconds are the default. Hours are added when asked for or once the value
		/// reaches an hour, so 3661 becomes 01:01:01. A negative count shows as zero.
		/// </summary>
		[Theory]
		[InlineData (59, false, "00:59")]
		[InlineData (900, false, "15:00")]
		[InlineData (3661, false, "01:01:01")]
		[InlineData (125, true, "00:02:05")]
		[InlineData (0, true, "00:00:00")]
		[InlineData (-30, false, "00:00")]
		public void CountdownTextShowsHoursWhenAskedOrNeeded (int secs, bool hours, string expected)
		{
			Assert.Equal (expected, Helpers.CountdownText (secs, hours));
		}

		[Fact]
		public void PersianDateUsesThePersianCalendar ()
		{
			Assert.Equal ("1403/01/01 09:05", Helpers.PersianDate ("%y/%m/%d %H:%I", new DateTime (2024, 3, 20, 9, 5, 0)));
			Assert.Equal ("1402/12/29", Helpers.PersianDate ("%y/%m/%d", new DateTime (2024, 3, 19)));
		}

		// Files live under persistentDataPath; a missing one reads as ""; the round file keeps the question order.
		[Fact]
		public void FilesRoundTrip ()
		{
			string dir = NewDir ();
			// After Engine.Reset the data root is dir, which is why the raw file check below can
			// join dir and the file name directly.
			Engine.Reset (dir);
			// A file that was never written reads as an empty string, not an exception.
			Assert.Equal ("", Helpers.GetFile ("h4.dta"));
			Helpers.SaveFile ("h4.dta", "abc");
			Assert.Equal ("abc", File.ReadAllText (Path.Combine (dir, "h4.dta")));
			Assert.Equal ("abc", Helpers.GetFile ("h4.dta", false));
			Helpers.DeleteFile ("h4.dta");
			// DeleteFile removes the file at the path GetFilePath reports, and a later read
			// returns empty again.
			Assert.False (File.Exists (Helpers.GetFilePath ("h4.dta")));
			Assert.Equal ("", Helpers.GetFile ("h4.dta"));

			// The qids 30, 10, 20 are out of numeric order, so the checks below show that file
			// order, not qid, decides the result.
			List<QuestionAnswer> answers = new List<QuestionAnswer> {
				new QuestionAnswer { qid = 30, ans = 2, time = 4, correct = 2 },
				new QuestionAnswer { qid = 10, ans = -1, time = 10, correct = 1 },
				new QuestionAnswer { qid = 20, ans = 4, time = 7, correct = 4 }
			};
			// The round file name is the Question.Data.filePre prefix followed by the round
			// number, here 71.
			Helpers.SaveFile (Question.Data.filePre + 71, JsonWriter.Serialize (answers));
			Dictionary<string, QuestionAnswer> read = Helpers.ReadRoundFile (71);
			// ReadRoundFile keys each answer by its list position as a string, "0" to "2", and the
			// values keep the saved order.
			Assert.Equal (new[] { "0", "1", "2" }, read.Keys.ToArray ());
			Assert.Equal (new[] { 30, 10, 20 }, read.Values.Select (a => a.qid).ToArray ());
			Assert.Equal (-1, read ["1"].ans);
			// A round with no file yields an empty dictionary.
			Assert.Empty (Helpers.ReadRoundFile (72));
		}

		// UpdateWealth changes the user's wealth and tells the listeners: Home and the wealth bar show it.
		[Fact]
		public void WealthUpdateRaisesOnWealthChange ()
		{
			// Play.Run (null) brings the app up before the handler is attached, so Home and the
			// menu bar are already showing wealth.
			Play.Run (null);
			int raised = 0;
			// The counter sits on the static event only around the one update and is removed in
			// finally, so a throwing call cannot leave it attached for later tests.
			GenericCB count = delegate { raised++; };
			Helpers.OnWealthChange += count;
			try {
				Helpers.UpdateWealth (new Dictionary<string, int> { { "coin", 99 }, { "life", 0 } });
			} finally {
				Helpers.OnWealthChange -= count;
			}
			Engine.Frame ();
			Assert.Equal (1, raised);
			// The update names no diamonds, and they stay at 40, the count the default init data
			// gives; kinds that are not named keep their value.
			Assert.Equal (40, DataManager.initData.user.param.diamonds);
			string screen = Player.PlayerScreen.Print ();
			Assert.Contains ("Home/coins  \"99\"", screen);
			Assert.Contains ("MenuHandler/wealthCoins  \"99\"", screen);
			// A life count of zero is printed as "0", not hidden.
			Assert.Contains ("MenuHandler/wealthLives  \"0\"", screen);
			Assert.Contains ("MenuHandler/wealthDiamonds  \"40\"", screen);
		}

		// LowWealth asks first; its confirm opens the Shop on that kind's tab with the caller's cb.
		[Theory]
		[InlineData ("diamond", 0, "الماس")]
		[InlineData ("life_donation", 2, "هدیه")]
		public void LowWealthHandsItsCbToShop (string kind, int tab, string word)
		{
			// Rows pair each kind with the Shop tab its confirm must open: diamond gives tab 0,
			// life_donation tab 2.
			Play.Run (null);
			PurchaseCB cb = delegate (string title, int bought) { };
			Helpers.LowWealth (kind, cb);
			// RunUntilIdle lets the popup scene load, so the last loaded scene is the question
			// popup.
			Engine.RunUntilIdle ();
			Scene pop = Engine.Scenes.Last ();
			Assert.Equal ("Popup", pop.name);
			Assert.Contains (Play.Fa (word), Player.PlayerScreen.Print ());
			// Only the confirm opens the Shop; its window params carry the tab and the caller's
			// cb, checked by reference.
			WindowManager.ConfirmPopup (pop);
			Assert.Equal (tab, WindowManager.GetWinParams ("Shop") ["tab"]);
			Assert.Same (cb, WindowManager.GetWinParams ("Shop") ["cb"]);
		}

		// Home's name wizard, for a user with no first name who has played single: the name goes to the server;
		// a refused name shows the message and keeps the step.
		[Theory]
		[InlineData (true)]
		[InlineData (false)]
		public void HomeNameWizard (bool accepted)
		{
			// Separate data and replies folders let the test seed the wizard progress file and
			// override single API replies.
			string dir = NewDir (), replies = Path.Combine (dir, "replies"), data = Path.Combine (dir, "data");
			Directory.CreateDirectory (replies);
			Directory.CreateDirectory (data);
			// Listing qs_sng_end marks the single game as played, which is the condition in the
			// comment above for the wizard to start.
			File.WriteAllText (Path.Combine (data, "wizards.dta"), "qs_sng_end\n");
			// The init reply is the default one with the first name emptied, so the user has no
			// name.
			File.WriteAllText (Path.Combine (replies, "ap_get_init_data.json"),
				File.ReadAllText (Path.Combine (GameServer.GameServer.DefaultReplies, "ap_get_init_data.json")).Replace ("\"first_name\":\"منصور\"", "\"first_name\":\"\""));
			// In the refused case ap_set_firstname answers with er 1 and a message.
			if (!accepted)
				File.WriteAllText (Path.Combine (replies, "ap_set_firstname.json"), "{\"er\":1,\"txt\":\"bad\"}");
			// The test replies folder is listed before the default one. The script steps past the
			// lives page, opens and closes the mission popup, then types and submits a name.
			string output = Play.WithArgs (new[] { "--data", data, "--replies", replies, "--replies", GameServer.GameServer.DefaultReplies },
				"click Wizard/Next", "click MenuHandler/missCount", "call Close", "type Wizard/Input علی", "click Wizard/Submit");
			// The expected text is wrapped at 40 from the raw lang text and its newlines are
			// escaped as \n, the way the dump prints them.
			Assert.Contains ("Wizard/Text  \"" + Helpers.PersianWrap (Helpers.Lang ("home", "msg_wiz_lives", false), 40).Replace ("\n", "\\n") + "\"", output);
			Assert.Contains ("Wizard/Input/Placeholder  \"" + Helpers.Lang ("home", "msg_enter_name") + "\"", output);
			Assert.Contains ("API ap_set_firstname {api_key=a1b2c3d4e5f6, fn=علی}", output);
			// The lives step hm_lives is appended once whether or not the name is accepted.
			Assert.Equal ("qs_sng_end\nhm_lives\n", File.ReadAllText (Path.Combine (data, "wizards.dta")));
			Assert.False (Player.PlayerScreen.FindPath ("Inline Loading").activeSelf);
			string screen = Play.Screen (output);
			Assert.Equal (!accepted, screen.Contains ("Wizard/Input"));
			Assert.Equal (!accepted, screen.Contains (Play.Fa ("پذیرفته")));
			// The search starts at the ap_set_firstname call, so only a reload of the init data
			// after it counts, and that happens only when the name is accepted.
			Assert.Equal (accepted, output.Substring (output.IndexOf ("API ap_set_firstname")).Contains ("API ap_get_init_data"));
		}

		// A tooltip shows by its target, the same id again hides it, and it goes by itself after its time.
		[Fact]
		public void TooltipShowsTogglesAndHides ()
		{
			// The expected line is wrapped at 30 characters, the width the tooltip text uses.
			string tip = "Tooltip/Text  \"" + Helpers.PersianWrap (Helpers.Lang ("tooltip", "charity", false), 30).Replace ("\n", "\\n") + "\"";
			string output = Play.Run (null, "call Tooltip charity", "call Tooltip charity", "call Tooltip best_cat", "wait 6");
			// Splitting on the DontDestroyOnLoad header gives one piece per printed screen, so
			// pieces 2 to 5 are the screens after the four commands.
			string[] screens = output.Split ("== DontDestroyOnLoad");
			Assert.Contains (tip, screens [2]);
			Assert.DoesNotContain ("Tooltip/", screens [3]);
			// A different id shows a tooltip again, and after six seconds of waiting it is gone
			// without any command.
			Assert.Contains ("Tooltip/Text", screens [4]);
			Assert.DoesNotContain ("Tooltip/", screens [5]);
		}

		// The loader of a page goes when the page is up; a request that fails hides it and says so.
		[Fact]
		public void LoadersHideWhenThePageIsUpOrTheRequestFails ()
		{
			string output = Play.Run (null, "call ToPage ClanList");
			Assert.Contains ("== ClanList", Play.Screen (output));
			// The Splash check starts at the Home screen, so the startup splash before it is not
			// counted.
			Assert.DoesNotContain ("Splash", output.Substring (output.IndexOf ("== Home")));
			Assert.False (Player.PlayerScreen.FindPath ("Loading").activeSelf);

			// Overriding ap_search_clan with an HTML error page makes the ClanList request fail.
			output = Play.Run (new Dictionary<string, string> { { "ap_search_clan", "<html>502</html>" } }, "call ToPage ClanList");
			Assert.False (Player.PlayerScreen.FindPath ("Loading").activeSelf);
			Assert.Contains (Play.Fa ("ارتباط"), Play.Screen (output));
		}
	}
}
