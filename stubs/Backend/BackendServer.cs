// Stand-in for the studio's game server: the transport (HttpListener, form parsing, answers, route table). Not the real backend.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace Backend
{
	public partial class BackendServer : IDisposable
	{
		static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		readonly Dictionary<string, Func<Request, JsonObject>> routes = new Dictionary<string, Func<Request, JsonObject>>();
		readonly Random random = new Random();
		HttpListener listener;
		Thread thread;

		public string Prefix { get; private set; }
		public string DataDir { get; private set; }
		// Lock on it when reading it from another thread while the server runs.
		public State State { get; private set; }

		public BackendServer(string prefix = "http://127.0.0.1:3000/", string dataDir = null)
		{
			Prefix = prefix.EndsWith("/") ? prefix : prefix + "/";
			DataDir = dataDir ?? Path.Combine(AppContext.BaseDirectory, "Data");
			State = new State();
			State.AddApplication(ReadData("application.json").AsObject());

			RegisterAccountRoutes();
			RegisterApplicationRoutes();
			RegisterShopRoutes();
			RegisterChestRoutes();
			RegisterAchievementRoutes();
			RegisterDailyRewardRoutes();
			RegisterCrossPromotionRoutes();
			RegisterHubRoutes();
		}

		// Hooks for the route files of the other parts, each in its own file.
		partial void RegisterShopRoutes();
		partial void RegisterChestRoutes();
		partial void RegisterAchievementRoutes();
		partial void RegisterDailyRewardRoutes();
		partial void RegisterCrossPromotionRoutes();
		partial void RegisterHubRoutes();

		// route is the path after the app slug, e.g. "/user/login"; the handler returns the answer's "data".
		public void Route(string route, Func<Request, JsonObject> handler)
		{
			routes[route] = handler;
		}

		// A catalogue file of Data/, parsed fresh on each call.
		public JsonNode ReadData(string file)
		{
			return JsonNode.Parse(File.ReadAllText(Path.Combine(DataDir, file)));
		}

		public void Start()
		{
			if (listener != null) return;
			HttpListener current = new HttpListener();
			current.Prefixes.Add(Prefix);
			current.Start();
			listener = current;
			thread = new Thread(() => Loop(current)) { IsBackground = true, Name = "Backend" };
			thread.Start();
		}

		public void Stop()
		{
			HttpListener current = listener;
			if (current == null) return;
			listener = null;
			current.Close();
			thread.Join(2000);
		}

		public void Dispose()
		{
			Stop();
		}

		void Loop(HttpListener current)
		{
			while (current.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = current.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					Handle(context);
				}
				catch (Exception e)
				{
					Console.WriteLine("Backend: " + e.Message);
					try { context.Response.Abort(); } catch (Exception) { }
				}
			}
		}

		void Handle(HttpListenerContext context)
		{
			HttpListenerRequest http = context.Request;
			string path = Uri.UnescapeDataString(http.Url.AbsolutePath);
			if (http.HttpMethod == "GET" && path.StartsWith("/media/"))
			{
				byte[] bytes;
				lock (State) State.Media.TryGetValue(path.Substring("/media/".Length), out bytes);
				if (bytes == null) Write(context.Response, 404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
				else Write(context.Response, 200, path.EndsWith(".mp4") ? "video/mp4" : "image/png", bytes);
				Console.WriteLine(http.HttpMethod + " " + path + " " + (bytes == null ? 404 : 200));
				return;
			}

			JsonObject answer;
			string status = "ok";
			try
			{
				Request request = ReadRequest(http, path);
				lock (State)
				{
					Func<Request, JsonObject> handler;
					if (!routes.TryGetValue(request.Route, out handler))
						throw new ApiError(ApiError.UNKNOWN_ERROR, "Unknown route " + request.Route);
					answer = new JsonObject { ["status"] = 1, ["data"] = handler(request) ?? new JsonObject() };
				}
			}
			catch (Exception e)
			{
				int code = e is ApiError ? ((ApiError)e).Code : ApiError.UNKNOWN_ERROR;
				status = "error " + code + " " + e.Message;
				JsonObject error = new JsonObject { ["code"] = code, ["message"] = e.Message };
				answer = new JsonObject { ["status"] = 0, ["errors"] = new JsonArray(error) };
			}
			Write(context.Response, 200, "application/json", Encoding.UTF8.GetBytes(answer.ToJsonString(JsonOptions)));
			Console.WriteLine(http.HttpMethod + " " + path + " " + status);
		}

		static void Write(HttpListenerResponse response, int status, string contentType, byte[] bytes)
		{
			response.StatusCode = status;
			response.ContentType = contentType;
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.Close();
		}

		Request ReadRequest(HttpListenerRequest http, string path)
		{
			// "/{appSlug or api}{route}"
			string rest = path.TrimStart('/');
			int slash = rest.IndexOf('/');
			string slug = slash < 0 ? rest : rest.Substring(0, slash);
			string route = slash < 0 ? "/" : rest.Substring(slash).TrimEnd('/');
			Request request = new Request(State, slug == "api" ? null : slug, route, http.Url.GetLeftPart(UriPartial.Authority) + "/");

			foreach (string key in http.QueryString.AllKeys)
				if (key != null) request.Fields[key] = http.QueryString[key];

			MemoryStream body = new MemoryStream();
			http.InputStream.CopyTo(body);
			string contentType = http.ContentType ?? "";
			if (contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
				ReadMultipart(body.ToArray(), Parameter(contentType, "boundary"), request);
			else
				ReadUrlEncoded(Encoding.UTF8.GetString(body.ToArray()), request);
			return request;
		}

		static void ReadUrlEncoded(string text, Request request)
		{
			foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
				request.Fields[key] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
			}
		}

		static void ReadMultipart(byte[] body, string boundary, Request request)
		{
			int lineEnd = IndexOf(body, "\r\n", 0);
			if (boundary == null && lineEnd > 2) boundary = Encoding.ASCII.GetString(body, 2, lineEnd - 2);
			if (boundary == null) return;
			string delimiter = "--" + boundary;
			int pos = IndexOf(body, delimiter, 0);
			while (pos >= 0)
			{
				int start = pos + delimiter.Length;
				if (start + 1 >= body.Length || (body[start] == '-' && body[start + 1] == '-')) break;
				start += 2;
				int next = IndexOf(body, "\r\n" + delimiter, start);
				int headerEnd = IndexOf(body, "\r\n\r\n", start);
				if (next < 0 || headerEnd < 0 || headerEnd > next) break;

				string name = null, fileName = null;
				foreach (string line in Encoding.UTF8.GetString(body, start, headerEnd - start).Split("\r\n"))
				{
					if (!line.StartsWith("Content-Disposition", StringComparison.OrdinalIgnoreCase)) continue;
					name = Parameter(line, "name");
					fileName = Parameter(line, "filename");
				}
				int contentStart = headerEnd + 4;
				byte[] content = new byte[next - contentStart];
				Array.Copy(body, contentStart, content, 0, content.Length);
				if (name != null)
				{
					if (fileName != null) request.Files[name] = content;
					else request.Fields[name] = Encoding.UTF8.GetString(content);
				}
				pos = next + 2;
			}
		}

		// The value of `key=value` among the `;`-separated parts of a header, quotes removed.
		static string Parameter(string header, string key)
		{
			foreach (string part in header.Split(';'))
			{
				string trimmed = part.Trim();
				if (trimmed.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase))
					return trimmed.Substring(key.Length + 1).Trim('"');
			}
			return null;
		}

		static int IndexOf(byte[] bytes, string text, int from)
		{
			byte[] pattern = Encoding.ASCII.GetBytes(text);
			for (int i = from; i <= bytes.Length - pattern.Length; i++)
			{
				int j = 0;
				while (j < pattern.Length && bytes[i + j] == pattern[j]) j++;
				if (j == pattern.Length) return i;
			}
			return -1;
		}
	}

	// An error answer: {"status":0,"errors":[{"code":Code,"message":Message}]}. Codes are the client's ERROR_STATUS.
	public class ApiError : Exception
	{
		public const int UNKNOWN_ERROR = 0, NOT_LOGGED_IN = 1, WRONG_TOKEN = 2, USER_NOT_FOUND = 3, ALREADY_OPERATED = 4, UNGIVEN_X = 5;

		public int Code { get; private set; }

		public ApiError(int code, string message) : base(message)
		{
			Code = code;
		}
	}

	// One call: the form fields (strings as posted), uploaded files, the app slug and the caller.
	public class Request
	{
		// Fields the client adds to every call, left out of Params().
		static readonly HashSet<string> TransportFields = new HashSet<string> { "deviceId", "app_version", "language", "device", "id", "token", "signature", "timestamp", "Fill" };

		readonly State state;

		public Request(State state, string slug, string route, string baseUrl)
		{
			this.state = state;
			Slug = slug;
			Route = route;
			BaseUrl = baseUrl;
			Fields = new Dictionary<string, string>();
			Files = new Dictionary<string, byte[]>();
		}

		// The first path segment, null for "api".
		public string Slug { get; private set; }
		public string Route { get; private set; }
		// e.g. "http://127.0.0.1:3000/"
		public string BaseUrl { get; private set; }
		public Dictionary<string, string> Fields { get; private set; }
		// Field name -> bytes.
		public Dictionary<string, byte[]> Files { get; private set; }

		// A field's text; null when absent, empty or the JSON null.
		public string this[string key]
		{
			get
			{
				string value;
				return Fields.TryGetValue(key, out value) && value != "" && value != "null" ? value : null;
			}
		}

		public bool Has(string key)
		{
			return this[key] != null;
		}

		public string Require(string key)
		{
			if (!Has(key)) throw new ApiError(ApiError.UNGIVEN_X, key + " not given");
			return this[key];
		}

		public int Int(string key, int fallback)
		{
			double value;
			return double.TryParse(this[key], NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? (int)value : fallback;
		}

		// A field holding JSON text (objects, arrays); null when absent.
		public JsonNode Json(string key)
		{
			if (!Has(key)) return null;
			try
			{
				return JsonNode.Parse(this[key]);
			}
			catch (JsonException)
			{
				throw new ApiError(ApiError.UNKNOWN_ERROR, key + " is not JSON");
			}
		}

		// The fields the caller chose (transport fields left out), JSON text parsed, other text kept as strings.
		public JsonObject Params()
		{
			JsonObject json = new JsonObject();
			foreach (KeyValuePair<string, string> field in Fields)
			{
				if (TransportFields.Contains(field.Key)) continue;
				try
				{
					json[field.Key] = JsonNode.Parse(field.Value);
				}
				catch (JsonException)
				{
					json[field.Key] = field.Value;
				}
			}
			return json;
		}

		// The player whose id and token were sent, or null.
		public User User { get { return Resolve(state.Users); } }
		// The admin member whose id and token were sent, or null.
		public Member Member { get { return Resolve(state.Members); } }

		public User NeedUser()
		{
			return Need(User);
		}

		public Member NeedMember()
		{
			return Need(Member);
		}

		T Resolve<T>(Dictionary<string, T> accounts) where T : Account
		{
			T account;
			string id = this["id"], token = this["token"];
			return id != null && token != null && accounts.TryGetValue(id, out account) && account.Tokens.Contains(token) ? account : null;
		}

		T Need<T>(T account) where T : Account
		{
			if (account != null) return account;
			if (!Has("id") && !Has("token")) throw new ApiError(ApiError.NOT_LOGGED_IN, "You are not logged in.");
			throw new ApiError(ApiError.WRONG_TOKEN, "Wrong token");
		}
	}
}
