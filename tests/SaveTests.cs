// The save system across player runs on one --data folder (SaveSystem, SaveDataHandle, the SaveTest
// scene), the no-ads check, and the framework rules the jobs rest on: the phase machine's
// ChangePhase / PhaseOnceCall order and GameParam's entry calculations on the shipped data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using QuavoNor;
using Xunit;

/// <summary>
/// Most tests run the SaveTest scene. Those with a TempDir start several Harness instances on one
/// folder, so each run reads what the earlier run saved.
/// </summary>
public class SaveTests
{
    [Fact]
    public void SaveAndRebootData_WrittenInOneRun_ReadBackInTheNext()
    {
        using (var dir = new TempDir())
        {
            using (var h = new Harness("SaveTest", dir.Path))
            {
                var save = Singleton<SaveSystem>.Instance;
                var data = save.GetData();
                data.Coin = 345;
                data.HighScore = 1200;
                data.BgmEnable = false;
                data.Language = (int)SystemLanguage.English;
                data.Reboot = true;
                // The reboot date is recorded together with the flag; the next run's
                // CheckRebootDate compares against it.
                save.SetData_RebootDate();
                // System data and reboot data are saved separately, with Save and SaveReboot, each
                // to its own file.
                save.Save();

                var reboot = save.GetRebootData();
                reboot.TotalTurn = 7;
                reboot.BallCount = 12;
                reboot.BallPosX = 1.5f;
                reboot.LaserMode = true;
                reboot.SetEnemyData(new[] {
                    new RebootSaveData.EnemyData { Type = (int)EnemyType.MiddleZombie, Period = 2, Hp = 30f, MaxHp = 50f, PosX = 3, PosZ = 9, ActivePos = 1 } });
                reboot.SetGimmickData(
                    new[] { new RebootSaveData.GimmickData { Type = (int)GimmickType.Laser, PosX = 1, PosZ = 8 } },
                    new[] { new RebootSaveData.GimmickOrderData { BombCount = 1, BallCount = 2, LaserCount = 3 } });
                save.SaveReboot();
            }

            using (var h = new Harness("SaveTest", dir.Path))
            {
                var save = Singleton<SaveSystem>.Instance;
                var data = save.GetData();
                // Each Harness start counts one boot. A fresh folder reads 1 (see the next test),
                // so this second run reads 2.
                Assert.Equal(2, data.BootCount);
                Assert.Equal(345, data.Coin);
                Assert.Equal(1200, data.HighScore);
                Assert.False(data.BgmEnable);
                Assert.Equal((int)SystemLanguage.English, data.Language);
                Assert.True(data.Reboot);
                Assert.True(save.CheckRebootDate());

                var reboot = save.GetRebootData();
                Assert.False(reboot.IsNoReboot());
                // Tuples compare all four values in a single assertion.
                Assert.Equal((7, 12, 1.5f, true), (reboot.TotalTurn, reboot.BallCount, reboot.BallPosX, reboot.LaserMode));
                var enemy = Assert.Single(reboot.EnemyDataList);
                Assert.Equal((int)EnemyType.MiddleZombie, enemy.Type);
                Assert.Equal((2, 30f, 50f, 3, 9, 1), (enemy.Period, enemy.Hp, enemy.MaxHp, enemy.PosX, enemy.PosZ, enemy.ActivePos));
                Assert.Equal((int)GimmickType.Laser, Assert.Single(reboot.GimmickDataList).Type);
                var order = Assert.Single(reboot.GimmickOrderDataList);
                Assert.Equal((1, 2, 3), (order.BombCount, order.BallCount, order.LaserCount));

                // Clearing the reboot data (a finished game) is read back as no reboot.
                save.ClearRebootData();
                // Both files are written after the clear, so the third run reads the cleared state
                // from disk.
                save.Save();
                save.SaveReboot();
            }

            using (var h = new Harness("SaveTest", dir.Path))
            {
                var save = Singleton<SaveSystem>.Instance;
                Assert.True(save.GetRebootData().IsNoReboot());
                // The third run expects the clear to have turned off the system data's Reboot flag
                // and its date check as well.
                Assert.False(save.GetData().Reboot);
                Assert.False(save.CheckRebootDate());
            }
        }
    }

    [Fact]
    public void MissingOrDamagedFiles_GiveFreshData()
    {
        using (var h = new Harness("SaveTest"))
        {
            // No dir is given, so the Harness uses a fresh temporary folder and the defaults come
            // from GameParam.
            int initCoin = BaseScriptableObject<GameParam>.Entity.InitCoin;
            Assert.True(initCoin > 0);

            // No files yet.
            var save = Singleton<SaveSystem>.Instance;
            Assert.Equal(initCoin, save.GetData().Coin);
            Assert.Equal(1, save.GetData().BootCount);
            Assert.True(save.GetRebootData().IsNoReboot());

            save.GetData().Coin = 999;
            save.GetRebootData().TotalTurn = 5;
            save.Save();
            save.SaveReboot();

            // Both files cut short.
            string systemFile = Path.Combine(h.DataDir, "system.sav");
            string rebootFile = Path.Combine(h.DataDir, "reboot.sav");
            // Keeping only the first 10 bytes leaves each file present but cut short.
            File.WriteAllBytes(systemFile, File.ReadAllBytes(systemFile).Take(10).ToArray());
            File.WriteAllBytes(rebootFile, File.ReadAllBytes(rebootFile).Take(10).ToArray());

            // A new SaveSystem reads the cut files. The singleton, still holding 999, is left
            // untouched.
            save = new SaveSystem();            // reads the files as they are now
            Assert.Equal(initCoin, save.GetData().Coin);
            Assert.Equal(1, save.GetData().BootCount);
            Assert.True(save.GetRebootData().IsNoReboot());
            // One warning per file, each naming the file it found damaged.
            Assert.Contains("warning: save data damaged: system.sav", h.Lines);
            Assert.Contains("warning: save data damaged: reboot.sav", h.Lines);

            // Clearing used data resets every field, the high score too.
            var used = save.GetData();
            used.HighScore = 1200;
            used.Clear();
            Assert.Equal(0, used.HighScore);
        }
    }

    [Fact]
    public void NoAd_IsFalseUnlessThePurchasePathSetIt()
    {
        using (var dir = new TempDir())
        {
            using (var h = new Harness("SaveTest", dir.Path))
            {
                var save = Singleton<SaveSystem>.Instance;
                // A fresh folder starts without the no-ads state.
                Assert.False(save.GetData_NoAd());

                // The flag alone, or with a key that does not match its hash, does not count.
                save.GetData().NoAd = true;
                Assert.False(save.GetData_NoAd());
                save.GetData().NoAdKey = "ABCDEFGHIJKL";
                save.GetData().NoAdHash = "000000000000";
                Assert.False(save.GetData_NoAd());
                // Saved so that the next run reloads these values and checks them again.
                save.Save();
            }
            using (var h = new Harness("SaveTest", dir.Path))
            {
                var save = Singleton<SaveSystem>.Instance;
                Assert.False(save.GetData_NoAd());

                // What StoreSystem calls on a successful purchase, then its reserved save.
                save.SetData_NoAd(true, false);
                Assert.True(save.GetData_NoAd());
                save.Save();
            }
            using (var h = new Harness("SaveTest", dir.Path))
            {
                var save = Singleton<SaveSystem>.Instance;
                Assert.True(save.GetData_NoAd());
                // Changing only the key is enough to make the check fail again.
                save.GetData().NoAdKey = "ZZZZZZZZZZZZ";
                Assert.False(save.GetData_NoAd());
            }
        }
    }

    [Fact]
    public void SaveTestScene_SaveThenLoadInTheNextRun_ReadsBack1_2_3point4()
    {
        using (var dir = new TempDir())
        {
            using (var h = new Harness("SaveTest", dir.Path))
            {
                h.Run("gui Save");
                Assert.True(File.Exists(Path.Combine(dir.Path, "testData.sav")));
            }
            using (var h = new Harness("SaveTest", dir.Path))
            {
                // One short wait lets the scene start, so that SaveTestMain exists to be found.
                h.Run("wait 0.1");
                // The test buffer is read by reflection and zeroed, so the values seen after Load
                // come only from the file.
                var buffer = Harness.Field<SaveTestMain.testData>(UnityEngine.Object.FindObjectOfType<SaveTestMain>(), "testBuffer");
                buffer.IntData = 0;
                buffer.IntData2 = 0;
                buffer.FloatData = 0f;

                h.Run("gui Load");
                Assert.Equal((1, 2, 3.4f), (buffer.IntData, buffer.IntData2, buffer.FloatData));
            }
        }
    }

    // ---- the rules the jobs rest on ------------------------------------------------------

    /// <summary>A phase machine logging what its OnUpdate sees, as the game's phase switches do.</summary>
    class PhaseProbe : BasePhaseBehaviour
    {
        public readonly List<string> Log = new List<string>();
        /// <summary>
        /// −1 means no change is requested; any value of 0 or more is applied once and then reset.
        /// </summary>
        public int Next = -1;

        public override void OnUpdate()
        {
            int phase = GetCurrentPhase();
            // PhaseOnceCall is called twice per update. "again" would appear if the second call in
            // the same frame also returned true; the expected log shows it never does.
            Log.Add(phase + (PhaseOnceCall() ? " once" : "") + (PhaseOnceCall() ? " again" : ""));
            // The change is requested from inside OnUpdate, as a game phase would request it.
            if (0 <= Next) { ChangePhase(Next); Next = -1; }
        }

        public float Timer { get { return GetPhaseTimer(); } }
    }

    [Fact]
    public void PhaseMachine_OnceCallOnTheFirstFrameOfEachNewPhase_SamePhaseGoesOn()
    {
        using (var h = new Harness("SaveTest"))
        {
            var probe = new GameObject("Probe").AddComponent<PhaseProbe>();
            Engine.Frame();                     // phase 0 starts with its once-call
            Engine.Frame();
            probe.Next = 1; Engine.Frame();     // changed during this frame's update, seen on the next
            Engine.Frame();
            Engine.Frame();
            float timer = probe.Timer;
            probe.Next = 1; Engine.Frame();     // asking for the current phase: it goes on
            Engine.Frame();
            // The timer kept rising, so asking for the phase already running does not restart its
            // clock.
            Assert.True(probe.Timer > timer);
            probe.Next = 2; Engine.Frame();
            Engine.Frame();

            // Traced over nine frames: 0 once, 0, 0 (asks for 1), 1 once, 1, 1 (asks for 1), 1, 1
            // (asks for 2), 2 once.
            Assert.Equal(new[] { "0 once", "0", "0", "1 once", "1", "1", "1", "1", "2 once" }, probe.Log);
            // After the first frame of phase 2 the timer holds one frame's step, 1/60 s, checked
            // to four digits.
            Assert.Equal(1f / 60f, probe.Timer, 4);
        }
    }

    [Fact]
    public void GameParam_EntryValuesAndCounts_OnTheShippedData()
    {
        using (var h = new Harness("SaveTest"))
        {
            GameParam gp = GameParam.Entity;
            float[] values = GameParam.CalcNormalEnemyEntryValue();

            // One value per turn of a period: a curve sample, then EntryWaitTurn empty turns.
            Assert.Equal(gp.PeriodTurn, values.Length);
            // For example, with PeriodTurn 12 and EntryWaitTurn 2, loopCount is 6. The samples
            // fall at indices 0, 3, 6 and 9, and k = 0..3 evaluates the curve at 1/6, 2/6, 3/6 and
            // 4/6.
            float loopCount = (float)gp.PeriodTurn / gp.EntryWaitTurn;
            for (int i = 0; i < values.Length; i++)
            {
                // Any index that is not a multiple of EntryWaitTurn + 1 is one of the empty turns
                // and must be 0.
                if (i % (gp.EntryWaitTurn + 1) != 0) { Assert.Equal(0f, values[i]); continue; }
                int k = i / (gp.EntryWaitTurn + 1);
                Assert.Equal(gp.EntryCurveNormal.Evaluate((k + 1) / loopCount), values[i], 4);
            }
            float[] samples = values.Where((v, i) => i % (gp.EntryWaitTurn + 1) == 0).ToArray();
            Assert.True(samples.Length >= 2);
            Assert.All(samples, v => Assert.True(v > 0f));
            // Sorting ascending leaves the samples unchanged only if they never decrease.
            Assert.Equal(samples.OrderBy(v => v), samples);           // more enemies later in a period

            // A whole value gives itself; the fraction is the chance of one more.
            UnityEngine.Random.InitState(1);
            Assert.Equal(0, GameParam.CalcEntryEnemyCount(0f));
            Assert.All(Enumerable.Range(0, 100), _ => Assert.Equal(3, GameParam.CalcEntryEnemyCount(3f)));
            int[] counts = Enumerable.Range(0, 2000).Select(_ => GameParam.CalcEntryEnemyCount(samples[0])).ToArray();
            int floor = (int)Math.Floor(samples[0]);
            Assert.All(counts, c => Assert.InRange(c, floor, floor + 1));
            double share = counts.Count(c => c == floor + 1) / 2000.0;
            // For example, a sample of 1.3 gives floor 1. About 30% of the draws are 2, and the
            // test accepts a share from 0.25 to 0.35.
            Assert.InRange(share, samples[0] - floor - 0.05, samples[0] - floor + 0.05);
        }
    }
}
