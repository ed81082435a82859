/*
 * Runs a character information window with Status, Profile, Heart, secret-document and voice
 * panels, plus a 3D model viewer. OnStart pauses the script engine, installs a back-key handler,
 * parses the voice and secret word JSON and marks the player's favorite. It then fetches the
 * gokigen-point shop list, whose owned profile items feed the pose, background, rotation, zoom and
 * unlock lists. After the opening animation, buttons are wired and the stored character is
 * selected, which fills the texts, recolors the panels, rebuilds the banner lists and loads the
 * model through the shared WatchAnimeScript. Initialize must run before OnStart, because it
 * assigns characters and allocates favorites.
 */
using BranoTo;
using Entity;
using Belririx;
using Belririx.Api.Models.Character;
using Belririx.Api.Models.Costume;
using Belririx.Api.Models.Player;
using Belririx.Api.Models.Shop;
using Belririx.Masterdata.Character;
using Belririx.Masterdata.Costume;
using Belririx.Masterdata.Item;
using Belririx.Masterdata.Scenario;
using Belririx.Masterdata.Shop;
using LitJson;
using Shand;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Util;
using Easing = Util.Easing;

namespace CommonWindow
{
    /// <summary>
    /// キャラクター情報Window
    /// </summary>
    class ProfileWindow : Window
    {
        public override string GetWindowName() { return "ProfileWindow"; }
        /// <summary>
        /// Six colors for each lowercase character key. Index 0 tints the top bar, the section
        /// labels and a playing voice banner; indexes 1 to 5 tint the five top-bar icons in
        /// setTopIcons. Keys must match the lowercase result of GetTrinaryName, or the indexer
        /// throws.
        /// </summary>
        Dictionary<string, List<Color32>> chrColor = new Dictionary<string, List<Color32>>
        {
            { "tsubame", new List<Color32> {
                new Color32(255, 076, 076, 255),
                new Color32(255, 000, 069, 255),
                new Color32(255, 000, 069, 255),
                new Color32(255, 100, 059, 255),
                new Color32(255, 149, 054, 255),
                new Color32(255, 199, 049, 255) } },
            { "ayami", new List<Color32> {
                new Color32(050, 190, 255, 255),
                new Color32(000, 055, 222, 255),
                new Color32(000, 108, 222, 255),
                new Color32(000, 161, 236, 255),
                new Color32(000, 214, 227, 255),
                new Color32(000, 244, 199, 255) } },
            { "gabriella", new List<Color32> {
                new Color32(090, 225, 000, 255),
                new Color32(000, 152, 098, 255),
                new Color32(029, 178, 090, 255),
                new Color32(090, 209, 060, 255),
                new Color32(135, 221, 004, 255),
                new Color32(180, 242, 000, 255) } },
            { "miyabi", new List<Color32> {
                new Color32(190, 120, 220, 255),
                new Color32(127, 026, 232, 255),
                new Color32(152, 046, 232, 255),
                new Color32(187, 062, 231, 255),
                new Color32(221, 077, 231, 255),
                new Color32(255, 086, 230, 255) } },
            { "kagura", new List<Color32> {
                new Color32(),
                new Color32(),
                new Color32(),
                new Color32(),
                new Color32(),
                new Color32() } }
        };

        //ユニティ上のAssetBundle情報
        ProfileWindowPrefab prefab;

        //キャラ情報
        CharacterObject[] characters;
        /// <summary>
        /// One flag per character slot, sized 5 in Initialize. SetFavorite leaves exactly one flag
        /// true.
        /// </summary>
        bool[] favorites;
        /// <summary>
        /// Slot of the shown character. It indexes characters and favorites and is mapped to a name
        /// by GetTrinaryName (0 Tsubame through 4 Kagura). Selection buttons set it before calling
        /// OnClickCharacterSelect, which reads it.
        /// </summary>
        int index;

        //3Dモデル表示周り
        GameObject currentModel;

        //Window描画タイプ
        enum TabKind { Status, Profile, Voice };
        TabKind currentTab;

        /// <summary>
        /// Normal shows the info panels; Viewer centers the model for inspection. ChangeDisplayMode
        /// switches between them.
        /// </summary>
        enum DisplayMode { Normal, Viewer };
        DisplayMode currentDisplayMode;
        /// <summary>
        /// Easing for the model root's local x. It stays null until the first switch to Viewer;
        /// after that, OnUpdate writes its value every frame.
        /// </summary>
        Easing modelX;

        enum DrawKind { Status, Profile, Heart, Himitsu, Voice };
        /// <summary>
        /// Last opened info panel. backInfoMode turns its enum name back into a child object name,
        /// so the enum names must match the panel names.
        /// </summary>
        DrawKind drawKind;

        /// <summary>
        /// A single runner is shared by model loading (SetModel) and pose changes (setMotion). Each
        /// call replaces its script and its doExit handler.
        /// </summary>
        WatchAnimeScript watchAnimeScript=new WatchAnimeScript();
        /// <summary>
        /// Key into vData of the voice shown as playing, or empty when none is.
        /// </summary>
        string onVoicePlay;
        /// <summary>
        /// Setting it true makes a running bgmFifo loop exit. That loop then restores full BGM
        /// volume and stops the voice.
        /// </summary>
        bool forceBreak;
        /// <summary>
        /// Target BGM volume for bgmFifo. It is 0 while a voice started from idle plays, and 1
        /// otherwise.
        /// </summary>
        float endVol=1f;
        /// <summary>
        /// Param2 values of owned profile items that are not poses, backgrounds, rotation or zoom.
        /// A voice or secret entry whose serverflag is non-empty appears only if its flag is in
        /// this list.
        /// </summary>
        List<string> permitItems = new List<string>();
        /// <summary>
        /// True from the start of a voice until isSoundPlayingLoop first sees it playing.
        /// </summary>
        bool isVoicePlayYet = true;

        /// <summary>
        /// Entries are [item id, character cid, "label=motion/face"]. Each character gets a default
        /// entry with id "0".
        /// </summary>
        List<List<string>> motions = new List<List<string>>();
        /// <summary>
        /// Entries are [item id, unused, "label=asset"]. All characters share this list, and the
        /// asset "null" means no background image.
        /// </summary>
        List<List<string>> bgsets = new List<List<string>>();
        /// <summary>
        /// Records which entries have been seen, and so drives the NEW badges. The first argument
        /// of isNew and SaveVd groups entries: 0 voice and secret banners, 1 costumes, 2 poses, 3
        /// backgrounds.
        /// </summary>
        ArrivalMark strage = new ArrivalMark();
        /// <summary>
        /// Costume name chosen in the viewer for each cid. SetModel passes it to the Stay command.
        /// </summary>
        Dictionary<string, string> nowCostume = new Dictionary<string, string>();
        /// <summary>
        /// Non-null while the costume modal is open. The costume, background and pose buttons do
        /// nothing during that time.
        /// </summary>
        private SelectItemWindow CosWindow;
        /// <summary>
        /// Costume rows for the current character, rebuilt by setupCostumeList and handed to the
        /// modal.
        /// </summary>
        List<SelectItemWindow.Content> list = new List<SelectItemWindow.Content>();
        /// <summary>
        /// Costumes still marked NEW, shown as the badge on the costume button.
        /// </summary>
        int newCosCount;
        /// <summary>
        /// Position in the background list. setupBgList wraps it to 0 when it runs past the end.
        /// </summary>
        int nowBgCnt;
        /// <summary>
        /// Position in the current character's pose list. setupMotionList wraps it to 0 when it
        /// runs past the end.
        /// </summary>
        int nowMotionCnt;
        /// <summary>
        /// Voice and secret entries keyed by an id string. Each has chara, cate, serverflag, title,
        /// no, word and voice fields.
        /// </summary>
        JsonData vData;
        PlayerObject playerInfoRes;
        bool saveing;
        /// <summary>
        /// SetModel's doExit reads this. In normal mode the new model goes under the parent's
        /// "move" child; in viewer mode it goes directly under the given parent.
        /// </summary>
        bool viewerMode = false;
        /// <summary>
        /// 切替中は多重処理を防ぐ
        /// </summary>
        public bool isModeChanging = false;
        /// <summary>
        /// Handle of the running bgmFifo coroutine, kept so that a restart can stop the old one
        /// first.
        /// </summary>
        Coroutine cFifo;

        /// <summary>
        /// Back-key action. BackButtonMode selects what it does: "All" closes the window, "Viewer"
        /// leaves the viewer, "Cos" closes the costume modal.
        /// </summary>
        UnityAction OnBackButton;
        string BackButtonMode = "All";
        /// <summary>
        /// Cid of the loaded model. It is set only when a model load reaches Exit and stays empty
        /// before the first load; later loads use it to remove the previous character.
        /// </summary>
        string currentCid = string.Empty;

        bool isSetupEndPlayer = true;
        bool isSetupEndGokigen = true;
        bool isSetupEndHome = true;
        /// <summary>
        /// True only when no favorite send, shop fetch or model load is in progress. Each flag is
        /// false only while its own step runs.
        /// </summary>
        public bool isSetupEnd()
        {
            return isSetupEndPlayer && isSetupEndGokigen && isSetupEndHome;
        }

        /// <summary>
        /// 描画準備(Bundle読み込み)完了～
        /// </summary>
        protected override void OnStart()
        {
            // Resumed in OnClose, so the script engine stays paused while the window is open.
            ADVCmds.GetInstance().PauseScript(true);
            // Hidden until OnStartAnimationFinished, which also fetches the prefab the drawing
            // code needs.
            GetWindow().SetActive(false);

            OnBackButton = () =>
            {
                if (BackButtonMode == "All")
                {
                    forceBreak = true;
                    PlaySeTag("Cancel");

                    GameObject sceneObj = GameObject.Find("SceneBehaviour");
                    if (sceneObj != null)
                    {
                        // Passing false removes this handler from the scene again.
                        sceneObj.GetComponent<BaseScene>().SetBackButtonCallback(OnBackButton, false);
                    }

                    // Reset so that isSetupEnd reports true after closing, even if a load was
                    // still running.
                    isSetupEndPlayer = true;
                    isSetupEndGokigen = true;
                    isSetupEndHome = true;

                    StopVoice(0.5f);
                    SetBgmVol(1f);
                    OnClose();
                }
                else if (BackButtonMode == "Viewer")
                {
                    Input.multiTouchEnabled = false;
                    backInfoMode();
                }
                else if (BackButtonMode == "Cos")
                {
                    closeCosList();
                }
            };
            BaseScene.GetBaseScene().SetBackButtonCallback(OnBackButton, true);

            // Parsed once. DrawVoiceHimitsuList filters this data each time it rebuilds a list.
            vData = JsonMapper.ToObject(CharacterSettings.Instance.VoiceWordData);

            Debuglogger.Log("###PLAYERINFO");
            isSetupEndPlayer = false;
            playerInfoRes = MyApplication.Instance.GetPlayerObject();
            // Master character ids start at 1, so favorite id 1 sets slot 0. SetFavorite stores
            // the opposite mapping.
            favorites[playerInfoRes.FavoriteCharacter.Id.Get() - 1] = true;
            UpdateFavorite(favorites[index]);
            isSetupEndPlayer = true;


            isSetupEndGokigen = false;
            Debuglogger.Log("###GOKIGENINFO_IN");
            // Asynchronous. Until the callback stores result, DrawVoiceHimitsuList returns early,
            // so the lists are drawn again at the end of this callback.
            GameServer.Instance.RetrieveShopList(ShopType.GokigenPointShop, (result) =>
            {
                this.result = result;
                Debuglogger.Log("###GOKIGENINFO_OUT");

                // One default pose per character, with id "0", so every character has at least one
                // entry.
                motions.Add(new List<string>() { "0", "tsubame", "通常=通常/通常" });
                motions.Add(new List<string>() { "0", "ayami", "通常=通常/通常" });
                motions.Add(new List<string>() { "0", "gabriella", "通常=通常/通常" });
                motions.Add(new List<string>() { "0", "miyabi", "通常=通常/通常" });
                motions.Add(new List<string>() { "0", "kagura", "通常=通常/通常" });

                // The first background is "no background"; its asset "null" makes setupBgList hide
                // the image.
                bgsets.Add(new List<string>() { "0", string.Empty, "背景なし=null" });

                // The base rotation limit is 10; each owned rotation item adds its Param2. For
                // example, items with "5" and "15" give 30.
                ProfileWindowViewer.RotAdd = 10;
                ProfileWindowViewer.ZoomAdd = 0;
                ProfileWindowViewer.ZoomAdd = 0;

                newCosCount = 0;
                nowBgCnt = 0;
                nowMotionCnt = 0;
                // Marks the default pose (id 0) of the current slot as seen, so it never counts as
                // NEW.
                strage.SaveVd(2, 0, index);
                // Each shop entry is matched to master items by id. Only Profile items with
                // GetCount above 0 are used.
                foreach (var g in this.result.Items)
                {
                    var gItem = g;

                    foreach (var i in Item.All().Where(it => it.Id == gItem.Item.Id))
                    {
                        if (i.Category == Category.Profile && gItem.GetCount > 0)
                        {
                            if (i.Place == Place.Motion)
                            {
                                //モーションセットを
                                motions.Add(new List<string>() { i.Id.ToString(), i.Param1, i.Param2 });
                            }
                            else if (i.Place == Place.Bgset)
                            {
                                //背景セットを
                                bgsets.Add(new List<string>() { i.Id.ToString(), i.Param1, i.Param2 });
                            }
                            else if (i.Place == Place.Rad)
                            {
                                // float.Parse throws on a non-numeric Param2, which ends the
                                // callback before isSetupEndGokigen is set back to true.
                                ProfileWindowViewer.RotAdd += float.Parse(i.Param2);
                            }
                            else if (i.Place == Place.Zoom)
                            {
                                ProfileWindowViewer.ZoomAdd += float.Parse(i.Param2);
                            }
                            else
                            {
                                // Any other owned profile item unlocks entries whose serverflag
                                // equals its Param2.
                                permitItems.Add(i.Param2);
                            }
                        }
                    }
                }

                // Drawn here because the earlier calls from OnClickCharacterSelect returned while
                // result was still null.
                DrawVoiceHimitsuList(characters[index], "Himitsu");
                DrawVoiceHimitsuList(characters[index], "Voice");
                isSetupEndGokigen = true;
            }, false);
        }


        /// <summary>
        /// 描画遅延 窓が開くまで遅延させて欲しい
        /// </summary>
        protected override void OnStartAnimationFinished()
        {
            //窓が開いたら表示
            GetWindow().SetActive(true);

            // Must come before OnClickCharacterSelect, whose SetCharacter writes into the prefab's
            // fields.
            prefab = GetWindow().GetComponent<ProfileWindowPrefab>();
            SetButtonEvent();
            // The lowercase name is the key for chrColor; index already holds the slot passed to
            // Initialize.
            OnClickCharacterSelect(GetTrinaryName(index).ToLower());

            // The runner gets the prefab's BucTable before Initialize binds it to the scene.
            watchAnimeScript.BucTable = prefab.BucTable;
            watchAnimeScript.Initialize(this.GetSceneBehaviour<BaseScene>());
        }

        protected override void OnUpdate()
        {
            // Advances the shared script runner once per frame.
            watchAnimeScript.Update();

            if (Input.GetMouseButtonDown(0))
            {
                Ray ray = prefab.modelCamera.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit = new RaycastHit();
                if (Physics.Raycast(ray, out hit))
                {
                    if (currentDisplayMode == DisplayMode.Normal)
                    {
                        GameObject go = hit.collider.gameObject;
                        if (go == prefab.modelNormalRoot)
                        {
                        }
                    }
                }
            }

            // Keeps the model root's x in step with the easing. Once modelX exists, its last value
            // is written every frame.
            if (modelX != null)
            {
                Transform modelRoot = prefab.modelNormalRoot.gameObject.transform;
                Vector3 pos = modelRoot.localPosition;
                pos.x = modelX.UpdateValue(Time.deltaTime);
                modelRoot.localPosition = pos;
            }
        }

        public void Make(Action cb)
        {
            // Run by OnClose after the window closes.
            OnCloseWindow = cb;
        }


        /// <summary>
        /// 閉じるボタンを押したら。
        /// </summary>
        void OnClose()
        {
            // Ends any bgmFifo loop and restores BGM before closing, then resumes the paused
            // script engine.
            forceBreak = true;
            SetBgmVol(1f);
            Close();
            if (OnCloseWindow != null)
            {
                OnCloseWindow();
            }
            BranoTo.ADVCmds.GetInstance().PauseScript(false);
        }

        /// <summary>
        /// Favorite変更ボタンをおしてFavoriteだったら。
        /// </summary>
        void OnFavoriteChange(bool value)
        {
        }

        /// <summary>
        /// ビューワー画面を閉じるボタン
        /// </summary>
        void OnViewerClose()
        {
            ChangeDisplayMode(DisplayMode.Normal);
        }

        /// <summary>
        /// 衣装変更ボタン
        /// </summary>
        void OnChangeCostume()
        {
        }

        /// <summary>
        /// isModeChanging stays true until the easing finish event clears it, which blocks repeat
        /// switches for the 0.5 s move. Entering Viewer eases the root from its x to 0; leaving
        /// plays the stored easing in reverse. For example, a root at -200 goes -200 to 0 and later
        /// 0 to -200.
        /// </summary>
        void ChangeDisplayMode(DisplayMode mode)
        {
            isModeChanging = true;

            if (mode == DisplayMode.Viewer)
            {
                viewerMode = true;
                // Each entry to the viewer starts at the first background.
                nowBgCnt = 0;

                //ノーマル画面で非表示にするものを非表示
                //ビュワー画面で表示するものを表示
                foreach (var i in prefab.disableOnViewerMode)
                {
                    i.SetActive(false);
                }

                // Lists are rebuilt on entry so the counters, NEW badges and name bars match
                // currentCid.
                setupCostumeList();
                setupBgList();
                setupMotionList();

                Transform modelRoot = prefab.modelNormalRoot.gameObject.transform;

                float current = modelRoot.localPosition.x;

                modelX = new Easing();
                modelX.Start(EasingPattern.QuadraticInOut, 0.5f, current, 0f);
                modelX.SetFinishEvent(() =>
                {
                    foreach (var i in prefab.enableOnViewerMode)
                    {
                        i.SetActive(true);
                    }
                    // The model is handed to the viewer's rotators only after the centering move
                    // ends.
                    prefab.viewerScript.SetModel(currentModel);
                    isModeChanging = false;
                });
            }
            else
            {
                viewerMode = false;

                // Moved back under the normal root's "move" child with an identity transform,
                // because costume changes in the viewer rebuild it under rotateY.
                currentModel.transform.parent = prefab.modelNormalRoot.transform.Find("move");
                currentModel.transform.localPosition = Vector3.zero;
                currentModel.transform.localRotation = Quaternion.identity;
                currentModel.transform.localScale = Vector3.one;


                //ノーマル画面で表示するものを表示
                //ビュワー画面で非表示にするものを非表示
                modelX.Start(EasingPattern.QuadraticIn, 0.5f, modelX.EndValue, modelX.StartValue);
                // Swaps the panel sets and resets both rotators; rotateY returns to 180 degrees
                // about Y.
                modelX.SetFinishEvent(() =>
                {
                    foreach (var i in prefab.enableOnViewerMode)
                    {
                        i.SetActive(false);
                    }
                    foreach (var i in prefab.disableOnViewerMode)
                    {
                        i.SetActive(true);
                    }

                    // ゲームオブジェクトを回転させる
                    prefab.viewerScript.rotateX.transform.rotation = Quaternion.Euler(0, 0, 0);
                    prefab.viewerScript.rotateY.transform.rotation = Quaternion.Euler(0, 180, 0);
                    isModeChanging = false;
                });
            }
            // Set at once, before the easing finishes.
            currentDisplayMode = mode;
        }

        /// <summary>
        /// Shows a ratio as horizontal scale. The value is not clamped, so 1.3 draws the bar wider
        /// than full.
        /// </summary>
        void SetGauge(GameObject obj, float value)
        {
            var trans = obj.gameObject.GetComponent<RectTransform>();
            trans.localScale = new Vector3(value, 1, 1);
        }

        /// <summary>
        /// Waits 0.1 s, then runs Wait, Stay, Wait and Exit to create the character in slot "C1"
        /// with the current motion, face and costume. The doExit handler builds a "model" holder
        /// under the parent and adopts the created object. isSetupEndHome turns true once Run
        /// finishes.
        /// </summary>
        IEnumerator SetModel(GameObject parent, string cid)
        {
            yield return new WaitForSeconds(0.1f);

            string newcid = cid;
            string name = NameUtil.GetName(newcid);
            string nowcos = string.Empty;
            // Read after the 0.1 s wait, so a Mot or Face reset made just after this coroutine
            // starts still applies.
            string Mot = this.Mot;
            string Face = this.Face;
            // TryGetValue sets nowcos to null when no costume has been chosen for this cid.
            nowCostume.TryGetValue(newcid, out nowcos);
            List<WatchAnimeScript.Field> script = new List<WatchAnimeScript.Field>() {
                new WatchAnimeScript.Field {
                    Cmd = "Wait",
                    Params = new [] { "0.1" }
                },
                new WatchAnimeScript.Field {
                    Cmd = "Stay",
                    Params = new [] { name, "C1",Mot, Face, nowcos}
                },
                new WatchAnimeScript.Field {
                    Cmd = "Wait",
                    Params = new [] { "1.0" }
                },
                new WatchAnimeScript.Field {
                    Cmd = "Exit",
                }
            };

            // The previous character is deleted by currentCid before the new script runs.
            if (currentModel != null && !string.IsNullOrEmpty(currentCid))
            {
                //キャラクター削除 とりあえず元char使いまわしてるみたいだけどモデル自体削除する(´・ω・｀)
                watchAnimeScript.Character.DeleteCharacter(currentCid, UnityEngine.Object.Destroy);
            }

            //キャラクター作成
            watchAnimeScript.SetScript(script);
            watchAnimeScript.doExit = () =>
            {
                currentCid = newcid;

                //アニメーション終了処理
                //`move/obj/model`の順に構築する.identityすることで制御も簡単にしておく
                if (!viewerMode)
                {
                    // In viewer mode the caller passes viewerScript.rotateY, and the model goes
                    // directly under it.
                    parent = parent.transform.Find("move").gameObject;
                }
                currentModel = new GameObject("model");
                currentModel.transform.SetParent(parent.transform);
                currentModel.transform.localPosition = Vector3.zero;
                currentModel.transform.localRotation = Quaternion.identity;
                currentModel.transform.localScale = Vector3.one;

                // The created cast is reparented under the holder, with identity transforms, so
                // the holder alone controls placement.
                Transform obj = watchAnimeScript.Character.castDicAll[newcid].go.transform;
                obj.SetParent(currentModel.transform);
                obj.transform.localPosition = Vector3.zero;
                obj.transform.localRotation = Quaternion.identity;
                obj.transform.localScale = Vector3.one;

                // Releases playVoiceDelay, which waits for this flag.
                modelAlready = true;
                // Applies the selected pose again to the new model.
                setupMotionList();

            };

            yield return watchAnimeScript.Run();

            isSetupEndHome = true;
        }


        /// <summary>
        /// ProfileWindowの初期化
        /// </summary>
        /// <param name="currentTrinaryIndex"></param>
        /// <param name="favoriteToggle"></param>
        public void Initialize(CharacterObject[] characters, int currentTrinaryIndex, Toggle favoriteToggle, Action onEnd = null)
        {
            // Sets up state for OnStart; it does not touch the UI. favoriteToggle is not stored,
            // and onEnd runs right away.
            this.characters = characters;
            this.index = currentTrinaryIndex;
            favorites = new bool[5];
            if (onEnd != null)
            {
                onEnd();
            }
        }

        private void UpdateFavorite(bool favorite)
        {
            // Hides the four named favorite toggles, then shows only the current character's
            // toggle. Its Text or TextNow child appears depending on the flag.
            Transform favo = GetPanel("Panel").FindChild("Favorite");

            GetTrinaryNameList().ForEach(name =>
            {
                ChangeVisible(favo, name, false);
                favo.FindChild(name).gameObject.SetActive(false);
            });
            favo.FindChild(GetTrinaryName(index)).gameObject.SetActive(true);
            favo.FindChild(GetTrinaryName(index) + "/Text").gameObject.SetActive(!favorite);
            favo.FindChild(GetTrinaryName(index) + "/TextNow").gameObject.SetActive(favorite);
        }

        /// <summary>
        /// Makes the shown slot the only favorite and stores master character All()[slot] on the
        /// player. This assumes All() is ordered so that slot k holds id k + 1, the mapping OnStart
        /// reads back. isSetupEndHome stays false until the server replies.
        /// </summary>
        private void SetFavorite()
        {
            isSetupEndHome = false;
            var favIndex = index;
            for (int i = 0; i < favorites.Count(); i++)
            {
                favorites[i] = false;
            }
            favorites[favIndex] = true;

            Belririx.Masterdata.Character.Character[] charas = Belririx.Masterdata.Character.Character.All();
            PlayerObject myInfo = MyApplication.Instance.GetPlayerObject();
            myInfo.FavoriteCharacter = charas[favIndex];
            MyApplication.Instance.SetPlayerObject(myInfo);

            GameServer.Instance.SendPlayerInfo(() =>
            {
                PlaySeTag("UrtlaOk");
                isSetupEndHome = true;
            });
        }


        /// <summary>
        /// Fraction of the way from level to level+1, using cumulative thresholds from
        /// LoverLevelToExp. For example, thresholds of 100 and 250 with exp 160 give (160-100)/150
        /// = 0.4. The division is in float, so equal thresholds give Infinity or NaN instead of an
        /// exception.
        /// </summary>
        public static float levelProgress(int level, int exp)
        {
            //そのレベルに上がるのに必要なトータル量ゲット
            float nowLevelNeed = MyApplication.LoverLevelToExp(level);
            //次レベルに上がるのに必要なトータル量ゲット
            float nextLevelNeed = MyApplication.LoverLevelToExp(level + 1);

            //増えた分を総量として
            float maxExp = (nextLevelNeed - nowLevelNeed);

            //exp割合を算出
            return (exp - nowLevelNeed) / (float)maxExp;
        }

        /// <summary>
        /// キャラ情報の描画
        /// </summary>
        /// <param name="chara"></param>
        /// <param name="favorite"></param>
        private void SetCharacter(CharacterObject chara, bool favorite)
        {
            DrawStatusParameter(chara);
            DrawProfileData(chara);

            //ここはなぜか共通プレイヤーレベルを↑で変えたので手動で（なぜ)
            prefab.Love2Level1.text = chara.Love2Level.ToString();//2:レベルとやらはPanel最上部のやつ
            float lverGuage = levelProgress(chara.Love2Level, chara.Love2Exp);
            SetGauge(prefab.Love2Bar1, lverGuage);//1:気持ちのバー

            prefab.LeveText.text = chara.Level.ToString();//2:レベルとやらはPanel最上部のやつ
            // At level 1 the lower threshold is 0. Otherwise it is RequireTrinaryExp(level-1), and
            // the span is RequireTrinaryExp(level) minus that. For example, level 2 with values 50
            // and 120 and exp 85 gives (85-50)/70 = 0.5.
            int nowExpNeed = (chara.Level - 1 != 0) ? MyApplication.RequireTrinaryExp(chara.Level - 1) : (int)0;
            int nextExpNeed = MyApplication.RequireTrinaryExp(chara.Level) - nowExpNeed;
            float lvGuage = (float)((chara.Exp - nowExpNeed) / (float)nextExpNeed);
            SetGauge(prefab.LevelBar, lvGuage);//3:レベルとやらを反映するバー

            // Shown stats are base plus buff. The last step of this method starts SetModel, which
            // replaces the model asynchronously.
            prefab.hpText.text = (chara.Hp + chara.BuffHp).ToString();
            prefab.atkText.text = (chara.Atk + chara.BuffAtk).ToString();
            prefab.defText.text = (chara.Defense + chara.BuffDefense).ToString();
            prefab.healText.text = (chara.Heal + chara.BuffHeal).ToString();
            prefab.agiText.text = (chara.Agi + chara.BuffAgi).ToString();

            prefab.ageText.text = chara.Character.Age;
            prefab.birthText.text = chara.Character.Birthday;
            prefab.hwText.text = chara.Character.HeightWeight;
            prefab.bwhText.text = chara.Character.Bwh;
            prefab.hobbyText.text = chara.Character.Hobby;
            prefab.skillText.text = chara.Character.Skill;

            //モデルをさしかえ
            StartCoroutine(SetModel(prefab.modelNormalRoot, chara.Character.Cid));
        }

        /// <summary>
        /// Hides the switchable panels before one is shown again.
        /// </summary>
        void EraseDisplay()
        {
            GetPanel("Panel").FindChild("Status").gameObject.SetActive(false);
            GetPanel("Panel").FindChild("Profile").gameObject.SetActive(false);
            GetPanel("Panel").FindChild("Himitsu").gameObject.SetActive(false);
            GetPanel("Panel").FindChild("Voice").gameObject.SetActive(false);
        }

        void ChangeVisible(Transform tran, string objectName, bool visible)
        {
            tran.FindChild(objectName).gameObject.SetActive(visible);
        }

        /// <summary>
        /// Maps a slot to its capitalized name, which is used for child object names. Its lowercase
        /// form is the chrColor key, and a slot outside 0 to 4 throws KeyNotFoundException.
        /// </summary>
        string GetTrinaryName(int kind)
        {
            Dictionary<int, string> dur = new Dictionary<int, string> {
                { 0, "Tsubame" },
                { 1, "Ayami" },
                { 2, "Gabriella" },
                { 3, "Miyabi" },
                { 4, "Kagura" },
            };
            return dur[kind];
        }

        /// <summary>
        /// Each listener is removed before it is added, so repeated wiring leaves one handler per
        /// button.
        /// </summary>
        void SetTopBarButtonEvent()
        {
            var topbar = GetPanel("Panel").FindChild("TopBar");
            topbar.FindChild("BackButton").GetComponent<Button>().onClick.RemoveAllListeners();
            // Like the "All" back-key path: it ends the BGM loop, fades the voice, unregisters the
            // back key and closes.
            topbar.FindChild("BackButton").GetComponent<Button>().onClick.AddListener(() => {

                if (saveing)
                {
                    return;
                }

                forceBreak = true;
                PlaySeTag("Cancel");
                StopVoice(0.5f);
                BaseScene.GetBaseScene().SetBackButtonCallback(OnBackButton, false);
                OnClose();
            });

            string topBarName = GetTrinaryName(index).ToLower();

            var button_pulldown = topbar.FindChild("PullDownButton").GetComponent<Button>();
            button_pulldown.onClick.RemoveAllListeners();
            button_pulldown.onClick.AddListener(() =>
            {
                // Ends the BGM loop while the selector is open. The shield button restarts it if
                // the Voice tab was showing.
                forceBreak = true;
                PlaySeTag("Pulldown");
                GetPanel("Panel").FindChild("CharacterSelect").gameObject.SetActive(true);
                GetPanel("Panel").FindChild("CharacterSelectSheld").gameObject.SetActive(true);
            });

            var button_status = topbar.FindChild("StatusButton").GetComponent<Button>();
            button_status.onClick.RemoveAllListeners();
            button_status.onClick.AddListener(() =>
            {
                PlaySeTag("CateButton");
                drawKind = DrawKind.Status;
                OnClickTopBarMenu(topBarName, "Status");
            });
            var button_profile = topbar.FindChild("ProfileButton").GetComponent<Button>();
            button_profile.onClick.RemoveAllListeners();
            button_profile.onClick.AddListener(() =>
            {
                PlaySeTag("CateButton");
                drawKind = DrawKind.Profile;
                OnClickTopBarMenu(topBarName, "Profile");
            });
            var button_heart = topbar.FindChild("HeartButton").GetComponent<Button>();
            button_heart.onClick.RemoveAllListeners();
            button_heart.onClick.AddListener(() =>
            {
                PlaySeTag("CateButton");
                drawKind = DrawKind.Heart;
                OnClickTopBarMenu(topBarName, "Heart");
            });
            var button_himitsu = topbar.FindChild("HimitsuButton").GetComponent<Button>();
            button_himitsu.onClick.RemoveAllListeners();
            button_himitsu.onClick.AddListener(() =>
            {
                PlaySeTag("CateButton");
                drawKind = DrawKind.Himitsu;
                OnClickTopBarMenu(topBarName, "Himitsu");
            });
            var button_voice = topbar.FindChild("VoiceButton").GetComponent<Button>();
            button_voice.onClick.RemoveAllListeners();
            button_voice.onClick.AddListener(() =>
            {
                PlaySeTag("CateButton");
                drawKind = DrawKind.Voice;
                OnClickTopBarMenu(topBarName, "Voice");
            });
        }

        /// <summary>
        /// forceBreak makes any running BGM loop exit. For Voice a fresh loop starts;
        /// StartCoroutine runs bgmFifo up to its first yield at once, so forceBreak is false again
        /// before this frame ends.
        /// </summary>
        void OnClickTopBarMenu(string cid, string kind)
        {
            forceBreak = true;

            if (kind == "Voice")
            {
                if (cFifo != null)
                {
                    StopCoroutine(cFifo);
                }
                cFifo = StartCoroutine(bgmFifo());
            }

            EraseDisplay();
            setTopIcons(cid, kind);
            GetPanel("Panel").FindChild(kind).gameObject.SetActive(true);
        }
        void SetButtonEvent()
        {
            SetTopBarButtonEvent();
            SetCharacterSelectButtonEvent();
            SetModelViewButtonEvent();
            SetFavoriteChangeButtonEvent();

            // Enters the viewer. Multi-touch is turned on for the viewer's gestures, normal panels
            // and the canvas panel are hidden, and the back key is set to leave the viewer.
            GetPanel("Panel").FindChild("Icon_Zoom").GetComponent<Button>().onClick.AddListener(() => {
                // Ignored during an unfinished switch; ChangeDisplayMode clears the flag when its
                // easing ends.
                if (isModeChanging)
                {
                    return;
                }
                isModeChanging = true;
                Input.multiTouchEnabled = true;
                PlaySeTag("Ok");
                BackButtonMode = "Viewer";

                forceBreak = true;
                PlaySeTag("CharaViewer");
                EraseDisplay();
                GetPanel("Panel").FindChild("ModelView").gameObject.SetActive(true);
                GetPanel("Panel").FindChild("TopBar").gameObject.SetActive(false);
                GetPanel("Panel").FindChild("Favorite").gameObject.SetActive(false);
                GameObject.Find("Canvas").transform.FindChild("Panel").gameObject.SetActive(false);



                ChangeDisplayMode(DisplayMode.Viewer);
            });
        }

        /// <summary>
        /// Wires the viewer's back, costume, background and pose buttons.
        /// </summary>
        void SetModelViewButtonEvent()
        {
            var vbase = GetPanel("Panel");
            var button_back = vbase.FindChild("ModelView/TopBar/Panel/BackButton").GetComponent<Button>();
            button_back.onClick.RemoveAllListeners();
            button_back.onClick.AddListener(() =>
            {
                backInfoMode();
                Input.multiTouchEnabled = false;
            });

            vbase.FindChild("ModelView/CostumeButton").GetComponent<Button>().onClick.AddListener(() =>
            {
                onClickCostumeButton(currentCid);
            });

            vbase.FindChild("ModelView/BgButton").GetComponent<Button>().onClick.AddListener(() =>
            {
                onClickBgButton();
            });

            vbase.FindChild("ModelView/PoseButton").GetComponent<Button>().onClick.AddListener(() =>
            {
                onClickMotionButton();
            });
        }

        /// <summary>
        /// Leaves the viewer. The BGM loop is restarted first, even when the guard below returns.
        /// Then an open costume modal is closed, the viewer bars are hidden, the panel last chosen
        /// by drawKind is reopened, and the model eases back.
        /// </summary>
        void backInfoMode()
        {
            BackButtonMode = "All";
            if (cFifo != null)
            {
                StopCoroutine(cFifo);
            }
            cFifo = StartCoroutine(bgmFifo());

            if (isModeChanging)
            {
                return;
            }
            isModeChanging = true;

            PlaySeTag("Cancel");

            if (CosWindow != null)
            {
                CosWindow.Close();
                CosWindow = null;
                GetPanel("Panel").FindChild("ModelView/CosName").gameObject.SetActive(false);
            }
            GetPanel("Panel").FindChild("ModelView/BgName").gameObject.SetActive(false);
            GetPanel("Panel").FindChild("ModelView/PoseName").gameObject.SetActive(false);
            GetPanel("Panel").FindChild("ModelView/PoseCount").gameObject.SetActive(false);

            // The enum name must equal a child name under Panel, such as "Status" or "Voice".
            string OldMode = Enum.GetName(typeof(DrawKind), drawKind);
            GetPanel("Panel").FindChild("TopBar").gameObject.SetActive(true);
            GetPanel("Panel").FindChild("ModelView").gameObject.SetActive(false);

            ChangeDisplayMode(DisplayMode.Normal);

            GetPanel("Panel").FindChild(OldMode).gameObject.SetActive(true);
            GetPanel("Panel").FindChild("Favorite").gameObject.SetActive(true);
            GameObject.Find("Canvas").transform.FindChild("Panel").gameObject.SetActive(true);
        }

        /// <summary>
        /// Each button sets index before OnClickCharacterSelect, which draws characters[index].
        /// </summary>
        void SetCharacterSelectButtonEvent()
        {
            Transform cseltran = GetPanel("Panel").FindChild("CharacterSelect");
            var button_csel_tsubame = cseltran.FindChild("Tsubame").GetComponent<Button>();
            button_csel_tsubame.onClick.AddListener(() =>
            {
                index = 0; OnClickCharacterSelect("tsubame");
            });
            var button_csel_ayami = cseltran.FindChild("Ayami").GetComponent<Button>();
            button_csel_ayami.onClick.AddListener(() =>
            {
                index = 1; OnClickCharacterSelect("ayami");
            });
            var button_csel_gabriella = cseltran.FindChild("Gabriella").GetComponent<Button>();
            button_csel_gabriella.onClick.AddListener(() =>
            {
                index = 2; OnClickCharacterSelect("gabriella");
            });
            var button_csel_miyabi = cseltran.FindChild("Miyabi").GetComponent<Button>();
            button_csel_miyabi.onClick.AddListener(() =>
            {
                index = 3; OnClickCharacterSelect("miyabi");
            });

            var button_csel_sheld = GetPanel("Panel").FindChild("CharacterSelectSheld").GetComponent<Button>();
            // The full-screen shield closes the selector. The pulldown ended the BGM loop, so the
            // loop restarts only when the Voice tab is showing.
            button_csel_sheld.onClick.AddListener(() =>
            {
                PlaySeTag("Cancel");
                if (drawKind == DrawKind.Voice)
                {
                    if (cFifo != null)
                    {
                        StopCoroutine(cFifo);
                    }
                    cFifo = StartCoroutine(bgmFifo());
                }
                GetPanel("Panel").FindChild("CharacterSelect").gameObject.SetActive(false);
                GetPanel("Panel").FindChild("CharacterSelectSheld").gameObject.SetActive(false);
            });
            // SetTopBarButtonEvent is also called from SetButtonEvent. It clears the top-bar
            // listeners first, so each button keeps a single listener.
            SetTopBarButtonEvent();
        }



        /// <summary>
        /// Resets the four favorite toggles to the not-favorite label.
        /// </summary>
        void DrawDefaultFavorite()
        {
            var favo = GetPanel("Panel").FindChild("Favorite");
            foreach (string name in new List<string>() { "Tsubame", "Ayami", "Gabriella", "Miyabi" })
            {
                favo.FindChild(name + "/Text").gameObject.SetActive(true);
                favo.FindChild(name + "/TextNow").gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Acts only when a toggle turns on. SetFavorite uses index, the shown character; only that
        /// character's toggle is visible, as UpdateFavorite arranges.
        /// </summary>
        void SetFavoriteChangeButtonEvent()
        {
            var favo = GetPanel("Panel").FindChild("Favorite");

            Toggle tsubame = favo.FindChild("Tsubame").GetComponent<Toggle>();
            tsubame.onValueChanged.RemoveAllListeners();
            tsubame.onValueChanged.AddListener((bool isOn) =>
            {
                if (isOn)
                {
                    DrawDefaultFavorite();
                    favo.FindChild("Tsubame/Text").gameObject.SetActive(!isOn);
                    favo.FindChild("Tsubame/TextNow").gameObject.SetActive(isOn);
                    SetFavorite();
                }
            });
            Toggle ayami = favo.FindChild("Ayami").GetComponent<Toggle>();
            ayami.onValueChanged.RemoveAllListeners();
            ayami.onValueChanged.AddListener((bool isOn) =>
            {
                if (isOn)
                {
                    DrawDefaultFavorite();
                    favo.FindChild("Ayami/Text").gameObject.SetActive(!isOn);
                    favo.FindChild("Ayami/TextNow").gameObject.SetActive(isOn);
                    SetFavorite();
                }
            });
            Toggle gabriella = favo.FindChild("Gabriella").GetComponent<Toggle>();
            gabriella.onValueChanged.RemoveAllListeners();
            gabriella.onValueChanged.AddListener((bool isOn) =>
            {
                if (isOn)
                {
                    DrawDefaultFavorite();
                    favo.FindChild("Gabriella/Text").gameObject.SetActive(!isOn);
                    favo.FindChild("Gabriella/TextNow").gameObject.SetActive(isOn);
                    SetFavorite();
                }
            });
            Toggle miyabi = favo.FindChild("Miyabi").GetComponent<Toggle>();
            miyabi.onValueChanged.RemoveAllListeners();
            miyabi.onValueChanged.AddListener((bool isOn) =>
            {
                if (isOn)
                {
                    DrawDefaultFavorite();
                    favo.FindChild("Miyabi/Text").gameObject.SetActive(!isOn);
                    favo.FindChild("Miyabi/TextNow").gameObject.SetActive(isOn);
                    SetFavorite();
                }
            });
        }

        /// <summary>
        /// Colors the five top-bar icons with palette entries 1 to 5 and enlarges the active one.
        /// An unknown kind throws at the ktext lookup.
        /// </summary>
        void setTopIcons(string cid, string kind)
        {
            Dictionary<string, string> ktext = new Dictionary<string, string> {
                { "Status", "ステータス" },
                { "Profile", "基本情報" },
                { "Heart", "親密度" },
                { "Himitsu", "ひみつ文書" },
                { "Voice", "ボイス" },
            };
            setTopIcon(cid, "StatusIcon", 1, kind == "Status");
            setTopIcon(cid, "ProfileIcon", 2, kind == "Profile");
            setTopIcon(cid, "HeartIcon", 3, kind == "Heart");
            setTopIcon(cid, "HimitsuIcon", 4, kind == "Himitsu");
            setTopIcon(cid, "VoiceIcon", 5, kind == "Voice");

            //リピートしやがるので文字だけふっとくか
            GetPanel("Panel").FindChild("TopBar/StatusPanels/Status/ModeName/Text").GetComponent<Text>().text = ktext[kind];
        }

        /// <summary>
        /// Active icons are 125 px with a 140 px image; inactive ones are 108 px with a 100 px
        /// image.
        /// </summary>
        private void setTopIcon(string cid, string pname, int pid, bool isActive)
        {
            Transform panels = GetPanel("Panel").FindChild("TopBar/StatusPanels");
            panels.Find("Status/" + pname).GetComponent<Image>().color = chrColor[cid][pid];
            if (isActive)
            {
                panels.Find("Status/" + pname).GetComponent<RectTransform>().sizeDelta = new Vector2(125f, 125f);
                panels.Find("Status/" + pname + "/Image").GetComponent<RectTransform>().sizeDelta = new Vector2(140f, 140f);

            }
            else
            {
                panels.Find("Status/" + pname).GetComponent<RectTransform>().sizeDelta = new Vector2(108f, 108f);
                panels.Find("Status/" + pname + "/Image").GetComponent<RectTransform>().sizeDelta = new Vector2(100f, 100f);
            }
        }

        /// <summary>
        /// Tints every section label with palette entry 0 of the character.
        /// </summary>
        private void setLabelColor(string cid)
        {
            Transform panels = GetPanel("Panel").FindChild("Status/Label/LabelData");
            panels.Find("Level").GetComponent<Image>().color = chrColor[cid][0];
            panels.Find("FeelingLavel").GetComponent<Image>().color = chrColor[cid][0];
            panels.Find("RelationLabel").GetComponent<Image>().color = chrColor[cid][0];
            panels.Find("ParameterLabel").GetComponent<Image>().color = chrColor[cid][0];
            panels.Find("FriendsLabel").GetComponent<Image>().color = chrColor[cid][0];

            panels = GetPanel("Panel").FindChild("Profile/Label/LabelData");
            panels.Find("Profile").GetComponent<Image>().color = chrColor[cid][0];
            panels.Find("Hobby").GetComponent<Image>().color = chrColor[cid][0];
            panels.Find("Shtick").GetComponent<Image>().color = chrColor[cid][0];
            panels.Find("Like").GetComponent<Image>().color = chrColor[cid][0];
            panels.Find("DisLike").GetComponent<Image>().color = chrColor[cid][0];

            panels = GetPanel("Panel").FindChild("Himitsu/Label/LabelData");
            panels.Find("HimitsuTitle").GetComponent<Image>().color = chrColor[cid][0];

            panels = GetPanel("Panel").FindChild("Voice/Label/LabelData");
            panels.Find("VoiceTitle").GetComponent<Image>().color = chrColor[cid][0];
        }

        /// <summary>
        /// isSetupEndHome stays false until SetModel finishes. Mot and Face are reset after
        /// SetCharacter has started SetModel, which reads them only after a 0.1 s wait.
        /// modelAlready is cleared so that the greeting voice waits for the new model.
        /// </summary>
        void OnClickCharacterSelect(string cid)
        {
            PlaySeTag("CharaSel");
            isSetupEndHome = false;

            SetCharacter(characters[index], favorites[index]);
            DrawVoiceHimitsuList(characters[index], "Himitsu");
            DrawVoiceHimitsuList(characters[index], "Voice");

            Mot = "通常";
            Face = "通常";
            nowMotionCnt = 0;

            drawKind = DrawKind.Status;
            GetPanel("Panel").FindChild("CharacterSelect").gameObject.SetActive(false);
            GetPanel("Panel").FindChild("CharacterSelectSheld").gameObject.SetActive(false);

            EraseDisplay();

            Transform panels = GetPanel("Panel").FindChild("TopBar/StatusPanels");
            // The top bar and pulldown icon take the character's palette entry 0.
            panels.Find("TopBar").GetComponent<Image>().color = chrColor[cid][0];
            panels.Find("TopBar/PullDownIcon/PullDownIcon/Image").GetComponent<Image>().color = chrColor[cid][0];
            panels.Find("TopBar/TrinaryName").GetComponent<Text>().text = characters[index].Character.Fullname;
            setTopIcons(cid, "Status");
            setLabelColor(cid);
            GetPanel("Panel").FindChild("Status").gameObject.SetActive(true);

            UpdateFavorite(favorites[index]);
            DrawStatusParameter(characters[index]);
            modelAlready = false;
            StartCoroutine(playVoiceDelay());
        }

        /// <summary>
        /// Polls each frame until SetModel's exit handler sets modelAlready, then plays the
        /// character's "sys_info" voice.
        /// </summary>
        IEnumerator playVoiceDelay()
        {
            while (!modelAlready)
            {
                yield return null;
            }
            PlayVoiceChr("sys_info", GetTrinaryName(index), 1);
        }

        //親密度
        private void DrawStatusParameter(CharacterObject chara)
        {
            //親密度レベル・項目
            Transform tran = GetPanel("Panel").FindChild("Status/Relation");
            // All relation badges are hidden, then the one named by the Lovers enum value is
            // shown, so enum names must match child names.
            tran.FindChild("Friend").gameObject.SetActive(false);
            tran.FindChild("Lover").gameObject.SetActive(false);
            tran.FindChild("Married").gameObject.SetActive(false);
            tran.FindChild("Bot").gameObject.SetActive(false);



            string lover = Enum.GetName(typeof(Lovers), chara.Lovers);
            tran.FindChild(lover).gameObject.SetActive(true);

            //パラメータ
            GetText("Status/Parameter/HpText").text = (chara.Hp + chara.BuffHp).ToString();
            GetText("Status/Parameter/AtkText").text = (chara.Atk + chara.BuffAtk).ToString();
            GetText("Status/Parameter/DefText").text = (chara.Defense + chara.BuffDefense).ToString();
            GetText("Status/Parameter/HealText").text = (chara.Heal + chara.BuffHeal).ToString();
            GetText("Status/Parameter/AgiText").text = (chara.Agi + chara.BuffAgi).ToString();
        }

        //基本情報
        private void DrawProfileData(CharacterObject chara)
        {
            // Fills the basic profile. Like and dislike lines are cut from the Other text.
            string detail = "Profile/ProfileDetail";

            var ageObj = GetText(detail + "/AgeText");
            // Age is parsed as float and truncated, so "17.0" shows 17. A non-numeric age throws.
            var age = (int)float.Parse(chara.Character.Age);
            ageObj.text = age.ToString();

            GetText(detail + "/BirthText").text = chara.Character.Birthday;
            GetText(detail + "/HwText").text = chara.Character.HeightWeight;
            GetText(detail + "/BwhText").text = chara.Character.Bwh;

            string profile = "Profile";
            GetText(profile + "/Hobby/Text").text = chara.Character.Hobby;
            GetText(profile + "/Skill/Text").text = chara.Character.Skill;
            GetText(profile + "/Like/Text").text = GetLikeText(chara.Character.Other);
            GetText(profile + "/Dislike/Text").text = GetDislikeText(chara.Character.Other);
        }

        /// <summary>
        /// Shop list response, null until the OnStart fetch returns.
        /// </summary>
        Belririx.Api.Net.Shop.List.Response result;

        bool isItemSelecting = false;
        /// <summary>
        /// Rebuilds the Voice or Himitsu banner list for a character. Old banners are destroyed and
        /// the hidden template is cloned for each matching, unlocked entry. Click actions and NEW
        /// marks are set, then the top-bar NEW count is refreshed.
        /// </summary>
        void DrawVoiceHimitsuList(CharacterObject chara, string category)
        {
            if (result == null)
            {
                return;
            }

            // Any playing highlight is forgotten because its banner is about to be destroyed.
            onVoicePlay = string.Empty;
            DestroyBoard(category);

            strage.LoadVd();
            foreach (var i in vData.Keys)
            {
                if ((string)vData[i]["chara"] == chara.Character.Cid && (string)vData[i]["cate"] == category)
                {
                    bool isReady = false;
                    // Entries with a serverflag need a matching owned item; entries with an empty
                    // flag are always shown.
                    if ((string)vData[i]["serverflag"] != string.Empty)
                    {
                        var idx = permitItems.IndexOf((string)vData[i]["serverflag"]);
                        if (idx != -1)
                        {
                            isReady = true;
                        }
                    }
                    else
                    {
                        isReady = true;
                    }
                    if (isReady)
                    {
                        //Voiceオブジェクトはボイスフォルダの中に作成するのが普通かと、
                        Transform content = GetPanel("Panel").FindChild(string.Format("{0}/ScrollView/Viewport/Content", category));
                        Transform bannar = UnityEngine.Object.Instantiate(content.FindChild(string.Format("{0}Palette", category)));
                        // The entry key in the name lets setColor find the banner as
                        // "VoicePalette" + key.
                        bannar.name = category + "Palette" + i;
                        bannar.SetParent(content);
                        bannar.gameObject.SetActive(true);
                        bannar.localScale = new Vector3(1, 1, 1);

                        Text title = bannar.FindChild("Text").GetComponent<Text>();
                        title.text = (string)vData[i]["title"];
                        Text no = bannar.FindChild("FileNumber").GetComponent<Text>();
                        // The number is padded to three digits, so "7" shows as [FILE:007].
                        no.text = string.Format("[FILE:{0:000}]", int.Parse((string)vData[i]["no"]));

                        // The key is captured for this banner's click handler.
                        string buttonVd = i;
                        if (category == "Voice")
                        {
                            // Every voice banner starts in its idle style.
                            setColor(i, false);
                            bannar.GetComponent<Button>().onClick.AddListener(() =>
                            {
                                // The click records the entry as seen for this slot, then toggles
                                // playback.
                                strage.SaveVd(0, int.Parse(buttonVd), index);
                                OnClickPlayVoice(buttonVd);
                            });

                        }
                        else if (category == "Himitsu")
                        {
                            bannar.GetComponent<Button>().onClick.AddListener(() =>
                            {
                                // Opening a secret hides its NEW mark, recounts the badge, records
                                // it as seen and shows its word in a dialog. The dialog prefab is
                                // chosen by the entry's character.
                                bannar.FindChild("NEW").gameObject.SetActive(false);
                                StartCoroutine(setNewCount("Himitsu"));
                                strage.SaveVd(0, int.Parse(buttonVd), index);
                                DrawDialogMassage((string)vData[buttonVd]["word"], Dialog.Kind.Ok, "Dialog_Himitsu_" + (string)vData[buttonVd]["chara"], "DialogOpen", null, null);
                            });
                        }

                        if (strage.isNew(0, index, int.Parse(i)))
                        {
                            bannar.FindChild("NEW").gameObject.SetActive(true);
                        }
                        else
                        {
                            bannar.FindChild("NEW").gameObject.SetActive(false);
                        }
                    }
                }
            }
            // Counted after a frame, so banners destroyed by DestroyBoard are gone before
            // counting.
            StartCoroutine(setNewCount(category));
        }

        /// <summary>
        /// Waits until the end of the frame; Destroy is deferred until after Update. It then counts
        /// active banners whose NEW child is active and shows the count on the top-bar button, or
        /// hides the badge at 0.
        /// </summary>
        IEnumerator setNewCount(string category)
        {
            yield return new WaitForEndOfFrame();
            int setNewCount = 0;
            Transform NewContent = GetPanel("Panel").FindChild(string.Format("TopBar/{0}Button/NEW", category));
            Transform[] children = GetPanel("Panel").Find(category + "/ScrollView/Viewport/Content").GetComponentsInChildren<Transform>(false);
            foreach (var ch in children)
            {
                if (ch.name.Contains("Palette") && ch.FindChild("NEW").gameObject.activeSelf)
                {
                    setNewCount++;
                }
            }

            if (setNewCount > 0)
            {
                NewContent.FindChild("Text").GetComponent<Text>().text = setNewCount.ToString();
                NewContent.gameObject.SetActive(true);
            }
            else
            {
                NewContent.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Same banner while playing: stops, restores the idle style and lets BGM return to full.
        /// Another banner while playing: moves the highlight and plays it. Idle: sets the BGM
        /// target to 0 and plays.
        /// </summary>
        void OnClickPlayVoice(string vd)
        {
            StopVoice(0.1f);
            if (onVoicePlay != string.Empty)
            {
                if (onVoicePlay == vd)
                {
                    endVol = 1f;
                    StopVoice(0.1f);
                    PlaySeTag("Cancel");
                    setColor(onVoicePlay, false);
                    onVoicePlay = string.Empty;
                }
                else
                {
                    setColor(onVoicePlay, false);
                    setColor(vd, true);
                    onVoicePlay = vd;
                    voicePlay(vd);
                }
            }
            else
            {
                // Only a running bgmFifo loop applies this target, so ducking happens only with
                // the Voice tab open.
                endVol = 0f;
                setColor(vd, true);
                onVoicePlay = vd;
                voicePlay(vd);
            }
        }

        /// <summary>
        /// Plays the clip at "Profile/&lt;chara&gt;/&lt;voice&gt;" from the entry.
        /// isSoundPlayingLoop resets the highlight when the clip ends.
        /// </summary>
        void voicePlay(string vd)
        {
            PlayVoice("Profile/" + vData[vd]["chara"] + "/" + vData[vd]["voice"]);
            isVoicePlayYet = true;
            StartCoroutine(isSoundPlayingLoop(vd));
        }


        /// <summary>
        /// After 0.5 s, moves BGM volume 0.025 per frame toward endVol, clamped to 0..1, until
        /// forceBreak. Going from 1 to 0 takes 40 frames. On exit it clears the highlight, stops
        /// the voice and restores volume 1.
        /// </summary>
        IEnumerator bgmFifo()
        {
            float nowVol = 1f;
            float oldVol = 1f;
            // The target is reset to full, and forceBreak is cleared so the loop can run.
            endVol = 1f;
            forceBreak = false;

            yield return new WaitForSeconds(0.5f);

            while (!forceBreak)
            {
                if (nowVol > endVol)
                {
                    nowVol -= 0.025f;
                }
                else if (nowVol < endVol)
                {
                    nowVol += 0.025f;
                }
                nowVol = Mathf.Clamp(nowVol, 0, 1f);

                // SetBgmVol is called only when the volume changes.
                if (nowVol != oldVol)
                {
                    SetBgmVol(nowVol);
                    oldVol = nowVol;
                }

                yield return null;
            }

            setColor(onVoicePlay, false);
            onVoicePlay = string.Empty;
            StopVoice(0.1f);
            SetBgmVol(1f);
        }



        /// <summary>
        /// Set by SetModel's exit handler and read by playVoiceDelay.
        /// </summary>
        bool modelAlready = false;

        /// <summary>
        /// First waits for playback to be reported, clearing isVoicePlayYet when it is, and then
        /// waits until it stops. After that it restores the banner's idle style and clears
        /// onVoicePlay.
        /// </summary>
        IEnumerator isSoundPlayingLoop(string vd)
        {
            while (isVoicePlayYet)
            {
                while (isVoicePlaying())
                {
                    isVoicePlayYet = false;
                    yield return null;
                }
                yield return null;
            }
            setColor(vd, false);
            onVoicePlay = string.Empty;
            yield break;
        }

        /// <summary>
        /// Styles a voice banner found by its entry key; it does nothing if the banner is missing.
        /// Playing fills it with palette entry 0 and white text. Idle uses a white background, dark
        /// text and a purple file number.
        /// </summary>
        void setColor(string vd, bool onoff)
        {
            Color32 title = chrColor[GetTrinaryName(index).ToLower()][0];

            Transform box = GetPanel("Panel").FindChild("Voice/ScrollView/Viewport/Content/VoicePalette" + vd);
            if (box != null)
            {
                if (onoff)
                {
                    box.GetComponent<Image>().color = title;
                    box.FindChild("Icon").GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
                    box.FindChild("Icon/Playing").GetComponent<Image>().color = title;
                    box.FindChild("Text").GetComponent<Text>().color = new Color(1f, 1f, 1f, 1f);
                    box.FindChild("FileNumber").GetComponent<Text>().color = new Color(1f, 1f, 1f, 1f);
                    box.FindChild("Icon/Stopping").gameObject.SetActive(false);
                    box.FindChild("Icon/Playing").gameObject.SetActive(true);

                    // Playing a banner counts as seeing it, so its NEW mark goes and the badge is
                    // recounted.
                    if (box.FindChild("NEW").gameObject.activeSelf)
                    {
                        box.FindChild("NEW").gameObject.SetActive(false);
                        StartCoroutine(setNewCount("Voice"));
                    }

                }
                else
                {
                    box.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
                    box.FindChild("Icon").GetComponent<Image>().color = title;
                    box.FindChild("Icon/Stopping").GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
                    box.FindChild("Text").GetComponent<Text>().color = new Color(0.2f, 0.2f, 0.2f, 1f);
                    box.FindChild("FileNumber").GetComponent<Text>().color = new Color32(186, 84, 255, 255);
                    box.FindChild("Icon/Stopping").gameObject.SetActive(true);
                    box.FindChild("Icon/Playing").gameObject.SetActive(false);

                }
            }
        }


        private void DestroyBoard(string category)
        {
            // Only active children are collected, so the inactive template the clones come from is
            // left in place.
            Transform[] children = GetPanel("Panel").Find(category + "/ScrollView/Viewport/Content").GetComponentsInChildren<Transform>(false);
            foreach (var ch in children)
            {
                if (ch.name.Contains("Palette"))
                {
                    UnityEngine.Object.Destroy(ch.gameObject);
                }
            }
        }



        /// <summary>
        /// Lists owned costumes of currentCid as modal rows. Rows not yet seen under group 1 get
        /// IsNew 1 and are counted for the costume badge.
        /// </summary>
        void setupCostumeList()
        {
            strage.LoadVd();
            list.Clear();
            newCosCount = 0;

            var costumeList = MyApplication.Instance.GetCostumeList();


            foreach (var c in costumeList.Where(c => c.Costume.Character.Cid == currentCid))
            {
                int id;
                TaggedInt32<CostumeTag> derp = c.Costume.Id;
                id = derp.Get();


                var isNew = 0;
                if (strage.isNew(1, index, id))
                {
                    isNew = 1;
                    newCosCount++;
                }

                list.Add(new SelectItemWindow.Content
                {
                    Id = id,
                    Name= c.Costume.Name,
                    IconName = "BundleResources/Individual/Textures/Costume/" + c.Costume.IconName,
                    IsNew=isNew
                });
            }

            setNewCosCount(newCosCount, "Costume");
        }

        /// <summary>
        /// Opens the costume modal unless one is already open, and sets the back key to close it.
        /// Picking a row renames the bar, marks the row seen, stores the costume name for
        /// currentCid and reloads the model under rotateY with that costume.
        /// </summary>
        void onClickCostumeButton(string cid)
        {
            if (CosWindow != null)
            {
                return;
            }

            PlaySeTag("Ok");
            BackButtonMode = "Cos";

            setupCostumeList();

            Transform nameBar = GetPanel("Panel").FindChild("ModelView/CosName");
            nameBar.Find("Text").GetComponent<Text>().text = "衣装を選択してください。";
            nameBar.gameObject.SetActive(true);

            var scene = GameObject.Find("SceneBehaviour").GetComponent<BaseScene>();
            CosWindow = scene.AddModalWindow<SelectItemWindow>();
            CosWindow.SetSelectEvent(content => {

                // Handlers do nothing once the modal has been closed and the field cleared.
                if(CosWindow == null)
                {
                    return;
                }

                // Stays false until the SetModel started below finishes.
                isSetupEndHome = false;

                //選択したタイミングで着替える!
                PlaySeTag("ItemSelect");
                nameBar.Find("Text").GetComponent<Text>().text = content.Name;
                CosWindow.setIconActive(content.Id);
                CosWindow.changeNewStatus(content.Id, false);
                nowCostume[currentCid] = content.Name;
                strage.SaveVd(1, content.Id, index);
                // Decremented on every pick, and the badge is redrawn from the new count.
                newCosCount--;
                setNewCosCount(newCosCount, "Costume");

                StartCoroutine(SetModel(prefab.viewerScript.rotateY, currentCid));
            });
            CosWindow.SetCancelEvent(() => {
                if (CosWindow == null)
                {
                    return;
                }

                closeCosList();
            });
            CosWindow.SetContentList(list);
            CosWindow.SetCountlessMode();
        }

        /// <summary>
        /// Returns the back key to viewer mode and closes the modal. Callers reach it only while
        /// CosWindow is set.
        /// </summary>
        void closeCosList()
        {
            BackButtonMode = "Viewer";
            PlaySeTag("Cancel");
            GetPanel("Panel").FindChild("ModelView/CosName").gameObject.SetActive(false);
            CosWindow.Close();
            CosWindow = null;
        }



        /// <summary>
        /// Picks the current character's poses, counts unseen ones and shows the selected pose's
        /// name and position. It then marks that pose seen and applies it. With fewer than two
        /// poses, the button is disabled and no pose is applied.
        /// </summary>
        void setupMotionList()
        {
            strage.LoadVd();

            int newMot = 0;
            List<List<string>> temp = new List<List<string>>();
            foreach (List<string> list in motions)
            {
                if (list[1] == currentCid)
                {
                    temp.Add(list);
                    if (strage.isNew(2, index, int.Parse(list[0])))
                    {
                        newMot++;
                    }

                }
            }
            if (temp.Count < 2)
            {
                GetPanel("Panel").FindChild("ModelView/PoseButton/disable").gameObject.SetActive(true);
                setNewCosCount(0, "Pose");
                return;
            }
            GetPanel("Panel").FindChild("ModelView/PoseButton/disable").gameObject.SetActive(false);

            // Wraps the counter. With 3 poses, a step from 2 to 3 goes back to 0.
            if (nowMotionCnt >= temp.Count)
            {
                nowMotionCnt = 0;
            }
            strage.SaveVd(2, int.Parse(temp[nowMotionCnt][0]), index);
            setNewCosCount(newMot, "Pose");

            // "label=motion/face" is split. For example, "通常=通常/通常" shows 通常 and applies motion 通常
            // with face 通常.
            string[] name = temp[nowMotionCnt][2].Split('=');
            string[] emo = name[1].Split('/');

            Transform nameBar = GetPanel("Panel").FindChild("ModelView/PoseName");
            Transform countBar = GetPanel("Panel").FindChild("ModelView/PoseCount");
            nameBar.Find("Text").GetComponent<Text>().text = name[0];
            // Position is 1-based, so the second of three shows "2/3".
            countBar.Find("Text").GetComponent<Text>().text = string.Format("{0}/{1}", nowMotionCnt + 1, temp.Count);
            nameBar.gameObject.SetActive(true);
            countBar.gameObject.SetActive(true);

            StartCoroutine(setMotion(emo[0], emo[1]));
        }

        void onClickMotionButton()
        {
            if (CosWindow != null)
            {
                return;
            }

            PlaySeTag("Ok");
            nowMotionCnt++;
            setupMotionList();
        }


        /// <summary>
        /// Current motion and face. SetModel reads them, so a reloaded model keeps its pose.
        /// </summary>
        string Mot = "通常";
        string Face = "通常";
        /// <summary>
        /// Runs a two-step Motion and Exit script on the loaded character. The no-op doExit stops
        /// SetModel's model-building handler from running again at this Exit.
        /// </summary>
        IEnumerator setMotion(string mot, string face)
        {
            Mot = mot;
            Face = face;
            string name = NameUtil.GetName(currentCid);
            List<WatchAnimeScript.Field> script = new List<WatchAnimeScript.Field>() {
                new WatchAnimeScript.Field {
                    Cmd = "Motion",
                    Params = new [] { name,Mot, Face}
                },
                new WatchAnimeScript.Field {
                    Cmd = "Exit",
                }
            };
            //キャラクター作成
            watchAnimeScript.SetScript(script);
            watchAnimeScript.doExit = () => { };

            yield return watchAnimeScript.Run();
        }


        /// <summary>
        /// Cycles the shared background list. Like setupMotionList, it counts unseen entries (group
        /// 3), marks the shown one seen and updates the name and count bars. It disables the button
        /// when there are fewer than two entries.
        /// </summary>
        void setupBgList()
        {
            strage.LoadVd();

            int newMot = 0;
            List<List<string>> temp = new List<List<string>>();
            foreach (List<string> list in bgsets)
            {
                temp.Add(list);
                if (strage.isNew(3, index, int.Parse(list[0])))
                {
                    newMot++;
                }
            }
            if (temp.Count < 2)
            {
                GetPanel("Panel").FindChild("ModelView/BgButton/disable").gameObject.SetActive(true);
                setNewCosCount(0, "Bg");
                return;
            }

            if (nowBgCnt >= temp.Count)
            {
                nowBgCnt = 0;
            }
            strage.SaveVd(3, int.Parse(temp[nowBgCnt][0]), index);
            setNewCosCount(newMot, "Bg");

            string[] name = temp[nowBgCnt][2].Split('=');

            Transform nameBar = GetPanel("Panel").FindChild("ModelView/BgName");
            Transform countBar = GetPanel("Panel").FindChild("ModelView/BgCount");
            nameBar.Find("Text").GetComponent<Text>().text = name[0];
            countBar.Find("Text").GetComponent<Text>().text = string.Format("{0}/{1}", nowBgCnt + 1, temp.Count);
            nameBar.gameObject.SetActive(true);
            countBar.gameObject.SetActive(true);



            Transform bgImage = GetPanel("Panel").FindChild("ModelView/BgImage");
            // The asset "null" hides the image; any other name is downloaded from the background
            // bundle path and shown when it arrives.
            if (name[1] == "null")
            {
                bgImage.gameObject.SetActive(false);
            }
            else
            {
                GetSceneBehaviour<BaseScene>().DownloadOperation("BundleResources/Individual/BackGround/" + name[1],
                    (obj) =>
                    {
                        Texture2D t = obj as Texture2D;
                        bgImage.GetComponent<RawImage>().texture = t;
                        bgImage.gameObject.SetActive(true);
                    }
                    );
            }
        }

        void onClickBgButton()
        {
            if (CosWindow != null)
            {
                return;
            }

            PlaySeTag("Ok");
            nowBgCnt++;
            setupBgList();
        }


        /// <summary>
        /// Shows the rotation and zoom limits; the zoom text adds 110, so ZoomAdd 20 shows Max130%.
        /// </summary>
        private void setRadZoomCount()
        {
            Transform panel = GetPanel("Panel").FindChild("ModelView/Panel_text");
            panel.FindChild("Text_a4").GetComponent<Text>().text = string.Format("カメラ角<size=16> (Max{0}度)</size>", ProfileWindowViewer.RotAdd);
            panel.FindChild("Text_a6").GetComponent<Text>().text = string.Format("拡大<size=16> (Max{0}%)</size>", ProfileWindowViewer.ZoomAdd + 110);
        }


        /// <summary>
        /// Shows newCount on a viewer button's NEW badge; the badge is hidden when the count is 0
        /// or less.
        /// </summary>
        void setNewCosCount(int newCount, string category)
        {
            Transform panel = GetPanel("Panel").FindChild("ModelView/" + category + "Button/NewImage");
            if (newCount > 0)
            {
                panel.Find("Text").GetComponent<Text>().text = newCount.ToString();
                panel.gameObject.SetActive(true);
            }
            else
            {
                panel.gameObject.SetActive(false);
            }
        }


        /// <summary>
        /// Returns lines startLine to startLine+lineCount-1 (zero-based) joined by newlines. Lines
        /// past the end are dropped, so short text gives fewer lines or an empty string.
        /// </summary>
        private string GetSubLines(string multilineText, int startLine, int lineCount)
        {
            var lines = multilineText.Split('\n');
            var sub = lines
                .Where((s, i) => i >= startLine && i < startLine + lineCount);
            return string.Join("\n", sub.ToArray());
        }

        private string GetLikeText(string other)
        {
            return GetSubLines(other, 1, 2);
        }

        private string GetDislikeText(string other)
        {
            return GetSubLines(other, 4, 2);
        }

        private List<string> GetTrinaryNameList()
        {
            // The four names whose favorite toggles are handled; Kagura is not among them.
            return new List<string> { "Tsubame", "Ayami", "Gabriella", "Miyabi" };
        }

        /// <summary>
        /// Adds a Dialog component to this window's object and shows the message with the given
        /// prefab and open sound. OK plays the cancel sound.
        /// </summary>
        private void DrawDialogMassage(string msg, Dialog.Kind kind, string prefab, string setag = "DialogOpen", Dictionary<string, string> OptionParam = null, Action onClose = null)
        {
            Dialog dialog = gameObject.AddComponent<Dialog>();
            dialog.Make(kind, prefab, string.Empty, msg, setag, OptionParam);
            dialog.SetOkEvent(() =>
            {
                PlaySeTag("Cancel");
            });
        }
    }
}
