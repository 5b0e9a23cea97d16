// Scene builder for Logo, the first scene: the maker's logo; Logo loads the resident scene, plays
// the logo sound, fades in and goes on to Title after its time (a touch skips).
using UnityEngine;
using QuavoNor;

public static class LogoScene
{
    public static void Build()
    {
        var canvas = Kit.Canvas("LogoCanvas");
        Kit.Image("LogoImage", canvas.transform);

        Kit.Add<Logo>(Kit.Obj("Logo"),
            ("logoMinTime", 1),
            ("touchSkip", true),
            ("logoWaitTime", 2));
    }
}
