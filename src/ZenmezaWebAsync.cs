/*
 * Runs blocking-free HTTP GET, PUT and POST calls from Unity coroutines and reports the outcome
 * through public fields instead of return values. Each request method resets the status flags,
 * builds a System.Net.WebRequest, then steps through GetResponse, which starts BeginGetResponse,
 * registers a thread-pool wait that aborts the request after TIMEOUT seconds, and polls once per
 * second until RespCallback has stored the response or the error. The body ends up trimmed in
 * resultStr, the error text in requestState.errorMessage, and the outcome in the isURL flags.
 * Callers read these fields after the coroutine ends, and any new request on the same instance
 * resets them.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Collections;
using System.Threading;
using System.Collections.Generic;

using UnityEngine;

public class ZenmezaWebAsync {
	public string resultStr = string.Empty;
	/// <summary>
	/// In seconds: GetURL_UsingWWW makes up to 10 one-second checks, and GetResponse waits 10 *
	/// 1000 = 10000 ms before aborting, separate from the 5000 ms Timeout set on each request.
	/// </summary>
	private const int TIMEOUT = 10;
	/// <summary>
	/// At 0 all Debug.Log tracing is off, while Debug.LogError and LogWarning calls still run.
	/// </summary>
	private int debugLevel = 0;
	
	/// <summary>
	/// GetResponse sets this false at its start and true at its end, whether the request succeeded
	/// or failed, so it marks completion, not success.
	/// </summary>
	public bool isResponseCompleted = false;
	public ZenmezaRequestState requestState = null;

	public bool isURLcompletedWithError = false;
	public bool isURLcheckingCompleted = false;
	public bool isURLmissing = false;
	
	public string userSessionToken = null;
	public string apiSessionToken = null;
	
	public string appKey = null;

	/// <summary>
	/// Only tests whether the URL exists, so it sends no headers, and it never sets
	/// isURLcompletedWithError; errors other than a missing URL are logged and leave isURLmissing
	/// false.
	/// </summary>
	public IEnumerator CheckForMissingURL(string url) {
		isURLcheckingCompleted = false;
		isURLmissing = false;
		
		if (debugLevel > 0) Debug.Log("WebAsync: CheckForMissingURL: " + url);
		
		Uri httpSite = new Uri(url);
		WebRequest webRequest = WebRequest.Create(httpSite);
		webRequest.Timeout = 5000; // 5-second timeout
		
		requestState = null;
		IEnumerator responseEnumerator = GetResponse(webRequest);
		// Stepping GetResponse by hand passes its WaitForSeconds yields up to Unity, so the whole
		// wait happens inside this coroutine.
		while (responseEnumerator.MoveNext()) {
			yield return responseEnumerator.Current;
		}
		
		// GetResponse has already set isResponseCompleted by the time the loop above ends, so this
		// normally exits at once.
		while (!isResponseCompleted) {
			yield return null;
		}
		
		if (requestState.errorMessage != null) {
			// The status is found by text: "404" must appear in the WebException message, and
			// "NameResolutionFailure" matches a failed DNS lookup.
			if ( requestState.errorMessage.Contains("404") || requestState.errorMessage.Contains("NameResolutionFailure") ) {
				isURLmissing = true;
			} else {
				Debug.LogError("[WebAsync] Error trying to verify if URL '" + url + "' exists: " + requestState.errorMessage);
			}
		}
		
		isURLcheckingCompleted = true;	
	}
	
	/// <summary>
	/// Polls the Unity WWW once per second for at most TIMEOUT checks, about 10 seconds, and sends
	/// no headers.
	/// </summary>
	public IEnumerator GetURL_UsingWWW(string url) {
		isURLcheckingCompleted = false;
		isURLmissing = false;
		isURLcompletedWithError = false;
		
		WWW www = new WWW( url );
		
		int timeoutCount = 0;
		while( (!www.isDone) && (timeoutCount < TIMEOUT) ) {
			
			if (debugLevel > 0) Debug.Log("ZenmezaWebAsync: GetURL_UsingWWW " + url + " waiting : " + timeoutCount);
			
			yield return new WaitForSeconds( 1 );
			++timeoutCount;
		}
		
		
		// On timeout only isURLcompletedWithError is set and the coroutine ends, with
		// isURLcheckingCompleted still false.
		if(!www.isDone) {
			Debug.LogWarning("ZenmezaWebAsync: GetURL_UsingWWW: www timeout!");
			www.Dispose();
			isURLcompletedWithError = true;
			yield break;
		}
		
		try {
			resultStr = www.text;
		} catch(Exception e) {
			Debug.LogError("WebAsync: GetURL_UsingWWW: error: " + e.ToString());
			isURLcompletedWithError = true;
		}
		www.Dispose();
		
		
		isURLcheckingCompleted = true;	
	}
	
	public IEnumerator GetURL(string url) {
		// Runs the request as its own coroutine on the shared instance and then yields true as a
		// final value.
		yield return Zenmeza.instance.StartCoroutine( GetURL_UsingWebRequest(url) );
		yield return true;
	}
	
	public IEnumerator GetURL_UsingWebRequest(string url) {
		isURLcheckingCompleted = false;
		isURLmissing = false;
		isURLcompletedWithError = false;
		
		if (debugLevel > 0) Debug.Log("WebAsync: GetURL: " + url);
		
		Uri httpSite = new Uri(url);
		System.Net.WebRequest webRequest = System.Net.WebRequest.Create(httpSite);
		webRequest.Timeout = 5000; // 5-second timeout

		// The app key is sent with every request, and the user session token only when one is set.
		webRequest.Headers["X-Zenmeza-App-Secret"] = appKey;
		if (userSessionToken != null) webRequest.Headers["X-Zenmeza-User-Session-Token"] = userSessionToken;
		
		
		if (debugLevel > 0) Debug.Log("WebAsync: GetURL:  HttpHeaders are " + string.Join(", ", webRequest.Headers.AllKeys));
		
		requestState = null;
		IEnumerator responseEnumerator = GetResponse(webRequest);
		while (responseEnumerator.MoveNext()) {
			yield return responseEnumerator.Current;
		}
		
		while (!isResponseCompleted) {
			if (debugLevel > 0) Debug.Log("WebAsync: GetURL: waiting...");
			yield return new WaitForSeconds(1);
		}
		
		// Unlike CheckForMissingURL, every error also sets isURLcompletedWithError, so a missing
		// URL sets both flags.
		if (requestState.errorMessage != null) {
			if ( requestState.errorMessage.Contains("404") || requestState.errorMessage.Contains("NameResolutionFailure") ) {
				isURLmissing = true;
			} else {
				Debug.LogError("[WebAsync] Error trying to verify if URL '" + url + "' exists: " + requestState.errorMessage);
			}
			
			isURLcompletedWithError = true;
		}
		
		isURLcheckingCompleted = true;	
	}
	
	public IEnumerator PutURL(string url, string Parameters) {
		yield return Zenmeza.instance.StartCoroutine( PutURL_UsingWebRequest(url, Parameters) );
		yield return true;
	}
	
	public IEnumerator PutURL_UsingWebRequest(string url, string Parameters) {
		isURLcheckingCompleted = false;
		isURLmissing = false;
		isURLcompletedWithError = false;
		
		if (debugLevel > 0) Debug.Log("WebAsync: PutURL: " + url);
		
		Uri httpSite = new Uri(url);
		WebRequest webRequest = WebRequest.Create(httpSite);
		webRequest.Timeout = 5000; // 5-second timeout
		webRequest.ContentType = "application/x-www-form-urlencoded";
		webRequest.Method = "PUT";

		webRequest.Headers["X-Zenmeza-App-Secret"] = appKey;
		if (userSessionToken != null) webRequest.Headers["X-Zenmeza-User-Session-Token"] = userSessionToken;
		
		
		if (debugLevel > 0) Debug.Log("WebAsync: PutURL:  HttpHeaders are " + string.Join(", ", webRequest.Headers.AllKeys));
		
		// ASCII encoding turns each non-ASCII character into a single '?' byte, and ContentLength
		// must be set from these bytes before GetRequestStream is opened.
		byte[] bytes = Encoding.ASCII.GetBytes(Parameters);
		webRequest.ContentLength = bytes.Length;
		// GetRequestStream blocks, so connecting and writing the body happen on the calling thread
		// before the async response wait starts.
		System.IO.Stream os = webRequest.GetRequestStream();
		os.Write(bytes, 0, bytes.Length); //Push it out there
		os.Close();
		
		requestState = null;
		IEnumerator responseEnumerator = GetResponse(webRequest);
		while (responseEnumerator.MoveNext()) {
			yield return responseEnumerator.Current;
		}
		
		while (!isResponseCompleted) {
			if (debugLevel > 0) Debug.Log("WebAsync: PutURL: waiting...");
			yield return new WaitForSeconds(1);
		}
		
		if (requestState.errorMessage != null) {
			if ( requestState.errorMessage.Contains("404") || requestState.errorMessage.Contains("NameResolutionFailure") ) {
				isURLmissing = true;
			} else {
				Debug.LogError("[WebAsync] Error: " + requestState.errorMessage);
			}
			
			isURLcompletedWithError = true;
		}
		
		isURLcheckingCompleted = true;	
	}
	
	public IEnumerator PostURL(string url, string Parameters) {
		yield return Zenmeza.instance.StartCoroutine( PostURL_UsingWebRequest(url, Parameters) );
		yield return true;
	}
	
	/// <summary>
	/// Same flow as PutURL_UsingWebRequest, but this is the only method that also sends the API
	/// session token.
	/// </summary>
	public IEnumerator PostURL_UsingWebRequest(string url, string Parameters) {
		isURLcheckingCompleted = false;
		isURLmissing = false;
		isURLcompletedWithError = false;
		
		if (debugLevel > 0) Debug.Log("WebAsync: PostURL: " + url + " params: " + Parameters);
		
		Uri httpSite = new Uri(url);
		WebRequest webRequest = WebRequest.Create(httpSite);
		webRequest.Timeout = 5000; // 5-second timeout
		webRequest.ContentType = "application/x-www-form-urlencoded";
		webRequest.Method = "POST";
		
		
		
		webRequest.Headers["X-Zenmeza-App-Secret"] = appKey;
		if (apiSessionToken != null) webRequest.Headers["X-Zenmeza-API-Session-Token"] = apiSessionToken;
		if (userSessionToken != null) webRequest.Headers["X-Zenmeza-User-Session-Token"] = userSessionToken;
		
		if (debugLevel > 0) Debug.Log("WebAsync: PostURL: HttpHeaders are " + string.Join(", ", webRequest.Headers.AllKeys));
		
		byte[] bytes = Encoding.ASCII.GetBytes(Parameters);
		webRequest.ContentLength = bytes.Length;
		System.IO.Stream os = webRequest.GetRequestStream();
		os.Write(bytes, 0, bytes.Length); //Push it out there
		os.Close();
		
		requestState = null;
		IEnumerator responseEnumerator = GetResponse(webRequest);
		while (responseEnumerator.MoveNext()) {
			yield return responseEnumerator.Current;
		}
		
		while (!isResponseCompleted) {
			if (debugLevel > 0) Debug.Log("WebAsync: PostURL: waiting...");
			yield return new WaitForSeconds(1);
		}
		
		
		if (requestState.errorMessage != null) {
			if ( requestState.errorMessage.Contains("404") || requestState.errorMessage.Contains("NameResolutionFailure") ) {
				isURLmissing = true;
			} else {
				Debug.LogError("[WebAsync] Error: " + requestState.errorMessage);
			}
			
			isURLcompletedWithError = true;
		}
		
		isURLcheckingCompleted = true;	
	}
				
	/// <summary>
	/// Shared by all WebRequest-based methods: it creates a fresh requestState, waits for
	/// RespCallback, then reads the body into resultStr and closes the response.
	/// </summary>
	public IEnumerator GetResponse(WebRequest webRequest) {
		if (debugLevel > 0) Debug.Log("WebAsync: GetResponse: " + webRequest.RequestUri.OriginalString );
		
		isResponseCompleted = false;
		
		// Set before BeginGetResponse because RespCallback reads the request and writes its
		// results through this field, not through the async state.
		requestState = new ZenmezaRequestState();
		requestState.webRequest = webRequest;
		
		IAsyncResult result = webRequest.BeginGetResponse(new AsyncCallback(RespCallback), requestState);
		// With executeOnlyOnce true, ScanTimeoutCallback runs once: with timedOut true after 10000
		// ms if the request is still pending, which aborts it so EndGetResponse throws and an
		// error is stored.
		RegisteredWaitHandle waitHandle = ThreadPool.RegisterWaitForSingleObject(result.AsyncWaitHandle, new WaitOrTimerCallback(ScanTimeoutCallback), requestState, (TIMEOUT*1000), true);

		// The callback stores the response (or the error) just after the request completes, then sets isStored.
		while (!result.IsCompleted || !requestState.isStored) {
			if (debugLevel > 0) Debug.Log("WebAsync: GetResponse: waiting...");
			yield return new WaitForSeconds(1);
		}
		// Drops the timeout registration once a result is stored, so a late timeout cannot abort
		// this request.
		waitHandle.Unregister(null);
		
		if (debugLevel > 0) Debug.Log("WebAsync: GetResponse: asyncResult complete");
		
		if (requestState != null) {
			
			if (requestState.errorMessage != null) {
				if (debugLevel > 0) Debug.Log("[WebAsync] Error message while getting response from request '" + webRequest.RequestUri.ToString() + "': " + requestState.errorMessage);
			}
			
			// On an HTTP error status RespCallback keeps ex.Response, so the server's error body
			// is still read into resultStr; when there is no response, resultStr keeps its
			// previous value.
			if (requestState.webResponse == null) {
				if (debugLevel > 0) Debug.Log("webResponse is null!");
			} else if (requestState.webResponse.GetResponseStream() == null) {
				if (debugLevel > 0) Debug.Log("webResponse GetResponseStream is null!");
			} else {
				StreamReader sr = new StreamReader(requestState.webResponse.GetResponseStream());
				resultStr = sr.ReadToEnd().Trim();
				sr.Close();
			}
			// Closing the response frees the connection, including for error responses.
			if (requestState.webResponse != null) requestState.webResponse.Close();
			
		}
		
		isResponseCompleted = true;
	}

	/// <summary>
	/// Runs on a thread-pool thread when the request ends; isStored is set last so the polling loop
	/// sees the response and error before it moves on.
	/// </summary>
	private void RespCallback(IAsyncResult asyncResult) {
		if (debugLevel > 0) Debug.Log("WebAsync: RespCallback: asyncResult complete");
		
		WebRequest webRequest = requestState.webRequest;

		try {
			requestState.webResponse = webRequest.EndGetResponse( asyncResult );
		} catch (WebException ex) {
			// ex.Response is null for failures with no HTTP reply, such as DNS errors or an abort,
			// so webResponse stays null and only errorMessage is set.
			HttpWebResponse httpResponse = ex.Response as HttpWebResponse;
			if (httpResponse != null) Debug.LogError("WebAsync: RespCallback: statusCode: " + httpResponse.StatusCode + " statusDescription: " + httpResponse.StatusDescription);
			
			requestState.webResponse = httpResponse;
			requestState.errorMessage = "WebAsync: RespCallback: " + ex.Message;
		}
		requestState.isStored = true;
	}
	
	/// <summary>
	/// When timedOut is true, state is the request state passed at registration and its request is
	/// aborted.
	/// </summary>
	private void ScanTimeoutCallback(object state, bool timedOut)  {
		if (timedOut) {
			if (debugLevel > 0) Debug.Log("WebAsync: ScanTimeoutCallback: timed out");
			ZenmezaRequestState requestState = state as ZenmezaRequestState;
			
			if (requestState != null) {
				requestState.webRequest.Abort();
			}
		} else {
			if (debugLevel > 0) Debug.Log("WebAsync: ScanTimeoutCallback: unregister");
			RegisteredWaitHandle rwh = state as RegisteredWaitHandle;
			
			if (rwh != null) {
				rwh.Unregister(null);
			}
		}
	}

}
