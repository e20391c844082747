/*
 * Builds a UnityWebRequest, sends it at once and lets a coroutine yield on it until the transfer
 * ends. GET requests go out as given. POST bodies become JSON text and go out as UTF-8 with a JSON
 * content type. Once the request is done, the first read of Result or Error sorts the answer by
 * status code and body shape, so exactly one of the two is set.
 */
using System.Collections.Generic;
using System.Text;
using IXBERO.Cloud.Boomlagoon.JSON;
using IXBERO.Cloud.Extensions;
using UnityEngine;
using UnityEngine.Networking;

namespace IXBERO.Cloud
{
    /// <summary>
    /// Yieldable JSON call to a cloud service. The build version and game id, when given, travel
    /// as the "build" and "gameId" headers. The answer is read once, on the first read of Result
    /// or Error after the request finishes.
    /// </summary>
    public class ApiRequest : CustomYieldInstruction
    {
        public class ApiResponse
        {
            public JSONValue Data { get; set; }
        }

        private readonly UnityWebRequest _request;
        private ApiResponse _result;
        private ApiError _error;
        private bool _resultsProcessed;

        /// <summary>
        /// Reading either property before the request is done returns null without marking anything
        /// processed, so a later read still fills it in.
        /// </summary>
        public ApiResponse Result { get { ProcessResults(); return _result; } }
        public ApiError Error { get { ProcessResults(); return _error; } }

        /// <summary>
        /// A coroutine that yields this object resumes once UnityWebRequest reports done, which
        /// happens on network failure as well as on success.
        /// </summary>
        public override bool keepWaiting
        {
            get { return !_request.isDone; }
        }

        public static ApiRequest Get(string url)
        {
            return Get(url, null, null);
        }

        public static ApiRequest Get(string url, string build, string gameId)
        {
            return new ApiRequest(UnityWebRequest.Get(url), build, gameId);
        }

        public static ApiRequest Post(string url, JSONValue body, string build, string gameId)
        {
            return Send(url, body.ToString(), build, gameId);
        }

        public static ApiRequest Post(string url, JSONObject body, string build, string gameId)
        {
            return Post(url, new JSONValue(body), build, gameId);
        }

        public static ApiRequest Post(string url, Dictionary<string, object> body)
        {
            return Post(url, body, null, null);
        }

        public static ApiRequest Post(string url, Dictionary<string, object> body, string build, string gameId)
        {
            return Send(url, Json.Encode(body), build, gameId);
        }

        private static ApiRequest Send(string url, string json, string build, string gameId)
        {
            // A null JSON string is sent as an empty body instead of being passed to GetBytes.
            var request = new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(json ?? "")));
            request.SetRequestHeader("Content-Type", "application/json");
            return new ApiRequest(request, build, gameId);
        }

        private ApiRequest(UnityWebRequest request, string build, string gameId)
        {
            _request = request;
            // Headers must be set here, before SendWebRequest, because UnityWebRequest no longer
            // accepts header changes once the request has been sent.
            if (build != null)
            {
                _request.SetRequestHeader("build", build);
            }
            if (gameId != null)
            {
                _request.SetRequestHeader("gameId", gameId);
            }
            // Sending in the constructor means every factory method hands back a request that is
            // already in flight.
            _request.SendWebRequest();
        }

        private void ProcessResults()
        {
            // Until the transfer finishes there is nothing to sort. After the first full pass, the
            // stored result or error is kept as it is.
            if (!_request.isDone || _resultsProcessed)
            {
                return;
            }
            _resultsProcessed = true;

            var status = _request.responseCode;
            var text = _request.downloadHandler.text;
            var success = false;
            // The body is decoded only when an HTTP response code came back at all.
            var response = status > 0 ? Json.Decode(text, ref success) : null;
            var dictResponse = response as Dictionary<string, object>;

            if (status <= 0)
            {
                // A failure before any response leaves the code at or below zero, and this is
                // reported as NoInternet with the request's own error text.
                _error = new ApiError { Error = _request.error ?? "unknown error", NoInternet = true };
            }
            else if (200 <= status && status < 300 && success)
            {
                // A 2xx status counts as success only if the body decoded. For example, a 200 with
                // a malformed body falls through to the last branch, which reports a ServerError
                // with status 200 and the raw text.
                _result = new ApiResponse { Data = JSONValue.FromObject(response) };
            }
            else if (dictResponse != null && dictResponse.ContainsKey("code") && dictResponse.ContainsKey("message") && dictResponse.ContainsKey("error"))
            {
                // Status here comes from the body's code field, not from the HTTP status of the
                // response.
                _error = new ApiError { Status = dictResponse.GetLong("code"), Error = dictResponse.GetString("message"), ErrorCode = (int)dictResponse.GetLong("error") };
            }
            else
            {
                // Anything else lands here, including a 2xx with an unreadable body and an error
                // body missing one of the three keys. It keeps the HTTP status and the raw text,
                // or a fixed message when the body is empty.
                _error = new ApiError { Status = status, Error = !string.IsNullOrEmpty(text) ? text : "server returned nothing", ServerError = true };
            }
        }
    }
}
