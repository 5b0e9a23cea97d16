// Scene builder for Menu, as the scene file would hold it: the menu's phase machine (Menu) with its
// contents (coin counter, high score and high combo texts, the Start / Movie / Store / Option
// buttons, the item shop with its four item toggles and info text) under an animator with a bool
// Active (Hide -> In -> Idle; Idle tells the Menu the intro is over), the blood splash played on
// start, the filter laid behind the windows, the store window (buy / restore the no-ads purchase)
// and the option window (sound and graphics toggles), each on its own canvas with the shared
// window animator (int State: 1 in, 2 out).
using UnityEngine;
using UnityEngine.UI;
using QuavoNor;

public static class MenuScene
{
    public static void Build()
    {
        var items = BaseScriptableObject<GameParam>.Entity.ShopItems;

        // ---- the menu's contents ---------------------------------------------------------
        var canvas = Kit.Canvas("MenuCanvas");
        Kit.Image("Background", canvas.transform);

        var contents = Kit.UI("Contents", canvas.transform);
        var contentsAnimator = Kit.Animator(contents, ContentsController());

        var coinText = Kit.Text("CoinText", Panel("Coin", contents.transform, 0f, 500f), "0");
        var scoreText = Kit.Text("HighScoreText", Panel("HighScore", contents.transform, 0f, 380f, "High Score"), "0");
        var comboText = Kit.Text("HighComboText", Panel("HighCombo", contents.transform, 0f, 300f, "High Combo"), "0");

        // The item shop: item i is GameParam.ShopItems[i] (count and price written by ItemShop).
        var shop = Kit.UI("ItemShop", contents.transform);
        shop.transform.localPosition = new Vector3(0f, 60f, 0f);
        var modules = new ShopButtonModule[items.Length];
        for (int i = 0; i < items.Length; i++)
        {
            var toggle = Kit.Toggle("Item" + (i + 1), shop.transform);
            toggle.transform.localPosition = new Vector3(-240f + 160f * i, 0f, 0f);
            modules[i] = Kit.Add<ShopButtonModule>(toggle.gameObject,
                ("CountText", Kit.Text("Count", toggle.transform)),
                ("PriceText", Kit.Text("Price", toggle.transform)),
                ("TglButton", toggle));
        }
        var itemInfo = Kit.Text("ItemInfo", shop.transform);
        itemInfo.transform.localPosition = new Vector3(0f, -120f, 0f);
        Kit.Add<ItemShop>(shop,
            ("itemButtons", modules),
            ("infoText", Kit.Localize(itemInfo, MsgSystem.Label.ItemInfoInit)));

        // The menu buttons.
        var start = Kit.Button("StartButton", contents.transform);
        start.transform.localPosition = new Vector3(0f, -220f, 0f);
        var movie = Kit.Button("MovieButton", contents.transform);
        movie.transform.localPosition = new Vector3(-200f, -400f, 0f);
        var store = Kit.Button("StoreButton", contents.transform);
        store.transform.localPosition = new Vector3(0f, -400f, 0f);
        var option = Kit.Button("OptionButton", contents.transform);
        option.transform.localPosition = new Vector3(200f, -400f, 0f);
        var menuButtons = Kit.Add<MenuButtons>(contents,
            ("StartButton", start), ("MovieButton", movie), ("StoreButton", store), ("OptionButton", option));

        // The blood splash over the menu when a game starts.
        var blood = Kit.Image("Blood", canvas.transform).gameObject;
        var bloodAnimator = Kit.Animator(blood, BloodController());

        // The filter behind the windows (Filter.On/Off show and hide it).
        var filter = Kit.Filter(canvas.transform, 0.5f);

        // The coin counter the Menu shows in CoinText (found by CoinCounter.Instance).
        Kit.Add<CoinCounter>(Kit.Obj("CoinCounter"));

        var storeWindow = StoreWindow();
        var optionWindow = OptionWindow();

        Kit.Add<Menu>(Kit.Obj("Menu"),
            ("contentsAnimator", contentsAnimator),
            ("bloodAnimator", bloodAnimator),
            ("coinCounterText", coinText),
            ("scoreText", scoreText),
            ("comboText", comboText),
            ("filterObject", filter),
            ("menuButtons", menuButtons),
            ("storeWindow", storeWindow),
            ("optionWindow", optionWindow),
            ("itemShop", shop.GetComponent<ItemShop>()),
            ("PlusColor", Color.white),
            ("MinusColor", Color.red));
    }

    /// <summary>
    /// The store window on its own canvas: the no-ads offer (info text with the coins it gives),
    /// its price, Yes (buy) / No, Back (sold out) and Restore (iOS and macOS only).
    /// </summary>
    static StoreWindow StoreWindow()
    {
        var canvas = Kit.Canvas("StoreCanvas");
        var window = Kit.UI("StoreWindow", canvas.transform);
        Kit.Image("Frame", window.transform);
        Kit.Text("StoreTitle", window.transform, "STORE");
        var anim = Kit.Animator(window, Kit.WindowController());

        var info = Kit.Text("StoreInfo", window.transform);
        var price = Kit.UI("Price", window.transform);
        price.transform.localPosition = new Vector3(0f, -60f, 0f);
        var priceText = Kit.Text("PriceText", price.transform);

        var yes = Kit.Button("StoreYes", window.transform, "BUY");
        yes.transform.localPosition = new Vector3(-120f, -180f, 0f);
        var no = Kit.Button("StoreNo", window.transform, "NO");
        no.transform.localPosition = new Vector3(120f, -180f, 0f);
        var back = Kit.Button("StoreBack", window.transform, "BACK");
        back.transform.localPosition = new Vector3(0f, -180f, 0f);
        var restore = Kit.Button("StoreRestore", window.transform, "RESTORE");
        restore.transform.localPosition = new Vector3(0f, -300f, 0f);

        return Kit.Add<StoreWindow>(window,
            ("BtnYes", yes), ("BtnNo", no), ("BtnBack", back), ("BtnRestore", restore),
            ("ParentCanvas", canvas),
            ("infoText", Kit.Localize(info, MsgSystem.Label.StoreBuyNoAd)),
            ("priceText", priceText),
            ("priceObject", price));
    }

    /// <summary>The option window on its own canvas: sound and graphics toggles and Back.</summary>
    static OptionWindow OptionWindow()
    {
        var canvas = Kit.Canvas("OptionCanvas");
        var window = Kit.UI("OptionWindow", canvas.transform);
        Kit.Image("Frame", window.transform);
        Kit.Text("OptionTitle", window.transform, "OPTION");
        var anim = Kit.Animator(window, Kit.WindowController());

        var sound = Kit.Toggle("SoundToggle", window.transform, true);
        sound.transform.localPosition = new Vector3(0f, 100f, 0f);
        Kit.Text("Label", sound.transform, "Sound");
        var graphics = Kit.Toggle("GraphicsToggle", window.transform, true);
        graphics.transform.localPosition = new Vector3(0f, 0f, 0f);
        Kit.Text("Label", graphics.transform, "High Graphics");
        var back = Kit.Button("OptionBack", window.transform, "BACK");
        back.transform.localPosition = new Vector3(0f, -180f, 0f);

        return Kit.Add<OptionWindow>(window,
            ("btnBack", back), ("tglSound", sound), ("tglGraphics", graphics),
            ("parentCanvas", canvas));
    }

    /// <summary>A row of the contents at (x, y), with a plain caption when given.</summary>
    static Transform Panel(string name, Transform parent, float x, float y, string caption = null)
    {
        var go = Kit.UI(name, parent);
        go.transform.localPosition = new Vector3(x, y, 0f);
        if (caption != null) Kit.Text(name + "Caption", go.transform, caption);
        return go.transform;
    }

    /// <summary>
    /// The contents' intro: Hide (default) -> In when Active -> Idle at its end (Idle tells the
    /// Menu that the buttons may be used) -> Hide when Active is cleared.
    /// </summary>
    static RuntimeAnimatorController ContentsController()
    {
        var c = new RuntimeAnimatorController();
        c.AddParameter("Active", AnimatorControllerParameterType.Bool);
        c.AddState("Hide", 1f, true);
        c.AddState("In", 0.5f, false, Kit.State(QuavoNor.AnimationState.In));
        c.AddState("Idle", 1f, true, Kit.State(QuavoNor.AnimationState.Idle));
        c.AddTransition("Hide", "In", false, AnimatorCondition.Bool("Active", true));
        c.AddTransition("In", "Idle", true);
        c.AddTransition("Idle", "Hide", false, AnimatorCondition.Bool("Active", false));
        return c;
    }

    /// <summary>The blood splash: None (default) -> Splash when Active.</summary>
    static RuntimeAnimatorController BloodController()
    {
        var c = new RuntimeAnimatorController();
        c.AddParameter("Active", AnimatorControllerParameterType.Bool);
        c.AddState("None", 1f, true);
        c.AddState("Splash", 0.5f, false);
        c.AddTransition("None", "Splash", false, AnimatorCondition.Bool("Active", true));
        return c;
    }
}
