using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Plays the game in the Player as its user would: the test's own replies (api name -> JSON) are served before
	/// the default folder, the commands are typed one a line, and the output (each screen and the server's log)
	/// is returned. After it the engine still holds the last screen, for PlayerScreen.FindPath.
	/// </summary>
	public static class Play
	{
		public static string Run (Dictionary<string, string> replies, params string[] commands)
		{
			string dir = Path.Combine (Path.GetTempPath (), "trivia-test-" + Guid.NewGuid ().ToString ("N"));
			string data = Path.Combine (dir, "data"), own = Path.Combine (dir, "replies");
			Directory.CreateDirectory (own);
			foreach (KeyValuePair<string, string> r in replies ?? new Dictionary<string, string> ())
				File.WriteAllText (Path.Combine (own, r.Key + ".json"), r.Value);
			return WithArgs (new[] { "--data", data, "--replies", own, "--replies", GameServer.GameServer.DefaultReplies }, commands);
		}

		public static string WithArgs (string[] args, params string[] commands)
		{
			StringWriter output = new StringWriter ();
			Player.PlayerScreen.Run (args, new StringReader (string.Join ("\n", commands) + "\n"), output);
			return output.ToString ();
		}

		/// <summary>A default reply as changed by the test.</summary>
		public static string Reply (string api, Action<JObject> change)
		{
			JObject o = JObject.Parse (File.ReadAllText (Path.Combine (GameServer.GameServer.DefaultReplies, api + ".json")));
			change (o);
			return o.ToString ();
		}

		/// <summary>The last screen printed.</summary>
		public static string Screen (string output)
		{
			return output.Substring (output.LastIndexOf ("== DontDestroyOnLoad", StringComparison.Ordinal));
		}

		/// <summary>Persian text as the screen shows it (shaped by Helpers.Persian).</summary>
		public static string Fa (string text)
		{
			return Helpers.Persian (text);
		}
	}
}
