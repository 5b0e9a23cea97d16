// Scene builder for the Game scene, as the scene file would hold it: the play session's phase
// machine (Game, LevelManager), the stage (floor with InkCanvas and FloorCleaner, walls on layer
// Wall, dead line, death roller, grid lines), the camera, the ball, enemy and gimmick managers
// with their prefabs (GamePrefabs), effects and pools, the telops, the warning mask, the header
// with its coin counter and roller button, the result and continue windows and the filter.
// Geometry: one grid cell is 1 unit (GameConfig.GridSize); the stage is 6 cells wide
// (x -3..3, the inner faces of the side walls) and runs from the shot line near z = 0 to the
// back wall behind row GameParam.MainStageLength; enemies stand on cells (x + 0.5, z + 0.5).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Es.InkPainter;
using QuavoNor;

public static class GameScene
{
    const float StageHalfWidth = 3f;     // inner faces of the side walls
    const float BallShotPosZ = 0.5f;     // where the balls wait and come back to
    const float DeadLineZ = 2f;          // enemies on a row below 2 end the game

    static readonly Vector3 CameraPos = new Vector3(0f, 16f, -9f);
    static readonly Vector3 CameraRot = new Vector3(45f, 0f, 0f);

    public static void Build()
    {
        GamePrefabs.SetupLayers();
        GamePrefabs.RegisterTelops();
        GamePrefabs.RegisterShadow();

        int stageLength = BaseScriptableObject<GameParam>.Entity.MainStageLength;

        // ---- camera --------------------------------------------------------------------
        var camGo = Kit.Obj("GameCamera");
        camGo.tag = "MainCamera";
        camGo.transform.position = CameraPos;
        camGo.transform.eulerAngles = CameraRot;
        var cam = camGo.AddComponent<Camera>();
        cam.orthographic = false;
        cam.fieldOfView = 45f;
        cam.nearClipPlane = 0.3f;
        cam.farClipPlane = 100f;
        Kit.Add<GameCamera>(camGo, ("shakePreset", GamePrefabs.ArrayOf(
            GamePrefabs.Nested(typeof(GameCamera), "ShakeParam",
                ("Type", ShakeType.BossDead), ("Time", 1.0f), ("Strength", 0.6f), ("Vibrato", 20), ("Delay", 0f)),
            GamePrefabs.Nested(typeof(GameCamera), "ShakeParam",
                ("Type", ShakeType.GmkBomb), ("Time", 0.4f), ("Strength", 0.3f), ("Vibrato", 20), ("Delay", 0f)))));

        Kit.Add<GameConfig>(Kit.Obj("GameConfig"));

        // ---- stage ---------------------------------------------------------------------
        var stageGo = Kit.Obj("Stage");
        float mid = stageLength * 0.5f;
        float depth = stageLength + 40f;   // long enough to stay under the play area after continues

        var wallL = Kit.Obj("WallObjectL", stageGo.transform);
        wallL.transform.localPosition = new Vector3(-StageHalfWidth - 0.25f, 0.5f, 0f);
        GamePrefabs.Model(wallL, GamePrefabs.Mat("Wall", new Color(0.3f, 0.3f, 0.3f)));
        var wallR = Kit.Obj("WallObjectR", stageGo.transform);
        wallR.transform.localPosition = new Vector3(StageHalfWidth + 0.25f, 0.5f, 0f);
        GamePrefabs.Model(wallR, GamePrefabs.Mat("Wall", new Color(0.3f, 0.3f, 0.3f)));
        // StageObject moves these four to z = 0 .. EnemyContinueBack on a continue, so they sit at
        // z = 0 and carry their models as children.
        var back = Kit.Obj("BackObject", stageGo.transform);
        var backModel = Kit.Obj("BackModel", back.transform);
        backModel.transform.localPosition = new Vector3(0f, 0.5f, stageLength + 3.5f);
        GamePrefabs.Model(backModel, GamePrefabs.Mat("Back", new Color(0.2f, 0.2f, 0.2f)));

        // The floor: the base floor model (moved back on a continue) and, on it, the paint layer
        // for blood and ball trails: tag Floor, a solid box whose top is y = 0, the paintable
        // InkCanvas and its cleaner. StageObject turns the paint layer off when blood paint is off.
        var floor = Kit.Obj("FloorObject", stageGo.transform);
        GamePrefabs.Model(floor, GamePrefabs.Mat("Floor", new Color(0.45f, 0.4f, 0.35f)));
        var paint = Kit.Obj("PaintFloor", floor.transform);
        paint.tag = "Floor";
        paint.layer = GamePrefabs.LayerFloor;
        paint.transform.localPosition = new Vector3(0f, 0.005f, 0f);
        GamePrefabs.Model(paint, GamePrefabs.Mat("PaintFloor", new Color(1f, 1f, 1f, 0f)));
        var floorBox = paint.AddComponent<BoxCollider>();
        floorBox.size = new Vector3(StageHalfWidth * 2f + 2f, 1f, depth);
        floorBox.center = new Vector3(0f, -0.505f, mid);
        var ink = paint.AddComponent<InkCanvas>();
        var cleaner = Kit.Add<FloorCleaner>(paint, ("defaultPaintParam", 0.03f), ("clearPaintParam", 0.1f),
            ("clearTime", 1f), ("clearSkip", 1), ("resetTime", 0.5f));

        // Bounce walls (layer Wall). The side walls' inner faces are the enemy entry borders too.
        var colL = Wall("WallCollisionLeft", stageGo, new Vector3(-StageHalfWidth - 0.5f, 0.5f, mid), new Vector3(1f, 2f, depth));
        var colR = Wall("WallCollisionRight", stageGo, new Vector3(StageHalfWidth + 0.5f, 0.5f, mid), new Vector3(1f, 2f, depth));
        // The back wall stands three rows behind the last stage row, so a boss (3x3) entering on
        // the waiting rows still fits in front of it.
        float backZ = stageLength + 3f;
        var colB = Wall("WallCollisionBack", stageGo, new Vector3(0f, 0.5f, backZ + 0.5f), new Vector3(StageHalfWidth * 2f + 2f, 2f, 1f));
        var colF = Kit.Obj("WallCollisionFront", stageGo.transform);
        colF.transform.localPosition = new Vector3(0f, 0f, -1f);

        Kit.Add<StageObject>(stageGo, ("WallObjectL", wallL), ("WallObjectR", wallR), ("FloorObject", floor),
            ("BackObject", back), ("WallCollisionLeft", colL), ("WallCollisionRight", colR),
            ("WallCollisionBack", colB), ("WallCollisionFront", colF), ("floorCleaner", cleaner));

        var deadLine = Kit.Obj("DeadLine");
        deadLine.transform.position = new Vector3(0f, 0.01f, DeadLineZ);
        GamePrefabs.Model(deadLine, GamePrefabs.Mat("DeadLine", Color.red));
        Kit.Add<DeadLine>(deadLine);

        // The death roller: a trigger box tagged Roller across the stage (kinematic body so the
        // trigger reaches the enemies), rolled from the front to past the back wall.
        var rollerRoot = Kit.Obj("DeathRoller");
        var roller = Kit.Obj("Roller", rollerRoot.transform);
        roller.tag = "Roller";
        roller.layer = GamePrefabs.LayerRoller;
        roller.transform.localPosition = new Vector3(0f, 0.5f, -1f);
        var rollerBox = roller.AddComponent<BoxCollider>();
        rollerBox.isTrigger = true;
        rollerBox.size = new Vector3(StageHalfWidth * 2f, 1f, 1f);
        var rollerBody = roller.AddComponent<Rigidbody>();
        rollerBody.isKinematic = true;
        GamePrefabs.Model(roller, GamePrefabs.Mat("Roller", new Color(0.5f, 0.5f, 0.6f)));
        Kit.Add<DeathRoller>(rollerRoot, ("rollerObject", roller), ("moveTime", 2.5f), ("moveTargetZ", stageLength + 4f));

        var gridGo = Kit.Obj("GridLine");
        var gridLr = gridGo.AddComponent<LineRenderer>();
        gridLr.material = GamePrefabs.Mat("GridLine", new Color(1f, 1f, 1f, 0f));
        var gridLine = Kit.Add<GridLine>(gridGo, ("gridWidth", StageHalfWidth * 2f), ("gridHeight", (float)stageLength),
            ("lineRender", gridLr), ("offsetPos", new Vector3(0f, 0.01f, 0f)), ("marginSize", 0f),
            ("alphaMin", 0.2f), ("alphaMax", 0.6f), ("alphaAnimTime", 0.5f));

        // ---- pools, effects, painters ----------------------------------------------------
        Kit.Add<ObjectPool>(Kit.Obj("ObjectPool"));
        Kit.Add<EffectManager>(Kit.Obj("EffectManager"), ("PrefabList", GamePrefabs.Effects()));
        Kit.Add<ShadowManager>(Kit.Obj("ShadowManager"));
        Kit.Add<EnemyMaterials>(Kit.Obj("EnemyMaterials"));
        Kit.Add<BloodPainter>(Kit.Obj("BloodPainter"), ("targetCanvas", ink), ("baseBrushScale", 0.5f),
            ("randBrushScale", 0.3f), ("brushList", new Brush[] {
                new Brush { Scale = 0.1f, Color = new Color(0.6f, 0f, 0f, 0.9f) },
                new Brush { Scale = 0.1f, Color = new Color(0.5f, 0f, 0f, 0.8f) },
                new Brush { Scale = 0.1f, Color = new Color(0.4f, 0f, 0f, 0.9f) } }));

        // ---- UI canvases -----------------------------------------------------------------
        var gameCanvas = ScreenCanvas("GameCanvas");
        var gaugeCanvas = ScreenCanvas("HpGaugeCanvas");
        var uiPool = Kit.UI("UiObjectPool", gaugeCanvas.transform);
        Kit.Add<UiObjectPool>(uiPool);

        var counterGo = Kit.UI("BallCounterUI", gameCanvas.transform);
        var counterText = Kit.Text("BallCountText", counterGo.transform, "×1");
        var counterUI = Kit.Add<BallCounterUI>(counterGo, ("drawCanvas", gameCanvas), ("countText", counterText),
            ("offsetPos", new Vector2(0f, -50f)));

        var comboGo = Kit.UI("ComboUI", gameCanvas.transform);
        comboGo.transform.localPosition = new Vector3(220f, 300f, 0f);
        Kit.Text("ComboLabel", comboGo.transform, "COMBO");
        var comboText = Kit.Text("ComboCountText", comboGo.transform, "0");
        Kit.Add<ComboUI>(comboGo, ("slideDisablePos", 400f), ("slideTime", 0.3f), ("countText", comboText));

        var warning = Kit.Image("WarningMask", gameCanvas.transform);
        warning.color = new Color(1f, 0f, 0f, 0.3f);
        var warningAnim = Kit.Animator(warning.gameObject, Kit.WindowController(0.3f, 0.3f));
        Kit.Add<WarningMask>(warning.gameObject, ("anim", warningAnim));

        var telopCanvas = ScreenCanvas("TelopCanvas");
        var telopParent = Kit.UI("TelopParent", telopCanvas.transform);
        Kit.Add<TelopManager>(Kit.Obj("TelopManager"), ("telopList", GamePrefabs.ListOf(
            Telop(TelopManager.Type.TurnStart, GamePrefabs.TelopTurnStartPath, false),
            Telop(TelopManager.Type.GameOver, GamePrefabs.TelopGameOverPath, false),
            Telop(TelopManager.Type.GameEnd, GamePrefabs.TelopGameEndPath, false))));

        // ---- balls, aim, enemies, items --------------------------------------------------
        var shotGo = Kit.Obj("ShotUI");
        var shotLr = shotGo.AddComponent<LineRenderer>();
        shotLr.material = GamePrefabs.Mat("ShotLine", Color.white);
        shotLr.enabled = false;
        Kit.Add<ShotUI>(shotGo, ("lineRender", shotLr), ("lineUiPosY", 0.05f), ("gameCamera", cam),
            ("maxRootRef", 2), ("lineLength", 15f), ("normalColor", Color.white), ("laserColor", new Color(0f, 1f, 1f)));

        var ballPrefab = GamePrefabs.Ball(false);
        var laserPrefab = GamePrefabs.Ball(true);
        Kit.Add<BallManager>(Kit.Obj("BallManager"), ("ballPrefab", ballPrefab), ("laserPrefab", laserPrefab),
            ("InitBallCount", 1), ("ballShotPosZ", BallShotPosZ), ("counterUI", counterUI),
            ("ballDefaultRotate", Vector3.zero));

        var enemyManager = Kit.Add<EnemyManager>(Kit.Obj("EnemyManager"),
            ("hpGaugePrefab", GamePrefabs.Gauge("HpGauge", 40f)),
            ("hpGaugeBossPrefab", GamePrefabs.Gauge("HpGaugeBoss", 120f)),
            ("hpGaugeCanvas", gaugeCanvas),
            ("EntryBorderLeft", colL), ("EntryBorderRight", colR));
        GamePrefabs.SetZombies(enemyManager);

        Kit.Add<GimmickManager>(Kit.Obj("GimmickManager"),
            ("bombPrefab", GamePrefabs.Bomb()),
            ("ballPrefab", GamePrefabs.Item<GimmickBall>("GimmickBall", new Color(1f, 0.92f, 0.016f))),
            ("laserPrefab", GamePrefabs.Item<GimmickLaser>("GimmickLaser", new Color(0f, 1f, 1f))));

        Kit.Add<BgVoice>(Kit.Obj("BgVoice"), ("maxSoundEnemy", 20), ("waitTimeMin", 1f), ("waitTimeMax", 4f),
            ("waitTimeRand", 1f), ("volumeMin", 0.3f), ("valumeRand", 0.1f), ("panRand", 0.5f));

        // ---- header (coins, roller button) -----------------------------------------------
        var headerCanvas = ScreenCanvas("HeaderCanvas");
        var header = Kit.UI("HeaderUI", headerCanvas.transform);
        header.transform.localPosition = new Vector3(0f, 520f, 0f);
        var rollerButton = Kit.Button("RollerButton", header.transform, "ROLLER");
        rollerButton.transform.localPosition = new Vector3(-240f, 0f, 0f);
        var cover = Kit.Image("RollerCover", rollerButton.transform);
        cover.color = new Color(0f, 0f, 0f, 0.5f);
        var coin = Kit.UI("Coin", header.transform);
        coin.transform.localPosition = new Vector3(200f, 0f, 0f);
        var coinAnim = Kit.Animator(coin, CoinController());
        var coinText = Kit.Text("CoinText", coin.transform, "0");
        coin.SetActive(false);
        Kit.Add<CoinCounter>(header);
        Kit.Add<GameCoinCounter>(header);
        Kit.Add<HeaderUI>(header, ("parentCanvas", headerCanvas), ("rollerButton", rollerButton),
            ("buttonCover", cover.gameObject), ("coinAnimator", coinAnim), ("coinText", coinText),
            ("coinWaitTime", 2f), ("countUpTime", 0.5f));

        // ---- filter, result and continue windows -----------------------------------------
        var filterCanvas = ScreenCanvas("FilterCanvas");
        var filter = Kit.Filter(filterCanvas.transform, 0.6f);

        var resultCanvas = ScreenCanvas("ResultCanvas");
        var resultModule = ResultModule(resultCanvas.transform);
        var continueModule = ContinueModule(resultCanvas.transform);
        var resultWindow = Kit.Add<ResultWindow>(resultCanvas.gameObject, ("resultCanvas", resultCanvas), ("resultCountTime", 1f),
            ("resultModule", resultModule), ("continueModule", continueModule));

        // ---- the play session ------------------------------------------------------------
        var gameGo = Kit.Obj("Game");
        var level = Kit.Add<LevelManager>(gameGo);
        Kit.Add<Game>(gameGo, ("levelManager", level), ("gridLine", gridLine), ("telopParent", telopParent),
            ("resultWindow", resultWindow), ("filter", filter),
            ("gameOverCameraPos", new Vector3(0f, 6f, -4f)), ("gameOverCameraRot", new Vector3(28f, 0f, 0f)));
    }

    /// <summary>
    /// A screen-space overlay canvas; its rect covers the screen with the pivot at the centre,
    /// as the engine lays out an overlay canvas.
    /// </summary>
    static Canvas ScreenCanvas(string name)
    {
        var canvas = Kit.Canvas(name);
        var rt = (RectTransform)canvas.transform;
        rt.sizeDelta = new Vector2(Screen.width, Screen.height);
        rt.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
        return canvas;
    }

    /// <summary>A bounce wall: a solid box on layer Wall.</summary>
    static GameObject Wall(string name, GameObject parent, Vector3 pos, Vector3 size)
    {
        var go = Kit.Obj(name, parent.transform);
        go.layer = GamePrefabs.LayerWall;
        go.transform.localPosition = pos;
        var box = go.AddComponent<BoxCollider>();
        box.size = size;
        return go;
    }

    static object Telop(TelopManager.Type type, string path, bool autoDelete)
    {
        return GamePrefabs.Nested(typeof(TelopManager), "TelopData", ("TelopType", type), ("TelopPath", path),
            ("TelopPathJP", ""), ("TelopPathUS", ""), ("AutoDelete", autoDelete));
    }

    /// <summary>The header coin: Hide -> In (State 1) -> "GameAnm_Coin(Idle)" -> Out (State 2) -> Hide.</summary>
    static RuntimeAnimatorController CoinController()
    {
        var c = new RuntimeAnimatorController();
        c.AddParameter("State", AnimatorControllerParameterType.Int);
        c.AddState("Hide", 1f, true);
        c.AddState("GameAnm_Coin(In)", 0.25f, false, Kit.State(QuavoNor.AnimationState.In));
        c.AddState("GameAnm_Coin(Idle)", 1f, true, Kit.State(QuavoNor.AnimationState.Idle));
        c.AddState("GameAnm_Coin(Out)", 0.25f, false, Kit.State(QuavoNor.AnimationState.Out));
        c.AddTransition("Hide", "GameAnm_Coin(In)", false, AnimatorCondition.Int("State", 1));
        c.AddTransition("GameAnm_Coin(In)", "GameAnm_Coin(Idle)", true);
        c.AddTransition("GameAnm_Coin(Idle)", "GameAnm_Coin(Out)", false, AnimatorCondition.Int("State", 2));
        c.AddTransition("GameAnm_Coin(Out)", "Hide", true);
        return c;
    }

    /// <summary>NEW RECORD: "ResultAnm_NewRecord(In)" (played by name) then its idle.</summary>
    static RuntimeAnimatorController NewRecordController()
    {
        var c = new RuntimeAnimatorController();
        c.AddState("ResultAnm_NewRecord(Idle)", 1f, true);
        c.AddState("ResultAnm_NewRecord(In)", 0.5f, false);
        c.AddTransition("ResultAnm_NewRecord(In)", "ResultAnm_NewRecord(Idle)", true);
        return c;
    }

    static ResultModule ResultModule(Transform parent)
    {
        var go = Kit.UI("ResultModule", parent);
        go.transform.localPosition = new Vector3(0f, 100f, 0f);
        var anim = Kit.Animator(go, Kit.WindowController(0.5f, 0.3f));
        Kit.Text("ScoreLabel", go.transform, "SCORE");
        var score = Kit.Text("ScoreText", go.transform, "0");
        Kit.Text("HighScoreLabel", go.transform, "BEST");
        var high = Kit.Text("HighScoreText", go.transform, "0");
        Kit.Text("MaxComboLabel", go.transform, "MAX COMBO");
        var combo = Kit.Text("ComboText", go.transform, "0");
        Kit.Text("BestComboLabel", go.transform, "BEST COMBO");
        var bestCombo = Kit.Text("BestComboText", go.transform, "0");
        var newRecord = Kit.UI("NewRecord", go.transform);
        Kit.Text("NewRecordText", newRecord.transform, "NEW RECORD");
        var newRecordAnim = Kit.Animator(newRecord, NewRecordController());
        var newCombo = Kit.UI("NewCombo", go.transform);
        Kit.Text("NewComboText", newCombo.transform, "NEW RECORD");
        var newComboAnim = Kit.Animator(newCombo, NewRecordController());
        var ok = Kit.Button("ResultOkButton", go.transform, "OK");
        return Kit.Add<ResultModule>(go, ("ScoreText", score), ("HighScoreText", high), ("NewRecordAnim", newRecordAnim),
            ("ComboText", combo), ("BestComboText", bestCombo), ("NewComboAnim", newComboAnim), ("Anim", anim),
            ("OkButton", ok), ("continueOffset", new Vector2(0f, 150f)));
    }

    static ContinueModule ContinueModule(Transform parent)
    {
        var go = Kit.UI("ContinueModule", parent);
        go.transform.localPosition = new Vector3(0f, -250f, 0f);
        var anim = Kit.Animator(go, Kit.WindowController(0.5f, 0.3f));
        var timer = Kit.Image("TimerImage", go.transform);
        timer.fillAmount = 1f;
        var timerText = Kit.Text("TimerText", go.transform, "10");
        var contText = Kit.Text("ContinueText", go.transform, "");
        var localize = Kit.Localize(contText, MsgSystem.Label.PopupContinue);
        var yes = Kit.Button("ContinueYesButton", go.transform, "YES");
        var no = Kit.Button("ContinueNoButton", go.transform, "NO");
        return Kit.Add<ContinueModule>(go, ("Anim", anim), ("TimerImage", timer), ("TimerText", timerText),
            ("ContinueText", localize), ("YesButton", yes), ("NoButton", no));
    }
}
