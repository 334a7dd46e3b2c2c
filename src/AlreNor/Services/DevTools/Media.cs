/*
 * Fetches remote sprites, asset bundles and JSON files, keeping each in memory and in local
 * storage so later requests skip the network. A sprite is keyed on its URL without scheme,
 * extension and query, and the query serves as a suffix to spot stale copies. Sprite downloads are
 * queued so that one runs at a time. An asset bundle is keyed on its URL path minus the last
 * segment, which acts as a version id persisted through DataCache. Static dictionaries of pending
 * promises let concurrent callers share one request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Request;
using AlreNor.Tools.Extensions;
using AlreNor.Tools.Unity;
using RSG;
using UnityEngine;

namespace AlreNor.Services.DevTools
{
	public static class Media
	{
		/// <summary>
		/// Relative folder in local storage that holds cached sprite JSON, asset bundles and JSON
		/// files.
		/// </summary>
		internal const string PATH_TO_CACHED_MEDIAS = "medias";

		/**
		  * PUBLIC
		  */

		public static IPromise<Sprite> GetSprite(string url, bool noCache = false)
		{
			if (url == null) return Promise<Sprite>.Rejected(new Exception("Missing url"));

			var splittedURL = GetSplittedURL(url);
			if (splittedURL == null) return Promise<Sprite>.Rejected(new Exception("Wrong url : " + url));

			string spriteId = splittedURL.Item1;
			string suffix = splittedURL.Item2;

			return LoadLocalSprite(spriteId).Then(cachedImage =>
			{
				//If we found a cached sprite, and suffix don't mismatch, we resolve 
				if (cachedImage != null && cachedImage.SuffixEquals(suffix))
					return Promise<Sprite>.Resolved(cachedImage.GetSprite());

				// Only one download runs per id: a caller arriving while it is pending reuses the
				// stored promise. Finally removes the entry, so a later call can retry or refresh.
				if (!SPRITE_PROMISES.ContainsKey(spriteId))
				{
					SPRITE_PROMISES[spriteId] = DownloadInPool(url);
					
					// The caching chain is attached once here rather than per caller, so the image
					// is stored once. noCache keeps it out of disk storage but still puts it in
					// the memory cache.
					SPRITE_PROMISES[spriteId]
						.Then(sprite => CacheImage(url, sprite, noCache))
						.Catch(err => Debug.LogError(err))
						.Finally(() => SPRITE_PROMISES.Remove(spriteId));
				}

				//We did not find a cached sprite, or suffix mismatches
				// If we found a cached sprite, we resolve it, but not the download one, which will be cached after 
				if (cachedImage != null) return Promise<Sprite>.Resolved(cachedImage.GetSprite());
				
				//If we didn't find a local sprite, return promise to download one
				return SPRITE_PROMISES[spriteId];
			});
		}

		public static IPromise<CachedImage> LoadLocalSprite(string spriteId)
		{
			if (spriteId == null) return null;

			// Checks the memory cache first, then the JSON file written by CacheImage. Any read
			// error resolves to null, so GetSprite treats it as a miss rather than a failure.
			var cachedImage = DataCache.GetOne<CachedImage>(spriteId);
			if (cachedImage != null) return Promise<CachedImage>.Resolved(cachedImage);
			
			return StreamingAssets.GetObject(GetSpritePath(spriteId)).Then(cachedImageJSON => {
				cachedImage = cachedImageJSON != null ? new CachedImage(cachedImageJSON) : null;
				if (cachedImage != null)
				{
					DataCache.CacheOne(spriteId, cachedImage);
				}
				return Promise<CachedImage>.Resolved(cachedImage);
			}).Catch(error => Promise<CachedImage>.Resolved(null));
		}

		/// <summary>
		/// Synchronous lookup that checks only the memory cache, never disk or network, so it
		/// returns null until LoadLocalSprite or a download has filled that cache.
		/// </summary>
		public static Sprite GetLocalSprite(string url)
		{
			var splittedURL = GetSplittedURL(url);
			if (splittedURL == null) return null;
			string spriteId = splittedURL.Item1;
			var cachedImage = DataCache.GetOne<CachedImage>(spriteId);
			return (cachedImage != null) ? cachedImage.GetSprite() : null;
		}

		private static Sprite CacheImage(string url, Sprite sprite, bool noCache)
		{
			if (sprite == null) return null;
			var splittedURL = GetSplittedURL(url);
			string spriteId = splittedURL.Item1;
			string suffix = splittedURL.Item2;
			// The new entry replaces any older one for the same id, so the fresh suffix is the one
			// compared on later calls.
			var cacheImage = new CachedImage(suffix, sprite);
			DataCache.CacheOne(spriteId, cacheImage);
			if (!noCache)
			{
				StreamingAssets.SaveObject(GetSpritePath(spriteId), cacheImage.ToJSON());
			}
			return sprite;
		}
		
		public static void RemoveImage(string url)
		{
			var splittedURL = GetSplittedURL(url);
			string spriteId = splittedURL.Item1;
			DataCache.RemoveOne(spriteId);

			StreamingAssets.RemoveFile(GetSpritePath(spriteId));
		}

		/// <summary>
		/// Queues a download. Each action starts a coroutine and returns the shared promise. The
		/// queue starts itself only when the new action is the sole entry; otherwise ContinuePool
		/// runs it after the actions ahead of it finish.
		/// </summary>
		private static IPromise<Sprite> DownloadInPool(string url)
		{
			Promise<Sprite> promise = new Promise<Sprite>();

			Func<IPromise<Sprite>> action = () =>
			{
				MainThreadExecutor.ExecuteCoroutine(DownloadSpriteCoroutine(url, promise));
				return promise;
			};

			DOWNLOAD_POOL.Add(action);
			// Start the pool if it's the only one action
			if (DOWNLOAD_POOL.Count == 1) ContinuePool(action);

			return promise;
		}

		/// <summary>
		/// Index 0 is the running action. It is removed only after its promise settles, whether it
		/// succeeded or failed, and then the new head is started.
		/// </summary>
		private static void ContinuePool(Func<IPromise<Sprite>> action)
		{
			action.Invoke().Finally(() =>
			{
				DOWNLOAD_POOL.RemoveAt(0);
				if (DOWNLOAD_POOL.Count > 0) ContinuePool(DOWNLOAD_POOL[0]);
			});
		}

		private static IEnumerator DownloadSpriteCoroutine(string url, Promise<Sprite> promise)
		{
			var www = new WWW(url);

			yield return www;

			if (www.error != null)
			{
				promise.Reject(new AlreNorError(ERROR_STATUS.UNKNOWN_ERROR, www.error));
			}
			else
			{
				var texture = www.texture;
				// The pivot here is the bottom-left corner, whereas CachedImage rebuilds sprites
				// with a centred pivot.
				var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
				promise.Resolve(sprite);
			}
		}

		public static IPromise<Sprite> DownloadProfilePicture(string url)
		{
			return GetSprite(url);
		}

		public static IPromise<Sprite> DownloadProfilePictureFacebook(string facebookId)
		{
			var url = "https://graph.facebook.com/" + facebookId + "/picture?type=large";
			return GetSprite(url);
		}

		private static RSG.Tuple<string, string> GetSplittedURL(string url)
		{
			// Returns null for a URL with no scheme or with a '..' path segment. The extension is
			// stripped only when the last dot follows the last slash, so 'host/v1.2/file' keeps
			// its dots.
			if (url == null || !url.Contains("://")) return null;
			url = url.Split(new[] { "://" }, StringSplitOptions.None)[1];
			var splittedString = url.Split('?');
			int extensionIndex = splittedString[0].LastIndexOf('.');
			string spriteId = extensionIndex > splittedString[0].LastIndexOf('/') ? splittedString[0].Remove(extensionIndex) : splittedString[0];
			if (HasParentSegment(spriteId)) return null;
			string suffix = splittedString.Length > 1 ? splittedString[1] : string.Empty;

			return RSG.Tuple.Create(spriteId, suffix);
		}

		/// <summary>
		/// Splits on both slash kinds, so '..' is caught in either form before the id is used as a
		/// file path under the media folder.
		/// </summary>
		private static bool HasParentSegment(string path)
		{
			foreach (var segment in path.Split('/', '\\'))
			{
				if (segment == "..") return true;
			}
			return false;
		}

		private static string GetSpritePath(string spriteId)
		{
			return PATH_TO_CACHED_MEDIAS + "/" + spriteId + ".json";
		}


		/**
     * AssetBundles
     */
		private const string ASSET_VERSIONS_CACHE_KEY = "ASSET_VERSIONS_CACHE_KEY";
		/// <summary>
		/// Lookup order is memory bundle, pending promise, the local cache file, a fallback by
		/// asset name under an Android folder, and the network last. When the stored version for
		/// the key differs from the URL's id, the download starts up front and the final Catch
		/// reuses it instead of starting a second one.
		/// </summary>
		public static IPromise<AssetBundle> GetAssetBundle(string url)
		{
			if (url == null) return Promise<AssetBundle>.Rejected(new Exception("Missing url"));
			// Loads the persisted versions before they are compared below.
			Init();

            var assetInfos = GetAssetBundleInfos(url);
			var assetKey = assetInfos.Item1;
			string assetId = assetInfos.Item2;
			string assetName = assetKey.Split('/').Last();

			// Already cached
			if (ASSET_BUNDLES.ContainsKey(assetKey)) return Promise<AssetBundle>.Resolved(ASSET_BUNDLES[assetKey]);
			if (ASSET_BUNDLE_PROMISES.ContainsKey(assetKey)) return ASSET_BUNDLE_PROMISES[assetKey];

			// Set once the download has stored the bundle, so the local-file branch skips caching
			// it a second time.
			var cachedFromInternet = false;

			Func<IPromise<AssetBundle>> getFromInternet = () =>
			{
				var promise = DownloadAssetBundle(url, assetId);
				promise.Then(assetBundle =>
				{
					CacheAssetBundle(assetKey, assetId, assetBundle);
					cachedFromInternet = true;
					return assetBundle;
				});
				return promise;
			};

			IPromise<AssetBundle> internetPromise = null;
			if (!ASSET_BUNDLE_VERSIONS.ContainsKey(assetKey) || ASSET_BUNDLE_VERSIONS[assetKey] != assetId)
			{
				internetPromise = getFromInternet();
			}

			var path = PATH_TO_CACHED_MEDIAS + "/" + assetKey + "/" + assetId + ".assetbundle";
			ASSET_BUNDLE_PROMISES[assetKey] =
				StreamingAssets.GetAssetBundle(path)
					.Catch(error => {
						var androidStreamingAssets = "AssetBundles";
						androidStreamingAssets += "/Android/";
						return StreamingAssets.GetAssetBundle(androidStreamingAssets + assetName + ".assetbundle");
					})
					.Then(assetBundle =>
					{
						if (assetBundle == null) return Promise<AssetBundle>.Rejected(new Exception("Failed to fetch the assetbundle because it was already cached"));
						if (!cachedFromInternet) CacheAssetBundle(assetKey, assetId, assetBundle);
						return Promise<AssetBundle>.Resolved(assetBundle);
					}).Catch(error => internetPromise ?? getFromInternet());
			var assetBundlePromise = ASSET_BUNDLE_PROMISES[assetKey];
			// A failed promise is removed so the next call retries. A successful one stays in the
			// dictionary.
			assetBundlePromise.Catch(error => { ASSET_BUNDLE_PROMISES.Remove(assetKey); });
			return assetBundlePromise;
		}

		private static IPromise<AssetBundle> DownloadAssetBundle(string url, string assetId)
		{
			Promise<AssetBundle> promise = new Promise<AssetBundle>();
			MainThreadExecutor.ExecuteCoroutine(DownloadAssetBundleCoroutine(url, assetId, promise));
			return promise;
		}
		/// <summary>
		/// Waits for Unity's cache to be ready, then turns the id into an int version from the
		/// first four bytes of its MD5 hash. LoadFromCacheOrDownload therefore reuses its disk copy
		/// only while the id is unchanged.
		/// </summary>
		private static IEnumerator DownloadAssetBundleCoroutine(string url, string assetId, Promise<AssetBundle> promise)
		{
			while (!Caching.ready) yield return new WaitForSeconds(0.01f);
			var md5Hasher = System.Security.Cryptography.MD5.Create();
			byte[] hashed = md5Hasher.ComputeHash(System.Text.Encoding.UTF8.GetBytes(assetId));
			var assetVersion = System.BitConverter.ToInt32(hashed, 0);
			using (var www = WWW.LoadFromCacheOrDownload(url, assetVersion))
			{
				yield return www;

				// A missing bundle counts as a failure even when no error string is set.
				if (!string.IsNullOrEmpty(www.error) || www.assetBundle == null)
				{
					promise.Reject(new Exception(www.error));
				}
				else
				{
					promise.Resolve(www.assetBundle);
				}
			}
		}

		/// <summary>
		/// Rewrites the whole version map to DataCache on each call, and Init reads that map back
		/// in a later run.
		/// </summary>
		private static void CacheAssetBundle(string assetKey, string assetId, AssetBundle assetBundle)
		{
			ASSET_BUNDLES[assetKey] = assetBundle;
			ASSET_BUNDLE_VERSIONS[assetKey] = assetId;
			JSONObject assetsVersions = ASSET_BUNDLE_VERSIONS.ConvertToJSON();
			DataCache.CacheJSONObject(ASSET_VERSIONS_CACHE_KEY, assetsVersions);
		}

		public static RSG.Tuple<string, string> GetAssetBundleInfos(string url)
		{
			var urlWithoutHTTP = GetSplittedURL(url).Item1;
			var path = urlWithoutHTTP.Split('/');
			string assetId = path[path.Length - 1];
			string assetKey = urlWithoutHTTP.Remove(urlWithoutHTTP.LastIndexOf('/'));
			return RSG.Tuple.Create(assetKey, assetId);
		}

		/// <summary>
		/// Unload(true) also destroys objects already loaded from the bundle. Unity's cache is then
		/// cleared by the key name.
		/// </summary>
		public static void RemoveAssetBundleVersionName(string assetKey)
		{
			if (ASSET_BUNDLES.ContainsKey(assetKey))
			{
				ASSET_BUNDLES[assetKey].Unload(true);
				ASSET_BUNDLES.Remove(assetKey);
			}
			ASSET_BUNDLE_PROMISES.Remove(assetKey);
			Caching.ClearAllCachedVersions(assetKey);
		}

		/**
		* Json Files
		*/
		private static readonly Dictionary<string, JSONObject> JSON_FILES = new Dictionary<string, JSONObject>();
		/// <summary>
		/// Reads the local file first. Any read failure falls back to a download, which is saved
		/// under the same key/id path for next time.
		/// </summary>
		public static IPromise<JSONObject> GetJSONFile(string url)
		{
			if (JSON_FILES.ContainsKey(url)) return Promise<JSONObject>.Resolved(JSON_FILES[url]);

			var pathInfos = GetAssetBundleInfos(url);
			string fileVersion = pathInfos.Item1;
			string fileName = pathInfos.Item2;
			var path = PATH_TO_CACHED_MEDIAS + "/" + fileVersion + "/" + fileName + ".json";
			return StreamingAssets.GetObject(path).Catch(err =>
				DownloadJSONFileFromInternet(url).Then(result => {
					StreamingAssets.SaveObject(path, result);
					return result;
				})
			);
		}

		private static IPromise<JSONObject> DownloadJSONFileFromInternet(string url)
		{
			Promise<JSONObject> promise = new Promise<JSONObject>();
			MainThreadExecutor.ExecuteCoroutine(DownloadJSONFileCorountine(url, promise));
			return promise;
		}
		private static IEnumerator DownloadJSONFileCorountine(string url, Promise<JSONObject> promise)
		{
			using (var www = new WWW(url))
			{
				yield return www;

				if (!string.IsNullOrEmpty(www.error))
				{
					promise.Reject(new Exception(www.error));
				}
				else
				{
					// Resolves only when the text parses to a JSON object. Arrays and text that
					// does not parse are rejected.
					var result = JSON.Parse(www.text);
					if (result != null)
					{
						var resultJSON = result.AsObject;
						if (resultJSON != null)
						{
							promise.Resolve(resultJSON);
							yield break;
						}
					}
					promise.Reject(new Exception("Fail decode text to JSONObject format."));
				}
			}
		}

		/**
		 * Cahching promises, we don't want to download a sprite twice, singleton dependant
		 */
		private static readonly Dictionary<string, IPromise<Sprite>> SPRITE_PROMISES = new Dictionary<string, IPromise<Sprite>>();
		/// <summary>
		/// Pending asset bundle requests by key, so concurrent callers share one load.
		/// </summary>
		private static readonly Dictionary<string, IPromise<AssetBundle>> ASSET_BUNDLE_PROMISES = new Dictionary<string, IPromise<AssetBundle>>();

		private static readonly Dictionary<string, AssetBundle> ASSET_BUNDLES = new Dictionary<string, AssetBundle>();
		/// <summary>
		/// For each key, the id of the bundle last cached. Persisted under ASSET_VERSIONS_CACHE_KEY
		/// and compared with the URL id to decide whether to download.
		/// </summary>
		private static readonly Dictionary<string, string> ASSET_BUNDLE_VERSIONS = new Dictionary<string, string>();

		/// <summary>
		/// FIFO of queued sprite downloads, where the head is the one currently running.
		/// </summary>
		private static readonly List<Func<IPromise<Sprite>>> DOWNLOAD_POOL = new List<Func<IPromise<Sprite>>>();



		private static bool _initialized = false;
		/// <summary>
		/// Runs once per process, refilling the version map from DataCache on the first asset
		/// bundle request.
		/// </summary>
		private static void Init()
		{
			if (_initialized) return;
			_initialized = true;
			ASSET_BUNDLE_VERSIONS.Clear();
			JSONObject cachedVersions = DataCache.GetJSONObject(ASSET_VERSIONS_CACHE_KEY);
			if (cachedVersions != null)
			{
				foreach (string key in cachedVersions.Keys)
				{
					ASSET_BUNDLE_VERSIONS.Add(key, cachedVersions[key]);
				}
			}
		}
	}
}
