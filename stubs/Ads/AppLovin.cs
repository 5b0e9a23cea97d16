// Stand-in for the AppLovin SDK's legacy Unity plugin (global static class AppLovin), as the AdTest scene
// (AdTestMain) calls it. Events go by name to the listener: GameObject.Find(name).SendMessage(
// "onAppLovinEventReceived", eventName). Plain: LoadRewardedInterstitial sends "LOADEDREWARDED" after
// StandInAds.AdNetwork.LoadFrames frames (or "LOADREWARDEDFAILED" while a test has set AdNetwork.LoadsFail);
// ShowRewardedInterstitial of a ready video prints `ad: applovin video shown`, then after AdNetwork.ShowFrames
// sends "REWARDAPPROVEDINFO" and "HIDDENREWARDED".
using System;
using UnityEngine;
using StandInAds;

public static class AppLovin
{
    static string listener;
    static bool loading, ready;

    static AppLovin()
    {
        Engine.Resetting += () => { listener = null; loading = false; ready = false; };
    }

    public static void SetUnityAdListener(string gameObjectName) { listener = gameObjectName; }

    public static void LoadRewardedInterstitial()
    {
        if (loading) return;
        loading = true;
        FrameDelay.After(AdNetwork.LoadFrames, () =>
        {
            loading = false;
            if (!ready && AdNetwork.LoadsFail) { Send("LOADREWARDEDFAILED"); return; }
            ready = true;
            Send("LOADEDREWARDED");
        });
    }

    public static bool IsIncentInterstitialReady() { return ready; }

    public static void ShowRewardedInterstitial()
    {
        if (!ready) return;
        ready = false;
        Engine.Print("ad: applovin video shown");
        FrameDelay.After(AdNetwork.ShowFrames, () =>
        {
            Send("REWARDAPPROVEDINFO");
            Send("HIDDENREWARDED");
        });
    }

    static void Send(string eventName)
    {
        if (string.IsNullOrEmpty(listener)) return;
        GameObject go = GameObject.Find(listener);
        if (go != null) go.SendMessage("onAppLovinEventReceived", eventName);
    }
}
