// Scene builder for the TestModel scene: the game's TestModelScene with the four zombie prefabs
// (GamePrefabs; only the normal one is used), the ObjectPool it takes them from, the AddNormal /
// SubNormal buttons and CountText. TestModelScene uses Main's fade and SystemConfig but never calls
// Main.CheckLoadScene, so the builder loads the resident scene first, as a developer opening this
// scene would have it loaded beside it.
// The game has a component of the same name: reach it as QuavoNor.TestModelScene.
using UnityEngine;
using UnityEngine.UI;
using QuavoNor;

public static class TestModelScene
{
    public static void Build()
    {
        Main.CheckLoadScene();

        var camGo = Kit.Obj("ModelCamera");
        camGo.transform.position = new Vector3(0f, 8f, -6f);
        camGo.transform.eulerAngles = new Vector3(45f, 0f, 0f);
        camGo.AddComponent<Camera>();

        Kit.Add<ObjectPool>(Kit.Obj("ObjectPool"));

        var canvas = Kit.Canvas("TestModelCanvas");
        var add = Kit.Button("AddNormal", canvas.transform);
        var sub = Kit.Button("SubNormal", canvas.transform);
        var count = Kit.Text("CountText", canvas.transform, "0");

        var scene = Kit.Add<QuavoNor.TestModelScene>(Kit.Obj("TestModelScene"),
            ("AddNormal", add),
            ("SubNormal", sub),
            ("CountText", count));
        GamePrefabs.SetZombies(scene);
    }
}
