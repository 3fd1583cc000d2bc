/*
 * Plays question rounds, multiplayer after picking a category and single-player, checking how
 * answers are marked and scored, how the timer, the paid cards and the record behave, what answers
 * are sent and saved, and where each round ends. ToQuestion holds the two commands that reach the
 * first question, and each test appends its own clicks to them. Screens are read as chunks split
 * at each screen header, while element lines and object lookups go through GameReplies. After a
 * run the saved round file, sprite names and DataManager are read from the engine's last state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class QuestionTests
	{
		const string Answers = "Question/answHolder/answPrefab(Clone)";
		static readonly string[] ToQuestion = { "call StartMultiplayerGame", "click Categories/panel/prfCatButton(Clone)[1]" };

		static string Line (string path, string text) { return GameReplies.Line (path, text); }

		// The screen printed after each command; [0] is the first one.
		static string[] Screens (string output)
		{
			// The text before the first header belongs to no screen and is skipped.
			return output.Split (new[] { "== DontDestroyOnLoad" }, StringSplitOptions.None).Skip (1).ToArray ();
		}

		static int TimeLeft (string screen)
		{
			// Takes the number from the timer line; if that line is missing, the group is empty
			// and int.Parse throws.
			return int.Parse (System.Text.RegularExpressions.Regex.Match (screen, "Question/timeText  \"(\\d+)\"").Groups[1].Value);
		}

		static string Sprite (string path)
		{
			// The sprite name tells how a button or mark is colored after an answer.
			return GameReplies.Find (path).GetComponent<Image> ().sprite.name;
		}

		[Theory]
		[InlineData (false)]
		[InlineData (true)]
		public void AnAnswerIsScoredAndShowsItsStats (bool trueFalse)
		{
			// Only the true/false case changes the round: type 1, right answer 2, and answer
			// frequencies of 30 and 70.
			Dictionary<string, string> replies = new Dictionary<string, string> ();
			if (trueFalse)
				replies["ap_get_round"] = Play.Reply ("ap_get_round", j => {
					j["round_type"] = 1;
					j["round_questions"][0]["question_correct_ans"] = 2;
					j["round_questions"][0]["question_ans_freq"] = JObject.Parse ("{\"1\":30,\"2\":70}");
				});
			string buttons = trueFalse ? "Question/answHolder/tfAnswPrefab(Clone)" : Answers;
			string output = Play.Run (replies, ToQuestion.Concat (new[] { "click " + buttons + "[1]" }).ToArray ());
			string screen = Play.Screen (output);
			Assert.Contains (Line ("Question/questionIndex", "1/3"), screen);
			Assert.Contains (Line ("Question/questionCategory", Play.Fa (trueFalse ? "درست یا نادرست" : "ورزش")), screen);
			// Button [1] is the second answer, so in true/false it shows answer 2's 70% and the
			// bare button answer 1's 30%.
			Assert.Contains (buttons + "[1]  [button off] \"" + Play.Fa (trueFalse ? "نادرست" : "1998") + "\"", screen);
			Assert.Contains (Line (buttons + "[1]/answerStatPref", trueFalse ? "70%" : "31%"), screen);
			Assert.Contains (Line (buttons + "/answerStatPref", trueFalse ? "30%" : "46%"), screen);
			// Answering turns every button off: two in true/false, four otherwise.
			Assert.Equal (trueFalse ? 2 : 4, screen.Split ('\n').Count (l => l.StartsWith (buttons) && l.Contains ("[button off]")));
			Assert.Contains (Line ("Question/diffNum", "54%"), screen);
			Assert.Contains (Line ("Question/corrText", "460"), screen);
			Assert.Contains (Line ("Question/wrongText", "540"), screen);
			Assert.Contains ("Question/nextButton  [button]", screen);
			// In true/false button [1] is right and turns green; otherwise it is wrong and red,
			// the bare button turns green, and corrAnsw shows the matching mark.
			Assert.Equal (trueFalse ? "greenButtonSprite" : "redButtonSprite", Sprite (buttons + "[1]"));
			if (!trueFalse)
				Assert.Equal ("greenButtonSprite", Sprite (buttons));
			Assert.Equal (trueFalse ? "corrSprite" : "wrongSprite", Sprite ("Question/corrAnsw"));
		}

		[Fact]
		public void ARoundWithATimeoutIsSentInOrderSavedAndOpensResult ()
		{
			// Commands 1 to 8: reach question 1, answer the first button, next, wait 11 seconds so
			// the timer runs out, next, answer button [2], next.
			string output = Play.Run (null, ToQuestion.Concat (new[] {
				"click " + Answers, "click Question/nextButton", "wait 11", "click Question/nextButton",
				"click " + Answers + "[2]", "click Question/nextButton" }).ToArray ());
			string[] screens = Screens (output);
			// After the wait, screen 5 shows time 0 on question 2 with Next offered, as after an
			// answer.
			Assert.Contains (Line ("Question/timeText", "0"), screens[5]);
			Assert.Contains (Line ("Question/questionIndex", "2/3"), screens[5]);
			Assert.Contains ("Question/nextButton  [button]", screens[5]);
			// Round file 12 keeps answers in question order: 1 for the first button, -1 for the
			// timeout, 3 for button [2], and the timed-out entry records 10 seconds.
			List<QuestionAnswer> saved = Helpers.ReadRoundFile (12).Values.ToList ();
			Assert.Equal (new[] { 101, 102, 103 }, saved.Select (a => a.qid));
			Assert.Equal (new[] { 1, -1, 3 }, saved.Select (a => a.ans));
			Assert.Equal (new[] { 1, 0, 1 }, saved.Select (a => a.correct));
			Assert.Equal (10, saved[1].time);
			// The request carries that same list serialized by JsonFx, and is followed by loading
			// game 5 and the Result screen.
			Assert.Contains ("API ap_set_round_answers {api_key=a1b2c3d4e5f6, round_id=12, answers=" + JsonWriter.Serialize (saved) + ", cards=[], skip=0}", output);
			Assert.Contains ("API ap_get_game {api_key=a1b2c3d4e5f6, gid=5}", output);
			Assert.Contains ("== Result", Play.Screen (output));
		}

		[Fact]
		public void CardsWorkOncePerQuestionAndCostTheirPrice ()
		{
			// Commands 1 to 10: reach the question, use cards 1, 2 and 3 with a 2-second wait
			// after card 2, pick button [3] then the bare one, next, and card 2 again on question
			// 2.
			string output = Play.Run (null, ToQuestion.Concat (new[] {
				"click Question/cards/1", "click Question/cards/2", "wait 2", "click Question/cards/3",
				"click " + Answers + "[3]", "click " + Answers, "click Question/nextButton", "click Question/cards/2" }).ToArray ());
			string[] screens = Screens (output);
			// Remove two: two wrong answers off, the right one and one wrong left.
			Assert.Contains (Answers + "  [button]", screens[3]);
			Assert.Contains (Answers + "[1]  [button off]", screens[3]);
			Assert.Contains (Answers + "[2]  [button off]", screens[3]);
			Assert.Contains (Answers + "[3]  [button]", screens[3]);
			Assert.Contains ("Question/cards/1  [button off]", screens[3]);
			// Freeze: the timer holds while the frost counts down.
			Assert.Contains (Line ("Question/timerCard/Text", "4"), screens[4]);
			// Screens 4 and 5 show the same time left across the wait, and by screen 8 it has
			// dropped.
			Assert.Equal (TimeLeft (screens[4]), TimeLeft (screens[5]));
			Assert.True (TimeLeft (screens[4]) > TimeLeft (screens[8]));
			// Second chance: the first wrong pick is only marked, the next pick answers.
			Assert.Contains (Answers + "[3]  [button off]", screens[7]);
			Assert.DoesNotContain ("Question/nextButton", screens[7]);
			Assert.Contains ("Question/nextButton  [button]", screens[8]);
			// The wallet shows the price of the cards used.
			Assert.Contains (Line ("MenuHandler/wealthCoins", "12,250"), screens[8]);
			Assert.Contains (Line ("MenuHandler/wealthDiamonds", "38"), screens[8]);
			// A card used on one question is there again on the next.
			Assert.Contains (Line ("Question/questionIndex", "2/3"), screens[10]);
			Assert.Contains ("Question/cards/2  [button off]", screens[10]);
			Assert.DoesNotContain ("! Question/cards/2", output);

			// With money at 50 the first card is not used: it stays a button, the answers stay on,
			// and a popup about coins is on top.
			output = Play.Run (new Dictionary<string, string> { { "ap_get_init_data", Play.Reply ("ap_get_init_data", j => j["user"]["param"]["money"] = 50) } },
				ToQuestion.Concat (new[] { "click Question/cards/1" }).ToArray ());
			string screen = Play.Screen (output);
			Assert.Contains ("Question/cards/1  [button]", screen);
			Assert.Contains (Answers + "[1]  [button]", screen);
			Assert.Contains (Play.Fa ("سکه"), screen.Substring (screen.IndexOf ("== Popup", StringComparison.Ordinal)));
		}

		[Fact]
		public void SinglePlayerKeepsTheRecordSavesOnceARoundAndEnds ()
		{
			// The record starts at 1 so the round can beat it.
			string init = Play.Reply ("ap_get_init_data", j => j["user"]["param"]["single_game_record"] = 1);
			string output = Play.Run (new Dictionary<string, string> { { "ap_get_init_data", init } },
				"call StartSingleplayerGame", "click " + Answers + "[2]", "click Question/nextButton",
				"click " + Answers + "[1]", "call SaveMe", "click Question/nextButton",
				"click " + Answers + "[3]", "click Question/nextButton",
				"click " + Answers, "call SaveCancel");
			string[] screens = Screens (output);
			Assert.Contains (Line ("Question/record/Current", "0"), screens[1]);
			Assert.Contains (Line ("Question/record/Self", "1"), screens[1]);
			Assert.Contains (Line ("Question/record/World", "2400"), screens[1]);
			Assert.Contains (Line ("Question/record/Current", "1"), screens[2]);
			// A wrong answer on the third question offers a save for 5 diamonds, and SaveMe leaves
			// 35.
			Assert.Contains (Line ("Question/savePrice", "5"), screens[4]);
			Assert.Contains (Line ("MenuHandler/wealthDiamonds", "35"), screens[5]);
			// By screen 7 the own record has risen to 2.
			Assert.Contains (Line ("Question/record/Self", "2"), screens[7]);
			// One answers request ends with skip=1, and two single-player joins are sent.
			Assert.Contains ("API ap_set_round_answers {api_key=a1b2c3d4e5f6, round_id=900, answers=[{\"qid\":201,\"ans\":3,", output);
			Assert.Contains ("\"correct\":1}], cards=[], skip=1}", output);
			Assert.Equal (2, GameReplies.Count (output, "API ap_set_singleplayer_join"));
			// Last takes the final answers request, which throws if none was logged; it ends with
			// skip=0.
			string end = output.Split ('\n').Last (l => l.StartsWith ("API ap_set_round_answers", StringComparison.Ordinal));
			Assert.Contains ("answers=[{\"qid\":201,\"ans\":1,", end);
			Assert.EndsWith ("skip=0}", end);
			// The round ends with the record popup on top, the wizard shown and marked seen, and
			// the record stored as 2.
			string screen = Play.Screen (output);
			Assert.Contains (Line ("Question/record/Current", "2"), screen);
			Assert.Contains (Play.Fa ("رکورد"), screen.Substring (screen.IndexOf ("== Popup", StringComparison.Ordinal)));
			Assert.Contains ("Wizard/Text", screen);
			Assert.True (Helpers.IsWizardSeen ("qs_sng_end"));
			Assert.Equal (2, DataManager.initData.user.param.single_game_record);
		}
	}
}
