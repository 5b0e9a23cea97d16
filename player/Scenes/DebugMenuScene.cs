// Scene builder for the DebugMenu scene: the game's DebugMenuScene (it sets the menu up), the
// DebugMenu with its hidden panel (TitleText, Content for the items, CloseButton) and ItemObject
// prefab (a DebugMenuItem holding one control of each kind: Button, DebugMenuTwoButton, Slider,
// Toggle), and the TouchPanel with its orthographic camera that the swipe check reads. A rightward
// swipe along the top tenth of the screen (world y >= 0.8 x the camera's orthographic size) opens
// the panel.
// The game has a component of the same name: reach it as QuavoNor.DebugMenuScene.
using UnityEngine;
using UnityEngine.UI;
using QuavoNor;

public static class DebugMenuScene
{
    public static void Build()
    {
        var camera = Kit.UICamera();
        Kit.Add<TouchPanel>(Kit.Obj("TouchPanel"), ("targetCamera", camera));

        var canvas = Kit.Canvas("DebugMenuCanvas");
        canvas.worldCamera = camera;

        // The panel: DebugMenu takes the title's parent as the object it shows and hides.
        var panel = Kit.UI("DebugMenuPanel", canvas.transform);
        Kit.Image("Background", panel.transform).color = new Color(0f, 0f, 0f, 0.8f);
        var title = Kit.Text("TitleText", panel.transform, "Debug Menu");
        var content = Kit.UI("Content", panel.transform);
        var close = Kit.Button("CloseButton", panel.transform);

        Kit.Add<DebugMenu>(Kit.Obj("DebugMenu", canvas.transform),
            ("ItemObject", ItemPrefab()),
            ("Content", content),
            ("TitleText", title),
            ("CloseButton", close));

        Kit.Add<QuavoNor.DebugMenuScene>(Kit.Obj("DebugMenuScene"));
    }

    /// <summary>
    /// One menu line: the name and one control per item type (DebugMenuItem.Setup shows the one its
    /// data asks for), each with the text its value label goes to.
    /// </summary>
    static GameObject ItemPrefab()
    {
        return Engine.Prefab(() =>
        {
            var root = Kit.UI("DebugMenuItem");
            var itemName = Kit.Text("ItemName", root.transform);

            var button = Kit.Button("ItemButton", root.transform);
            var buttonText = Kit.Text("ButtonText", button.transform);

            var two = Kit.UI("ItemTwoButton", root.transform);
            var twoButton = Kit.Add<DebugMenuTwoButton>(two,
                ("ButtonSub", Kit.Button("ButtonSub", two.transform)),
                ("ButtonAdd", Kit.Button("ButtonAdd", two.transform)),
                ("TextLabel", Kit.Text("TwoButtonText", two.transform)));

            var sliderGo = Kit.UI("ItemSlider", root.transform);
            var slider = sliderGo.AddComponent<Slider>();
            var sliderText = Kit.Text("SliderText", sliderGo.transform);

            var toggle = Kit.Toggle("ItemToggle", root.transform);
            var toggleText = Kit.Text("ToggleText", toggle.transform);

            Kit.Add<DebugMenuItem>(root,
                ("itemName", itemName),
                ("itemButton", button),
                ("itemTwoButton", twoButton),
                ("itemSlider", slider),
                ("itemToggle", toggle),
                ("textButton", buttonText),
                ("textSlider", sliderText),
                ("textToggle", toggleText));
            return root;
        });
    }
}
