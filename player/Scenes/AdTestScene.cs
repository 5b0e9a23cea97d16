// Scene builder for the AdTest scene: AdTestMain with its OnGUI buttons (Banner, Interstitial,
// Admob Video, AppLovin Video, UnityAds Video) and the AdManager it calls. AdTestMain's own object
// is the AppLovin listener: it hands its name to AppLovin.SetUnityAdListener, and the events come
// back to it by SendMessage.
using UnityEngine;
using QuavoNor;

public static class AdTestScene
{
    public static void Build()
    {
        Kit.Add<AdManager>(Kit.Obj("AdManager"));
        Kit.Add<AdTestMain>(Kit.Obj("AdTestMain"));
    }
}
