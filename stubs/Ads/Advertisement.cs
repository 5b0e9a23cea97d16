// Stand-in for the Unity Ads SDK's legacy static API (UnityEngine.Advertisements.Advertisement), as the AdTest
// scene (AdTestMain) calls it. Plain: isSupported is true; Initialize starts loading a video, ready after
// StandInAds.AdNetwork.LoadFrames frames (never, while a test has set AdNetwork.LoadsFail); Show of a ready
// video prints `ad: unity ads video shown` and loads the next one.
using System;
using UnityEngine;
using StandInAds;

namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        static bool initialized, loading, ready;

        static Advertisement()
        {
            Engine.Resetting += () => { initialized = false; loading = false; ready = false; };
        }

        public static bool isSupported { get { return true; } }

        public static void Initialize(string gameId, bool testMode)
        {
            if (initialized) return;
            initialized = true;
            LoadNext();
        }

        public static bool IsReady() { return ready; }

        public static void Show()
        {
            if (!ready) return;
            ready = false;
            Engine.Print("ad: unity ads video shown");
            LoadNext();
        }

        static void LoadNext()
        {
            if (loading) return;
            loading = true;
            FrameDelay.After(AdNetwork.LoadFrames, () =>
            {
                loading = false;
                if (!AdNetwork.LoadsFail) ready = true;
            });
        }
    }
}
