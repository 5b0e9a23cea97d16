// Helper of the ad and billing stand-ins (stubs/Ads, stubs/Purchasing): runs an action after a number of
// engine frames (counted on Engine.Tick); everything pending is dropped on Engine.Resetting. An exception in an
// action is logged (Debug.LogException) and does not stop the frame, as the engine does for a script's exception.
using System;
using System.Collections.Generic;
using UnityEngine;

internal static class FrameDelay
{
    private sealed class Pending
    {
        public int frames;
        public Action action;
    }

    private static readonly List<Pending> pending = new List<Pending>();

    static FrameDelay()
    {
        Engine.Tick += Tick;
        Engine.Resetting += () => pending.Clear();
    }

    // frames 0: on the next Tick.
    internal static void After(int frames, Action action)
    {
        pending.Add(new Pending { frames = frames, action = action });
    }

    private static void Tick()
    {
        Pending[] now = pending.ToArray();
        foreach (Pending p in now)
        {
            if (!pending.Contains(p)) continue;     // dropped by a reset meanwhile
            if (p.frames-- > 0) continue;
            pending.Remove(p);
            try
            {
                p.action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
