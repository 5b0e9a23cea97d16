/*
 * Draws a column of large buttons that each start a different ad: banner, interstitial, AdMob
 * reward video, AppLovin rewarded interstitial and Unity Ads video. Each ad except the banner runs
 * in a coroutine that requests a load, polls until the ad reports ready, then shows it. The am_*
 * and al_* flag pairs are shared between those coroutines and the failure paths. The loading flag
 * turns a second press into an immediate exit and relabels the button. The error flag, set from a
 * callback or from an AppLovin event, ends the polling early without showing anything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuavoNor
{
	/// <summary>
	/// AdManager テストメイン.
	/// </summary>
	public class AdTestMain : BaseBehaviour
	{
		/// <summary>
		/// Set only by the failed-to-load delegate that showRewardVideo registers with AdManager.
		/// </summary>
		bool	am_loadError	= false;
		/// <summary>
		/// True while a reward-video coroutine is polling; it also switches the button label to
		/// "Loading...".
		/// </summary>
		bool	am_loading		= false;
		/// <summary>
		/// Set by onAppLovinEventReceived when an event string contains LOADREWARDEDFAILED.
		/// </summary>
		bool	al_loadError	= false;
		bool	al_loading		= false;
		string	unityAdsID		= "YOUR_UNITY_ADS_GAME_ID";

		public override void OnAwake()
		{
		}
		public override void OnStart()
		{
			// The second argument to Initialize is the Unity Ads test-mode switch, set to true
			// here.
			if( UnityEngine.Advertisements.Advertisement.isSupported == true )
			{ UnityEngine.Advertisements.Advertisement.Initialize( this.unityAdsID, true ); }
		}
		public override void OnUpdate()
		{
		}
		public void OnGUI()
		{
			// A fresh style is copied from the skin's button style on every OnGUI call, so the 48
			// font size never changes the shared skin.
			GUIStyle	bStyle	= new GUIStyle( GUI.skin.button );
			bStyle.fontSize		= 48;
			if( GUILayout.Button( "Banner", bStyle ) == true )
			{
				SingletonBaseBehaviour<AdManager>.Instance.RequestBanner();
				SingletonBaseBehaviour<AdManager>.Instance.ShowBanner();
			}

			if( GUILayout.Button( "Interstitial", bStyle ) == true )
			{ StartCoroutine( showInterstitial() ); }

			// Pressing while loading still starts a coroutine, but showRewardVideo leaves at once
			// because am_loading is set.
			if( GUILayout.Button( am_loading ? "Loading..." : "Admob Video", bStyle ) == true )
			{ StartCoroutine( showRewardVideo() ); }

			if( GUILayout.Button( al_loading ? "Loading..." : "AppLovin Video", bStyle ) == true )
			{ StartCoroutine( showApplovin() ); }

			// The label only reflects IsReady; the press is not blocked, and Show is called after
			// one frame either way.
			if( GUILayout.Button( UnityEngine.Advertisements.Advertisement.IsReady() ? "UnityAds Video" : "Loading...", bStyle ) == true )
			{ StartCoroutine( showUnityAds() ); }
		}
		private IEnumerator showUnityAds()
		{
			yield return null;
			UnityEngine.Advertisements.Advertisement.Show();
		}
		private IEnumerator showInterstitial()
		{
			SingletonBaseBehaviour<AdManager>.Instance.RequestInterstitial();
			// The only way out of this loop is a loaded interstitial; it polls once per frame.
			for( ; ; )
			{
				if( SingletonBaseBehaviour<AdManager>.Instance.IsLoadedInersititial() == true )
				{ break; }
				yield return null;
			}
			SingletonBaseBehaviour<AdManager>.Instance.ShowInterstitial();
		}
		private IEnumerator showRewardVideo()
		{
			if( am_loading == true )
			{ yield break; }
			am_loadError	= false;
			am_loading		= true;
			SingletonBaseBehaviour<AdManager>.Instance.AddCallBackFailedToLoad(
				AdManager.AdType.RewardBasedVideo, delegate() { am_loadError = true; } );
			SingletonBaseBehaviour<AdManager>.Instance.RequestRewardBasedVideo();
			for( ; ; )
			{
				if( SingletonBaseBehaviour<AdManager>.Instance.IsLoadedRewardBasedVideo() == true )
				{ break; }
				yield return null;
				// The error is checked after the yield, so a failure reported during the wait
				// clears both flags and the coroutine ends without showing.
				if( am_loadError == true )
				{ am_loading = false; am_loadError = false; yield break; }
			}
			SingletonBaseBehaviour<AdManager>.Instance.ShowRewardBasedVideo();
			am_loading = false;
		}
		private IEnumerator showApplovin()
		{
			if( al_loading == true )
			{ yield break; }
			al_loadError	= false;
			al_loading		= true;
			AppLovin.LoadRewardedInterstitial();
			AppLovin.SetUnityAdListener( this.name );
			for( ; ; )
			{
				if( AppLovin.IsIncentInterstitialReady() == true )
				{ break; }
				// AppLovin readiness is polled every half second rather than every frame.
				yield return new WaitForSeconds( 0.5f );
				// Only al_loading is cleared here; al_loadError stays true until the next press
				// resets it.
				if( al_loadError == true )
				{ al_loading = false; yield break; }
			}
			// 表示.
			AppLovin.ShowRewardedInterstitial();
			al_loading = false;
		}
		/// <summary>
		/// Events are matched by substring in this order; only the load-failure case changes state.
		/// </summary>
		private void onAppLovinEventReceived( string ev )
		{
			// 報酬、この時点で付与してもいいとのこと.
			if( ev.Contains( "REWARDAPPROVEDINFO" ) == true )
			{
			}
			// ロード完了.
			else if( ev.Contains( "LOADEDREWARDED" ) == true )
			{
			}
			// 失敗.
			else if( ev.Contains( "LOADREWARDEDFAILED" ) == true )
			{ al_loadError = true; }
			// 動画閉じた、ここまではこない.
			else if( ev.Contains( "HIDDENREWARDED" ) == true )
			{
			}
		}
	}
}
