/*
 * Keeps a queue of APIRequest objects that is persisted in DataCache under one key, so it is
 * reloaded by the next RequestsPool. AddRequest appends a request and re-caches the list. Flush
 * sends requests one at a time from the head through RequestHandler, removing each one after it is
 * handled. It then recurses until the list is empty.
 */
using System.Collections.Generic;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.GamingCloud;
using RSG;

namespace AlreNor.Services.DevTools.Request
{
    public class RequestsPool
    {
        private const string CACHE_KEY = "POOLED_REQUESTS";

        private readonly List<APIRequest> _pooledRequests;

        public RequestsPool()
        {
            // Starts from the cached list, or from an empty one when nothing is cached.
            _pooledRequests = DataCache.GetList<APIRequest>(CACHE_KEY) ?? new List<APIRequest>();
        }

        public void AddRequest(APIRequest request)
        {
            _pooledRequests.Add(request);
            DataCache.CacheList(CACHE_KEY, _pooledRequests, -1);
        }

        public IPromise<bool> Flush(bool isSDKInit = false)
        {
            if (_pooledRequests.Count == 0)
                return Promise<bool>.Resolved(true);

            var request = _pooledRequests[0];

            // Admin requests go through PostAsAdmin. Others go through Post, with
            // needSDKInitialized set to false while flushing during SDK init.
            IPromise<APIResponse> promise =
                request.UseAdmin
                ? RequestHandler.PostAsAdmin(request.Route, request.Parameters, request.UseAppSlug)
                : RequestHandler.Post(request.Route, request.Parameters, !isSDKInit);

            return promise.Catch(error =>
            {
                var alreNorError = error as AlreNorError;
                var answerRecordedErrors = new List<ERROR_STATUS>
                {
                    ERROR_STATUS.ALREADY_OPERATED, ERROR_STATUS.UNGIVEN_X, ERROR_STATUS.USER_NOT_FOUND,
                    ERROR_STATUS.WRONG_TOKEN,
                    ERROR_STATUS.NOT_LOGGED_IN
                };
                // These codes count as handled, so the request is dropped as if it had succeeded.
                // Any other error rejects the flush and leaves the request at the head of the
                // cached list.
                if (alreNorError != null && answerRecordedErrors.Contains(alreNorError.Code))
                    return Promise<APIResponse>.Resolved(null);
                return Promise<APIResponse>.Rejected(error);
            }).Then(response =>
            {
                // The request is removed and the cache is rewritten before the recursion, so a
                // later failure does not resend it.
                _pooledRequests.RemoveAt(0);
                DataCache.CacheList(CACHE_KEY, _pooledRequests, -1);
                return Flush(isSDKInit);
            });
        }
    }
}
