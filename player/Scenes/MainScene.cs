// Scene builder for Main, the resident scene that Main.CheckLoadScene() loads once beside the others:
// the system singletons (Main, SystemConfig, Common, SceneLoader, Sound, TouchPanel, LanguageManager,
// StoreSystem, AdManager, TapEffect), the UI camera, and the system canvas holding the letterbox bars,
// the share button, the popup and, on top, the transition fade.
using UnityEngine;
using UnityEngine.UI;
using QuavoNor;

public static class MainScene
{
    public static void Build()
    {
        // Settings first: other components read them in their Awake.
        Kit.Add<SystemConfig>(Kit.Obj("SystemConfig"),
            ("fadeTime", 0.5f),
            ("resolution", new Vector2(640f, 1136f)));

        // The UI camera; the touch panel and tap effects work in its space.
        var camera = Kit.UICamera();
        Kit.Add<AspectCamera>(camera.gameObject, ("marginAspectRate", 0.01f));

        // The system canvas.
        var canvas = Kit.Canvas("SystemCanvas");
        canvas.worldCamera = camera;
        Kit.Add<CanvasSetting>(canvas.gameObject, ("canvasScaler", canvas.GetComponent<CanvasScaler>()));
        var ui = canvas.transform;

        // Letterbox bars (shown only when the screen's aspect differs from the resolution's).
        var letterBox = Kit.UI("LetterBox", ui);
        ((RectTransform)letterBox.transform).sizeDelta = new Vector2(640f, 1136f);
        Kit.Add<LetterBox>(letterBox,
            ("marginAspectRate", 0.01f),
            ("spriteObjectLeft", Kit.Image("LetterBoxLeft", letterBox.transform).gameObject),
            ("spriteObjectTop", Kit.Image("LetterBoxTop", letterBox.transform).gameObject),
            ("spriteObjectRight", Kit.Image("LetterBoxRight", letterBox.transform).gameObject),
            ("spriteObjectBottom", Kit.Image("LetterBoxBottom", letterBox.transform).gameObject));

        // The share button: captures the screen and hands the PNG to the share sheet.
        var share = Kit.UI("Share", ui);
        Kit.Add<ShareButton>(share,
            ("button", Kit.Button("ShareButton", share.transform)),
            ("screenCapture", Kit.Add<QuavoNor.ScreenCapture>(share)));

        // The popup service; its window is a prefab it instantiates at setup.
        Kit.Add<Popup>(Kit.UI("Popup", ui), ("popupPrefab", PopupPrefab()));

        // The transition fade, drawn over everything; it starts covering the screen.
        var fadeGo = Kit.UI("Fade", ui);
        ((RectTransform)fadeGo.transform).sizeDelta = new Vector2(640f, 1136f);
        var fadeImage = Kit.Add<FadeImage>(fadeGo, ("color", Color.black));
        var fade = Kit.Add<Fade>(fadeGo, ("fadeTarget", fadeImage), ("range", 1f));

        // The system singletons.
        Kit.Add<Main>(Kit.Obj("Main"), ("transition", fade));
        Kit.Add<Common>(Kit.Obj("Common"), ("msgSysgem", Resources.Load<MsgSystem>("ScriptableObjects/MsgSystem")));
        Kit.Add<SceneLoader>(Kit.Obj("SceneLoader"));
        Kit.Add<Sound>(Kit.Obj("Sound"));
        Kit.Add<TouchPanel>(Kit.Obj("TouchPanel"), ("targetCamera", camera));
        Kit.Add<LanguageManager>(Kit.Obj("LanguageManager"));
        Kit.Add<StoreSystem>(Kit.Obj("StoreSystem"));
        Kit.Add<AdManager>(Kit.Obj("AdManager"));
        Kit.Add<TapEffect>(Kit.Obj("TapEffect"),
            ("effectObject", TapEffectPrefab()),
            ("maxCount", 5),
            ("targetCamera", camera));
    }

    /// <summary>
    /// The popup window: PopupModule on the root; the window object below it holds the animator
    /// (int State, In/Idle/Out), the message text and the Yes / No / OK buttons.
    /// </summary>
    static GameObject PopupPrefab()
    {
        return Engine.Prefab(() =>
        {
            var root = Kit.UI("PopupRoot");
            var window = Kit.UI("PopupWindow", root.transform);
            Kit.Image("Frame", window.transform);
            var animator = Kit.Animator(window, Kit.WindowController());
            var message = Kit.Text("Message", window.transform);
            var localize = Kit.Add<LocalizeText>(message.gameObject);

            var yes = Kit.Button("BtnYes", window.transform);
            yes.transform.localPosition = new Vector3(-120f, -120f, 0f);
            var no = Kit.Button("BtnNo", window.transform);
            no.transform.localPosition = new Vector3(120f, -120f, 0f);
            var ok = Kit.Button("BtnOk", window.transform);
            var okPos = Kit.UI("OkButtonPos", window.transform);
            okPos.transform.localPosition = new Vector3(0f, -120f, 0f);

            Kit.Add<PopupModule>(root,
                ("BtnYes", yes), ("BtnNo", no), ("BtnOk", ok),
                ("OkButtonPos", okPos),
                ("LocalizeText", localize),
                ("BaseAnimator", animator));
            return root;
        });
    }

    /// <summary>One tap effect: a short particle burst at the root.</summary>
    static GameObject TapEffectPrefab()
    {
        return Engine.Prefab(() =>
        {
            var go = Kit.Obj("TapEffectParticle");
            var main = go.AddComponent<ParticleSystem>().main;
            main.loop = false;
            main.duration = 0.5f;
            return go;
        });
    }
}
