/*
 * Runs the menu screen as a phase machine driven once per frame: OnUpdate dispatches on the
 * current phase, most phase methods do a one-time step when PhaseOnceCall returns true, and later
 * frames poll a fade, popup, window, ad state or flag before calling ChangePhase. Startup runs
 * through init, loading, fade-in, login bonus, resume check and review prompt before reaching the
 * main phase. The main phase reads flags set by button listeners to start a game, watch a reward
 * video for coins, or open the store or options, and its back key returns to the title. Coins live
 * in the save data, while the on-screen counter shows coins minus the item shop price.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;
using System;

namespace QuavoNor
{
    /// <summary>
    /// Derives from BasePhaseBehaviour for ChangePhase, GetCurrentPhase and PhaseOnceCall, and
    /// implements IAnimationStateReciever so the contents animator can report state entries; only
    /// entering Idle is acted on.
    /// </summary>
    public class Menu : BasePhaseBehaviour, IAnimationStateReciever
    {
        /************************************************************/
        /*  Variable                                                */
        /************************************************************/
        [SerializeField]
        private Animator contentsAnimator;
        /// <summary>
        /// Optional: phaseGame checks it for null before setting its Active flag when a game
        /// starts.
        /// </summary>
        [SerializeField]
        private Animator bloodAnimator;
        /// <summary>
        /// Rewritten every frame by updateCoinCounter from CoinCounter's value, not from the save
        /// data directly.
        /// </summary>
        [SerializeField]
        private Text coinCounterText;
        [SerializeField]
        private Text scoreText;
        [SerializeField]
        private Text comboText;
        /// <summary>
        /// Turned on while the store or option window is open, and off once that window reports it
        /// is closed.
        /// </summary>
        [SerializeField]
        private Filter filterObject;
        [SerializeField]
        private MenuButtons menuButtons;
        [SerializeField]
        private StoreWindow storeWindow;
        [SerializeField]
        private OptionWindow optionWindow;
        /// <summary>
        /// Its GetPrice is subtracted from the displayed coins and checked before a game starts;
        /// its BuyItem result is charged in phaseGame.
        /// </summary>
        [SerializeField]
        private ItemShop itemShop;
        /// <summary>
        /// Used when the counter value is zero or more; MinusColor is used below zero, e.g. 20
        /// coins with a 30-coin item selected shows -10 in MinusColor.
        /// </summary>
        [SerializeField]
        private Color PlusColor = Color.white;
        [SerializeField]
        private Color MinusColor = Color.red;

        /// <summary>
        /// The ANIM_STATE_* values and STORE_ID_IOS are never read in this class.
        /// </summary>
        private const int ANIM_STATE_IDLE = 0;
        private const int ANIM_STATE_IN = 1;
        private const int ANIM_STATE_OUT = 2;
        private const int ANIM_STATE_HIDE = 3;
        private const string STORE_ID_IOS =
        "itms-apps://itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?type=Purple+Software&id=0000000000";
        /// <summary>
        /// The only store address opened, from phaseReview01 after the player answers Yes; no
        /// platform check is made before opening it.
        /// </summary>
        private const string STORE_ID_ANDROID = "https://play.google.com/store/apps/details?id=com.example.app";
        /// <summary>
        /// レビューポップアップ終了フラグ
        /// </summary>
        private bool reviewPopupEnd = false;
        /// <summary>
        /// ゲームスタート指示フラグ
        /// </summary>
        private bool gameStartFlag = false;
        /// <summary>
        /// ストアスタート指示フラグ
        /// </summary>
        private bool storeStartFlag = false;
        /// <summary>
        /// オプションスタート指示フラグ
        /// </summary>
        private bool optionStartFlag = false;
        /// <summary>
        /// ムービースタート指示フラグ
        /// </summary>
        private bool movieBtnFlag = false;
        /// <summary>
        /// ムービースタート指示フラグ
        /// </summary>
        private bool movieStart = false;
        /// <summary>
        /// ムービー再生完了フラグ
        /// </summary>
        private bool movieComplete = false;
        /// <summary>
        /// ショップ利用料金
        /// </summary>
        private int shopBuyPrice = 0;

        /// <summary>
        /// フェーズ:処理無し
        /// </summary>
        private const int PHASE_NONE = 0x00;
        /// <summary>
        /// フェーズ:初期化
        /// </summary>
        private const int PHASE_SCENE_INIT = 0x01;
        /// <summary>
        /// フェーズ:ロード
        /// </summary>
        private const int PHASE_LOADING = 0x02;
        /// <summary>
        /// フェーズ:ウェイト
        /// </summary>
        private const int PHASE_WAIT = 0x03;
        /// <summary>
        /// フェーズ:ログインボーナス
        /// </summary>
        private const int PHASE_BONUS = 0x06;
        /// <summary>
        /// フェーズ:リブートチェック
        /// </summary>
        private const int PHASE_REBOOT = 0x07;
        /// <summary>
        /// フェーズ:レビュー00
        /// </summary>
        private const int PHASE_REVIEW_00 = 0x11;
        /// <summary>
        /// フェーズ:レビュー01
        /// </summary>
        private const int PHASE_REVIEW_01 = 0x12;
        /// <summary>
        /// フェーズ:メイン
        /// </summary>
        private const int PHASE_MAIN = 0x08;
        /// <summary>
        /// フェーズ:コインが無いエラー
        /// </summary>
        private const int PHASE_NO_COIN = 0x09;
        /// <summary>
        /// フェーズ:ムービー誘導
        /// </summary>
        private const int PHASE_VIDEO_POPUP = 0x0A;
        /// <summary>
        /// フェーズ:ムービー再生
        /// </summary>
        private const int PHASE_VIDEO_VIEW = 0x0B;
        /// <summary>
        /// フェーズ:ムービー再生エラー
        /// </summary>
        private const int PHASE_VIDEO_ERROR = 0x0C;
        /// <summary>
        /// フェーズ:ムービー再生終了
        /// </summary>
        private const int PHASE_VIDEO_END = 0x0D;
        /// <summary>
        /// フェーズ:ゲーム開始
        /// </summary>
        private const int PHASE_GAME = 0x0E;
        /// <summary>
        /// フェーズ:ストア
        /// </summary>
        private const int PHASE_STORE = 0x0F;
        /// <summary>
        /// フェーズ:オプション
        /// </summary>
        private const int PHASE_OPTION = 0x10;
        /// <summary>
        /// フェーズ遷移:次のシーンへ
        /// </summary>
        private const int PHASE_NEXT = 98;
        /// <summary>
        /// フェーズ遷移:タイトルへ戻る
        /// </summary>
        private const int PHASE_BACK = 99;

        /************************************************************/
        /*  Function                                                */
        /************************************************************/
#region Life_cycle
        /// <summary>
        /// Awakeイベント.アプリケーション開始時.
        /// </summary>
        public override void OnAwake()
        {
            Main.CheckLoadScene();

            // Keeps the contents intro from playing; startUI sets Active to true once the fade-out
            // in phaseWait has finished.
            contentsAnimator.SetBool("Active", false);
            ChangePhase(PHASE_SCENE_INIT);
        }


        /// <summary>
        /// Startイベント.シーン開始時.
        /// </summary>
        public override void OnStart()
        {
        }


        /// <summary>
        /// Destroyイベント.削除時.
        /// </summary>
        public override void OnDestroy()
        {
            // The AdManager instance may already be gone at teardown, and then the clear is
            // skipped.
            if (null != AdManager.Instance)
            {
                // Clears the RewardBasedVideo callbacks that setupRewardVideo registered during
                // phaseSceneInit.
                AdManager.Instance.ClearCallBack(AdManager.AdType.RewardBasedVideo);
            }

            // Undoes the routing set in phaseWait, so animation state events are no longer sent to
            // this object.
            CommonAnimationState.SetTarget(contentsAnimator, null);
        }
        /// <summary>
        /// 更新.
        /// </summary>
        public override void OnUpdate()
        {
            // PHASE_NONE and PHASE_BACK have no case, so nothing runs for them; after the back key
            // requests the title scene, no further menu logic is run.
            switch( GetCurrentPhase() )
            {
                case PHASE_SCENE_INIT:
                    phaseSceneInit();
                    break;

                case PHASE_LOADING:
                    phaseLoading();
                    break;

                case PHASE_WAIT:
                    phaseWait();
                    break;

                case PHASE_BONUS:
                    phaseBonus();
                    break;

                case PHASE_REBOOT:
                    phaseReboot();
                    break;

                case PHASE_REVIEW_00:
                    phaseReview00();
                    break;
                case PHASE_REVIEW_01:
                    phaseReview01();
                    break;

                case PHASE_MAIN:
                    phaseMain();
                    break;

                case PHASE_NO_COIN:
                    phaseNoCoin();
                    break;

                case PHASE_VIDEO_POPUP:
                    phaseVideoPopup();
                    break;

                case PHASE_VIDEO_VIEW:
                    phaseVideoView();
                    break;

                case PHASE_VIDEO_ERROR:
                    phaseVideoError();
                    break;

                case PHASE_VIDEO_END:
                    phaseVideoEnd();
                    break;

                case PHASE_GAME:
                    phaseGame();
                    break;

                case PHASE_STORE:
                    phaseStore();
                    break;

                case PHASE_OPTION:
                    phaseOption();
            		break;

                case PHASE_NEXT:
                    phaseNext();
                    break;
            }

            // Runs in every phase, including those without a handler, so the counter text and
            // color track CoinCounter each frame.
            updateCoinCounter();
        }
#endregion // Life_cycle


#region Private
        //****************************************
        // コインを設定
        //****************************************
        private void setCoin(int value)
        {
            // No Save call is made here; the login bonus and video reward paths call Save after
            // adding coins.
            SystemSaveData save = Singleton<SaveSystem>.Instance.GetData();
            save.Coin = value;
            // The counter shows the coins left after paying the selected shop price, e.g. 100
            // coins with a 30-coin item shows 70.
            CoinCounter.Instance.SetCoin(value - itemShop.GetPrice(), true, 0.2f);
        }//setCoin

        //****************************************
        // コインを加算
        //****************************************
        private void addCoin(int count)
        {
            SystemSaveData save = Singleton<SaveSystem>.Instance.GetData();
            // The counter is set from the unclamped sum before the zero floor below is applied to
            // the stored total, e.g. 100 coins, price 30 and count 50 store 150 and show 120.
            setCoin(save.Coin + count);
            if (save.Coin < 0)
            {
                save.Coin = 0;
            }
        }// addCoin

        //****************************************
        // スコアを設定
        //****************************************
        private void setScore(int score)
        {
            // Only phaseLoading calls this, with the saved high score; setCombo likewise receives
            // only the saved high combo.
            scoreText.text = score.ToString();
        }//setScore

        //****************************************
        // コンボを設定
        //****************************************
        private void setCombo(int combo)
        {
            comboText.text = combo.ToString();
        }//setCombo

        //****************************************
        // メニューボタンを設定
        //****************************************
        private void setupMenuButton()
        {
            // Listeners only raise flags; phaseMain's check methods read and clear them, so a
            // click has no effect until the main phase polls it. AddListener appends, and
            // phaseLoading runs once per scene, so each listener is added once.
            menuButtons.StartButton.onClick.AddListener(() =>
            {
                gameStartFlag = true;
            });
            menuButtons.StoreButton.onClick.AddListener(() =>
            {
                storeStartFlag = true;
            });
            menuButtons.OptionButton.onClick.AddListener(() =>
            {
                optionStartFlag = true;
            });
            menuButtons.MovieButton.onClick.AddListener(() =>
            {
                movieBtnFlag = true;
            });
        }//setupMenuButton

        //****************************************
        // メニューボタンを操作可能にする
        //****************************************
        private void setMenuControlEnable(bool enable)
        {
            // Each button is tested with Unity's object null check, so an unassigned or destroyed
            // button is skipped instead of throwing.
            if (menuButtons.StartButton)
            {
                menuButtons.StartButton.enabled = enable;
            }
            if (menuButtons.MovieButton)
            {
                menuButtons.MovieButton.enabled = enable;
            }
            if (menuButtons.OptionButton)
            {
                menuButtons.OptionButton.enabled = enable;
            }
            if (menuButtons.StoreButton)
            {
                menuButtons.StoreButton.enabled = enable;
            }
            // The item shop takes the same enable state as the buttons on every call.
            itemShop.SetControlEnable(enable);
        }//setMenuControlEnable

#endregion // Private



#region Phase
        //////////////////////////////////////////////////////////////////////
        // init
        //////////////////////////////////////////////////////////////////////
        private void phaseSceneInit()
        {
            // Polled each frame; the phase stays at init until Common.IsSetupCompleted returns
            // true.
            if (!Common.IsSetupCompleted())
            {
                return;
            }
            // レタボ
            if (null != LetterBox.Instance)
            {
                LetterBox.Instance.SetActive(true);
            }

            SingletonBaseBehaviour<TapEffect>.Instance.IsActive = true;

            // Registers the four reward-video handlers, then requests a video so one may already
            // be loaded when the movie button is tapped.
            setupRewardVideo();
            AdManager.Instance.RequestRewardBasedVideo();

            //ShareButtonクリア
            ShareButton.Instance.SetActive(false);
            ShareButton.Instance.SetControlEnable(false);

            
            ChangePhase(PHASE_LOADING);
        }//phaseSceneInit
        //////////////////////////////////////////////////////////////////////
        // init
        //////////////////////////////////////////////////////////////////////
        private void phaseLoading()
        {
            // Returns on the frame PhaseOnceCall reports true, so the loading work below runs on
            // the following frame instead.
            if (PhaseOnceCall())
            {
                return;
            }
            SystemSaveData save = Singleton<SaveSystem>.Instance.GetData();
            CoinCounter.Instance.Setup(save.Coin);
            setupMenuButton();
            // Contents stay hidden until phaseWait's fade-out has finished.
            contentsAnimator.gameObject.SetActive(false);

            setScore(save.HighScore);
            setCombo(save.HighCombo);

            ChangePhase(PHASE_WAIT);
        }//phaseLoading

        //////////////////////////////////////////////////////////////////////
        // wait
        //////////////////////////////////////////////////////////////////////
        private void phaseWait()
        {
            if (PhaseOnceCall())
            {
                // BGM and fade-out start once on entry; later frames only wait for IsFade to
                // clear.
                SingletonBaseBehaviour<Sound>.Instance.PlayBGM(Sound.BGMLabel.Menu);
                Main.Instance.Transition.FadeOut(SingletonBaseBehaviour<SystemConfig>.Instance.FadeTime);
            }
            if (Main.Instance.Transition.IsFade)
            {
                return;
            }

            contentsAnimator.gameObject.SetActive(true);
            startUI();
            // Buttons stay off until the intro animation reaches Idle. OnRecieveStateEnter turns
            // them back on, and the SetTarget call below routes those state events here.
            setMenuControlEnable(false);

            CommonAnimationState.SetTarget(contentsAnimator, this.gameObject);
            // The bonus check begins right after the intro animation is started, so its popup can
            // open while the buttons are still disabled.
            ChangePhase(PHASE_BONUS);
        }//phaseWait

        //////////////////////////////////////////////////////////////////////
        // bonus
        //////////////////////////////////////////////////////////////////////
        private bool isGetLoginBonus()
        {
            // Returns false whenever GetData_NoAd() returns false, so the daily bonus is only
            // granted when that call returns true.
            if (!Singleton<SaveSystem>.Instance.GetData_NoAd())
            {
                return false;
            }
            SystemSaveData save = Singleton<SaveSystem>.Instance.GetData();
            // BeforeDate is read as DateTime ticks; the same-day test below compares only the
            // calendar dates, dropping the time of day.
            DateTime dt = new DateTime(save.BeforeDate);
            DateTime beforeDay = dt.Date;
            DateTime nowDay = DateTime.Now.Date;

            // 昔はログインしているがおかしい
            if (DateTime.Now <= dt)
            {
                // A stored time at or after now, as when the device clock has been moved back,
                // gives no bonus.
                return false;
            }
            // 同じ日なら
            if (beforeDay == nowDay)
            {
                // Days change at local midnight, e.g. a stamp at 23:50 and now 00:10 on the next
                // day are different dates and grant the bonus.
                return false;
            }
            return true;
        }//isGetLoginBonus
        /// <summary>
        /// The closed store window also returns here, so this check runs again after the store. The
        /// date stamped by SetData_BeforeDate stops a second bonus on the same day.
        /// </summary>
        private void phaseBonus()
        {
            if (PhaseOnceCall())
            {
                // No bonus skips straight to the reboot check without opening any popup.
                if (!isGetLoginBonus())
                {
                    ChangePhase(PHASE_REBOOT);
                    return;
                }
                // The new date and the added coins are written together by the Save call below,
                // before the popup opens.
                Singleton<SaveSystem>.Instance.SetData_BeforeDate();
                addCoin(GameParam.Entity.LoginCoin);

                // セーブ
                Singleton<SaveSystem>.Instance.Save();

                // 報酬画面
                SingletonBaseBehaviour<Popup>.Instance.Open(Popup.PopupType.LoginBonus, new string[] { GameParam.Entity.LoginCoin.ToString() });
                // Later frames poll the login bonus popup for its answer.
                return;
            }
            // Any result other than OK, including no answer yet, keeps this phase waiting.
            if (SingletonBaseBehaviour<Popup>.Instance.GetResult() != Popup.ButtonType.OK)
            {
                return;
            }
            ChangePhase(PHASE_REBOOT);
        }//phaseBonus

        //////////////////////////////////////////////////////////////////////
        // reboot
        //////////////////////////////////////////////////////////////////////
        private void phaseReboot()
        {
            if (PhaseOnceCall())
            {
                SystemSaveData save = Singleton<SaveSystem>.Instance.GetData();
                RebootSaveData rsave = Singleton<SaveSystem>.Instance.GetRebootData();

                // リブート可能判定
                bool popup = true;
                // The resume prompt needs all three: save.Reboot set, rsave not reporting
                // IsNoReboot, and CheckRebootDate returning true; the date check is only called
                // when the first two passed.
                if (!save.Reboot)
                {
                    popup = false;
                }
                if (rsave.IsNoReboot())
                {
                    popup = false;
                }
                if ((popup) && (!Singleton<SaveSystem>.Instance.CheckRebootDate()))
                {
                    popup = false;
                }

                // ポップアップ出さない
                if (!popup)
                {
                    ChangePhase(PHASE_REVIEW_00);
                    return;
                }
                // The result is read on later frames; until Yes or No arrives, the switch below
                // does nothing.
                SingletonBaseBehaviour<Popup>.Instance.Open(Popup.PopupType.RebootCheck);
                return;
            }
            switch (SingletonBaseBehaviour<Popup>.Instance.GetResult())
            {
                case Popup.ButtonType.Yes:
                    // リブートした
                    gotoGame();
                    // Yes loads the game scene directly, skipping the review prompt, the main
                    // phase, the item charge and the GameCount increment done in phaseGame.
                    ChangePhase(PHASE_NEXT);
                    break;

                case Popup.ButtonType.No:
                    // リブートしない
                    Singleton<SaveSystem>.Instance.ClearRebootData();
                    Singleton<SaveSystem>.Instance.Save();
                    Singleton<SaveSystem>.Instance.SaveReboot();
                    ChangePhase(PHASE_REVIEW_00);
                    break;
            }

        }//phaseReboot

        //////////////////////////////////////////////////////////////////////
        // review
        //////////////////////////////////////////////////////////////////////
        private void phaseReview00()
        {
            if (PhaseOnceCall())
            {
                // Nothing in this class sets CallReviewPopup; when it is false the review step is
                // skipped and main begins.
                if (!GlobalData.CallReviewPopup)
                {
                    ChangePhase(PHASE_MAIN);
                    return;
                }
                // Cleared at once, so coming back through this phase, as after the store, does not
                // prompt again until the flag is raised anew.
                GlobalData.CallReviewPopup = false;

                // 制限カウント
                SystemSaveData save = Singleton<SaveSystem>.Instance.GetData();
                // The prompt count and the game count at this prompt are saved before the player
                // answers, so a No answer is counted too.
                save.ReviewCount++;
                save.ReviewGameCount = save.GameCount;
                Singleton<SaveSystem>.Instance.Save();

                SingletonBaseBehaviour<Popup>.Instance.Open(Popup.PopupType.Review00);
                return;
            }
            switch (SingletonBaseBehaviour<Popup>.Instance.GetResult())
            {
                case Popup.ButtonType.Yes:
                    ChangePhase(PHASE_REVIEW_01);
                    break;

                case Popup.ButtonType.No:
                    ChangePhase(PHASE_MAIN);
                    break;
            }
        }//phaseReview00
        private void phaseReview01()
        {
            if (PhaseOnceCall())
            {
                // Reset on each entry, because the field keeps its value between visits to this
                // phase.
                reviewPopupEnd = false;
                SingletonBaseBehaviour<Popup>.Instance.Open(Popup.PopupType.Review01);
                return;
            }

            if (!reviewPopupEnd)
            {
                switch (SingletonBaseBehaviour<Popup>.Instance.GetResult())
                {
                    case Popup.ButtonType.Yes:
                        Singleton<SaveSystem>.Instance.GetData().ReviewFlag = true;
                        Singleton<SaveSystem>.Instance.Save();
                        // Yes marks the review as given, saves, opens the store page and sets
                        // reviewPopupEnd, so the next frame takes the else branch to main.
                        Application.OpenURL(STORE_ID_ANDROID);
                        reviewPopupEnd = true;
                        break;

                    case Popup.ButtonType.No:
                        ChangePhase(PHASE_MAIN);
                        break;
                }
            }
            else
            {
                ChangePhase(PHASE_MAIN);
                return;
            }
        }//phaseReview01

        /// <summary>
        /// Called from phaseMain each frame; returns true only when it consumed a start tap and
        /// changed phase, which stops the remaining checks for that frame.
        /// </summary>
        private bool checkGameStart()
        {
            if (!gameStartFlag)
            {
                return false;
            }
            gameStartFlag = false;
            // Controls are disabled before the coin check, so both outcomes start with controls
            // off; phaseMain's entry step turns them back on when either path returns to main.
            setMenuControlEnable(false);

            // コインの残りが足らない
            if(0 > Singleton<SaveSystem>.Instance.GetData().Coin - itemShop.GetPrice())
            {
                // Balance minus price below zero blocks the start, e.g. 20 coins with a 30-coin
                // item gives -10; an exact match, 30 and 30, gives 0 and starts the game.
                ChangePhase(PHASE_NO_COIN);
                return true;
            }

            ChangePhase(PHASE_GAME);
            SingletonBaseBehaviour<Sound>.Instance.PlaySE(Sound.SELabel.menu_start, 0.0f);
            return true;
        }//checkGameStart
        private bool checkMovieStart()
        {
            if (!movieBtnFlag)
            {
                return false;
            }
            // Makes the next entry into phaseMain skip its interstitial, whether the video path
            // ends in a reward, a load error or a No answer.
            GlobalData.NoInterstitial = true;
            movieBtnFlag = false;
            setMenuControlEnable(false);

            ChangePhase(PHASE_VIDEO_POPUP);
            return true;
        }//checkMovieStart
        private bool checkOptionStart()
        {
            if (!optionStartFlag)
            {
                return false;
            }
            optionStartFlag = false;
            setMenuControlEnable(false);

            ChangePhase(PHASE_OPTION);
            return true;
        }//checkOptionStart
        private bool checkStoreStart()
        {
            if (!storeStartFlag)
            {
                return false;
            }
            storeStartFlag = false;
            setMenuControlEnable(false);

            ChangePhase(PHASE_STORE);
            return true;
        }//checkStoreStart

        /// <summary>
        /// ショップ料金の変動確認
        /// </summary>
        private void updateShopPrice()
        {
            // shopBuyPrice holds the price seen on the previous frame, starting at 0, so the first
            // nonzero price or any later change redraws the counter through setCoin with the
            // unchanged coin total, e.g. 100 coins and a price going from 0 to 30 turns the
            // display from 100 into 70.
            int buyPrice = itemShop.GetPrice();
            if (buyPrice != shopBuyPrice)
            {
                setCoin(Singleton<SaveSystem>.Instance.GetData().Coin);
            }
            shopBuyPrice = buyPrice;
        }//updateShopPrice

        //////////////////////////////////////////////////////////////////////
        // main
        //////////////////////////////////////////////////////////////////////
        private void phaseMain()
        {
            if (PhaseOnceCall())
            {
                // This entry step runs on every return to main, from startup, popups, video, store
                // and options, so the controls are re-enabled and leftover start and store taps
                // are dropped each time.
                setMenuControlEnable(true);
                gameStartFlag = false;
                storeStartFlag = false;
                movieComplete = false;

                // インタースティシャル
                if ((!GlobalData.NoInterstitial) && (!Singleton<SaveSystem>.Instance.GetData_NoAd()))
                {
                    // Shown on each entry unless a video flow set NoInterstitial or GetData_NoAd()
                    // returns true; the flag is cleared right after, so only one entry is skipped.
                    SingletonBaseBehaviour<AdManager>.Instance.ShowInterstitial();
                }
                GlobalData.NoInterstitial = false;
            }

            // Runs before the input checks, so the counter reflects the current shop price on the
            // same frame a start tap is tested.
            updateShopPrice();

            // タイトルへ戻る
            if (Keypad.IsTriggerBackButon())
            {
                setMenuControlEnable(false);
                // The title scene is requested and the menu moves to PHASE_BACK, which has no
                // handler, so no more menu input is read.
                SingletonBaseBehaviour<SceneLoader>.Instance.ChangeSceneAsync("Title", "Menu", true);
                ChangePhase(PHASE_BACK);
                return;
            }
            // At most one request is acted on per frame, in this order: game start, movie, store,
            // options.
            if (checkGameStart()) { return; }
            if (checkMovieStart()) { return; }
            if (checkStoreStart()) { return; }
            if (checkOptionStart()) { return; }
        }//phaseMain

        //////////////////////////////////////////////////////////////////////
        // コインがありません
        //////////////////////////////////////////////////////////////////////
        private void phaseNoCoin()
        {
            if (PhaseOnceCall())
            {
                SingletonBaseBehaviour<Popup>.Instance.Open(Popup.PopupType.MenuNoCoin);
                return;
            }
            switch (SingletonBaseBehaviour<Popup>.Instance.GetResult())
            {
                case Popup.ButtonType.Yes:
                    // Yes goes straight to playing a video, without the MenuAdView confirmation
                    // that the movie button leads to.
                    ChangePhase(PHASE_VIDEO_VIEW);
                    break;
                case Popup.ButtonType.No:
                    ChangePhase(PHASE_MAIN);
                    break;
                // Any other result, including no answer yet, keeps the popup waiting.
                default:
                    break;
            }
        }//phaseNoCoin

        //////////////////////////////////////////////////////////////////////
        // 動画を見てコインをもらう
        //////////////////////////////////////////////////////////////////////
        private void phaseVideoPopup()
        {
            if (PhaseOnceCall())
            {
                SingletonBaseBehaviour<Popup>.Instance.Open(Popup.PopupType.MenuAdView);
                return;
            }
            switch (SingletonBaseBehaviour<Popup>.Instance.GetResult())
            {
                case Popup.ButtonType.Yes:
                    ChangePhase(PHASE_VIDEO_VIEW);
                    break;
                case Popup.ButtonType.No:
                    ChangePhase(PHASE_MAIN);
                    break;
                default:
                    break;
            }
        }//phaseVideoPopup
        //////////////////////////////////////////////////////////////////////
        // 動画を見てコインをもらう
        //////////////////////////////////////////////////////////////////////
        private void phaseVideoView()
        {
            if (PhaseOnceCall())
            {
                // A fresh request is made on entry, and the start and reward flags are reset for
                // this attempt.
                AdManager.Instance.RequestRewardBasedVideo();
                movieStart = false;
                movieComplete = false;
            }
            // After ShowRewardBasedVideo this phase does nothing more; it is left only through the
            // closed or load-error callbacks.
            if (movieStart)
            {
                return;
            }
            // Until a video is loaded or the request times out, this polls on every frame.
            if (AdManager.Instance.IsLoadedRewardBasedVideo())
            {
                // 開始
                AdManager.Instance.ShowRewardBasedVideo();
                // Music is stopped for playback; phaseVideoEnd starts the menu BGM again on entry.
                movieStart = true;
                // BGMを停止
                SingletonBaseBehaviour<Sound>.Instance.StopImmediately();
            }
            else if (AdManager.Instance.IsTimeOutRewardBasedVideo())
            {
                // タイムアウト
                movieStart = false;
                // A timeout leads to the same error popup as a load failure reported by callback.
                ChangePhase(PHASE_VIDEO_ERROR);
            }
        }//phaseVideoView

        //////////////////////////////////////////////////////////////////////
        // エラー表示
        //////////////////////////////////////////////////////////////////////
        private void phaseVideoError()
        {
            if (PhaseOnceCall())
            {
                // Another video is requested on entry so the next attempt may find one already
                // loaded.
                AdManager.Instance.RequestRewardBasedVideo();
                SingletonBaseBehaviour<Popup>.Instance.Open(Popup.PopupType.AdLoadError);
                return;
            }
            switch (SingletonBaseBehaviour<Popup>.Instance.GetResult())
            {
                case Popup.ButtonType.OK:
                    ChangePhase(PHASE_MAIN);
                    break;
            }
        }//phaseVideoError
        //////////////////////////////////////////////////////////////////////
        // ムービー再生終了時の確認
        //////////////////////////////////////////////////////////////////////
        private void phaseVideoEnd()
        {
            if (PhaseOnceCall())
            {
                SingletonBaseBehaviour<Sound>.Instance.PlayBGM(Sound.BGMLabel.Menu);
            }

            // movieComplete is set only by the rewarded callback; it is cleared before paying, so
            // the reward is added once although this method runs every frame.
            if (movieComplete)
            {
                movieComplete = false;
                // e.g. with MovieCoin 50 and 100 coins saved, the save holds 150 and the counter
                // shows 150 minus the shop price.
                addCoin(GameParam.Entity.MovieCoin);
                Singleton<SaveSystem>.Instance.Save();

                AdManager.Instance.RequestRewardBasedVideo();

                SingletonBaseBehaviour<Popup>.Instance.Open(Popup.PopupType.AdBonus, new String[] { GameParam.Entity.MovieCoin.ToString() });
            }

            // Stays in this phase until the popup reports any result other than Undef, then
            // returns to main.
            if (SingletonBaseBehaviour<Popup>.Instance.GetResult() == Popup.ButtonType.Undef)
            {
                return;
            }
            ChangePhase(PHASE_MAIN);
        }//phaseVideoEnd

        //////////////////////////////////////////////////////////////////////
        // ゲームスタート
        //////////////////////////////////////////////////////////////////////
        private void phaseGame()
        {
            if (PhaseOnceCall())
            {
                // コインの減算
                int itemPrice = itemShop.BuyItem();
                // BuyItem's return value is charged only when positive; zero or a negative value
                // leaves the coins unchanged.
                if (0 < itemPrice)
                {
                    Singleton<SaveSystem>.Instance.GetData().Coin -= itemPrice;
                }
                if (bloodAnimator)
                {
                    bloodAnimator.SetBool("Active", true);
                }
            }
            // Waits for CoinCounter's animation to finish before counting the game and requesting
            // the game scene.
            if (CoinCounter.Instance.IsAnimation())
            {
                return;
            }
            // GameCount, which phaseReview00 copies into ReviewGameCount, rises only when a game
            // starts from this phase, not when resuming through the reboot prompt.
            Singleton<SaveSystem>.Instance.GetData().GameCount++;

            gotoGame();
            ChangePhase(PHASE_NEXT);
        }//phaseGame

        //////////////////////////////////////////////////////////////////////
        // ストア
        //////////////////////////////////////////////////////////////////////
        private void phaseStore()
        {
            if (PhaseOnceCall())
            {
                // Opens the window and turns on the filter once; later frames watch for the back
                // key and for the window closing.
                storeWindow.Open();
                filterObject.On();
                return;
            }
            // バックキー
            if (Keypad.IsTriggerBackButon())
            {
                // The back key only asks the window to close; the phase change waits for IsClosed
                // on a later frame.
                storeWindow.Close();
                return;
            }

            if (storeWindow.IsClosed())
            {
                // The banner is hidden only when GetData_NoAd() returns true at the moment the
                // window closes.
                if (Singleton<SaveSystem>.Instance.GetData_NoAd())
                {
                    AdManager.Instance.HideBanner();
                }
                filterObject.Off();
                // Returns through BONUS, REBOOT and REVIEW_00 rather than straight to main, so
                // those checks run again before PHASE_MAIN's entry step.
                ChangePhase(PHASE_BONUS);
            }
        }//phaseStore

        //////////////////////////////////////////////////////////////////////
        // オプション
        //////////////////////////////////////////////////////////////////////
        private void phaseOption()
        {
            if (PhaseOnceCall())
            {
                optionWindow.Open();
                filterObject.On();
                return;
            }
            // バックキー
            if (Keypad.IsTriggerBackButon())
            {
                optionWindow.Close();
                return;
            }

            if (optionWindow.IsClosed())
            {
                filterObject.Off();
                // Options return straight to main, unlike the store.
                ChangePhase(PHASE_MAIN);
            }
        }//phaseOption

        //////////////////////////////////////////////////////////////////////
        // next
        //////////////////////////////////////////////////////////////////////
        private void gotoGame()
        {
            // Used by both the reboot Yes answer and phaseGame, each followed by a change to
            // PHASE_NEXT.
            SingletonBaseBehaviour<SceneLoader>.Instance.ChangeSceneAsync("Game", "Menu", true);
        }//gotoGame
        /// <summary>
        /// Does nothing; the menu stays in this phase after the game scene has been requested.
        /// </summary>
        private void phaseNext()
        {

        }//phaseNext

#endregion // Phase

#region Callback
        //****************************************
        // 報酬ビデオを受け取るＣＢを生成
        //****************************************
        private void setupRewardVideo()
        {
            // Each handler is added once, from phaseSceneInit; OnDestroy clears this ad type's
            // callbacks.
            SingletonBaseBehaviour<AdManager>.Instance.AddCallBackStarted(AdManager.AdType.RewardBasedVideo, onRewardVideoStarted);
            SingletonBaseBehaviour<AdManager>.Instance.AddCallBackFailedToLoad(AdManager.AdType.RewardBasedVideo, onRewardVideoLoadError);
            SingletonBaseBehaviour<AdManager>.Instance.AddCallBackRewarded(AdManager.AdType.RewardBasedVideo, onRewardVideoGetReward);
            SingletonBaseBehaviour<AdManager>.Instance.AddCallBackClosed(AdManager.AdType.RewardBasedVideo, onRewardVideoClosed);

        }//setupRewardVideo

        //****************************************
        // 報酬ビデオ開始
        //****************************************
        private void onRewardVideoStarted()
        {
            // Cleared when playback starts, so only a reward reported during this playback makes
            // phaseVideoEnd pay coins.
            movieComplete = false;
        }//onRewardVideoStarted
        //****************************************
        // 報酬ビデオ読み込み失敗
        //****************************************
        private void onRewardVideoLoadError()
        {
            // Acts only in PHASE_VIDEO_VIEW; load failures at other times, such as for the request
            // made in phaseSceneInit, change nothing.
            if (GetCurrentPhase() == PHASE_VIDEO_VIEW)
            {
                ChangePhase(PHASE_VIDEO_ERROR);
            }
        }//onRewardVideoLoadError
        //****************************************
        // 報酬ビデオ再生完了
        //****************************************
        private void onRewardVideoGetReward()
        {
            // Read and cleared by phaseVideoEnd, which pays MovieCoin only when this is set.
            movieComplete = true;
        }//onRewardVideoGetReward
        //****************************************
        // 報酬ビデオクローズ（再生終了し、画面を閉じた）
        //****************************************
        private void onRewardVideoClosed()
        {
            // Switches to PHASE_VIDEO_END from whatever phase is current, whether or not a reward
            // was reported.
            ChangePhase(PHASE_VIDEO_END);
        }//onRewardVideoClosed
#endregion // Callback

#region Update
        //****************************************
        // コインカウンタの更新
        //****************************************
        private void updateCoinCounter()
        {
            // CoinCounter's value can be negative, because setCoin passes the coins minus the shop
            // price.
            int val = CoinCounter.Instance.GetCoin();
            coinCounterText.text = val.ToString();
            if (0 <= val)
            {
                coinCounterText.color = PlusColor;
            }
            else
            {
                coinCounterText.color = MinusColor;
            }
        }//updateCoinCounter
#endregion // Update

#region Animation
        /// <summary>
        /// UI演出開始
        /// </summary>
        private void startUI()
        {
            // Sets the Active parameter that OnAwake cleared, starting the contents animation once
            // the fade-out is done.
            contentsAnimator.SetBool("Active", true);
        }//startUI

        /// <summary>
        /// IAnimationStateReciever# OnRecieveStateEnter UIアニメーションが始まる
        /// </summary>
        /// <param name="state"></param>
        /// <param name="animator"></param>
        /// <param name="stateInfo"></param>
        /// <param name="layerIndex"></param>
        public void OnRecieveStateEnter(CommonAnimationState state, Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            switch (state.state)
            {
                // Entering Idle, in any phase, re-enables all menu controls and the item shop;
                // other states are ignored.
                case AnimationState.Idle:
                    this.setMenuControlEnable(true);
                    break;
            }
        }//OnRecieveStateEnter

        /// <summary>
        /// 実装しなくてはいけない IAnimationStateReciever メソッド
        /// </summary>
        public void OnRecieveStateExit(CommonAnimationState state, Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
        /// <summary>
        /// 実装しなくてはいけない IAnimationStateReciever メソッド
        /// </summary>
        public void OnRecieveStateUpdate(CommonAnimationState state, Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
#endregion // Animation

        //******************************************************************
    }//Menu
}//QuavoNor
