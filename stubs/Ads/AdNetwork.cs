// Stand-in for the ad network SDK behind the game's own AdManager (banner, interstitial, rewarded video), in
// namespace StandInAds. Plain: Load() completes after AdNetwork.LoadFrames frames (Loaded, or FailedToLoad when
// a test has set AdNetwork.LoadsFail); Show() of a loaded ad prints a line through Engine.Print and uses the ad
// up (load again for the next one):
// Load() while a load is under way does nothing more; Load() of an ad already loaded raises Loaded again
// after the same wait (it stays loaded).
//   BannerAd        Load, IsLoaded, Show, Hide; events Loaded, FailedToLoad(message). Show before the load has
//                   completed shows the banner when it does. Prints `ad: banner shown` / `ad: banner hidden`.
//   InterstitialAd  Load, IsLoaded, Show; events Loaded, FailedToLoad(message), Closed.
//                   Prints `ad: interstitial shown`; Closed AdNetwork.ShowFrames later.
//   RewardedVideoAd Load, IsLoaded, Show; events Loaded, FailedToLoad(message), Started, Rewarded, Closed.
//                   Prints `ad: rewarded video shown`; Started on the next frame, then Rewarded and
//                   Closed AdNetwork.ShowFrames later.
// Events are raised on Engine.Tick (main thread). A test's own call `AdNetwork.LoadsFail = true;` makes every
// load of the stand-in ads fail (these, Unity Ads and AppLovin) until set false or Engine.Reset.
using System;
using UnityEngine;

namespace StandInAds
{
    public static class AdNetwork
    {
        public const int LoadFrames = 30;
        public const int ShowFrames = 60;

        // Test-only: loads fail while set. Cleared on Engine.Reset.
        public static bool LoadsFail { get; set; }

        static AdNetwork()
        {
            Engine.Resetting += () => LoadsFail = false;
        }
    }

    // What the three ad kinds share: loading.
    public abstract class LoadableAd
    {
        bool loading;

        internal LoadableAd() { }

        public event Action Loaded;
        public event Action<string> FailedToLoad;

        public bool IsLoaded { get; protected set; }

        public void Load()
        {
            if (loading) return;
            loading = true;
            FrameDelay.After(AdNetwork.LoadFrames, () =>
            {
                loading = false;
                if (!IsLoaded && AdNetwork.LoadsFail)
                {
                    if (FailedToLoad != null) FailedToLoad("no fill");
                    return;
                }
                IsLoaded = true;
                if (Loaded != null) Loaded();
                OnLoaded();
            });
        }

        internal virtual void OnLoaded() { }
    }

    public sealed class BannerAd : LoadableAd
    {
        bool wanted, shown;

        public void Show()
        {
            wanted = true;
            if (IsLoaded) Display();
        }

        public void Hide()
        {
            wanted = false;
            if (!shown) return;
            shown = false;
            Engine.Print("ad: banner hidden");
        }

        internal override void OnLoaded()
        {
            if (wanted) Display();
        }

        void Display()
        {
            if (shown) return;
            shown = true;
            Engine.Print("ad: banner shown");
        }
    }

    public sealed class InterstitialAd : LoadableAd
    {
        public event Action Closed;

        public void Show()
        {
            if (!IsLoaded) return;
            IsLoaded = false;
            Engine.Print("ad: interstitial shown");
            FrameDelay.After(AdNetwork.ShowFrames, () => { if (Closed != null) Closed(); });
        }
    }

    public sealed class RewardedVideoAd : LoadableAd
    {
        public event Action Started;
        public event Action Rewarded;
        public event Action Closed;

        public void Show()
        {
            if (!IsLoaded) return;
            IsLoaded = false;
            Engine.Print("ad: rewarded video shown");
            FrameDelay.After(0, () => { if (Started != null) Started(); });
            FrameDelay.After(AdNetwork.ShowFrames, () =>
            {
                if (Rewarded != null) Rewarded();
                if (Closed != null) Closed();
            });
        }
    }
}
