/*
 * Runs one play session as a phase state machine: OnUpdate dispatches on the current Phase each
 * frame, and each phase does its entry work in a PhaseOnceCall block, then polls managers until it
 * calls ChangePhase. The path is scene init, loading, optional restore from reboot save data and
 * fade-in. A turn loop then runs ball change, shot or roller, attack, boss entry and enemy turn
 * until EnemyManager reports game over. The result window then leads to the Menu scene or to a
 * continue, gated by a rewarded video unless the no-ad flag is set.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;
using System.Collections;
using QuavoNor;
using UnityEngine.Events;
using DG.Tweening;

namespace QuavoNor
{
  /// <summary>
  /// The current phase is kept as an int by the base class and cast back to Phase in OnUpdate, so a
  /// value without a case there, such as PHASE_NONE or PHASE_NEXT, runs no per-frame work.
  /// </summary>
  public class Game : BasePhaseBehaviour
  {
    [SerializeField]
    private LevelManager levelManager;
    [SerializeField]
    private GridLine gridLine;
    [SerializeField]
    private GameObject telopParent;
    [SerializeField]
    private ResultWindow resultWindow;
    [SerializeField]
    private Filter filter;
    /// <summary>
    /// World-space target position for the game-over camera tween; DOMove moves the camera there
    /// over 1.5 seconds.
    /// </summary>
    [SerializeField]
    private Vector3 gameOverCameraPos;
    /// <summary>
    /// Euler angles the camera rotates to with DORotate, joined to the position tween so both
    /// finish together.
    /// </summary>
    [SerializeField]
    private Vector3 gameOverCameraRot;

    private const float ATTACK_PINCH_CHECK_TIME = 1f;
    /// <summary>
    /// Cached and reused by every pass of onAttackPinchCheck, so the once-per-second poll does not
    /// allocate a new wait object each time.
    /// </summary>
    private WaitForSeconds pinchCheckWait = new WaitForSeconds(ATTACK_PINCH_CHECK_TIME);

    /// <summary>
    /// Gameplay phases number 0 to 15, the continue flow starts at 30 and PHASE_NEXT is 99;
    /// PHASE_NEXT has no OnUpdate case, so setting it halts this behaviour while the Menu scene
    /// loads.
    /// </summary>
    private enum Phase
    {
      PHASE_NONE,
      PHASE_SCENE_INIT,
      PHASE_LOADING,
      PHASE_REBOOT,
      PHASE_WAIT,
      PHASE_START,
      PHASE_BALL_CHANGE,
      PHASE_SHOT,
      PHASE_ROLLER,
      PHASE_ATTACK,
      PHASE_BOSS_ENTRY,
      PHASE_ENEMY_START,
      PHASE_ENEMY,
      PHASE_BOSS_DEAD,
      PHASE_GAME_OVER,
      PHASE_RESULT,
      // コンティニュー可否確認
      PHASE_CONTINUE_CHECK = 30,
      // コンティニュー動画視聴
      PHASE_VIDEO_VIEW,
      // 動画読み込み失敗
      PHASE_VIDEO_ERROR,
      // 動画視聴完了
      PHASE_VIDEO_END,
      // コンティニュー
      PHASE_CONTINUE,
      PHASE_NEXT = 99,

    };

    /// <summary>
    /// Continues still available: starts at ContinueMax and is decremented once per granted
    /// continue. The reboot save stores continues used instead, and loadRebootAsync converts back.
    /// </summary>
    private int continueCount;
    /// <summary>
    /// Roller uses left for this run; seeded from GlobalData.AddBombCount and decremented once per
    /// roller phase.
    /// </summary>
    private int bombItemCount;
    /// <summary>
    /// Best combo of the run, updated only in resetCombo, which runs after every attack and every
    /// roller.
    /// </summary>
    private int maxCombo;

    /// <summary>
    /// Set by loadRebootAsync when any restore step fails; phaseReboot waits until this or
    /// loadRebootComplete is true.
    /// </summary>
    private bool loadRebootError;
    private bool loadRebootComplete;
    /// <summary>
    /// True only when every restore step succeeded. When false, phaseReboot takes the fresh-game
    /// path and spawns a first enemy wave.
    /// </summary>
    private bool isReboot;
    /// <summary>
    /// Set by the header roller button and read only in phaseShot. Firing a shot clears it, so a
    /// press that comes too late for this turn is dropped.
    /// </summary>
    private bool rollerStartFlag;
    /// <summary>
    /// True from game-over entry until the telop animation has finished and Close has been called.
    /// </summary>
    private bool gameOverWait;
    /// <summary>
    /// Tells the game-over camera coroutine to tween back; only phaseContinue sets it, through
    /// endGameOverCamera.
    /// </summary>
    private bool gameOverEndStart;
    /// <summary>
    /// Keeps phaseVideoView from calling ShowRewardBasedVideo again on every frame while the video
    /// is up.
    /// </summary>
    private bool movieStart;
    /// <summary>
    /// Set only by the reward callback; phaseContinue grants a continue without the no-ad flag only
    /// when this is true.
    /// </summary>
    private bool movieComplete;
    /// <summary>
    /// Remembers that laser balls were swapped in, so the next non-laser turn swaps normal balls
    /// back once.
    /// </summary>
    private bool laserShotCancel;

    public override void OnAwake()
    {
      // CheckLoadScene runs before the first phase is set; PHASE_SCENE_INIT then retries each
      // frame until Common setup is complete.
      Main.CheckLoadScene ();
      ChangePhase ((int)Phase.PHASE_SCENE_INIT);
    }

    public override void OnStart()
    {
      
    }

    public override void OnUpdate()
    {
      switch((Phase)GetCurrentPhase())
      {
        case Phase.PHASE_SCENE_INIT:
          phaseSceneInit();
        break;
        case Phase.PHASE_LOADING:
          phaseLoading();
        break;
        case Phase.PHASE_REBOOT:
          phaseReboot();
        break;
        case Phase.PHASE_WAIT:
          phaseWait();
        break;
        case Phase.PHASE_START:
          phaseStart();
        break;
        case Phase.PHASE_BALL_CHANGE:
          phaseBallChange();
        break;
        case Phase.PHASE_SHOT:
          phaseShot();
        break;
        case Phase.PHASE_ROLLER:
          phaseRoller();
        break;
        case Phase.PHASE_ATTACK:
          phaseAttack();
        break;
        case Phase.PHASE_BOSS_ENTRY:
          phaseBossEntry();
          break;
        case Phase.PHASE_ENEMY_START:
          phaseEnemyStart();
          break;
        case Phase.PHASE_ENEMY:
          phaseEnemy();
        break;
        case Phase.PHASE_BOSS_DEAD:
          phaseBossDead();
        break;
        case Phase.PHASE_GAME_OVER:
          phaseGameOver();
        break;
        case Phase.PHASE_RESULT:
          phaseResult();
        break;
        case Phase.PHASE_CONTINUE_CHECK:
          phaseContinueCheck();
        break;
        case Phase.PHASE_VIDEO_VIEW:
          phaseVideoView();
        break;
        case Phase.PHASE_VIDEO_ERROR:
          phaseVideoError();
        break;
        case Phase.PHASE_VIDEO_END:
          phaseVideoEnd();
        break;
        case Phase.PHASE_CONTINUE:
          phaseContinue();
        break;
      }
    }

    public override void OnDestroy()
    {
      // Removes the reward-video callbacks registered in setupRewardVideo, so AdManager stops
      // calling into this destroyed behaviour. The null check covers teardown in which AdManager
      // has already gone.
      if (null != AdManager.Instance)
      {
        AdManager.Instance.ClearCallBack(AdManager.AdType.RewardBasedVideo);
      }
    }

    /// <summary>
    /// Snapshots the run into the reboot data and writes both the system and reboot saves. It runs
    /// at every shot-phase entry, so the save matches the start of the current turn. Continues are
    /// stored as used: ContinueMax 3 with continueCount 2 saves 1, and loadRebootAsync turns that
    /// back into 3 - 1 = 2.
    /// </summary>
    private void saveReboot()
    {
      SystemSaveData systemData = Singleton<SaveSystem>.Instance.GetData();
      RebootSaveData rebootData = Singleton<SaveSystem>.Instance.GetRebootData();

      systemData.Reboot = true;
      Singleton<SaveSystem>.Instance.SetData_RebootDate();

      rebootData.TotalTurn = levelManager.TotalTurnCount;
      rebootData.Period = levelManager.PeriodCount;
      rebootData.Turn = levelManager.TurnCount;
      rebootData.BallCount = BallManager.Instance.BallCount;
      rebootData.BallPosX = BallManager.Instance.NextBallPosX;
      rebootData.ContinueCount = BaseScriptableObject<GameParam>.Entity.ContinueMax - continueCount;
      rebootData.LaserMode = BallManager.Instance.IsLaserMode();

      rebootData.SetEnemyData(EnemyManager.Instance.GetRebootData());
      rebootData.ContinueTurn = EnemyManager.Instance.GetContinueTurn();
      rebootData.BossReserve = EnemyManager.Instance.GetBossReserve();
      rebootData.GoldZombieTurn = EnemyManager.Instance.GetGoldZombieEntryTurn();
      rebootData.SetGimmickData(GimmickManager.Instance.GetRebootData(), GimmickManager.Instance.GetRebootOrderData());
      rebootData.RollerCount = bombItemCount;
      rebootData.MaxCombo = maxCombo;

      Singleton<SaveSystem>.Instance.Save();
      Singleton<SaveSystem>.Instance.SaveReboot();
    }
    private void loadReboot()
    {
      StartCoroutine(loadRebootAsync()); 
    }
    /// <summary>
    /// Restores level, gimmick and enemy state in that order and stops at the first failure, with
    /// loadRebootError set and isReboot false. A missing save counts as complete, not as an error.
    /// Counters and balls are applied only after the enemy rebuild, and isReboot is set last.
    /// </summary>
    private IEnumerator loadRebootAsync()
    {
      loadRebootComplete = false;
      loadRebootError = false;
      isReboot = false;

      SystemSaveData systemData = Singleton<SaveSystem>.Instance.GetData();
      RebootSaveData rebootData = Singleton<SaveSystem>.Instance.GetRebootData();

      // リブートデータが無い
      if (!systemData.Reboot || rebootData.IsNoReboot())
      {
        loadRebootComplete = true;
        yield break;
      }
      
      // リブートデータ
      if(!levelManager.Reboot(rebootData))
      {
        loadRebootError = true; 
        yield break;
      }
      // リブート
      if(!GimmickManager.Instance.Reboot(rebootData))
      {
        loadRebootError = true; 
        yield break;
      }
      // 敵リブート
      if(!EnemyManager.Instance.Reboot(rebootData))
      {
        loadRebootError = true;
        yield break;
      }
      // Enemy restore can span several frames; the remaining restore waits here until it finishes.
      while(EnemyManager.Instance.IsRebootWait())
      {
        yield return null;
      }

      continueCount = BaseScriptableObject<GameParam>.Entity.ContinueMax - rebootData.ContinueCount;
      bombItemCount = rebootData.RollerCount;
      maxCombo = rebootData.MaxCombo;

      BallManager.Instance.Reboot(rebootData.BallCount, rebootData.BallPosX, rebootData.LaserMode);

      loadRebootComplete = true;
      isReboot = true;
    }

    /// <summary>
    /// True only if the review was never flagged and the prompt count is below ReviewCountMax (a
    /// negative max disables that limit). This run must also reach ReviewMinScore turns, and at
    /// least the ReviewGameCount parameter's number of games must follow the saved ReviewGameCount.
    /// Example: saved 10 with parameter 5 fails at GameCount 14 and passes at 15.
    /// </summary>
    private bool isReviewEnable()
    {
      SystemSaveData systemData = Singleton<SaveSystem>.Instance.GetData();

      if (systemData.ReviewFlag) { return false; }

      if (0 <= BaseScriptableObject<GameParam>.Entity.ReviewCountMax
        && BaseScriptableObject<GameParam>.Entity.ReviewCountMax <= systemData.ReviewCount)
      { return false; }

      if (levelManager.TotalTurnCount < BaseScriptableObject<GameParam>.Entity.ReviewMinScore)
      { return false; }

      if (systemData.GameCount < systemData.ReviewGameCount + BaseScriptableObject<GameParam>.Entity.ReviewGameCount)
      { return false; }

      return true;
    }

    /// <summary>
    /// Wires the roller button to rollerStartFlag, which only phaseShot reads. The button is
    /// enabled only while bombs remain, and controls stay off until the shot phase turns them on.
    /// </summary>
    private void setupRoller()
    {
      HeaderUI.Instance.SetRollerPlayEvent(()=>
      {
        rollerStartFlag = true;
      });
      HeaderUI.Instance.SetRollerEnable(0 < bombItemCount);
      HeaderUI.Instance.SetControlEnable(false);
    }

    /// <summary>
    /// resetSE is passed only to WarningMask.On; turning the warning off ignores it.
    /// </summary>
    private void setPinchEffect(bool enable, bool resetSE = false)
    {
      if(enable)
      {
        WarningMask.Instance.On(resetSE);
      }
      else
      {
        WarningMask.Instance.Off();
      }
    }

    private void startGameOverCamera()
    {
      StartCoroutine(onStartGameOverCamera());
    }
    private void endGameOverCamera()
    {
      gameOverEndStart = true;
    }
    /// <summary>
    /// Two-stage camera move. It tweens to the game-over pose in 1.5 seconds, holds until
    /// gameOverEndStart is set, then tweens back in 1 second to the local position and rotation
    /// captured at the start. It hides the HP gauge canvas, which phaseContinue shows again.
    /// </summary>
    private IEnumerator onStartGameOverCamera()
    {
      gameOverEndStart = false;

      Camera camera = GameCamera.Instance.gameCamera;

      Vector3 startPos = camera.transform.localPosition;
      Vector3 startRot = camera.transform.localEulerAngles;

      HpGauge.SetCanvasEnable(false);
      bool completeFlag = false;
      Sequence seq = DOTween.Sequence();
      seq.Append(camera.transform.DOMove(gameOverCameraPos, 1.5f));
      seq.Join(camera.transform.DORotate(gameOverCameraRot, 1.5f));
      seq.AppendCallback(()=>
      {
        completeFlag = true;
      });
      // completeFlag is set by the sequence's final callback, so this wait ends only after both
      // joined tweens have run.
      while(!completeFlag)
      {
        yield return null;
      }

      // endGameOverCamera is called only on a continue, so when the run ends at the menu this loop
      // keeps waiting.
      while(!gameOverEndStart)
      {
        yield return null;
      }

      completeFlag = false;
      seq = DOTween.Sequence();
      seq.Append(camera.transform.DOMove(startPos, 1f));
      seq.Join(camera.transform.DORotate(startRot, 1f));
      seq.AppendCallback(()=>
      {
        completeFlag = true;
      });
      while(!completeFlag)
      {
        yield return null;
      }

    }

    /// <summary>
    /// コンボのリセット
    /// </summary>
    private void resetCombo()
    {
      // Folds the current combo into maxCombo before the UI clears it; otherwise the combo would
      // be lost from the result.
      int combo = ComboUI.Instance.GetCombo();
      if (maxCombo < combo)
      {
        maxCombo = combo;
      }

      ComboUI.Instance.Reset();
    }

    /// <summary>
    /// Returns each frame until Common reports setup complete, then does one-time scene setup and
    /// moves to loading. AddBallCount is added to the ball count. AddBombCount replaces
    /// bombItemCount and is zeroed here, so it applies to this game only.
    /// </summary>
    private void phaseSceneInit()
    {
      if (!Common.IsSetupCompleted())
      {
        return;
      }

      // Cleared for each game; phaseResult sets it when the review prompt should appear.
      GlobalData.CallReviewPopup = false;

      // 効果タップ無効
      TapEffect.Instance.IsActive = false;

      // アセットの解放
      Resources.UnloadUnusedAssets();
      GC.Collect();

      // レターボックスが殺されてる時がある
      if (null != LetterBox.Instance)
      {
        LetterBox.Instance.SetActive(true);
      }

      // コインカウンター設定
      CoinCounter.Instance.Setup(0);

      levelManager.Setup();

      StageObject.Instance.Setup();

      // A fresh run starts with every continue; loadRebootAsync may later overwrite this and
      // bombItemCount from save data.
      continueCount = BaseScriptableObject<GameParam>.Entity.ContinueMax;
      BallManager.Instance.BallCount += GlobalData.AddBallCount;
      bombItemCount = GlobalData.AddBombCount;
      GlobalData.AddBombCount = 0;

      gridLine.SetVisible(false);

      ChangePhase((int)Phase.PHASE_LOADING);
    }

    private void phaseLoading()
    {
      // Shadows load only when the GraphicsQuality flag is off; both telops used later are loaded
      // in all cases.
      if (PhaseOnceCall())
      {
        if (!Singleton<SaveSystem>.Instance.GetData().GraphicsQuality)
        {
          ShadowManager.Instance.LoadAsync();
        }

        TelopManager.Instance.LoadAsync(TelopManager.Type.TurnStart, telopParent);
        TelopManager.Instance.LoadAsync(TelopManager.Type.GameOver, telopParent);
      }

      if (ShadowManager.Instance.IsLoading())
      {
        return;
      }
      if(TelopManager.Instance.IsLoading())
      {
        return;
      }

      // Enemy and gimmick setup waits until every load has finished. A rewarded video is requested
      // now so it may be ready by game over.
      EnemyManager.Instance.Setup();
      GimmickManager.Instance.Setup();

      Sound.Instance.PlayBGM(Sound.BGMLabel.GameMain);

      setupRewardVideo();
      AdManager.Instance.RequestRewardBasedVideo();

      ChangePhase((int)Phase.PHASE_REBOOT);
    }

    /// <summary>
    /// On entry it starts the async restore and returns; later frames wait until it completes or
    /// fails. When nothing was restored, the gold interval is advanced and a first wave is spawned.
    /// A failed restore therefore falls back to the fresh-game path.
    /// </summary>
    private void phaseReboot()
    {
      if (PhaseOnceCall())
      {
        loadReboot();
        return;
      }
      if(!loadRebootComplete && !loadRebootError)
      {
        return;
      }

      if (!isReboot)
      {
        ++Singleton<SaveSystem>.Instance.GetData().GoldInterval;
        EnemyManager.Instance.FirstEntry();
      }

      setupRoller();

      ShareButton.Instance.SetActive(true);

      ChangePhase((int)Phase.PHASE_WAIT);
    }
    /// <summary>
    /// Starts the fade on entry and holds until it ends, so the share button control and play begin
    /// only once the screen is visible.
    /// </summary>
    private void phaseWait()
    {
      if (PhaseOnceCall())
      {
        Main.Instance.Transition.FadeOut(SystemConfig.Instance.FadeTime);
      }

      if (Main.Instance.Transition.IsFade)
      {
        return;
      }

      BgVoice.Instance.SetEnemyCount(EnemyManager.Instance.GetEnemyCount());
      ShareButton.Instance.SetControlEnable(true);

      ChangePhase((int)Phase.PHASE_START);
    }

    private void phaseStart()
    {
      HpGauge.SetCanvasEnable(true);
      EnemyManager.Instance.GameStart();
      GimmickManager.Instance.GameStart();

      ChangePhase((int)Phase.PHASE_BALL_CHANGE);
    }
    /// <summary>
    /// Decides on entry whether the balls must change before the shot. Entering laser mode from
    /// normal starts ChangeLaserBall and waits for IsChangeLaserBallEnd. Staying in laser mode only
    /// plays the effect, and leaving it after a laser turn swaps normal balls back and goes
    /// straight on. The return makes the wait check run from the next frame.
    /// </summary>
    private void phaseBallChange()
    {
      if (PhaseOnceCall())
      {
        if (BallManager.Instance.IsLaserMode())
        {
          if (!BallManager.Instance.IsLaserModePrev())
          {
            BallManager.Instance.ChangeLaserBall();
            laserShotCancel = true;
          }
          else
          {
            BallManager.Instance.PlayChangeLaserEffect();

            ChangePhase((int)Phase.PHASE_SHOT);
          }
        }
        else if(laserShotCancel)
        {
          BallManager.Instance.ChangeNormalBall();
          laserShotCancel = false;
          ChangePhase((int)Phase.PHASE_SHOT);
        }
        else
        {
          ChangePhase((int)Phase.PHASE_SHOT);
        }

        return;
      }

      if (!BallManager.Instance.IsChangeLaserBallEnd())
      {
        return;
      }

      ChangePhase((int)Phase.PHASE_SHOT);
    }
    /// <summary>
    /// On entry it saves the reboot snapshot, shows the turn number, applies the laser or normal
    /// balls and enables shooting. Each frame after that, a roller request is taken only while no
    /// shot has been fired. A fired shot disables the controls and moves play to the attack phase.
    /// </summary>
    private void phaseShot()
    {
      if (PhaseOnceCall())
      {
        // リブートデータ
        saveReboot();

        // ターン開始テロップ
        TelopManager.Instance.Open(TelopManager.Type.TurnStart, levelManager.TotalTurnCount + 1);

        if(BallManager.Instance.IsLaserMode())
        {
          BallManager.Instance.ChangeLaserBall();
          laserShotCancel = true;
        }
        else if(laserShotCancel)
        {
          BallManager.Instance.ChangeNormalBall();
          laserShotCancel = false;
        }

        BallManager.Instance.SetShotEnable(true);
        // Header controls are enabled only while a roller use remains.
        if (0 < bombItemCount)
        {
          HeaderUI.Instance.SetControlEnable(true);
        }

        BgVoice.Instance.SetActive(true);
        BgVoice.Instance.SetEnemyCount(EnemyManager.Instance.GetEnemyCount());
        setPinchEffect(EnemyManager.Instance.IsPinch(), true);
      }

      // ローラー
      if (rollerStartFlag && !BallManager.Instance.IsShot())
      {
        rollerStartFlag = false;
        BallManager.Instance.HideShotCountUI();
        BallManager.Instance.SetShotEnable(false);
        HeaderUI.Instance.SetControlEnable(false);
        ChangePhase((int)Phase.PHASE_ROLLER);
        return;
      }

      // シュートを撃ったら次のフェーズへ
      if (!BallManager.Instance.IsShot())
      {
        return;
      }
      HeaderUI.Instance.SetControlEnable(false);
      rollerStartFlag = false;
      BallManager.Instance.SetShotEnable(false);
      ChangePhase((int)Phase.PHASE_ATTACK);
    }
    /// <summary>
    /// Clears all balls, runs the roller and spends one bomb, disabling the roller button when none
    /// are left. Once the roller stops, the combo is reset and play rejoins at boss entry, skipping
    /// the attack phase.
    /// </summary>
    private void phaseRoller()
    {
      if (PhaseOnceCall())
      {
        BallManager.Instance.DeleteBalls();
        DeathRoller.Instance.Action();
        HeaderUI.Instance.SetControlEnable(false);
        setPinchEffect(false);
        --bombItemCount;
        if (bombItemCount <= 0)
        {
          HeaderUI.Instance.SetRollerEnable(false);
        }

      }

      if (DeathRoller.Instance.IsAction())
      {
        return;
      }
      HeaderUI.Instance.SetControlEnable(false);
      resetCombo();

      ChangePhase((int)Phase.PHASE_BOSS_ENTRY);
    }

    /// <summary>
    /// Ends once no balls are active and gimmicks have finished acting. The pinch coroutine started
    /// on entry stops by itself after the phase changes.
    /// </summary>
    private void phaseAttack()
    {
      if (PhaseOnceCall())
      {
        // ここでコルーチンを呼ぶ
        StartCoroutine(onAttackPinchCheck());
      }

      if (0 < BallManager.Instance.GetActiveCount())
      {
        return;
      }
      if (!GimmickManager.Instance.IsEndAction())
      {
        return;
      }

      resetCombo();

      ChangePhase((int)Phase.PHASE_BOSS_ENTRY);
    }

    /// <summary>
    /// Checks the phase before each pass, so it exits about one second after the attack phase ends;
    /// each new attack phase starts its own loop.
    /// </summary>
    private IEnumerator onAttackPinchCheck()
    {
      while (GetCurrentPhase() == (int)Phase.PHASE_ATTACK)
      {
        // 1秒ごとにピンチ判定を行う
        setPinchEffect(EnemyManager.Instance.IsPinch(), true);
        yield return pinchCheckWait;
      }
    }

    /// <summary>
    /// Goes straight to the enemy start when this turn is not a boss turn or EntryBoss returns
    /// false. Otherwise it silences the warning and background voice and waits for the entry to
    /// complete.
    /// </summary>
    private void phaseBossEntry()
    {
      if (PhaseOnceCall())
      {
        if (!EnemyManager.Instance.IsBossEntryTurn(levelManager.TurnCount))
        {
          ChangePhase((int)Phase.PHASE_ENEMY_START);
          return;
        }

        if (!EnemyManager.Instance.EntryBoss(levelManager.PeriodCount, levelManager.TurnCount))
        {
          ChangePhase((int)Phase.PHASE_ENEMY_START);
          return;
        }

        WarningMask.Instance.Off();
        BgVoice.Instance.StopVoice();
        BgVoice.Instance.SetActive(false);
      }
      if (!EnemyManager.Instance.IsBossEntryCompleted())
      {
        return;
      }

      ChangePhase((int)Phase.PHASE_ENEMY_START);
    }
    /// <summary>
    /// Runs in one frame: it starts the enemy turn, spawns the turn's enemies plus an extra random
    /// group when the board is empty, spawns gimmicks, then advances the turn. All entries use the
    /// period and turn from before AddTurn.
    /// </summary>
    private void phaseEnemyStart()
    {
      // エネミー
      EnemyManager.Instance.StartEnemyTurn();
      EnemyManager.Instance.CallEntryBefore();
      if (EnemyManager.Instance.GetEnemyCount() == 0)
      {
        // Integer Random.Range excludes its upper bound, hence the + 1: min 2 and max 4 gives 2, 3
        // or 4.
        int entryCount = Random.Range(BaseScriptableObject<GameParam>.Entity.EnemyZeroEntryMin, BaseScriptableObject<GameParam>.Entity.EnemyZeroEntryMax + 1);
        EnemyManager.Instance.QuickEntry(levelManager.PeriodCount, entryCount);
      }
      EnemyManager.Instance.Entry(levelManager.PeriodCount, levelManager.TurnCount);

      // ギミック
      GimmickManager.Instance.Entry(levelManager.PeriodCount, levelManager.TurnCount);

      // ターン数を進める
      levelManager.AddTurn();

      gridLine.SetVisible(true);
      StageObject.Instance.ClearPaint();

      BgVoice.Instance.SetEnemyCount(EnemyManager.Instance.GetEnemyCount());
      BgVoice.Instance.SetActive(true);

      setPinchEffect(EnemyManager.Instance.IsPinch());

      ChangePhase((int)Phase.PHASE_ENEMY);
    }

    /// <summary>
    /// Waits for the enemy turn to end, then goes to game over if EnemyManager reports it,
    /// otherwise back to ball change for the next turn.
    /// </summary>
    private void phaseEnemy()
    {
      if (!EnemyManager.Instance.IsEndEnemyTurn())
      {
        return;
      }

      gridLine.SetVisible(false);
      EnemyManager.Instance.RemoveUnusedMaterial(levelManager.PeriodCount);
      if (EnemyManager.Instance.IsGameOver())
      {
        ChangePhase((int)Phase.PHASE_GAME_OVER);
      }
      else
      {
        ChangePhase((int)Phase.PHASE_BALL_CHANGE);
      }
    }

    private void phaseBossDead()
    {
      ChangePhase((int)Phase.PHASE_BALL_CHANGE);
    }

    /// <summary>
    /// Works in three steps over several frames. On entry it plays the telop, sounds and camera
    /// move. While gameOverWait is set, it waits out the telop animation and then closes it. Last,
    /// it waits until the telop is no longer open before showing results.
    /// </summary>
    private void phaseGameOver()
    {
      if (PhaseOnceCall())
      {
        TelopManager.Instance.Open(TelopManager.Type.GameOver);
        Sound.Instance.PlaySE(Sound.SELabel.game_over);
        Sound.Instance.PlayVoice(Sound.VOICELabel.enemy_joy);
        BgVoice.Instance.StopVoice();
        BgVoice.Instance.SetActive(false);
        Sound.Instance.StopImmediately();
        setPinchEffect(false);

        EnemyManager.Instance.StartGameOver();

        gameOverWait = true;
        startGameOverCamera();
      }

      if (gameOverWait)
      {
        if (TelopManager.Instance.IsInAnimation())
        {
          return;
        }
        TelopManager.Instance.Close();
        gameOverWait = false;
        return;
      }

      if (TelopManager.Instance.IsOpen())
      {
        return;
      }

      ChangePhase((int)Phase.PHASE_RESULT);
    }

    /// <summary>
    /// On entry it updates the high score and high combo, saving only if one improved. It then
    /// decides on the review popup and starts the result window. Afterwards it either continues,
    /// directly with the no-ad flag or through a rewarded video, or clears the reboot save and
    /// loads the Menu scene.
    /// </summary>
    private void phaseResult()
    {
      if (PhaseOnceCall())
      {
        HeaderUI.Instance.SetVisible(false);
        filter.On();

        SystemSaveData systemData = Singleton<SaveSystem>.Instance.GetData();
        // ハイスコア
        bool isScoreUpdate = false;
        int scoreOld = systemData.HighScore;
        if (scoreOld < levelManager.TotalTurnCount)
        {
          systemData.HighScore = levelManager.TotalTurnCount;
          isScoreUpdate = true;
        }
        // ハイコンボ
        bool isComboUpdate = false;
        int comboOld = systemData.HighCombo;
        if (comboOld < maxCombo)
        {
          systemData.HighCombo = maxCombo;
          isComboUpdate = true;
        }

        if (isScoreUpdate || isComboUpdate)
        {
          Singleton<SaveSystem>.Instance.Save();
        }

        if (isReviewEnable())
        {
          if (isComboUpdate)
          {
            GlobalData.CallReviewPopup = true;
          }
          if (isScoreUpdate)
          {
            GlobalData.CallReviewPopup = true;
          }
          // Also prompts when this run came within ReviewScoreMargin of the old best: best 50,
          // margin 5 and 45 turns gives 50 <= 50.
          if (scoreOld <= levelManager.TotalTurnCount + BaseScriptableObject<GameParam>.Entity.ReviewScoreMargin)
          {
            GlobalData.CallReviewPopup = true;
          }
        }

        // The last argument is true while at least one continue remains.
        resultWindow.StartResult(
          levelManager.TotalTurnCount,
          scoreOld,
          isScoreUpdate,
          maxCombo,
          comboOld,
          isComboUpdate,
          !(continueCount <= 0));
      }

      if (!resultWindow.IsEndResult())
      {
        return;
      }
      HeaderUI.Instance.SetVisible(true);
      filter.Off();

      if (resultWindow.IsContinue())
      {
        if (Singleton<SaveSystem>.Instance.GetData_NoAd())
        {
          ChangePhase((int)Phase.PHASE_CONTINUE);
        }
        else
        {
          ChangePhase((int)Phase.PHASE_VIDEO_VIEW);
        }
        
        return;
      }

      // Clearing and saving the reboot data keeps this finished run from being offered for restore
      // again.
      Singleton<SaveSystem>.Instance.ClearRebootData();
      Singleton<SaveSystem>.Instance.SaveReboot();
      Sound.Instance.PlayVoice(Sound.VOICELabel.game_over);

      SceneLoader.Instance.ChangeSceneAsync("Menu", "Game", true);
      ChangePhase((int)Phase.PHASE_NEXT);
    }

    /// <summary>
    /// コンティニュー可否判定
    /// </summary>
    private void phaseContinueCheck()
    {
      // Reached after a video load error or a continue without a reward. Yes retries the video; No
      // ends the run the same way as declining the continue. Any other popup result keeps polling.
      if (PhaseOnceCall())
      {
        Popup.Instance.Open(Popup.PopupType.ContinueError);
      }

      switch (Popup.Instance.GetResult())
      {
        case Popup.ButtonType.Yes:
          ChangePhase((int)Phase.PHASE_VIDEO_VIEW);
          break;
        case Popup.ButtonType.No:
          Singleton<SaveSystem>.Instance.ClearRebootData();
          Singleton<SaveSystem>.Instance.SaveReboot();
          SceneLoader.Instance.ChangeSceneAsync("Menu", "Game", true);
          ChangePhase((int)Phase.PHASE_NEXT);
          break;
      }
    }

    /// <summary>
    /// 動画の視聴
    /// </summary>
    private void phaseVideoView()
    {
      // Resets the movie flags on entry, then shows the video as soon as it is loaded, or goes to
      // the error phase if loading timed out. Once shown it idles, and the closed callback moves
      // play on to PHASE_VIDEO_END.
      if (PhaseOnceCall())
      {
        movieStart = false;
        movieComplete = false;
      }

      if (movieStart)
      {
        return;
      }

      if (AdManager.Instance.IsLoadedRewardBasedVideo())
      {
        AdManager.Instance.ShowRewardBasedVideo();
        movieStart = true;

        Sound.Instance.StopImmediately();
      }
      else if (AdManager.Instance.IsTimeOutRewardBasedVideo())
      {
        movieStart = false;
        ChangePhase((int)Phase.PHASE_VIDEO_ERROR);
      }
    }

    /// <summary>
    /// 動画の読み込み失敗
    /// </summary>
    private void phaseVideoError()
    {
      // Requests a fresh video at once so a retry from the continue check may find one loaded; OK
      // on the popup moves to that check.
      if (PhaseOnceCall())
      {
        AdManager.Instance.RequestRewardBasedVideo();
        Popup.Instance.Open(Popup.PopupType.AdLoadError);
      }
      else
      {
        switch (Popup.Instance.GetResult())
        {
          case Popup.ButtonType.OK:
            ChangePhase((int)Phase.PHASE_CONTINUE_CHECK);
            break;
        }
      }
    }

    /// <summary>
    /// 動画の再生が終わったときの処理
    /// </summary>
    private void phaseVideoEnd()
    {
      // Whether the reward was earned is judged in phaseContinue, not here.
      ChangePhase((int)Phase.PHASE_CONTINUE);
    }

    /// <summary>
    /// コンティニュー
    /// </summary>
    private void phaseContinue()
    {
      // Without the no-ad flag, a continue is granted only if the reward callback set
      // movieComplete. Otherwise a new video is requested and play goes to the continue check.
      // Granting it spends a continue, brings the camera back and starts the continue on every
      // manager. It then waits for balls, gimmicks and enemies before resuming at ball change.
      if (PhaseOnceCall())
      {
        if (!Singleton<SaveSystem>.Instance.GetData_NoAd() && !movieComplete)
        {
          AdManager.Instance.RequestRewardBasedVideo();
          ChangePhase((int)Phase.PHASE_CONTINUE_CHECK);
          return;
        }
        continueCount--;
        Sound.Instance.PlayBGM(Sound.BGMLabel.GameMain);
        endGameOverCamera();

        EnemyManager.Instance.StartContinue();
        GimmickManager.Instance.StartContinue();
        BallManager.Instance.StartContinue();

        DeadLine.Instance.SetVisible(false);
        StageObject.Instance.StartContinue();
        return;
      }

      if (!BallManager.Instance.IsEndContinue())
      {
        return;
      }
      if (!GimmickManager.Instance.IsEndContinue())
      {
        return;
      }
      if (!EnemyManager.Instance.IsEndContinue())
      {
        return;
      }

      HpGauge.SetCanvasEnable(true );
      DeadLine.Instance.SetVisible(true);
      ChangePhase((int)Phase.PHASE_BALL_CHANGE);
    }

    /// <summary>
    /// Registered once per scene during loading and cleared in OnDestroy. The callbacks only set
    /// flags or change phase, and the phase methods act on them in OnUpdate.
    /// </summary>
    private void setupRewardVideo()
    {
      AdManager.Instance.AddCallBackStarted(AdManager.AdType.RewardBasedVideo, onRewardVideoStarted);
      AdManager.Instance.AddCallBackFailedToLoad(AdManager.AdType.RewardBasedVideo, onRewardVideoLoadError);
      AdManager.Instance.AddCallBackRewarded(AdManager.AdType.RewardBasedVideo, onRewardVideoGetReward);
      AdManager.Instance.AddCallBackClosed(AdManager.AdType.RewardBasedVideo, onRewardVideoClosed);
    }
    private void onRewardVideoStarted()
    {
      movieComplete = false;
    }
    /// <summary>
    /// Acts only while waiting to show the video; a load failure in any other phase is ignored
    /// here.
    /// </summary>
    private void onRewardVideoLoadError()
    {
      if(GetCurrentPhase() == (int)Phase.PHASE_VIDEO_VIEW)
      {
        ChangePhase((int)Phase.PHASE_VIDEO_ERROR);
      }
    }
    private void onRewardVideoGetReward()
    {
      movieComplete = true;
    }
    /// <summary>
    /// Changes phase whatever the current phase is; phaseContinue then checks movieComplete to tell
    /// a rewarded close from an early one.
    /// </summary>
    private void onRewardVideoClosed()
    {
      ChangePhase((int)Phase.PHASE_VIDEO_END);
    }

    /// <summary>
    /// With the Conditional attribute, calls to these methods are removed unless DEBUG_MODE is
    /// defined.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG_MODE")]
    public void dbgCheckDeathRoller()
    {
    }

    [System.Diagnostics.Conditional("DEBUG_MODE")]
    public void dbgGameOverStart()
    {
    }
    [System.Diagnostics.Conditional("DEBUG_MODE")]
    public void dbgUpdateTurnCount()
    {
    }
  }
}
