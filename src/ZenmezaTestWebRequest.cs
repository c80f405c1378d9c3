/*
 * On Start, stores this component as the static instance and sends one POST and one GET to
 * serverApiUrl, logging the result of each. The static helpers start coroutines on instance, so
 * they work only once Start has run. Each coroutine makes a ZenmezaWebAsync, waits for its request
 * coroutine, then reads isResponseCompleted and resultStr. The two requests are started one after
 * the other without waiting, so they run side by side. ZenmezaRequestState is a plain holder for
 * one request, its response and an error message.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Net;

public class ZenmezaTestWebRequest : MonoBehaviour {

    public static ZenmezaTestWebRequest instance;

    private static int debugLevel = 1;

    public static string serverApiUrl = "https://192.168.11.105:8000/";
    
	// Use this for initialization
	void Start () {
        Debug.Log("ZenmezaTestWebRequest: Start");
        instance = this;
        
        // Sends the location string inside a JSON body: "-1.0, -1.0" becomes {"latlng": "-1.0,
        // -1.0"}.
        PostTest("-1.0, -1.0");
        GetTest ();
	}

	// Update is called once per frame
	void Update () {
	    
	}
    
    public static void PostTest(string inputLocation) {
        instance.StartCoroutine(Coroutine_PostTest(inputLocation));
    }
    
    private static IEnumerator Coroutine_PostTest(string inputLocation)
    {
        if (debugLevel > 0) {
            Debug.Log("Coroutine PostTest: start");   
        }
        
        ZenmezaWebAsync webAsync = new ZenmezaWebAsync();
        webAsync.userSessionToken = "XXXX";
        // Yielding on the nested coroutine pauses this one until the request coroutine finishes,
        // so the result checks below see its final state.
        yield return instance.StartCoroutine(webAsync.PostURL_UsingWebRequest(serverApiUrl, "{\"latlng\": \"" + inputLocation + "\"}"));
       
        if (webAsync.isResponseCompleted) {
            if (debugLevel > 0) {
                Debug.Log("Coroutine PostTest: response: " + webAsync.resultStr);    
            }
        } else {
            if (debugLevel > 0) {
                Debug.Log("Coroutine PostTest: response not completed: " );    
            }
        }
        
        if (debugLevel > 0) {
            Debug.Log("Coroutine PostTest: finish");   
        }
    }
    
    
    public static void GetTest() {
        instance.StartCoroutine(Coroutine_GetTest());
    }
    
    private static IEnumerator Coroutine_GetTest()
    {
        if (debugLevel > 0) {
            Debug.Log("Coroutine GetTest: start");   
        }
        
        ZenmezaWebAsync webAsync = new ZenmezaWebAsync();
        webAsync.userSessionToken = "XXXX";
        // Same pattern as the POST: this coroutine waits for the GET, then logs resultStr or a
        // not-completed message.
        yield return instance.StartCoroutine(webAsync.GetURL_UsingWebRequest(serverApiUrl));        
        
        if (webAsync.isResponseCompleted) {
            if (debugLevel > 0) {
                Debug.Log("Coroutine GetTest: response: " + webAsync.resultStr);    
            }
        } else {
            if (debugLevel > 0) {
                Debug.Log("Coroutine GetTest: response not completed: " );    
            }
        }
        
        if (debugLevel > 0) {
            Debug.Log("Coroutine GetTest: finish");   
        }
    }
}

public class ZenmezaRequestState
{
    public WebRequest webRequest;
    public WebResponse webResponse;
    public string errorMessage;
    public volatile bool isStored; // set last by the response callback, once webResponse and errorMessage hold its answer
    /// <summary>
    /// Starts with no request, response or error, and isStored keeps the language default of false.
    /// </summary>
    public ZenmezaRequestState()
    {
        webRequest = null;
        webResponse = null;
        errorMessage = null;
    }
}
