/*
 * Runs the end-of-game result screen as one coroutine chain started by StartResult: open the
 * window, count the score up, count the combo up, then either ask about continuing or wait for OK,
 * then close. Each step is a coroutine that yields until its animation, tween or button press
 * finishes, so the steps never overlap. StartResult fills the fields the steps read, and callers
 * poll IsEndResult until it turns true and then read IsContinue. Button listeners are added inside
 * the step that needs them and removed at its end, and the buttons stay disabled until their step
 * enables them.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;

namespace QuavoNor
{
    //リザルトウィンドウ
	public class ResultWindow : BaseBehaviour
    {
        [SerializeField]
        private Canvas resultCanvas;
        /// <summary>
        /// Seconds each count-up tween takes to go from zero to its target; the same duration is
        /// used however large the target is.
        /// </summary>
        [SerializeField]
        private float resultCountTime;
        [SerializeField]
        private ResultModule resultModule;
        [SerializeField]
        private ContinueModule continueModule;
        /// <summary>
        /// Values counted up to on the score and combo texts; bestScore and bestCombo are written
        /// directly without animation.
        /// </summary>
        private int targetScore;
        private int bestScore;
        private int targetCombo;
        private int bestCombo;
        /// <summary>
        /// Set false on wake and by StartResult, and true only after the close animation ends and
        /// the canvas is hidden.
        /// </summary>
        private bool isEnd;
        /// <summary>
        /// Chooses which final step runs: the continue countdown when true, the OK button when
        /// false; it is also passed to resultModule.Open.
        /// </summary>
        private bool continueCheckEnable;
        /// <summary>
        /// Reset to false when the countdown starts, so timing out or pressing No both leave it
        /// false.
        /// </summary>
        private bool selectedContinueFlag;              //コンティニューを選択したかどうか
        /// <summary>
        /// One builder reused by every text setter; each setter clears it by setting Length to 0
        /// before appending.
        /// </summary>
        private StringBuilder strBuilder = new StringBuilder(4);
        /// <summary>
        /// When true, the matching count-up ends with the highscore sound and the new-record
        /// animation.
        /// </summary>
        private bool newScoreFlag;
        private bool newComboFlag;

        public override void OnAwake()
        {
            isEnd = false;          //終わったフラグを降る
            // The canvas and both modules start hidden until StartResult shows them.
            setVisible(false);
        }
        public override void OnStart()
        {
        }
        public override void OnUpdate()
        {
        }
        private void setVisible(bool enable)
        {
            resultCanvas.enabled = enable;
            resultModule.gameObject.SetActive(enable);
            continueModule.gameObject.SetActive(enable);
        }
        private void setScoreText(int value)
        {
            strBuilder.Length = 0;
            strBuilder.Append(value);
            resultModule.ScoreText.text = strBuilder.ToString();
        }
        private void setComboText(int value)
        {
            strBuilder.Length = 0;
            strBuilder.Append(value);
            resultModule.ComboText.text = strBuilder.ToString();
        }
        private void setContinueTimeText(float time)
        {
            // Clamps to the limit, then floors: with a limit of 10, 10.98 shows 10 and 9.99 shows
            // 9.
            time = Mathf.Min(time, GameParam.Entity.ContinueTimeLimit);
            strBuilder.Length = 0;
            strBuilder.Append(Mathf.FloorToInt(time));
            continueModule.TimerText.text = strBuilder.ToString();
        }

        private IEnumerator updateWaitWindowOpen()
        {
            // Passes the continue flag to the result panel; the continue panel is opened with the
            // countdown limit only when continuing is offered, and hidden otherwise.
            resultModule.Open(continueCheckEnable);
            if (continueCheckEnable)
            {
                continueModule.Open(GameParam.Entity.ContinueTimeLimit);
            }
            else
            {
                continueModule.gameObject.SetActive(false);
            }

            // コンテニューテキストを切り替え
            if (Singleton<SaveSystem>.Instance.GetData_NoAd())
            {
                // 広告削除済みの場合テキストを変更
                continueModule.ContinueText.SetMessageData("PopupContinueNoAd");
            }
            else
            {
                continueModule.ContinueText.SetMessageData("PopupContinue");
            }
            // Must follow SetMessageData so the newly chosen key is the one shown.
            continueModule.ContinueText.ApplyLocalizeData();

            //ハイスコアを入れる
            resultModule.HighScoreText.text = bestScore.ToString();
            resultModule.BestComboText.text = bestCombo.ToString();
            // Both new-record animations are hidden here and shown later only by the count-up
            // steps, when their flag is set.
            resultModule.NewRecordAnim.gameObject.SetActive(false);
            resultModule.NewComboAnim.gameObject.SetActive(false);

            // アニメーション終了待ち
            while (resultModule.IsOpenAnimation)
            {
                // Returns only once the open animation has finished, so counting never starts
                // under it.
                yield return null;
            }
        }

        private IEnumerator updateScoreCountUp()
        {
            int score = 0;
            bool resultEnd = false;
            // The score tween runs in a sequence with a 0.2 second delay, driving a local counter
            // and the score text each step from 0 to targetScore.
            Sequence seqResult = DOTween.Sequence();
            seqResult.SetDelay(0.2f);
            seqResult.Append(DOTween.To(() => score, x => { score = x; setScoreText(x); }, targetScore, resultCountTime).SetEase(Ease.Linear));
            seqResult.OnComplete(() => { resultEnd = true; });

            // 終了かタップでスキップできるようにする
            while (!resultEnd)
            {
                // A tap that begins this frame kills the sequence with completion, so the setter
                // writes targetScore at once and OnComplete still sets resultEnd, ending the loop
                // on the next check.
                if (TouchPanel.Instance.GetTouchState() == TouchPanel.TouchState.Began)
                {
                    seqResult.Kill(true);
                }
                yield return null;
            }

            // スコア演出
            if (newScoreFlag)
            {
                // Plays only after counting has finished or been skipped.
                Sound.Instance.PlaySE(Sound.SELabel.game_highscore);
                resultModule.NewRecordAnim.gameObject.SetActive(true);
                resultModule.NewRecordAnim.Play("ResultAnm_NewRecord(In)");
            }
        }
        /// <summary>
        /// Mirrors the score count-up for the combo text and its new-combo animation, with the same
        /// delay, duration and tap-to-skip.
        /// </summary>
        private IEnumerator updateComboCountUp()
        {
            int combo = 0;
            bool resultEnd = false;
            Sequence seqResult = DOTween.Sequence();
            seqResult.SetDelay(0.2f);
            seqResult.Append(DOTween.To(() => combo, x => { combo = x; setComboText(x); }, targetCombo, resultCountTime).SetEase(Ease.Linear));
            seqResult.OnComplete(() => { resultEnd = true; });

            // 終了かタップでスキップできるようにする
            while (!resultEnd)
            {
                if (TouchPanel.Instance.GetTouchState() == TouchPanel.TouchState.Began)
                {
                    seqResult.Kill(true);
                }
                yield return null;
            }

            // スコア演出
            if (newComboFlag)
            {
                Sound.Instance.PlaySE(Sound.SELabel.game_highscore);
                resultModule.NewComboAnim.gameObject.SetActive(true);
                resultModule.NewComboAnim.Play("ResultAnm_NewRecord(In)");
            }
        }

        //リザルト終了待機
        private IEnumerator updateResultEndWait()
        {
            // The OK button stays disabled for this half second, because updateResult disabled it
            // before the window opened.
            yield return new WaitForSeconds(0.5f);

            bool clickResultOK = false;

            // The listener only sets a local flag, which the loop below polls once per frame.
            resultModule.OkButton.onClick.AddListener(() =>
            {
                clickResultOK = true;
            });

            resultModule.OkButton.enabled = true;

            while (!clickResultOK)
            {
                yield return null;
            }
            Sound.Instance.PlaySE(Sound.SELabel.sys_ok);            
            // Listeners are removed so a later StartResult does not stack a second handler on the
            // same button.
            resultModule.OkButton.onClick.RemoveAllListeners();
        }

        //コンティニュー確認
        private IEnumerator updateContinueCheck()
        {
            // Waits for the continue panel's open animation before the buttons and countdown
            // start.
            while (continueModule.IsOpenAnimation)
            {
                yield return null;
            }

            bool clickYes = false;
            bool clickNo = false;

            continueModule.YesButton.onClick.AddListener(() =>
            {
                clickYes = true;
            });
            continueModule.NoButton.onClick.AddListener(() =>
            {
                clickNo = true;
            });


            continueModule.YesButton.enabled = true;
            continueModule.NoButton.enabled = true;

            // The bar drains from full to empty once per second and loops ContinueTimeLimit times,
            // so it lasts ContinueTimeLimit seconds; its completion is what ends the countdown.
            continueModule.TimerImage.fillAmount = 1f;
            Sequence seqTimeBar = DOTween.Sequence();
            seqTimeBar.Append(continueModule.TimerImage.DOFillAmount(0f,1f).SetEase(Ease.Linear));
            seqTimeBar.SetLoops(GameParam.Entity.ContinueTimeLimit);

            bool endFlag = false;
            // The text tween counts timeCount down from the limit to 0 over the same duration.
            // Whenever the whole-second part changes, the text shows x + 1 floored, which is the
            // seconds left rounded up, and changeText asks OnUpdate to play the countdown sound
            // once. With a limit of 5, x reaching 4.98 shows 5, and 3.99 shows 4.
            float timeCount = GameParam.Entity.ContinueTimeLimit;
            bool changeText = false;
            Sequence seqTimeText = DOTween.Sequence();
            seqTimeText.Append(
                DOTween.To(() => timeCount, x => { if (Mathf.FloorToInt(x) != Mathf.FloorToInt(timeCount)) { changeText = true; setContinueTimeText(x + 1f); } timeCount = x; }, 
                    0, GameParam.Entity.ContinueTimeLimit).SetEase(Ease.Linear).OnUpdate(() =>
                {
                    if (changeText)
                    {
                        Sound.Instance.PlaySE(Sound.SELabel.game_countdown);
                        changeText = false;
                    }
                })
            );
            // Timeout shows 0 and sets endFlag; selectedContinueFlag stays false.
            seqTimeBar.OnComplete(() =>
            {
                setContinueTimeText(0f);
                endFlag = true;
            });

            selectedContinueFlag = false;

            while (!endFlag)
            {
                // A click kills both tweens before OnComplete can run, so a chosen answer never
                // shows the 0 text; Yes sets the continue flag, No leaves it false.
                if (clickYes || clickNo)
                {
                    if (clickYes)
                    {
                        selectedContinueFlag = true;
                        Sound.Instance.PlaySE(Sound.SELabel.sys_ok);
                    }
                    else
                    {
                        Sound.Instance.PlaySE(Sound.SELabel.sys_cancel);
                    }
                    seqTimeBar.Kill();
                    seqTimeText.Kill();
                    break;
                }
                yield return null;
            }

            // The buttons are disabled and cleared whether the step ended by a click or by
            // timeout.
            continueModule.YesButton.enabled = false;
            continueModule.NoButton.enabled = false;
            continueModule.YesButton.onClick.RemoveAllListeners();
            continueModule.NoButton.onClick.RemoveAllListeners();
        }

        private IEnumerator updateResult()
        {
            // Resets the texts and disables all buttons before the window opens, so no earlier
            // values or clicks carry over.
            setVisible(true);
            setScoreText(0);
            setComboText(0);
            resultModule.OkButton.enabled = false;
            continueModule.YesButton.enabled = false;
            continueModule.NoButton.enabled = false;

            //ウィンドウオープン
            yield return updateWaitWindowOpen();

            // スコアカウントアップ
            yield return updateScoreCountUp();

            // コンボカウントアップ
            yield return updateComboCountUp();

            // ゲームオーバー演出
            if (continueCheckEnable)
            {
                yield return updateContinueCheck();
            }
            else
            {
                yield return updateResultEndWait();
            }

            // Both final branches end here: the result panel closes and the flow waits for its
            // close animation.
            resultModule.Close();
            while (resultModule.IsCloseAnimation)
            {
                yield return null;
            }

            setVisible(false);
            // Set last, so IsEndResult turns true only after the window is hidden and IsContinue
            // already holds the answer.
            isEnd = true;
        }
        /// <summary>
        /// newScore and newCombo choose whether the new-record animations play; highScore and
        /// maxCombo are shown as the best values.
        /// </summary>
        public void StartResult(int score, int highScore, bool newScore, int combo,int maxCombo,bool newCombo, bool continueCheck)
        {
            targetScore = score;
            bestScore = highScore;
            newScoreFlag = newScore;
            targetCombo = combo;
            bestCombo = maxCombo;
            newComboFlag = newCombo;
            isEnd = false;
            selectedContinueFlag = false;
            continueCheckEnable = continueCheck;
            StartCoroutine(updateResult());
        }
        public bool IsEndResult()
        {
            return isEnd;
        }
        public bool IsContinue()
        {
            return selectedContinueFlag;
        }
    }
}
