// Stand-in for the Unity engine (UnityEngine, UnityEngine.Networking): WWWForm, WWW and UnityWebRequest over .NET's HttpClient. Not the real engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	// Sent url-encoded, or as multipart/form-data when it holds binary data.
	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();
		readonly List<(string name, byte[] contents, string fileName, string mimeType)> _files = new List<(string, byte[], string, string)>();

		// Sent as request headers, except Content-Type (HttpClient writes it, with the multipart boundary).
		public Dictionary<string, string> headers { get; } = new Dictionary<string, string>();

		public byte[] data
		{
			get { return BuildContent().ReadAsByteArrayAsync().GetAwaiter().GetResult(); }
		}

		public void AddField(string fieldName, string value)
		{
			_fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
		{
			_files.Add((fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
		}

		internal HttpContent BuildContent()
		{
			if (_files.Count == 0)
				return new FormUrlEncodedContent(_fields);
			MultipartFormDataContent multipart = new MultipartFormDataContent();
			foreach (KeyValuePair<string, string> field in _fields)
				multipart.Add(new StringContent(field.Value), field.Key);
			foreach (var file in _files)
			{
				ByteArrayContent part = new ByteArrayContent(file.contents);
				part.Headers.ContentType = MediaTypeHeaderValue.Parse(file.mimeType);
				multipart.Add(part, file.name, file.fileName);
			}
			return multipart;
		}
	}

	// Yieldable (waits until done). Starts on construction.
	public class WWW : CustomYieldInstruction, IDisposable
	{
		volatile bool _done;

		public WWW(string url) : this(url, null)
		{
		}

		public WWW(string url, WWWForm form)
		{
			this.url = url;
			WebTransport.Send(form == null ? "GET" : "POST", url, form, 0, result =>
			{
				bytes = result.body ?? new byte[0];
				error = result.error;
				_done = true;
			});
		}

		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			// The version is ignored and nothing is cached, so every call downloads again, unlike
			// Unity, which keeps the result by version and reuses it.
			return new WWW(url);
		}

		public string url { get; }
		public bool isDone { get { return _done; } }
		public override bool keepWaiting { get { return !_done; } }
		// Null when the request succeeded.
		public string error { get; private set; }
		public byte[] bytes { get; private set; }
		public string text { get { return bytes == null ? "" : Encoding.UTF8.GetString(bytes); } }
		AssetBundle _assetBundle;

		// The bundle the downloaded bytes hold (see AssetBundle), else null.
		public AssetBundle assetBundle
		{
			get { return _assetBundle ?? (_assetBundle = error == null && bytes != null ? AssetBundle.FromArchive(bytes) : null); }
		}

		public Texture2D texture
		{
			get
			{
				Texture2D t = new Texture2D(8, 8);
				if (bytes != null)
					t.LoadImage(bytes);
				return t;
			}
		}

		/// <summary>
		/// The empty body neither aborts a download still in flight nor frees anything, unlike
		/// Unity, whose Dispose stops the transfer.
		/// </summary>
		public void Dispose()
		{
		}
	}

	// One shared HttpClient; results come back on a worker thread. file:// URLs and rooted paths read the local file.
	static class WebTransport
	{
		internal sealed class Result
		{
			internal long code;
			internal byte[] body;
			internal string error;
			internal bool networkError;
		}

		static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

		internal static void Send(string method, string url, WWWForm form, int timeoutSeconds, Action<Result> done)
		{
			Interlocked.Increment(ref Engine.requestsInFlight);
			Task.Run(async () =>
			{
				Result result = await SendAsync(method, url, form, timeoutSeconds);
				done(result);
				Interlocked.Decrement(ref Engine.requestsInFlight);
				Engine.operationSignal.Set();
			});
		}

		static async Task<Result> SendAsync(string method, string url, WWWForm form, int timeoutSeconds)
		{
			Result r = new Result();
			string localPath = LocalPath(url);
			if (localPath != null)
			{
				if (File.Exists(localPath))
				{
					r.code = 200;
					r.body = File.ReadAllBytes(localPath);
				}
				else
				{
					r.networkError = true;
					r.error = "Cannot connect to destination host";
				}
				return r;
			}
			using (CancellationTokenSource cts = timeoutSeconds > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds)) : new CancellationTokenSource())
			{
				try
				{
					using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), url))
					{
						if (form != null)
						{
							request.Content = form.BuildContent();
							foreach (KeyValuePair<string, string> header in form.headers)
							{
								if (!header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
									request.Headers.TryAddWithoutValidation(header.Key, header.Value);
							}
						}
						using (HttpResponseMessage response = await Client.SendAsync(request, cts.Token))
						{
							r.code = (long)response.StatusCode;
							r.body = await response.Content.ReadAsByteArrayAsync(cts.Token);
							if (r.code >= 400)
								r.error = "HTTP/1.1 " + r.code + " " + response.ReasonPhrase;
						}
					}
				}
				catch (OperationCanceledException)
				{
					r.networkError = true;
					r.error = "Request timeout";
				}
				catch (HttpRequestException e)
				{
					r.networkError = true;
					if (e.HttpRequestError == HttpRequestError.NameResolutionError)
						r.error = "Cannot resolve destination host";
					else if (e.HttpRequestError == HttpRequestError.ConnectionError)
						r.error = "Cannot connect to destination host";
					else
						r.error = e.Message;
				}
				catch (Exception e)
				{
					r.networkError = true;
					r.error = e.Message;
				}
			}
			return r;
		}

		static string LocalPath(string url)
		{
			if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				return new Uri(url).LocalPath;
			if (!url.Contains("://") && Path.IsPathRooted(url))
				return url;
			return null;
		}
	}
}

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		public byte[] data { get; internal set; }

		public string text
		{
			get { return data == null ? "" : Encoding.UTF8.GetString(data); }
		}
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; internal set; }
	}

	public class UnityWebRequest : IDisposable
	{
		WWWForm _form;
		UnityWebRequestAsyncOperation _operation;

		public UnityWebRequest(string url, string method)
		{
			this.url = url;
			this.method = method;
			downloadHandler = new DownloadHandler();
		}

		public static UnityWebRequest Get(string uri)
		{
			return new UnityWebRequest(uri, "GET");
		}

		public static UnityWebRequest Post(string uri, WWWForm formData)
		{
			UnityWebRequest request = new UnityWebRequest(uri, "POST");
			request._form = formData;
			return request;
		}

		public string url { get; set; }
		public string method { get; set; }
		// Seconds; 0 means none.
		public int timeout { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		public long responseCode { get; private set; }
		public string error { get; private set; }
		// Connection failure or timeout.
		public bool isNetworkError { get; private set; }
		public bool isHttpError { get { return responseCode >= 400; } }
		public bool isDone { get { return _operation != null && _operation.isDone; } }

		// Completes from the worker thread; a coroutine yielding it resumes in a frame after that.
		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			// A second call hands back the first operation, unlike Unity, which throws
			// InvalidOperationException when a request is sent again.
			if (_operation != null)
				return _operation;
			UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation();
			op.webRequest = this;
			_operation = op;
			WebTransport.Send(method, url, _form, timeout, result =>
			{
				responseCode = result.code;
				isNetworkError = result.networkError;
				error = result.error;
				if (downloadHandler != null)
					downloadHandler.data = result.body ?? new byte[0];
				op.SetDone();
			});
			return op;
		}

		/// <summary>
		/// The empty body does not abort a request still in flight, unlike Unity, whose Dispose
		/// aborts it and frees its resources.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
