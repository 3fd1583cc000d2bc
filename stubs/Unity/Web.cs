// Stands in for Unity's WWW and WWWForm: a real HTTP request (POST form-urlencoded, or GET; file:// reads the file) with HttpClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		internal List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
	}

	public class WWW
	{
		static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		internal static List<WWW> pending = new List<WWW>();
		readonly Task<(byte[] body, string error)> task;

		readonly string url;
		public WWW(string url) : this(url, null) { }
		public WWW(string url, WWWForm form)
		{
			this.url = url;
			task = Fetch(url, form);
			lock (pending) pending.Add(this);
			task.ContinueWith(t => { lock (pending) pending.Remove(this); }, TaskContinuationOptions.ExecuteSynchronously);
		}

		static async Task<(byte[], string)> Fetch(string url, WWWForm form)
		{
			try
			{
				if (url.StartsWith("file://")) return (File.ReadAllBytes(url.Substring(7)), null);
				HttpResponseMessage r = form == null ? await http.GetAsync(url) : await http.PostAsync(url, new FormUrlEncodedContent(form.fields));
				byte[] body = await r.Content.ReadAsByteArrayAsync();
				return (body, r.IsSuccessStatusCode ? null : (int)r.StatusCode + " " + r.ReasonPhrase);
			}
			catch (Exception e) { return (new byte[0], e.Message); }
		}

		/// <summary>Waits (real time, at most 1 s) until a pending request ends.</summary>
		internal static void Wait()
		{
			Task[] ts;
			lock (pending) ts = pending.Select(w => (Task)w.task).ToArray();
			if (ts.Length > 0) Task.WaitAny(ts, 1000);
		}

		public bool isDone { get { return task.IsCompleted; } }
		public string error { get { return isDone ? task.Result.error : null; } }
		public byte[] bytes { get { return isDone ? task.Result.body : new byte[0]; } }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
		public Texture2D texture
		{
			get
			{
				Texture2D t = new Texture2D(0, 0) { name = url };
				t.LoadImage(bytes);
				return t;
			}
		}
	}
}
