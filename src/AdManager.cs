/*
 * Runs three ads: a banner, an interstitial that is shown only once per
 * GameParam.InterstitialInterval calls, and a rewarded video whose load state is tracked here so
 * that callers can poll it. OnAwake creates the ad objects and hooks their events. A closed
 * interstitial starts loading the next one, and the video's events update videoState and run the
 * callbacks registered for their AdType. The expected order is RequestRewardBasedVideo, then
 * polling IsLoadedRewardBasedVideo or IsTimeOutRewardBasedVideo, then ShowRewardBasedVideo.
 * Showing resets the state to None, so the next request loads a fresh video.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using StandInAds;

namespace QuavoNor
{
	/// <summary>
	/// 広告管理（バナー、インタースティシャル、動画リワード）
	/// 読み込みの状態を持ち、時間がかかりすぎた読み込みはタイムアウトにする
	/// インタースティシャルは GameParam.InterstitialInterval 回に一度だけ表示する
	/// </summary>
	public class AdManager : SingletonBaseBehaviour<AdManager>
	{
		public enum AdType
		{
			RewardBasedVideo,
		}

		// 動画リワードの読み込み状態
		private enum LoadState
		{
			None,
			Loading,
			Loaded,
			Failed,
		}

		// 読み込みのタイムアウト（秒）
		[SerializeField]
		private float loadTimeOut = 10f;

		private BannerAd		banner;
		private InterstitialAd	interstitial;
		private RewardedVideoAd	rewardVideo;

		/// <summary>
		/// Counts down the ShowInterstitial calls that show nothing; at 0 the next call tries to
		/// show.
		/// </summary>
		private int				interstitialSkipCount;		// 表示しないで流す残り回数
		private LoadState		videoState = LoadState.None;
		/// <summary>
		/// Time.time when the last load started; it is compared with loadTimeOut only while the
		/// state is Loading.
		/// </summary>
		private float			videoRequestTime;

		// コールバック
		private Dictionary<AdType, List<Action>> callBackStarted		= new Dictionary<AdType, List<Action>>();
		private Dictionary<AdType, List<Action>> callBackFailedToLoad	= new Dictionary<AdType, List<Action>>();
		private Dictionary<AdType, List<Action>> callBackRewarded		= new Dictionary<AdType, List<Action>>();
		private Dictionary<AdType, List<Action>> callBackClosed			= new Dictionary<AdType, List<Action>>();

		public override void OnAwake()
		{
			base.OnAwake();

			this.banner = new BannerAd();

			this.interstitial = new InterstitialAd();
			// 閉じたら次を読み込んでおく
			this.interstitial.Closed += () => this.interstitial.Load();

			this.rewardVideo = new RewardedVideoAd();
			this.rewardVideo.Loaded += () => { this.videoState = LoadState.Loaded; };
			this.rewardVideo.FailedToLoad += (message) =>
			{
				// Failed makes IsTimeOutRewardBasedVideo true at once, and it still lets a later
				// request start a new load.
				this.videoState = LoadState.Failed;
				call(this.callBackFailedToLoad, AdType.RewardBasedVideo);
			};
			this.rewardVideo.Started += () => call(this.callBackStarted, AdType.RewardBasedVideo);
			this.rewardVideo.Rewarded += () => call(this.callBackRewarded, AdType.RewardBasedVideo);
			this.rewardVideo.Closed += () => call(this.callBackClosed, AdType.RewardBasedVideo);
		}

		//----------------------------------------
		// バナー
		//----------------------------------------
		/// <summary>
		/// バナーを読み込む（読み込めたら表示）
		/// </summary>
		public void RequestBanner()
		{
			if (!this.banner.IsLoaded)
			{
				this.banner.Load();
			}
			this.banner.Show();
		}

		public void ShowBanner()
		{
			this.banner.Show();
		}

		public void HideBanner()
		{
			this.banner.Hide();
		}

		//----------------------------------------
		// インタースティシャル
		//----------------------------------------
		public void RequestInterstitial()
		{
			if (!this.interstitial.IsLoaded)
			{
				this.interstitial.Load();
			}
		}

		public bool IsLoadedInersititial()
		{
			return this.interstitial.IsLoaded;
		}

		/// <summary>
		/// インタースティシャル表示
		/// 表示したら、次の InterstitialInterval - 1 回の呼び出しは表示しない
		/// 表示する番で読み込めていなければ読み込みを始め、次の呼び出しで表示する
		/// </summary>
		public void ShowInterstitial()
		{
			if (0 < this.interstitialSkipCount)
			{
				this.interstitialSkipCount--;
				return;
			}

			// When the ad is not loaded, this call only starts a load and leaves the skip count at
			// 0, so the next call tries to show again.
			if (!this.interstitial.IsLoaded)
			{
				this.interstitial.Load();
				return;
			}

			this.interstitial.Show();
			// Example: with an interval of 3, the skip count becomes 2, so the next two calls skip
			// and the third after this one shows. An interval of 0 or below is clamped to 1, which
			// gives no skips.
			this.interstitialSkipCount = Mathf.Max(1, BaseScriptableObject<GameParam>.Entity.InterstitialInterval) - 1;
		}

		//----------------------------------------
		// 動画リワード
		//----------------------------------------
		public void RequestRewardBasedVideo()
		{
			// A repeat request while the video is loading keeps the first request time, so the
			// timeout is not pushed back. A Failed or None state starts a new load.
			if (LoadState.Loaded == this.videoState || LoadState.Loading == this.videoState)
			{
				return;
			}
			this.videoState = LoadState.Loading;
			this.videoRequestTime = Time.time;
			this.rewardVideo.Load();
		}

		public bool IsLoadedRewardBasedVideo()
		{
			return LoadState.Loaded == this.videoState;
		}

		/// <summary>
		/// 読み込みに失敗したか、時間がかかりすぎているか
		/// </summary>
		public bool IsTimeOutRewardBasedVideo()
		{
			if (LoadState.Failed == this.videoState)
			{
				return true;
			}
			// Example: with loadTimeOut 10 and a request at time 5, this is false at 14.9 and true
			// from 15. It is false in the None and Loaded states.
			return LoadState.Loading == this.videoState && this.loadTimeOut <= Time.time - this.videoRequestTime;
		}

		public void ShowRewardBasedVideo()
		{
			if (LoadState.Loaded != this.videoState)
			{
				return;
			}
			// 一度見たら読み込み直し
			this.videoState = LoadState.None;
			this.rewardVideo.Show();
		}

		//----------------------------------------
		// コールバック
		//----------------------------------------
		public void AddCallBackStarted(AdType type, Action callback)
		{
			add(this.callBackStarted, type, callback);
		}

		public void AddCallBackFailedToLoad(AdType type, Action callback)
		{
			add(this.callBackFailedToLoad, type, callback);
		}

		public void AddCallBackRewarded(AdType type, Action callback)
		{
			add(this.callBackRewarded, type, callback);
		}

		public void AddCallBackClosed(AdType type, Action callback)
		{
			add(this.callBackClosed, type, callback);
		}

		public void ClearCallBack(AdType type)
		{
			// Drops all four kinds of callback for the type at once.
			this.callBackStarted.Remove(type);
			this.callBackFailedToLoad.Remove(type);
			this.callBackRewarded.Remove(type);
			this.callBackClosed.Remove(type);
		}

		private void add(Dictionary<AdType, List<Action>> list, AdType type, Action callback)
		{
			// The list for a type is made on first use. The same action added twice runs twice, in
			// the order it was added.
			if (!list.ContainsKey(type))
			{
				list.Add(type, new List<Action>());
			}
			list[type].Add(callback);
		}

		private void call(Dictionary<AdType, List<Action>> list, AdType type)
		{
			List<Action> callbacks;
			// A type with nothing registered, or one that was cleared, runs nothing.
			if (!list.TryGetValue(type, out callbacks))
			{
				return;
			}
			// コールバック内で登録が変わってもいいように写してから呼ぶ
			foreach (Action callback in callbacks.ToArray())
			{
				callback();
			}
		}
	}
}
