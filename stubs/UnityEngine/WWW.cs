// Stand-in of the engine's web requests: real HTTP through HttpClient (which follows http_proxy),
// and of the UnityScript runtime helpers the scripts call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string name, string value) { fields.Add(new KeyValuePair<string, string>(name, value)); }
		public void AddField(string name, int value) { AddField(name, value.ToString()); }
	}

	/// <summary>A GET, or a form POST, run in the background; a coroutine that yields it waits for isDone.</summary>
	public class WWW
	{
		readonly Task task;
		public string text = string.Empty, error;
		public WWW(string url) : this(url, null) { }
		public WWW(string url, WWWForm form)
		{
			// The URL is sent as given: a '#' in it (the room server's "status#name") is data, not a fragment.
			url = url.Replace("#", "%23");
			task = Task.Run(async () =>
			{
				try
				{
					// A client per request, so a proxy set on HttpClient.DefaultProxy holds from then on.
					using HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
					HttpResponseMessage r = form == null ? await client.GetAsync(url) : await client.PostAsync(url, new FormUrlEncodedContent(form.fields));
					text = await r.Content.ReadAsStringAsync();
					if (!r.IsSuccessStatusCode) error = (int)r.StatusCode + " " + r.ReasonPhrase;
				}
				catch (Exception e) { error = e.InnerException != null ? e.InnerException.Message : e.Message; }
			});
		}
		public bool isDone { get { return task.IsCompleted; } }
	}
}

namespace UnityScript.Lang
{
	public class Array : System.Collections.ArrayList { }
	public static class UnityBuiltins
	{
		public static int parseInt(string s) { int v; return int.TryParse(new string(s.Trim().TakeWhile((c, i) => char.IsDigit(c) || (i == 0 && c == '-')).ToArray()), out v) ? v : 0; }
	}
}
