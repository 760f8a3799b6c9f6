/*
 * Builds each scene as a tree of GameObjects in code. Register hands the three builders to Engine,
 * which calls the right one when that scene loads. Small helpers make objects, empty-mesh quads,
 * box colliders, world text, UI text and buttons. Each builder then fills the public fields of the
 * game scripts with the objects it made. Prefabs are marked with Engine.MakeAsset, so they stay
 * out of the scene and are only cloned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the three scenes (loader, mainmenu, main) in code, as Unity would load them from its scene
/// files: the real scripts with their public fields set. Art and sounds are blank placeholders.
/// </summary>
public static class Scenes
{
    // World-space canvases (the info page); the others cover the screen.
    public static readonly HashSet<Canvas> WorldCanvases = new HashSet<Canvas>();

    public static void Register()
    {
        // The main menu builder adds a new info canvas each time it runs, so the set is emptied
        // before the scenes are registered again.
        WorldCanvases.Clear();
        Engine.RegisterScene("loader", BuildLoader);
        Engine.RegisterScene("mainmenu", BuildMainMenu);
        Engine.RegisterScene("main", BuildMain);
    }

    static GameObject Obj(string name, Transform parent, Vector3 position, int layer = 0)
    {
        var g = new GameObject(name) { layer = layer };
        // The parent is set before the position, so the position given is a world position, not
        // one relative to the parent.
        if (parent != null) g.transform.parent = parent;
        g.transform.position = position;
        return g;
    }

    static Material Mat(string name) => new Material(name);
    /// <summary>
    /// A one-sample, one-channel clip at 44100 Hz.
    /// </summary>
    static AudioClip Clip(string name) => AudioClip.Create(name, 1, 1, 44100, false);
    /// <summary>
    /// Gives n colours that go from blue towards red in equal steps. Colors(2) gives (0, 0.5, 1)
    /// and (0.5, 0.5, 0.5); the last colour never reaches full red.
    /// </summary>
    static Color[] Colors(int n) => Enumerable.Range(0, n).Select(i => new Color(i / (float)n, 0.5f, 1 - i / (float)n)).ToArray();
    /// <summary>
    /// Names run from 0 to n - 1, so Mats("border", 6) gives border0 to border5.
    /// </summary>
    static Material[] Mats(string name, int n) => Enumerable.Range(0, n).Select(i => Mat(name + i)).ToArray();

    static Renderer Quad(GameObject g, Material m)
    {
        // The mesh is empty and named after the object; only the renderer's material is read
        // elsewhere.
        g.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = g.name };
        var r = g.AddComponent<MeshRenderer>();
        r.sharedMaterial = m;
        return r;
    }

    static Renderer Quad(string name, Transform parent, Vector3 position, Material m, int layer = 0) =>
        Quad(Obj(name, parent, position, layer), m);

    /// <summary>
    /// Returns the same component, so a collider can be added inside the expression that assigns
    /// it.
    /// </summary>
    static T WithBox<T>(T c, Vector3 size) where T : Component
    {
        c.gameObject.AddComponent<BoxCollider>().size = size;
        return c;
    }

    static TextMesh Label(string name, Transform parent, Vector3 position, string text = "")
    {
        var t = Obj(name, parent, position).AddComponent<TextMesh>();
        t.text = text;
        return t;
    }

    static Text UIText(string name, Transform parent, string text = "")
    {
        // UI elements are placed at their parent's position.
        var t = Obj(name, parent, parent.position).AddComponent<Text>();
        t.text = text;
        return t;
    }

    /// <summary>
    /// Returns the label's Text, not the Button. The label is a child named after the button plus
    /// "Text", which is how Player.Show finds the button through the label's parent.
    /// </summary>
    static Text UIButton(string name, Transform parent, Action click, string label = "")
    {
        var b = Obj(name, parent, parent.position).AddComponent<Button>();
        b.onClick.AddListener(click);
        return UIText(name + "Text", b.transform, label);
    }

    static GameObject NewCanvas(string name, Transform parent = null, bool active = true)
    {
        // A canvas without a parent sits at the origin; a child canvas takes its parent's
        // position.
        var g = Obj(name, parent, parent == null ? Vector3.zero : parent.position);
        g.AddComponent<Canvas>();
        // An inactive canvas and everything under it stay hidden, and press cannot reach its
        // buttons, until game code activates it.
        g.SetActive(active);
        return g;
    }

    static void BuildLoader()
    {
        var loader = Obj("Loader", null, new Vector3(0, -200, -10));
        // Depth 10 is above the main menu camera (default depth) and the level camera (depth 1),
        // so Player.CurrentCamera picks the loader's camera while the loader exists.
        loader.AddComponent<Camera>().depth = 10;
        var aux = loader.AddComponent<Aux>();
        loader.AddComponent<InAppPurchase>();
        var logo = Quad("bsidesLogo", loader.transform, new Vector3(0, -200, 0), Mat("logo"));
        // The logo starts at zero brightness.
        logo.material.SetFloat("_Brightness", 0);
        aux.bsidesLogo = logo.gameObject;
        var canvas = NewCanvas("LoadingCanvas", loader.transform);
        UIText("loadingCanvasText", canvas.transform);
    }

    static GameObject LevelButtonPrefab(string name, Material m, int layer, string text)
    {
        var root = Engine.MakeAsset(Obj(name, null, Vector3.zero, layer));
        // Only a button built with a non-zero layer gets a collider. The play prefab (layer 12)
        // can be tapped, while the inactive and locked prefabs (layer 0) cannot, and Show lists no
        // target for them.
        if (layer != 0) root.AddComponent<BoxCollider>().size = new Vector3(0.85f, 0.85f, 0.2f);
        Quad("button", root.transform, Vector3.zero, m);
        Label("number", root.transform, new Vector3(0, 0, -0.05f), text);
        return root;
    }

    static void BuildMainMenu()
    {
        var cam = Obj("MainMenu", null, new Vector3(0, 100, -10));
        // The menu camera sits at y = 100, so it sees none of the level, which is built around y =
        // 0.
        cam.AddComponent<Camera>().orthographicSize = 16f / 3;
        var menu = cam.AddComponent<MainMenu>();
        var audio = cam.AddComponent<AudioSource>();
        // The listener is disabled as soon as it is added.
        cam.AddComponent<AudioListener>().enabled = false;
        menu.sfxSelect = Clip("select");
        menu.sfxSwipe = Clip("swipe");
        menu.loudspeakerTextures = new[] { new Texture2D(1, 1) { name = "loudspeakerOn" }, new Texture2D(1, 1) { name = "loudspeakerOff" } };
        menu.loudspeakerButtonRenderer = WithBox(Quad("loudspeakerPlane", cam.transform, new Vector3(1.8f, 104.6f, 0), Mat("loudspeaker")), new Vector3(0.8f, 0.8f, 0.2f));
        menu.heartButtonRenderer = WithBox(Quad("heartPlane", cam.transform, new Vector3(-1.8f, 104.6f, 0), Mat("heart")), new Vector3(0.8f, 0.8f, 0.2f));

        var cheats = Obj("Cheats", null, Vector3.zero);
        menu.cheats = cheats.AddComponent<Cheats>();
        cheats.AddComponent<AudioSource>();
        menu.cheats.unlockSound = Clip("unlock");

        // Title page at x = 0.
        menu.backgroundTransform = Quad("background", null, new Vector3(0, 100, 1), Mat("menuBackground")).transform;
        var slider = Obj("Slider", null, new Vector3(0, 100.9f, 0));
        // The slider's collider makes it a tap and drag target; the play label sits at the
        // slider's own position.
        slider.AddComponent<BoxCollider>().size = new Vector3(3, 0.8f, 0.2f);
        menu.textPlay = Label("textPlay", slider.transform, slider.transform.position);
        menu.textInfo = Label("textInfo", Obj("Info", null, new Vector3(0, 99.1f, 0)).transform, new Vector3(0, 99.1f, 0));
        // The shuffle label starts with the text "π", while the other two labels start empty.
        menu.textShuffle = Label("textShuffle", Obj("Shuffle", null, new Vector3(0, 100, 0)).transform, new Vector3(0, 100, 0), "π").transform;

        // Five set pages, turned on y so that their buttons face the camera.
        menu.backgroundSetTransform = new Transform[5];
        menu.backgroundShadowTransform = new Transform[5];
        for (int i = 0; i < 5; i++)
        {
            // Set pages lie every 6 units to the right (x = 6, 12, 18, 24, 30), slightly behind
            // the title page's z = 0, so a sideways move of the camera shows one page at a time.
            var page = Quad("backgroundSet" + (i + 1), null, new Vector3(6 * (i + 1), 100, 0.5f), Mat("set" + (i + 1))).transform;
            page.localRotation = Quaternion.Euler(0, 180, 0);
            menu.backgroundSetTransform[i] = page;
            // Each shadow is a child of its page and sits 0.1 behind it.
            menu.backgroundShadowTransform[i] = Quad("shadow" + (i + 1), page, page.position + new Vector3(0, 0, 0.1f), Mat("shadow")).transform;
        }
        menu.standardLevelButtonMaterial = Mat("levelButton");
        menu.playPrefab = LevelButtonPrefab("play", menu.standardLevelButtonMaterial, 12, "");
        menu.playInactivePrefab = LevelButtonPrefab("playInactive", Mat("levelButtonInactive"), 0, "·");
        menu.playLockedPrefab = LevelButtonPrefab("playLocked", Mat("levelButtonLocked"), 0, "locked");

        // Info page at x = -6, a canvas in the world.
        var info = NewCanvas("InfoCanvas", null);
        info.transform.position = new Vector3(-6, 100, 0);
        menu.infoCanvas = info.GetComponent<Canvas>();
        // Registered as a world canvas, so Player.Visible lists its texts and buttons only while x
        // = -6 is in the camera's view.
        WorldCanvases.Add(menu.infoCanvas);
        menu.uiText = Enumerable.Range(0, 4).Select(i => UIText("uiText" + i, info.transform)).ToArray();
        UIButton("WebpageButton", info.transform, menu.OpenWebpage, "www");
        UIButton("StoreButton", info.transform, menu.OpenWebpageTalnotia, "store");

        // The message, donation and purchase canvases start inactive; each is shown by the
        // MainMenu code that holds the object.
        var message = NewCanvas("MessageCanvas", null, false);
        menu.messageCanvasObject = message;
        menu.messageText = UIText("messageText", message.transform);
        UIButton("MessageOK", message.transform, menu.CloseMessage, "OK");

        var donation = NewCanvas("DonationCanvas", null, false);
        menu.donationCanvasObject = donation;
        menu.donationText = UIText("donationText", donation.transform);
        menu.donationButtonAbortText = UIButton("DonationAbort", donation.transform, menu.HideDonationDialog);
        menu.donationButtonOkText = UIButton("DonationOK", donation.transform, menu.DonationButtonOk);

        var free = NewCanvas("FreeOrPurchaseCanvas", null, false);
        menu.freeorPurchaseCanvasObject = free;
        menu.freeorPurchaseText = UIText("freeorPurchaseText", free.transform);
        menu.freeorPurchaseTextOK = UIButton("FreeOrPurchaseOK", free.transform, menu.CloseFreeOrPurchaseCanvas);
        menu.freeorPurchaseTextAlreadyPurchased = UIButton("RestoreButton", free.transform, menu.RestorePurchase);
    }

    static GameObject PlugPrefab(int type, Material freeMaterial, Material pluggedMaterial, GameObject background)
    {
        // Plugs sit on layer 8, and the sphere collider makes each one a tap and drag target.
        var plug = Engine.MakeAsset(Obj("plug" + type, null, Vector3.zero, 8));
        var c = plug.AddComponent<Connector>();
        plug.AddComponent<SphereCollider>().radius = 0.35f;
        Quad(plug, freeMaterial);
        c.freeMaterial = freeMaterial;
        c.pluggedMaterial = pluggedMaterial;
        c.plugBackgroundPrefab = background;
        c.plugEndActiveMaterial = Mat("plugEndActive");
        c.plugEndInactiveMaterial = Mat("plugEndInactive");
        c.pluggedInRenderer = Quad("pluggedIn", plug.transform, new Vector3(0, 0, -0.01f), pluggedMaterial);
        // The plugged-in overlay starts hidden, as a new plug is free.
        c.pluggedInRenderer.enabled = false;
        c.defaultCableColor = new Color(0.2f, 0.2f, 0.2f);
        c.hardwiredCableColor = new Color(0.8f, 0.4f, 0);
        return plug;
    }

    static void SetUpComp(Comp comp, Comp prefab, Material[] materials)
    {
        Quad(comp.gameObject, materials[0]);
        // A null prefab means this is the prefab itself: it gets the plug prefabs for types 0 to
        // 5, the switcher and an empty mesh for every public Mesh field. Each other component is
        // then set up from it.
        if (prefab == null)
        {
            var free = Mat("plugFree");
            var plugged = Mat("plugPlugged");
            var background = Engine.MakeAsset(Obj("plugBackground", null, Vector3.zero));
            Quad(background, Mat("plugBackground"));
            // All six plug types share the free, plugged and background assets made just above.
            comp.plugPrefabs = Enumerable.Range(0, 6).Select(t => PlugPrefab(t, free, plugged, background)).ToArray();
            comp.switcherPrefab = Engine.MakeAsset(Obj("switcher", null, Vector3.zero, 11));
            Quad(comp.switcherPrefab, Mat("switcher"));
            comp.switcherPrefab.AddComponent<BoxCollider>().size = new Vector3(0.8f, 0.8f, 0.2f);
            comp.plugMaterial = Mat("plug");
            comp.startUVMeterMaterial = Mat("uvMeter");
            foreach (var f in typeof(Comp).GetFields().Where(f => f.FieldType == typeof(Mesh)))
                f.SetValue(comp, new Mesh { name = f.Name });
        }
        else
        {
            // Copies every public field of the prefab except int arrays, so the start and end
            // components share the prefab's plug prefabs, switcher and meshes.
            foreach (var f in typeof(Comp).GetFields().Where(f => f.FieldType != typeof(int[])))
                f.SetValue(comp, f.GetValue(prefab));
        }
        // Materials are assigned after the copy, so these four always come from the materials
        // given here.
        comp.componentMaterial = materials[0];
        comp.componentMaterialActive = materials[1];
        comp.componentMaterialBlank = materials[2];
        comp.componentMaterialBlankActive = materials[3];
    }

    static void BuildMain()
    {
        // LineManager first, so that its Start (the line pool) runs before Game's.
        var lineManagerObject = Obj("LineManager", null, Vector3.zero);
        var lineManager = lineManagerObject.AddComponent<LineManager>();
        // The line prefab is an asset, cloned by LineManager for each cable.
        var linePrefab = Engine.MakeAsset(Obj("line", null, Vector3.zero));
        var line = linePrefab.AddComponent<Line>();
        Quad(linePrefab, Mat("cable"));
        line.capStart = Quad("capStart", linePrefab.transform, Vector3.zero, Mat("cap")).transform;
        line.capEnd = Quad("capEnd", linePrefab.transform, Vector3.zero, Mat("cap")).transform;
        line.activeMaterial = Mat("cableActive");
        line.inactiveMaterial = Mat("cableInactive");
        line.hardWireactiveMaterial = Mat("hardwireActive");
        line.hardWireinactiveMaterial = Mat("hardwireInactive");
        lineManager.linePrefab = linePrefab;

        var helpObject = Obj("HelpOverlay", null, Vector3.zero);
        var help = helpObject.AddComponent<HelpOverlay>();
        helpObject.AddComponent<ParticleSystem>();
        help.helpArrowPrefab = Engine.MakeAsset(Obj("helpArrow", null, Vector3.zero));
        Quad(help.helpArrowPrefab, Mat("helpArrow"));
        help.dragArrowMaterial = Mat("dragArrow");
        help.level1DragHelp = Quad("level1DragHelp", null, new Vector3(0, -1.5f, -1), help.dragArrowMaterial);
        help.level1DragHelp.enabled = false;
        help.levelNumberText = Label("levelNumber", null, new Vector3(-6, -2.15f, -1));
        help.levelNumberTransform = help.levelNumberText.transform;
        // The shuffle icon is a child of the level number label, so it moves along with that
        // label.
        help.levelShuffleIcon = Obj("levelShuffleIcon", help.levelNumberTransform, new Vector3(-7, -2.15f, -1)).AddComponent<SpriteRenderer>();
        help.switchArrowTransform = Quad("switchArrows", null, new Vector3(10, 10, 10), help.dragArrowMaterial).transform;
        help.touchArrow1Transform = Quad("touchArrow1", null, new Vector3(-10, -10, -10), Mat("touchArrow")).transform;
        help.touchArrow2Transform = Quad("touchArrow2", null, new Vector3(-10, -10, -10), Mat("touchArrow")).transform;

        var soundObject = Obj("Sound", null, Vector3.zero);
        var sound = soundObject.AddComponent<Sound>();
        sound.sfxSource = soundObject.AddComponent<AudioSource>();
        sound.snippetSource = soundObject.AddComponent<AudioSource>();
        // Eighteen snippets, three for each of the six styles. Index i is named snippet(i / 3)_(i
        // % 3), so i = 7 gives snippet2_1.
        sound.snippets = Enumerable.Range(0, 18).Select(i => Clip("snippet" + i / 3 + "_" + i % 3)).ToArray();
        sound.lastLevelMusic = Clip("lastLevelMusic");
        // Each public AudioClip field whose name starts with sfx gets a clip named after the rest
        // of the field name, so sfxSelect gets Select.
        foreach (var f in typeof(Sound).GetFields().Where(f => f.Name.StartsWith("sfx") && f.FieldType == typeof(AudioClip)))
            f.SetValue(sound, Clip(f.Name.Substring(3)));

        // The dialogs: the container slides in (Dialog) and its buttons call GUI's handlers.
        var guiObject = NewCanvas("GUI");
        var gui = guiObject.AddComponent<GUI>();
        gui.sound = sound;
        var container = Obj("DialogContainer", guiObject.transform, Vector3.zero);
        container.AddComponent<Dialog>();
        gui.canvasContainer = container;
        gui.dialogText = UIText("dialogText", container.transform);
        gui.buttonLeftText = UIButton("ButtonLeft", container.transform, gui.LeftButtonHandler);
        gui.buttonRightText = UIButton("ButtonRight", container.transform, gui.RightButtonHandler);
        // The container is deactivated only after its text and buttons exist, so they are built
        // first and stay hidden with it.
        container.SetActive(false);
        gui.thankYoucanvasContainer = Obj("ThankYouContainer", guiObject.transform, Vector3.zero);
        gui.thankYouText = UIText("thankYouText", gui.thankYoucanvasContainer.transform);
        // The thank-you container is also hidden until code activates it.
        gui.thankYoucanvasContainer.SetActive(false);

        // Materials that Game recolours are the ones that the component prefab uses.
        var compMaterials = new[] { Mat("component"), Mat("componentActive"), Mat("componentBlank"), Mat("componentBlankActive") };
        // The component prefab is built first, because the start and end components copy their
        // fields from it.
        var prefab = Engine.MakeAsset(Obj("Component", null, Vector3.zero)).AddComponent<Comp>();
        SetUpComp(prefab, null, compMaterials);
        var startInput = Obj("startInput", null, Vector3.zero).AddComponent<Comp>();
        SetUpComp(startInput, prefab, compMaterials);
        // The end component starts at y = -10, below the start component at the origin.
        var endInput = Obj("endInput", null, new Vector3(0, -10, 0)).AddComponent<Comp>();
        SetUpComp(endInput, prefab, compMaterials);

        var cam = Obj("LevelCamera", null, new Vector3(0, 0, -10));
        // Depth 1 is below the loader camera's depth 10.
        cam.AddComponent<Camera>().depth = 1;
        cam.AddComponent<AudioListener>().enabled = false;
        var game = cam.AddComponent<Game>();
        var controller = cam.AddComponent<Controller>();
        // The stop and revert buttons sit on layer 9 in front of the level (z = -5), each with a
        // collider.
        WithBox(Quad("StopButton", cam.transform, new Vector3(-1.8f, 3.6f, -5), Mat("stopButton"), 9), new Vector3(0.8f, 0.8f, 0.2f));
        WithBox(Quad("RevertButton", cam.transform, new Vector3(1.8f, 3.6f, -5), Mat("revertButton"), 9), new Vector3(0.8f, 0.8f, 0.2f));
        var background = Quad("levelBackground", cam.transform, new Vector3(0, 0, 5), Mat("levelBackground"));

        // Game, Controller and GUI hold references to each other and to the shared line manager,
        // help overlay and sound, so all of them are set before the first frame runs their Start.
        gui.controller = controller;
        controller.lineManager = lineManager;
        controller.game = game;
        controller.sound = sound;
        controller.helpOverlay = help;
        controller.backgroundRenderer = background;
        controller.gui = gui;

        game.controller = controller;
        game.lineManager = lineManager;
        game.helpOverlay = help;
        game.sound = sound;
        game.gui = gui;
        game.componentPrefab = prefab.gameObject;
        game.componentMaterial = compMaterials[0];
        game.componentMaterialActive = compMaterials[1];
        game.componentMaterialBlank = compMaterials[2];
        game.componentMaterialBlankActive = compMaterials[3];
        game.startInput = startInput;
        game.endInput = endInput;
        game.borderLeft = Quad("borderLeft", null, new Vector3(-1, 0, 0), Mat("border")).transform;
        game.borderRight = Quad("borderRight", null, new Vector3(1, 0, 0), Mat("border")).transform;
        game.waveTransform = Quad("wave", null, new Vector3(0, -10, -1), Mat("wave")).transform;
        game.waveTransform.GetComponent<Renderer>().enabled = false;
        game.winExplositionParticleSystem = Obj("winExplosion", null, Vector3.zero).AddComponent<ParticleSystem>();
        game.styleBackgroundMaterial = Mats("background", 6);
        game.styleBorderMaterial = Mats("border", 6);
        // Style arrays that belong to the six colour styles have six entries; the input and output
        // colours have ten.
        game.styleBlankColor = Colors(6);
        game.styleInputColor = Colors(10);
        game.styleOutputColor = Colors(10);
        game.waveColors = Colors(6);
        game.styleBorderHorizontalColors = Colors(6);
        game.styleEndComponentColors = Colors(6);
        game.styleBorderTint = Colors(6);
        game.backgroundRenderer = background;
        game.borderHorizontalMaterial = Mat("borderHorizontal");
        game.startUVMeterMaterial = prefab.startUVMeterMaterial;
        game.endComponentMaterial = Mat("endComponent");
        game.winBsidesRenderer = Quad("winBsides", null, new Vector3(0, -10, -1), Mat("winBsides"));
        var exit = NewCanvas("WinExitCanvas");
        game.winExitCanvas = exit.GetComponent<Canvas>();
        // The exit canvas stays active but its Canvas is disabled, so Player.Visible hides its
        // button until the game enables the canvas.
        game.winExitCanvas.enabled = false;
        UIButton("WinExitButton", exit.transform, game.ExitWinLevel, "Exit");
    }
}
