// Stand-in for the phone's share sheet (the native share plugin the game's ShareButton calls): Share(filePath,
// text) prints `share: <filePath>` through Engine.Print; nothing else happens.
using System;
using UnityEngine;

public static class ShareSheet
{
    public static void Share(string filePath, string text)
    {
        Engine.Print("share: " + filePath);
    }
}
