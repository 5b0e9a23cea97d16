/*
 * Runs the player's shooting: it keeps a list of live Ball components, and while shooting is
 * enabled it reads one touch through TouchPanel, turns a downward drag into a ground-plane
 * velocity, and fires BallCount balls one after another from a coroutine, taking pooled objects
 * when the list runs short. SetBackBallPos records where the next volley starts, and
 * SetShotEnable(true) copies that X into backBallPosX, from which addBall spawns. Laser mode swaps
 * the ball type for a single volley. The conversion effects and the continue effect run as
 * coroutines that raise flags, which callers poll through IsChangeLaserBallEnd and IsEndContinue.
 * SetShotEnable(false) ends a cycle and lets SetBackBallPos accept a new position.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Es.InkPainter;
using UnityEngine;

namespace QuavoNor
{
    /// <summary>
    /// ボール管理管理
    /// </summary>
    public class BallManager : SingletonBaseBehaviour<BallManager>
    {
        /// <summary>
        /// ボールのプレハブ
        /// </summary>
        [SerializeField] GameObject ballPrefab;

        /// <summary>
        /// レーザーのプレハブ
        /// </summary>
        [SerializeField] GameObject laserPrefab;

        /// <summary>
        /// 初期ボール数
        /// </summary>
        [SerializeField] public int InitBallCount;

        /// <summary>
        /// ボールが発射する位置
        /// </summary>
        [SerializeField] float ballShotPosZ;

        /// <summary>
        /// ボール発射タッチ位置２乗保持変数
        /// </summary>
        Vector3 touchStartPos;

        /// <summary>
        /// Shows how many balls are left to fire. It is hidden in OnAwake, shown and placed on the
        /// waiting ball by SetShotEnable(true), and counted down by onShotUpdate.
        /// </summary>
        [SerializeField]
        BallCounterUI counterUI;

        /// <summary>
        /// Local Euler angles given to normal balls in addBall; laser balls get zero instead.
        /// </summary>
        [SerializeField]
        Vector3 ballDefaultRotate;

        /// <summary>
        /// Raw 2D start point, kept unswapped so checkEnableShotDegree can compare it with later 2D
        /// touch points after touchStartPos has had its Y and Z swapped.
        /// </summary>
        Vector2 touchStartPos2;

        /// <summary>
        /// ボール発射終了タッチ位置２乗保持変数
        /// </summary>
        Vector3 touchEndPos;

        /// <summary>
        /// ボール格納リスト
        /// </summary>
        List<Ball> ballList;

        /// <summary>
        /// ボールの発射位置一時変数
        /// </summary>
        Vector3 shotPos;

        /// <summary>
        /// 次回発射ボールのX軸位置
        /// </summary>
        float backBallPosX;

        /// <summary>
        /// ボール発射位置のX軸位置
        /// </summary>
        float nextBallPosX;

        /// <summary>
        /// ボール発射許可判定
        /// </summary>
        bool shotEnable;

        /// <summary>
        /// ボール発射フラグ
        /// </summary>
        bool touchStart;

        /// <summary>
        /// ボール発射許可フラグ
        /// </summary>
        bool isShot;

        /// <summary>
        /// ボール発射位置再設定フラグ
        /// </summary>
        bool setBackBallFlag;

        /// <summary>
        /// レーザーモード起動フラグ
        /// </summary>
        bool laserModeFlag;

        /// <summary>
        /// ボール変身アニメ再生中フラグ
        /// </summary>
        bool changeBallRun;

        /// <summary>
        /// コンティニュー演出中
        /// </summary>
        bool continueEvent;

		/// <summary>
		/// Half-length of the line from GetShotLinePoints, which runs from X -6 to X +6 at
		/// ballShotPosZ.
		/// </summary>
		const float SHOTLINE_LENGTH_X = 6f;
		/// <summary>
		/// Built on the first GetShotLinePoints call and then reused.
		/// </summary>
		Vector3[] shotLinePos = null;

		/// <summary>
		/// Writes through BallCount are clamped, but OnAwake and this initializer set the field
		/// directly.
		/// </summary>
		int _ballCount = 1;
        public int BallCount
        {
            get	{ return _ballCount; }
            // Clamps to the configured maximum; for example, with BallCountMax 50, setting 80
            // stores 50 and setting 10 stores 10.
            set	{ _ballCount = Mathf.Min(value, BaseScriptableObject<GameParam>.Entity.BallCountMax); }
        }

        /// <summary>
        /// 次ボール位置
        /// </summary>
        public float NextBallPosX
        {
            get { return nextBallPosX; }
        }

        /// <summary>
        /// ボール発射りすposZ
        /// </summary>
        public float BallShotPosZ
        {
            get { return ballShotPosZ; }
        }

        /// <summary>
        /// 初期化
        /// ※ １フレーム目
        /// </summary>
        public override void OnAwake()
        {
            ballList = new List<Ball>();
            _ballCount = InitBallCount;
            // An InitBallCount of zero becomes 1 so a volley fires at least one ball; only zero is
            // replaced.
            if (_ballCount == 0)
            {
                _ballCount = 1;
            }
            setBackBallFlag = false;
            counterUI.SetActive(false);
        }

        /// <summary>
        /// 初期化
        /// ※ ２フレーム目
        /// </summary>
        public override void OnStart()
        {

        }

        /// <summary>
        /// Maps a screen-space drag (x, y) onto the ground plane (x, z) the balls travel on; for
        /// example (3, 5, 0) becomes (3, 0, 5).
        /// </summary>
        void switchVectorYZ(ref Vector3 vec)
        {
            float tmp = vec.z;
            vec.z = vec.y;
            vec.y = tmp;
        }

        /// <summary>
        /// 発射可能な角度かチェック
        /// </summary>
        bool checkEnableShotDegree(Vector2 startPos, Vector2 endPos)
        {
            // Vector2.Angle gives an unsigned angle from 0 to 180 between straight down and the
            // drag, so the limit applies equally to the left and the right. With a limit of 80, a
            // drag down and to the left at 45 degrees passes and a sideways drag at 90 degrees
            // fails.
            float degree = Vector2.Angle(Vector2.down, endPos - startPos);
            if (BaseScriptableObject<GameParam>.Entity.BallShotLimitDegree < Mathf.Abs(degree))
            {
                return false;
            }

            return true;
        }

        void updateTouchStart()
        {
            touchStartPos2 = TouchPanel.Instance.GetTouchPoint(0);
            // Unityの仕様で２次元を３次元に変換すると、Yが０で入ってしまうため、３次元に２次元を代入する
            touchStartPos = touchStartPos2;
            // Aims from the first ball in the list, so the list must not be empty here;
            // SetShotEnable(true) adds a ball when it is empty.
            shotPos = ballList[0].transform.position;
            ShotUI.Instance.SetLaserFlag(laserModeFlag);
            ShotUI.Instance.SetBallPos(shotPos);
            ShotUI.Instance.SetStartTouchPos(touchStartPos);
            // The swap comes after ShotUI has received the screen-space point, so the UI keeps
            // screen coordinates and touchStartPos moves to the ground-plane layout used for the
            // velocity.
            switchVectorYZ(ref touchStartPos);
        }

        void updateTouch()
        {
            if (!touchStart) { return; }

            // A drag outside the allowed angle only hides the guide; the touch is still live, and
            // moving back inside the range shows the guide again.
            if (!checkEnableShotDegree(touchStartPos2, TouchPanel.Instance.GetTouchPoint(0)))
            {
                ShotUI.Instance.SetVisible(false);
                return;
            }

            ShotUI.Instance.SetVisible(true);
            ShotUI.Instance.SetCurrentTouchPos(TouchPanel.Instance.GetTouchPoint(0));
        }

        void updateTouchEnd()
        {
            if (!touchStart) { return; }

            // Releasing outside the allowed angle cancels the shot. OnUpdate then clears
            // touchStart, so the player has to start a new touch.
            if (!checkEnableShotDegree(touchStartPos2, TouchPanel.Instance.GetLastTouchPoint(0)))
            {
                ShotUI.Instance.ClearTouchUI();
                return;
            }

            touchEndPos = TouchPanel.Instance.GetLastTouchPoint(0);

            switchVectorYZ(ref touchEndPos);
            // A release at the start point gives no direction, so nothing fires and isShot stays
            // false.
            if (touchStartPos == touchEndPos) { return; }

            // Start minus end makes the ball fly opposite to the drag. Dragging from screen (0, 0)
            // to (0, -100) swaps to (0, 0, 0) and (0, 0, -100), which gives (0, 0, 100), so the
            // ball moves along +Z at BallSpeed.
            Vector3 v = touchStartPos - touchEndPos;
            v.Normalize();
            v *= BaseScriptableObject<GameParam>.Entity.BallSpeed;

            StartCoroutine(onShotUpdate(v));
            // Set as soon as the volley begins, before the coroutine has fired all its balls; it
            // stays true until SetShotEnable(false).
            isShot = true;
            ShotUI.Instance.ClearTouchUI();
        }

        IEnumerator onShotUpdate(Vector3 shootVec)
        {
            WaitForSeconds waitSeconds = new WaitForSeconds(BaseScriptableObject<GameParam>.Entity.BallShotWait);

            // The mode is copied and cleared, so the whole volley uses the mode in force at
            // release and laser mode lasts for one volley only.
            bool laserShot = laserModeFlag;
            laserModeFlag = false;

            // Existing balls in the list are fired first and new ones are added for the rest.
            // BallCount is read again on each pass.
            for (int i = 0; i < BallCount; ++i)
            {
                Ball ball = null;
                if (i < ballList.Count)
                {
                    ball = ballList[i];
                }
                else
                {
                    ball = addBall(laserShot);
                }

                // Shows the count including the ball being fired now; with BallCount 3 it shows 3,
                // then 2, then 1.
                counterUI.SetCount(BallCount - i);

                ball.Shoot(shootVec, laserShot);
                // The wait also follows the last ball, so the counter is hidden one BallShotWait
                // after the final shot.
                yield return waitSeconds;
            }

            counterUI.SetActive(false);
        }

        /// <summary>
        /// 更新
        /// </summary>
        public override void OnUpdate()
        {
            if (!shotEnable) { return; }

            // The three state checks are independent, but a single state value is read each frame,
            // so at most one branch runs.
            TouchPanel.TouchState touchState = TouchPanel.Instance.GetTouchState(0);
            if (touchState == TouchPanel.TouchState.Began)
            {
                touchStart = true;
                updateTouchStart();
            }

            if ((touchState == TouchPanel.TouchState.Moved) || (touchState == TouchPanel.TouchState.Stationary))
            {
                updateTouch();
            }

            if (touchState == TouchPanel.TouchState.Ended)
            {
                updateTouchEnd();
                // Cleared after the release, so Moved or Ended states without a new Began are
                // ignored by updateTouch and updateTouchEnd.
                touchStart = false;
            }
        }

        Ball addBall(bool laser)
        {
            Vector3 pos;
            pos.x = backBallPosX;
            // The Y position is half the ball size, the same value used below as its uniform
            // scale.
            pos.y = GameParam.GetBallSize(laser) * 0.5f;
            pos.z = ballShotPosZ;
            // The rotation always comes from ballPrefab, even for lasers; localEulerAngles below then
            // sets the final angles.
            GameObject obj = ObjectPool.Instance.GetGameObject((laser ? laserPrefab : ballPrefab) , pos, ballPrefab.transform.rotation);

            float scale = GameParam.GetBallSize(laser);
            obj.transform.SetLocalScale(scale);
            obj.transform.localEulerAngles = laser ? Vector3.zero : ballDefaultRotate;

            Ball ball = obj.GetComponent<Ball>();
            // The ball joins the list before Setup, and the remove callback below takes it out
            // again when it is deleted.
            ballList.Add(ball);
            ball.Setup(laser);

            ball.SetRemoveCallback(onBallRemove);

            return ball;
        }

        /// <summary>
        /// ボールを分身させる
        /// </summary>
        public Ball Split(Ball ball)
        {
            if (null == ball)
            {
                return null;
            }

            bool laserFlag = ball.IsLaser();
            // The child has the same type as its parent and starts at its position, and is then
            // fired with the parent's velocity turned about the Y axis.
            Ball childBall = addBall(laserFlag);
            Vector3 v = ball.GetVelocity();
            childBall.transform.localPosition = ball.transform.localPosition;

            float degree = BaseScriptableObject<GameParam>.Entity.GmkBall.ShotDegree;
            if (0 < v.x)
            {
                degree = -degree;        // 右方向に進んでいた場合は角度を反転
            }
            // Turning about Y keeps the speed and changes only the heading. With ShotDegree 30, a
            // parent moving left gives a child turned +30 degrees, and a parent moving right gives
            // one turned -30; at v.x of exactly 0 the positive angle is used.
            Vector3 shootVec = Quaternion.Euler(0f, degree, 0f) * v;

            childBall.Shoot(shootVec, laserFlag);

            return childBall;
        }

        /// <summary>
        /// レーザーモードへの以降
        /// </summary>
        public void SetLaserMode()
        {
            laserModeFlag = true;
        }

        /// <summary>
        /// コレーザーモードのチェック
        /// </summary>
        public bool IsLaserMode()
        {
            return laserModeFlag;
        }

        /// <summary>
        /// １つ前のボールがレーザーモードかチェック
        /// </summary>
        public bool IsLaserModePrev()
        {
            // Only the first ball is checked, as the type of the current set.
            if (ballList.Count == 0) { return false; }
            if (!ballList[0].IsLaser()) { return false; }

            return true;
        }

        /// <summary>
        /// ボール削除時に呼び出すコールバック
        /// </summary>
        void onBallRemove(Ball ball)
        {
            // Called back when a ball is deleted. The loops that call Delete on ballList[0] end
            // only because each call removes that ball from the list here.
            ballList.Remove(ball);
        }

        /// <summary>
        /// ボールを通常のボールに変身させる
        /// </summary>
        public void ChangeNormalBall()
        {
            if (ballList.Count == 0) { return; }
            if (!ballList[0].IsLaser()) { return; }

            // 音再生
            Sound.Instance.PlaySE(Sound.SELabel.game_change_normal_ball);

            // ボールを削除
            while (0 < ballList.Count)
            {
                ballList[0].Delete();
            }

            // After clearing all balls, a single stopped normal ball is placed at the next start
            // X.
            backBallPosX = nextBallPosX;
            Ball ball = addBall(false);
            ball.Stop();
        }

        public void PlayChangeLaserEffect()
        {
            if (ballList.Count == 0) { return; }
            if (!ballList[0].IsLaser()) { return; }

            // 音再生
            Sound.Instance.PlaySE(Sound.SELabel.game_change_penetrate_ball);
            // The effect plays at the first ball's position, which the checks above require to be
            // a laser ball.
            EffectManager.Instance.Play(EffectLabel.ChangeLaser, ballList[0].transform.localPosition);
        }

        /// <summary>
        /// Scale the current ball shrinks to before it is replaced by the laser ball.
        /// </summary>
        static Vector3 BALLCHANGE_MIN_SCALE = new Vector3(0.1f, 0.1f, 0.1f);
        /// <summary>
        /// ボールを貫けるボールに変身させる
        /// </summary>
        public void ChangeLaserBall()
        {
            if (ballList.Count == 0) { return; }
            if (ballList[0].IsLaser()) { return; }

            // The change runs over several frames; callers poll IsChangeLaserBallEnd to learn when
            // it has finished.
            StartCoroutine(onChangeLaserBall());
        }

        IEnumerator onChangeLaserBall()
        {
            // StartCoroutine runs this method up to its first yield straight away, so the flag is
            // already set when ChangeLaserBall returns.
            changeBallRun = true;

            bool animEnd = false;

            // 音再生
            Sound.Instance.PlaySE(Sound.SELabel.game_change_penetrate_ball);

            // 縮小アニメーション開始
            ballList[0].transform.DOScale(BALLCHANGE_MIN_SCALE, 0.1f).OnComplete(()=>
            {
                animEnd = true;
            });

            // 縮小アニメーションの終了待ち
            while (!animEnd)
            {
                yield return null;
            }

            // ボールを削除
            while (0 < ballList.Count)
            {
                ballList[0].Delete();
            }

            // レーザーボール生成
            backBallPosX = nextBallPosX;

            // レーザーボールサイズ取得
            float radius = GameParam.GetBallSize(true);

            // 生成位置が範囲外であれば修正
            float stageWidthHalf = StageObject.Instance.GetStageWidth() * 0.5f;
            // Pulls the laser ball inside the stage. With a stage width of 10 (half 5) and a
            // radius of 0.5, an X of -4.8 gives -5.3, which is below -5, so X becomes -5 + 0.5 +
            // 0.01 = -4.49.
            if (backBallPosX - radius < -stageWidthHalf)
            {
                backBallPosX = -stageWidthHalf + radius + 0.01f;
            }
            else if (stageWidthHalf < backBallPosX + radius)
            {
                backBallPosX = stageWidthHalf - radius - 0.01f;
            }

            Ball laserBall = addBall(true);
            laserBall.Stop();

            // 　変身演出
            Vector3 effPos = laserBall.transform.localPosition;
            effPos.y = 0f;
            EffectManager.Instance.Play(EffectLabel.ChangeLaser, effPos);

            animEnd = false;
            // The laser ball starts at scale zero and grows to its laser size over 0.1 seconds.
            laserBall.transform.SetLocalScale(0f);
            laserBall.transform.DOScale(Vector3.one * GameParam.GetBallSize(true), 0.1f).OnComplete(()=>
            {
                animEnd = true;
            });

            // アニメーションの終了待ち
            while (!animEnd)
            {
                yield return null;
            }

            changeBallRun = false;
        }

        /// <summary>
        /// ボールを貫けるボールに変身終了したかチェック
        /// </summary>
        public bool IsChangeLaserBallEnd()
        {
            return !changeBallRun;
        }

        /// <summary>
        /// 発射許可を設定
        /// ※ 発射条件や内部設定を行う
        /// </summary>
        public void SetShotEnable(bool enable)
        {
            // Passing the current value does nothing, so repeated calls neither add balls nor
            // reset the cycle flags.
            if (enable == shotEnable)
            {
                return;
            }

            shotEnable = enable;

            if (enable)
            {
                // The spawn X comes from the position accepted by SetBackBallPos in the previous
                // cycle.
                backBallPosX = nextBallPosX;

                Ball ball = null;

                // ボールがすでにあるかチェック
                if (0 < ballList.Count)
                {
                    // An existing ball is reused where it stands; only newly added balls are
                    // placed at backBallPosX.
                    ball = ballList[0];
                }
                else
                {
                    ball = addBall(laserModeFlag);
                }
                ball.Stop();

                counterUI.SetActive(true);
                counterUI.SetCount(BallCount);
                counterUI.SetPosition((ball.gameObject.transform.localPosition));
            }
            else
            {
                ShotUI.Instance.ClearTouchUI();
                // Clearing this lets SetBackBallPos accept a position for the next volley.
                setBackBallFlag = false;
                isShot = false;
            }
        }

        /// <summary>
        /// コンティニューイベントの開始リクエスト
        /// </summary>
        public void StartContinue()
        {
            // With no balls there is nothing to animate, so IsEndContinue reports the event as
            // finished at once.
            if (ballList.Count <= 0)
            {
                continueEvent = false;
                return;
            }

            StartCoroutine(onStartContinue());
        }

        /// <summary>
        /// コンティニュー演出
        /// </summary>
        IEnumerator onStartContinue()
        {
            continueEvent = true;

            if (ballList.Count <= 0)
            {
                continueEvent = false;
                yield break;
            }

            Ball ball = ballList[0];
            Vector3 defaultPos = ball.transform.localPosition;
            float moveTime = BaseScriptableObject<GameParam>.Entity.EnemyContinueBackTime;

            bool completeFlag = false;
            Sequence seq = DOTween.Sequence();
            // The ball moves 1.4 back along Z and then 1.4 forward again, ending where it began.
            // With EnemyContinueBackTime at 1 second, it spends 0.3 s going back and 0.7 s
            // returning.
            seq.Append(ball.transform.DOMoveZ(-1.4f, moveTime * 0.3f).SetRelative().SetEase(Ease.OutQuad));
            seq.Append(ball.transform.DOMoveZ(1.4f, moveTime * 0.7f).SetRelative().SetEase(Ease.InQuad));
            seq.AppendCallback(()=>{ completeFlag = true; });

            while (!completeFlag)
            {
                yield return null;
            }

            continueEvent = false;
        }

        /// <summary>
        /// コンティニューイベントの終了チェック
        /// </summary>
        public bool IsEndContinue()
        {
            return !continueEvent;
        }

        /// <summary>
        /// ショットのカウントUIを非表示にする
        /// </summary>
        public void HideShotCountUI()
        {
            counterUI.SetActive(false);
        }

        /// <summary>
        /// すべてのボールを削除する
        /// </summary>
        public void DeleteBalls()
        {
            // ボールを削除
            while (0 < ballList.Count)
            {
                ballList[0].Delete();
            }
        }

        /// <summary>
        /// ボールが発射時点まで戻ったかチェック
        /// </summary>
        public bool IsBallGoneBack()
        {
            return setBackBallFlag;
        }

        /// <summary>
        /// 発射後のボール停止点座標をX座標を設定
        /// </summary>
        public bool SetBackBallPos(Vector3 pos)
        {
            // 発射位置再設定済みか
            if (setBackBallFlag)
            {
                // The first call in a cycle wins; later calls return false until
                // SetShotEnable(false) clears the flag.
                return false;       // 再設定済み
            }

            setBackBallFlag = true;
            nextBallPosX = pos.x;
            return true;
        }

        /// <summary>
        /// 動いているボールの数を返す
        /// </summary>
        public int GetActiveCount()
        {
            if (ballList.Count == 0) { return 0; }

            int c = 0;
            for (int i = 0; i < ballList.Count; ++i)
            {
                // Counts every ball whose NextBallFlag is false.
                if (!ballList[i].NextBallFlag) { ++c; }
            }

            return c;
        }

        public bool IsShot()
        {
            return isShot;
        }

        public bool IsInnerStage(Vector3 pos, float radius)
        {
            return StageObject.Instance.IsInnerStage(pos, radius);
        }

        /// <summary>
        /// Restores the count (clamped through BallCount), the start X and laser mode. These take
        /// effect from the next SetShotEnable(true).
        /// </summary>
        public void Reboot(int ballCount, float posX, bool laserFlag)
        {
            BallCount = ballCount;
            nextBallPosX = posX;
            laserModeFlag = laserFlag;
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are removed unless DEBUG_MODE
        /// is defined; the same applies to dbgGameOverStart.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_MODE")]
        public void dbgSetLaserMode()
        {
            laserModeFlag = true;

            if (shotEnable)
            {
                // ボールを削除
                while (0 < ballList.Count)
                {
                    ballList[0].Delete();
                }

                backBallPosX = nextBallPosX;
                var ball = addBall(laserModeFlag);
                ball.Stop();
            }
        }

        [System.Diagnostics.Conditional("DEBUG_MODE")]
        public void dbgGameOverStart()
        {
            counterUI.SetActive(false);
        }

		/// <summary>
		/// Returns the same cached array on every call, so any change a caller makes to it carries
		/// over; ballShotPosZ is read only when the array is first built.
		/// </summary>
		public Vector3[] GetShotLinePoints()
		{
			if( shotLinePos == null ) {
				shotLinePos = new Vector3[2];
				shotLinePos[0] = Vector3.zero;
				shotLinePos[1] = Vector3.zero;
				shotLinePos[0].z = shotLinePos[1].z = ballShotPosZ;
				shotLinePos[0].x = -SHOTLINE_LENGTH_X;
				shotLinePos[1].x = SHOTLINE_LENGTH_X;
			}
			return shotLinePos;
		}
    }
}
