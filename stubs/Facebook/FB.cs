// Stand-in for the Facebook SDK for Unity (Facebook.Unity): init, app events, and login as a local stand-in user whose
// fields the Graph call "me" returns, and whose friends who play the app "me/friends" lists. Recorded and printed. Not the real SDK.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Facebook.Unity
{
	/// <summary>
	/// Imitates Facebook.Unity's FB class with no network or dialog, unlike the real SDK. Init
	/// marks it initialized and calls back at once. Login at once issues a random local token for
	/// one fixed user, and uses the permissions only in the printed line. API answers only "me" and
	/// "me/friends", from fixed in-memory data, where the real SDK asks Facebook's Graph API. App
	/// events are kept in AppEvents instead of being sent.
	/// </summary>
	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isUnityShown);

	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod
	{
		GET
	}

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
		string RawResult { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}

	public interface IGraphResult : IResult
	{
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public class AccessToken
	{
		public AccessToken(string tokenString, string userId)
		{
			TokenString = tokenString;
			UserId = userId;
		}

		public string TokenString { get; private set; }
		public string UserId { get; private set; }
	}

	internal class Result : IGraphResult, ILoginResult
	{
		public string Error { get; set; }
		public bool Cancelled { get; set; }
		public string RawResult { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; }
		public AccessToken AccessToken { get; set; }
	}

	public static class FB
	{
		// The local stand-in user.
		private static readonly Dictionary<string, object> user = new Dictionary<string, object>
		{
			{ "id", "100000000000001" },
			{ "first_name", "Stand" },
			{ "last_name", "In" },
			{ "gender", "male" },
			{ "email", "stand.in@example.com" },
			{ "birthday", "01/01/1990" },
			{ "location", new Dictionary<string, object> { { "id", "100000000000002" }, { "name", "Local" } } }
		};

		// The stand-in user's friends who play the app.
		private static readonly Dictionary<string, object>[] friends =
		{
			new Dictionary<string, object> { { "id", "100000000000003" }, { "name", "Ann Lee" } },
			new Dictionary<string, object> { { "id", "100000000000004" }, { "name", "Bob Stone" } }
		};

		private static AccessToken token;

		// Every app event received, with a copy of its parameters.
		public static readonly List<(string name, float? valueToSum, Dictionary<string, object> parameters)> AppEvents = new List<(string, float?, Dictionary<string, object>)>();

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return token != null; }
		}

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
		{
			IsInitialized = true;
			Debug.Log("[Facebook] Init");
			if (onInitComplete != null)
			{
				onInitComplete();
			}
		}

		public static void ActivateApp()
		{
			Debug.Log("[Facebook] ActivateApp");
		}

		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
			Dictionary<string, object> copy = parameters == null ? new Dictionary<string, object>() : new Dictionary<string, object>(parameters);
			AppEvents.Add((logEvent, valueToSum, copy));
			Debug.Log("[Facebook] LogAppEvent " + logEvent + (valueToSum.HasValue ? " " + valueToSum.Value : "") + " {" + string.Join(", ", copy.Select(p => p.Key + "=" + p.Value)) + "}");
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			token = new AccessToken("standin-" + Guid.NewGuid().ToString("N"), (string)user["id"]);
			Debug.Log("[Facebook] Login as " + token.UserId + (permissions == null ? "" : " (" + string.Join(", ", permissions) + ")"));
			Dictionary<string, object> answer = new Dictionary<string, object> { { "user_id", token.UserId }, { "access_token", token.TokenString } };
			if (callback != null)
			{
				callback(new Result { AccessToken = token, ResultDictionary = answer, RawResult = JsonSerializer.Serialize(answer) });
			}
		}

		public static void LogOut()
		{
			token = null;
			Debug.Log("[Facebook] LogOut");
		}

		// Answers "me" (with an optional "fields=" list) with the stand-in user's fields as JSON text, and "me/friends" with
		// {data: [{id, name}], summary: {total_count}} in one page.
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			Debug.Log("[Facebook] API " + method + " " + query);
			string[] parts = query.Split('?');
			Result result = new Result();
			if (!IsLoggedIn)
			{
				result.Error = "Not logged in";
			}
			else if (parts[0].Trim('/') == "me/friends")
			{
				result.ResultDictionary = new Dictionary<string, object> { { "data", friends }, { "summary", new Dictionary<string, object> { { "total_count", friends.Length } } } };
				result.RawResult = JsonSerializer.Serialize(result.ResultDictionary);
			}
			else if (parts[0].Trim('/') != "me")
			{
				// Any path other than these two gets this error here, while the real Graph API
				// serves many more.
				result.Error = "Unknown Graph route: " + parts[0];
			}
			else
			{
				string fields = parts.Length > 1 ? parts[1].Split('&').FirstOrDefault(p => p.StartsWith("fields=")) : null;
				IEnumerable<string> names = fields == null ? user.Keys : fields.Substring("fields=".Length).Split(',').Select(f => f.Trim());
				result.ResultDictionary = names.Where(user.ContainsKey).ToDictionary(n => n, n => user[n]);
				result.RawResult = JsonSerializer.Serialize(result.ResultDictionary);
			}
			if (callback != null)
			{
				callback(result);
			}
		}
	}
}
