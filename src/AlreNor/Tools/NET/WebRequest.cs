/*
 * Small HTTP helpers that return RSG promises of parsed JSON. GetRequest uses an async WebClient
 * download. PostRequest builds a WWWForm from a JSONObject and an optional FormFile. It runs a
 * UnityWebRequest coroutine on the main thread through MainThreadExecutor, and the coroutine
 * settles the promise. BuildQueryString appends URL-encoded key-value pairs to a URL.
 */
using System;
using System.Collections;
using System.Net;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Request;
using AlreNor.Tools.Unity;
using RSG;
using UnityEngine;
using UnityEngine.Networking;
using WebClient = System.Net.WebClient;

namespace AlreNor.Tools.NET
{
	public static class WebRequest
	{
		public static IPromise<JSONNode> GetRequest(string url)
		{
			Promise<JSONNode> promise = new Promise<JSONNode>();
			WebClient client = new WebClient();
			// The completion handler either rejects with the download error or resolves with the
			// parsed body. It disposes the client in both cases.
			client.DownloadStringCompleted += (s, ev) =>
			{
				if (ev.Error != null)
				{
					promise.Reject(ev.Error);
				}
				else
				{
					JSONNode obj = JSON.Parse(ev.Result);
					promise.Resolve(obj);
				}
				client.Dispose();
			};
			client.DownloadStringAsync(new Uri(url));

			return promise;
		}
		
		public static IPromise<JSONNode> PostRequest(string url, JSONObject parameters, int requestTimeout = 5000, FormFile file = null)
		{
			WWWForm form = new WWWForm();
			if (file != null)
			{
				// The upload always goes under the form field "file", using the FormFile's name
				// and MIME type.
				form.AddBinaryData("file", file.Bytes, file.Name, file.MimeType);
				form.headers["Content-Type"] = "multipart/form-data";
			}
			
			if(parameters == null)
				parameters = new JSONObject();
			
			// An empty parameter object gets a "Fill"="Empty" field, so the form always has at
			// least one field. This changes the caller's object.
			if (parameters.Count == 0)
				parameters.Add("Fill", "Empty");
			// Each value is sent as its Stringified JSON form.
			foreach (string key in parameters.Keys)
			{
				form.AddField(key, parameters[key].Stringified);
			}

			Promise<JSONNode> promise = new Promise<JSONNode>();
			// The promise is returned at once and is settled later by the coroutine.
			MainThreadExecutor.ExecuteCoroutine(PostRequestCoroutine(url, form, promise, requestTimeout));
			return promise;
		}

        private static IEnumerator PostRequestCoroutine(string url, WWWForm form, Promise<JSONNode> promise, int requestTimeout = 5000)
        {
	        using (var www = UnityWebRequest.Post(url, form))
	        {
		        // Converts milliseconds to whole seconds with integer division: 5000 gives 5, 1500
		        // gives 1, and values under 1000 give 0.
		        www.timeout = requestTimeout / 1000;
		        yield return www.SendWebRequest();
		        // Network failures and HTTP error statuses both reject with UnityWebRequest's
		        // error text, so the response body is not parsed in those cases.
		        if ((www.isNetworkError || www.isHttpError))
		        {
			        promise.Reject(new Exception(www.error));
		        }
		        else
		        {
			        string stringObj = www.downloadHandler.text;
			        JSONNode obj = JSON.Parse(stringObj);
			        promise.Resolve(obj);
		        }
	        }
        }
        private static IEnumerator PostRequestCoroutineEditor(string url, WWWForm form, Promise<JSONNode> promise)
        {
	        using (WWW www = new WWW(url, form))
	        {
		        while (!www.isDone)
		        {
			        yield return null;
		        }
		        if (!String.IsNullOrEmpty(www.error))
		        {
			        promise.Reject(new Exception(www.error));
		        }
		        else
		        {
			        string stringObj = www.text;
			        JSONNode obj = JSON.Parse(stringObj);
			        promise.Resolve(obj);
		        }
	        }
        }

		public static string BuildQueryString(string url, JSONObject queryStrings)
		{
			UriBuilder uri = new UriBuilder(url); 
			string strQueryStrings = string.Empty;
			string requestString = string.Empty;
			int i = 1;
			foreach (string key in queryStrings.Keys)
			{
				// Values are cast to string before encoding, and '&' goes between pairs but not
				// after the last one. For example, {a:1, b:2} gives "a=1&b=2".
				strQueryStrings = strQueryStrings + WebUtility.UrlEncode(key) + "=" + WebUtility.UrlEncode((string) queryStrings[key]);

				if (queryStrings.Count != i)
				{
					strQueryStrings += "&";
				}
				i++;
			}
			// UriBuilder.Query includes the leading '?', so a length above 1 means the URL already
			// has a query. The pairs are then joined with '&' instead of '?'.
			if (uri.Query != null && uri.Query.Length > 1)
			{
				requestString = (url + "&" + strQueryStrings);
			} else 
			{
				requestString = url + "?" + strQueryStrings; 
			}
			return requestString;
		}
	}
}
