// The Game scene's play jobs, played through the player with a fixed seed: the start
// of a session, aiming and the volley, hits and kills (coins, combo, blood), the enemy turn and the
// game over with its result; and the first commit's slips that show through them (the
// quick entry's landing row, an effect's first play, the floor cleaner's skip count, the continue
// buttons after the choice). GameParam values are set before a session so a job comes within a
// short run (each Harness reads GameParam afresh).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using QuavoNor;
using Xunit;
using static Harness;

public class GameTests
{
    const float StageHalfWidth = 3f;   // the Game scene's side walls' inner faces

    static GameParam Param { get { return GameParam.Entity; } }

    /// <summary>The player on the Game scene, GameParam changed by param before it is built.</summary>
    static Harness Session(Action<GameParam> param = null, bool highQuality = true)
    {
        var h = new Harness("Game", null, param, "--language", "English");
        // The graphics option as saved by the option window, read when the session sets up.
        SaveData.GraphicsQuality = highQuality;
        return h;
    }

    /// <summary>The volley is over: the session has gone on from the shot and the attack.</summary>
    static bool VolleyOver() { return GamePhase() != "PHASE_SHOT" && GamePhase() != "PHASE_ATTACK"; }

    static List<EnemyBase> Enemies() { return Field<List<EnemyBase>>(EnemyManager.Instance, "enemyList"); }
    static List<Ball> Balls() { return Field<List<Ball>>(BallManager.Instance, "ballList"); }
    static bool ShotEnabled() { return GamePhase() == "PHASE_SHOT" && Field<bool>(BallManager.Instance, "shotEnable"); }
    static LineRenderer ShotLine() { return Field<LineRenderer>(ShotUI.Instance, "lineRender"); }
    static Vector3[] LinePoints() { return Field<Vector3[]>(ShotLine(), "points"); }
    static Es.InkPainter.InkCanvas Floor() { return Field<Es.InkPainter.InkCanvas>(BloodPainter.Instance, "targetCanvas"); }
    static string CoinText() { return Field<UnityEngine.UI.Text>(HeaderUI.Instance, "coinText").text; }
    static SystemSaveData SavedOnDisk() { return new SaveSystem().GetData(); }

    static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f)
    {
        Assert.True((expected - actual).magnitude <= tolerance, "expected " + expected + " but was " + actual);
    }

    /// <summary>Where a normal zombie stands on its grid cell.</summary>
    static Vector3 Cell(EnemyBase e) { return new Vector3(e.gridX - StageHalfWidth + 0.5f, 0f, e.gridZ + 0.5f); }

    /// <summary>Runs frames until cond, calling each before every check (at most maxSeconds).</summary>
    static bool Watch(Harness h, Func<bool> cond, Action each, float maxSeconds)
    {
        return h.WaitUntil(() => { each(); return cond(); }, maxSeconds);
    }

    [Fact]
    public void SessionStartsWithTheFirstZombiesOnACheckerboardAndTheTurnTelop()
    {
        using (var h = Session())
        {
            Assert.True(h.WaitUntil(ShotEnabled, 3));
            Assert.Contains("sound: GameMain", h.Lines);

            var first = Enemies();
            Assert.Equal(Param.StartEntryCount, first.Count);
            foreach (var e in first)
            {
                Assert.Equal(EnemyType.NormalZombie, e.enemyType);
                Assert.InRange(e.gridZ, Param.StartEntryLimitZ, Param.MainStageLength - 2);
                Near(Cell(e), e.transform.position);
                Assert.True(e.GetComponent<BoxCollider>().enabled);
                Assert.Equal(e.MaxHP, e.HP);
            }
            // one enemy a cell, every other cell (no two side by side)
            Assert.Equal(first.Count, first.Select(e => (e.gridX, e.gridZ)).Distinct().Count());
            Assert.Single(first.Select(e => (e.gridX + e.gridZ) % 2).Distinct());

            // the waiting ball at the centre of the shot line, the turn telop and the ball count
            Near(new Vector3(0f, Param.BallSize * 0.5f, 0.5f), Balls().Single().transform.position);
            var screen = h.Run("wait 0.2", "show");
            Assert.Contains("text TurnText: 1", screen);
            Assert.Contains("text BallCountText: ×1", screen);
            Assert.DoesNotContain("text TurnText: 1", h.Run("wait 1.5", "show"));
        }
    }

    [Fact]
    public void DragAimsTheLineReleaseFiresTheVolleyAndTheFirstBallBackSetsTheNextLaunchPoint()
    {
        using (var h = Session())
        {
            Assert.True(h.WaitUntil(ShotEnabled, 3));
            BallManager.Instance.BallCount = 3;
            Vector3 start = Balls()[0].transform.position;

            // Pulled back down and left, the line leaves the ball up and right, reflecting off the wall.
            h.Run("touch 320 600", "drag 220 450");
            Assert.True(ShotLine().enabled);
            var points = LinePoints();
            Assert.True(points.Length >= 3, "points " + points.Length);
            Near(start, points[0]);
            Assert.True(points[1].x > start.x && points[1].z > start.z);
            Assert.True(points[2].x < points[1].x && points[2].z > points[1].z);
            // The line follows the finger; pulled upward (past the limit angle) it is hidden.
            h.Run("drag 420 450");
            Assert.True(LinePoints()[1].x < start.x);
            h.Run("drag 420 700");
            Assert.False(ShotLine().enabled);
            h.Run("drag 220 450", "release");
            Assert.False(ShotLine().enabled);

            // Three balls leave one after another at the ball speed; each bounces off the side
            // walls and off enemies (turned back short of the back wall); the first back stops
            // on the shot line and sets the next launch point, the others leave the stage.
            var launch = new Dictionary<Ball, (float time, Vector3 velocity)>();
            bool wallBounce = false, enemyBounce = false;
            var lastVelocity = new Dictionary<Ball, Vector3>();
            Ball firstBack = null;
            float firstBackX = float.NaN;
            bool movingAtEnd = false;
            Assert.True(Watch(h, VolleyOver, () =>
            {
                foreach (var b in Balls())
                {
                    Vector3 v = b.GetVelocity(), p = b.transform.position, was;
                    if (v != Vector3.zero && !launch.ContainsKey(b)) launch[b] = (Time.time, v);
                    if (lastVelocity.TryGetValue(b, out was) && was != Vector3.zero && v != Vector3.zero)
                    {
                        if (Mathf.Sign(was.x) != Mathf.Sign(v.x) && Mathf.Abs(p.x) > StageHalfWidth - 0.5f) wallBounce = true;
                        if (was.z > 0f && v.z < 0f && p.z < Param.MainStageLength) enemyBounce = true;
                    }
                    lastVelocity[b] = v;
                    if (firstBack == null && b.NextBallFlag) { firstBack = b; firstBackX = p.x; }
                }
                if (VolleyOver()) movingAtEnd = BallManager.Instance.GetActiveCount() > 0;
            }, 15));
            Assert.Equal(3, launch.Count);
            Assert.Equal(3, launch.Values.Select(l => l.time).Distinct().Count());
            foreach (var l in launch.Values)
                Near(launch.Values.First().velocity.normalized * Param.BallSpeed, l.velocity);
            Assert.True(wallBounce, "no wall bounce");
            Assert.True(enemyBounce, "no enemy bounce");
            Assert.NotNull(firstBack);
            Assert.False(movingAtEnd);
            Assert.Equal(firstBackX, BallManager.Instance.NextBallPosX);
            Assert.Equal(firstBack, Balls().Single());
            Assert.Equal(Vector3.zero, firstBack.GetVelocity());

            // The next turn launches from there.
            Assert.True(h.WaitUntil(ShotEnabled, 3));
            Near(new Vector3(firstBackX, Param.BallSize * 0.5f, 0.5f), Balls()[0].transform.position);
            Assert.Contains("text BallCountText: ×3", h.Run("show"));
        }
    }

    [Fact]
    public void HitsTakeHpKillsDropSavedCoinsRaiseTheComboAndPaintBloodThatTheCleanerFadesEveryOtherStep()
    {
        // Two hits a zombie, a coin each.
        using (var h = Session(p => { p.NormalZombie.HP = 2f; p.NormalZombie.CoinDropRate = 1f; }))
        {
            Assert.True(h.WaitUntil(ShotEnabled, 3));
            BallManager.Instance.BallCount = 5;
            int coins = SaveData.Coin;
            var enemies = Enemies().ToList();

            // Watched every frame from the release to the next turn.
            var effects = new HashSet<EffectModule>();
            var notPlaying = new List<string>();
            var coinTexts = new List<string>();
            int peakCombo = 0;
            EnemyBase dying = null;
            bool damagedGauge = false, deathAnimation = false, released = false;
            Func<Func<bool>, float, bool> until = (cond, seconds) => h.WaitUntil(() =>
            {
                foreach (var m in UnityEngine.Object.FindObjectsOfType<EffectModule>())
                    if (effects.Add(m) && !m.GetComponent<ParticleSystem>().isPlaying) notPlaying.Add(m.name);
                if (CoinText() != coinTexts.LastOrDefault()) coinTexts.Add(CoinText());
                peakCombo = Math.Max(peakCombo, ComboUI.Instance.GetCombo());
                foreach (var e in enemies)
                {
                    if (e.HP > 0f && e.HP < e.MaxHP && e.Gauge.Value == e.HP) damagedGauge = true;
                    if (e.HP == 0f && dying == null) dying = e;
                }
                if (dying != null && dying.gameObject.activeSelf
                    && dying.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("dead")) deathAnimation = true;
                if (deathAnimation && !dying.gameObject.activeSelf) released = true;
                return cond();
            }, seconds);

            h.Run("touch 320 600", "drag 300 400", "release");
            Assert.True(until(() => VolleyOver(), 15));

            // Hits: HP and gauge down, one combo and one hit sound each.
            int hits = h.Lines.Count(l => l == "sound: game_hit_light");
            Assert.True(hits >= 2, "hits " + hits);
            Assert.Equal(hits, peakCombo);
            Assert.True(damagedGauge);
            // Kills: the death sound and animation, a coin each, a blood stain each.
            int kills = enemies.Count(e => e.HP == 0f);
            Assert.True(kills >= 1, "kills " + kills);
            Assert.True(deathAnimation);
            Assert.Equal(coins + kills, SaveData.Coin);
            Assert.True(Floor().PaintCount >= kills);
            // The attack ends: the combo is kept as the best and cleared.
            Assert.Equal(0, ComboUI.Instance.GetCombo());
            Assert.Equal(peakCombo, Field<int>(UnityEngine.Object.FindObjectOfType<Game>(), "maxCombo"));

            // The enemy turn starts the floor clean-up: with clearSkip 1 it blends every other
            // fixed step (skipCount goes -1, 0, -1 ...; the first commit stayed at 0).
            var cleaner = UnityEngine.Object.FindObjectOfType<FloorCleaner>();
            var skips = new List<int>();
            Assert.True(until(() => Field<bool>(cleaner, "isCleaning"), 1));
            Assert.True(until(() => { skips.Add(Field<int>(cleaner, "skipCount")); return !Field<bool>(cleaner, "isCleaning"); }, 2));
            Assert.Contains(-1, skips);
            Assert.Contains(0, skips);
            Assert.InRange(skips.Count(s => s == -1), skips.Count / 3, skips.Count * 2 / 3);

            Assert.True(until(ShotEnabled, 5));
            // The dead went back to the pool after their animation; each death sound played (delayed).
            Assert.True(released);
            Assert.Equal(kills, h.Lines.Count(l => l == "sound: game_death_zako"));
            // Hit and coin effects played from their first use.
            Assert.Contains(effects, m => m.name.StartsWith("Eff_BallHit"));
            Assert.Contains(effects, m => m.name.StartsWith("Eff_NormalCoin"));
            Assert.Empty(notPlaying);
            // The header counted up the coins won in this game; the next turn's save holds them.
            var counted = coinTexts.Select(int.Parse).ToList();
            Assert.Equal(kills, counted.Last());
            Assert.True(counted.Count >= 3 && counted.Zip(counted.Skip(1), (a, b) => a < b).All(up => up), string.Join(",", counted));
            Assert.Equal(coins + kills, SavedOnDisk().Coin);

            // A coin dropped while the header is still fading in is counted up too.
            HeaderUI.Instance.AddCoin(1);
            h.Run("wait 0.1");
            HeaderUI.Instance.AddCoin(1);
            h.Run("wait 2");
            Assert.Equal((kills + 2).ToString(), CoinText());
            // A combo that starts again just after a reset slides the combo back in and keeps it there.
            Transform combo = ComboUI.Instance.transform;
            float shownX = Field<Vector3>(ComboUI.Instance, "activePosition").x;
            ComboUI.Instance.AddCombo();
            h.Run("wait 1");
            ComboUI.Instance.Reset();
            ComboUI.Instance.AddCombo();
            h.Run("wait 1");
            Assert.Equal(shownX, combo.localPosition.x);
        }
    }

    [Fact]
    public void EnemiesAdvanceNewOnesEnterAndOnePastTheDeadLineEndsTheGameWithTheResultThenMenu()
    {
        // Zombies on every other cell from the row before the dead line, one hit each;
        // two new zombies a turn (a flat entry curve); low graphics quality.
        using (var h = Session(p =>
        {
            p.StartEntryLimitZ = 2;
            p.StartEntryCount = 48;
            p.NormalZombie.HP = 1f;
            p.EntryCurveNormal = new AnimationCurve(new Keyframe(0f, 2f), new Keyframe(1f, 2f));
            p.EntryCurveMiddle = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0f));
        }, highQuality: false))
        {
            Assert.True(h.WaitUntil(ShotEnabled, 3));
            BallManager.Instance.BallCount = 5;
            var before = Enemies().ToDictionary(e => e, e => e.gridZ);
            h.Run("touch 320 600", "drag 320 400", "release");
            Assert.True(h.WaitUntil(() => VolleyOver(), 10));

            // Kills, but no blood at low quality: the paint layer is off.
            int combo = Field<int>(UnityEngine.Object.FindObjectOfType<Game>(), "maxCombo");
            int kills = before.Keys.Count(e => e.HP == 0f);
            Assert.True(kills >= 3 && combo >= 3, "kills " + kills + " combo " + combo);
            Assert.False(Floor().gameObject.activeInHierarchy);
            Assert.Equal(0, Floor().PaintCount);
            Assert.True(h.WaitUntil(() => GamePhase() == "PHASE_ENEMY", 1));

            // The survivors step one row forward; two new zombies wait hidden on the entry rows.
            // (a pooled zombie may come back as a new one: the new ones are those still hidden)
            var fresh = Enemies().Where(e => e.ActivePos != 0).ToList();
            Assert.Equal(2, fresh.Count);
            foreach (var e in fresh)
            {
                Assert.InRange(e.gridZ, Param.EnemyEntryMaxZ + 1, Param.EnemyEntryMaxZ + Param.EntryWaitTurn);
                Assert.InRange(e.ActivePos, Param.EnemyEntryLineZ, Param.EnemyEntryMaxZ);
                Assert.False(e.GetComponent<BoxCollider>().enabled);
            }
            Assert.True(h.WaitUntil(() => GamePhase() == "PHASE_GAME_OVER", 3));
            foreach (var e in Enemies().Where(e => e.ActivePos == 0))
            {
                Assert.Equal(before[e] - 1, e.gridZ);
                Near(Cell(e), e.transform.position);
            }
            Assert.Contains(Enemies(), e => e.gridZ < DeadLine.Instance.GetDeadLineGridIndex());

            // Game over: the telop, the sound, the camera moves in, the enemies cheer.
            Assert.Contains("text GameOverText: GAME OVER", h.Run("wait 0.5", "show"));
            Assert.Contains("sound: game_over", h.Lines);
            Assert.Contains("sound: enemy_joy", h.Lines);
            h.Run("wait 1.2");
            Near(new Vector3(0f, 6f, -4f), Camera.main.transform.position);
            Near(new Vector3(28f, 0f, 0f), Camera.main.transform.eulerAngles);
            Assert.Contains(Enemies(), e => e.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("joy"));

            // The result: the old best, then the score (a touch skips its count-up) and the
            // combo counting up; both new records, saved.
            var result = UnityEngine.Object.FindObjectOfType<ResultWindow>();
            var module = Field<ResultModule>(result, "resultModule");
            Assert.True(h.WaitUntil(() => GamePhase() == "PHASE_RESULT" && !module.IsOpenAnimation && module.gameObject.activeInHierarchy, 5));
            Assert.Equal("0", module.HighScoreText.text);
            Assert.Equal("0", module.BestComboText.text);
            Assert.Equal("0", module.ScoreText.text);
            h.Run("touch 320 600", "release");
            Assert.Equal("1", module.ScoreText.text);
            var combos = new List<string>();
            Assert.True(Watch(h, () => module.ComboText.text == combo.ToString(),
                () => { if (module.ComboText.text != combos.LastOrDefault()) combos.Add(module.ComboText.text); }, 2));
            Assert.True(combos.Count >= 3, string.Join(",", combos));
            h.Run("wait 0.5");
            Assert.Equal(2, h.Lines.Count(l => l == "sound: game_highscore"));
            Assert.True(module.NewRecordAnim.gameObject.activeInHierarchy && module.NewComboAnim.gameObject.activeInHierarchy);
            Assert.Equal(1, SavedOnDisk().HighScore);
            Assert.Equal(combo, SavedOnDisk().HighCombo);

            // Declining the continue: both buttons go off at once, the window
            // closes and the game goes back to the menu.
            var screen = h.Run("click ContinueNoButton", "show");
            Assert.Contains("button ContinueYesButton (disabled)", screen);
            Assert.Contains("button ContinueNoButton (disabled)", screen);
            Assert.True(h.WaitFor("scene loaded: Menu", 5));
            Assert.Contains("scene unloaded: Game", h.Lines);
            Assert.True(new SaveSystem().GetRebootData().IsNoReboot());
        }
    }

    [Fact]
    public void AQuickEntryOnAnEmptyFieldLandsOnItsGridRow()
    {
        // No first zombies: the first enemy turn finds the field empty and drops new ones in.
        using (var h = Session(p => p.StartEntryCount = 0))
        {
            Assert.True(h.WaitUntil(ShotEnabled, 3));
            h.Run("touch 320 600", "drag 320 400", "release");
            Assert.True(h.WaitUntil(() => GamePhase() == "PHASE_ENEMY", 8));
            // (the quick entries wait on their own row; the turn's usual entries on rows behind it)
            var dropped = Enemies().Where(e => e.ActivePos != 0 && e.ActivePos == e.gridZ).ToList();
            Assert.InRange(dropped.Count, Param.EnemyZeroEntryMin, Param.EnemyZeroEntryMax);

            Assert.True(h.WaitUntil(ShotEnabled, 3));
            Assert.Contains("sound: game_entry_zako", h.Lines);
            int[,] grid = EnemyManager.Instance.GetGridStateList();
            foreach (var e in dropped)
            {
                Assert.Equal(0, e.ActivePos);
                Assert.True(e.GetComponent<BoxCollider>().enabled);
                // On its own cell (the first commit landed it two rows ahead).
                Near(Cell(e), e.transform.position);
                Assert.Equal((int)EnemyType.NormalZombie, grid[e.gridX, e.gridZ]);
            }
        }
    }
}
