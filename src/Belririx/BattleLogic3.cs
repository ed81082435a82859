/*
 * Runs one battle run as a shared, lazily created singleton, reached through Instance. Setup
 * resolves battle and stage master data, builds the five clan slots and sets HP, kokoro energy and
 * enemy HP. BattleStart registers the stage with the server and saves a "battleStart" transaction
 * snapshot from getData. checkTransaction reads that snapshot back after an interruption and sets
 * isReplay, so the next Setup restores HP, energy and enemy HP. During play, CheckStanceChain, the
 * damage and energy methods and the skill lists update the counters. BattleFinished turns those
 * counters into perfect-clear flags, posts the result, plays the clear scenario and moves
 * battleStage to the next stage.
 */
using UnityEngine;
using System.Linq;
using Util;
using System;
using System.Collections.Generic;
using Belririx;
using Entity;

namespace belririx
{
	using Masterdata = Belririx.Masterdata;
	using Api = Belririx.Api;
	using String = System.String;

	/// <summary>
	/// Most state is per instance, but Initialized, isBossClear and evpId are static and outlive
	/// any one battle.
	/// </summary>
	public class BattleLogic3
	{
		public const int TutorialBattleId = 910001;
		public const int BattleIdStageChap1_1 = 900111;
		public const int BattleIdStageChap2_1 = 900221;
		public const int SperialBattleHard = 941001;
		public const int DefaultBattleId = BattleIdStageChap1_1;
		
	    /// <summary>
	    /// Set to true by BattleFinished after a boss-stage win; nothing shown here resets it.
	    /// </summary>
	    public static bool isBossClear = false;
	    /// <summary>
	    /// Filled in Setup from the area's SpecialBattleId, or 0 when that id is null.
	    /// </summary>
	    public static int evpId;     //EVP用
		
		public BattleSetting Setting = null;
		public int Stage = 1;
		public TutorialProgress TutorialProgress = TutorialProgress.Finish;
		/// <summary>
		/// The value SetFeverMode(true) copies into feverMode.
		/// </summary>
		public int FeverCount = 4;
		/// <summary>
		/// Sum of the clan list's stats for the current trinary, rebuilt by SetNextTrinary; the
		/// attack, defence and dex formulas read it, so SetNextTrinary must run after Setup has
		/// built ClanList.
		/// </summary>
		BattleTrinaryStatus currentClansStatus = new BattleTrinaryStatus();
		/// <summary>
		/// Once true, Setup and the restore callback skip Initialize; nothing shown sets it back to
		/// false.
		/// </summary>
		public static bool Initialized = false;
		/// <summary>
		/// Five slots read left to right by CheckStanceChain; a null entry counts as an empty slot.
		/// Setup and ClearStanceArray replace the array rather than clearing it.
		/// </summary>
		public ClanData[] StanceArray = new ClanData[5];
		public int TutorialProgressSkillReady = 0;

		// アシストスキル
		public Masterdata.Clan.Skill AssistSkill = null;
		// エネミーオーダー 通常4
		public int EnemyOrder;
		ClanDecks clanDecks = null;
		public int CurrentTrinaryIndex; // 現在使用中の3頭身(0-3)

		/// <summary>
		/// Five ClanData built by createClanList: slots 0-3 come from the deck and slot 4 is the
		/// summon slot.
		/// </summary>
		ClanData[] clanList = null;
		
		// カウンター
		public int AttackToBossCount = 0;
		public int StanceChainCount = 0;
		public int FourStanceChainCount = 0;
		public int KizunaAttackDamage = 0;
		public int MaxEnemyDamage = 0;
		public int BattleClearGp = 0;
		
		// バトル終了時のレスポンス
		public Api.Net.Battle.Finish.Response battleResponse = null;
		public List<Api.Models.Scenario.ListItemObject> NewSenarios = null;

		public int JewelCount = 0;  // 敵から取れるジュエル数	
		public int InitialEventPoint;
		public int TurnNumber = 0; // 現在のターン数
		
		/// <summary>
		/// Can drop below zero; a win is any value &lt;= 0, unless IsEnemyNoDamageMode holds it at
		/// 1.
		/// </summary>
		int enemyHp;

		/// <summary>
		/// Kokoro energy; AddKokoroEnergy and UseKokoroEnergy keep it between 0 and
		/// Setting.KokoroEnergyLimit.
		/// </summary>
		int qtecount;
		int feverMode = 0;
		Api.Models.Friend.FriendPlayerObject friendPlayer;

		/// <summary>
		/// Fetched in Setup only on stage 1 or on a replay, so later stages reuse the first stage's
		/// trinary stats.
		/// </summary>
		BattleTrinaryStatus trinaryStatus;
		
		public Masterdata.Battle.Battle battleData = null;
		public Masterdata.Battle.Stage battleStage = null;
		/// <summary>
		/// Copy of battleStage taken in Setup, so callers still see the stage just fought after
		/// BattleFinished moves battleStage on.
		/// </summary>
		Masterdata.Battle.Stage lastBattleStage = null;

		public Api.Models.Reward.BlindRewardObject[] blindRewards;
		string battleUuid;
		TaggedInt32<Masterdata.Battle.BattleTag> battleId;
		/// <summary>
		/// Set by checkTransaction and consumed once by Setup, which clears it.
		/// </summary>
		bool isReplay;
		bool isRenzoku;
		/// <summary>
		/// Three blind-drop buckets filled by setDrops; Initialize resets them, so the counts add
		/// up across every stage finished in one battle.
		/// </summary>
		int[] drops;
		static BattleLogic3 instance;
		public bool IsTutorialBattle;
		public Api.Models.Player.PlayerObject beforePlayer;
		public Api.Models.Character.CharacterObject[] beforeCharacters;
		public Api.Models.Reward.RewardObject[] Rewards;
		public Api.Models.Reward.RewardObject[] StageRewards;
		public Api.Models.Reward.RewardObject[] StageMissedRewards;
		public bool SkillTutorialReady;
		/// <summary>
		/// Indexed by the PerfectClearType value; an entry of 10 marks a cleared mission, and
		/// BattleFinished adds the whole array to the GP it sends.
		/// </summary>
		public int[] PerfectGP = new int[256];
		public List<HosyuItem> BattleHosyu = new List<HosyuItem>();
		/// <summary>
		/// Per-slot readiness for slots 0-3; Setup sets every entry to 1.0 on the first stage.
		/// </summary>
		float[] clanReady = new float[4];
		List<ActiveSkillData> activeSkills = new List<ActiveSkillData>();
		List<ActiveSkillData> enemyActiveSkills = new List<ActiveSkillData>();
		/// <summary>
		/// Multiplier sent with the start request; 1.0 means no bonus.
		/// </summary>
		float dropBonus = 1f;
		/// <summary>
		/// Percent sent with the finish request; 100 means no bonus.
		/// </summary>
		int eventBonus = 100;
		/// <summary>
		/// Rebuilt by createClanList from each slot's passive skills; activeSkillProc reads it
		/// together with activeSkills.
		/// </summary>
		public List<ActiveSkillData> PassiveSkills = new List<ActiveSkillData>();

		public Api.Models.Friend.FriendPlayerObject FriendPlayer{get{return friendPlayer;}}

		public Masterdata.Battle.Stage LastBattleStage{get{return lastBattleStage;}}

		/// <summary>
		/// Looks up the GameObject named "SceneBehaviour" on every call; when it is absent,
		/// GameObject.Find returns null and the GetComponent call throws.
		/// </summary>
		public T GetSceneBehaviour<T>()
		{
			return GameObject.Find("SceneBehaviour").GetComponent<T>();
		}
		
		public void PlaySeTag(string tagname)
		{
			GetSceneBehaviour<BaseScene>().PlaySeTag(tagname);
		}

		/// <summary>
		/// Creates the instance on first access; every caller then shares the same battle state.
		/// </summary>
		public static BattleLogic3 Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new BattleLogic3();
				}
				return instance;
			}
		}

		/// <summary>
		/// Resets the per-battle counters. Setting battleData to null makes the next StageSteup
		/// look up the battle again and restart from stage 1.
		/// </summary>
		public void Initialize(TaggedInt32<Masterdata.Battle.BattleTag> id, Api.Models.Friend.FriendPlayerObject friend)
		{
			TurnNumber = 0;
			friendPlayer = friend;
			Stage = 1;
			Initialized = true;
			battleData = null;
			AttackToBossCount = 0;
			FourStanceChainCount = 0;
			KizunaAttackDamage = 0;
			StanceChainCount = 0;
			MaxEnemyDamage = 0;
			// Allocates a new zeroed array instead of clearing the old one, so a snapshot that
			// already holds the previous array keeps its values.
			PerfectGP = Enumerable.Repeat(0, 256).ToArray();
			BattleClearGp = 0;
			battleId = id;
			InitialEventPoint = 0;
			BattleHosyu = new List<HosyuItem>();
			IsTutorialBattle = (id.Get() == TutorialBattleId);
			drops = new int[3];
		}

		/// <summary>
		/// Ignores target and always returns null.
		/// </summary>
		public string ScnarioTutorialCheck(Masterdata.Scenario.SceneType target){

			return null;
		}


		/// <summary>
		/// Fills in battleData and battleStage only where they are null, so a later stage chosen by
		/// BattleFinished survives repeated calls.
		/// </summary>
		public void StageSteup()
		{
			CurrentTrinaryIndex = MyApplication.Instance.GetCurrentTrinaryIndex();

			if ( battleData== null)
			{
				// If battleId matches no battle, or matches one whose id is 0, the error is logged
				// and the first battle record is used instead.
				battleData = Masterdata.Battle.Battle.All().FirstOrDefault(s=>s.Id==battleId);
				if ( battleData == null || battleData.Id.Get() == 0 )
				{
                    Debuglogger.LogError(string.Format("該当するバトルがありません。chara:{0} battleId:{1}",CurrentTrinaryIndex,battleId.Get()));
					battleData = Masterdata.Battle.Battle.All()[0];
				}
				// Clearing the stage forces the block below to pick stage 1 of the newly loaded
				// battle.
				battleStage = null;
			}

			if (battleStage==null)
			{
				// First throws when the battle has no stage numbered 1.
				battleStage = Masterdata.Battle.Stage.All().First(s=>s.StageNumber==1 && s.Battle.Id==battleData.Id);
			}
		}

		public void InitializeTutorialProgress()
		{
		}
		
		/// <summary>
		/// Order matters: StageSteup must run before lastBattleStage is copied, and createClanList
		/// must run before the HP sum that reads ClanList.
		/// </summary>
		public void Setup(BattleSetting setting, ClanDecks decks)
		{
			if (!Initialized) {
				Initialize(TaggedInt32<Masterdata.Battle.BattleTag>.Make(BattleIdStageChap1_1), null);
			}

			activeSkills.Clear();
			enemyActiveSkills.Clear();

			clanDecks = decks;
			
			Setting = setting;
			
			StageSteup();
			lastBattleStage = battleStage;

			// Picks tutorial progress. The tutorial battle starts at NotYet. Stage 1 of chapter
			// 1-1 while Tutorial.InProgress() is at most 5 gives Tutorial_Phase2, stage 1 of
			// chapter 2-1 at most 6 gives Tutorial_Phase3, and anything else gives Finish.
			if (battleData.Id.Get() == TutorialBattleId)
			{
				TutorialProgress = TutorialProgress.NotYet;
			}else if(Tutorial.InProgress() <= 5 && battleData.Id.Get() == BattleLogic3.BattleIdStageChap1_1 && battleStage.StageNumber == 1 ){
				TutorialProgress = TutorialProgress.Tutorial_Phase2;
			}else if( Tutorial.InProgress() <= 6 && battleData.Id.Get() == BattleIdStageChap2_1 && battleStage.StageNumber == 1 ){
				TutorialProgress = TutorialProgress.Tutorial_Phase3;
			}else{
				TutorialProgress = TutorialProgress.Finish;
			}

			// Without decks only battle, stage and tutorial progress are set; clans, HP and enemy
			// HP keep their previous values.
			if (decks == null) {
				return;
			}

			Masterdata.Battle.BattleAreaTypeData bd = Masterdata.Battle.BattleAreaTypeData.Get (TaggedInt32<Masterdata.Battle.BattleAreaTypeDataTag>.Make ((int)battleData.Area));
			// The key pads the special battle id to four digits, so 12 reads "event_point_0012". A
			// missing variable counts as "0", and the float parse is truncated, so "3.7" gives 3.
			InitialEventPoint = (int)float.Parse (MyApplication.Instance.GetPlayerVariable("event_point_" + string.Format("{0:0000}",(bd.SpecialBattleId)),"0"));
			Debuglogger.Log ("##############EVP  : " + "event_point_" + string.Format("{0:0000}",(bd.SpecialBattleId)) );
			evpId = (bd.SpecialBattleId != null ? bd.SpecialBattleId.Value : 0);

			// Clears BattleFinished's re-entry guard so the new stage can finish.
			inBattleFinish = false;
			battleResponse = null;
			NewSenarios = null;


			createClanList();

			Stage = battleStage.StageNumber;
			// Runs on a fresh battle or a restore. Energy starts at InitialKokoroEnergy, every
			// slot is ready, and HP max is the trinary HP plus each clan's affinity-adjusted HP.
			// For example, trinary HP 500 plus clan HPs totalling 1500 gives 2000.
			if (battleStage.StageNumber==1 || isReplay)
			{
				qtecount = Setting.InitialKokoroEnergy;
				for (int i = 0 ; i < 4; i++)
				{
					clanReady[i] = 1.0f;
				}
				
				trinaryStatus = ClanDecks.GetTrinaryStatus(CurrentTrinaryIndex);
				BattleTrinaryHpMax = trinaryStatus.Hp+ ClanList.Sum(c=>c.Clan.CalcAffinity(c.Clan.Hp, CurrentTrinaryIndex));
				BattleTrinaryHp = BattleTrinaryHpMax;

				beforePlayer = MyApplication.Instance.GetPlayerObject().Clone();
				// Array.Clone is shallow, so the copied array holds the same character objects.
				beforeCharacters = MyApplication.Instance.GetCharacterObjects().Clone() as Api.Models.Character.CharacterObject[];
			}
			// A restore puts back the saved HP and energy; a saved enemy HP of 0 or less falls
			// back to full HP for the stage.
			if(isReplay)
			{
				BattleTrinaryHp = btldataBackup.nowHp;
				qtecount = btldataBackup.nowEnergy;
				enemyHp = btldataBackup.enemyHp > 0 ? btldataBackup.enemyHp : EnemyHpMax;
				isReplay = false;
			}else{
				enemyHp = EnemyHpMax;
			}


			// Each stage starts with empty stance slots, no fever and a zero boss-attack counter.
			StanceArray = new ClanData[5];
			feverMode = 0;
			AttackToBossCount = 0;
		}
	

		/// <summary>
		/// Below tutorial_flag 10, nothing is restored. Otherwise a saved "battleStart" snapshot
		/// triggers a friend lookup, and its callback restores the battle. Setup later applies the
		/// saved HP, energy and enemy HP, because isReplay stays set.
		/// </summary>
		public System.Collections.IEnumerator checkTransaction()
		{
			if (MenuControlFlags.Get(MenuControlFlags.Type.tutorial_flag ) < 10)
			{
				yield break;
			}
			
			ArrivalMark tr = new ArrivalMark() ;
			string json = tr.checkTransaction("battleStart");
            if (json!=null)
            {
				isReplay = true;
				btldataBackup  = LitJson.JsonMapper.ToObject<battleBackup>(json);

			    var friend = Api.Net.Friend.Search.Post(new Api.Net.Friend.Search.Request( btldataBackup.friend));
				TaggedInt32<Masterdata.Battle.BattleTag> battleId = TaggedInt32<Masterdata.Battle.BattleTag>.Make(btldataBackup.id);
				friend.SetCallback(future => {

						// The restored friend is null when the friend search returned an error.
						if (!Initialized)
							Initialize(battleId,future.Result.IsError ? null : future.Result.Friend);

						StageSteup();

						// Rebuilds the start response from the JSON that getData stored, so the
						// stage uuid and blind rewards match the interrupted run.
						var response = Api.Net.Battle.Start.Response.FromJson(LitJson.JsonMapper.ToObject<Api.Net.Battle.Start.ResponseJson>(btldataBackup.startApiData));
						battleUuid = response.StageUuid;
						blindRewards = response.BlindRewards;
						// Overrides the stage-1 pick from StageSteup with the saved stage number;
						// First throws if that stage is absent.
						battleStage = Masterdata.Battle.Stage.All().First(s => s.StageNumber == btldataBackup.battleStage && s.Battle.Id == battleId);

						CommonWindow.StoryMainView.lastStory = Masterdata.Story.StoryRoot.All().FirstOrDefault(s=>s.Id.Get() == btldataBackup.lastStory);
						CommonWindow.StoryMainView.lastSelectStory = Masterdata.Story.StoryRoot.All().FirstOrDefault(s=>s.Id.Get() == btldataBackup.lastSelectStory);
						CommonWindow.StoryMainView.eventEnable = btldataBackup.eventEnable;
						CommonWindow.StoryMainView.chapterEnable = btldataBackup.chapterEnable;
						CommonWindow.StoryMainView.oldSub = btldataBackup.oldSub;
						// The saved turn is lowered by one, so 5 becomes 4, and 0 stays 0.
						TurnNumber = (btldataBackup.TurnNumber != 0)?btldataBackup.TurnNumber-1:0;
						AttackToBossCount = btldataBackup.AttackToBossCount;
						FourStanceChainCount = btldataBackup.FourStanceChainCount;
						KizunaAttackDamage = btldataBackup.KizunaAttackDamage;
						StanceChainCount = btldataBackup.StanceChainCount;
						MaxEnemyDamage = btldataBackup.maxEnemyDamage;
						BattleClearGp = btldataBackup.BattleClearGp;
						InitialEventPoint = btldataBackup.InitialEventPoint;
						PerfectGP = btldataBackup.PerfectGP;
						BattleHosyu = btldataBackup.BattleHosyu;

						// Tells the battle scene that the restored state is ready.
						Battle3SceneBehaviour.BattleSetupReady = true;

				});
				// Yielding the future's enumerator makes the caller wait for the friend search and
				// its callback.
				yield return friend.GetEnumerator();
			}
		}

		/// <summary>
		/// When a saved transaction exists, the restore path already holds the uuid and rewards, so
		/// no new start is posted.
		/// </summary>
		public System.Collections.IEnumerator BattleStart()
		{
			ArrivalMark tr = new ArrivalMark() ;
			string json = tr.checkTransaction("battleStart");
            if (json!=null)
            {
                yield break;
            }
			// dropBonus must already include passive skills (ActivetePassiveSkills) when this
			// request is built.
			var battleStartF = Api.Net.Battle.Start.Post(new Api.Net.Battle.Start.Request(battleStage,dropBonus));
			foreach (var v in battleStartF)
				yield return v; // wait...

			// On failure an error dialog with code 301 is shown, and battleUuid and blindRewards
			// keep their old values.
			if (battleStartF.HasException || (battleStartF.Result!=null && battleStartF.Result.IsError) )
			{
				BaseScene.GetBaseScene().ShowErrorDialog("ゲームサーバーに接続できません。\n<size=20>(Starting failed.)</size>",301);

				yield break;
			}
			
			battleUuid = battleStartF.Result.StageUuid;
			blindRewards = battleStartF.Result.BlindRewards;
			// Records the snapshot only from tutorial_flag 10 on, the same threshold
			// checkTransaction uses to read it.
			if (MenuControlFlags.Get(MenuControlFlags.Type.tutorial_flag ) >= 10)
				tr.startTransaction("battleStart",LitJson.JsonMapper.ToJson(getData()));
		}

		/// <summary>
		/// Needs blindRewards to be set, because the loop reads it. startApiData takes the shape
		/// that checkTransaction reads back as a start response, and PerfectGP and BattleHosyu are
		/// stored by reference.
		/// </summary>
		public battleBackup getData()
		{
			blindRewordsData bData = new  blindRewordsData();
           foreach (var blindReward in blindRewards)
			{
				bData.blind_rewards.Add(new Dictionary<string, int>(){{"droptable_detail",blindReward.DroptableDetail.Id.Get()}});
			}
			bData.stage_uuid = battleUuid;

			battleBackup btl = new battleBackup();
			btl.id = battleId.Get();
			btl.friend = friendPlayer != null ? friendPlayer.ShortNumber : null;
			btl.startApiData = LitJson.JsonMapper.ToJson(bData);
			btl.battleStage = battleStage.StageNumber;
			btl.nowHp = BattleTrinaryHp;
			btl.nowEnergy = KokoroEnergy;
			btl.enemyHp = enemyHp;
			btl.TurnNumber = TurnNumber;
			btl.AttackToBossCount = AttackToBossCount;
			btl.FourStanceChainCount = FourStanceChainCount;
			btl.KizunaAttackDamage = KizunaAttackDamage;
			btl.StanceChainCount = StanceChainCount;
			btl.maxEnemyDamage = MaxEnemyDamage;
			btl.BattleClearGp = BattleClearGp;
			btl.InitialEventPoint = InitialEventPoint;
			btl.PerfectGP = PerfectGP;
			btl.BattleHosyu = BattleHosyu;
			// Story fields that are null are left at the backup's defaults.
			if ( CommonWindow.StoryMainView.lastStory != null )
				btl.lastStory = CommonWindow.StoryMainView.lastStory.Id.Get();
			if ( CommonWindow.StoryMainView.lastSelectStory != null)
				btl.lastSelectStory = CommonWindow.StoryMainView.lastSelectStory.Id.Get();
			if(CommonWindow.StoryMainView.eventEnable != null)
				btl.eventEnable = CommonWindow.StoryMainView.eventEnable;
			btl.chapterEnable = CommonWindow.StoryMainView.chapterEnable;
			btl.oldSub = CommonWindow.StoryMainView.oldSub;
			return btl;
		}

		public bool IsTutorialMode()
		{
			return TutorialProgress != TutorialProgress.Finish;
		}

		/// <summary>
		/// A stage is the boss stage when its battle has no stage numbered one higher; with stages
		/// 1, 2 and 3, stage 3 qualifies.
		/// </summary>
		public bool IsBossStage()
		{
			if(!Masterdata.Battle.Stage.All().Any(s=>s.Battle.Id == battleStage.Battle.Id &&  s.StageNumber == battleStage.StageNumber+1 ))
				return true;

			return false;
		}
		public bool BattleFinishedDone = false;
		public bool inBattleFinish = false;
		private battleBackup btldataBackup;
		public bool WasBossStage = false;
		/// <summary>
		/// Re-entry is refused while inBattleFinish is true. Callers poll BattleFinishedDone, which
		/// is set only on a loss or at the normal end. Errors go to onError, not a dialog.
		/// </summary>
		public System.Collections.IEnumerator BattleFinished(System.Action<string> onError)
		{
			if (inBattleFinish) {
				Debuglogger.LogError("BattleFinishedは実行中です");
				yield break;
			}

			inBattleFinish = true;
			BattleFinishedDone = false;

			setDrops();

			// Win depends only on enemy HP at the moment of the call.
			bool win = enemyHp <= 0;
			int gp = 0;
			int perfect = 0;
			StorySceneBehaviour.NeedRequestHome = false;

			// GP and perfect flags are computed only for a boss-stage win; otherwise both are sent
			// as 0.
			if(IsBossStage())
			{
    			if (win)
    			{
    				BattleClearGp = battleStage.Battle.GokigenPoint;
					isBossClear = true;

					StorySceneBehaviour.NeedRequestHome = true;

					Tutorial.Instance.BattleClearCheck(battleData.Area);

    			    // Each mission sets one bit: A=1, B=2, C=4, D=8 and E=16. Clearing in 6 turns
    			    // against a limit of 8 and making 3 chains against a requirement of 5 gives
    			    // perfect = 1.
    			    foreach ( var br in Masterdata.Battle.BattleReward.All().Where(br=>br.Stage.Id == battleStage.Id))
    			    {
    			        switch (br.PerfectClear)
    			        {
    			            case Masterdata.Battle.PerfectClearType.PerfectA : // 指定ターン以内にボス撃破
    			                if (TurnNumber <= br.RewardParam)
    			                {
    			                    // Later the scenario tags read PerfectGP at indices 1, 2, 4, 8
    			                    // and 16, so a mission reaches its tag only when its
    			                    // PerfectClearType value equals that index.
    			                    PerfectGP[(int)br.PerfectClear.Value] = 10;
    			                    perfect = perfect | 1;
    			                }
    			            break;
							case Masterdata.Battle.PerfectClearType.PerfectB : // 任意のチェインを指定回数決める
    			                if (StanceChainCount>= br.RewardParam)
    			                {
    			                    PerfectGP[(int)br.PerfectClear.Value] = 10;
    			                    perfect = perfect | 2;
    			                }
    			            break;
							case Masterdata.Battle.PerfectClearType.PerfectC : // 最大ダメージが閾値以上
    			                if (MaxEnemyDamage>= br.RewardParam)
    			                {
    			                    PerfectGP[(int)br.PerfectClear.Value] = 10;
    			                    perfect = perfect | 4;
    			                }
    			            break;
							case Masterdata.Battle.PerfectClearType.PerfectD : // キズナフィニッシュのダメージが閾値以上
    			                if (KizunaAttackDamage>= br.RewardParam)
    			                {
    			                    PerfectGP[(int)br.PerfectClear.Value] = 10;
    			                    perfect = perfect | 8;
    			                }
    			            break;
							case Masterdata.Battle.PerfectClearType.PerfectE : // アタック・ヒール・エナジー４チェインの回数
    			                if (FourStanceChainCount >= br.RewardParam)
    			                {
    			                    PerfectGP[(int)br.PerfectClear.Value] = 10;
    			                    perfect = perfect | 16;
    			                }
    			            break;
    			        }
					}
					// The battle's GokigenPoint plus 10 per cleared mission; 50 with two missions
					// cleared gives 70.
					gp = BattleClearGp + PerfectGP.Sum();
    			}
			}

			var battleFinishF = Api.Net.Battle.Finish.Post(
				new Api.Net.Battle.Finish.Request(battleUuid, win,
				perfect, gp, eventBonus, friendPlayer != null ? friendPlayer.PlayerId : string.Empty,
				MyApplication.Instance.GetCharacterObjects()[CurrentTrinaryIndex].Character
				));
			bool hasError = false;
			// Errors in the callback only set hasError, and the coroutine stops once the future
			// has finished.
			battleFinishF.SetCallback(response=>{
			    if (response.HasException || response.Result.IsError)
			    {
			        onError("ゲームサーバーに接続できません。\n<size=20>(Code:Finishing failed.)</size>");
					hasError = true;
			        return;
			    }
			    battleResponse = response.Result;
			    NewSenarios = response.Result.NewScenarios.Where(s => s.IsNew).ToList();

				// バトル報酬のシナリオ再取得
				Belririx.GameServer.Instance.UpdateScenarioItems(battleFinishF.Result.NewScenarios);
				StoryProgressCheck.Instance.needLoadStory = true;
			});

			// トランザクション終了.
			ArrivalMark tr = new ArrivalMark() ;
			// The saved transaction is cleared before the finish response arrives, whether or not
			// the request then succeeds.
			tr.endTransaction("battleStart");
			foreach (var v in battleFinishF)
				yield return v; // wait...
			
			if ( hasError )
			    yield break;
		
			// IsTutorialBattle is off while SetupDecks(null) runs and is switched back on
			// afterwards.
			if (IsTutorialBattle) 
			{
				IsTutorialBattle = false;

				// データを復元してチュートリアル終了
				var setupDecksF = clanDecks.SetupDecks(null);
				yield return setupDecksF;

				IsTutorialBattle = true;
			}

			// A loss ends here, with no scenario, no player refresh and no stage advance.
			if (!win)
			{
				BattleFinishedDone = true;
				inBattleFinish = false;
			    yield break;
			}
			// バトルクリアした時はシナリオ終了まで待つ

			if (battleStage.ScenarioTag!=null)
			{
				{
					var req = new Api.Net.Scenario.Start.Request(Masterdata.Scenario.Scenario.GetByTag(battleStage.ScenarioTag));
					var scenarioStartF = Api.Net.Scenario.Start.Post(req );
					scenarioStartF.SetCallback(r=>{});
					foreach (var v in scenarioStartF)
						yield return v; // wait...
					if (scenarioStartF.HasException || (scenarioStartF.Result).IsError)
					{
						onError("Battle Scenario Error");
						yield break;
					}
				}
				
				List<Api.Models.Scenario.SelectionObject> tags = new List<Api.Models.Scenario.SelectionObject>();
				if (win)
				{
					tags.Add(new Api.Models.Scenario.SelectionObject(Masterdata.Scenario.SelectionType.Sel,"battle_clear",string.Empty,string.Empty));
				}
				
				if (PerfectGP[1] ==10)
				{
					tags.Add(new Api.Models.Scenario.SelectionObject(Masterdata.Scenario.SelectionType.Sel,"perfect_win_a",string.Empty,string.Empty));
				}
				if (PerfectGP[2] ==10)
				{
					tags.Add(new Api.Models.Scenario.SelectionObject(Masterdata.Scenario.SelectionType.Sel,"perfect_win_b",string.Empty,string.Empty));
				}
				if (PerfectGP[4] ==10)
				{
					tags.Add(new Api.Models.Scenario.SelectionObject(Masterdata.Scenario.SelectionType.Sel,"perfect_win_c",string.Empty,string.Empty));
				}
				if (PerfectGP[8] ==10)
				{
					tags.Add(new Api.Models.Scenario.SelectionObject(Masterdata.Scenario.SelectionType.Sel,"perfect_win_d",string.Empty,string.Empty));
				}
				if (PerfectGP[16] ==10)
				{
					tags.Add(new Api.Models.Scenario.SelectionObject(Masterdata.Scenario.SelectionType.Sel,"perfect_win_e",string.Empty,string.Empty));
				}
				
				// release_chapter is added on every scenario finish reached here.
				tags.Add(new Api.Models.Scenario.SelectionObject(Masterdata.Scenario.SelectionType.Sel,"release_chapter",string.Empty,string.Empty));
				
				var logs = new Api.Models.Scenario.SelectionLogObject[]{};
				var cstate = new Api.Models.Scenario.CostumeObject[]{};
				var scnarioFinishF = Api.Net.Scenario.Finish.Post(new Api.Net.Scenario.Finish.Request(Masterdata.Scenario.Scenario.GetByTag(battleStage.ScenarioTag),tags.ToArray(),cstate,logs) );
				scnarioFinishF.SetCallback(r=>{
				    MyApplication.Instance.UpdateVariables(r.Result.PlayerVariables,r.Result.PlayerCharacterVariables);
					Belririx.GameServer.Instance.UpdateScenarioItems(r.Result.NewItems);
					// Adds to the list that the finish callback created; the new items are marked
					// IsNew.
					NewSenarios.AddRange(r.Result.NewItems.Where(s=>s.IsNew));
				});
				foreach (var v in scnarioFinishF)
					yield return v; // wait...
				if (scnarioFinishF.HasException || scnarioFinishF.Result.IsError) {
					onError("Battle Scenario Finish Error");
					yield break;
				}
				// キャラクタークエストクリア確定
				if (IsBossStage())
				{
					yield return StoryProgressCheck.Instance.UpdateBattleStoryData(GameServer.StoryGroup.Both);
				}
			}
			
			// プレイヤー/キャラクター情報を更新
			yield return Belririx.GameServer.Instance.RetrievePlayerInfoCoroutine(result => {
			    MyApplication.Instance.SetPlayerObject(result.Player);
			    MyApplication.Instance.SetCharacterObjects(result.Characters);
			});

			// Must be read before battleStage is replaced, because IsBossStage checks the current
			// stage.
			WasBossStage = IsBossStage();
			// After the last stage NextStage is null, so IsBattleCompleted becomes true and
			// EnemyHpMax returns 1.
			battleStage = (battleFinishF.Result).NextStage;
			Rewards = battleFinishF.Result.DropRewards;
			StageRewards = battleFinishF.Result.StageRewards;
			StageMissedRewards = battleFinishF.Result.MissedRewards;
			
			// After a non-boss stage the turn count resets and the next stage is started at once,
			// which also saves a new snapshot.
			if (!WasBossStage)
			{
				TurnNumber = 0;
				yield return BattleStart();
			}
			
			BattleFinishedDone = true;
			inBattleFinish = false;			
		}
		
		/// <summary>
		/// Chapter 0 gives [0]; chapters 1-4 give one fixed index, chapter minus one, so 3 gives
		/// [2]; later chapters give 0-3, plus 4 from AppConst.TRYNARY_INCREASE_CHAPTAR on.
		/// </summary>
		public static List<int> AllTrinaries(int chapter)
		{
			var chars = new List<int>();
			if (chapter == 0) { // チュートリアルバトル (カクトラ)
				chars.Add(0);
			}else if(chapter >= 1 && chapter < 5){ //シナリオチャプターバトル
				chars.Add(chapter -1);	// ナニガシ#チャプターでそのキャラで固定
			}else{
				// 初めて(chapter == 5)の通常バトル or ボスバトル
				chars.Add(0);
				chars.Add(1);
				chars.Add(2);
				chars.Add(3);
				if(chapter>=AppConst.TRYNARY_INCREASE_CHAPTAR)
					chars.Add(4);
			}
			return chars;
		}

		/// <summary>
		/// Reads the current trinary again and rebuilds the clan stat sum, so it needs ClanList
		/// from Setup; EnemyOrder goes back to 4.
		/// </summary>
		public void SetNextTrinary(bool first)
		{

			CurrentTrinaryIndex = MyApplication.Instance.GetCurrentTrinaryIndex();

			currentClansStatus.Clear();
			foreach(var x in ClanList){
				currentClansStatus.Add(x.Clan,CurrentTrinaryIndex);
			}

			EnemyOrder = 4;
		}


		/// <summary>
		/// Rolls 0-99 and takes Attack first, then Skill, and gives the rest to Heal. With Attack
		/// 40 and Skill 30, a roll of 25 gives Attack, 55 gives Energy (15 &lt; 30) and 85 gives
		/// Heal.
		/// </summary>
		public void LotteryStance(ClanData clan)
		{
			TaggedInt32<Masterdata.Clan.StanceTypeTag> stanceid = TaggedInt32<Masterdata.Clan.StanceTypeTag>.Make(clan.Clan.Clan.StanceTypeId);
			var def = Masterdata.Clan.StanceType.Get(stanceid);

			var rdm = UnityEngine.Random.Range(0, 100);

			StanceType type = StanceType.Heal;
			rdm -= def.Attack;
			if (rdm < 0)
			{
				type = StanceType.Attack;
			}else if (rdm < def.Skill)
			{
				type = StanceType.Energy;
			}

			clan.SetStance(type);
		}

		/// <summary>
		/// Only 1-3 map to the enemy's values; any other n returns 0.
		/// </summary>
		public int FullBokkoPercent(int n)
		{
			switch (n)
			{
			case 1:
				return battleStage.Enemy.Fullbokko1;
			case 2:
				return battleStage.Enemy.Fullbokko2;
			case 3:
				return battleStage.Enemy.Fullbokko3;
			default:
				return 0;
			}
		}

		public void ClearStanceArray()
		{
			StanceArray = new ClanData[5];
		}
		

		public List<ClanData> StanceChainClans = new List<ClanData>();

		/// <summary>
		/// Scores the five stance slots in order of precedence: 4-chain, 3-chain, two pairs,
		/// empty-gap Buta, three stances, and finally Buta. chainflag sets bit i for each slot i in
		/// the result. StanceChainClans lists the clans that count.
		/// </summary>
		public StanceChainType CheckStanceChain(out int chainflag)
		{
			chainflag = 0;
			StanceChainClans.Clear ();
			var numz = new int[4];
			var stances = new StanceType[5];
			
			// Counts stances by their integer value; empty slots add to index 0, so numz[1..3]
			// count real stances only.
			foreach(var cl in StanceArray)
			{
				if (cl == null)
				{
					numz[0]++;
					continue;
				}

				numz[(int)cl.Stance]++;
			}
			
			for( int j = 0 ; j < 5 ; j++)
			{
				if (StanceArray[j]==null)
				{
					stances[j] = StanceType.Empty;
				}else{
					stances[j] = StanceArray[j].Stance;
				}
			}

			// Finds the first run of equal stances, starting from slot 0.
			var basestance = stances[0];
			if(stances[0] != StanceType.Empty)
				StanceChainClans.Add(StanceArray[0]);
			int chainCount = 1;
			chainflag = 1;
			// A mismatch at slot 1 or 2 starts a new run from that slot; a mismatch at slot 3 or
			// later ends the scan. For S,A,A,A,H the run restarts at slot 1 and reaches 3.
			for (int i = 1 ; i < StanceArray.Count() ; i++)
			{
				if(basestance == stances[i] && basestance != StanceType.Empty){
					StanceChainClans.Add(StanceArray[i]);
					chainflag = chainflag | (1 << (i & 31 ));
					chainCount++;
				}else if(i < 3){
					StanceChainClans.Clear();
					basestance = stances[i];
					if(stances[i] != StanceType.Empty)
						StanceChainClans.Add(StanceArray[i]);
					chainCount = 1;
					chainflag = 2;
				}else{
					break;
				}

			}

			// A 4- or 5-run counts toward mission E. The table is indexed by the base stance's
			// value, with Buta at index 0.
			if (chainCount >= 4)
			{
				FourStanceChainCount++;

				var ts = new [] {StanceChainType.Buta,StanceChainType.AAAA,StanceChainType.SSSS,StanceChainType.HHHH};
				return ts[(int)basestance];

			}
			
			if(chainCount==3){
				var ts = new [] {StanceChainType.Buta,StanceChainType.AAA,StanceChainType.SSS,StanceChainType.HHH};
				return ts[(int)basestance];
			}

			// No run of three; the checks below use fixed slot layouts instead.
			chainflag = 0;

			// Slot masks mark a pair followed by a pair, such as A,A,S,S,_ (bits 0-3). The pair
			// type comes from numz, so it needs exactly two of each stance.
			if ((stances[0] == stances[1] && stances[3] != StanceType.Empty) || (stances[0]== StanceType.Empty && stances[1] == stances[2]))
			{
				if (stances[0] == stances[1] && stances[2] == stances[3])
					chainflag = (1<<0) | (1<<1) | (1<<2) | (1<<3);
				if (stances[0] == stances[1] && stances[3] == stances[4])
					chainflag = (1<<0) | (1<<1) | (1<<3) | (1<<4);
				if (stances[1] == stances[2] && stances[3] == stances[4])
					chainflag = (1<<1) | (1<<2) | (1<<3) | (1<<4);
				StanceChainClans.Clear();
				for (int i = 0 ; i < StanceArray.Count() ; i++)
				{
					if(stances[i] != StanceType.Empty)
						StanceChainClans.Add(StanceArray[i]);
				}

				if (numz[1] == 2 && numz[2] == 2)
					return StanceChainType.AASS;
				if (numz[1] == 2 && numz[3] == 2)
					return StanceChainType.AAHH;
				if (numz[2] == 2 && numz[3] == 2)
					return StanceChainType.SSHH;
				chainflag = 0;
			}

			// An empty slot in the middle, or an empty slot next to a pair, gives Buta.
			if (stances[2] == StanceType.Empty || (stances[1] == StanceType.Empty && (stances[2] == stances[3] || stances[3] == stances[4])) || (stances[3] == StanceType.Empty && (stances[0] == stances[1] || stances[1] == stances[2])))
			{
				StanceChainClans.Clear();
				return StanceChainType.Buta;
			}
			
			// Otherwise the first Attack, Energy and Heal clans are gathered for a three-stance
			// result.
			StanceChainClans.Clear();
			
			var attackClan = StanceArray.FirstOrDefault(c=> c!=null && c.Stance == StanceType.Attack);
			if (attackClan!=null) StanceChainClans.Add(attackClan);
			
			var skillClan = StanceArray.FirstOrDefault(c=>c!=null && c.Stance == StanceType.Energy);
			if (skillClan!=null) StanceChainClans.Add(skillClan);
			
			var healClan = StanceArray.FirstOrDefault(c=>c!=null && c.Stance == StanceType.Heal);
			if (healClan!=null) StanceChainClans.Add(healClan);

			// Marks the first slot where each stance appears.
			var complist = new int[4];
			for( int j = 0 ; j < 5 ; j++)
			{
				if(stances[j] != StanceType.Empty)
				{
					if(complist[(int)stances[j]] == 0){
						chainflag = chainflag | (1 << (j & 31 ));
					}
					complist[(int)stances[j]]++;
				}
			}
			if(stances[0] == stances[1])
				chainflag = 14;

			// Three different stances in slots 0-2 give ASHH; in slots 1-3 they give AASH.
			if (stances[0] != stances[1] && stances[1] != stances[2] && stances[0] != stances[2])
			{
				chainflag = (1<<0) | (1<<1) | (1<<2);
				return StanceChainType.ASHH;
			}
			if (stances[1] != stances[2] && stances[2] != stances[3] && stances[1] != stances[3])
			{
				chainflag = (1<<1) | (1<<3) | (1<<2);
				return StanceChainType.AASH;
			}
			StanceChainClans.Clear();
			chainflag = 0;
			return StanceChainType.Buta;
		}

		/// <summary>
		/// Resets the passive bonuses, fills slots 0-3 from the current trinary's deck in order,
		/// picks a random clan when the deck is short, and fills slot 4 from the friend when there
		/// is one.
		/// </summary>
		void createClanList()
		{
			dropBonus = 1.0f; 
			eventBonus = 100; // イベントボーナス
			
			clanList = new ClanData[5];
			
			PassiveSkills.Clear();
			
			int charaid = MyApplication.Instance.GetCurrentTrinaryIndex();
			var deck = clanDecks.GetDeck(charaid);
			for (int i = 0 ; i < 5 ; i++)
			{
				Api.Models.Clan.ClanObject clan;
				if (i == 4)
				{
					// 召喚枠
					if (friendPlayer != null)
						clan = friendPlayer.SupportClan ?? friendPlayer.Clans[0];
					else
						clan = clanDecks.GetClanList()[0];
				}else do{
						if (i < deck.Count)
						{
							clan = clanDecks.GetClan(deck[i].PlayerClanUniqueId); // 年長チームかランダムで引用
						}else{
							var cl = clanDecks.GetClanList();
							var ran = UnityEngine.Random.Range(0, cl.Count()); // 年少枠はランダムで引用
							clan = cl[ran];
						}
					}while(false);

				    ClanData clandata = new ClanData();
				    clandata.Clan = clan;
				    clandata.SlotNum = i;
				    clanList[i] = clandata;
				    
				    // Each slot's passive skills are collected with their owning clan so that
				    // target matching works.
				    clandata.EachPassiveSkill(ps=>PassiveSkills.Add(new ActiveSkillData(ps,clandata)));
			}
		}
		
		/// <summary>
		/// Recomputes both bonuses from their base values. Two RewardDropUp skills with Param 20
		/// give a dropBonus of 1.4, and EffectEventPoint Param 15 gives an eventBonus of 115. Setup
		/// resets both values through createClanList, so this must run after Setup.
		/// </summary>
		public void ActivetePassiveSkills()
		{
			dropBonus = 1.0f;
			eventBonus = 100;

			foreach (var pskill in PassiveSkills)
			{
				switch (pskill.Skill.Kind)
				{
					case Masterdata.Clan.SkillKind.EffectEventPoint:
						eventBonus += pskill.Skill.Param;
					break;
					
					case Masterdata.Clan.SkillKind.RewardDropUp:
						dropBonus += pskill.Skill.Param / 100.0f;
					break;
				}
			}
			Debuglogger.Log( "パッシブスキルによるイベントボーナス＝" + (eventBonus-100).ToString() );
			Debuglogger.Log( "パッシブスキルによるドロップボーナス＝" + (dropBonus*100f).ToString() );
		}
		
		public ClanData[] ClanList
		{
			get
			{
				return clanList;
			}
		}
		
		
		public int KokoroEnergy
		{
			get { return qtecount;}
		}
		
		/// <summary>
		/// Caps at KokoroEnergyLimit; for example, limit 10, energy 8 and +5 give 10.
		/// </summary>
		public void AddKokoroEnergy(int count)
		{
			qtecount += count;
			if (qtecount > Setting.KokoroEnergyLimit)
				qtecount = Setting.KokoroEnergyLimit;
		}
		
		public void ClearKokoroEnergy()
		{
		  qtecount = 0;
		}
		
		/// <summary>
		/// Floors at 0; for example, energy 2 and using 3 gives 0.
		/// </summary>
		public void UseKokoroEnergy(int n)
		{
			qtecount -= n;
			if (qtecount<0)
				qtecount = 0;
		}
		
		public int BattleTrinaryHp {get;set;}
		
		/// <summary>
		/// No floor is applied; HP can go negative.
		/// </summary>
		public void TakeTrinaryDamage(int dmg)
		{
			BattleTrinaryHp -= dmg;
		}
		
		// 敵HP
		public int EnemyHp
		{
			get { return enemyHp; }
		}

		public int BattleTrinaryHpMax
		{
			get ;set;
		}
		
		/// <summary>
		/// Returns 1 when there is no stage, which keeps the start HP positive after the last
		/// stage.
		/// </summary>
		public int EnemyHpMax
		{
			get
			{
				if (battleStage == null)
					return 1;
				
				return battleStage.Enemy.Hp;
			}
		}

		public bool IsFirstTutorial()
		{
			return IsTutorialMode() && TutorialProgress < TutorialProgress.Phase1_Finish;
		}

		/// <summary>
		/// Depends only on TutorialProgress ordering and the SkillTutorialReady flag, not on
		/// IsTutorialMode.
		/// </summary>
		public bool IsNoSkillPhase()
		{
			return TutorialProgress < TutorialProgress.End2 && !SkillTutorialReady;
		}

		public bool IsEnemyNoDamageMode()
		{
			return IsTutorialMode() && TutorialProgress < TutorialProgress.Phase1_Finish;
		}
		
		/// <summary>
		/// In the early tutorial the enemy stays at 1 HP at least. MaxEnemyDamage records the raw
		/// hit, so 100 damage against 30 HP still records 100.
		/// </summary>
		public void TakeEnemyDamage(int dmg,bool perfectattack = true)
		{
			enemyHp -= dmg;
			
			if (IsEnemyNoDamageMode() && enemyHp < 1)
			{
				enemyHp = 1;
			}
			
			if(perfectattack)
			    MaxEnemyDamage = Mathf.Max(dmg,MaxEnemyDamage);
		}
		
		/// <summary>
		/// A clan's skill flag is set when that skill's cost is no more than the current energy.
		/// </summary>
		public void SetSeisindamaCount()
		{
			foreach (var clan in ClanList)
			{
				clan.SkillReady[0] = (clan.Clan.Clan.ActiveSkill.Cost <= KokoroEnergy);
				clan.SkillReady[1] = (clan.Clan.Clan.PassiveSkill.Cost <= KokoroEnergy);
			}
		}

		/// <summary>
		/// Valid slots are 0-3, the size of clanReady.
		/// </summary>
		public void SetClanReady(int slot,float v)
		{
			clanReady[slot] = v;
		}

		public float ClanReady(int slot)
		{
			return clanReady[slot];
		}

		public int CurrentAreaNumber
		{
			get { return Stage; }
		}

		/// <summary>
		/// Completed requires both a dead enemy and battleStage already set to null by
		/// BattleFinished.
		/// </summary>
		public BattleResultType GetBattleFinish()
		{
			if (enemyHp <= 0)
			{
				return IsBattleCompleted() ? BattleResultType.Completed : BattleResultType.YouWin;
			}
			return BattleResultType.YouLose;
		}

		public bool IsBattleCompleted()
		{
			return battleStage == null;
		}

		public Masterdata.Battle.EmotionType EnemyEmotion
		{
			get
			{
				if (battleStage == null)
					return Masterdata.Battle.EmotionType.Ai;

				return battleStage.Enemy.EmotionType;
			}
		}

		/// <summary>
		/// Caps at BattleTrinaryHpMax, as Heal does.
		/// </summary>
		public void AddHp(int hp)
		{
			BattleTrinaryHp = Math.Min(BattleTrinaryHpMax, BattleTrinaryHp + hp);
		}
		
		// 身体パワー
		public int TrinaryAndAllClanAttackPower()
		{
			return trinaryStatus.Atk + currentClansStatus.Atk;
		}

		public int TrinaryAttackPower(int clanIndex)
		{
			return trinaryStatus.Atk + ClanAttackPower(clanIndex);
		}
		
		// 身体防御
		public int TrinaryDefence()
		{
			// Clan defence is divided by 5 in integer division, so a clan total of 103 adds 20.
			return trinaryStatus.Def + currentClansStatus.Def/5;
		}		

		/// <summary>
		/// A null clan matches every EffectAgi skill. Dex 200 with two +10 skills gives 200 * 120 /
		/// 100 = 240.
		/// </summary>
		public float TrinaryAndClanDex()
		{
			float dex = (float)trinaryStatus.Dex + (float)currentClansStatus.Dex;

			int bonus = 100;
			activeSkillProc(null,Masterdata.Clan.SkillKind.EffectAgi,s=>{
				bonus += s.Skill.Param;
			});
			return dex * bonus / 100.0f;
		}


		// 敵攻撃
		public int EnemyAttackPower
		{
			get
			{
				if(battleStage!=null)
					return battleStage.Enemy.Attack;
				
				return 0;
			}
		}

		public int ClanAttackPower(int clanIndex)
		{
			return BattleTrinaryStatus.CalcAffinity(ClanList[clanIndex].Clan.Clan,ClanList[clanIndex].Clan.Attack,CurrentTrinaryIndex);
		}

		// 敵防御
		public int EnemyDefence
		{
			get
			{
				int defence = battleStage.Enemy.Defense;
				// Each reduction works on the already lowered value in integers, so 1000 with two
				// 20% skills gives 800, then 640. The skills come from the player's active and
				// passive lists.
				activeSkillProc(null,Masterdata.Clan.SkillKind.EffectDefDown,s=>{
					defence -= (defence * s.Skill.Param)/100;
				});
				return defence;
			}
		}
		
		
		// 敵ドキドキ値
		public int EnemyDex
		{
			get
			{
				int dex = battleStage.Enemy.Dex;
				// Reductions compound the same way as EnemyDefence.
				activeSkillProc(null,Masterdata.Clan.SkillKind.EffectAgiDown,s=>{
					dex -= (dex*s.Skill.Param)/100;
				});
				return dex;
			}
		}

		public Masterdata.Battle.Enemy CurrentEnemy
		{
			get
			{
				return battleStage.Enemy;
			}
		}
		
		public int FeverMode
		{
			set { feverMode = value; }
			get { return feverMode; }
		}
		
		/// <summary>
		/// Fever stores FeverCount when on and 0 when off.
		/// </summary>
		public void SetFeverMode(bool on = true)
		{
			feverMode = on ? FeverCount : 0;
		}
		
		/// <summary>
		/// Returns a percent adjustment: +100 when myAttr is strong against the enemy and -50 when
		/// weak. Do beats Ki, Ai beats Do, Raku beats Ai and Ki beats Raku; other pairs give 0.
		/// </summary>
		public static float AttributeCorrectionRatio(Masterdata.Battle.EmotionType myAttr, Masterdata.Battle.EmotionType enemyEmotion)
		{
			switch (enemyEmotion)
			{
				case Masterdata.Battle.EmotionType.Ki:
				{
					if (myAttr == Masterdata.Battle.EmotionType.Raku)
						return -50f;
					else if (myAttr == Masterdata.Battle.EmotionType.Do)
						return 100f;
				}
				break;
				case Masterdata.Battle.EmotionType.Do:
				{
					if (myAttr == Masterdata.Battle.EmotionType.Ki)
						return -50f;
					else if (myAttr == Masterdata.Battle.EmotionType.Ai)
						return 100f;
				}
				break;
				case Masterdata.Battle.EmotionType.Ai:
				{
					if (myAttr == Masterdata.Battle.EmotionType.Do)
						return -50f;
					else if (myAttr == Masterdata.Battle.EmotionType.Raku)
						return 100f;
				}
				break;
				case Masterdata.Battle.EmotionType.Raku:
				{
					if (myAttr == Masterdata.Battle.EmotionType.Ai)
						return -50f;
					else if (myAttr == Masterdata.Battle.EmotionType.Ki)
						return 100f;
				}
				break;
			}
			return 0f;
		}


		public List<Masterdata.Clan.Skill> EnemyAttackSkill = new List<Masterdata.Clan.Skill>();
		
		/// <summary>
		/// A timing above 100 encodes first turn * 100 + interval: 305 fires on turns 3, 8, 13 and
		/// so on, and an interval of 0 counts as 1. A timing of 100 or less fires every timing
		/// turns, including turn 0; 0 disables the skill. Skills with id 0 are skipped.
		/// </summary>
		public void LotteryEnemyAttackType()
		{
			EnemyAttackSkill.Clear();

			var timing = new int[]{battleStage.Enemy.Timing1,battleStage.Enemy.Timing2,battleStage.Enemy.Timing3,battleStage.Enemy.Timing4};
			var skills = new Masterdata.Clan.Skill[]{battleStage.Enemy.Skill1,battleStage.Enemy.Skill2,battleStage.Enemy.Skill3,battleStage.Enemy.Skill4};
			for(int i = 0;i < 4 ;++i)
			{
				if (skills[i].Id.Get() == 0)
					continue;

				int tr = timing[i];
				if(tr > 100)
				{
					int pt = tr / 100;
					int interval = tr % 100;
					
					if ( TurnNumber == pt)
					{
						EnemyAttackSkill.Add(skills[i]);
					}else if (TurnNumber > pt) {
						if (interval == 0)
							interval = 1;
						if ((TurnNumber - pt) % interval == 0)
						{
							EnemyAttackSkill.Add(skills[i]);
						}
					}
				} else {
					if (tr == 0) continue;
					if (TurnNumber % tr == 0)
						EnemyAttackSkill.Add(skills[i]);
				}
			}
		}

		public string GetBgm()
		{
			return battleStage.BgmName;
		}

		/// <summary>
		/// Stage 1 uses the first-stage power; every other stage uses the boss power.
		/// </summary>
		public int SpecialAttackPower
		{
			get {
                switch (Stage)
					{
					case 1:
						return Setting.SpecialAttackZako1;
					default:
						return Setting.SpecialAttackBoss;
					};
			}
		}

		public void Heal(int power)
		{
			BattleTrinaryHp = Math.Min(BattleTrinaryHp +power, BattleTrinaryHpMax);
		}

		/// <summary>
		/// Groups chain types into ranks; any type not listed, such as Buta, falls to Buta.
		/// </summary>
		public static StanceChainYaku ToYaku(StanceChainType t)
		{
			switch(t)
			{
			case StanceChainType.AAHH:
			case StanceChainType.AASS:
			case StanceChainType.SSHH:
				return  StanceChainYaku.TowPair;
			case StanceChainType.AASH:
			case StanceChainType.ASHH:
			case StanceChainType.ASSH:
				return StanceChainYaku.ThreeStance;
				
			case StanceChainType.AAA:
			case StanceChainType.HHH:
			case StanceChainType.SSS:
				return StanceChainYaku.ThreeCard;
				
			case StanceChainType.AAAA:
			case StanceChainType.HHHH:
			case StanceChainType.SSSS:
				return StanceChainYaku.ForeCard;
			}
			return StanceChainYaku.Buta;
		}

		/// <summary>
		/// HP and energy are restored before the server call, so a failed request still leaves them
		/// restored. After a success the transaction is saved again with the continued state.
		/// </summary>
		public System.Collections.IEnumerator doContinue()
		{
		    BattleTrinaryHp = BattleTrinaryHpMax;
		    qtecount = Math.Min(Setting.KokoroEnergyLimit,qtecount + Setting.FullbokkoCost); 

		    var battleContinueF = Api.Net.Battle.Continue.Post(new Api.Net.Battle.Continue.Request(battleUuid));
		    foreach (var v in battleContinueF)
		        yield return v; // wait...
		    // Only an exception is treated as a failure; it shows a dialog with code 302.
		    if (battleContinueF.HasException)
		    {
		        BaseScene.GetBaseScene().ShowErrorDialog("ゲームサーバーに接続できません。\n<size=20>(Continue failed.)</size>",302);
		        yield break;
		    }

			ArrivalMark tr = new ArrivalMark() ;
			tr.endTransaction("battleStart" );
			tr.startTransaction("battleStart",LitJson.JsonMapper.ToJson(getData()));

		}

		public ClanDecks ClanDecks { 
			get{
				return clanDecks;
			}
		}

		/// <summary>
		/// Waits for the enemy picture load, then fills the loading panel with the current enemy's
		/// image, name, info text and boss icon. onEnd runs even when the panel is not found.
		/// </summary>
		public System.Collections.IEnumerator SetupLoadingPanel(Action onEnd = null)
		{
			while(BattleStartCheck.isEnemyPicLoading)
			{
				yield return null;
			}
			var bl = this;
			var go = GameObject.Find("ScreenFadeManager");
			if(go != null)
			{
				var panel = go.transform.FindChild("Panel/BattleLoadingCanvas/BattleLoading");
				if(panel != null)
				{
					var enemy = Instance.CurrentEnemy;
					var clanid = TaggedInt32<Masterdata.Clan.ClanTag>.Make(enemy.IconId);
					var infotext = FlavorText.Get(clanid).enemy_info[0];
					if(String.IsNullOrEmpty(infotext))
					{
						// A missing enemy description is replaced with a placeholder that contains
						// the clan id.
						infotext = "敵紹介文:"+clanid.Get()+"が未定義です";
					}
					yield return KuranIcon.LoadClanImage(Masterdata.Clan.Clan.Get(clanid),(Sprite sprite) => {
						panel.FindChild("CuranPic").GetComponent<UnityEngine.UI.Image>().sprite = sprite;
						PlaySeTag("btlsetup_impact");
					});
					panel.FindChild("EnemyNameText").GetComponent<UnityEngine.UI.Text>().text = FlavorText.Get(clanid).name[0];
					panel.FindChild("InfoText").GetComponent<UnityEngine.UI.Text>().text = infotext;
					panel.FindChild("BossIcon").gameObject.SetActive(bl.IsBossStage());
					panel.FindChild("Loading").gameObject.SetActive(true);
					panel.FindChild("TapStart").gameObject.SetActive(false);
				}
			}
			if(onEnd!=null)
				onEnd();
		}

		/// <summary>
		/// Sorts blind rewards by weight: at most 5 goes to drops[2], at most 10 to drops[1], and
		/// heavier rewards to drops[0]. Weights 3, 8 and 50 add one to each bucket.
		/// </summary>
		private void setDrops()
		{
			foreach (var bd in blindRewards)
			{
				if ( bd.DroptableDetail.Weight <= 5 )
				{
					drops[2]++;
				}else if(bd.DroptableDetail.Weight <= 10 ){
					drops[1]++;
				}else{
					drops[0]++;
				}
			}
		}

		public int[] GetBlindDropCounts()
		{
			return drops;
		}

		/// <summary>
		/// Returns either a format string whose {0} takes the mission's RewardParam or a short
		/// label; types missing from the table return null.
		/// </summary>
		public static string MissionName(Masterdata.Battle.PerfectClearType type, bool shortname = false)
		{
			var dict  = new Dictionary<Masterdata.Battle.PerfectClearType,string>() {
				{ Masterdata.Battle.PerfectClearType.PerfectA,"ボスを{0}ターン以内に倒す"},
				{ Masterdata.Battle.PerfectClearType.PerfectB,"任意のチェインを{0}回発動させる"},
				{ Masterdata.Battle.PerfectClearType.PerfectC,"1発のダメージ値が{0}以上になる"},
				{ Masterdata.Battle.PerfectClearType.PerfectD,"キズナフィニッシュのダメージが {0}以上になる"},
				{ Masterdata.Battle.PerfectClearType.PerfectE,"アタック/ヒール/エナジーいずれかの4チェインを{0}回成立させる"}
				,{ Masterdata.Battle.PerfectClearType.PerfectF,"未使用{0}"}
			};
			var dict2  = new Dictionary<Masterdata.Battle.PerfectClearType,string>() {
				{ Masterdata.Battle.PerfectClearType.PerfectA,"スピード撃破ボーナス"},
				{ Masterdata.Battle.PerfectClearType.PerfectB,"チェインボーナス"},
				{ Masterdata.Battle.PerfectClearType.PerfectC,"ハードパンチャー"},
				{ Masterdata.Battle.PerfectClearType.PerfectD,"キズナダメージボーナス"},
				{ Masterdata.Battle.PerfectClearType.PerfectE,"チェインマスタリーボーナス"}
				,{ Masterdata.Battle.PerfectClearType.PerfectF,"未使用"}
			};
			if(dict.ContainsKey(type))
				return shortname ?  dict2[type] : dict[type];
			return null;
		}
		
		public bool IsActiveEnemySkill(Masterdata.Clan.SkillKind kind)
		{
			return enemyActiveSkills.Any(s=>s.Skill.Kind==kind);
		}
		
		public void AddActiveSkill(ActiveSkillData actskill)
		{
			activeSkills.Add(actskill);
		}
		
		public void AddEnemyActiveSkill(ActiveSkillData actskill)
		{
			enemyActiveSkills.Add(actskill);
		}
		
		/// <summary>
		/// True when any active PreventSealCuran skill with an owning clan targets All or this
		/// slot.
		/// </summary>
		public bool IsPreventSealCuran(int slot)
		{
			return activeSkills.Any( sk => 
				sk.Skill.Kind == Masterdata.Clan.SkillKind.PreventSealCuran
				&& ( sk.Clan != null  && ( sk.Skill.Target == Masterdata.Clan.SkillTarget.All || sk.Clan.SlotNum == slot ) ) );
		}
		
		/// <summary>
		/// Player skills are counted down first, then enemy skills, and each expiry calls act with
		/// isEnemy set.
		/// </summary>
		public void DecrimentActiveSkills(Action<bool,Masterdata.Clan.Skill> act)
		{
			decrimentActiveSkills(activeSkills,false,act);
			decrimentActiveSkills(enemyActiveSkills,true,act);
		}

		void decrimentActiveSkills(List<ActiveSkillData> skills,bool isEnemy,Action<bool,Masterdata.Clan.Skill> act)
		{
			// The index moves forward only when nothing is removed, because RemoveAt shifts the
			// next entry into place.
			for(int i = 0 ; i < skills.Count ; )
			{
				if( (--skills[i].Life) <= 0)
				{
					var skill = skills[i].Skill;
					var kind = skills[i].Skill.Kind;
					var clan = skills[i].Clan;
					
					skills.RemoveAt(i);
					act(isEnemy,skill);
					
					// The guard icon is hidden only when no other skill of the same kind remains
					// in this list.
					if (skills.Any(s=>s.Skill.Kind == kind ) == false)
					{
						if (kind == Masterdata.Clan.SkillKind.PreventSealCuran)
							clan.ShowGuardIcon(false);
					}
				}else{
					i++;	
				}
			}
		}

		public void EnemyActiveSkillProc(Masterdata.Clan.SkillKind kind,Action<ActiveSkillData> proc)
		{
			foreach( var data in enemyActiveSkills.Where(s=>s.Skill.Kind == kind))
			{
				proc(data);
			}
		}

		public void EachEnemyActiveSkill(Action<ActiveSkillData> proc)
		{
			enemyActiveSkills.ForEach(proc);
		}
		
		/// <summary>
		/// Applies f to every matching active and passive skill of this kind, and returns whether
		/// any matched.
		/// </summary>
		public bool activeSkillProc(ClanData clan, Masterdata.Clan.SkillKind kind , Action<ActiveSkillData> f)
		{
			var ret = false;
			foreach( var actData in activeSkills.Where(s=>s.Skill.Kind == kind))
			{
				if (isMatchTarget(clan,actData))
				{
					f(actData);
					ret = true;
				}
			}
			
			foreach( var pasData in PassiveSkills.Where(s=>s.Skill.Kind == kind))
			{
				if (isMatchTarget(clan,pasData))
				{
					f(pasData);
					ret = true;
				}
			}
			return ret;
		}
		
		/// <summary>
		/// A null clan matches every target. Myself compares unique ids, and the Limited targets
		/// compare the clan's element. Any other target throws.
		/// </summary>
		bool isMatchTarget(ClanData clan,ActiveSkillData s)
		{
			if (clan == null)
				return true;

			switch(s.Skill.Target)
			{
				case Masterdata.Clan.SkillTarget.All  : return true;
				case Masterdata.Clan.SkillTarget.Enemy : return true;
				case Masterdata.Clan.SkillTarget.Myself : return clan.Clan.UniqueId == s.Clan.Clan.UniqueId;
				case Masterdata.Clan.SkillTarget.LimitedKi : return clan.Clan.Clan.Element == Masterdata.Clan.Element.Ki ;
				case Masterdata.Clan.SkillTarget.LimitedDo : return clan.Clan.Clan.Element == Masterdata.Clan.Element.Do ;
				case Masterdata.Clan.SkillTarget.LimitedAi : return clan.Clan.Clan.Element == Masterdata.Clan.Element.Ai ;
				case Masterdata.Clan.SkillTarget.LimitedRaku : return clan.Clan.Clan.Element == Masterdata.Clan.Element.Raku ;
			}
			throw new Exception("Invalid targettype:" + s.Skill.Target.ToString());			
		}

	}
}
