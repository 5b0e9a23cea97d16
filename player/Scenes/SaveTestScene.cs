// Scene builder for the SaveTest scene: SaveTestMain (its Save / Load OnGUI buttons write and read
// testData.sav under --data) and the SaveDataManager that gives it its handle.
using UnityEngine;
using QuavoNor;

public static class SaveTestScene
{
    public static void Build()
    {
        Kit.Add<SaveDataManager>(Kit.Obj("SaveDataManager"));
        Kit.Add<SaveTestMain>(Kit.Obj("SaveTestMain"));
    }
}
