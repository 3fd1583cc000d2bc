/*
 * Checks game start through Play: the first login reaching Home with the default wealth, reuse of
 * the key saved in info.dta across two runs that share a data folder, registering after a failed
 * login, staying on the splash screen after a server error, and quitting from the update popup.
 * Play.Run takes reply overrides and commands; Play.WithArgs passes the data and replies folders
 * as command-line arguments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class StartTests
	{
		[Fact]
		public void FirstStartLogsInAndReachesHome ()
		{
			string output = Play.Run (null, "show");
			Assert.Contains ("API ap_login", output);
			Assert.Contains ("API ap_get_init_data {api_key=a1b2c3d4e5f6}", output);
			string screen = Play.Screen (output);
			Assert.Contains ("== Home", screen);
			Assert.Contains ("Home/coins  \"12,500\"", screen);
		}

		// The key of the first start is kept in info.dta; the second start sends it and neither logs in nor registers.
		[Fact]
		public void SecondStartUsesTheStoredKey ()
		{
			// One fresh folder shared by both runs, so the second run finds the info.dta written
			// by the first.
			string data = Path.Combine (Path.GetTempPath (), "trivia-test-" + Guid.NewGuid ().ToString ("N"));
			string[] args = { "--data", data, "--replies", GameServer.GameServer.DefaultReplies };
			string first = Play.WithArgs (args);
			Assert.Contains ("API ap_login", first);
			Assert.Equal ("{\"apiKey\":\"a1b2c3d4e5f6\"}", File.ReadAllText (Path.Combine (data, "info.dta")));

			string second = Play.WithArgs (args);
			Assert.DoesNotContain ("API ap_login", second);
			Assert.DoesNotContain ("API ap_register", second);
			Assert.Contains ("API ap_get_init_data {api_key=a1b2c3d4e5f6}", second);
			string screen = Play.Screen (second);
			foreach (string shown in new[] { "coins  \"12,500\"", "diamonds  \"40\"", "lives  \"4\"", "level  \"14\"" })
				Assert.Contains ("Home/" + shown, screen);
		}

		[Fact]
		public void FailedLoginRegistersAndSavesThatKey ()
		{
			// A login error makes the game register with an empty key. After that, it uses the key
			// from the register reply and saves it.
			string output = Play.Run (new Dictionary<string, string> { { "ap_login", "{\"er\":1,\"txt\":\"unknown device\"}" } });
			Assert.Contains ("API ap_register {api_key=, src=bazaar, device_id=", output);
			Assert.Contains ("API ap_get_init_data {api_key=f6e5d4c3b2a1}", output);
			Assert.Contains ("f6e5d4c3b2a1", File.ReadAllText (Path.Combine (Application.persistentDataPath, "info.dta")));
			Assert.Contains ("== Home", Play.Screen (output));
		}

		[Fact]
		public void ServerErrorShowsItsMessageAndStaysOnTheSplash ()
		{
			string output = Play.Run (new Dictionary<string, string> { { "ap_get_init_data", "{\"er\":1,\"txt\":\"تعمیرات\"}" } });
			string screen = Play.Screen (output);
			Assert.Contains ("Popup/contentText  \"" + Play.Fa ("تعمیرات") + "\"", screen);
			Assert.DoesNotContain ("== Home", screen);
		}

		[Fact]
		public void UpdateStatusOneShowsThePopupAndClosingItQuits ()
		{
			string output = Play.Run (new Dictionary<string, string> {
				{ "ap_get_update_status", "{\"er\":0,\"txt\":\"\",\"status\":1,\"version\":\"2.3\",\"time\":1700000000}" }
			}, "call Close");
			Assert.DoesNotContain ("API ap_login", output);
			Assert.Contains ("2.3", output);
			Assert.Contains ("Popup/cancelButton  \"" + Play.Fa ("خروج") + "\"", output);
			Assert.True (Engine.quitRequested);
		}
	}
}
