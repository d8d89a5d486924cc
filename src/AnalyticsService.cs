/*
 * Sends tracked events to Firebase and to Facebook, each behind its own check, and in debug builds
 * also writes them to the debug log. Global parameters are merged in before sending, and each
 * backend receives at most 25 parameters. On initialization it also counts every validated
 * purchase into the stored purchase total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenject;
using UniRx;
using UnityEngine;
using Firebase.Analytics;

public class AnalyticsService : IInitializable
{
    [Inject]
    GlobalAnalyticsParameters globalParameters;

    [Inject]
    BaseData baseData;

    [Inject]
    GameSettings settings;

    [Inject]
    IAPService IAPs;

    [Inject(Id = "Root")]
    GameObject root;

    public void Initialize()
    {
        // AddTo(root) ends the purchase subscription when the root GameObject is destroyed.
        IAPs.IAPValidated.Subscribe(iapValidated => {
                logPurchaseEvent(iapValidated);
            }).AddTo(root);
    }

    void logPurchaseEvent(IAPTransactionState iapValidated)
  	{
	    baseData.PurchasesMade.Value += 1;
  	}
     

    public void trackEvent(string key, Dictionary<string, string> parameters = null, string FB_key = "", float FBParam = 0)
    {
        if (parameters == null) parameters = new Dictionary<string, string>();

        // The caller's dictionary itself receives the global parameters, so the caller sees it
        // modified after this call.
        globalParameters.AddFirebaseParameters(parameters);

        if (settings.FirebaseAnalyticsEnabled)
        {
            // Going over 25 only logs an error; toFirebaseParameters then keeps the first 25
            // entries in dictionary enumeration order and drops the rest.
            if (parameters.Count > 25)
                Debug.LogError("Too many parameters for firebase: " + string.Join(",", parameters.Keys.ToArray()));

            FirebaseAnalytics.LogEvent(key, toFirebaseParameters(parameters));
        }

        if (Facebook.Unity.FB.IsInitialized)
        {
            // Facebook takes object values, so it gets a copy; the Facebook-only global parameters
            // go into that copy and never reach the Firebase set or the debug log.
            var parmsDict = parameters.ToDictionary(p => p.Key, p => (object)p.Value);

            globalParameters.AddFacebookParameters(parmsDict);

            if (parmsDict.Count > 25)
                Debug.LogError("Too many parameter for Facebook analytics " + string.Join(",", parmsDict.Keys.ToArray()));

            // A non-empty FB_key replaces the event name for Facebook only, and FBParam is passed
            // as the event's value.
            Facebook.Unity.FB.LogAppEvent(string.IsNullOrEmpty(FB_key) ? key : FB_key
                                          , FBParam
                                          , parmsDict.Take(25).ToDictionary(kv => kv.Key, kv => kv.Value));
        }


        if (settings.DebugBuild)
        {
            logEvent(key, parameters);
        }

    }

    Parameter[] toFirebaseParameters(Dictionary<string, string> dict)
    {
        return dict.Take(25).Select(kv => new Parameter(kv.Key, kv.Value)).ToArray();
    }

    // Should not be used other than for debugging 
    public void logEvent(string key, Dictionary<string, string> parameters)
    {
        string logKey = key;
        // Builds one line per event, e.g. key "buy" with {item=seed, n=2} becomes
        // "buy[item=seed][n=2]".
        foreach (var kv in parameters)
        {
            logKey += ("[" + kv.Key + "=" + kv.Value + "]");
        }
        Debuggable.debug(this, " --- TRACK EVENT: " + logKey);
    }
}
