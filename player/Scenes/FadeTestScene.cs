// Scene builder for the FadeTest scene: FadeTest with the Image whose colour it swaps, the
// CanvasGroup over the scene's contents (its Fade button included) and a Fade over FadeUI (RawImage
// + Mask, its mask drawn into a RenderTexture), starting uncovered. The button calls Fadeout(), as
// its inspector event does.
using UnityEngine;
using UnityEngine.UI;
using QuavoNor;

public static class FadeTestScene
{
    public static void Build()
    {
        var canvas = Kit.Canvas("FadeTestCanvas");

        var contents = Kit.UI("Contents", canvas.transform);
        var group = contents.AddComponent<CanvasGroup>();
        var image = Kit.Image("Image", contents.transform);
        image.color = Color.white;
        var button = Kit.Button("FadeButton", contents.transform, "Fade");

        // The fade, drawn over the contents.
        var fadeGo = Kit.UI("Fade", canvas.transform);
        ((RectTransform)fadeGo.transform).sizeDelta = new Vector2(640f, 1136f);
        fadeGo.AddComponent<RawImage>();
        fadeGo.AddComponent<Mask>();
        var mat = new Material();
        mat.name = "FadeMask";
        var fadeUI = Kit.Add<FadeUI>(fadeGo,
            ("mat", mat),
            ("rt", new RenderTexture(640, 1136, 0)),
            ("texture", new Texture2D(64, 64)));
        var fade = Kit.Add<Fade>(fadeGo, ("fadeTarget", fadeUI), ("range", 0f));

        var fadeTest = Kit.Add<FadeTest>(Kit.Obj("FadeTest"),
            ("image", image),
            ("group", group),
            ("fade", fade),
            ("color1", Color.white),
            ("color2", Color.red));
        button.onClick.AddListener(fadeTest.Fadeout);
    }
}
