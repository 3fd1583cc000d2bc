// Stands in for the game's server: answers each API with its reply file as it is; computes nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace GameServer
{
	public class GameServer
	{
		public static readonly string DefaultReplies = Path.Combine (AppContext.BaseDirectory, "GameServer", "replies");

		public TextWriter Log = Console.Out;
		public List<(string api, Dictionary<string, string> prms)> Requests = new List<(string, Dictionary<string, string>)> ();
		readonly string[] replyDirs;
		readonly HttpListener listener = new HttpListener ();

		public GameServer (int port, params string[] replyDirs)
		{
			this.replyDirs = replyDirs;
			listener.Prefixes.Add ("http://127.0.0.1:" + port + "/");
		}

		public void Start ()
		{
			listener.Start ();
			Task.Run (Serve);
		}

		public void Stop ()
		{
			listener.Close ();
		}

		async Task Serve ()
		{
			while (listener.IsListening) {
				HttpListenerContext ctx;
				try {
					ctx = await listener.GetContextAsync ();
				} catch (Exception) {
					return;
				}
				string body = new StreamReader (ctx.Request.InputStream, Encoding.UTF8).ReadToEnd ();
				var form = HttpUtility.ParseQueryString (body);
				string api = form["api"] ?? "";
				var prms = form.AllKeys.Where (k => k != "api").ToDictionary (k => k, k => form[k]);
				lock (Requests)
					Requests.Add ((api, prms));
				Log.WriteLine ("API " + api + " {" + string.Join (", ", prms.Select (p => p.Key + "=" + p.Value)) + "}");

				string file = replyDirs.Select (d => Path.Combine (d, api + ".json")).FirstOrDefault (File.Exists);
				string reply = file != null ? File.ReadAllText (file) : "{\"er\":1,\"txt\":\"no reply for " + api + "\"}";
				byte[] bytes = Encoding.UTF8.GetBytes (reply);
				ctx.Response.ContentType = "application/json; charset=utf-8";
				ctx.Response.ContentLength64 = bytes.Length;
				ctx.Response.OutputStream.Write (bytes, 0, bytes.Length);
				ctx.Response.Close ();
			}
		}
	}
}
