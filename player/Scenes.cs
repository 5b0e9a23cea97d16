// The scenes the player can build: one builder per scene name, registered with the engine
// stand-in's SceneManager (the engine would read them from the build's scene files).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using QuavoNor;

public static class Scenes
{
    public static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action>
    {
        { "Main", MainScene.Build },
        { "Logo", LogoScene.Build },
        { "Title", TitleScene.Build },
        { "Menu", MenuScene.Build },
        { "Game", GameScene.Build },
        { "SaveTest", SaveTestScene.Build },
        { "AdTest", AdTestScene.Build },
        { "FadeTest", FadeTestScene.Build },
        { "TestModel", TestModelScene.Build },
        { "DebugMenu", DebugMenuScene.Build },
    };

    public static void Register()
    {
        foreach (var pair in Builders) SceneManager.RegisterBuilder(pair.Key, pair.Value);
    }
}
