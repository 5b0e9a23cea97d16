// The Game scene's further jobs, played through the player with seed 1: the boss, the
// gold zombie, the gimmick items (schedule, ball split, bomb, laser), the death roller bought in
// the item shop, the continue offer (video, timeout, failed video; No: GameTests) and resuming an
// interrupted game. Each test sets the GameParam values that bring its job within a short run
// (each Harness reads GameParam afresh from GameParam.json).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using QuavoNor;
using Xunit;
using static Harness;

public class GameItemTests
{
    /// <summary>The player on scene, GameParam changed by set before it is built.</summary>
    static Harness Play(Action<GameParam> set = null, string scene = "Game", string dataDir = null)
    {
        return new Harness(scene, dataDir, set, "--language", "English");
    }

    static bool WaitPhase(Harness h, string phase, float seconds = 20f)
    {
        return h.WaitUntil(() => GamePhase() == phase, seconds);
    }

    /// <summary>
    /// Waits for the shot turn, then drags from the ball's side of the screen to shoot one volley
    /// straight up the stage, or toward target.
    /// </summary>
    static void Shoot(Harness h, Func<Vector3> target = null)
    {
        Assert.True(WaitPhase(h, "PHASE_SHOT"));
        h.Run("wait 0.3");
        int dx = 0;
        if (target != null)
        {
            Vector3 t = target();
            float bx = BallManager.Instance.NextBallPosX;
            dx = Mathf.RoundToInt(200f * (t.x - bx) / (t.z - BallManager.Instance.BallShotPosZ));
        }
        // The volley flies opposite the drag (a slingshot): a drag down the screen shoots up the stage.
        h.Run("touch 320 600", "drag " + (320 - dx) + " 400", "release");
    }

    /// <summary>One whole turn: a volley, the enemy turn, up to the next shot turn (or the result).</summary>
    static void Turn(Harness h, Func<Vector3> target = null)
    {
        Shoot(h, target);
        Assert.True(h.WaitUntil(() => GamePhase() != "PHASE_SHOT", 2f));
        Assert.True(h.WaitUntil(() => GamePhase() == "PHASE_SHOT" || GamePhase() == "PHASE_RESULT", 30f));
    }

    static T[] All<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectsOfType<T>(); }

    static int TotalTurn { get { return UnityEngine.Object.FindObjectOfType<LevelManager>().TotalTurnCount; } }

    /// <summary>No enemies or items but those a test brings in.</summary>
    static void EmptyField(GameParam p)
    {
        p.StartEntryCount = 0;
        p.EnemyZeroEntryMin = p.EnemyZeroEntryMax = 0;
        p.EntryCurveNormal = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0f));
        p.EntryCurveMiddle = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0f));
        p.GmkBomb.PeriodEntryCount = p.GmkBall.PeriodEntryCount = p.GmkLaser.PeriodEntryCount = 0;
    }

    /// <summary>One item of the type on every turn of a period, on the row ahead of the shot line.</summary>
    static void ItemEveryTurn(GameParam p, GimmickType type, int row = 4)
    {
        p.GmkBomb.PeriodEntryCount = p.GmkBall.PeriodEntryCount = p.GmkLaser.PeriodEntryCount = 0;
        GameParam.GmkBase item = type == GimmickType.Bomb ? (GameParam.GmkBase)p.GmkBomb
            : type == GimmickType.Ball ? (GameParam.GmkBase)p.GmkBall : p.GmkLaser;
        item.PeriodEntryCount = p.PeriodTurn;
        item.FastEntryTurn = item.FastEntryPeriod = 1;
        p.GmkEntyrLineZ = row;
        p.GmkEntyrLengthZ = 1;
    }

    // ---- boss -----------------------------------------------------------------------------------

    [Fact]
    public void BossEntersWithTheCameraFlyInAndDuckedMusic_ItsDefeatShakesTheCamera()
    {
        using (var h = Play(p => { EmptyField(p); p.BossEntryTurn = 1; p.BossZombie.HP = 0.5f; }))
        {
            Transform cam = GameCamera.Instance.transform;
            // The camera on a rig moved and turned: it goes back to its place and angle all the same.
            var rig = new GameObject("CameraRig").transform;
            rig.position = new Vector3(1f, 2f, -3f);
            rig.eulerAngles = new Vector3(0f, 20f, 0f);
            cam.SetParent(rig, true);
            Vector3 rest = cam.position, restForward = cam.forward;
            Shoot(h);
            Assert.True(h.WaitUntil(() => All<EnemyZombieBoss>().Length == 1, 5f));
            EnemyZombieBoss boss = All<EnemyZombieBoss>()[0];

            float minVolume = 1f, nearest = float.MaxValue;
            Assert.True(h.WaitUntil(() =>
            {
                minVolume = Mathf.Min(minVolume, Sound.Instance.Param.BGMVolume);
                nearest = Mathf.Min(nearest, Vector3.Distance(cam.position, boss.transform.position));
                return GamePhase() == "PHASE_ENEMY_START";
            }, 15f));
            Assert.Equal(0.6f, minVolume, 2);                       // music ducked ...
            Assert.Equal(1f, Sound.Instance.Param.BGMVolume);       // ... and back
            Assert.True(nearest < 11f, "camera flew in to " + nearest);   // 8 up, 6 back from the boss
            Assert.True(Vector3.Distance(rest, cam.position) < 0.01f, "camera back at " + cam.position);
            Assert.True(Vector3.Distance(restForward, cam.forward) < 0.01f, "camera turned to " + cam.eulerAngles);
            foreach (string sound in new[] { "game_boss_appear", "boss_entry", "game_entry_boss" })
                Assert.Contains("sound: " + sound, h.Lines);

            Shoot(h, () => boss.transform.position);
            Assert.True(h.WaitFor("sound: boss_death", 5f));
            float shake = 0f;
            h.WaitUntil(() => { shake = Mathf.Max(shake, Vector3.Distance(cam.position, rest)); return false; }, 3f);
            Assert.True(shake > 0.1f, "camera shook by " + shake);
            Assert.Contains("sound: game_death_boss", h.Lines);
            Assert.Equal(0f, boss.HP);
        }
    }

    // ---- gold zombie ----------------------------------------------------------------------------

    [Fact]
    public void GoldZombieAppearsOnItsTurnAndDropsItsCoin()
    {
        using (var h = Play(p =>
        {
            EmptyField(p);
            p.GoldEntryInterval = 0;                                // due in this game ...
            p.GoldEntryFastPeriod = p.GoldEntryLatePeriod = 1;
            p.GoldEntryFastTurn = p.GoldEntryLateTurn = 1;          // ... on turn index 1
            p.EnemyEntryLineZ = p.EnemyEntryMaxZ = 17;              // steps onto the stage the turn after
            p.GoldZombie.HP = 0.5f;
        }))
        {
            SystemSaveData save = SaveData;
            Turn(h);
            Assert.Empty(All<EnemyZombieGold>());
            Assert.Equal(1, save.GoldInterval);
            Turn(h);
            EnemyZombieGold gold = All<EnemyZombieGold>().Single();
            Assert.Equal(0, save.GoldInterval);
            for (int i = 0; i < 3 && gold.ActivePos != 0; i++) Turn(h);

            int coin = save.Coin;
            Shoot(h, () => gold.transform.position);
            Assert.True(h.WaitFor("sound: game_hit_gold", 5f));
            Assert.Equal(coin + GameParam.Entity.GoldZombie.Coin, save.Coin);
            Assert.Contains(All<EffectModule>(), e => e.name.StartsWith("Eff_SpecialCoin"));
            Assert.True(h.WaitFor("sound: game_death_gold", 2f));
            Assert.Contains("text CoinText: " + GameParam.Entity.GoldZombie.Coin, h.Run("show"));
        }
    }

    // ---- gimmick items --------------------------------------------------------------------------

    [Fact]
    public void ItemsAppearOnTheirSchedule_TheBallItemSplitsTheBallAndAddsOne()
    {
        // A ball item every turn on the row ahead of the shot line; the bomb and laser as the game has them.
        using (var h = Play(p => { p.GmkBall.PeriodEntryCount = p.PeriodTurn; p.GmkEntyrLengthZ = 1; }))
        {
            GameParam p = GameParam.Entity;
            Turn(h);
            // The period's order: each type's count, none before its first turn, no laser in period 1.
            RebootSaveData.GimmickOrderData[] order = GimmickManager.Instance.GetRebootOrderData();
            Assert.Equal(p.GmkBomb.PeriodEntryCount, order.Sum(o => o.BombCount));
            Assert.Equal(p.GmkBall.PeriodEntryCount, order.Sum(o => o.BallCount));
            Assert.Equal(0, order.Sum(o => o.LaserCount));
            Assert.All(order.Take(p.GmkBomb.FastEntryTurn - 1), o => Assert.Equal(0, o.BombCount));
            Assert.All(order, o => Assert.Equal(1, o.BallCount));
            // The items on the field are turn 1's, grown in with their sound.
            GimmickBase[] items = All<GimmickBase>();
            Assert.Equal(order[0].BombCount, items.Count(i => i.gmkType == GimmickType.Bomb));
            Assert.Equal(order[0].BallCount, items.Count(i => i.gmkType == GimmickType.Ball));
            Assert.Contains("sound: game_gimmick_appear", h.Lines);
            Assert.All(items, i => Assert.Equal(Vector3.one, i.transform.localScale));
            // Each stands in the middle of its grid cell, as a zombie does.
            Assert.All(items, i => Assert.Equal(new Vector3(i.gridX - 2.5f, 0f, i.gridZ + 0.5f), i.transform.localPosition));

            GimmickBall item = All<GimmickBall>().First();
            Vector3 at = item.transform.position;
            Shoot(h, () => at);
            Ball[] pair = null;
            Assert.True(h.WaitUntil(() => (pair = All<Ball>().Where(b => b.GetVelocity() != Vector3.zero).ToArray()).Length == 2, 3f));
            Assert.Contains("sound: game_get_gimmick", h.Lines);
            Vector3 v0 = pair[0].GetVelocity(), v1 = pair[1].GetVelocity();
            float degree = (float)(Math.Acos(Vector3.Dot(v0, v1) / (v0.magnitude * v1.magnitude)) * 180.0 / Math.PI);
            Assert.Equal(p.GmkBall.ShotDegree, degree, 0);
            Assert.Equal(2, BallManager.Instance.BallCount);
            Assert.True(WaitPhase(h, "PHASE_SHOT", 30f));
            h.Run("wait 0.3");
            Assert.Contains("text BallCountText: ×2", h.Run("show"));
        }
    }

    [Fact]
    public void BombItemExplodesAndDamagesTheEnemiesInRange()
    {
        using (var h = Play(p =>
        {
            ItemEveryTurn(p, GimmickType.Bomb, 9);      // among the first enemies (rows 10 on)
            p.GmkBomb.ExpSize = 5f;                     // a blast reaching 2.5 ...
            p.NormalZombie.BombDamage = 0.5f;           // ... that leaves them standing, with half their HP
        }))
        {
            Turn(h);
            GimmickBomb bomb = All<GimmickBomb>().Single();
            Vector3 at = bomb.transform.position;
            var hp = new Dictionary<EnemyBase, float>();
            Shoot(h, () => at);
            Assert.True(h.WaitUntil(() =>
            {
                if (h.Saw("sound: game_tnt_explosion")) return true;
                foreach (EnemyBase e in All<EnemyBase>()) hp[e] = e.HP;
                return false;
            }, 3f));
            h.Run("wait 0.05");

            float range = GameParam.Entity.GmkBomb.ExpSize * 0.5f;
            var inRange = new List<EnemyBase>();
            var outOfRange = new List<EnemyBase>();
            foreach (EnemyBase e in hp.Keys.Where(e => e.ActivePos == 0 && hp[e] > 0f))
            {
                Vector3 c = e.transform.position;
                float dx = Mathf.Max(Mathf.Abs(at.x - c.x) - 0.5f, 0f), dz = Mathf.Max(Mathf.Abs(at.z - c.z) - 0.5f, 0f);
                float d = Mathf.Sqrt(dx * dx + dz * dz);
                if (d < range - 0.05f) inRange.Add(e);
                else if (d > range + 0.05f) outOfRange.Add(e);
            }
            string field = "bomb " + at + ": " + string.Join("; ", hp.Keys.Select(e => e.transform.position + " entry " + e.ActivePos + " hp " + hp[e] + "->" + e.HP));
            Assert.True(inRange.Count > 0, field);
            Assert.True(outOfRange.Count > 0, field);
            Assert.All(inRange, e => Assert.Equal(hp[e] - e.MaxHP * 0.5f, e.HP, 3));
            Assert.All(outOfRange, e => Assert.Equal(hp[e], e.HP));
        }
    }

    // ---- laser (the new laser ball is changed once) ---------------------------------------------

    [Fact]
    public void LaserItemMakesTheNextVolleyOnePiercingLaserBall_ChangedOnce()
    {
        using (var h = Play(p => ItemEveryTurn(p, GimmickType.Laser)))
        {
            Turn(h);
            GimmickLaser item = All<GimmickLaser>().Single();
            Shoot(h, () => item.transform.position);
            Assert.True(h.WaitFor("sound: game_get_gimmick", 3f));
            Assert.True(BallManager.Instance.IsLaserMode());
            Assert.True(WaitPhase(h, "PHASE_BALL_CHANGE", 30f));
            int from = h.Lines.Count;
            Assert.True(WaitPhase(h, "PHASE_SHOT", 5f));
            h.Run("wait 0.3");
            // The ball is changed once: one change sound (the mend), not one per phase.
            Assert.Single(h.Lines.Skip(from), l => l == "sound: game_change_penetrate_ball");

            // The laser ball flies through what it hits, each hit taking the laser's power.
            var hp = All<EnemyBase>().Where(e => e.ActivePos == 0).ToDictionary(e => e, e => e.HP);
            Shoot(h);
            Ball ball = All<Ball>().Single();
            EnemyBase hit = null;
            float hitZ = 0f;
            Assert.True(h.WaitUntil(() =>
            {
                hit = hp.Keys.FirstOrDefault(e => e.HP != hp[e]);
                hitZ = ball.transform.position.z;
                return hit != null;
            }, 3f));
            Assert.Equal(Mathf.Max(hp[hit] - GameParam.Entity.GmkLaser.AttackPower, 0f), hit.HP);
            h.Run("wait 0.2");
            Assert.True(ball.transform.position.z > hitZ + 1f, "the laser ball went on through");
            Assert.False(BallManager.Instance.IsLaserMode());     // one volley only

            from = h.Lines.Count;
            Assert.True(WaitPhase(h, "PHASE_ENEMY", 30f));
            Assert.True(WaitPhase(h, "PHASE_SHOT", 10f));
            Assert.Contains("sound: game_change_normal_ball", h.Lines.Skip(from));
        }
    }

    // ---- death roller ---------------------------------------------------------------------------

    [Fact]
    public void BombBoughtInTheShopRollsTheDeathRollerAndTheTurnEndsWithoutAShot()
    {
        using (var h = Play(scene: "Menu"))
        {
            h.Run("wait 2", "click Item4", "wait 0.5", "click StartButton");
            // Outside the shot turn the cover laid on the roller button takes the press.
            Shoot(h);
            var refused = h.Run("wait 0.5", "show", "click RollerButton");
            Assert.Contains("button RollerButton (covered)", refused);
            Assert.Contains("nothing clickable named RollerButton", refused);
            Assert.True(WaitPhase(h, "PHASE_SHOT", 30f));
            Assert.DoesNotContain("sound: game_death_roller", h.Run("wait 0.3"));
            Assert.Contains("button RollerButton", h.Run("show"));
            EnemyBase[] onStage = All<EnemyBase>().Where(e => e.ActivePos == 0).ToArray();
            Assert.NotEmpty(onStage);

            var phases = new List<string>();
            h.Run("click RollerButton");
            Assert.True(h.WaitUntil(() =>
            {
                if (phases.LastOrDefault() != GamePhase()) phases.Add(GamePhase());
                return GamePhase() == "PHASE_SHOT";
            }, 15f));
            Assert.Equal(new[] { "PHASE_ROLLER", "PHASE_BOSS_ENTRY", "PHASE_ENEMY_START", "PHASE_ENEMY",
                "PHASE_BALL_CHANGE", "PHASE_SHOT" }, phases);
            Assert.Contains("sound: game_death_roller", h.Lines);
            Assert.Equal(onStage.Length, h.Lines.Count(l => l == "sound: game_death_zako"));
            Assert.Equal(2, TotalTurn);
            h.Run("wait 0.3");
            Assert.Contains("button RollerButton (not interactable)", h.Run("show"));
        }
    }

    // ---- continue (items' grid cells move back with them) ---------------------------------------

    /// <summary>Enemies near the dead line: the first enemy turn ends the game.</summary>
    static void QuickGameOver(GameParam p)
    {
        p.StartEntryLimitZ = 2;
        p.StartEntryCount = 40;
    }

    static void ToContinueOffer(Harness h)
    {
        Turn(h);
        Assert.Equal("PHASE_RESULT", GamePhase());
        Assert.True(h.WaitFor("sound: game_countdown", 10f));
    }

    [Fact]
    public void ContinueYesPlaysTheVideoThenPushesEnemiesItemsAndStageBackAndPlayGoesOn()
    {
        // A zombie's cell is two units long: the push back is counted in cells.
        using (var h = Play(p => { QuickGameOver(p); p.GmkBall.PeriodEntryCount = p.PeriodTurn; p.EnemyMoveLength = 2; }))
        {
            ToContinueOffer(h);
            var enemyZ = All<EnemyBase>().ToDictionary(e => e, e => (e.gridZ, e.transform.position.z));
            var itemZ = All<GimmickBase>().ToDictionary(i => i, i => (i.gridZ, i.transform.position.z));
            Assert.NotEmpty(itemZ);
            Transform floor = GameObject.Find("FloorObject").transform;

            h.Run("click ContinueYesButton");
            Assert.True(h.WaitFor("ad: rewarded video shown", 2f));
            Assert.True(WaitPhase(h, "PHASE_SHOT", 10f));
            int back = GameParam.Entity.EnemyContinueBack;
            Assert.All(enemyZ, kv => Assert.Equal((kv.Value.gridZ + back, kv.Value.z + back * 2), (kv.Key.gridZ, kv.Key.transform.position.z)));
            Assert.All(itemZ, kv => Assert.Equal((kv.Value.gridZ + back, kv.Value.z + back), (kv.Key.gridZ, kv.Key.transform.position.z)));
            Assert.Equal(back, floor.localPosition.z);
            // The item grid marks the cells the items stand on now, not the ones they left (the mend).
            var grid = Field<int[,]>(GimmickManager.Instance, "gridState");
            var marked = new List<(int, int)>();
            for (int x = 0; x < grid.GetLength(0); x++)
                for (int z = 0; z < grid.GetLength(1); z++)
                    if (grid[x, z] != -1) marked.Add((x, z));
            Assert.Equal(itemZ.Keys.Select(i => (i.gridX, i.gridZ)).OrderBy(c => c), marked.OrderBy(c => c));

            Turn(h);
            Assert.Equal("PHASE_SHOT", GamePhase());
            Assert.Equal(2, TotalTurn);
        }
    }

    [Fact]
    public void ContinueTimeoutEndsAtTheResult()
    {
        using (var h = Play(p => { QuickGameOver(p); p.ContinueTimeLimit = 3; }))
        {
            ToContinueOffer(h);
            var timer = new List<string>();
            Assert.True(h.WaitUntil(() =>
            {
                string t = GameObject.Find("TimerText")?.GetComponent<UnityEngine.UI.Text>().text;
                if (t != null && timer.LastOrDefault() != t) timer.Add(t);
                return h.Saw("scene loaded: Menu");
            }, 8f));
            Assert.Equal(new[] { "3", "2", "1", "0" }, timer);
            Assert.Equal(3, h.Lines.Count(l => l == "sound: game_countdown"));
            Assert.True(new SaveSystem().GetRebootData().IsNoReboot());
        }
    }

    [Fact]
    public void FailedVideoShowsContinueError()
    {
        using (var h = Play(QuickGameOver))
        {
            StandInAds.AdNetwork.LoadsFail = true;
            ToContinueOffer(h);
            h.Run("click ContinueYesButton", "wait 1");
            Assert.Contains("text Message: The video could not be loaded.\\nPlease try again later.", h.Run("show"));
            h.Run("click BtnOk", "wait 1");
            Assert.Equal("PHASE_CONTINUE_CHECK", GamePhase());
            Assert.Contains("text Message: Watch the video to the end to continue.\\nTry again?", h.Run("show"));
            h.Run("click BtnNo");
            Assert.True(h.WaitFor("scene loaded: Menu", 3f));
        }
    }

    // ---- save and resume ------------------------------------------------------------------------

    static string PlayField()
    {
        var lines = All<EnemyBase>().Select(e => e.enemyType + " hp " + e.HP + "/" + e.MaxHP + " at " + e.gridX + "," + e.gridZ
            + " " + e.transform.position + " entry " + e.ActivePos)
            .Concat(All<GimmickBase>().Select(i => i.gmkType + " at " + i.gridX + "," + i.gridZ + " " + i.transform.position))
            .OrderBy(l => l, StringComparer.Ordinal);
        return "turn " + TotalTurn + ", balls " + BallManager.Instance.BallCount + " from x " + BallManager.Instance.NextBallPosX
            + "\n" + string.Join("\n", lines);
    }

    [Fact]
    public void SavedAtEveryShotTurn_LeavingAndResumingRestoresTheTurn()
    {
        using (var dir = new TempDir())
        {
            string saved;
            int farthestItem = 0;
            using (var h = Play(p => p.GmkBall.PeriodEntryCount = p.PeriodTurn, dataDir: dir.Path))
            {
                for (int turn = 0; turn < 3; turn++)
                {
                    Assert.True(WaitPhase(h, "PHASE_SHOT"));
                    h.Run("wait 0.1");
                    RebootSaveData disk = new SaveSystem().GetRebootData();
                    Assert.Equal(turn, disk.TotalTurn);
                    Assert.Equal(All<EnemyBase>().Length, disk.EnemyCount);
                    Assert.Equal(All<GimmickBase>().Length, disk.GimmickCount);
                    if (turn < 2) Turn(h);
                }
                saved = PlayField();
                Assert.NotEmpty(All<GimmickBase>());
                farthestItem = All<GimmickBase>().Max(i => i.gridZ);
                Assert.Contains(All<EnemyBase>(), e => 0f < e.HP && e.HP < e.MaxHP);
                Shoot(h);
                h.Run("wait 0.5");          // leave in mid-volley
            }
            // The main stage ends at the farthest item: the items from there on are not hittable.
            using (var h = Play(p => p.MainStageLength = farthestItem, scene: "Menu", dataDir: dir.Path))
            {
                Assert.Contains("text Message: Resume the interrupted game?", h.Run("wait 3", "show"));
                h.Run("click BtnYes");
                Assert.True(WaitPhase(h, "PHASE_SHOT", 10f));
                h.Run("wait 0.1");
                Assert.Equal(saved, PlayField());
                Assert.Contains(All<GimmickBase>(), i => i.gridZ >= GameParam.Entity.MainStageLength);
                Assert.All(All<GimmickBase>(), i => Assert.Equal(i.gridZ < GameParam.Entity.MainStageLength, i.GetComponent<Collider>().enabled));
            }
        }
    }
}
