// Scene builder for Title: the title art (a LocalizeImage with a blank sprite per language), the
// full-screen tap-start button with its animator (int State, 1 = tapped) and the version text.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuavoNor;

public static class TitleScene
{
    public static void Build()
    {
        var canvas = Kit.Canvas("TitleCanvas");
        Kit.Add<LocalizeImage>(Kit.Image("TitleImage", canvas.transform).gameObject, ("dataList", new List<LocalizeImage.LanguageData> {
            new LocalizeImage.LanguageData { Language = SystemLanguage.Japanese, ImageSouce = new Sprite { name = "TitleLogo_Japanese" } },
            new LocalizeImage.LanguageData { Language = SystemLanguage.English, ImageSouce = new Sprite { name = "TitleLogo_English" } } }));

        var tapStart = Kit.Button("TapStartButton", canvas.transform);
        var tapAnim = Kit.Animator(tapStart.gameObject, TapStartController());

        Kit.Add<VersionText>(Kit.Text("VersionText", canvas.transform).gameObject);

        Kit.Add<Title>(Kit.Obj("Title"),
            ("tapStartButton", tapStart),
            ("tapStartAnim", tapAnim));
    }

    /// <summary>"Blink" (waiting for a tap) -> "Tap" when State is 1.</summary>
    static RuntimeAnimatorController TapStartController()
    {
        var c = new RuntimeAnimatorController();
        c.AddParameter("State", AnimatorControllerParameterType.Int);
        c.AddState("Blink", 1f, true);
        c.AddState("Tap", 0.5f, false);
        c.AddTransition("Blink", "Tap", false, AnimatorCondition.Int("State", 1));
        return c;
    }
}
