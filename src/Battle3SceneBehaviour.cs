/*
 * Runs one battle scene from loading to result. OnStart leads into Initialize, which starts
 * parallel coroutines that download the 3D stage, the battle canvas, effects, clan buttons and the
 * trinary model. Each finished step raises initDone, and setUpBattle3 starts once it reaches 10.
 * StartDelay plays the opening and then hands over to BattleMain. Each pass of that loop runs one
 * turn: goNextTurn, then skill selection, then the pick of four clans, an optional stance chain,
 * and five attack slots, one of which belongs to the enemy. Coroutines, click handlers and dialog
 * callbacks coordinate through battlePhase, battleEnable, attackQueue, clanDisabled and the
 * BattleLogic3 singleton (HP, energy, tutorial progress). A battle ends in EnemyDead or
 * TrinaryDead, and each of these changes the scene.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Belririx.Api.Net.Player;
using Belririx;
using belririx;
using Belririx.Masterdata.Battle;
using Belririx.Masterdata.Clan;
using Belririx.Masterdata.Scenario;
using Shand;
using StanceType = belririx.StanceType;

/// <summary>
/// Most UI transforms are reached through the forwarding properties below. Those properties read
/// BattleCanvas, so they work only after the canvas prefab has been instantiated inside Initialize.
/// </summary>
public class Battle3SceneBehaviour : BaseScene
{
	/// <summary>
	/// Parent of the SerifController found in setupBattleCanvas and of the "FrontCanvas" child that
	/// is passed to KizunaAttack.Initialize.
	/// </summary>
	[SerializeField]
	public Transform FrontEffectLayer = null;

	[SerializeField]
	public Transform Effects = null;

	/// <summary> 精神の玉を置く場所 </summary>
	[SerializeField]
	public Transform SphereKi = null;

	/// <summary> 精神の玉を置く場所 </summary>
	[SerializeField]
	public Transform SphereDo = null;

	/// <summary> 精神の玉を置く場所 </summary>
	[SerializeField]
	public Transform SphereAi = null;

	/// <summary> 精神の玉を置く場所 </summary>
	[SerializeField]
	public Transform SphereRaku = null;

	/// <summary> SE </summary>
	[SerializeField]
	public Transform SE = null;

	/// <summary> チュートリアルキャンバス </summary>
	[SerializeField]
	public Transform TutorialCanvas = null;

	/// <summary> 勢真玉のルートオブジェクト </summary>
	[SerializeField]
	public Transform SeisindamaRoot = null;

	/// <summary> 演出 </summary>
	GameObject StartingDirection;

	/// <summary> 決着時フェードイン </summary>
	public FadeDirection EnemyEndFadeDirection;

	/// <summary> バトルキャンバスの参照 </summary>
	BattleCanvas BattleCanvas;

	/// <summary> ３Dの参照 </summary>
	public Battle3D Battle3D;

	/// <summary> ３Dの背景 </summary>
	Transform BackgroundLayer3D;

	/// <summary> YouWinの参照 </summary>
	Transform YouWin;

	/// <summary> YouLoseの参照 </summary>
	Transform YouLose;

	/// <summary> バトルロードの準備完了フラグ </summary>
	public static bool BattleLoadingReady  = false;

	/// <summary> バトルセットアップの準備完了フラグ </summary>
	public static bool BattleSetupReady  = false;

	/// <summary> バトルセットアップの開始フラグ </summary>
	public static bool BattleSetupStart   = false;

	/// <summary>
	/// These are Time.timeScale values applied by SetBattleSpeed: 1 for normal play and 3 in
	/// high-speed mode.
	/// </summary>
	const float BATTLE_SPEED_DEFAULT = 1.0f;
	const float BATTLE_SPEED_HIGH    = 3.0f;
	const int NumAttackPhase         = 4;
	/// <summary>
	/// Start value for attackPhase, outside the 0..4 slot range. goNextTurn compares against it so
	/// that stance icons are not cleared before the first turn, and then resets attackPhase to 0.
	/// </summary>
	const int FirstAttackPhase       = 5;
	/// <summary>
	/// Set to BATTLE_SPEED_HIGH in InitializeHighSpeedMode before SetBattleSpeed first reads it.
	/// SetBattleSpeed uses it only when high speed is on.
	/// </summary>
	float battleSpeed;

	#region Private

	/// <summary> ３Dモデル </summary>
	public BattleCharacter battleCharacter          = null;
	// 初期位置
	Vector3 origTrinaryPos = Vector3.zero;
	// 隠し位置
	Vector3 hideTrinaryPos = Vector3.zero;
	/// <summary>
	/// Clan currently attacking or activating a skill. TrinaryAttack and activateClanSkill set it,
	/// and CancelSkill clears it. dropSeishindama, AttackEnd and DoSkill2 read it.
	/// </summary>
	public ClanData activeClan                      = null;
	/// <summary> 攻撃の順番待ち </summary>
	List<ClanData> attackQueue = new List<ClanData>();
	/// <summary>
	/// Energy balls dropped since the last frame. After the Opening phase, OnUpdate adds their
	/// count to KokoroEnergy and clears the list.
	/// </summary>
	List<SpiritualBall> seishindama = new List<SpiritualBall>();
	/// <summary>
	/// Remaining sealed turns per clan slot, indexed by ClanData.SlotNum from 0 to 4. A value above
	/// 0 blocks that clan in ClickKidoairaku and in the "all used" checks. The SealCuran enemy
	/// skill sets it, and goNextTurn decrements it once per turn.
	/// </summary>
	int[]    clanDisabled                           = new int[5]{0, 0, 0, 0, 0};
	/// <summary> SkillSelectDialog </summary>
	SkillSelectDialog skillSelectDialog             = null;
	bool autoMode                                   = false;
	/// <summary>
	/// Index of the current attack slot, 0 to 4, during the attack rush. It is compared with
	/// battleLogic.EnemyOrder to find the enemy's slot, and also indexes HealStanceEffect and
	/// EnergyStanceEffect.
	/// </summary>
	int attackPhase                                 = FirstAttackPhase;
	/// <summary>
	/// The five instantiated clan button prefabs. Entry n is wired to onClickClan(n) and is bound
	/// to battleLogic.ClanList[n] in ChangeClanIcon.
	/// </summary>
	Transform[] clanButtons                         = new Transform[5];
	ClanDecks  clanDecks                            = new ClanDecks();

	// カンヌキの色
	Color[] emotionColorTable = new Color[]
		{
			new Color(255f/255f, 209f/255f, 0, 1),
			new Color(255f/255f, 5f/255f, 105f/255f, 1),
			new Color(0, 176f/255f, 255f/255f, 1),
			new Color(0, 230f/255f, 118f/255f, 1),
		};
	// カンヌキの背景の色
	Color[] emotionColorTableBk = new Color[]
		{
			new Color(255f/512f, 209f/512f, 0, 1),
			new Color(255f/512f, 5f/512f, 105f/512f, 1),
			new Color(0, 176f/512f, 255f/512f, 1),
			new Color(0, 230f/512f, 118f/512f, 1),
		};

	/// <summary>
	/// One highlight object per order slot (Image_order_1 to _5). StanceChainProc shows those whose
	/// bit is set in the chain flag, and BattleMain hides all of them at the start of every turn.
	/// </summary>
	Transform[] orderEffect = new Transform[5]{null, null, null, null, null};
	/// <summary> バトルログーク </summary>
	public BattleLogic3 battleLogic                  = null;

	/// <summary>
	/// Character id of the current trinary. It builds the model name "&lt;cid&gt;_battle", is
	/// passed to voice playback, and gates the victory voice in EnemyDead.
	/// </summary>
	string cid;

	/// <summary>
	/// Central state shared by all coroutines and handlers. Wait loops in BattleMain,
	/// doActivateClanSkill and the attack rush poll it, and callbacks such as
	/// OnClickUseSkillButton, AttackEnd and ShowTrinaryDamage change it to release those loops.
	/// </summary>
	public BattlePhase battlePhase;

	public string getSerif(int n)
	{
		// Picks a random row of PC_serif and takes the column given by the active clan's emotion
		// value minus one, so an emotion value of 1 reads column 0.
		int rand = UnityEngine.Random.Range(0, BattleSerif.PC_serif.GetLength(0));
		return BattleSerif.PC_serif[rand, (int)activeClan.Emotion - 1];
	}

	/// <summary>
	/// 登場セリフ
	/// </summary>
	/// <returns>string[]{TIPS, SE}</returns>
	string[] getArriveSerif(bool enemy)
	{
		// Returns enemy_serif1 from the flavor text of the current enemy icon. StartDelay treats
		// index 0 as the line to show and index 1 as the voice suffix appended to "Curan".
		var iconid = battleLogic.CurrentEnemy.IconId;
		var enemyText = FlavorText.Get(Util.TaggedInt32<Belririx.Masterdata.Clan.ClanTag>.Make(iconid));

		var raw = enemyText.enemy_serif1;
		// When no line is defined, a placeholder text is returned with an empty voice entry, so
		// StartDelay shows the text and skips the voice.
		if(String.IsNullOrEmpty(raw[0])) return new string[]{String.Format("敵登場セリフ{0}が未定義", iconid), String.Empty};
		return raw;
	}

	/// <summary>
	/// 断末魔
	/// </summary>
	/// <returns>セリフ</returns>
	string getDeadSerif(bool enemy)
	{
		var iconid = battleLogic.CurrentEnemy.IconId;

		var enemyText = FlavorText.Get(Util.TaggedInt32<Belririx.Masterdata.Clan.ClanTag>.Make(iconid));
		// Only the first entry of enemy_serif2 is used. An empty entry gives the placeholder text
		// with the icon id.
		var raw = enemyText.enemy_serif2[0];
		if(String.IsNullOrEmpty(raw)) return String.Format("敵断末魔セリフ{0}が未定義", iconid);
		return raw;
	}

	public string getEnemySerif(bool fullbokko=false)
	{
		// Serif tags are zero-based emotion values. From stage 2 on, the tag is shifted by one.
		// For example, an enemy emotion value of 2 selects tag 1 on stage 1 and tag 2 on later
		// stages.
		int emoid = (int)battleLogic.EnemyEmotion - 1;
		if(battleLogic.Stage > 1)
		{
			// BOSSのセリフは１オフセット
			emoid += 1;
		}
		// All serifs with the computed tag are collected, and one of them is chosen at random.
		var serifs = BattleSerif.EN_serif.Where(s=>s.Tag==emoid).ToList();
		var pickup = serifs[UnityEngine.Random.Range(0, serifs.Count)];
		return fullbokko?pickup.FullbokkoSerif:pickup.Serif;
	}

	#endregion

	/// <summary>
	/// These properties forward to the instantiated BattleCanvas and return nothing usable before
	/// it exists. Code that runs before the canvas callback, such as OnUpdate before Initialize
	/// finishes, must not reach them.
	/// </summary>
	Transform        Panel_TrinaryHP_Energy     { get { return BattleCanvas.Panel_TrinaryHP_Energy ; } }
	Transform        Panel_EnemyHP              { get { return BattleCanvas.Panel_EnemyHP         ; } }
	Transform        Panel_Order                { get { return BattleCanvas.Panel_Order           ; } }
	Transform        Panel_EnemySkill           { get { return BattleCanvas.Panel_EnemySkill      ; } }
	Transform        HighArea                   { get { return BattleCanvas.HighArea              ; } }
	Transform        MiddleArea                 { get { return BattleCanvas.MiddleArea            ; } }
	public Transform LowArea                    { get { return BattleCanvas.LowArea               ; } }
	Text             TrinaryHpText              { get { return BattleCanvas.TrinaryHpText         ; } }
	Text             InfoText                   { get { return BattleCanvas.InfoText              ; } }
	public Transform Enemy                      { get { return BattleCanvas.Enemy                 ; } }
	Transform        EnemyImage                 { get { return BattleCanvas.EnemyImage            ; } }
	Transform        Trinary                    { get { return BattleCanvas.Trinary               ; } }
	SkillEffect      SkillEffect                { get { return BattleCanvas.SkillEffect            ; } }
	ChainEffect      ChainEffect                { get { return BattleCanvas.ChainEffect            ; } }
	public Transform ClanButtons                { get { return BattleCanvas.ClanButtons           ; } }
	public Transform KizunaCutin                { get { return BattleCanvas.KizunaCutin           ; } }
	public Transform FeverBg                    { get { return BattleCanvas.FeverBg               ; } }
	public Transform TrinaryBustUp              { get { return BattleCanvas.TrinaryBustUp         ; } }
	public Button    buttonAutoBattleOff        { get { return BattleCanvas.buttonAutoBattleOff   ; } }
	public Transform transformAutoBattleOn      { get { return BattleCanvas.transformAutoBattleOn ; } }
	public Button    buttonHighSpeedOff         { get { return BattleCanvas.buttonHighSpeedBattleOff; } }
	public Transform transFormHighSpeedOn       { get { return BattleCanvas.transformHighSpeedBattleOn; } }
	public Transform turnObj                    { get { return BattleCanvas.turnObj;    } }
	/// <summary>
	/// Resolved on every access from the component on TutorialCanvas's parent. inTutorial and
	/// EnableTutorial read through it.
	/// </summary>
	BattleTutorial   battleTutorial             { get { return TutorialCanvas.parent.GetComponent<BattleTutorial>(); } }
	public float DragPixelSize                  = 16.0f;
	/// <summary>
	/// Scales animation speed: easing durations divide by it, and the trinary slide-in speed
	/// multiplies by it.
	/// </summary>
	public float SpeedRatio                     = 1.0f;

	#region Enable

	/// <summary>
	/// タップ操作を有効/無効
	/// </summary>
	bool battleEnable               = true;
	/// <summary>
	/// battleEnable false freezes OnUpdate and holds the battle wait loops. It is cleared while the
	/// menu or the retire dialog is open. battleMenuEnable false marks the in-battle menu as
	/// opening or open, and the back button then closes the menu instead of opening it.
	/// </summary>
	bool battleMenuEnable           = true;

	#endregion

	#region EasingControl
	/// <summary>
	/// Drives the trinary image's alpha from 1 to 0 after a loss. TrinaryDead starts it, and
	/// TrinaryDeadAnimation advances it every frame.
	/// </summary>
	Easing easingTrinary = new Easing();
	#endregion

	/// <summary>
	/// World position of the enemy, captured in StartDelay just before the enemy animation starts.
	/// </summary>
	public Vector3 defaultEnemyPosition;
	/// <summary>
	/// Taken from Battle3D.Curan in the last setup step. playEnemyDamageEffect checks it for null
	/// because damage can arrive earlier.
	/// </summary>
	Animator enemyAnimator = null;
	ParticleSystem enemyParticleSystem;

	public override string GetBgmName()
	{
		// No scene BGM name is returned here. setUpBattle3 starts the music itself with
		// battleLogic.GetBgm().
		return null;
	}

	/////////////////////////////////GUI loop /////////////////////////////////
	/// <summary>
	/// 開始
	/// </summary>
	protected override void OnStart()
	{
		// Cleared so that anything waiting on BattleSetupStart waits until Initialize has counted
		// 8 finished load steps.
		BattleSetupStart = false;
		// The back button has two roles. While the menu is open (battleMenuEnable false), it
		// closes the menu and restores both flags. Otherwise it opens the menu, but only when the
		// battle is enabled and setup is ready.
		GetBaseScene().SetBackButtonCallback (() =>
			{
				if(battleMenuEnable == false)
				{
					if(menu!=null) menu.Close();
					PlaySeTag("btn_back");
					battleEnable = true;
					battleMenuEnable = true;
					return;
				}

				if (battleEnable == false) return;
				if (BattleSetupReady == false) return;
				if (battleMenuEnable == false) return;
				OnClickMenuButton();
			}, true);

		// When no CRC data has been loaded yet, Initialize starts only from DownloadCRC's
		// callback. Otherwise it starts at once.
		if (AssetBundleManager.Instance.CurrentCrcData.Count == 0) {
			AssetBundleManager.DownloadCRC(() => {
				StartCoroutine (Initialize ());
			});
		} else {
			StartCoroutine (Initialize ());
		}
	}

	protected override void OnUpdate()
	{
		// Nothing below runs while a dialog has disabled the battle. This pauses the slide-in, the
		// energy conversion and the tap effects.
		if (!battleEnable) return;

		Camera c = GetComponent<Camera> ();
		float _pixelPerfectRatio = 1280.0f / (float)Screen.height;
		float widthOnesPixelUnit = 720f / ((float)Screen.width * _pixelPerfectRatio);

		MouseCheck();

		switch (battlePhase) {
		case BattlePhase.AttackSelect:
		case BattlePhase.AttackSelected:
			// トリナリーが横に入ってくるアニメーション
			if(Trinary.localPosition.x < origTrinaryPos.x)
			{
				// Moves the trinary right by 12 units per 60 fps frame, scaled by SpeedRatio,
				// until it reaches its original x. From the hidden offset of 320 this takes about
				// 27 frames at SpeedRatio 1.
				var p = Trinary.localPosition;
				p.x = p.x + 12f * Time.deltaTime * 60f * SpeedRatio;
				Trinary.localPosition = p;
			}
			break;
		case BattlePhase.TrinaryDead:
			TrinaryDeadAnimation();
			break;
		}

		// Balls are converted to energy only after the Opening phase. For example, 3 balls queued
		// by dropSeishindama add 3 to KokoroEnergy, then the list is cleared and the buttons and
		// gauges are refreshed in the same frame.
		if(battlePhase > BattlePhase.Opening)
		{
			var num = seishindama.Count;
			// 精神の球はIdle中にキーを加算
			if(num > 0)
			{
				// Clearing right after adding makes sure each ball is counted once.
				battleLogic.AddKokoroEnergy(num);
				seishindama.Clear();
				updateClanSkillButton();
				updateHpGauge();
			}
			if(battleLogic != null)
				battleLogic.SetSeisindamaCount();
		}


		// Plays tap feedback at the pointer position on every primary press, whatever the phase.
		if(Input.GetMouseButtonDown(0))
		{
			DrawMouseDownAnimation(Input.mousePosition);
		}

	}

	///////////////////////////////// methods /////////////////////////////////
	public void updateHpGauge()
	{
		// hp bar
		var per = Mathf.Max(0, (float)battleLogic.EnemyHp / (float)battleLogic.EnemyHpMax);
		// The enemy ratio is clamped to at least 0. For example, HP -40 of 1000 shows 0, and HP
		// 250 of 1000 shows 0.25.
		BattleCanvas.EnemyHpGauge.SetValue(per);

		((Image)Panel_EnemyHP.FindChild("Image_HP_Base/Image_HP_Back").GetComponent<Image>()).color = emotionColorTableBk[(int)battleLogic.EnemyEmotion - 1];
		((Image)Panel_EnemyHP.FindChild("Image_HP_Base/Image_HP_Front").GetComponent<Image>()).color = emotionColorTable[(int)battleLogic.EnemyEmotion - 1];

		// Shows only the emotion icon matching the enemy's current emotion. The colour tables
		// above are indexed by the emotion value minus one, so they assume values 1 to 4.
		for(var em = EmotionType.Ki; em <= EmotionType.Raku; em++)
		{
			Panel_EnemyHP.FindChild("Image_"+em.ToString()).gameObject.SetActive(em == battleLogic.EnemyEmotion);
		}

		// 主人公HPのバーの値設定
		float trinaryHp_per = Mathf.Max(0.0f,
			Mathf.Max(0.0f,
			          0.0f,
			          (float)battleLogic.BattleTrinaryHp / (float)battleLogic.BattleTrinaryHpMax));
		// The nested Max calls reduce to clamping the trinary ratio at 0. The ratio has no upper
		// clamp.
		BattleCanvas.HpGauge.SetValue(trinaryHp_per);

		BattleCanvas.TrinaryHpText.text    = battleLogic.BattleTrinaryHp.ToString();
		BattleCanvas.TrinaryHpMaxText.text = battleLogic.BattleTrinaryHpMax.ToString();

		// 精神エナジーバーの値設定
		var energyper = ((float)battleLogic.KokoroEnergy / (float)battleLogic.Setting.KokoroEnergyLimit);
		// The energy ratio is KokoroEnergy divided by KokoroEnergyLimit, for example 6 of 20 gives
		// 0.3.
		BattleCanvas.EnergyGauge.SetValue(energyper);
		BattleCanvas.EnergyMaxText.GetComponent<Text>().text    = battleLogic.Setting.KokoroEnergyLimit.ToString();
		BattleCanvas.EnergyNowText.GetComponent<Text>().text    = battleLogic.KokoroEnergy.ToString();
		// Each refresh resets the "less" text to " -- " and hides Image_Bar_3, whatever they
		// showed before.
		BattleCanvas.EnergyLessText.GetComponent<Text>().text   = " -- ";
		BattleCanvas.EnergyMaxText.parent.gameObject.SetActive(true);
		BattleCanvas.EnergyMaxText.parent.parent.Find("Image_Bar_3").gameObject.SetActive(false);
	}

	/// <summary>
	/// ３Dテクスチャバンドルのロード
	/// </summary>
	public static IEnumerator LoadBattleCommonAssetBundles(Action onEnd = null)
	{
		// In simulation mode no bundle is fetched. The coroutine still waits one frame and then
		// calls onEnd, so callers see the same asynchronous shape.
		if (AssetLoader.IsSimurationMode ()) {
			yield return null;
			if (onEnd != null) onEnd ();
			yield break;
		}

		// The two bundles load one after the other. Each is awaited through the done flag set in
		// its callback, not only through the yielded operation.
		bool done = false;

		// done is set whatever the error argument holds, so the sequence goes on to the next
		// bundle and then to onEnd.
		yield return AssetBundleManager.AsyncLoadFileFromServer("battle_00battletextures.unity3d", (obj, error) => {
			done = true;
		}, false, false, 10);

		while (!done) 
		{
			yield return null;
		}

		done = false;

		yield return AssetBundleManager.AsyncLoadFileFromServer("battle_battleui.unity3d", (obj, error) => {
			done = true;
		}, false, false, 10);

		while (!done) 
		{
			yield return null;
		}

		if (onEnd != null) onEnd ();
	}

	/// <summary>
	/// Counts finished load steps. setupBattleCanvas contributes 8: background, two chain texts,
	/// order effects, skill dialog, clan buttons, the chained serif/skill/chain initialisation, and
	/// the starting direction. setupTrinaryModel contributes 2: character model and enemy image.
	/// Initialize waits for 8, then for 10. These steps finish in download order, so 8 can be
	/// reached by any mix of them.
	/// </summary>
	int initDone;
	
	/// <summary>
	/// 初期化
	/// </summary>
	IEnumerator Initialize()
	{
		// Only when the previous scene was not battle setup does it first await the logic's
		// checkTransaction.
		if(MyApplication.Instance.currentScene != SceneType.Battlesetup)
		{
			yield return belririx.BattleLogic3.Instance.checkTransaction();
		}

		initDone = 0;
		
		float fst = Time.realtimeSinceStartup;

		// Enables sequential bundle loading for the battle and releases assets left by the
		// previous scene before loading new ones.
		AssetBundleManager.SeqBundleSwitch = true;
		Resources.UnloadUnusedAssets();
		
		Debuglogger.Log("######TEX PURGE");

		// Per-battle state is reset here because a new stage reuses this component's fields.
		// attackPhase returns to its start value.
		trinaryDead   = false;
		attackPhase   = FirstAttackPhase;

		if (BaseScene.LoadCommonAssetsDone == false)
		{
			yield return BaseScene.LoadCommonAssets ();
		}

		// When the tutorial flag is below 10, both ready flags are raised here. Otherwise
		// setupTrinaryModel keeps waiting until BattleSetupReady becomes true.
		if(Entity.MenuControlFlags.Get(Entity.MenuControlFlags.Type.tutorial_flag) < 10)
		{
			BattleSetupReady = true;
			BattleLoadingReady = true;
		}
		Debuglogger.Log("#####################s2 : " + (Time.realtimeSinceStartup - fst));
		// The shared textures and UI bundle must be present before the 3D and canvas prefabs are
		// requested below.
		yield return LoadBattleCommonAssetBundles();

		Debuglogger.Log("#####################s3 : " + (Time.realtimeSinceStartup - fst));

		// ３Dモデルのロード
		StartCoroutine(AssetLoader.DownloadOperation<GameObject>("Battle/Battle3D/Prefab/3D", (obj) => {			
			if(obj == null) 
			{
				ShowErrorDialog("データエラー\n<size=20>(Battle/3D)</size>", 202);
				return;
			}
			// The 3D root is created inactive and is only activated in setupTrinaryModel after the
			// character model has been attached.
			var t = Instantiate(obj);
			t.SetActive(false);

			Battle3D = t.GetComponent<Battle3D>();
			BackgroundLayer3D = Battle3D.BackGround;

			// The character component is bound to the 3D stage's character transform before any
			// model is loaded into it.
			battleCharacter.Initialize(this, Battle3D.Character);

			Debuglogger.Log("#####################s4 : " + (Time.realtimeSinceStartup - fst));

			// canvas
			StartCoroutine(AssetLoader.DownloadOperation<GameObject>("Battle/BattleCanvas/BattleCanvas", (objCB) => {
				if(objCB == null) 
				{
					ShowErrorDialog("データエラー\n<size=20>(BattleCanvas/3D)</size>", 202);
					return;
				}
				// The canvas is loaded inside the 3D callback because setupBattleCanvas parents
				// objects under Battle3D.BackGround and also needs the canvas.
				var bco = Instantiate(objCB);

				BattleCanvas = bco.GetComponent<BattleCanvas>();
				if(BattleCanvas == null) throw new Exception("BattleCanvas is null");
				// Wires the canvas menu button, and hands the canvas skill effect to the 3D stage
				// for enemy skills.
				BattleCanvas.OnClickMenu = OnClickMenuButton;
				Battle3D.EnemySkillEffect = BattleCanvas.SkillEffect;
				StartCoroutine(setupBattleCanvas(fst));
			}));

			// Runs in parallel with the canvas setup. The model, logic and enemy image load
			// independently of the UI.
			StartCoroutine(setupTrinaryModel(fst));

		}));
		
		// The two waits let other objects start their own setup when BattleSetupStart turns true,
		// before the last two steps have finished.
		while(initDone < 8){ yield return null; }
		BattleSetupStart = true;
		while(initDone < 10){ yield return null; }

		Debuglogger.Log("#####################s25 : " + (Time.realtimeSinceStartup - fst));
		Debuglogger.Log("startup:"+MyApplication.Instance.startupSceneName);
		// When the app was launched straight into this scene, no transition calls OnFadeIn, so it
		// is called here.
		if(MyApplication.Instance.startupSceneName == "Battle3")
		{
			OnFadeIn(SceneType.Both);
		}
		StartCoroutine(setUpBattle3());
	}

	IEnumerator setupBattleCanvas(float fst)
	{
		// Each block starts one download 0.1 s after the previous one and does not wait for it.
		// Only the callbacks raise initDone, so loads overlap and finish in any order.
		yield return new WaitForSeconds(0.1f);
		{
			Debuglogger.Log("#####################s11 : " + (Time.realtimeSinceStartup - fst));
			// 背景
			StartCoroutine(AssetLoader.DownloadOperation<GameObject>("Battle/Battle3D/BackGround/3DBG_00", (obj2) => {
				Instantiate(obj2).transform.SetParent(Battle3D.BackGround, false);
				initDone++;
			}));
		}
		
		yield return new WaitForSeconds(0.1f);
		{
			Debuglogger.Log("#####################s5 : " + (Time.realtimeSinceStartup - fst));
			// チェインエフェクト
			StartCoroutine(AssetLoader.DownloadOperation<GameObject>("Battle/BattleProduction/CuranChain/Prefab/ChainEffICTxt_Attack", (objA) => {
				ChainEffect.ChainEffect_Attack = Instantiate(objA);
				ChainEffect.ChainEffect_Attack.SetActive(false);
				// Chain result texts are parented under the HP/energy panel's "Panel" so they move
				// and hide with it.
				ChainEffect.ChainEffect_Attack.transform.SetParent(Panel_TrinaryHP_Energy.FindChild("Panel"), false);
				initDone++;
			}));
			
		}
		
		yield return new WaitForSeconds(0.1f);
		{
			Debuglogger.Log("#####################s6 : " + (Time.realtimeSinceStartup - fst));
			// チェインエフェクト
			StartCoroutine(AssetLoader.DownloadOperation<GameObject>("Battle/BattleProduction/CuranChain/Prefab/ChainEffICTxt_Energy", (objE) => {
				ChainEffect.ChainEffect_Energy = Instantiate(objE);
				ChainEffect.ChainEffect_Energy.SetActive(false);
				ChainEffect.ChainEffect_Energy.transform.SetParent(Panel_TrinaryHP_Energy.FindChild("Panel"), false);
				initDone++;
			}));
			
		}

		yield return new WaitForSeconds(0.1f);
		{
			Debuglogger.Log("#####################s7 : " + (Time.realtimeSinceStartup - fst));
			// チェインエフェクト
			StartCoroutine(AssetLoader.DownloadOperation<GameObject>("Battle/BattleProduction/CuranChain/Prefab/Order_ChainIC", (objSC) => {
				// One order-chain effect per slot. Slot n from 1 to 5 is stored at
				// orderEffect[n-1], matching the bit order that StanceChainProc uses.
				for(int n=1; n<=5; n++)
				{
					var bg1 = Panel_Order.FindChild("Image_order_"+n);
					var cie = UnityEngine.GameObject.Instantiate(objSC);
					cie.transform.SetParent(bg1, false);
					cie.gameObject.SetActive(false);
					orderEffect[n-1] = cie.transform;
				}

				initDone++;
			}));

		}

		yield return new WaitForSeconds(0.1f);
		{
			Debuglogger.Log("#####################s13 : " + (Time.realtimeSinceStartup - fst));
			// スキル選択
			StartCoroutine(AssetLoader.DownloadOperation<GameObject>("Battle/BattleCanvas/SkillSelectDialog", (objSD) => {
				// The dialog is parented to the canvas with scale and position reset, and shares
				// the canvas energy gauge and the now-text. Its icon frame is loaded separately
				// and does not count toward initDone.
				if(objSD == null) throw new Exception("SkillSelectDialog is null");
				var t = GameObject.Instantiate(objSD);

				t.transform.SetParent(BattleCanvas.transform);
				t.transform.localScale = Vector3.one;
				t.transform.localPosition = Vector3.zero;
				skillSelectDialog = t.GetComponent<SkillSelectDialog>();

				// The dialog writes energy predictions into the same gauge that updateHpGauge
				// refreshes.
				skillSelectDialog.EnergyGauge = BattleCanvas.EnergyGauge;
				skillSelectDialog.EnergyLessText = BattleCanvas.EnergyNowText;

				// The skill icon frame prefab is handed to the dialog when its own download
				// completes, later than the dialog itself.
				StartCoroutine(AssetLoader.DownloadOperation<GameObject>("Battle/BattleProduction/CuranSkillIC/Prefab/SkillIconFrame", (objS) => {
					skillSelectDialog.Initialize(objS);
				}));
				
				EnemyImage.gameObject.SetActive(false);
				Panel_EnemyHP.gameObject.SetActive(true);
	
				initDone++;
			}));

		}
		
		yield return new WaitForSeconds(0.1f);
		{
			Debuglogger.Log("#####################s8 : " + (Time.realtimeSinceStartup - fst));
			// ダメージエフェクト
			StartCoroutine(AssetLoader.DownloadOperation<GameObject>("Battle/BattleClanButton/DamageFontLayer", (pobj) => {
				var o = Instantiate(pobj);
				DamageText = o.GetComponentInChildren<DamageText>();
				Battle3D.DamageText = DamageText;
				
				Debuglogger.Log("#####################s9 : " + (Time.realtimeSinceStartup - fst));
				// クランアイコン
				Transform battleClanButtonTran = null;
				StartCoroutine(AssetLoader.DownloadOperation<GameObject>("Battle/BattleClanButton/BattleClanButton", (pob) => {
					if(pob == null) throw new Exception("BattleClanButton is null");
					battleClanButtonTran = pob.transform;

					Debuglogger.Log("#####################s17 : " + (Time.realtimeSinceStartup - fst));
					
					// Clones five buttons from the prefab. Each gets the shared DamageText and a
					// sound hook routed to PlaySeTag.
					for(int n=0; n<5 ; n++)
					{
						clanButtons[n] = (Transform)GameObject.Instantiate(battleClanButtonTran);
						var bcb = clanButtons[n].GetComponent<BattleClanButton>();
						bcb.DamageText = DamageText;
						bcb.PlaySeMethod = (seName) =>
						{
							PlaySeTag(seName);
						};
						clanButtons[n].SetParent(ClanButtons);
						clanButtons[n].localScale = Vector3.one;
					}
					
					// Each listener captures a literal index, so button n always selects
					// ClanList[n].
					clanButtons[0].FindChild("Button/Button").GetComponent<Button>().onClick.AddListener(() => onClickClan(0));
					clanButtons[1].FindChild("Button/Button").GetComponent<Button>().onClick.AddListener(() => onClickClan(1));
					clanButtons[2].FindChild("Button/Button").GetComponent<Button>().onClick.AddListener(() => onClickClan(2));
					clanButtons[3].FindChild("Button/Button").GetComponent<Button>().onClick.AddListener(() => onClickClan(3));
					clanButtons[4].FindChild("Button/Button").GetComponent<Button>().onClick.AddListener(() => onClickClan(4));

					// World position of the first button. returnClanButton uses its y as the
					// target.
					origClanButtonPos = clanButtons[0].position;

					Debuglogger.Log("#####################s20 : " + (Time.realtimeSinceStartup - fst));

					// Initialisation chain: serif controller, then SkillEffect (which needs
					// serifController and clanButtons), then ChainEffect. Only the end of this
					// chain raises initDone, and the clan-button step raises it once more below.
					serifController = FrontEffectLayer.GetComponentInChildren<SerifController>();
					StartCoroutine(serifController.Initialize(() => {
						Debuglogger.Log("#####################s22 : " + (Time.realtimeSinceStartup - fst));
						StartCoroutine(SkillEffect.Initialize(this, serifController, clanButtons, Enemy, () => 
						{
							Debuglogger.Log("#####################s24 : " + (Time.realtimeSinceStartup - fst));
							StartCoroutine(ChainEffect.Initialize((seName) =>
								{
									PlaySeTag(seName);
								}, SkillEffect, delegate {
									initDone++;
								})
								);
						}));
					}));
					Debuglogger.Log("#####################s21 : " + (Time.realtimeSinceStartup - fst));

					StartCoroutine(DamageText.Initialize());

					// Counts the clan-button step itself, independent of the nested chain above.
					initDone++;
				}));

			}));

		}
		
		yield return new WaitForSeconds(0.1f);
		{
			Debuglogger.Log("#####################s10 : " + (Time.realtimeSinceStartup - fst));
			// 演出
			StartCoroutine(AssetLoader.DownloadOperation<GameObject>("Battle/BattleEffect/StartingDirection", (pob) => {
				if(pob == null) throw new Exception("StartingDirection is null");
				StartingDirection = Instantiate(pob);
				initDone++;
			}));
		}

		yield return new WaitForSeconds(0.1f);
		{
			Debuglogger.Log("#####################s18 : " + (Time.realtimeSinceStartup - fst));
			// Remembers the trinary's layout position and parks it 320 units to the left and
			// inactive. OnUpdate slides it back during attack selection. This step does not raise
			// initDone.
			origTrinaryPos = Trinary.localPosition;
			hideTrinaryPos = origTrinaryPos;
			hideTrinaryPos.x -= 320 ;
			Trinary.localPosition = hideTrinaryPos;
			Trinary.gameObject.SetActive(false);
			battlePhase = BattlePhase.Opening;

			Trinary.gameObject.SetActive(false);
			setEnemyEmotion();
			
			Debuglogger.Log("#####################s19 : " + (Time.realtimeSinceStartup - fst));
			// Animator and particles for enemy hit feedback in playEnemyDamageEffect.
			enemyAnimator = ((Animator)Battle3D.Curan.GetComponent<Animator>());
			enemyParticleSystem = Enemy.gameObject.GetComponentInChildren<ParticleSystem>();
		}

	}


	IEnumerator setupTrinaryModel(float fst)
	{
		// Model and logic setup wait until the battle setup flag is raised, either by Initialize
		// or from outside.
		while(BattleSetupReady == false )
		{
			yield return null;
		}

		Debuglogger.Log("#####################s1 : " + (Time.realtimeSinceStartup - fst));

		// ロジック
		yield return clanDecks.Initialize(() => {
			// The logic singleton is set up with the scene's BattleSetting object and the freshly
			// initialised clan decks. Everything below reads battleLogic.
			battleLogic = belririx.BattleLogic3.Instance;
			belririx.BattleSetting setting = GameObject.Find("BattleSetting").GetComponent<belririx.BattleSetting>();
			battleLogic.Setup(setting, clanDecks);
		});
		
		yield return new WaitForSeconds(0.1f);
		Debuglogger.Log("#####################s12 : " + (Time.realtimeSinceStartup - fst));
		// The trinary id comes from the character list at CurrentTrinaryIndex. The first tutorial
		// always uses the id "chiharu".
		cid = MyApplication.Instance.GetCharacterObjects()[battleLogic.CurrentTrinaryIndex].Character.Cid;

		if(battleLogic.IsFirstTutorial())
		{
			// 最初のチュートリアルはチハルのみ生成
			cid = "chiharu";
		}
		
		// Trinaly
		StartCoroutine(battleCharacter.LoadCharacter(cid + "_battle", () =>
		{
			Debuglogger.Log("#####################s14 : " + (Time.realtimeSinceStartup - fst));

			// The 3D root becomes visible only once the model has loaded and can be attached.
			Battle3D.gameObject.SetActive(true);

			Battle3D.AttachTrinary(battleCharacter, cid);
			
			// With tutorials disabled, progress jumps to Finish, so every later tutorial-step
			// comparison fails.
			if(!EnableTutorial)
				battleLogic.TutorialProgress = TutorialProgress.Finish;
			
			// スキル発動フラグの初期化
			clanDisabled = Enumerable.Repeat(0, 5).ToArray();
			
			initDone++;
		}));

		yield return new WaitForSeconds(0.1f);
		{
			Debuglogger.Log("#####################s15 : " + (Time.realtimeSinceStartup - fst));
			// 敵
			var boss = Belririx.Masterdata.Clan.Clan.Get(Util.TaggedInt32<Belririx.Masterdata.Clan.ClanTag>.Make(battleLogic.CurrentEnemy.IconId));
			// The enemy's clan image is used for both the front and the back sprite of the 3D
			// enemy.
			StartCoroutine(Belririx.KuranIcon.LoadClanImage(boss, (enemyimg) => {
				Battle3D.CuranSprite.sprite = enemyimg;
				Battle3D.CuranSpriteBack.sprite = enemyimg;
				initDone++;
			}));
			
		}

		yield return new WaitForSeconds(0.1f);
		Debuglogger.Log("#####################s23 : " + (Time.realtimeSinceStartup - fst));
		//////////////////////////////////////////////////
		
		
		var kizna = KizunaCutin.GetComponent<KizunaAttack>();
		
		// The cutin attack setup is started here without being awaited and is not counted in
		// initDone.
		StartCoroutine(kizna.Initialize((seName) => 
		                                {
			PlaySeTag(seName);
		}, FrontEffectLayer.FindChild("FrontCanvas") ,
		(CommonWindow.ClanDeckWindow.Trinaries)battleLogic.CurrentTrinaryIndex));
		
	}

	/// <summary>
	/// 初期化
	/// </summary>
	IEnumerator setUpBattle3()
	{

		// Music starts before BattleStart completes. The rest of the setup runs after the logic
		// has started the battle.
		PlayBgm(battleLogic.GetBgm(), true);

		// スキルのアイコン初期化
		// スキル初期化
		yield return battleLogic.BattleStart ();

		// StartDelay is not awaited, so the callbacks, jewel count and mode setup below run while
		// the opening is still playing.
		StartCoroutine(StartDelay());
		showTrinaryBustUp();
		updateHpGauge();

		// 3D scene callbacks: clan serifs go to the serif controller with the clan's emotion, and
		// non-empty voice ids play as "Curan"+text.
		Battle3D.ShowSerif = (clan, text) => 
		{
			StartCoroutine(serifController.ShowClanCutinSerif(text, ClanData.GetEmotion(clan)));
		};

		Battle3D.SpeakVoice = (clan, text) =>
		{
			if(!String.IsNullOrEmpty(text))
				PlayVoice("Curan"+text,1);
		};

		// Stores the player's free plus paid jewel total in the logic.
		yield return GetJewelNum((j) => {
			battleLogic.JewelCount = j;
		});

		// チュートリアル中の戦闘はスタンスチェイン無効
		EnableStanceChain = !battleLogic.IsTutorialMode();

		InitializeAutoBattle ();

		InitializeHighSpeedMode ();
	}
	
	
	/// <summary>
	/// Off during tutorial battles. EnemyAttack2 turns it on when tutorial step 1A ends, and
	/// goNextTurn reads it to decide whether stances are rolled.
	/// </summary>
	[NonSerialized]
	public bool EnableStanceChain = true;

	/// <summary>
	/// Restores the saved auto setting. The toggle stays hidden until BattleMain first enters skill
	/// selection outside the tutorial.
	/// </summary>
	void InitializeAutoBattle()
	{
		autoMode = AppData.isBattleAutoMode;
		buttonAutoBattleOff.onClick.AddListener(OnClickAutoBattle);
		SetAutoBattle (autoMode);
		buttonAutoBattleOff.gameObject.SetActive (false);
	}

	void InitializeHighSpeedMode()
	{
		// A saved high-speed setting takes effect right away, which triples Time.timeScale during
		// the opening too.
		highSpeedMode = AppData.isHighSpeedMode;
		battleSpeed = BATTLE_SPEED_HIGH;
		buttonHighSpeedOff.onClick.AddListener (OnClickHighSpeedBattle);
		SetBattleSpeed (highSpeedMode);
		buttonHighSpeedOff.gameObject.SetActive (false);
	}

	void SetAutoBattle(bool isActive)
	{
		BattleCanvas.transformAutoBattleOn.gameObject.SetActive (isActive);
	}

	void SetBattleSpeed(bool isHighSpeed)
	{
		float speed = isHighSpeed ? battleSpeed : BATTLE_SPEED_DEFAULT;
		// Time.timeScale is global. Every WaitForSeconds and every Time.deltaTime-based easing in
		// the scene runs three times faster in high speed, so a 1.0 s wait takes about 0.33 s of
		// real time.
		Time.timeScale = speed;
		BattleCanvas.transformHighSpeedBattleOn.gameObject.SetActive (isHighSpeed);
	}

	void SetVisibleAutoButton(bool isVisible)
	{
		BattleCanvas.buttonAutoBattleOff.gameObject.SetActive (isVisible);
	}

	void SetVisibleHighSpeedButton(bool isVisible)
	{
		BattleCanvas.buttonHighSpeedBattleOff.gameObject.SetActive (isVisible);
	}


	public void ShowBackgroundLayer(bool show)
	{
		BackgroundLayer3D.gameObject.SetActive(show);
	}
	
	/// <summary>
	/// Taps are ignored until a selection phase has set battleReady, and in auto mode. id indexes
	/// ClanList directly.
	/// </summary>
	void onClickClan(int id)
	{
		if(battleReady == false ) return;
		if(autoMode) return;

		ClickKidoairaku(battleLogic.ClanList[id]);
	}

	/// <summary>
	/// 開始演出
	/// </summary>
	IEnumerator StartDelay()
	{
		// チュートリアル中は演出を切る
		while(inTutorial)
		{
			yield return null;
		}
		
		// Only after arriving from the title does the fade manager reset its webview.
		if(MyApplication.Instance.PreviousSceneType == SceneType.Title)
		{
			ScreenFadeManager.Instance.resetWebview(true);
		}

		ScreenFadeManager.Instance.FadeIn(0.5f, Color.white, () =>
		{
			PlaySeTag("btlui_battleinit");
			ScreenFadeManager.Instance.SetLoadingPanel("Loading_TypeNormal");
		});

		// The battle UI stays hidden while the portal direction and the enemy's arrival line play.
		BattleUIsAllVisible(false);
		var portalid = StartingDirection.transform.FindChild("Canvas_StartingDirection/DvPortal/PortalID/Num_Text");
		// Shows the enemy icon id as four digits, for example 7 as "0007".
		SetText(portalid, string.Format("{0:0000}", battleLogic.battleStage.Enemy.IconId));
		StartingDirection.SetActive(true);
		StartingDirection.transform.FindChild("Canvas_StartingDirection").gameObject.SetActive(true);


		yield return new WaitForSeconds(0.5f);
		// The portal direction plays for up to 5 s of scaled time and can be skipped by holding
		// the primary button.
		float duration = 5.0f;
		while(duration > 0)
		{
			duration -= Time.deltaTime;
			if(Input.GetMouseButton(0))
			{
				break;
			}
			yield return null;
		}
		
		StartingDirection.SetActive(false);
		
		// A voice plays only when the arrival data has a voice suffix. The UI returns after the
		// enemy line has finished.
		var serif = getArriveSerif(true);
		if(!string.IsNullOrEmpty(serif[1]))
		{
			PlayVoice("Curan"+serif[1], 1);
		}
		PlaySeTag("btlui_enemyinit");
		yield return serifController.ShowEnemySerif(serif[0], battleLogic.EnemyEmotion);
		BattleUIsAllVisible(true);

		defaultEnemyPosition = Enemy.position;
		((Animator)Enemy.GetComponent<Animator>()).Play("Battle3Enemy");
		
		// 敵アニメーション開始
		if(battleLogic.TutorialProgress == TutorialProgress.Tutorial0)
		{
			// In tutorial step 0, the first two tutorial pages are triggered 2.5 s after the enemy
			// appears, ending at step 1A.
			yield return new WaitForSeconds(2.5f);
			battleLogic.TutorialProgress = TutorialProgress.Tutorial0;
			battleTutorial.ShowTutorial(String.Empty, 9999);

			battleLogic.TutorialProgress = TutorialProgress.Tutorial1A;
			battleTutorial.ShowTutorial(String.Empty, 9999);
		}
		
		yield return StartCoroutine(BattleMain());

	}

	/// <summary>
	/// True only for the first goNextTurn, which then passes a forced flag to SetNextTrinary.
	/// </summary>
	private bool firstAttack = true;
	IEnumerator BattleMain()
	{
		// Passive skills are activated once, before the first turn.
		firstAttack = true;
		battleLogic.ActivetePassiveSkills();
		while( ////////////////// 敵か魔知のいずれかが死ぬまで ////////////////
			battlePhase != BattlePhase.EnemyDead &&
			battlePhase != BattlePhase.TrinaryDead )
		{ 
			// The menu stays hidden during the turn transition and is shown again only for the
			// selection phases outside the tutorial battle.
			BattleCanvas.Panel_BattleMenu.gameObject.SetActive(false);

			while(inTutorial)
			{
				yield return null;
			}

			// Stops the loop once the logic has started finishing the battle, even when no death
			// phase was set.
			if(battleLogic.inBattleFinish) break;

			// 順番パネルは消す
			for(int n=0; n<5 ; n++)
			{
				orderEffect[n].gameObject.SetActive(false);
			}

			// Raises the clan and HP panels and shows the order panel for the selection phases.
			SetClanIconPanelPosition(true);

			// goNextTurn can run EnemyDead itself when the enemy is already at 0 HP, which the
			// check after TutorialProc catches.
			yield return goNextTurn();

			yield return TutorialProc();

			if(battlePhase == BattlePhase.EnemyDead || battlePhase == BattlePhase.TrinaryDead) break;
			if(!battleLogic.IsTutorialBattle) BattleCanvas.Panel_BattleMenu.gameObject.SetActive(true); 

			// キドアイラク////////////////////////////////////
			attackQueue.Clear();
			// 準備完了状態
			battleReady = true;
			// The queue is emptied and all masks lifted so that four fresh picks can be made this
			// turn.
			foreach(var clan in battleLogic.ClanList)
			{
				clan.ClanButton.SetMask(false);
			}

			var noskill=battleLogic.IsNoSkillPhase();
			// Besides normal skill phases, the skill menu is also forced open for the tutorial
			// step where the third clan's first skill is ready.
			var skilltutorialready = battleLogic.TutorialProgressSkillReady == 0 &&
				battleLogic.ClanList[2].SkillReady[0]==true &&
					battleLogic.TutorialProgress == TutorialProgress.Tutorial3A;
			
			setClannSpecialityOrder();
			if(noskill == false || skilltutorialready)
			{
				PlaySeTag("btlui_skillmenu");
				setupSkillSelectDialog(true);

				if(skilltutorialready)
				{
					yield return SkillReadyTutorial();
				}
				// スキル発動
				battlePhase = BattlePhase.SkillSelect;
				// The auto and speed toggles appear only outside the tutorial. The 1 s pause gives
				// the dialog time to settle.
				if(!battleLogic.IsTutorialMode())
				{
					buttonHighSpeedOff.gameObject.SetActive(true);
					buttonAutoBattleOff.gameObject.SetActive(true);
					if(turnObj!=null) turnObj.gameObject.SetActive(true);
					yield return new WaitForSeconds(1.0f);
				}

				// Stays in skill selection until the phase changes. Tapping a clan sets
				// AttackSelect, so the first clan pick ends skill selection. The loop also ends
				// once every clan is sealed or masked. A full attack returns the phase to
				// SkillSelect.
				while(battlePhase == BattlePhase.SkillSelect || battlePhase == BattlePhase.SkillAttack)
				{
					yield return null;
					
					yield return activeteSkillCheck();
					
					/////////////// 全員使用済み
					if(battleLogic.ClanList.All(c=>clanDisabled[c.SlotNum] > 0 || c.ClanButton.IsMasked())){
						break;
					}
					
					while(battleEnable == false)
					{
						yield return null;
					}
					
					if(autoMode) yield return autoBattle();
					
					if(battlePhase == BattlePhase.FullBokko)
					{
						yield return fullbokkoAttackStart();
					}

				}
			}
			else
			{
				battlePhase = BattlePhase.AttackSelect;
			}

			// The order panel is lowered and awaited here, so that MoveStanceIcon later animates
			// toward its final place.
			skillSelectDialog.Show(false);

			yield return SetOrderPanelPositionSub(false);

			if(battlePhase == BattlePhase.EnemyDead || battlePhase == BattlePhase.TrinaryDead) break;

			// 攻撃選択
			battlePhase = BattlePhase.AttackSelect;
			// Waits for four picks. In auto mode autoBattle makes them, and the loop breaks early
			// when no clan can be chosen anymore.
			while(attackQueue.Count < 4)
			{
				yield return null;
				
				if(autoMode) yield return autoBattle();
				
				/////////////// 全員使用済み
				if(battleLogic.ClanList.All(c=>clanDisabled[c.SlotNum] > 0 || c.ClanButton.IsMasked())){
					break;
				}
				
				while(battleEnable == false)
				{
					yield return null;
				}
				
			}
			
			BattleCanvas.Panel_BattleMenu.gameObject.SetActive(false);
	
			// トリナリーの攻撃ラッシュ
			PlaySeTag("btlact_trinary_phase");

			// Both buffs are reset and may be set by the chain below. TrinaryAttack and
			// dropSeishindama then read them for every attack of this turn.
			StanceChainAttackBuff = 0; // 今回のスタンスチェイン攻撃UPを0に
			kokoroEnagyBuff = 0; // 今回のスタンスチェインきびだんごドロップエナジーを0に
			// The chain is checked only when no enemy InvalidChain skill is active and stance
			// chains are enabled. chainflag receives the bits of the slots that take part.
			if(battleLogic.IsActiveEnemySkill(SkillKind.InvalidChain) == false && EnableStanceChain)
			{
				int chainflag = 0;
				StanceChainType chain = battleLogic.CheckStanceChain(out chainflag);
				// Buta means no chain. The tutorial then explains the miss, and the 3D chain type
				// is cleared.
				if(chain != StanceChainType.Buta)
				{
					yield return StartCoroutine(StanceChainProc(chain, chainflag));
					yield return new WaitForSeconds(0.5f);
				}
				else
				{
					if(battleLogic.TutorialProgress == TutorialProgress.Tutorial2A)
					{
						yield return battleTutorial.Show(TutorialProgress.Tutorial2B_1.ToString(), 9999f);
					}
					Battle3D.SetChainType(ChainEffect.ParamType.None);
				}
			}
			else
			{
				Battle3D.SetChainType(ChainEffect.ParamType.None);
			}
			
			BattleCanvas.Panel_BattleMenu.gameObject.SetActive(false);

			SetClanIconPanelPosition(false);
			// Five slots from 0 to 4: four clan attacks and one enemy attack. For example, with
			// EnemyOrder 2, slots 0 and 1 are the first two picks, slot 2 is the enemy, and slots
			// 3 and 4 are picks three and four.
			attackPhase = 0;
			while(attackPhase <= 4)
			{
				while(battleEnable == false)
				{
					yield return null;
				}
				battlePhase = BattlePhase.AttackSelect;
				yield return BattleProc();
				// BattleProc only starts the slot. The wait continues until AttackEnd, or until
				// either side dies.
				while(battlePhase != BattlePhase.AttackEnd &&
				      (battlePhase != BattlePhase.EnemyDead &&
				 	   battlePhase != BattlePhase.TrinaryDead))
				{
					yield return null;
				}

				if(battlePhase == BattlePhase.EnemyDead || battlePhase == BattlePhase.TrinaryDead) break;

				attackPhase++;
			}

			Panel_Order.FindChild("Effect").gameObject.SetActive(false);

			// トリナリーのアニメーション切り替え
			Battle3D.SetMotion(Battle3D.TriggerType.Default);
		} //////////// 敵か魔知のいずれかが死ぬまで ////////////////
		

	}

	/// <summary>
	/// 自動で攻撃
	/// </summary>
	IEnumerator autoBattle()
	{
		// Each call restarts the selection from nothing: it clears the queue, the stance icons,
		// the masks, the logic's stance array and all order icons.
		attackQueue.Clear();
		foreach(var clan in battleLogic.ClanList)
		{
			clan.ClanButton.StanceIconClear();
			clan.ClanButton.SetMask(false);
		}
		battleLogic.ClearStanceArray();
		for(int n=0; n<5; n++)
		{
			var icons = Panel_Order.FindChild("Image_order_"+(n+1));
			icons.FindChild("Attack").gameObject.SetActive(false);
			icons.FindChild("Energy").gameObject.SetActive(false);
			icons.FindChild("Heal").gameObject.SetActive(false);
			icons.FindChild("enemy").gameObject.SetActive(false);
		}
		int[] order = new int[]{0,1,2,3,4};
		// Clicks the five clans in a random order, 0.2 s apart. Random keys from 0 to 99 decide
		// the order, and ties keep index order.
		foreach(var i in order.OrderBy(i => UnityEngine.Random.Range(0,100)))
		{
			if(battleReady) ClickKidoairaku(battleLogic.ClanList[i]);
			yield return new WaitForSeconds(0.2f);
		}
	}

	IEnumerator activeteSkillCheck()
	{
		/////////////// スキルのエフェクトの待ち
		if(battlePhase == BattlePhase.SkillAttack)
		{
			// Applies only after the use-skill button has set SkillAttack. It waits for the
			// dialog's effect before hiding it.
			yield return skillSelectDialog.ActivateSkillEffect();

			skillSelectDialog.Show(false);
			SetOrderPanelPosition(false);

			
			PlaySeTag("btn_skill_exec");
			PlayVoiceSysChr("sys_skill", cid, 2);
			// Activates every selected skill in turn and stops early when the enemy or the trinary
			// dies.
			yield return skillSelectDialog.EachSelectedSkill(doActivateClanSkill, () => battlePhase == BattlePhase.EnemyDead || battlePhase == BattlePhase.TrinaryDead);
			if(battlePhase != BattlePhase.EnemyDead && battlePhase != BattlePhase.TrinaryDead)
			{
				// Unless the battle ended, the dialog reopens without reinitialising, so further
				// skills can be chosen.
				battlePhase = BattlePhase.SkillSelect;
				setupSkillSelectDialog(false);
			}
		}
	}

	/// <summary>
	/// Hides the skill menu and awaits the lowered order panel before running the full attack. When
	/// the battle continues, it rebuilds the menu and raises the panel again.
	/// </summary>
	IEnumerator fullbokkoAttackStart()
	{
		skillSelectDialog.Show(false);
		yield return SetOrderPanelPositionSub(false);

		PlaySeTag("btn_fullbokko");
		yield return DoFullbokkoAttack();

		LowArea.FindChild("FullBokkoOk").gameObject.SetActive(false);
		
		if(battlePhase == BattlePhase.EnemyDead || battlePhase == BattlePhase.TrinaryDead)
		{
			yield break;
		}
		battlePhase = BattlePhase.SkillSelect;
		PlaySeTag("btlui_skillmenu");
		setupSkillSelectDialog(true);
		yield return SetOrderPanelPositionSub(true);
		BattleCanvas.Panel_BattleMenu.gameObject.SetActive(true);
	}

	/// <summary>
	/// Coroutine factory supplied from outside this class. fullbokkoAttackStart yields what it
	/// returns.
	/// </summary>
	public System.Func<IEnumerator> DoFullbokkoAttack;

	IEnumerator doActivateClanSkill(int n)
	{
		// n encodes the slot and the skill row: the clan is n % 5 and the row is n / 5. For
		// example, n = 7 selects clan 2, row 1.
		var clan = battleLogic.ClanList[(n%5)];
		if(activateClanSkill(clan, n/5))
		{
			// DoSkill2 ends ClanSkillActive (ClanSkillClose or EnemyDead), and a 0.3 s gap follows
			// before the next skill.
			while(battlePhase == BattlePhase.ClanSkillActive)
			{
				yield return null;
			}
			yield return new WaitForSeconds(0.3f);
		}
	}

	private bool highSpeedMode;

	/// <summary>
	/// Springs the button back to origClanButtonPos.y over 0.5 s with an elastic ease. Only the y
	/// coordinate changes.
	/// </summary>
	IEnumerator returnClanButton(Transform clan)
	{
		var p = clan.position;
		float pst = p.y;
		float pend = origClanButtonPos.y;
		
		Easing easing = new Easing();
		easing.Start(EasingPattern.ElasticOut, 0.5f, pst, pend);
		while(easing.Ended == false)
		{
			var val = easing.UpdateValue(Time.deltaTime);
			var posc = clan.position;
			posc.y = val;
			clan.position = posc;
			yield return null;
		}

	}

	#region mouse

	/// <summary>
	/// Transforms hidden by the next primary press. OnClickAssistSkill adds its dialog here.
	/// </summary>
	List<Transform> HideAtButtonDownList = new List<Transform>();
	/// <summary>
	/// Number of updates during which a press does not hide the list. Each OnUpdate that reaches
	/// MouseCheck lowers it by one.
	/// </summary>
	int HideAtButtonDownListCounter = 0;

	/// <summary>
	/// マウスボタンの状態を確認
	/// </summary>
	void MouseCheck()
	{
		bool u = Input.GetMouseButtonUp(0);
		bool d = Input.GetMouseButtonDown(0);
		
		// Hides and forgets all listed transforms on a press, but only after the counter has run
		// out.
		if(d && HideAtButtonDownListCounter == 0)
		{
			HideAtButtonDownList.ForEach(t=>t.gameObject.SetActive(false));
			HideAtButtonDownList.Clear();
		}
		
		// After OnClickAssistSkill adds 3, a press in any of the next three updates leaves the
		// dialog open.
		if(HideAtButtonDownListCounter > 0) HideAtButtonDownListCounter--;
		
	}


	#endregion
	#region Battle

	/// <summary>
	/// Shows a tutorial page, waits until it closes, then runs act.
	/// </summary>
	IEnumerator ShowTutorialWidhAction(string name, float duration, Action act)
	{
		battleTutorial.ShowTutorial(name, duration);

		while(inTutorial)
		{
			yield return null;
		}

		act();
	}

	/// <summary>
	/// True when the next slot is the enemy's. For example, attackPhase 1 with EnemyOrder 2 gives
	/// true.
	/// </summary>
	bool isNextEnemyAttackPhase()
	{
		return (attackPhase+1) == battleLogic.EnemyOrder;
	}

	#endregion
	
	/// <summary>
	/// Maps a clan pick index to its slot by skipping the enemy's slot. With EnemyOrder 2: 0→0,
	/// 1→1, 2→3, 3→4.
	/// </summary>
	int attackPhaseWithEnemy()
	{
		if(attackPhase < battleLogic.EnemyOrder)
		{
			return attackPhase;
		}
		else
		{
			return attackPhase + 1;
		}
	}

	#region clan icon
	
	void ClickKidoairaku(ClanData clan)
	{
		// A pick is rejected when the button is masked, a tutorial is open, the clan is sealed, a
		// skill is running, or the phase is not a selection phase.
		if(clan.ClanButton.IsMasked()||
		   inTutorial ||
		   clanDisabled[clan.SlotNum] > 0 ||
		   skillSelectDialog.InSkillRunning ||
		   (battlePhase != BattlePhase.SkillSelect &&
		    battlePhase != BattlePhase.AttackSelect))
		{
			return;
		}

		// 攻撃選択
		battlePhase = BattlePhase.AttackSelect;

		LowArea.FindChild("FullBokkoOk").gameObject.SetActive(false);
		clan.ClanButton.SetMask(true);
		clan.ClanButton.PlaySe();
		Action move = () =>
		                	{
			// phase is computed after the clan has been appended. The first pick has phase 0, and
			// picks at or past the enemy's slot shift by one, the same mapping as
			// attackPhaseWithEnemy.
			var phase = attackQueue.Count-1;
			// 攻撃順の調整
			if(phase >= battleLogic.EnemyOrder) phase++;
			if(phase < 5)                       UpdateStanceEffect(phase, false);
			
			// ４つ選んだらクランアイコン非活性化
			if(attackQueue.Count >= 4)
			{
				// With four picks queued, all five buttons show their mask.
				foreach(var cb in clanButtons)
				{
					cb.FindChild("Button/Mask").gameObject.SetActive(true);
				}
			}
			// クランアイコンの移動開始
			StartCoroutine(MoveStanceIcon(clan, phase));
		};
		// The queue order is the attack order. BattleProc takes clans from the front.
		attackQueue.Add(clan);
		move();
	}

	void TrinaryAttack(ClanData clan, int immidiateDamage = 0)
	{
		activeClan = clan;
		battlePhase = BattlePhase.AttackSelected;

		PlaySe(effectNameToSeName(clan.Clan.Clan.AtkEffect), true);
	
		if(battlePhase != BattlePhase.TrinaryAttack)
		{
			battlePhase = BattlePhase.TrinaryAttack;
		}

		// Damage pipeline: base power, enemy attack-down, defence, bonus percent, critical, random
		// spread. Fixed damage skips everything after attack-down.
		float damage = battleLogic.TrinaryAttackPower(activeClan.SlotNum);

		// Each enemy attack-down skill cuts damage by its percent. For example, 200 with a 20
		// skill gives 160.
		battleLogic.EnemyActiveSkillProc(SkillKind.EffectAtkDown,
		                                 atkdown =>{
			damage = damage * (100 - atkdown.Skill.Param) / 100 ;
		});

		bool criticalAttack = false;
		// 即時ダメージの場合は防御力やクリティカル無視

		// 防御の計算
		if(immidiateDamage == 0)
		{
		{
			int trinaryDef = battleLogic.EnemyDefence;
		
			// ratio = 2 − def/damage, so damage becomes (damage − def) × ratio. For example, 160
			// against 40 gives 120 × 1.75 = 210. At def ≥ 2 × damage the ratio is 0 and the floor
			// of 1 applies.
			float ratio = 1.0f + (damage - trinaryDef) / damage;
			if(ratio < 0.0f) ratio = 0.0f;
			damage -= trinaryDef;
			damage *= ratio;

			// The floor keeps later percent bonuses from acting on zero or negative damage.
			if(damage < 1) damage = 1;
		}

			// ダメージ上昇
			float bonus = 100;

			// Bonus is a percent that starts at 100. DamageUp and EffectAtk skills of this clan
			// add their Param.
			battleLogic.activeSkillProc(clan, SkillKind.DamageUp,
			                                        s => bonus += s.Skill.Param);
			battleLogic.activeSkillProc(clan, SkillKind.EffectAtk,
			                                        s => bonus += s.Skill.Param);
			// スタンスチェイン効果中なら
			if(StanceChainAttackBuff > 0)
			{
			// During a stance chain, the chain buff plus twice the clan's rarity is added. For
			// example, buff 10 with rarity 5 adds 20.
			bonus += StanceChainAttackBuff + clan.Clan.Clan.Rarity * 2;
			}


			// The emotion matchup adds its correction. A positive value is also what
			// setClannSpecialityOrder shows as the forte icon.
			bonus += BattleLogic3.AttributeCorrectionRatio(activeClan.Emotion, battleLogic.EnemyEmotion);

			damage = damage * bonus / 100;

			var critical = battleLogic.Setting.CriticalBase;
			battleLogic.activeSkillProc(clan, SkillKind.EffectCritical, 
			                                              s => {critical += s.Skill.Param;
			});

			// Critical chance scales with the dexterity ratio and is clamped to 0–80. Subtracting
			// 30 after the enemy's slot can push it below 0, which rules out a critical.
			var extracritical = battleLogic.TrinaryAndClanDex() / (float)battleLogic.EnemyDex;
			critical = (int)Mathf.Clamp(critical * extracritical, 0, 80);
			// 敵のターンの後はクリティカルしにくい
			if(attackPhase >= battleLogic.EnemyOrder)
				critical -= 30;

			// A critical adds half the damage, for example 200 becomes 300.
			if(UnityEngine.Random.Range(0, 100) < critical)
			{
				damage += damage / 2;
				criticalAttack = true;
			}

			// Random spread of 95–104 percent, because the integer Random.Range excludes 10.
			damage = damage * (95 + UnityEngine.Random.Range(0, 10)) / 100;
		}
		else
		{
			// 固定攻撃
			damage = immidiateDamage;
		}

		if(damage < 1) damage = 1;

		// 精神ドロップ
		ClanData currentclan = clan;

		// Energy is computed now, while activeClan and attackPhase still describe this attack. The
		// 3D callback later drops exactly that many balls.
		var dropenergy  = dropSeishindama();
		// Enemy HP changes only inside the 3D callback, after the animation reaches its hit. With
		// noeffect true, TakeEnemyDmage neither calls AttackEnd nor starts EnemyDead. A kill from
		// here is handled by goNextTurn's HP check.
		this.Battle3D.TrinaryAttack(
			(int)damage, clan.Clan.Clan, criticalAttack, dropenergy, 
			() =>
			{
				// ダメージディレイ
				if((int)damage > 0) StartCoroutine(TakeEnemyDmage(currentclan, (int)damage, true, criticalAttack, 2.0f));

				// 精神玉を落とす
				dropSeishindama(dropenergy);
				
			}
		);

		// The slot ends as soon as the attack has been started, without waiting for the animation.
		AttackEnd();

		return;
	}

	/// <summary>
	/// Set in setupBattleCanvas from the first clan button.
	/// </summary>
	Vector3 origClanButtonPos;

	/// <summary>
	/// The animator is optional. The particle system is expected to exist once setup has run.
	/// </summary>
	public void playEnemyDamageEffect(){
		if(enemyAnimator != null){
			enemyAnimator.Play("NormalDamage");
		}
		enemyParticleSystem.Play();
	}

	/// <summary>
	/// Empty stances are not recorded. Otherwise the clan fills StanceArray at its slot, which the
	/// chain check reads.
	/// </summary>
	IEnumerator MoveStanceIcon(ClanData clan, int phase)
	{
		if(clan.Stance == StanceType.Empty) yield break; 

		battleLogic.StanceArray[phase] = clan;
		yield return null;

		var pos = clan.StanceIcon().position;
		// 順番パネルが上下している場合は終了まで待つ
		while(isMovingOrderPanel == true)
		{
			yield return null;
		}
		// The icon flies from its place on the clan button to the slot child named after the
		// stance, for example "Image_order_3/Heal".
		var icon = clan.StanceIcon();
		var goal = Panel_Order.FindChild(string.Format("Image_order_{0}/{1}", phase+1, clan.Stance.ToString()));
		var epos = goal.position;
		
		var easing = new Easing();
		// Duration is 0.2 s divided by SpeedRatio, and position is interpolated linearly by the
		// eased progress.
		easing.Start(EasingPattern.BackInOut, 0.2f/SpeedRatio, 0, 1);
		icon.gameObject.SetActive(true);
		while(easing.Ended == false)
		{
			var progress = easing.UpdateValue(Time.deltaTime);
			var p = epos * progress + pos * (1.0f - progress);
			icon.position = p;
			yield return null;
		}

		// The moving icon returns to its origin hidden, and the slot's own stance image is shown
		// in its place.
		icon.position = pos;
		icon.gameObject.SetActive(false);
		goal.gameObject.SetActive(true);
	}
	
	void AttackEnd()
	{
		if(activeClan != null && activeClan.Stance == StanceType.Heal && attackPhase > 0)
		{
			// A heal-stance clan heals by HealStanceEffect[attackPhase]. attackPhase 0 gives no
			// heal.
			Heal(battleLogic.Setting.HealStanceEffect[attackPhase], true);
		}
		
		// Setting AttackEnd releases the attack-rush wait in BattleMain.
		battlePhase = BattlePhase.AttackEnd;
	}

	/// <summary>
	/// 敵へのダメージ
	/// </summary>
	IEnumerator TakeEnemyDmage(ClanData clan, int damage, bool noeffect = false, bool critical = false, float dmgscale = 2.0f)
	{
		// A null clan aborts before any damage is applied.
		if(clan == null) yield break;

		// チュートリアル中は固定ダメージ
		if(battleLogic.IsTutorialMode() && battleLogic.TutorialProgress < TutorialProgress.Tutorial4E)
		{
			// Before tutorial step 4E, every hit deals a flat 10.
			damage = 10;
		}

		// With effect, the damage display is awaited. Without it, only a hit sound plays.
		if(!noeffect)
		{
			yield return Battle3D.ShowDamage(damage, critical, battleLogic.EnemyEmotion, clan.Clan.Clan);
		}
		else
		{
			PlaySeTag("btlact_tsubame_atk01");
		}

		// HP changes and the gauge refreshes before the death check below.
		battleLogic.TakeEnemyDamage(damage, true);
		updateHpGauge();

		// Only the effect path ends the attack itself: it starts EnemyDead at 0 HP unless
		// finishing has begun, and otherwise calls AttackEnd.
		if(!noeffect)
		{
			if(battleLogic.EnemyHp <= 0 && !battleLogic.inBattleFinish)
			{
				StartCoroutine(EnemyDead());
			}
			else
			{
				AttackEnd();
			}
		}
	}

	#endregion

	public IEnumerator EnemyDead()
	{
		// High speed is turned off and the toggles hidden before the early return, so they apply
		// even on a repeated call.
		StopHighSpeed ();
		InvisibleSpecialButton ();
	
		// Returns when finishing has already started, so the result flow runs once.
		if(battleLogic.inBattleFinish) yield break;

		// The finish request runs alongside the win animation. Errors go to errorOccurd, and
		// BattleFinishedDone is awaited before leaving.
		StartCoroutine(battleLogic.BattleFinished((ex) =>
		                                          {
			errorOccurd(ex);
		}));

		// TrinaryAttackより優先してリザルト
		Battle3D.StartBattleFinishAnimation(ResultPhaseProduction.Result.Win);

		// The EnemyDead phase ends BattleMain's loops and blocks the menu and retire actions.
		battlePhase = BattlePhase.EnemyDead;
		Trinary.gameObject.SetActive(false);
		Panel_EnemyHP.gameObject.SetActive(false);
		
		// Waits for the 2 s fade before playing the win sound and the enemy's Dead trigger.
		EnemyEndFadeDirection.Setup(FadeDirection.FadeState.IN, false, 2.0f);
		while(EnemyEndFadeDirection.IsFadeEnd() == false)
		{
			yield return null;
		}
		PlaySeTag("result_win_eff");
		
		
		var animator = ((Animator)Enemy.GetComponent<Animator>());
		animator.enabled = true;
		animator.SetTrigger("Dead");

		// Bosses get the YouWin banner and victory music, and other stages go straight on to the
		// next stage.
		var isBoss = battleLogic.IsBossStage();

		if(isBoss)
		{
			if(YouWin == null)
			{
				// The banner is downloaded once and reused when this runs again.
				yield return AssetLoader.DownloadOperation<GameObject>("Battle/BattleProduction/WinLose/YouWin", (obj) => {
					YouWin = Instantiate(obj).transform;
					YouWin.SetParent(BattleCanvas.transform.FindChild("Canvas"), false);

				},false, false, 10);
			}

			yield return new WaitForSeconds(1.0f);
			PlayBgm("M33", true);
			YouWin.gameObject.SetActive(true);
			
			yield return new WaitForSeconds(0.5f);

			if(cid != "chiharu")
			{
				// Victory voice by remaining HP percent, using integer math. For example, 340/1000
				// gives 34 and voice 01, while 339/1000 gives 33 and voice 02.
				int dmgp = belririx.BattleLogic3.Instance.BattleTrinaryHp*100/belririx.BattleLogic3.Instance.BattleTrinaryHpMax;
				if(dmgp >= 34)
				{
					PlayVoiceSysChr("sys_victory_01", MyApplication.Instance.GetCurrentTrinaryName(99), 1);
				}
				else
				{
					PlayVoiceSysChr("sys_victory_02", MyApplication.Instance.GetCurrentTrinaryName(99), 1);
				}
			}

			yield return new WaitForSeconds(1.5f);
		}
		else{
			PlayBgm("M35", true);
			yield return new WaitForSeconds(0.5f);
		}

		// The scene change waits for the server finish to complete.
		while(battleLogic.BattleFinishedDone == false)
		{
			yield return null;
		}
		ScreenFadeManager.Instance.SetLoadingPanel("Loading_TypeNormal");
		battleLogic.IsTutorialBattle = false;

		// Tutorial flag 3 advances to 4 and returns home. Otherwise bosses go to the result scene,
		// and other stages set up the next stage and reload the battle scene.
		if(Entity.MenuControlFlags.Get(Entity.MenuControlFlags.Type.tutorial_flag) == 3)
		{
			AssetBundleManager.SeqBundleSwitch = false;
			StopBgmForScript(0.5f);
			MyApplication.Instance.SetTutorialFlag(4, () =>
			                                       {
				ChangeScene(SceneType.Home, 1.0f);
			});
		}
		else if(isBoss)
		{
			ChangeScene(SceneType.Battleresult, 1.0f);
		}
		else
		{
			// Before reloading, unused assets are freed and the next stage is set up, with a
			// loading panel.
			Resources.UnloadUnusedAssets();
			var bl = belririx.BattleLogic3.Instance;
			bl.StageSteup();

			StartCoroutine(bl.SetupLoadingPanel(()=>	{
				PlaySeTag("btlsetup_impact");
				ChangeScene(SceneType.Battle, 0.1f);
			}));
		}

	}

	/// <summary>
	/// Returns the player info request coroutine, and act receives free plus paid coins as the
	/// jewel count.
	/// </summary>
	private IEnumerator GetJewelNum(Action<int> act)
	{
		return GameServer.Instance.RetrievePlayerInfoCoroutine((PlayerInfo.Response res) => {
			act (res.FreeCoin + res.PaidCoin);
		});
	}
	
	/// <summary>
	/// 魔知死亡
	/// </summary>
	bool trinaryDead = false;
	void errorOccurd(string mes)
	{
		// Every battle-finish error is shown with the same dialog code.
		ShowErrorDialog(mes, 300);
	}
	
	/// <summary>
	/// Handles a trinary at 0 HP. With canContinue it offers continue dialogs and can revive the
	/// battle. When the player gives up, or canContinue is false, it finishes the battle as a loss.
	/// trinaryDead keeps callers from starting this twice, and a continue resets it to false.
	/// </summary>
	IEnumerator TrinaryDead(bool canContinue = true)
	{
		const int res_none    = 0;
		const int res_do      = 1;
		const int res_giveup  = 2;
		const int res_retry   = 3;
		int result = res_none;
		int jewelcount = -1;

		// Drop counts for the dialogs, read before the battle finishes.
		int[] blindfull = battleLogic.GetBlindDropCounts();

		// updateHpGaugeを敵の攻撃後に呼ぶとHpbarはMinでいいはず
		updateHpGauge();

		// The lose animation starts before the dialog. A continue switches it back to Default.
		Battle3D.StartBattleFinishAnimation(ResultPhaseProduction.Result.Lose);

		// Auto mode is turned off in the scene and in the skill dialog, so that a continue resumes
		// under manual control.
		this.autoMode = false;
		SetAutoBattle (autoMode);
		skillSelectDialog.SetAutoBattle (autoMode);

		yield return GetJewelNum((j) => {
			jewelcount = j;
		});

		yield return new WaitForSeconds(0.5f);
		if(canContinue)
		{
			// Repeats until the player continues with enough jewels or gives up.
			while(result == res_none)
			{
				var scene = GameObject.Find("SceneBehaviour").GetComponent<BaseScene>();

				var dialog = scene.AddModalWindow<CommonWindow.Dialog>();
				dialog.Make(CommonWindow.Dialog.Kind.YesNo, "Dialog_BattleContinue", string.Empty, string.Empty, "DialogOpen");

				// Shows N/R/SR drops and the jewel count. Below 5 jewels the yes button reads as a
				// purchase.
				dialog.OnStartHook = () =>
					{
					SetText(dialog.GetPanel("Panel").FindChild("DropReward/Box_N/Text_nunber"), blindfull[0].ToString());
					SetText(dialog.GetPanel("Panel").FindChild("DropReward/Box_R/Text_nunber"), blindfull[1].ToString());
					SetText(dialog.GetPanel("Panel").FindChild("DropReward/Box_SR/Text_nunber"), blindfull[2].ToString());

					SetText(dialog.GetPanel("Panel").FindChild("Jewel/TextJewel"), jewelcount.ToString());

					if(jewelcount < 5)
					{
						SetText(dialog.GetPanel("Panel").FindChild("PicArea/RightButton/TextYes"), "ジュエルを\n購入する");
					}
				};
				// Yes means continue. No opens a second dialog whose yes gives up and whose no
				// returns to the first dialog.
				dialog.SetYesEvent(() =>
				                   {
					result = res_do;
				});

				// Giving up also stops high speed.
				dialog.SetNoEvent(() =>
				                  {
					var dialog2 = scene.AddModalWindow<CommonWindow.Dialog>();
					dialog2.Make(CommonWindow.Dialog.Kind.YesNo, "Dialog_BattleContinueAgain", string.Empty, string.Empty, "DialogOpen");

					dialog2.OnStartHook = () =>
						{
						SetText(dialog2.GetPanel("Panel").FindChild("DropReward/Box_N/Text_nunber"), blindfull[0].ToString());
						SetText(dialog2.GetPanel("Panel").FindChild("DropReward/Box_R/Text_nunber"), blindfull[1].ToString());
						SetText(dialog2.GetPanel("Panel").FindChild("DropReward/Box_SR/Text_nunber"), blindfull[2].ToString());

						SetText(dialog2.GetPanel("Panel").FindChild("Jewel/TextJewel"), jewelcount.ToString());
					};
					dialog2.SetYesEvent(() => {
						StopHighSpeed();
						result = res_giveup;
					});
					dialog2.SetNoEvent(() => {
						result = res_retry;
					});

				});

				// ダイアログの応答とジュエル数の取得を待つ
				while(result == res_none || jewelcount == -1)
				{
					yield return null;
				}

				// retry resets the answer and loops, which rebuilds the first dialog.
				if(result == res_retry)
				{
					result = res_none;
					continue;
				}

				// Anything other than continue here is a give-up and leads to the loss flow.
				if(result != res_do) break;
				
				// ジュエルが5個未満ならジュエルを購入しに行く
				if(jewelcount < 5)
				{
					// Too few jewels: the shop opens, and the count is re-read afterwards from the
					// app's free plus paid values.
					var jsw = scene.AddModalWindow<CommonWindow.JewelShopWindow>();
					bool jewelShopShown = false;
					jsw.OnStartHook = () =>
					{
						jsw.Make(()=>
						         {
							jewelShopShown = true;
						});
					};
					while(jewelShopShown == false)
					{
						yield return null;
					}
					jewelcount = MyApplication.Instance.FreeJewel + MyApplication.Instance.PaidJewel;
				}
				
				// Still below 5 after the shop, so the continue dialog is shown again.
				if(jewelcount < 5)
				{
					result = res_none;
					continue;
				}

				// Drops any energy prediction on the gauge before the logic restores the trinary.
				BattleCanvas.EnergyGauge.CancelPredict();
				yield return battleLogic.doContinue();
				
				updateHpGauge(); // ダメージを受けたときにゲージ反映
				// AttackEnd releases the attack-rush wait. A revive during skill selection keeps
				// SkillSelect.
				if(battlePhase != BattlePhase.SkillSelect)
					battlePhase = BattlePhase.AttackEnd;

				// Play resumes only after the restart notice is confirmed.
				var dialog3 = scene.AddModalWindow<CommonWindow.Dialog>();
				dialog3.Make(CommonWindow.Dialog.Kind.Ok, "Dialog_RestartBattle", string.Empty, string.Empty, "DialogOpen");

				var done = false;
				dialog3.SetOkEvent(() => {
					done = true;
				});
				
				while(done == false)
				{
					yield return null;
				}
				
				setupSkillSelectDialog(true);
				Battle3D.StartBattleFinishAnimation(ResultPhaseProduction.Result.Default);
				yield return new WaitForSeconds(0.5f);
				// Clearing the flag lets a later death start this flow again.
				trinaryDead   = false;
				yield break;
			}
		}

		// 死亡
		StartCoroutine(battleLogic.BattleFinished((ex) =>
		{
			errorOccurd(ex);
		}));
		
		// TrinaryDead ends BattleMain and makes OnUpdate run TrinaryDeadAnimation.
		battlePhase = BattlePhase.TrinaryDead;

		// The YouLose banner is downloaded once, and the toggles are hidden when it is first
		// created.
		if(YouLose == null)
		{
			InvisibleSpecialButton ();

			yield return AssetLoader.DownloadOperation<GameObject>("Battle/BattleProduction/WinLose/YouLose", (obj) => {
				YouLose = Instantiate(obj).transform;
				YouLose.SetParent(BattleCanvas.transform.FindChild("Canvas"), false);
			},false, false, 10);

		}

		yield return new WaitForSeconds(0.5f);
		PlaySeTag("result_lose_eff");

		// Fades the trinary out over 5 s divided by SpeedRatio, driven from OnUpdate.
		easingTrinary.Start(EasingPattern.CircularOut, 5.0f/SpeedRatio, 1f, 0f);
		YouLose.gameObject.SetActive(true);
		yield return new WaitForSeconds(1.0f);
		PlayVoiceSysChr("sys_lose", MyApplication.Instance.GetCurrentTrinaryName(99), 1);
		yield return new WaitForSeconds(2.0f);

		yield return new WaitForSeconds(2.0f);

		// Leaves only after the server finish has completed.
		while(!battleLogic.BattleFinishedDone)
		{
			yield return null;
		}

		// Turns off sequential bundle loading before leaving the battle.
		AssetBundleManager.SeqBundleSwitch = false;
		changeSceneLose();
	}

	private void changeSceneLose()
	{
		// Tutorial flag 3 advances to 4 and returns home. Any other loss returns to the story
		// home.
		if(Entity.MenuControlFlags.Get(Entity.MenuControlFlags.Type.tutorial_flag) == 3)
		{
			StopBgmForScript(0.5f);
			MyApplication.Instance.SetTutorialFlag(4, () =>
			                                       {
				ChangeScene(SceneType.Home, 1.0f);
			});
		}
		else
		{
			StopBgmForScript(0.5f);
			ChangeScene(SceneType.HomeStory, 1.0f);
		}
	}

	#region セイシンダマ

	/// <summary>
	/// Path data for one dropped ball. OnUpdate turns each queued entry into one energy point.
	/// </summary>
	class SpiritualBall
	{
		public Vector3 TragetPosition;
		public Vector3 HalfPoint;
		public Easing Easing;
	}

	/// <summary>
	/// 精玉を置く
	/// </summary>
	/// <param name="em">Em.</param>
	void dropSeishindama(EmotionType em)
	{
		// Before tutorial step 2C no balls are queued, so attacks give no energy.
		if(battleLogic.IsTutorialMode() && battleLogic.TutorialProgress<TutorialProgress.Tutorial2C) return;
		
		// Each ball gets its own one-second exponential easing, divided by SpeedRatio.
		Easing ease = new Easing();
		ease.Start(EasingPattern.ExponentialIn, 1.0f/SpeedRatio, 0f, 1.0f);

		const float y = -7.5f;
		const float x1 = 4.0f;
		const float z = 7.0f;

		Vector3 p = new Vector3(x1, y, z);
		SpiritualBall sb;
		// All balls share one target. Only the midpoint differs by emotion, and unknown emotions
		// use the Ki path.
		switch(em)
		{
		default:
		case EmotionType.Ki:   sb = new SpiritualBall{TragetPosition = p,
			                                                HalfPoint = new Vector3(-3.50f, 1, z),
			                                                       Easing = ease}; break;
		case EmotionType.Do:   sb = new SpiritualBall{TragetPosition = p,
			                                                HalfPoint = new Vector3(-2.60f, 0, z),
			                                                       Easing = ease}; break;
		case EmotionType.Ai:   sb = new SpiritualBall{TragetPosition = p,
			                                                HalfPoint = new Vector3( 2.50f, 0, z),
			                                                       Easing = ease}; break;
		case EmotionType.Raku: sb = new SpiritualBall{TragetPosition = p,
			                                                HalfPoint = new Vector3( 3.70f, 1, z),
			                                                       Easing = ease}; break;
		}

		seishindama.Add(sb);
	}

	/// <summary>
	/// アクティブクランスキルの精神の玉を落とす
	/// </summary>
	int dropSeishindama()
	{
		// Drop count = clan energy + energy-stance bonus for this slot + chain buff, then scaled
		// by the percent bonus with truncation. For example, 3 + 2 + 1 = 6 at 150 gives 9, and at
		// 130 gives 7.
		int n = activeClan.Clan.Energy;

		int dropbonus = 100;

		// EffectEnergy skills of the clan add their Param to the percent, which starts at 100.
		battleLogic.activeSkillProc(activeClan, SkillKind.EffectEnergy,
		                                              s => dropbonus += s.Skill.Param);

		if(activeClan == null)
		{
			print("activeClan is null");
		}
		else if(activeClan.Stance == StanceType.Energy)
		{
			// EnergyStanceEffect is indexed by attackPhase, so the same stance yields a different
			// amount in each slot.
			n += battleLogic.Setting.EnergyStanceEffect[attackPhase];
		}

		n += kokoroEnagyBuff;

		n = (n * dropbonus) / 100; // int切り捨て

		return n;
	}

	void dropSeishindama(int n)
	{
		// Queues one ball per unit of n, each with a random emotion from 1 to 4.
		while(n-- != 0)
		{
			dropSeishindama((EmotionType)(UnityEngine.Random.Range(0,4) + 1));
		}
	}

	#endregion

	IEnumerator EnemySkillCheck(Func<Skill, IEnumerator> enemySkill, Action onEnd)
	{
		// During a full attack no enemy skill is processed.
		if(battlePhase == BattlePhase.FullBokko) yield break;
		foreach(var eskill in battleLogic.EnemyAttackSkill)
		{
			if(eskill.Kind != SkillKind.NoSkill)
			{
				// Each enemy skill's presentation is awaited before its effect is applied.
				yield return enemySkill(eskill);
			}

			switch(eskill.Kind)
			{	
			case SkillKind.NoSkill:
			case SkillKind.Debuff:
				break;
			// Binding locks two different random skill slots out of 10.
			case SkillKind.BindSkill:
				{
					SetTrinaryDebuffIcon(eskill, true);
					// スキルロック
					int rnd = UnityEngine.Random.Range(0,10);
					// Turns + 1 absorbs the decrement at the start of the next turn, so the slot
					// stays locked for Turns full turns.
					skillSelectDialog.skillDisabled[rnd] = eskill.Turns + 1; 
					EnableClanSkill(rnd, false);
					int rnd2 = rnd;
					while(rnd2 == rnd){rnd2 = UnityEngine.Random.Range(0,10);}
					skillSelectDialog.skillDisabled[rnd2] = eskill.Turns + 1;
					EnableClanSkill(rnd2, false);
					// 残りターンを計算上+1
					var sk = new ActiveSkillData(eskill, null);
					sk.Life++;
					battleLogic.AddEnemyActiveSkill(sk);
				}
				break;
			case SkillKind.EffectAtk:
				battleLogic.AddEnemyActiveSkill(new ActiveSkillData(eskill, null));
				SetEnemyBuffIcon(eskill, true);
				break;
			// Spends the player's energy by Param and refreshes the gauge.
			case SkillKind.RemoveEnergy:
				battleLogic.UseKokoroEnergy(eskill.Param);
				updateHpGauge();
				break;
			case SkillKind.SealCuran:
				// Seals up to Param clans in a random order, shuffled with Guid keys. Clans
				// already sealed or protected are skipped. The decrement comes after the first
				// seal, so a Param of 0 or less still seals one.
				int[] clanids = new int[]{0,1,2,3,4};
				clanids = clanids.OrderBy(i => Guid.NewGuid()).ToArray();
				int numseal = eskill.Param;
				for(int i=0; i<clanids.Count(); i++)
				{
					var c = clanids[i];
					if(clanDisabled[c] > 0) continue;
					// プロテクト中のクランは封印をはじく
					if(battleLogic.IsPreventSealCuran(c)) continue;

					// goNextTurn decrements before use. Turns 2 keeps the clan sealed through the
					// next turn and frees it at the start of the one after.
					clanDisabled[c] = eskill.Turns;
					if(--numseal<=0) break;
				}
				updateClanSkillButton();
				break;
			// The chain-error image stays until this skill expires in goNextTurn.
			case SkillKind.InvalidChain:
				battleLogic.AddEnemyActiveSkill(new ActiveSkillData(eskill, null));
				Panel_Order.FindChild("Image_ChainError").gameObject.SetActive(true);
				break;
			case SkillKind.EffextHealDown:
				SetTrinaryDebuffIcon(eskill, true);
				battleLogic.AddEnemyActiveSkill(new ActiveSkillData(eskill, null));
				break;
			default:
				battleLogic.AddEnemyActiveSkill(new ActiveSkillData(eskill, null));
				break;
			}
		}

		// onEnd runs after every listed skill has been applied.
		onEnd ();

	}

	void UpdateStanceEffect(int phase, bool allclear)
	{
	}
	
	public void OnFullbokkoAttack()
	{
	}

	void EnableClanSkill(int n, bool show = false)
	{
	}

	IEnumerator goNextTurn()
	{
		// The turn counters advance only while the enemy is alive, since a dead enemy goes to
		// EnemyDead below.
		if(battleLogic.EnemyHp > 0)
		{
			battleLogic.TurnNumber++;
			UpdateStanceEffect(0, true);
			battleLogic.AttackToBossCount++;
			setTurnInfo();
		}
		yield return new WaitForSeconds(1);

		// Lowers every skill lock by one and reports to EnableClanSkill whether the slot is free.
		for(int skillid = 0; skillid<skillSelectDialog.skillDisabled.Count(); skillid++)
		{
			if(skillSelectDialog.skillDisabled[skillid] > 0)
			{
				skillSelectDialog.skillDisabled[skillid]--;
			}
			EnableClanSkill(skillid, skillSelectDialog.skillDisabled[skillid] == 0);
		}
		
		
		// Refreshes the buttons only when a seal actually reaches 0.
		for(int clanid=0; clanid<5; clanid++)
		{
			if(clanDisabled[clanid] > 0)
			{
				if(--clanDisabled[clanid] == 0)
					updateClanSkillButton();
			}
		}

		// On the very first turn attackPhase still holds FirstAttackPhase, so the stance icons are
		// left alone.
		if(attackPhase != FirstAttackPhase)
		{
			foreach(var clan in battleLogic.ClanList)
			{
				clan.ClanButton.StanceIconClear();
			}
		}

		for(int phase = 0; phase < 5;phase++)
		{
			var icons = Panel_Order.FindChild("Image_order_" + (phase + 1));
			icons.FindChild("Attack").gameObject.SetActive(false);
			icons.FindChild("Energy").gameObject.SetActive(false);
			icons.FindChild("Heal").gameObject.SetActive(false);
			icons.FindChild("enemy").gameObject.SetActive(false);
		}
		// Order icons and the stance array are cleared, so the new turn's picks start empty.
		battleLogic.ClearStanceArray();

		// A kill from the last attack rush is handled here: EnemyDead runs, and the turn ends
		// without rolling new stances.
		if(battleLogic.EnemyHp <= 0)
		{
			yield return StartCoroutine(EnemyDead());
			yield break;
		}

		// 効果の切れたスキルのアイコンを消す
		battleLogic.DecrimentActiveSkills((isEnemy, skill) =>
		{
			// isEnemy marks skills owned by the enemy. Player skills targeting the enemy were
			// shown as enemy debuffs, and enemy skills targeting the player as trinary debuffs, so
			// each expiry removes the matching icon.
			if(!isEnemy)
			{
				if(skill.Target == SkillTarget.Enemy) SetEnemyDebuffIcon(skill, false);
				else                                  SetTrinaryBuffIcon(skill, false);
			}
			else
			{
				if(skill.Target == SkillTarget.Myself || skill.Target == SkillTarget.Enemy) SetEnemyBuffIcon(skill, false);
				else                                                                      SetTrinaryDebuffIcon(skill, false);

				if(skill.Kind == SkillKind.InvalidChain)
				{
					Panel_Order.FindChild("Image_ChainError").gameObject.SetActive(false);
				}
			}
		});

		// The first turn, and tutorials up to step 4E, pass true to SetNextTrinary.
		var tutorialmode = battleLogic.IsTutorialMode() && battleLogic.TutorialProgress <= TutorialProgress.Tutorial4E;
		battleLogic.SetNextTrinary(tutorialmode || firstAttack);
		firstAttack = false;
		attackPhase = 0;
		showTrinaryBustUp();
		// The enemy's attack type is drawn before the order panel shows the enemy's slot for this
		// turn.
		battleLogic.LotteryEnemyAttackType();
		yield return StartCoroutine(ShoweEnemySkillAssistSkillAttackOrder(false));

		// クランのアイコンを変更
		yield return StartCoroutine(ChangeClanIcon());
		
		// Tutorial steps 1B and 2A fix the stances to Heal, Heal, Heal, Attack and Energy, so the
		// scripted chain lesson is predictable.
		if(battleLogic.TutorialProgress == TutorialProgress.Tutorial1B||
		   battleLogic.TutorialProgress == TutorialProgress.Tutorial2A)
		{
			// チュートリアル1.5から2.0まではスタンス固定
			battleLogic.ClanList[0].SetStance(StanceType.Heal);
			battleLogic.ClanList[1].SetStance(StanceType.Heal);
			battleLogic.ClanList[2].SetStance(StanceType.Heal);
			battleLogic.ClanList[3].SetStance(StanceType.Attack);
			battleLogic.ClanList[4].SetStance(StanceType.Energy);
			battleLogic.ClanList[0].ShowStanceIcon(true);
			battleLogic.ClanList[1].ShowStanceIcon(true);
			battleLogic.ClanList[2].ShowStanceIcon(true);
			battleLogic.ClanList[3].ShowStanceIcon(true);
			battleLogic.ClanList[4].ShowStanceIcon(true);
		}
		else
		{
			// Otherwise each clan rolls a stance with a 0.15 s gap, or gets Empty when stance
			// chains are off.
			foreach(var clan in battleLogic.ClanList)
			{
				// スタンス選択
				if(EnableStanceChain)
				{
					PlaySeTag("btlui_stanceicon");
					battleLogic.LotteryStance(clan);
					clan.ShowStanceIcon(true);
					yield return new WaitForSeconds(0.15f);
				}
				else
				{
					clan.SetStance(StanceType.Empty);
				}
			}
		}

		// The full-attack tutorial page is shown once per app, recorded in TutorialShown, the
		// first time energy reaches the cost outside a tutorial battle.
		if(battleLogic.KokoroEnergy >= battleLogic.Setting.FullbokkoCost &&
		   !battleLogic.IsTutorialBattle && !MyApplication.Instance.TutorialShown.Contains("BattleTutorial7A"))
		{
		    yield return battleTutorial.Show(TutorialProgress.Tutorial7A.ToString(), 9999);
			MyApplication.Instance.AddTutirialShown("BattleTutorial7A");
		}

		attackQueue.Clear();
	}

	/// <summary>
	/// クランアイコンに変更
	/// </summary>
	IEnumerator ChangeClanIcon()
	{
		int n = 0;
		foreach(var clan in battleLogic.ClanList)
		{
			// Binds clanButtons[n] to ClanList[n] in list order, and fills the skill panel texts
			// and icon from each clan's active skill.
			clan.ClanButton = clanButtons[n].GetComponent<BattleClanButton>();
			clan.ClanButton.SetClan(clan.Clan.Clan);
			clan.Dialog   = clanButtons[n].FindChild("Panel_SKILL_SELECT");
			((Text)clan.Dialog.FindChild("Panel_SKILL_BOTTOM/Panel_SKILL_BOTTOM_Black/Text＿Skill_Name"           ).GetComponent<Text>()).text = clan.Clan.Clan.ActiveSkill.Name;
			((Text)clan.Dialog.FindChild("Panel_SKILL_BOTTOM/Panel_SKILL_BOTTOM_Black/Text_Skill_Description"     ).GetComponent<Text>()).text = clan.Clan.Clan.ActiveSkill.Description;
			((Text)clan.Dialog.FindChild("Panel_SKILL_BOTTOM/Panel_SKILL_BOTTOM_Black/Text_Skill_Cost"           ).GetComponent<Text>()).text = string.Format("{0}",clan.Clan.Clan.ActiveSkill.Cost);
			((Image)clan.Dialog.FindChild("Panel_SKILL_BOTTOM/Panel_SKILL_BOTTOM_Black/Image_Skill_Icon_00"      ).GetComponent<Image>()).sprite = KuranIcon.LoadSkillIcon(clan.Clan.Clan, true);
			n++;

			PlaySeTag("btlui_curanicon");
			yield return new WaitForSeconds(0.1f);
		}
		
		yield return null;
	}

	#region Skill

	/// <summary>
	/// 敵の攻撃順とスキル表示
	/// </summary>
	IEnumerator ShoweEnemySkillAssistSkillAttackOrder(bool effect = true)
	{
		// Shows the "enemy" marker only on the given slot from 0 to 4. The sixth index never
		// touches the panel. A null skill hides the enemy skill panel.
		Action<int, int, Skill> setImage = (n, order, enemySkill) =>
		{
			for(int i=0; i<6; i++)
			{
				if(i < 5)
				{
					Panel_Order.FindChild(string.Format("Image_order_{0}/enemy", i+1)).gameObject.SetActive(i == order);
				}
			}
			if(enemySkill != null)
			{
				Panel_EnemySkill.gameObject.SetActive(true);
				((Text)Panel_EnemySkill.FindChild("Text_SkillName").GetComponent<Text>()).text = enemySkill.Name;
			}
			else
			{
				Panel_EnemySkill.gameObject.SetActive(false);
			}
		};

		// The optional roulette cycles the marker over six steps with growing pauses: 0.10, 0.12,
		// … 0.20 s.
		if(effect)
		{
			for(int i=0; i<6; i++)
			{
				setImage(i % 4, i % 5, null);
				yield return new WaitForSeconds(0.1f + i / 50f);
			}
		}
		// The final state marks EnemyOrder's slot.
		setImage(battleLogic.CurrentTrinaryIndex, battleLogic.EnemyOrder, null);
	}

	#endregion

	void setTurnInfo()
	{
		// Two-digit turn display, for example 7 shows as "07".
		if(BattleCanvas.turnNumber != null)
			BattleCanvas.turnNumber.text = String.Format("{0:00}", battleLogic.TurnNumber);
	}

	/// <summary>
	/// Both properties forward to the BattleTutorial found through battleTutorial.
	/// </summary>
	bool inTutorial {
		get{ return  battleTutorial.inTutorial; }
	}
	public bool EnableTutorial {
		get{ return  battleTutorial.EnableTutorial; }
	}
	public DamageText DamageText{ get; private set;}

	/// <summary>
	/// Both name labels show the current trinary's full name. The first tutorial always shows
	/// "CHIHARU".
	/// </summary>
	void showTrinaryBustUp()
	{
		var name = MyApplication.Instance.GetCharacterObjects()[battleLogic.CurrentTrinaryIndex].Character.Fullname;
		if(battleLogic.IsFirstTutorial())
		{
			// 最初のチュートリアルはチハルのみ生成
			name = "CHIHARU";
		}
		((Text)Panel_TrinaryHP_Energy.FindChild("Text_Name2").GetComponent<Text>()).text = name;
		((Text)Panel_TrinaryHP_Energy.FindChild("Text_Name").GetComponent<Text>()).text = name;

	}

	void setClannSpecialityOrder()
	{
		foreach(var clan in battleLogic.ClanList)
		{
			// A clan is a specialty attacker when its emotion has a positive matchup against the
			// enemy's emotion.
			clan.SpecialtyAttack = BattleLogic3.AttributeCorrectionRatio(clan.Emotion, battleLogic.EnemyEmotion) > 0.0f;
			clan.ClanButton.ShowForteIcon(clan.SpecialtyAttack);
		}
	}

	SerifController serifController;
	void setEnemyEmotion()
	{
	}

	/// <summary>
	/// Called on each entry into skill selection. The order panel is raised without waiting for the
	/// animation.
	/// </summary>
	void setupSkillSelectDialog(bool doinit)
	{
		skillSelectDialog.Show(true);
		SetOrderPanelPosition(true);

		// These callbacks only change battlePhase. The skill and full-attack work runs in
		// BattleMain's loop.
		skillSelectDialog.OnClickUseSkillButton = () => 
		{
			battlePhase = BattlePhase.SkillAttack;
		};

		// Full attack is offered only when energy covers its cost and this is not a tutorial
		// battle.
		skillSelectDialog.FullBokkoButton.interactable = 
			battleLogic.KokoroEnergy >= battleLogic.Setting.FullbokkoCost &&
				!battleLogic.IsTutorialBattle;
		skillSelectDialog.OnClickFullbokkoButton = () => 
		{
			battlePhase = BattlePhase.FullBokko;
		};

		skillSelectDialog.TitleText.text = "スキルを選択してください";

		// The use button starts disabled. The dialog setup below receives the clans and the
		// current energy.
		skillSelectDialog.UseSkillButton.interactable = false;

		skillSelectDialog.Setup(doinit, battleLogic.ClanList, battleLogic.KokoroEnergy);
	}

	/// <summary>
	/// Moves tutorial progress along at turn start. Each matching step is advanced and its page
	/// awaited before the turn continues.
	/// </summary>
	IEnumerator TutorialProc()
	{
		if(battleLogic.TutorialProgress == TutorialProgress.Tutorial1B)
		{
			battleLogic.TutorialProgress = TutorialProgress.Tutorial2A;
			yield return battleTutorial.Show(String.Empty, 9999);
		}

		if(battleLogic.TutorialProgress == TutorialProgress.Tutorial2C)
		{
			// 次のスキル使用可チュートリアル
			battleLogic.TutorialProgress = TutorialProgress.Tutorial3A;
			yield return battleTutorial.Show(String.Empty, 9999);
		}

		if(battleLogic.TutorialProgress == TutorialProgress.Tutorial_Phase2)
		{
			// フル演出
			battleLogic.TutorialProgress = TutorialProgress.Tutorial6A;
			yield return battleTutorial.Show(String.Empty, 9999);
			
			battleLogic.TutorialProgress = TutorialProgress.Tutorial6B;
			yield return battleTutorial.Show(String.Empty, 9999);
		}

		// Step Phase3 only advances to 9A. No page is shown here.
		if(battleLogic.TutorialProgress == TutorialProgress.Tutorial_Phase3)
		{
			// ドロップ演出
			battleLogic.TutorialProgress = TutorialProgress.Tutorial9A;
		}
	}

	IEnumerator BattleProc()
	{
		// 敵の攻撃フェーズ
		if(attackPhase == battleLogic.EnemyOrder)
		{
			// The enemy slot hands three callbacks to the 3D stage: damage calculation, damage
			// display and skill processing.
			yield return Battle3D.EnemyAttack(EnemyAttack, EnemyAttack2, EnemySkillCheck);
			battlePhase = BattlePhase.AttackEnd;
		}
		else
		{
			// A clan slot refreshes the forte icons and the buttons, and shows the trinary.
			setClannSpecialityOrder();
			
			// 準備完了状態
			battleReady = true;
			battlePhase = BattlePhase.AttackSelect;
			if(activeClan != null && activeClan.Dialog != null)
			{
				activeClan.Dialog.gameObject.SetActive(false);
			}
			
			setEnemyEmotion();
			
			Trinary.gameObject.SetActive(true);

			SkillEffect.SetActive(false);

			updateClanSkillButton();

			// キューの先頭に溜まっているトリナリーアタック
			if(attackQueue.Count > 0)
			{
				// Takes the next queued clan. With an empty queue the phase stays AttackSelect.
				var clan = attackQueue[0];
				attackQueue.RemoveAt(0);
				TrinaryAttack(clan);
			}

			// One frame passes before BattleMain starts polling for AttackEnd.
			yield return null;

		}

	}

	void TrinaryDeadAnimation()
	{
		// Applies the eased value as the alpha of the trinary's RawImage.
		if(easingTrinary.Ended == false)
		{
			float value = easingTrinary.UpdateValue(Time.deltaTime);
			((RawImage)Trinary.GetComponent<RawImage>()).color = new Color(1.0f, 1.0f, 1.0f, value);
		}
	}

	/// <summary>
	/// Extra energy per attack this turn from a stance chain. BattleMain resets it, StanceChain
	/// sets it, and dropSeishindama adds it.
	/// </summary>
	int kokoroEnagyBuff = 0;

	#region ChainSet

	/// <summary>
	/// One bit per chain kind reached. When bits 1 to 4 are all set it latches to -1.
	/// </summary>
	int chainflags                        = 0;
	/// <summary>
	/// Attack percent added to each of this turn's clan attacks.
	/// </summary>
	int StanceChainAttackBuff             = 0;


	/// <summary>
	/// スタンスチェインプロック
	/// </summary>
	IEnumerator StanceChainProc(StanceChainType chain, int flag)
	{
		// スタンスチェイン演出前に光らせる
		for(int i=0; i<5; i++)
		{
			// Bit i of flag lights order slot i.
			if((flag & (1<<i)) != 0)
					orderEffect[i].gameObject.SetActive(true);
		}
		// With anything lit, an extra 0.5 s passes before the 0.3 s common pause.
		if(flag != 0) yield return new WaitForSeconds(0.5f);
		yield return new WaitForSeconds(0.3f);

		// The logic counts chains before the chain is played.
		battleLogic.StanceChainCount++;

		yield return StartCoroutine(StanceChain(chain));
		
		// During tutorial step 2A a chain advances through 2B_2 to 2C with two awaited pages.
		if(battleLogic.TutorialProgress == TutorialProgress.Tutorial2A)
		{
			battleLogic.TutorialProgress = TutorialProgress.Tutorial2B_2;
			yield return battleTutorial.Show(String.Empty, 9999); // スタンブバリエーション
			
			battleLogic.TutorialProgress = TutorialProgress.Tutorial2C;
			yield return battleTutorial.Show(String.Empty, 9999);
		}
	}

	/// <summary>
	/// スタンスチェインアニメ
	/// </summary>
	IEnumerator StanceChain(StanceChainType chain)
	{
		// Records the chain kind as a bit. The mask keeps the shift within 0 to 31.
		chainflags |= (1<<((int)BattleLogic3.ToYaku(chain) & 0x1F));
		ItemGetTypes itemget = ItemGetTypes.NoItem;
		ChainEffect.ChainBonusType bonusType = 0;
		ChainEffect.ChainStyle chainStyle;

		// Only this turn's chain decides the buff. kokoroEnagyBuff is not reset here, since
		// BattleMain zeroes it before the chain check.
		StanceChainAttackBuff = 0;
		float heal = 0;
		// Four-of-a-kind chains give the large version and three-of-a-kind the small one. Pair
		// chains give two small bonuses.
		switch(chain)
		{
		case StanceChainType.AAAA://アタックカウンター（スペシャル）
			itemget = ItemGetTypes.ItemgetC1;
			StanceChainAttackBuff = 30;
			chainStyle = ChainEffect.ChainStyle.Chain;
			bonusType = ChainEffect.ChainBonusType.AttackUpL;
			break;
		case StanceChainType.AAA://アタックカウンター（ナイス）
			itemget = ItemGetTypes.ItemgetB1;
			StanceChainAttackBuff = 10;
			chainStyle = ChainEffect.ChainStyle.Chain;
			bonusType = ChainEffect.ChainBonusType.AttackUpS;
			break;
		case StanceChainType.HHHH://ヒールカウンター（スペシャル）
			heal = 15;
			itemget = ItemGetTypes.ItemgetC1;
			chainStyle = ChainEffect.ChainStyle.Chain;
			bonusType = ChainEffect.ChainBonusType.HealUpL;
			break;
		case StanceChainType.HHH://ヒールカウンター（ナイス）
			itemget = ItemGetTypes.ItemgetB1;
			heal = 5;
			chainStyle = ChainEffect.ChainStyle.Chain;
			bonusType = ChainEffect.ChainBonusType.HealUpS;
			break;
		case StanceChainType.SSSS://エナジーカウンター（スペシャル）
			kokoroEnagyBuff = 3;
			itemget = ItemGetTypes.ItemgetC1;
			chainStyle = ChainEffect.ChainStyle.Chain;
			bonusType = ChainEffect.ChainBonusType.EnergyUpL;
			break;
		case StanceChainType.SSS://エナジーカウンター（ナイス）
			itemget = ItemGetTypes.ItemgetB1;
			kokoroEnagyBuff = 1;
			chainStyle = ChainEffect.ChainStyle.Chain;
			bonusType = ChainEffect.ChainBonusType.EnergyUpS;
			break;
		case StanceChainType.AAHH://アタック＆ヒールカウンター
			heal = 5;
			StanceChainAttackBuff = 10;
			chainStyle = ChainEffect.ChainStyle.Pair;
			bonusType = ChainEffect.ChainBonusType.AttackUpS | ChainEffect.ChainBonusType.HealUpS;
			break;
		case StanceChainType.AASS://アタック＆エナジーカウンター
			kokoroEnagyBuff = 1;
			StanceChainAttackBuff = 10;
			chainStyle = ChainEffect.ChainStyle.Pair;
			bonusType = ChainEffect.ChainBonusType.AttackUpS | ChainEffect.ChainBonusType.EnergyUpS;
			break;
		case StanceChainType.SSHH://ヒール＆エナジーカウンター
			heal = 5;
			kokoroEnagyBuff = 1;
			chainStyle = ChainEffect.ChainStyle.Pair;
			bonusType = ChainEffect.ChainBonusType.EnergyUpS | ChainEffect.ChainBonusType.HealUpS;
			break;
		// Any other chain becomes a plain stance bonus, chosen at random: small attack, small
		// energy, or small heal.
		default:
			chainStyle = ChainEffect.ChainStyle.Stance;
			switch(UnityEngine.Random.Range(0,3))
			{
			case 0:
				StanceChainAttackBuff = 10;
				bonusType = ChainEffect.ChainBonusType.AttackUpS;
				break;
			case 1:
				kokoroEnagyBuff = 1;
				bonusType = ChainEffect.ChainBonusType.EnergyUpS;
				break; //エナジーUP（特化なし）
			case 2:
				heal = 5;
				bonusType = ChainEffect.ChainBonusType.HealUpS;
				break; //ヒールUP（特化なし）
			}
			break;
		}

		int raresum = battleLogic.ClanList.Sum(c => c.Clan.Clan.Rarity);

		// An energy bonus grows by one for each clan with rarity above 4.
		if(kokoroEnagyBuff > 0)
		{
			// 精神エナジーの追加計算
			kokoroEnagyBuff += battleLogic.ClanList.Count(c => (int)c.Clan.Clan.Rarity > 4);
		}

		// A heal bonus grows by half the rarity sum. For example, rarities 3, 4, 5, 5 and 2 turn 5
		// into 14.5.
		if(heal > 0)
		{
			// HPの追加計算
			heal += raresum * 0.5f;
		}
		// The 3D chain type follows the bonus type after the cutin.
		yield return ChainEffect.ShowCutin(battleLogic.StanceChainClans,
		                                   chainStyle, 
		                                   bonusType);

		Battle3D.SetChainType (ChainEffect.convertParamType (bonusType));

		// Heal is a percent of max HP. For example, 14.5 with max HP 2000 heals 290.
		if(heal >= 1)
		{
			Heal((int)(heal * battleLogic.BattleTrinaryHpMax * 1f/100f));
		}
		
		// スタンスチェイン達成演出

		if(chainflags != -1 && (chainflags & 0x1e) == 0x1e)
		{
			// The latch keeps the all-chains state from being detected again.
			chainflags = -1;
		}
	}
	#endregion

	#region OnClick

	/// <summary>
	/// 断末魔ボタン
	/// </summary>
	public void OnQteClick()
	{
	}

	/// <summary>
	/// リザルトボタン
	/// </summary>
	public void OnResultClick()
	{
		Debuglogger.Log("BattleSceneBehaviour.OnClick");
		ChangeScene(SceneType.Battleresult, 1.0f);
	}

	/// <summary>
	/// 終了ボタン
	/// </summary>
	public void OnExitClick()
	{
		Debuglogger.Log("BattleSceneBehaviour.OnExitClick");
		ChangeScene(SceneType.HomeStory, 1.0f);
	}
	
	/// <summary>
	/// 各画面フェードインを踏む
	/// </summary>
	/// <param name="previousScene"></param>
	public override void OnFadeIn(SceneType previousScene)
	{
		Debuglogger.Log("BattleSceneBehaviour.OnFadeIn from:"+previousScene.ToString());

	}

	/// <summary>
	/// The direct clan click handlers apply the same guards as onClickClan.
	/// </summary>
	public void OnClan1Click(){if(battleReady && !autoMode)ClickKidoairaku(battleLogic.ClanList[0]);}
	public void OnClan2Click(){if(battleReady && !autoMode)ClickKidoairaku(battleLogic.ClanList[1]);}
	public void OnClan3Click(){if(battleReady && !autoMode)ClickKidoairaku(battleLogic.ClanList[2]);}
	public void OnClan4Click(){if(battleReady && !autoMode)ClickKidoairaku(battleLogic.ClanList[3]);}
	public void OnClan5Click(){if(battleReady && !autoMode)ClickKidoairaku(battleLogic.ClanList[4]);}
	
	public void OnClickAssistSkill()
	{
		// Opens the assist skill dialog only when no tap-to-hide element is open and no tutorial
		// is showing.
		if(HideAtButtonDownList.Count == 0 && !inTutorial)
		{
			var assistdialog = TutorialCanvas.FindChild("AssistSkillDialog");
			((Text)assistdialog.FindChild("Title").GetComponent<Text>()).text = battleLogic.AssistSkill.Name;
			((Text)assistdialog.FindChild("Desc").GetComponent<Text>()).text  = battleLogic.AssistSkill.Description;
			assistdialog.gameObject.SetActive(true);
			HideAtButtonDownList.Add(assistdialog);
			// The counter keeps the next three updates' presses from closing the dialog right
			// away.
			HideAtButtonDownListCounter += 3;
		}
	}

	public void OnClickEnemySkill() 
	{
	}

    /// <summary>回復数表示アニメーション</summary>
	void PlayHealEffect(int heal)
	{
		// Plays the heal number animation from the 3D stage.
		StartCoroutine (Battle3D.ShowHeal (heal));
	}

    /// <summary>命治療</summary>
	void Heal(int power, bool playEffect = false)
	{
		/// 回復量ダウンスキル
		int healdown = 0;
		// Enemy heal-down skills add up into one percent cut. For example, 200 with 30 becomes
		// 140, and cuts of 100 or more leave 0.
		battleLogic.EnemyActiveSkillProc(SkillKind.EffextHealDown,
		                                 s => healdown+=s.Skill.Param);
		if(healdown > 0)
		{
			Debuglogger.Log(String.Format("Heal {0}%ダウン", healdown));
			power = power *(100 - healdown) / 100;
			if(power < 0) power = 0;
		}


		// The effect appears only for a positive amount. The heal is always passed to the logic,
		// and the gauge is refreshed.
		if(power > 0)
		{
			PlayHealEffect(power);
		}
		battleLogic.Heal(power);
		updateHpGauge();
	}
	#endregion

	public void OnKillBoss()
	{
		// Deals the enemy's full current HP through the logic's damage path.
		battleLogic.TakeEnemyDamage(battleLogic.EnemyHp, false);
	}

	public void OnKillMe()
	{
		// Sets trinary HP straight to 0.
		battleLogic.BattleTrinaryHp = 0;
	}

	void onRetire()
	{
		// No retire is possible in a tutorial battle, after a death, after an ending phase, or
		// while the battle menu panel is hidden.
		if(battleLogic.IsTutorialBattle || trinaryDead)
		{
			return;
		}
		
		//---（リタイアできない時）バトルがゲームオーバー以降の行動の場合ダイアログを出さない。
		if(battlePhase == BattlePhase.TrinaryDead || battlePhase == BattlePhase.EnemyDead)
		{
			return;
		}
        //リタイアダイアログボタンが見えてない時は押せないようにする
        if (BattleCanvas.Panel_BattleMenu.gameObject.activeSelf == false)
        {
            return;
        }
        
        var dialog = AddModalWindow<CommonWindow.Dialog>();
        dialog.Make(CommonWindow.Dialog.Kind.YesNo, "Dialog_YesNo", string.Empty, "撤退してよろしいですか？", "DialogOpen");
        // Time stops once the dialog has finished opening. Both answers set the time scale again.
        dialog.OnStartAnimationFinishedHook = () => 
        {
            Time.timeScale = 0f;
        };
				
		// If the battle ended while the dialog was open, it only re-enables input.
		dialog.SetYesEvent(() =>
		                   {
			Time.timeScale = 1f;
			//---（リタイアできない時）バトルがゲームオーバー以降の行動の場合は通信しない。
			if(battlePhase == BattlePhase.TrinaryDead || battlePhase == BattlePhase.EnemyDead)
			{
				battleEnable = true;
				return;
			}
			
			PlaySeTag("btn_gameover");

			//ロゴ表示中ならゲームオーバー演出を行わない
			if (battlePhase == BattlePhase.None || battlePhase == BattlePhase.Opening) {
				// During the logo and opening phases, the loss scene starts directly without the
				// lose sequence.
				changeSceneLose ();
			}
			//ゲームオーバー演出中ならゲームオーバー演出を再度行わない
			else if (trinaryDead == false) {
				// Otherwise HP is set to 0 and the lose flow runs without offering a continue.
				trinaryDead = true;
				battleLogic.BattleTrinaryHp = 0;
				StartCoroutine (TrinaryDead (false));
			}
		});
		dialog.SetNoEvent(() =>
		                  {
			// Restores the saved speed mode, since the dialog set Time.timeScale to 0.
			SetBattleSpeed(highSpeedMode);
			battleEnable = true;
		});
		
		// The battle stays disabled while the dialog is open.
		battleEnable = false;

	}

	/// <summary>
	/// True while the order panel moves. MoveStanceIcon waits for it so the target positions are
	/// final.
	/// </summary>
	bool isMovingOrderPanel = false;
	void SetOrderPanelPosition(bool up)
	{
		StartCoroutine (SetOrderPanelPositionSub (up));
	}


	IEnumerator SetOrderPanelPositionSub(bool up)
	{
		var p = Panel_Order.localPosition;
		float y1 = p.y;
		// Up means y = 75, down y = −260. The panel eases there from its current y over 0.3 s.
		float y2 = up ? 75 : -260;
		var easing = new Easing();
		easing.Start(EasingPattern.CircularOut, 0.3f, 0f, 1f);
		isMovingOrderPanel = true;
		while(easing.Ended == false)
		{
			var progress = easing.UpdateValue(Time.deltaTime);
			p.y = y2 * progress + y1 * (1.0f - progress);
			Panel_Order.localPosition = p;
			yield return null;
		}
		// Snaps to the exact target, since eased progress may end short of 1.
		p.y = y2;
		Panel_Order.localPosition = p;
		isMovingOrderPanel = false;
	}

	void SetClanIconPanelPosition(bool up)
	{
		// Up is the selection layout and down the attack-rush layout, 198 units lower. Down also
		// hides the HP panel's inner "Panel", the order panel and the buff icons.
		Vector3 clanButtonOffset = new Vector3(0.0f, up ? -380.0f : -578.0f, 0f);
		Vector3 clansOffset      = new Vector3(0.0f, up ? -530.0f : -728.0f, 0f);
		
		Panel_TrinaryHP_Energy.FindChild("Panel").gameObject.SetActive(up);
		Panel_TrinaryHP_Energy.localPosition = clanButtonOffset;
		ClanButtons.localPosition = clansOffset;
		Panel_Order.gameObject.SetActive(up);
		
		var BD = this.BattleCanvas.GetComponent<BuffDebuff> ();
		BD.BuffIconRoot.gameObject.SetActive (up);
	}

	public void BattleUIsAllVisible(bool visible)
	{
		Panel_EnemyHP.gameObject.SetActive(visible);
		Panel_TrinaryHP_Energy.gameObject.SetActive(visible);
		Panel_Order.gameObject.SetActive(visible);
		foreach(var clan in clanButtons)
		{
			clan.gameObject.SetActive(visible);
		}
		// The battle menu is only ever hidden here. BattleMain decides when it reappears.
		if(visible == false) BattleCanvas.Panel_BattleMenu.gameObject.SetActive(visible);
		Panel_EnemySkill.gameObject.SetActive(visible);
		TrinaryBustUp.gameObject.SetActive(visible);
	}

	string effectNameToSeName(string efname)
	{
		var tbl = new Dictionary<string, string>()
		{
			{"Damage_01"        , "30_SE_Damage01"},
			{"Arrow_A"          , "31_SE_Arrow01"},
			{"Blow_A"           , "32_SE_Brow_A"},
			{"Blow_B"           , "33_SE_Brow_B"},
			{"BUFF_A"           , "34_SE_Buff_A"},
			{"Cyber_A"          , "35_SE_Cyber_A"},
			{"DEBUFF_A"         , "36_SE_Debuff_A"},
			{"Explosion_A"      , "37_SE_Explosion_A"},
			{"Fang_A"           , "38_SE_Fang_A"},
			{"FlashBomb"        , "39_SE_FlashBomb"},
			{"Gravity_A"        , "40_SE_Gravity"},
			{"GunHIT_A"         , "41_SE_GunHIT_A"},
			{"GunHIT_B"         , "42_SE_GunHIT_B"},
			{"Heal_A"           , "43_SE_Heal_A"},
			{"Laser_A"          , "44_SE_Laser_A"},
			{"Magic_A"          , "45_SE_Magic_A"},
			{"Magic_B"          , "46_SE_Magic_B"},
			{"Magic_C"          , "47_SE_Magic_C"},
			{"Magic_D"          , "48_SE_Magic_D"},
			{"Magic_E"          , "49_SE_Magic_E"},
			{"Magic_F"          , "50_SE_Magic_F"},
			{"Music_A"          , "51_SE_Music_A"},
			{"Poison_A"         , "52_SE_Poison_A"},
			{"Result_Open_Flash＿A", "53_SE_Result_Open_Flash"},
			{"Result_Open_Flash＿B", "53_SE_Result_Open_Flash"},
			{"SwdSlash_A"       , "54_SE_SwdSlash_A"},
			{"Throw_A"          , "55_SE_Throw_A"},
			{"Trample_A"        , "56_SE_Trample_A"},
			{"Whip_A"           , "57_SE_Whip_A"},
		};
		// Unknown effect names log an error and fall back to the Damage_01 sound.
		if(tbl.ContainsKey(efname))
			return tbl[efname];
		
		Debuglogger.LogError(efname+" のSEが登録されていません");
		return tbl["Damage_01"];
	}

	public void OnClickAutoBattle(){
		// Toggles auto mode in the scene and the skill dialog, and saves it to AppData for the
		// next battle.
		autoMode = !autoMode;
		SetAutoBattle (autoMode);
		skillSelectDialog.SetAutoBattle (autoMode);
		AppData.isBattleAutoMode = autoMode;
		PlaySeTag("UrtlaOk");
	}
	
	public void OnClickHighSpeedBattle()
	{
		// Toggles high speed, which sets Time.timeScale to 3 or 1 at once, and saves the choice.
		highSpeedMode = !highSpeedMode;
		SetBattleSpeed(highSpeedMode);
		AppData.isHighSpeedMode = highSpeedMode;
		PlaySeTag("UrtlaOk");
	}

	/// <summary>
	/// バトル途中で切断処理が入っても倍速にさせない
	/// </summary>
	void StopHighSpeed()
	{
		// Forces normal speed without changing the saved AppData setting.
		highSpeedMode = false;
		SetBattleSpeed(highSpeedMode);
	}

	/// <summary>
	/// オートと倍速のスイッチを非表示にする
	/// </summary>
	void InvisibleSpecialButton()
	{
		BattleCanvas.buttonAutoBattleOff.gameObject.SetActive (false);
		BattleCanvas.buttonHighSpeedBattleOff.gameObject.SetActive (false);
	}

	public void OnClickMenuButton()
	{
		// No menu after the battle has ended, or while a menu is already opening.
		if(battlePhase == BattlePhase.TrinaryDead || battlePhase == BattlePhase.EnemyDead)
		{
			return;
		}
		if(battleMenuEnable == false)
		{
			return;
		}
		// Cleared right away so that repeated taps before the delayed action are ignored.
		battleMenuEnable = false;
		PlaySeTag("btn_menu");
		// DelayedExecution receives both the action and a condition on the selection phases.
		DelayedExecution(()=>
		                 {
			if(battleEnable == false) return;
			if(battleLogic.BattleTrinaryHp <= 0 || battleLogic.EnemyHp <= 0) return;
			
			// Inside the action, battle and HP states are checked again before input is disabled
			// and the menu opens.
			battleEnable = false;
			
			// The close callback restores both flags and plays the back sound.
			menu = AddModalWindow<InBattleMenuWindow>(() =>
			                                          {
			}, () => 
			                                          {
				PlaySeTag("btn_back");
				battleEnable = true;
				battleMenuEnable = true;
			});

			menu.OnStartHook = () =>
			{
				menu.Make(battleLogic.LastBattleStage, battleLogic.AssistSkill);
			};
			// Retire goes through onRetire's checks and dialog, then closes the menu.
			menu.OnRetire = () => 
			{
				onRetire();
				menu.Close();
			};
			
		},
		           // 実行条件
		           ()=>battlePhase == BattlePhase.AttackSelect || battlePhase == BattlePhase.SkillSelect
		           );
	}

	IEnumerator ShowTrinaryDamage(int damage, Belririx.Masterdata.Battle.Enemy enemy)
	{
		while(inTutorial)
		{
			yield return null;
		}

		// ダメージ表示
		if(damage <= 0)
		{
			// 無敵などでダメージが0のとき
			battlePhase = BattlePhase.AttackEnd;
			yield break;
		}
		else
		{
			yield return ((EnemyAttackEffect)BattleCanvas.GetComponent<EnemyAttackEffect>()).EnemyAttack(this, damage, enemy);
		}
		
		// HP drops only after the attack effect, and zero damage (for example from Invincible)
		// ends the slot without any effect.
		battleLogic.TakeTrinaryDamage(damage);

		updateHpGauge();

		// The first death disables picks and starts the lose flow. The phase stays unchanged until
		// a continue sets it.
		if(battleLogic.BattleTrinaryHp <= 0 && trinaryDead == false)
		{
			trinaryDead   = true;
			battleReady   = false;
			StartCoroutine(TrinaryDead());
		}
		else
		{
			battlePhase = BattlePhase.AttackEnd;
		}
	}

	/// <summary>
	/// トリナリーの（バフ）バフデバフアイコン表示 by メモリア
	/// </summary>
	void SetTrinaryBuffIcon (Skill skill, bool active)
	{
		// The trinary icon setters pass true to BuffDebuff, and the enemy ones pass false.
		var BD = this.BattleCanvas.GetComponent<BuffDebuff> ();
		if (active) BD.ShowBuffIcon (skill, true);
		else BD.HideBuffIcon (skill, true);
	}
	/// <summary>
	/// トリナリーの（デバフ）バフデバフアイコン表示 by メモリア
	/// </summary>
	void SetTrinaryDebuffIcon (Skill skill, bool active)
	{
		var BD = this.BattleCanvas.GetComponent<BuffDebuff> ();
		if (active) BD.ShowBuffIcon (skill, true);
		else BD.HideBuffIcon (skill, true);
	}
	/// <summary>
	/// 敵のデバフアイコン表示 by メモリア
	/// </summary>
	void SetEnemyDebuffIcon (Skill skill, bool active)
	{
		var BD = this.BattleCanvas.GetComponent<BuffDebuff> ();
		if (active) BD.ShowBuffIcon (skill, false);
		else BD.HideBuffIcon (skill, false);
	}
	/// <summary>
	/// 敵のバフアイコン表示 by メモリア
	/// </summary>
	void SetEnemyBuffIcon (Skill skill, bool active)
	{
		var BD = this.BattleCanvas.GetComponent<BuffDebuff> ();
		if (active) BD.ShowBuffIcon (skill, false);
		else BD.HideBuffIcon (skill, false);
	}

	void EnemyAttack(Action<int> act)
	{
		// During a full attack the damage callback is never invoked.
		if(battlePhase == BattlePhase.FullBokko) return;
		
		// Pipeline: power − defence, a minimum of 1, attack bonuses in percent, random spread,
		// reductions, another minimum of 1, then invincibility. For example, 300 − 120 = 180, then
		// +10% gives 198, and a 25% reduction gives 149 in integer math.
		int damage = battleLogic.EnemyAttackPower;
		
		/// 防御計算
		int defenceAdjust = battleLogic.TrinaryDefence();
		
		// 防御上昇スキル
		int defencebonus = 0;
		battleLogic.activeSkillProc(null, SkillKind.EffectDef,
		                                s => defencebonus+=s.Skill.Param);
		// EffectDef skills raise defence by their summed percent, for example 100 with 20 gives
		// 120.
		defenceAdjust += (defenceAdjust * defencebonus / 100);
		
		// 防御力減算
		damage -= defenceAdjust;
		
		// A defence at or above the attack still lets 1 damage through.
		if(damage < 1) damage = 1;

		int attackbonus = 0;
		// 敵のアタックアップ
		battleLogic.EnemyActiveSkillProc(SkillKind.EffectAtk,
		                                        skill =>attackbonus+=skill.Skill.Param);
		// ダメージダウンスキルは他とは逆
		battleLogic.activeSkillProc(null, SkillKind.EffectAtkDown,
		                                        s => attackbonus-=s.Skill.Param);
		
		// Enemy attack-up skills add and player attack-down skills subtract from the same percent.
		damage = (damage * (100 + attackbonus)/ 100);
		
		//ぶれ
		damage = damage * (95 + UnityEngine.Random.Range(0, 10)) / 100;

		// ダメージ削減
		battleLogic.activeSkillProc(null, SkillKind.DamageReduction,
		                                  s => damage -= (damage * s.Skill.Param / 100));

		// Each reduction skill takes its percent of the current damage in turn, so reductions
		// compound.
		if(damage < 1) damage = 1;

		// 無敵
		battleLogic.activeSkillProc(null, SkillKind.Invincible,
		                                s => damage= 0);

		// Invincible overrides everything with 0, which ShowTrinaryDamage treats as no hit.
		act (damage);
	}
	
	IEnumerator EnemyAttack2(int damage)
	{
		// The damage display runs unawaited. The shake follows after 1.3 s.
		battlePhase = BattlePhase.EnemyAttack;

		// ダメージ表示
		StartCoroutine(ShowTrinaryDamage(damage, battleLogic.CurrentEnemy));
		yield return new WaitForSeconds(1.3f);
		
		// 敵の攻撃を受けた演出
		var shake = LowArea.GetComponent<Animator>();
		shake.Play("shake");

		// チュートリアル１終了
		if(battleLogic.TutorialProgress == TutorialProgress.Tutorial1A)
		{
			yield return new WaitForSeconds(0.5f);
			// The end of tutorial step 1A moves to 1B and turns stance chains on for the rest of
			// the battle.
			battleLogic.TutorialProgress = TutorialProgress.Tutorial1B;
			battleTutorial.ShowTutorial(String.Empty, 9999); // チュートリアル１
			EnableStanceChain = true;
		}

		yield return null;

		updateHpGauge();
	}

	#region clan skill

	bool activateClanSkill(ClanData clan, int row)
	{
		// During tutorial step 0 no skill fires, and activeClan is left unchanged.
		if(battleLogic.TutorialProgress == TutorialProgress.Tutorial0) return false;

		activeClan = clan;
		// A skill fires only when its row is ready and the clan has a skill in that row. Otherwise
		// the selection is cancelled.
		bool ready = clan.SkillReady[row];
		if(ready && clan.ExistActiveSkill(row))
		{
			activeClan.SkillActivate(row);
			activeClan.Dialog.gameObject.SetActive(true);
			DoSkill();
			return true;
		}

		// Cancelling clears activeClan, so DoSkill is not reached for this slot.
		CancelSkill();
		return false;
	}

	public void CancelSkill()
	{
		if(activeClan != null)
		{
			activeClan.Dialog.gameObject.SetActive(false);
			SkillEffect.SetActive(false);
			activeClan = null;
			battleTutorial.Reset();
		}
	}

	public void DoSkill()
	{
		// Without an active clan, control returns to skill selection.
		if(activeClan == null)
		{
			battlePhase = BattlePhase.SkillSelect;
			return;
		}

		// Using a skill during tutorial step 3A advances to 4B and marks the skill tutorial as
		// reached.
		if(battleLogic.TutorialProgress == TutorialProgress.Tutorial3A)
		{
			battleLogic.TutorialProgress = TutorialProgress.Tutorial4B;
			battleLogic.TutorialProgressSkillReady = 1;
		}

		LowArea.FindChild("FullBokkoOk").gameObject.SetActive(false);
		battleTutorial.Reset();
		activeClan.Dialog.gameObject.SetActive(false);
		// ClanSkillActive holds doActivateClanSkill's loop until DoSkill2 finishes.
		battlePhase = BattlePhase.ClanSkillActive;
		StartCoroutine(DoSkill2());
	}

	IEnumerator DoSkill2()
	{
		var bl = battleLogic;
		// The cost is paid before the effect plays, and the gauge shows the reduced energy.
		bl.UseKokoroEnergy(activeClan.ActivatedSkill.Cost);
		updateHpGauge();

		yield return SkillEffect.DoSkillEffect();

		updateClanSkillButton();

		int immdmg = 0;
		// Every activated skill is registered with the logic. Later damage, defence and heal
		// calculations read it back through activeSkillProc.
		battleLogic.AddActiveSkill(new ActiveSkillData(activeClan.ActivatedSkill, activeClan));

		switch(activeClan.ActivatedSkill.Kind)
		{
		case SkillKind.EffectAtk:
		case SkillKind.EffectDef:
		case SkillKind.EffectAgi:
		case SkillKind.EffextHeal:
		case SkillKind.EffectCritical:
		case SkillKind.EffectEnergy:
		case SkillKind.DamageUp:
		case SkillKind.DamageReduction:
		case SkillKind.PreventSealCuran:
		case SkillKind.Invincible:
			SetTrinaryBuffIcon(activeClan.ActivatedSkill, true);
			break;
		case SkillKind.Heal:
			Heal(activeClan.ActivatedSkill.Param);
			break;
		case SkillKind.HealPercent:
			Heal(activeClan.Clan.Heal * activeClan.ActivatedSkill.Param / 100);
			break;
		case SkillKind.StanceChange:
			// Param selects the new stance: Param 0 gives stance value 1.
			activeClan.SetStance((StanceType)(activeClan.ActivatedSkill.Param + 1));
			activeClan.ShowStanceIcon(true);
			break;
		case SkillKind.Debuff:
			// 敵から受けた効果を解除
			battleLogic.EachEnemyActiveSkill(es => SetTrinaryDebuffIcon(es.Skill, false));
			// Debuff removal clears every enemy-applied icon and unlocks all 10 skill slots.
			skillSelectDialog.skillDisabled = Enumerable.Repeat(0, 10).ToArray();
			break;
		case SkillKind.EffectAtkDown:
		case SkillKind.EffectDefDown:
		case SkillKind.EffectAgiDown:
		case SkillKind.EffextHealDown:
			SetEnemyDebuffIcon(activeClan.ActivatedSkill, true);
			break;
		case SkillKind.DirectAttack:
			immdmg += activeClan.ActivatedSkill.Param;
			break;
		case SkillKind.ProportionAttack:
			// Damage as a percent of the enemy's current HP, for example 25 of 3000 gives 750. A
			// result of 0 deals nothing.
			immdmg += battleLogic.EnemyHp * activeClan.ActivatedSkill.Param / 100;
			break;
		default:
			Debuglogger.LogWarning("無効なスキル:" + activeClan.ActivatedSkill.Kind.ToString());
			break;
		}

		// Immediate damage uses the effect path. This sets AttackEnd or starts EnemyDead, and the
		// code below then sets the final phase.
		if(immdmg > 0)
		{
			yield return TakeEnemyDmage(activeClan, immdmg, false, false, 2.0f);
		}

		if(battleLogic.TutorialProgress == TutorialProgress.Tutorial4B)
		{
			battleLogic.TutorialProgress = TutorialProgress.Tutorial4C;
			yield return battleTutorial.Show(String.Empty, 9999);
			battleLogic.TutorialProgress = TutorialProgress.Tutorial4D;
			yield return battleTutorial.Show(String.Empty, 9999);
			battleLogic.TutorialProgress = TutorialProgress.Tutorial4E;
			battleTutorial.ShowTutorial(String.Empty, 9999);
		}

		// At 0 HP the result flow runs here. Otherwise ClanSkillClose releases
		// doActivateClanSkill.
		if(battleLogic.EnemyHp <= 0)
		{
			yield return EnemyDead();
		}
		else
		{
			battlePhase = BattlePhase.ClanSkillClose;
		}
	}

	/// <summary>
	/// スキル使用可チュートリアル
	/// </summary>
	IEnumerator SkillReadyTutorial()
	{
		// Shows the 4A and 4B pages, then steps back to 3A so that DoSkill's 3A check fires when
		// the skill is used.
		if(battleLogic.TutorialProgress == TutorialProgress.Tutorial3A)
		{
			yield return new WaitForSeconds(1.0f);
			battleLogic.TutorialProgress = TutorialProgress.Tutorial4A;
			yield return battleTutorial.Show(String.Empty, 9999);
			battleLogic.TutorialProgress = TutorialProgress.Tutorial4B;
			yield return battleTutorial.Show(String.Empty, 9999);
			battleLogic.TutorialProgress = TutorialProgress.Tutorial3A;
			battleLogic.SkillTutorialReady = true;
		}
	}

	/// <summary>
	/// Each bound button is enabled first and then disabled only when its clan is sealed.
	/// </summary>
	void updateClanSkillButton()
	{
		foreach(var clan in battleLogic.ClanList)
		{
			if(clan.ClanButton != null)
			{
				clan.ClanButton.SetEnable(true);
				clan.ClanButton.SetDisable(clanDisabled[clan.SlotNum] > 0);
			}
		}
	}

	#endregion

	/// <summary>
	/// Gate for clan taps. BattleMain and BattleProc set it when selection opens, and a trinary
	/// death clears it.
	/// </summary>
	bool battleReady               =  false;

	/// <summary>
	/// The open in-battle menu. The back button handler closes it.
	/// </summary>
	InBattleMenuWindow menu;
}
#pragma warning restore 1591
