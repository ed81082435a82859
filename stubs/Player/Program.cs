// The start: registers the game's scenes, loads Title, runs frames and reads typed commands (show, tap, type, key, wait, quit).
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Player
{
    const float Frame = 1f / 30f;
    static readonly (string scene, string type)[] Scenes =
    {
        ("Title", "TitleSceneBehaviour"), ("Home", "HomeSceneBehaviour"), ("Scenario", "ScenarioSceneBehaviour"),
        ("Battle3", "Battle3SceneBehaviour"), ("BattleResult", "BattleResultSceneBehaviour"), ("WatchAnime", "WatchAnimeSceneBehaviour"),
        ("ScreenSaver", "ScreenSaverSceneBehaviour"), ("Error", "ErrorSceneBehaviour"),
    };

    static int Main()
    {
        Console.OutputEncoding = Encoding.UTF8;
        Setup(Assembly.Load(new AssemblyName("Game")));
        var input = new BlockingCollection<string>();
        new Thread(() => { string l; while ((l = Console.In.ReadLine()) != null) input.Add(l); input.CompleteAdding(); }) { IsBackground = true }.Start();

        LoadTitle();
        RunPacedFrame(DateTime.UtcNow);
        while (!Application.quitRequested)
        {
            var started = DateTime.UtcNow;
            if (input.IsCompleted) break;
            if (input.TryTake(out var line, 0))
            {
                try { if (!Run(line.Trim())) break; }
                catch (Exception e) { Console.WriteLine("error: " + e.Message); Console.Error.WriteLine(e); }
            }
            RunPacedFrame(started);
        }
        return 0;
    }

    static bool setUp;

    // The battle production's steps: trigger, length in seconds, and the events of its clip (the relay's method, time, argument).
    static readonly (string trigger, float length, (string method, float time, int arg)[] events)[] Production =
        new[] { ("StanceChainAttack", 1f, new (string, float, int)[0]), ("StanceChainEnergy", 1f, new (string, float, int)[0]) }
        .Concat(Enumerable.Range(1, 4).SelectMany(n => new[] { ($"PreAttack{n}", 2.5f, new[] { ("TrinaryAttackVoice", 0.1f, n == 1 ? 1 : n + 1) }), ($"Attack{n}", 1f, new[] { ("TrinaryAttack", 0.5f, 0) }) }))
        .Concat(new[] { ("EnemyAttack", 1.5f, new[] { ("EnemySerif", 0.1f, 0), ("EnemyAttack", 0.5f, 0) }), ("TrinaryDamage", 1f, new[] { ("TrinaryDamage", 0.2f, 0) }), ("Default", 0.5f, new (string, float, int)[0]) })
        .ToArray();

    /// <summary>
    /// The host's part before the first scene: the scene registry, the prefabs that must carry a
    /// behaviour, and what the scenes' serialized values and buttons would hold.
    /// </summary>
    public static void Setup(Assembly game)
    {
        gameAssembly = game;
        foreach (var (scene, name) in Scenes)
        {
            var t = game.GetTypes().FirstOrDefault(x => x.Name == name && typeof(MonoBehaviour).IsAssignableFrom(x));
            if (t != null) Engine.RegisterScene(scene, t);
            else Console.Error.WriteLine($"scene {scene}: {name} is not in the build yet; skipped");
        }
        // Battle3 holds the battle setup behaviour beside the battle's root, the setup's menu canvas
        // (which the setup hides and shows, so the behaviour is not on it) and the battle's tuned values.
        Engine.RegisterSceneObject("Battle3", "BattleSetup", game.GetType("BattleSetupSceneBehaviour"));
        Engine.RegisterSceneObject("Battle3", "Battle_Menu_Canvas");
        Engine.RegisterSceneObject("Battle3", "BattleSetting", game.GetType("belririx.BattleSetting"));
        foreach (var scene in new[] { "Battle3", "BattleResult" }) Engine.RegisterSceneObject(scene, "ClickAnimationCanvas");
        // The layer the enemy's hit effect is put on.
        Engine.RegisterSceneObject("Battle3", "FrontEffectsLayer");
        // The inspector arrays the battle indexes: one animator per character (cid order), the
        // start check's four emotion marks and normal/boss marks, one buff icon per skill kind,
        // the support candidate's colour per trinary.
        foreach (var f in new[] { "CuranPositionAnimators", "CharacterPositionAnimators", "CharacterCameras" })
            Engine.RegisterArraySize(game.GetType("Battle3D"), f, 6);
        Engine.RegisterArraySize(game.GetType("BattleStartCheck"), "EnemyAttribute", 4);
        Engine.RegisterArraySize(game.GetType("BattleStartCheck"), "EnemyType", 2);
        Engine.RegisterArraySize(game.GetType("BuffDebuff"), "BuffDebuffIcons", 32);
        Engine.RegisterArraySize(game.GetType("Panel_FriendBase"), "TrinaryBackColor", 5);
        // The photo card menu's five rarity stars and the unit detail's five limit-break marks.
        Engine.RegisterArraySize(game.GetType("BromideMenu"), "RareImages", 5);
        Engine.RegisterArraySize(game.GetType("CuranDetailCanvas"), "LimitBreak", 5);
        // The photo card menu's full picture lies in its full screen view, which its zoom icon opens.
        Engine.RegisterFieldPath(game.GetType("BromideMenu"), "FullScreenImage", "FullScreen/FullScreenImage");
        // The battle canvas's energy numbers sit in a group inside the HP/energy panel (the code walks up to the panel).
        Engine.RegisterFieldPath(game.GetType("BattleCanvas"), "EnergyMaxText", "Panel_TrinaryHP_Energy/Panel/EnergyMaxText");
        // The user settings window's comment selector is the panel that its comment list is built under.
        Engine.RegisterFieldPath(game.GetType("UserConfig"), "commentSelector", "Panel/CommentSelector");
        // Home: the scene objects its code finds by name.
        Engine.RegisterSceneObject("Home", "SceneCtrl", game.GetType("BranoTo.ADVCtrl"));
        Engine.RegisterSceneObject("Home", "CircleMenu", game.GetType("CircleMenu"));
        foreach (var canvas in new[] { "Canvas", "FixingObjectCanvas", "MenuCanvas", "IconCanvas", "SlideCanvas", "CircleMenuCanvas", "ControlCanvas" })
            Engine.RegisterSceneObject("Home", canvas, typeof(Canvas));
        Engine.RegisterSceneObject("Home", "GrandMenuCanvas", game.GetType("GrandMenu"));
        // WatchAnime: the ADV engine object, the background and finger-help canvases and the video player's canvas.
        Engine.RegisterSceneObject("WatchAnime", "SceneCtrl", game.GetType("BranoTo.ADVCtrl"));
        foreach (var o in new[] { "BackgroundCanvas", "FingerHelp", "VideoPlayer" }) Engine.RegisterSceneObject("WatchAnime", o);
        Engine.RegisterSceneObject("Home", "ClickAnimationCanvas", typeof(Canvas));
        // The web addresses that the scenes, the main menu prefab and the start loading panel hold: a setting's address and
        // the field's name (the real pages are not known here); the gacha's description address holds the $ID$ the code fills in.
        var web = (Environment.GetEnvironmentVariable("WEB_SERVER_URL") ?? "http://127.0.0.1:5080/web").TrimEnd('/') + "/";
        foreach (var (type, fields) in new[] {
            ("TitleSceneBehaviour", "BRADAVAN_InfoUrl BRADAVAN_SyokaiUrl BRADAVAN_BackupUrl BRADAVAN_ToiawaseUrl BRADAVAN_Twitter"),
            ("MainMenu", "TermUrl CreditUrlText InformationUrl KTSDK_ToiawaseUrl KTSDK_Twitter"),
            ("GachaSceneBehaviour", "GachaDescriptionUrl"), ("BattleSetupSceneBehaviour", "AboutSpecialBattleUrl"),
            ("HomeSceneBehaviour", "HomeBannerUrl HomeBannerUrlSdbx InformationUrl InformationUrlSdbx"),
            ("Loading_TypeStart", "InformationUrl InformationUrlSdbx") })
            foreach (var f in fields.Split(' '))
                Engine.RegisterFieldValue(game.GetType(type), f, web + f + (f == "GachaDescriptionUrl" ? "/$ID$/" : "/"));
        // The prefabs the game loads by path that must carry one of its behaviours.
        Resources.RegisterPrefab("Network/GameServer", game.GetType("Belririx.GameServer"));
        Resources.RegisterPrefab("UI/OptionWindow", game.GetType("OptionScript"));
        // The web view prefabs hold the web view two levels below the window (its close destroys its parent's parent).
        foreach (var w in new[] { "WebView_Standard", "WebView_Infomation", "WebView_KT", "WebView_Menu", "WebView_Battle" })
            Resources.RegisterPrefab("UI/WebView/" + w, "Panel/WebView", game.GetType("BelririxWebView"));
        // The game's pictures (a load by path that names no type gives the picture's texture).
        foreach (var folder in new[] { "Textures/", "BundleResources/Individual/Textures/", "BundleResources/Individual/BackGround/" })
            Resources.RegisterPictureFolder(folder);
        Resources.RegisterPrefab("UI/Menu/BromideMenu", game.GetType("BromideMenu"));
        Resources.RegisterPrefab("Battle/Battle3D/Prefab/3D", game.GetType("Battle3D"), game.GetType("BattlePhaseProduction"), game.GetType("ResultPhaseProduction"));
        Resources.RegisterPrefab("UI/UserConfigWindow", typeof(Canvas), game.GetType("UserConfig"));
        // The Scenario scene's ADV engine object and the script link prefab (with its config).
        Engine.RegisterSceneObject("Scenario", "SceneCtrl", game.GetType("BranoTo.ADVCtrl"));
        Engine.RegisterSceneObject("Scenario", "Camera(DispClear)", typeof(Camera));
        Engine.RegisterSceneObject("Scenario", "Canvas");
        Resources.RegisterPrefab("ScriptEngineConnector", game.GetType("BranoTo.ADVConfig"));
        Resources.RegisterPrefab("Scenario/stage_0", game.GetType("BranoTo.ADVStage"));
        // The asset bundle server of the user server choice is a serialized value of the scene's
        // SetupAssetBundle: a setting points it at this machine.
        Engine.RegisterFieldValue(game.GetType("SetupAssetBundle"), "DevelopUserAssetBundleUrl",
            Environment.GetEnvironmentVariable("ASSET_SERVER_URL") ?? "http://127.0.0.1:5080/resources/assets");
        // The fade is a canvas of its own, sorted above the windows and their dialogs (the game sorts these up to 20) and below
        // the dialogs shown over it: the Title's (100) and the connection error's.
        Resources.RegisterPrefab("ScreenFadeManager", typeof(Canvas));
        Resources.RegisterPrefab("UI/NetErrorDialog", typeof(Canvas));
        ((GameObject)Resources.Load("ScreenFadeManager")).GetComponent<Canvas>().sortingOrder = 50;
        ((GameObject)Resources.Load("UI/NetErrorDialog")).GetComponent<Canvas>().sortingOrder = 100;
        if (setUp) return;
        setUp = true;
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) =>
        {
            WireSceneButtons();
            // The script server address is a serialized value of the ScriptEngineConnector prefab: a
            // setting, else the scenario_url that the chosen user server's boot reply names.
            var config = Resources.Load("ScriptEngineConnector") is GameObject p ? p.GetComponent(game.GetType("BranoTo.ADVConfig")) : null;
            var userServer = (string)game.GetType("Api.Net.Requests").GetField("UserServerUrl", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
            var scenarioServer = Environment.GetEnvironmentVariable("SCENARIO_SERVER_URL") ?? (userServer ?? "").TrimEnd('/') + "/scenario/";
            if (config != null)
                foreach (var f in new[] { "webSocketUrl", "webViewUrl", "developWebViewUrl", "developGustWebViewUrl" })
                    config.GetType().GetField(f, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(config, scenarioServer);
            // The menu bar that the scene behaviour's GrandMenu field holds is the scene object GrandMenuCanvas.
            var bar = GameObject.Find("GrandMenuCanvas")?.GetComponent(game.GetType("GrandMenu"));
            var sceneBehaviour = GameObject.Find("SceneBehaviour")?.GetComponent(game.GetType("BaseScene"));
            var barField = sceneBehaviour?.GetType().GetField("GrandMenu");
            if (bar != null && barField != null && barField.FieldType == bar.GetType()) barField.SetValue(sceneBehaviour, bar);
            // The scene's ADV engine has no stage until the script link loads one.
            foreach (var c in UnityEngine.Object.FindObjectsOfType(game.GetType("BranoTo.ADVCmds")))
                c.GetType().GetField("stage").SetValue(c, null);
            // The choice window's answer button shows its candy-lock mark and answered flags only when the game sets them.
            if (Resources.Load("UI/SelectWindow") is GameObject sw)
                foreach (var flag in new[] { "BandedMarkImage", "AlreadyFlag", "FirstFlag", "Already" })
                    sw.transform.Find("Panel/ScrollView/ScrollMask/ScrollContent/BalloonButton/" + flag).gameObject.SetActive(false);
            // WatchAnime's play control buttons (portrait and landscape) call the scene's OnPlayButton.
            foreach (var w in UnityEngine.Object.FindObjectsOfType(game.GetType("WatchAnimeSceneBehaviour")))
                foreach (var f in new[] { "portratePlayButton_", "landscapePlayButton_" })
                    if (w.GetType().GetField(f, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(w) is Component pb)
                        pb.gameObject.GetComponent<Button>().onClick.AddListener(() => w.GetType().GetMethod("OnPlayButton").Invoke(w, null));
            // The option window's time and frame-rate sliders hold their ranges (the volume sliders keep 0 to 1).
            if (Resources.Load("UI/OptionWindow") is GameObject ow && ow.GetComponent(game.GetType("OptionScript")) is Component os)
                foreach (var (f, min, max) in new[] { ("ScreenSaverSlider", 60f, 1800f), ("SleepSlider", 60f, 1800f), ("PerformanceSlider", 15f, 60f) })
                    if (os.GetType().GetField(f).GetValue(os) == null)
                    {
                        var sl = os.transform.Find(f).GetComponent<Slider>();
                        sl.minValue = min; sl.maxValue = max;
                        os.GetType().GetField(f).SetValue(os, sl);
                    }
            // The main menu's hidden debug panel carries the debug menu.
            if (Resources.Load("UI/MainMenuWindow") is GameObject mm && mm.transform.Find("Panel/DebugMenu") is Transform dm && dm.GetComponents(game.GetType("DebugMenu")).Length == 0)
            {
                dm.gameObject.SetActive(false);
                dm.gameObject.AddComponent(game.GetType("DebugMenu"));
            }
            // The chapter (and anime) list's scroll content holds only its two hidden button templates; the game clones them.
            if (Resources.Load("UI/ChapterSelectWindow") is GameObject cw && cw.transform.Find("Panel/ChapterBaseImage/Scroll View/Contents") is Transform contents && contents.gameObject.placeholder)
            {
                foreach (var b in new[] { "ChapterButton4", "ChapterButton5" }) contents.Find(b).gameObject.SetActive(false);
                contents.gameObject.placeholder = false;
            }
            // The friend window's row templates lie hidden, tagged with their tab's kind, and so does its
            // detail's unit icon template (the window clears its clones by tag).
            if (Resources.Load("UI/FriendWindow") is GameObject fw)
                foreach (var (template, tag) in new[] { ("FriendList", "Friend"), ("FriendApplying", "Applying"), ("FriendApplied", "Applied") }
                    .Select(t => (t.Item1 + "/ScrollView/Viewport/Content/FriendPanel", t.Item2)).Append(("FriendData/PANEL_Friend/Clan/KuranIconFrame", "ClanDeck")))
                {
                    var row = fw.transform.Find("Panel/" + template).gameObject;
                    row.tag = tag;
                    row.SetActive(false);
                }
            // The limited and gokigen point shops' item template lies hidden (the shop clones it), with its sold-out and new marks
            // hidden too (the shop shows them where they apply).
            foreach (var (window, item) in new[] { ("LimitedShopWindow", "LimitedPoint/ShopList/Scroll View/Viewport/LimitedPointItem"), ("GokigenShopWindow", "GokigenPoint/ShopList/Scroll View/Viewport/GokigenPointItem") })
                if (Resources.Load("UI/" + window) is GameObject shop)
                {
                    var template = shop.transform.Find("Panel/" + item);
                    foreach (var mark in new[] { "SoldOut", "NEW" }) template.Find(mark).gameObject.SetActive(false);
                    template.gameObject.SetActive(false);
                }
            // The story lists' chapter cell holds its disabled, new and complete marks hidden, the story info window's copy of it
            // its new and complete marks, an episode plate its new mark, and a battle reward's box its already-got mark (the lists,
            // the window and the reward panels show them where they apply).
            const string infoCell = "evpWindow/Panel/ButtonBase/CellButton/";
            foreach (var (prefab, marks) in new[] { ("story/StoryCell", new[] { "Disable", "new_icon", "complete_icon" }), ("story/StoryPlate", new[] { "StoryPanel/IconPanel/NewIcon" }),
                ("StorySelectWindow", new[] { infoCell + "new_icon", infoCell + "complete_icon" }), ("Battle/Image_BOX", new[] { "AlreadyImage" }) })
                if (Resources.Load<GameObject>("UI/" + prefab) is GameObject markedPrefab)
                    foreach (var mark in marks) markedPrefab.transform.Find(mark).gameObject.SetActive(false);
            // The battle's 3D prefab holds the battle production: one sequence per trigger the battle queues, each
            // with its length and an animator on the prefab's child "Production" (the sequence's first slot is the
            // character's, set at the battle's start). That animator's controller plays for each trigger a clip whose
            // events call the production's method of that step through the game's relay, BattlePhaseEventSender.
            if (Resources.Load<GameObject>("Battle/Battle3D/Prefab/3D") is GameObject b3 && b3.GetComponent(game.GetType("BattlePhaseProduction")) is Component bpp
                && !(bpp.GetType().GetField("Sequences").GetValue(bpp) is System.Collections.IList { Count: > 0 }))
            {
                var sequences = (System.Collections.IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(game.GetType("Sequence")));
                bpp.GetType().GetField("Sequences").SetValue(bpp, sequences);
                var relay = b3.transform.Find("Production").gameObject;
                relay.AddComponent(game.GetType("BattlePhaseEventSender"));
                var animator = relay.AddComponent<Animator>();
                animator.runtimeAnimatorController = new RuntimeAnimatorController { name = "BattlePhaseProduction" };
                foreach (var (trigger, length, events) in Production)
                {
                    var clip = new AnimationClip { name = trigger, length = length };
                    foreach (var (method, time, arg) in events) clip.AddEvent(new AnimationEvent { functionName = method, time = time, intParameter = arg });
                    animator.runtimeAnimatorController.RegisterClip(trigger, clip);
                    sequences.Add(Sequence(game, trigger, length, null, animator));
                }
                // The result production (win, lose, and the restart after a continue) plays one blank step each.
                var rpp = b3.GetComponent(game.GetType("ResultPhaseProduction"));
                foreach (var result in new[] { "Win", "Lose", "Default" })
                {
                    var steps = (System.Collections.IList)Activator.CreateInstance(sequences.GetType());
                    steps.Add(Sequence(game, result, 1f));
                    rpp.GetType().GetField(result).SetValue(rpp, steps);
                }
            }
            // The photo card menu prefab holds one tab button per character (AllsNo + 1) with its Select mark.
            var bromide = Resources.Load<GameObject>("UI/Menu/BromideMenu") is GameObject bp ? bp.GetComponent(game.GetType("BromideMenu")) : null;
            if (bromide != null && !(bromide.GetType().GetField("TrinaryButton").GetValue(bromide) is Array { Length: > 0 }))
            {
                var tabs = (int)bromide.GetType().GetField("AllsNo").GetValue(bromide) + 1;
                bromide.GetType().GetField("TrinaryButton").SetValue(bromide, Enumerable.Range(0, tabs).Select(i => { var g = new GameObject("TrinaryButton" + i); g.transform.SetParent(bromide.transform, false); new GameObject("Select").transform.SetParent(g.transform, false); return g.AddComponent<Button>(); }).ToArray());
                // Its full screen view lies hidden until the zoom icon opens it.
                bromide.transform.Find("FullScreen").gameObject.SetActive(false);
            }
            // The user settings window prefab holds one favourite-character picture per character.
            var userConfig = ((GameObject)Resources.Load("UI/UserConfigWindow")).GetComponent(game.GetType("UserConfig"));
            if (!(userConfig.GetType().GetField("trinarys").GetValue(userConfig) is Array { Length: > 0 }))
            {
                userConfig.GetType().GetField("trinarys").SetValue(userConfig, ((string[])game.GetType("Entity.NameUtil").GetMethod("GetCids").Invoke(null, null))
                    .Select(cid => { var g = new GameObject(cid); g.transform.SetParent(userConfig.transform, false); return g.transform; }).ToArray());
                // Its name field is the text part of the name selector's input.
                var nameInput = userConfig.transform.Find("nameSelector/InputField").GetComponent<InputField>();
                nameInput.textComponent = nameInput.transform.Find("Text").GetComponent<Text>();
                userConfig.GetType().GetField("name").SetValue(userConfig, nameInput.textComponent);
            }
            // The unit list's sell button starts disabled until a unit is picked.
            if (Resources.Load("UI/Curan/ClanListWindow3") is GameObject lw)
            {
                lw.transform.Find("Panel/Panel_SELL_UNDER/PanelMask/PANEL_TO_Selling").GetComponent<Button>().interactable = false;
                // and its unit icon shows the in-deck mark only for units in a deck.
                var ms = lw.GetComponent(game.GetType("ClanMenuSetting"));
                if (ms != null && ms.GetType().GetField("ClanIconFrame").GetValue(ms) is GameObject frame)
                {
                    frame.transform.Find("InDeck").gameObject.SetActive(false);
                    // Its lock mark (favourite or not pickable) and selection mark are the icon's Lock and Selected children.
                    var icon = frame.GetComponent(game.GetType("Belririx.KuranIcon"));
                    icon.GetType().GetField("LockImage").SetValue(icon, frame.transform.Find("Lock").GetComponent<Image>());
                    icon.GetType().GetField("SelectedImage").SetValue(icon, frame.transform.Find("Selected").GetComponent<Image>());
                }
            }
            // Each character tab list (TrinaryList: the costume shop's, the unit menu's, the story lists') holds its tabs, one a
            // character, as one toggle group: one tab on at a time.
            foreach (var tabs in new[] { ((GameObject)Resources.Load("UI/CostumeShopWindow")).transform.Find("Panel/CostumeList/TrinaryList"),
                ((GameObject)Resources.Load("UI/Curan/CuranMenuCanvas")).transform.Find("Panel/Curan_menu/TopBar/Panel/TrinaryList") }
                .Concat(new[] { "01_STORY_MAIN", "03_EVENT_MAIN" }.Select(s => Resources.Load<Transform>("UI/story/" + s).Find("TopBar/Panel/TrinaryList"))))
                if (tabs.GetComponents<ToggleGroup>().Length == 0)
                {
                    var group = tabs.gameObject.AddComponent<ToggleGroup>();
                    foreach (var name in ((string[])game.GetType("AppConst").GetField("CHARACTER_NAME").GetValue(null)).Skip(1)) tabs.Find(name).GetComponent<Toggle>().group = group;
                    // Kagura's tab lies hidden: the game shows the tabs it wires, Kagura's only from five characters.
                    tabs.Find("Kagura").gameObject.SetActive(false);
                }
            // The compose and evolve menus' execute buttons start disabled until a target is picked.
            if (Resources.Load("UI/Curan/CuranStrengthningMenuCanvas3") is GameObject cm)
                foreach (var menu in new[] { "Curan_Strengthning", "Curan_Evolution" })
                    cm.transform.Find("Panel/" + menu + "/PANEL_TO_STRENGTHNING").GetComponent<Button>().interactable = false;
            // The evolve menu's cut-in lies hidden until an evolution shows it; its animator then plays the result animation
            // (Evolution_Starting), which shows the rarity's centre panel near its end.
            if (Resources.Load("UI/Curan/CuranEvolutionMenuCanvas") is GameObject em && em.transform.Find("Panel/Curan_Evolution/ClanEvolution") is Transform ce
                && ce.Find("CuranEvolutionCutin2").GetComponent<Animator>() is Animator ea && ea.runtimeAnimatorController == null)
            {
                ce.gameObject.SetActive(false);
                var clip = new AnimationClip { name = "Evolution_Starting", length = 3f };
                clip.SetCurve("EvolutionResult/Panel_rarety/Panel_CENTER", typeof(GameObject), "m_IsActive", new AnimationCurve(new Keyframe(0, 0), new Keyframe(2.5f, 0), new Keyframe(2.5f, 1)));
                ea.runtimeAnimatorController = new RuntimeAnimatorController { name = "CuranEvolutionCutin2", defaultState = clip.name, defaultClip = clip };
            }
            // The windows' first-time tutorial pages, in order under Panel/Tutorial, each hidden until shown, with its OK button.
            foreach (var (window, pages) in new[] { ("UI/ClanGachaWindow", new[] { "TutorialGacha1A", "TutorialGacha1B", "TutorialGacha1C" }),
                ("UI/Curan/CuranMenuCanvas", new[] { "TutorialCuran1A" }), ("UI/Curan/CuranFormationMenuCanvas2", new[] { "TutorialCuran12B", "TutorialCuran12C", "TutorialCuran12E" }) })
                if (Resources.Load(window) is GameObject tw && tw.transform.Find("Panel/Tutorial") is Transform tn && tn.gameObject.placeholder)
                {
                    foreach (var page in pages) { tn.Find(page + "/Panel/PicArea/CenterButton").GetComponent<Button>(); tn.Find(page).gameObject.SetActive(false); }
                    tn.gameObject.placeholder = false;
                    tn.gameObject.SetActive(false);
                }
            // The home's canvas holds the story back and all-skip buttons hidden (no code shows them at home).
            if (scene.name == "Home" && GameObject.Find("Canvas") is GameObject homeCanvas)
                foreach (var b in new[] { "BackButton", "AllSkipButton" }) homeCanvas.transform.Find("Anchor/EventSystemIcons/" + b).gameObject.SetActive(false);
            // The home's scene behaviour holds the scene's icon canvas (the one the code also finds by name), and its
            // control canvas holds the panel that locks the character menu hidden (no code shows it at home).
            if (scene.name == "Home" && Engine.Roots.FirstOrDefault(r => r.name == "IconCanvas") is GameObject iconCanvas && sceneBehaviour?.GetType().GetField("IconCanvas") is FieldInfo iconField
                && iconField.GetValue(sceneBehaviour) is Transform blankIcons && blankIcons != iconCanvas.transform)
            {
                iconField.SetValue(sceneBehaviour, iconCanvas.transform);
                UnityEngine.Object.DestroyImmediate(blankIcons.gameObject);
                GameObject.Find("ControlCanvas").transform.Find("UnControllablePanel").gameObject.SetActive(false);
                // The Bye and Dive icons' animators start in the icon's idle state (again each time the icon shows); a tap's
                // animation (Trigger1) or the icon's erase (Trigger2) leaves it for its clip. The Dive icon, which no code shows, lies hidden.
                foreach (var icon in new[] { "Bye", "Dive" })
                {
                    var animator = iconCanvas.transform.Find($"IconRoot/{icon}Root/{icon}PosAnimation").GetComponent<Animator>();
                    animator.runtimeAnimatorController = new RuntimeAnimatorController { name = icon + "Icon", defaultState = icon + "IconAnimation" };
                    foreach (var trigger in new[] { "Trigger1", "Trigger2" })
                        animator.runtimeAnimatorController.RegisterClip(trigger, new AnimationClip { name = icon + "Icon" + trigger, length = 1f });
                }
                iconCanvas.transform.Find("IconRoot/DiveRoot").gameObject.SetActive(false);
            }
            // The home's circle menu holds its camera in its Camera field.
            if (UnityEngine.Object.FindObjectOfType(game.GetType("CircleMenu")) is Component circle && circle.GetType().GetField("Camera").GetValue(circle) is Transform circleCam && circleCam.GetComponents<Camera>().Length == 0)
                circleCam.gameObject.AddComponent<Camera>();
            // The circle menu's shortcut panel holds a box per character and time slot (<cid>-1 to -3, in columns a unit
            // apart, whose heights the code sets) and its Close below them, which a tap hits through the menu's camera.
            if (scene.name == "Home" && GameObject.Find("CircleMenuCanvas") is GameObject menuCanvas)
            {
                var colliders = menuCanvas.transform.Find("AnchorImage/CircleMenu4/Shortcut/Colliders");
                foreach (var cid in new[] { "tsubame", "ayami", "gabriella", "miyabi", "kagura" })
                    for (int n = 1; n <= 3; n++)
                    {
                        var box = colliders.Find(cid + "-" + n);
                        box.localPosition = new Vector3(n - 2, 0, 0);
                        box.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.9f, 0.3f, 1);
                    }
                var close = colliders.Find("Close");
                close.localPosition = new Vector3(0, -1, 0);
                close.gameObject.AddComponent<BoxCollider>().size = new Vector3(2.9f, 0.5f, 1);
            }
            // The ADV stage prefab holds its camera and the base position the characters stand on.
            var stage = Resources.Load("Scenario/stage_0") is GameObject sp ? sp.GetComponent(game.GetType("BranoTo.ADVStage")) : null;
            if (stage != null && !(stage.GetType().GetField("cams").GetValue(stage) is Array { Length: > 0 }))
            {
                var cam = new GameObject("cam_bc"); cam.transform.SetParent(stage.transform, false);
                var pos = new GameObject("pos_bc"); pos.transform.SetParent(stage.transform, false);
                stage.GetType().GetField("cams").SetValue(stage, new[] { cam.AddComponent<Camera>() });
                stage.GetType().GetField("ts").SetValue(stage, new[] { pos.transform });
            }
        };
    }

    // A production's step (the game's Sequence): its trigger, its length and the animators it triggers.
    static object Sequence(Assembly game, string trigger, float length, params Animator[] animators)
    {
        var seq = Activator.CreateInstance(game.GetType("Sequence"));
        foreach (var (f, v) in new (string, object)[] { ("Trigger", trigger), ("EndTime", length), ("Animators", animators.ToList()), ("LoadAtRuntimeAnimators", new System.Collections.Generic.List<GameObject>()) })
            seq.GetType().GetField(f).SetValue(seq, v);
        return seq;
    }

    static void LoadTitle()
    {
        if (Engine.IsSceneRegistered("Title")) UnityEngine.SceneManagement.SceneManager.LoadScene("Title");
        else Console.Error.WriteLine("Title is not registered; nothing to show");
    }

    // One frame, paced to real time so that replies from other threads (HTTP) can arrive.
    static void RunPacedFrame(DateTime started)
    {
        Engine.Tick(Frame);
        var rest = Frame * 1000 - (DateTime.UtcNow - started).TotalMilliseconds;
        if (rest > 0) Thread.Sleep((int)rest);
    }

    static bool Run(string line)
    {
        if (line.Length == 0) return true;
        var parts = line.Split(' ', 2);
        var arg = parts.Length > 1 ? parts[1].Trim() : "";
        switch (parts[0])
        {
            case "quit": return false;
            case "show": WireHandlers(); foreach (var r in Engine.Roots) Show(r.transform, r.name); break;
            case "wait":
                var end = Time.unscaledTime + float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture);
                while (Time.unscaledTime < end - Frame / 2 && !Application.quitRequested) RunPacedFrame(DateTime.UtcNow);
                break;
            case "tap":
                if (Numbers(arg, 2) is float[] at) { ThrowIfTheFadeCovers(null); Touch(at); break; }
                WireHandlers(); if (!TapHandler(arg)) Tap(Find(arg)); break;
            case "type":
                var i = arg.IndexOf(' ');
                var path = i < 0 ? arg : arg.Substring(0, i);
                var field = Find(path).GetComponentInChildren<InputField>();
                if (field == null) throw new Exception("no InputField at " + path);
                // An InputField shows its text on its "Text" child (the editor's standard InputField).
                if (field.textComponent == null) field.textComponent = field.transform.Find("Text")?.GetComponent<Text>();
                field.text = i < 0 ? "" : arg.Substring(i + 1);
                field.onEndEdit.Invoke(field.text);
                break;
            // A drag of a slider's handle to a value.
            case "slide":
                if (Numbers(arg, 4) is float[] slide) { Touch(slide); break; }
                var sp = arg.LastIndexOf(' ');
                (Find(arg.Substring(0, sp)).GetComponent<Slider>() ?? throw new Exception("no Slider at " + arg)).value = float.Parse(arg.Substring(sp + 1), System.Globalization.CultureInfo.InvariantCulture);
                break;
            case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true)); break;
            default: Console.WriteLine("commands: show | tap PATH | tap X Y | type PATH TEXT | slide PATH VALUE | slide X1 Y1 X2 Y2 | key NAME | wait SECONDS | quit"); break;
        }
        return true;
    }

    /// <summary>
    /// The scene's own buttons are scene content, which is not written: each public parameterless
    /// OnClick* handler (OnClic*, for the one the game spells so) of the scene root's behaviours gets a button of that name under the root.
    /// </summary>
    public static void WireSceneButtons()
    {
        var root = GameObject.Find("SceneBehaviour");
        if (root == null) return;
        foreach (var b in root.GetComponents<MonoBehaviour>())
            foreach (var m in b.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
                if (m.Name.StartsWith("OnClic") && m.GetParameters().Length == 0) AddHandlerButton(b, m);
    }

    // A button named after the handler, under the object that holds the behaviour, unless it has one.
    static void AddHandlerButton(Component target, MethodInfo m)
    {
        var holder = target.transform;
        if (Enumerable.Range(0, holder.childCount).Any(i => holder.GetChild(i).name == m.Name)) return;
        var go = new GameObject(m.Name);
        go.transform.SetParent(holder, false);
        go.AddComponent<Button>().onClick.AddListener(() => m.Invoke(target, null));
    }

    // Buttons that the scene or a prefab wires to a behaviour's handler (serialized OnClick): each
    // gets a button of the handler's name on the object that holds the behaviour.
    static readonly (string type, string method)[] Handlers = { ("BattleStartCheck", "OnStartBattleButton"), ("Panel_FriendBase", "OnClickButton") };
    static Assembly gameAssembly;
    static void WireHandlers()
    {
        foreach (var (type, method) in Handlers)
            foreach (var r in Engine.Roots)
                foreach (var b in r.GetComponentsInChildren(gameAssembly.GetType(type), true))
                    AddHandlerButton(b, b.GetType().GetMethod(method));
    }

    static void Show(Transform t, string path)
    {
        if (!t.gameObject.activeInHierarchy) return;
        var sb = new StringBuilder(path);
        foreach (var c in t.GetComponents<Component>())
            switch (c)
            {
                case InputField f when f.enabled: sb.Append($" [input \"{f.text}\"]"); break;
                case Text x when x.enabled && !string.IsNullOrEmpty(x.text): sb.Append($" \"{x.text.Replace("\n", "\\n")}\""); break;
                // A character's talk balloon holds its words in a TextMesh.
                case TextMesh x when !string.IsNullOrEmpty(x.text): sb.Append($" \"{x.text.Replace("\n", "\\n")}\""); break;
                case Toggle g when g.enabled: sb.Append(g.isOn ? " [x]" : " [ ]"); break;
                case Button b when b.enabled: sb.Append(b.IsInteractable() ? " [button]" : " [button, disabled]"); break;
                case Image m when m.enabled && !string.IsNullOrEmpty(m.sprite?.name): sb.Append($" [image {m.sprite.name}]"); break;
                case AudioSource a when a.clip != null: sb.Append(a.isPlaying ? $" [playing {a.clip.name}]" : $" [played {a.clip.name}]"); break;
            }
        Console.WriteLine(sb);
        for (int i = 0; i < t.childCount; i++) { var k = t.GetChild(i); Show(k, path + "/" + k.name); }
    }

    // A path of names from a root; active objects are preferred where names repeat (Name#N: the N-th).
    static GameObject Find(string path)
    {
        var names = path.Trim('/').Split('/');
        var cands = Engine.Roots.Select(r => r.transform);
        Transform hit = null;
        foreach (var n0 in names)
        {
            // "Name#N" picks the N-th (from 1) of the active children of that name.
            var n = n0; int nth = 1; var h = n0.LastIndexOf('#');
            if (h > 0 && int.TryParse(n0.Substring(h + 1), out nth)) n = n0.Substring(0, h); else nth = 1;
            hit = cands.Where(x => x.name == n).OrderBy(x => x.gameObject.activeInHierarchy ? 0 : 1).Skip(nth - 1).FirstOrDefault();
            if (hit == null) throw new Exception("nothing at " + path);
            cands = Enumerable.Range(0, hit.childCount).Select(hit.GetChild).ToArray();
        }
        return hit.gameObject;
    }

    /// <summary>
    /// A button whose click listener the prefab holds (serialized, not written): `tap OBJECT/OnXxxClickXxx` runs
    /// that public parameterless handler of a behaviour on OBJECT, as the button would.
    /// </summary>
    static bool TapHandler(string path)
    {
        int i = path.LastIndexOf('/');
        if (i < 0 || !path.Substring(i + 1).StartsWith("On") || !path.Contains("Click")) return false;
        var b = Find(path.Substring(0, i)).GetComponents<MonoBehaviour>().FirstOrDefault(x => x.GetType().GetMethod(path.Substring(i + 1), Type.EmptyTypes) != null);
        if (b == null) return false;
        ThrowIfTheFadeCovers(b.gameObject);
        b.GetType().GetMethod(path.Substring(i + 1), Type.EmptyTypes).Invoke(b, null);
        return true;
    }

    // The argument as n numbers (screen coordinates), or null.
    static float[] Numbers(string arg, int n)
    {
        var p = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var v = new float[p.Length];
        for (int i = 0; i < p.Length; i++) if (!float.TryParse(p[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v[i])) return null;
        return p.Length == n ? v : null;
    }

    // A touch at a screen position (x, y from the bottom left), or a slide from one to another: the primary
    // button goes down, moves there over a few frames, and goes up. Only what reads the pointer (Input) sees it.
    static void Touch(float[] p)
    {
        var from = new Vector3(p[0], p[1]);
        var to = p.Length > 2 ? new Vector3(p[2], p[3]) : from;
        Input.PressMouse(0, true, from);
        RunPacedFrame(DateTime.UtcNow);
        for (int i = 1; to != from && i <= 10; i++) { Input.mousePosition = Vector3.Lerp(from, to, i / 10f); RunPacedFrame(DateTime.UtcNow); }
        Input.PressMouse(0, false, to);
    }

    // While the screen is faded out, the fade's panel lies over the scene and takes the tap, as the engine gives a tap to the
    // canvas sorted highest: only what lies on the fade's own canvas (its loading panels) or on a canvas sorted above it (a
    // dialog shown over the fade) takes it (go null: a touch of the screen).
    static void ThrowIfTheFadeCovers(GameObject go)
    {
        if (!(gameAssembly.GetType("ScreenFadeManager") is Type t && t.GetProperty("Instance").GetValue(null) is Component fade && (bool)t.GetProperty("IsFadeout").GetValue(fade))) return;
        var fadeCanvas = fade.GetComponent<Canvas>();
        var canvas = go?.GetComponentInParent<Canvas>()?.rootCanvas;
        if (canvas != fadeCanvas && !(canvas?.sortingOrder > fadeCanvas.sortingOrder)) throw new Exception("the screen is faded out");
    }

    // A tap as the device gives it: mouse down with pointer-down handlers, a frame, then mouse up with pointer-up and click handlers.
    static void Tap(GameObject go)
    {
        if (!go.activeInHierarchy) throw new Exception(go.name + " is not active");
        ThrowIfTheFadeCovers(go);
        // A tap that no UI element takes lands where the main camera shows the object (a character on the stage).
        var ui = go.GetComponentInParent<Canvas>() != null || ExecuteEvents.GetEventHandler<IPointerDownHandler>(go) != null || ExecuteEvents.GetEventHandler<IPointerClickHandler>(go) != null;
        var pos = ui ? (Vector2)go.transform.position : (Vector2)Camera.main.WorldToScreenPoint(go.transform.position);
        var e = new PointerEventData(EventSystem.current) { position = pos, pressPosition = pos, button = PointerEventData.InputButton.Left, clickCount = 1, eligibleForClick = true, pointerId = -1 };
        Input.PressMouse(0, true, pos);
        // The input module selects the pressed selectable (a button), or clears the selection.
        if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(ExecuteEvents.GetEventHandler<ISelectHandler>(go));
        e.pointerPress = ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.pointerDownHandler);
        RunPacedFrame(DateTime.UtcNow);
        Input.PressMouse(0, false, pos);
        var up = ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.pointerUpHandler);
        var click = go.activeInHierarchy ? ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.pointerClickHandler) : null;
        if (e.pointerPress == null && up == null && click == null) Console.WriteLine("no UI handler at " + go.name + " (mouse click only)");
    }
}
