/*
 * Wraps BestHTTP requests for a game client: each instance holds one current HTTPRequest and one
 * set of callbacks, so a new call on the same instance replaces both. Send and SendRawData build
 * the URL from the base URL, set shared headers, encrypt parameters through EncryptDecipherTool
 * and route the reply to OnRequestFinished, which URL-decodes and deciphers the text before the
 * caller's callback runs. RequestContentSize sends a HEAD request for a length, and DownloadFile
 * streams a body that ProcessFragments appends to disk while OnDownloadingCallback reports
 * progress and completion. Static fields hold process-wide settings: the base URL, test-server
 * flags kept in PlayerPrefs and optional native headers.
 */
using UnityEngine;
using System.Collections.Generic;
using BestHTTP;
using SimpleJSON;
using System;
using System.Web;
using System.IO;

public class APIRequest
{
	/// <summary>
	/// Base URL that Create uses when none is given; the request methods append relative paths to
	/// it.
	/// </summary>
	public static string kAPIBaseUrl = "https://api.example/az_baiwandati/";

    public static bool bUseHttpDNS = true;
    public static bool bUseIPUrlMode = false;
	/// <summary>
	/// Set by setTestUrlPersistent and initTestUrlConfig, and read by Create when it picks a base
	/// URL.
	/// </summary>
	public static bool bUseTestServer = false;
    /// <summary>
    /// PlayerPrefs key for the saved test URL; initTestUrlConfig restores the test flag only when a
    /// non-empty string is stored under it.
    /// </summary>
    const string kTestUrlKey = "Persistent_Test_Url";

	public const HTTPMethods kHttpMethodDELETE = HTTPMethods.Delete;
	public const HTTPMethods kHttpMethodPUT = HTTPMethods.Put;	
	public const HTTPMethods kHttpMethodPOST = HTTPMethods.Post;
	public const HTTPMethods kHttpMethodHEAD = HTTPMethods.Head;
	public const HTTPMethods kHttpMethodGET = HTTPMethods.Get;
	public const HTTPMethods kHttpMethodPATCH = HTTPMethods.Patch;

	/// <summary>
	/// On success responseText is the decoded body; on failure it is a description such as "Time
	/// Out!" or the request state name.
	/// </summary>
	public delegate void APIResponseCallback(APIRequest apiRequest, bool isSuccess, string responseText);
	private APIResponseCallback onResponseCallback;

	public delegate void APIDownloadProgressCallback(APIRequest apiRequest, float progress);
	private APIDownloadProgressCallback onDownloadProgressCallback;

	/// <summary>
	/// On failure savePath carries a message instead of a path, and code is -1 when no response
	/// arrived.
	/// </summary>
	public delegate void APIDownloadCompleteCallback(APIRequest apiRequest, bool isSuccess, int code, string savePath);
	private APIDownloadCompleteCallback onDownloadCompleteCallback;

	/// <summary>
	/// When non-empty, _setRequestHeaders copies these headers onto every request; null or empty
	/// makes it send the os and version pair instead.
	/// </summary>
	public static Dictionary<string, string> nativeHeadersDict = null;

	/// <summary>
	/// The most recent request made by this instance; url and Cancel act on it.
	/// </summary>
	private HTTPRequest request;

    const string kUseTestUrlKey = "use_test_url";

	/// <summary>
	/// The URL is saved only when it is non-empty; with a null or empty url only the flag is
	/// stored, so an earlier saved URL stays in place.
	/// </summary>
	public static void setTestUrlPersistent(string url, bool bUseTest)
    {
        if (!string.IsNullOrEmpty(url))
        {
			PlayerPrefs.SetString(kTestUrlKey, url);	
			PlayerPrefs.SetInt(kUseTestUrlKey, bUseTest ? 1 : 0);
			APIRequest.bUseTestServer = bUseTest;
		}
        else
        {
			APIRequest.bUseTestServer = bUseTest;
			PlayerPrefs.SetInt(kUseTestUrlKey, bUseTest ? 1 : 0);
		}
    }

	/// <summary>
	/// Returns early if the test server is already on; otherwise the saved flag is restored only
	/// when a test URL was saved, so a flag saved on its own is ignored.
	/// </summary>
	public static void initTestUrlConfig()
	{
        if (APIRequest.bUseTestServer)
            return;

		if (!string.IsNullOrEmpty(PlayerPrefs.GetString(kTestUrlKey)))
		{
			bUseTestServer = PlayerPrefs.GetInt(kUseTestUrlKey) > 0;
		}
	}

	/// <summary>
	/// Empty until this instance has created a request.
	/// </summary>
	public string url
	{
		get
		{
			if (request != null)
			{
				return request.Uri.AbsoluteUri;
			}
			return "";
		}
	}

	private string _baseURL;
	public APIRequest(string baseURL)
	{
		_baseURL = baseURL;
	}

	private static string shareChannel = null;

	/// <summary>
	/// A null or empty baseURL resolves to kAPIBaseUrl in every branch; any other value is used as
	/// given.
	/// </summary>
	public static  APIRequest Create(string baseURL = "")
    {
        if (baseURL == null || baseURL == "")
        {
			baseURL = kAPIBaseUrl;
			if (bUseIPUrlMode)
			{
				baseURL = kAPIBaseUrl;
			}
            else if (bUseTestServer)
            {
				baseURL = kAPIBaseUrl;
            }
        }
		return new APIRequest(baseURL);
	}

	/// <summary>
	/// Once this is null, later requests get the fallback os and version headers.
	/// </summary>
	public static void resetNativeHeaders()
	{
		nativeHeadersDict = null;
		Debug.Log("resetNativeHeaders ");
	}

	/// <summary>
	/// Every native header except User-Agent is copied. The fallback pair is used only when the
	/// dictionary is null or has no keys, never together with it.
	/// </summary>
	private void _setRequestHeaders(HTTPRequest request)
	{
		if (APIRequest.nativeHeadersDict != null && APIRequest.nativeHeadersDict.Keys.Count > 0)
		{
			foreach (var item in APIRequest.nativeHeadersDict)
			{
				if (item.Key != "User-Agent")
				{
					request.SetHeader(item.Key, item.Value);
				}
			}
		}
		else
		{
			request.SetHeader("os", "andriod");
			request.SetHeader("version", ApplicationData.Instance.Version);
		}
	}

	/// <summary>
	/// Acts only on the last request started by this instance.
	/// </summary>
	public void Cancel()
	{
		request.Abort();
		request.Dispose();
	}

	/// <summary>
	/// Posts the UTF-8 bytes of rawData without encryption, unlike Send. There is no reachability
	/// check, and requestTimeOut is not applied here.
	/// </summary>
	public void SendRawData(string url, string rawData, APIResponseCallback callback)
	{
		onResponseCallback = callback;

		// Any URL that does not start with "http" is treated as relative, e.g. "user/info" becomes
		// _baseURL + "user/info".
		if (!url.StartsWith("http"))
		{
			url = _baseURL + url;
		}
		request = new HTTPRequest(new Uri(url), HTTPMethods.Post, OnRequestFinished);
		request.DisableCache = true;
		_setRequestHeaders(request);

		request.RawData = System.Text.Encoding.UTF8.GetBytes(rawData);

		string debugText = "Request " + request.MethodType.ToString() + " " + request.Uri.AbsoluteUri;
		debugText += " \n rawData: " + rawData;
		Debug.Log(string.Format("<color=#ffff00>{0}</color>", debugText));
		request.Send();
	}

	/// <summary>
	/// Value in seconds, applied only by Send. SetTimeOut returns this so it can be chained before
	/// Send.
	/// </summary>
	double requestTimeOut = 60f;
	public APIRequest SetTimeOut(double time)
	{
		requestTimeOut = time;
		return this;
	}

	/// <summary>
	/// For GET the encrypted parameter string goes into a single code query parameter; for other
	/// methods it is posted as a form field named data. In both cases it is URL-encoded after
	/// encryption.
	/// </summary>
	public APIRequest Send(HTTPMethods method, string url, Dictionary<string, string> paramsDict, APIResponseCallback callback, string uploadImagePath = null)
	{
		onResponseCallback = callback;
		if (!url.StartsWith("http"))
		{
			url = _baseURL + url;
		}
		if (paramsDict != null)
			Debug.Log(ParamsUrlFromDict(paramsDict));
		if (paramsDict != null && method == HTTPMethods.Get)
		{
			// Example: a dictionary with a="1" gives "?a=1", which is encrypted, URL-encoded and
			// appended as "?code=...".
			url += "?code=" + HttpUtility.UrlEncode(EncryptDecipherTool.Encrypt(ParamsUrlFromDict(paramsDict)));
		}

		// With no network the callback runs at once with isSuccess false and no request is
		// created, so request keeps its earlier value.
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			Debug.LogFormat("[{0}] NetworkReachability NotReachable ", url);
			if (onResponseCallback != null)
				onResponseCallback(this, false, "NetworkReachability NotReachable");
			return this;
		}

		request = new HTTPRequest(new Uri(url), method, OnRequestFinished);
		request.DisableCache = true;
		_setRequestHeaders(request);
		if (paramsDict != null && method != HTTPMethods.Get)
		{
			request.AddField("data", HttpUtility.UrlEncode(EncryptDecipherTool.Encrypt(ParamsUrlFromDict(paramsDict))));
		}
		// The file is attached only if the path exists; when it is missing the request is still
		// sent without it.
		if (!string.IsNullOrEmpty(uploadImagePath) && File.Exists(uploadImagePath))
		{
			request.AddBinaryData("avatar_file", File.ReadAllBytes(uploadImagePath), "avatar.jpg", "image/jpeg");
		}
		string debugText = "Request " + request.MethodType.ToString() + " " + request.Uri.AbsoluteUri;
		if (paramsDict != null && method != HTTPMethods.Get)
		{
			debugText += " params:[" + ParamsUrlFromDict(paramsDict) + "]";
		}
		Debug.Log(string.Format("<color=#ffff00>{0}</color>", debugText));
		// Uses the value given to SetTimeOut, or 60 seconds if none was set.
		request.Timeout = TimeSpan.FromSeconds(requestTimeOut);
		request.Send();
		return this;
	}

	/// <summary>
	/// Maps each request state to a text: the body when finished, the exception message on error,
	/// "Time Out!" on either timeout, and the state name otherwise. Only the Finished state can set
	/// isSuccess to true.
	/// </summary>
	private void OnRequestFinished(HTTPRequest request, HTTPResponse response)
	{
		int statusCode = 0;
		string responseText = "";
		bool isSuccess = false;
		if (request.State == HTTPRequestStates.Finished)
		{
			isSuccess = response.IsSuccess;
			responseText = response.DataAsText;
			statusCode = response.StatusCode;
		}
		else if (request.State == HTTPRequestStates.Error)
		{
			if (request.Exception != null)
			{
				responseText = request.Exception.Message;
			}
			else
			{
				responseText = "Error without Exception";
			}
		}
		else if (request.State == HTTPRequestStates.TimedOut || request.State == HTTPRequestStates.ConnectionTimedOut)
		{
			responseText = "Time Out!";
		}
		else
		{
			responseText = request.State.ToString();
		}
		// An empty text, e.g. a successful response with an empty body, reaches the callback as it
		// is, without decoding.
		if (string.IsNullOrEmpty(responseText))
		{
			if (onResponseCallback != null)
				onResponseCallback(this, isSuccess, responseText);
			return;
		}
		// Every non-empty text is URL-decoded and deciphered, including the error texts built
		// locally above.
		responseText = HttpUtility.UrlDecode(responseText);
		responseText = EncryptDecipherTool.Decipher(responseText);
		string debugText = "Response:  " + request.Uri.AbsoluteUri + "  " + responseText;
		Debug.Log(string.Format("<color=#34F91A>{0}</color>", debugText));
		if (isSuccess)
		{
			// Error code 40001 in a successful reply sends a RefreshLoginStatus event with the
			// message; the caller's callback still runs afterwards.
			JSONNode jsonMsg = JSON.Parse(responseText);
			if (jsonMsg != null && jsonMsg["error"] != null && jsonMsg ["error"].AsInt == 40001)
			{
				Debug.LogError (jsonMsg ["msg"]);
				MonoSingleton<EventManager>.Instance.Send ("RefreshLoginStatus", jsonMsg ["msg"]);
			}
		}
		if (onResponseCallback != null)
			onResponseCallback(this, isSuccess, responseText);
	}

	/// <summary>
	/// Builds "?k1=v1&amp;k2=v2" in dictionary enumeration order without escaping keys or values.
	/// The last character is removed, so {a:1,b:2} gives "?a=1&amp;b=2" and an empty dictionary
	/// gives "".
	/// </summary>
	public static string ParamsUrlFromDict(Dictionary<string, string> dict)
	{
		string url = "?";
		foreach (var item in dict)
		{
			url += item.Key + "=" + item.Value + "&";
		}
		url = url.Remove(url.Length - 1);
		return url;
	}

	/// <summary>
	/// -1 marks a length not yet known; it is set from the first streamed response header and reset
	/// by each DownloadFile.
	/// </summary>
	int downloadContentLength = -1;
	/// <summary>
	/// Sends a HEAD request and reports Content-Length as a decimal string. A missing header
	/// reports "0" with the response's success flag, and a failed request reports false and "0".
	/// </summary>
	public void RequestContentSize(string url, MonoBehaviour mono, APIResponseCallback callback)
	{
		onResponseCallback = callback;
		if (!url.StartsWith("http"))
		{
			url = _baseURL + url;
		}

		this.request = new HTTPRequest(new Uri (url), HTTPMethods.Head, (HTTPRequest request, HTTPResponse response) => {
			if (response != null && request.State == HTTPRequestStates.Finished)
			{
				var contentLength = response.GetFirstHeaderValue("content-length");
				int length = 0;
				if (!string.IsNullOrEmpty(contentLength))
				{
					length = int.Parse(contentLength);
					Debug.LogFormat("RequestContentSize [{0}] {1} , Content-Length = {2}", response.StatusCode, request.Uri.AbsoluteUri, length);
				}

				if (onResponseCallback != null)
					onResponseCallback(this, response.IsSuccess, length.ToString());
			}
			else
			{
				if (onResponseCallback != null)
					onResponseCallback(this, false, "0");
			}
			// Disposed only after the callback has run.
			request.Dispose();
		});
		this.request.Send();
	}

	/// <summary>
	/// File that ProcessFragments writes to; it is also passed to the completion callback on
	/// success.
	/// </summary>
	string downloadSavePath;
	/// <summary>
	/// Fragments are appended to savePath, so any earlier partial file would be extended; an
	/// existing .tmp file, or with forceDownload any existing file, is deleted first for that reason.
	/// </summary>
	public void DownloadFile(string url, string savePath, APIDownloadProgressCallback progressCallback, APIDownloadCompleteCallback completeCallback, bool forceDownload = false)
	{
		// The counters are reset before any early return, so progress from an earlier download on
		// this instance is not carried over.
		downloadSavePath = savePath;
		downloadedLength = 0;
		downloadContentLength = -1;
		onDownloadProgressCallback = progressCallback;
		onDownloadCompleteCallback = completeCallback;
		if (!url.StartsWith("http"))
		{
			url = _baseURL + url;
		}
		if (!forceDownload)
		{
			if (File.Exists(savePath))
			{
				Debug.Log("DownloadFile exists " + savePath);
				// A leftover .tmp file is deleted and downloaded again. An existing file without
				// .tmp counts as done: completion is reported at once with code 200 and no request
				// is sent.
				if (savePath.EndsWith(".tmp"))
				{
					File.Delete(savePath);
					Debug.Log("Delete exists File " + savePath);
				}
				else
				{
					if (onDownloadCompleteCallback != null)
						onDownloadCompleteCallback(this, true, 200, savePath);
					return;
				}
			}
			else if(savePath.EndsWith(".tmp") && File.Exists(savePath.Replace(".tmp", "")))
			{
				if (onDownloadCompleteCallback != null)
					onDownloadCompleteCallback(this, true, 200, savePath.Replace(".tmp", ""));
				return;
			}
		}
		else if (File.Exists(savePath))
		{
			File.Delete(savePath);
		}
		request = new HTTPRequest(new Uri(url), OnDownloadingCallback);
		request.UseStreaming = true;
		// Asks for streamed fragments of 512 * 1024 = 524288 bytes.
		request.StreamFragmentSize = 512 * 1024;
		request.DisableCache = true;
		Debug.Log("DownloadFile " + request.Uri.AbsoluteUri + " to " + savePath);
		request.Send();
	}

	/// <summary>
	/// Running byte total written by ProcessFragments; the progress ratio divides it by
	/// downloadContentLength.
	/// </summary>
	int downloadedLength = 0;
	float downloadProgress;

	/// <summary>
	/// Called repeatedly while the state is Processing and once at the end; fragments that arrive
	/// with the final call are written before completion is reported.
	/// </summary>
	void OnDownloadingCallback(HTTPRequest request, HTTPResponse response)
	{
		if (request.State == HTTPRequestStates.Processing)
		{
			if (downloadContentLength == -1)
			{
				var contentLength = response.GetFirstHeaderValue("content-length");
				if (!string.IsNullOrEmpty(contentLength))
				{
					downloadContentLength = int.Parse(contentLength);
					Debug.Log("GetFirstHeaderValue content-length = " + downloadContentLength);
				}
			}
			ProcessFragments(response.GetStreamedFragments());
			// Example: 1048576 bytes written of a 4194304-byte length gives 0.25.
			downloadProgress = (float)downloadedLength / downloadContentLength;
			if (onDownloadProgressCallback != null)
				onDownloadProgressCallback(this, downloadProgress);
		}
		else if (request.State == HTTPRequestStates.Finished)
		{
			// A finished but unsuccessful response reports a failed completion with its status code.
			if (response.IsSuccess)
			{
				ProcessFragments(response.GetStreamedFragments());
				if (response.IsStreamingFinished)
				{
					if (onDownloadProgressCallback != null)
						onDownloadProgressCallback(this, 1f);

					Debug.LogFormat("Download Complete [{0}] {1} to {2} , data = {3} bytes", response.StatusCode, request.Uri.AbsoluteUri, downloadSavePath, downloadedLength);
					if (onDownloadCompleteCallback != null)
						onDownloadCompleteCallback(this, true, response.StatusCode, downloadSavePath);
				}
				else
				{
					if (onDownloadCompleteCallback != null)
						onDownloadCompleteCallback(this, false, response.StatusCode, "Finished but Is not StreamingFinished");
				}
			}
			else
			{
				if (onDownloadCompleteCallback != null)
					onDownloadCompleteCallback(this, false, response.StatusCode, "Finished but Is not Success");
			}
		}
		else
		{
			// Any other state, such as a timeout or abort, completes with code -1 and the state
			// name, with the exception message added for Error.
			string msg = request.State.ToString();
			if (request.State == HTTPRequestStates.Error && request.Exception != null)
			{
				msg += ":" + request.Exception.Message;
			}
			if (onDownloadCompleteCallback != null)
				onDownloadCompleteCallback(this, false, -1, msg);
		}
	}

	/// <summary>
	/// Opens the file in Append mode for each batch and closes it afterwards, so bytes build up
	/// across callbacks; a missing file is created.
	/// </summary>
	void ProcessFragments(List<byte[]> fragments)
	{
		if (fragments != null && fragments.Count > 0)
		{
			using (FileStream fs = new FileStream(downloadSavePath, FileMode.Append))
			{
				for (int i = 0; i < fragments.Count; ++i)
				{
					fs.Write(fragments[i], 0, fragments[i].Length);
					downloadedLength += fragments[i].Length;
				}
			}
		}
	}
}
