using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Belririx;
using Belririx.Masterdata.Clan;
using Belririx.Api.Models.Clan;
using Belririx.Api.Net.Clan;
using Belririx.Api.Models.Item;
using Belririx.Api.Net.Home;


namespace CommonWindow
{
	/// <summary>
	/// Paths given to FindChild are relative either to the "Panel" panel or to rootMenu, so
	/// renaming objects in the prefab hierarchy breaks lookups here at run time rather than at
	/// compile time.
	/// </summary>
	public class ClanStrengthningWindow : UI.Window {

		/// <summary>
		/// Source of the player's clans; it must be assigned before the player selects anything
		/// because every selection window receives it, and both result handlers replace its
		/// contents with the clan list returned by the server.
		/// </summary>
		public ClanDecks clanDecks;
		/// <summary>
		/// Must be set before OnStart: true activates Curan_Strengthning and false activates
		/// Curan_Evolution. This class only reads it, and most drawing methods branch on it, so
		/// changing it after OnStart would mix the two layouts.
		/// </summary>
		public bool isStrengthing = true;
		/// <summary>
		/// Overwritten in OnStart from the application's option data; its EnableAlertRankOver and
		/// EnableAlertLevelOver flags decide whether CheckStrengthing asks for confirmation.
		/// </summary>
		public Entity.Option option;

		/// <summary>
		/// Resolved in OnStart and used by PlayVoice and AddModalWindow.
		/// </summary>
		BaseScene baseScene;
		/// <summary>
		/// Root of the active mode's menu; rootName is the matching path segment used to find its
		/// back button.
		/// </summary>
		Transform rootMenu;
		string rootName;		// e.g. Curan_Strengthning

		/// <summary>
		/// Template icon for the target; OnStart clones its GameObject six times to make the seed
		/// slots, so the seeds start with the same look.
		/// </summary>
		Transform TargetClan;
		KuranIcon TargetClanIcon;
		/// <summary>
		/// Clans already in use for the current composition, the target first and then the seeds.
		/// OnClickTargetClan hands this list object to the selection window, OnClickSeedClan
		/// rebuilds it from the window's result, and both result coroutines clear it.
		/// </summary>
		List<ClanObject> selected = new List<ClanObject>();
		/// <summary>
		/// Parallel to slotClans: index i of each array describes the same slot. There are exactly
		/// six slots, and a null slotClans entry means an empty slot.
		/// </summary>
		KuranIcon[] seedClanIcons = new KuranIcon[6];
		ClanObject[] slotClans = new ClanObject[6];

		/// <summary>
		/// Used by OnUpdate, SkipAnimation, StartExpGage and DrawStrengthningResult for the level
		/// text and the experience bar.
		/// </summary>
		Transform strengthningResult;	// 強化結果のルート
		/// <summary>
		/// Tutorial stage read by TutoriakHook: 0 at start, 1 once target selection has opened, 2
		/// once seeds exist (or, in evolution, once an evolvable target is chosen), 3 after a
		/// strengthening result has closed.
		/// </summary>
		int listShown = 0;
		/// <summary>
		/// Set by SkipAnimation so that OnUpdate does not start the gauge once the result panel
		/// appears; CloseBalloon resets it.
		/// </summary>
		bool isSkip = false;
		Action rootBackButton = null;  // クランの強化進化待ちなどで使われる場合があるので、メンバ変数として持つ。
		/// <summary>
		/// Non-null while the story notice is on screen; DoEvolution keeps running until
		/// OnCloseNewStory clears it.
		/// </summary>
		NewStoryNotice newStoryNotice;

		/// <summary>
		/// True while a result cut-in is playing. The server callbacks set it, and OnUpdate,
		/// SkipAnimation or the balloon handlers clear it.
		/// </summary>
		bool moving = false;
		/// <summary>
		/// True while expGageAnimation drives the bar width; OnUpdate only applies the easing while
		/// this is set.
		/// </summary>
		bool gageMove = false;

		/// <summary>
		/// Clan being strengthened or evolved; null means none is chosen. After a successful
		/// request it is replaced by the clan object returned by the server.
		/// </summary>
		ClanObject targetClanObject;
		ClanObject preEvolvedClan;		// 進化演出用
		ClanObject preStrengthningClan; // 強化演出用

		/// <summary>
		/// Child names of the rarity panels in rarity order, so rarity r maps to index r - 1.
		/// </summary>
		List<string> rarityKind = new List<string> { "N","HN","R","SR","SSR","UR" };

		bool targetClanLevelMax;	// targetClanがMAXレベルか
		/// <summary>
		/// Only the evolution branches of updateStatus assign this. It is true when the target is
		/// at max level and every required item is owned in sufficient quantity, and it gates both
		/// the confirm button and DoEvolution. In strengthening mode it keeps its default of false.
		/// </summary>
		bool canEvolate;

		/// <summary>
		/// Re-entry guards so that a second tap while a request is in flight starts no second
		/// request.
		/// </summary>
		bool doStrengthing = false;
		bool doEvolution = false;
		/// <summary>
		/// Voice chosen by the result handlers as "Curan" plus a flavor entry. Each place that
		/// plays it sets it to null afterwards, so the voice is heard at most once per result.
		/// </summary>
		String voiceFile = null;
		/// <summary>
		/// Target as it was before the compose request, set in DoStrengthing; CheckGage,
		/// StartExpGage, SkipAnimation and the initial bar width use it as the before state.
		/// </summary>
		ClanObject clan;		// 頭撫で用
		/// <summary>
		/// Before a request, updateStatus stores a predicted after state here; DoStrengthing then
		/// overwrites it with the server's result, which the gauge animates toward.
		/// </summary>
		ClanObject clanUp;		// 頭撫で用
		/// <summary>
		/// Eases the bar size between two widths; OnUpdate advances it each frame, and its finish
		/// event either stops the gauge or starts the next level.
		/// </summary>
		global::Shand.EasingVector2 expGageAnimation;

		/// <summary>
		/// Prevents a second detail window from opening while one is already shown.
		/// </summary>
		bool longClickProcess = false;

		/// <summary>
		/// Decides per tutorial step whether to show it, based on listShown. For example
		/// "TutorialCuran6A" shows only at stage 1 and is skipped otherwise; names not listed fall
		/// back to ShowIfFirst.
		/// </summary>
		TutorialHookResult TutoriakHook(string name)
		{
			switch (name)
			{
				// 強化合成胴体選択
				case "TutorialCuran4A":
				case "TutorialCuran4B":
				case "TutorialCuran4C":
					return listShown == 0 ? TutorialHookResult.Show : TutorialHookResult.SkipThis;

				// 強化合成対象選択
				case "TutorialCuran6A":
					return listShown == 1 ? TutorialHookResult.Show : TutorialHookResult.SkipThis;

				// 進化合成対象選択
				case "TutorialCuran8A":
					return listShown == 2 ? TutorialHookResult.Show : TutorialHookResult.SkipThis;

				// 進化合成
				case "TutorialCuran8C":
				case "TutorialCuran8D":
					return listShown == 3 ? TutorialHookResult.Show : TutorialHookResult.SkipThis;

				// Unlike 8C and 8D, outside stage 3 this step is not skipped but falls back to
				// ShowIfFirst.
				case "TutorialCuran8E":
					return listShown == 3 ? TutorialHookResult.Show : TutorialHookResult.ShowIfFirst;

				// 強化合成
				case "TutorialCuran9A":
				case "TutorialCuran9B":
					return listShown == 0 ? TutorialHookResult.Show : TutorialHookResult.SkipThis;

				// ソート詳細
				case "TutorialCuran11A":
					// Shown at any stage from 1 upward; skipped only at stage 0.
					return listShown < 1 ? TutorialHookResult.SkipThis : TutorialHookResult.Show;

				// 強化進化クランのソートエリア(最初に出すのは胴体と進化先クラン)
				case "TutorialCuran11B":
					return listShown == 2 ? TutorialHookResult.Show : TutorialHookResult.ShowIfFirst;
			}
			return TutorialHookResult.ShowIfFirst;
		}

		public override string GetWindowName()
		{
			return "Curan/CuranStrengthningMenuCanvas3";
		}

		/// <summary>
		/// Runs every frame and only reacts to flags set elsewhere; it never starts a request
		/// itself.
		/// </summary>
		protected override void OnUpdate()
		{
			// ゲージ移動中のみ処理
			if(expGageAnimation != null && gageMove)
			{
				strengthningResult.FindChild("Panel_ExpBar/Bar").GetComponent<RectTransform>().sizeDelta = expGageAnimation.UpdateValue(Time.deltaTime);
			}

			// Strengthening: waits until the animation has activated both the result panel and its
			// TopBar, then clears moving so that this happens once and starts the gauge unless the
			// player has already skipped.
			if(moving && isStrengthing)
			{
				if(strengthningResult.gameObject.activeSelf && strengthningResult.FindChild("TopBar").gameObject.activeSelf)
				{
					moving = false;
					if(!isSkip){
						CheckGage();
					}
				}
			}

			// Evolution: when the animation activates the centre rarity panel, the voice is played
			// once and moving is cleared.
			if(moving && !isStrengthing)
			{
				Transform panelRight = this.GetPanel("Panel").FindChild("Curan_Evolution/ClanEvolution/CuranEvolutionCutin2/EvolutionResult/Panel_rarety/Panel_CENTER");
				if(panelRight.gameObject.activeSelf){
					moving = false;
					baseScene.PlayVoice(voiceFile,1);
					voiceFile = null;
				}
			}
		}

		/// <summary>
		/// Requires isStrengthing and clanDecks to be set beforehand. Only the active mode's root
		/// is wired; the other is deactivated.
		/// </summary>
		protected override void OnStart(){

			this.tutorialHook = TutoriakHook;

			baseScene = this.GetSceneBehaviour<BaseScene>();
			option = MyApplication.Instance.GetOptionData();

			this.strengthningResult = GetPanel("Panel").FindChild("Curan_Strengthning/ClanStrengthning/CuranStrengthningCutin2/StrengthningResult");

			Transform strengthning = GetPanel("Panel").FindChild("Curan_Strengthning");
			Transform evolution    = GetPanel("Panel").FindChild("Curan_Evolution");

			// Either root may be missing from the prefab, so both are null-checked before
			// toggling.
			if(strengthning != null){
				strengthning.gameObject.SetActive(isStrengthing);
			}
			if(evolution != null){
				evolution.gameObject.SetActive(!isStrengthing);
			}

			// Target icon paths are the same under both roots; only the click handler and the
			// confirm action differ.
			if(isStrengthing)
			{
				StartCoroutine(TutorialStart(() => { }, "Curan_Strengthning"));

				rootMenu = GetPanel("Panel").FindChild("Curan_Strengthning");
				rootName = "Curan_Strengthning";

				TargetClan = rootMenu.FindChild("PANEL_UPPER/Panel_MainCuran/Image_Curan_Icon/KuranIconFrame");
				TargetClanIcon = TargetClan.GetComponent<KuranIcon>();
				TargetClanIcon.OnButtonClick = () => { OnClickTargetClan(); };
				TargetClanIcon.OnButtonLongClick = () => { onLongClickClan(targetClanObject); };
				TargetClanIcon.ShowClanName = false;
				TargetClanIcon.UpdateClan((ClanObject)null);

				var clans = rootMenu.FindChild("PANEL_UPPER/Panel_Right/Clans");

				// Each clone gets its own click and long-click handlers and starts empty; its
				// KuranIcon is kept in seedClanIcons at the same index as its slotClans entry.
				for(int i = 0; i < 6; i++){
					var c = Instantiate<GameObject>(TargetClan.gameObject);
					(c.transform as RectTransform).SetParent(clans);
					(c.transform as RectTransform).localScale = Vector3.one;

					// Copying i into a local gives each closure its own slot number; closures
					// capturing the loop variable directly would all see its final value of 6.
					int index = i;
					c.GetComponent<KuranIcon>().OnButtonClick = () => { OnClickSeedClan(index, c.transform); };
					// Long click on a seed shows details without the lock button (seed is true)
					// and with no lock icon to refresh.
					c.GetComponent<KuranIcon>().OnButtonLongClick = () => { onLongClickClan(slotClans[index], null, true); };
					c.GetComponent<KuranIcon>().UpdateClan((ClanObject)null);
					seedClanIcons[i] = c.GetComponent<KuranIcon>();
				}

				SetButtonEvent( "Curan_Strengthning/PANEL_TO_STRENGTHNING", ()=>{
					CheckStrengthing();
				}, false);
			}
			else
			{
				StartCoroutine(TutorialStart(() => { }, "Curan_Evolution"));

				rootMenu = GetPanel("Panel").FindChild("Curan_Evolution");
				rootName = "Curan_Evolution";

				TargetClan = rootMenu.FindChild("PANEL_UPPER/Panel_MainCuran/Image_Curan_Icon/KuranIconFrame");
				TargetClanIcon = TargetClan.GetComponent<KuranIcon>();
				TargetClanIcon.OnButtonClick = () => { OnClickTargetClanEvo(); };
				TargetClanIcon.OnButtonLongClick = () => { onLongClickClan(targetClanObject); };
				TargetClanIcon.ShowClanName = false;
				TargetClanIcon.UpdateClan((ClanObject)null);

				SetButtonEvent("Curan_Evolution/PANEL_TO_STRENGTHNING", CheckEvolution, false);
			}

			// Initial gold display: nothing needed yet, and the player's current money as the
			// owned amount.
			int playerMoney =  MyApplication.Instance.GetPlayerObject().Player.Money;
			Transform goldNeedBlank = rootMenu.FindChild("Panel_BOTTOM_GOLD/Panel_OUTLINE/Panel_PRM_GOLD_NEED/Text_PRM");
			Transform goldCommit = rootMenu.FindChild("Panel_BOTTOM_GOLD/Panel_OUTLINE/Panel_PRM_GOLD/Text_PRM");
			setText(goldNeedBlank,0);
			setText(goldCommit,playerMoney);
			
			// The current hardware-button state is stashed so that rootBackButton can restore it
			// with prevHardButton before closing; the hardware back key and the on-screen back
			// button then run the same action.
			BaseScene.StashHardButton();
			this.rootBackButton = () => {
				PlaySeTag("Cancel");
				BaseScene.prevHardButton();
				this.Close();
			};
			this.SetButtonEvent( rootName + "/TopBar/Panel/BackButton" , rootBackButton, false);
			BaseScene.HardButtonDefaultAction = false;
			BaseScene.HardButtonAction = rootBackButton;
		}

		/// <summary>
		/// Opens the evolution target list. If no clan in the deck has an EvolvedClan there is
		/// nothing to list, so a dialog is shown and confirming it closes this whole window.
		/// </summary>
		void OnClickTargetClanEvo()
		{
			PlaySeTag("BeforeCuranCommitButton");
			int len = clanDecks.GetClanList().Count(clan => clan.Clan.EvolvedClan != null);
			if(len == 0)
			{
				Dialog dialog = baseScene.AddModalWindow<Dialog>();
				dialog.Make(Dialog.Kind.Ok, "Dialog_Information", string.Empty, "進化可能なクランはありません", "DialogOpen");
				dialog.SetSortOrder(8);
				dialog.SetOkEvent(()=>{
					PlaySeTag("Cancel");
					this.Close();
				});

				return;
			}


			// The list window is added as a component on this GameObject; its OnClickClan callback
			// carries the chosen clan back here.
			ClanWeaponListWindow window = gameObject.AddComponent<ClanWeaponListWindow>();
			window.Mode = ClanWeaponListWindow.ModeType.EvorutionTarget;
			window.clanDecks = this.clanDecks;
			window.clanIndex = 0;
			window.targetClan = null;
			window.OnClickOption = null;
			window.OnClickClan = (ClanObject clan) => {
				PlaySeTag("CommitCuran");
				TargetClanIcon.UpdateClan(clan);
				rootMenu.FindChild("PANEL_UPPER/Text_Curan_Name").GetComponent<Text>().text = clan.Clan.Name;
				
				var limitbreak = rootMenu.FindChild("PANEL_UPPER/Panel_LimitBreak");
				DrawLimitBreak(limitbreak,clan.Limitbreak);

				// Must be computed before updateStatus, which copies it into canEvolate.
				targetClanLevelMax = clan.Level == clan.Clan.MaxLevel;

				BaseScene.prevHardButton();
				window.Close();

				targetClanObject = clan;
				updateStatus();

				// Uses the canEvolate just computed by updateStatus: stage 2 when the target can
				// evolve, otherwise stage 1.
				this.listShown = canEvolate ? 2 : 1;
				StartCoroutine(TutorialStart(() => { }, "Curan_Evolution"));

				preEvolvedClan = clan;	// 進化演出用
			};
		}

		/// <summary>
		/// Hides LimitBreak_1 through LimitBreak_4, then shows the child whose name ends with
		/// limitNum and activates the container.
		/// </summary>
		void DrawLimitBreak(Transform limitBreak, int limitNum)
		{
			for(int i=1; i < 5; i++)
			{
				limitBreak.FindChild( string.Format("LimitBreak_{0}",i)).gameObject.SetActive(false);
			}
			limitBreak.FindChild( string.Format("LimitBreak_{0}",limitNum)).gameObject.SetActive(true);
			limitBreak.gameObject.SetActive(true);
		}

		/// <summary>
		/// Opens the strengthening target list and moves the tutorial to stage 1.
		/// </summary>
		void OnClickTargetClan(){
			PlaySeTag("BeforeCuranCommitButton");
			listShown = 1;
			ClanWeaponListWindow window = gameObject.AddComponent<ClanWeaponListWindow>();
			window.Mode = ClanWeaponListWindow.ModeType.StrengthningTarget;

			window.clanDecks = this.clanDecks;
			window.clanIndex = 0;
			// The current target is removed from the shared list before it is handed to the
			// window, so the previous target is no longer treated as taken.
			selected.Remove(targetClanObject);
			window.targetClan = null;
			window.selectedClans = this.selected;
			window.OnClickOption = null;
			window.OnClickClan = (ClanObject clan) => {

				PlaySeTag("CommitCuran");

				// The window may have changed its selection list, so this window adopts that list
				// as its own.
				this.selected = window.selectedClans;

				TargetClanIcon.UpdateClan(clan);
				rootMenu.FindChild("PANEL_UPPER/Text_Curan_Name").GetComponent<Text>().text = clan.Clan.Name;

				window.Close();
				targetClanObject = clan;
				updateStatus();

				var limitbreak = rootMenu.FindChild("PANEL_UPPER/Panel_LimitBreak");
				DrawLimitBreak(limitbreak,clan.Limitbreak);

				StartCoroutine(TutorialStart(() => { }, "Curan_Strengthning"));

				preStrengthningClan = clan;	// 強化演出用
				BaseScene.prevHardButton();
			};
		}

		/// <summary>
		/// Ignored until a target exists, because seed choices are evaluated against the target.
		/// </summary>
		void OnClickSeedClan(int slot, Transform icon)
		{
			if(this.targetClanObject == null) {return;}

			var slotNum = 0;

			PlaySeTag("BeforeCuranCommitButton");

			ClanWeaponListWindow window = gameObject.AddComponent<ClanWeaponListWindow>();
			window.Mode = ClanWeaponListWindow.ModeType.StrengthningSeed;

			window.targetClan = targetClanObject;

			window.clanDecks = this.clanDecks;
			window.clanIndex = slotNum;

			window.slotClans = this.slotClans;
			window.selectedClans.Clear();

			// When nothing is selected yet, the target goes in first so the window sees it as
			// already taken.
			if(selected.Count == 0) {
				this.selected.Add(targetClanObject);
			}

			window.selectedClans.AddRange (this.selected);

			window.OnClickOption = null ;
			// Rebuilds selected as the target followed by every clan from the window not already
			// in the list, and fills slots from index 0 in that order. For example a window list
			// of [target, A, B] gives slots [A, B, null, null, null, null]. Entries already
			// present are skipped, so a clan cannot fill two slots.
			window.OnClickClan = (ClanObject clan) => {
				PlaySeTag("CommitCuran");
				this.selected.Clear();
				this.selected.Add(targetClanObject);

				var count = 0;
				foreach(var s in window.selectedClans)
				{
					if(selected.Any(n => n == s)){
					}
					else{
						selected.Add(s);
						slotClans[count] = s;
						this.seedClanIcons[count].UpdateClan(s);
						slotNum = (slotNum + 1) % 6;
						count++;
					}
				}

				// 元にあった数から減っているかもしれない可能性を残し
				// 残りの要素を null で埋める。
				for(int i=count; i < 6; i++){
					slotClans[i] = null;
					this.seedClanIcons[i].UpdateClan((Belririx.Masterdata.Clan.Clan)null, true, false);
				}

				BaseScene.prevHardButton();
				window.Close();
				updateStatus();

				// The tutorial moves from stage 1 to 2 only when at least one seed is set; an
				// empty selection leaves the stage unchanged.
				if(slotClans.Any( sc => sc != null) )
				{
					if(this.listShown == 1) {
						this.listShown = 2;
					}
					StartCoroutine(TutorialStart(() => { }, "Curan_Strengthning"));
				}

			};

		}
			
		void setText(Transform t,int tx)
		{
			t.GetComponent<Text>().text = tx.ToString();
		}

		/// <summary>
		/// Walks the evolution line backwards: each pass looks for a master clan whose EvolvedClan
		/// is the current one and steps to it, for rarity + 1 passes. For example C rarity 3,
		/// evolved from B, evolved from A: pass one finds B, pass two A, and later passes find
		/// nothing, so A's id is returned. Two clans with the same root belong to the same line.
		/// </summary>
		int GetRootClanId(ClanObject clan)
		{
			var clans = Clan.All().ToList();
			var next = clan.Clan;
			var rarity = clan.Clan.Rarity;
			for(int i=rarity; i>=0; i--)
			{
				var nc = clans.FirstOrDefault(x => x.EvolvedClan == next);
				if(nc != null){
					next = nc;
				}
			}
			return next.Id.Get();
		}

		/// <summary>
		/// ステータス表示を更新する。
		/// </summary>
		void updateStatus()
		{
			// Draws the current state on the left and a preview on the right. The preview works on
			// a clone so that the target itself is not changed.
			if(targetClanObject != null)
			{
				ClanObject clan = targetClanObject;

				// クローン作る
				var clanUp = clan.Clone();

				Transform panelLeftOutline =  rootMenu.FindChild("PANEL_MIDDLE/Panel_LEFT/Panel_OUTLINE");
				DrawSetText(panelLeftOutline,clan);

				List<ClanObject> seedlist = slotClans.Where(s => s != null).ToList();

				int addExp = 0;		// 最後に最大値で切る強化値
				int addLB = 0;		// 最後に切らない進化値加算分

				// Every seed adds its composed experience. A seed from the same evolution line
				// also adds one limit break plus its own limit breaks; for example a matching seed
				// with Limitbreak 2 adds 3.
				foreach(var s in seedlist){
					addExp  += s.GetComposedExp(clan, s.Clan.Element);
					if(GetRootClanId(clan) == GetRootClanId(s))
					{
						addLB += 1;
						if(s.Limitbreak > 0)
						{
							addLB += s.Limitbreak;	// 元のクラン
						}
					}
				}
				
				// Limit break is capped at 4 and only raised when below it; for example 3 plus 3
				// gives 6, which is cut to 4.
				if(clanUp.Limitbreak < 4)
				{
					clanUp.Limitbreak += addLB;
					if(clanUp.Limitbreak > 4)
					{
						clanUp.Limitbreak = 4;
					}
				}

				// Strengthening preview: the added experience goes to the clone, which is kept in
				// the clanUp field for the result animation.
				if (isStrengthing)
				{
					Debug.Log( string.Format("★★★★{0}", addExp) );
					clanUp.AddExp(addExp);
					// 周りに他のクランがつかなければステータスは変化しない
					this.clanUp = clanUp;

					/*****************************************/
					/*                 進化合成              */
					/*****************************************/
					bool Evolvable  = false;
					bool rarerAlert = false;
					bool levelAlert = false;

					var toStrengthning = rootMenu.FindChild("PANEL_TO_STRENGTHNING").GetComponent<Button>();
					rootMenu.FindChild("Panel_BOTTOM_ALERT").gameObject.SetActive(false);
					// The confirm button is enabled only with at least one seed. Any seed of
					// rarity 3 or more, or of level 2 or more, turns on the matching alert text,
					// which CheckStrengthing reads later.
					if(!canEvolate && seedlist.Count != 0)
					{
						var baseRarer = 3;	// レア度R
						Evolvable   = true;
						foreach(var s in seedlist)
						{
							if(s.Clan.Rarity >= baseRarer)
							{
								rarerAlert = true;
							}
							if(s.Level >= 2)
							{
								levelAlert = true;	// 進化素材に使うサーバントクランのレベルが２以上
							}
						}

						if(rarerAlert || levelAlert)
						{
							rootMenu.FindChild("Panel_BOTTOM_ALERT").gameObject.SetActive(true);
							rootMenu.FindChild("Panel_BOTTOM_ALERT/Text_Alert_1").gameObject.SetActive(rarerAlert);
							rootMenu.FindChild("Panel_BOTTOM_ALERT/Text_Alert_2").gameObject.SetActive(levelAlert);

						}

					}

					toStrengthning.interactable = Evolvable;
					/*                 進化合成終了            */

					int moneyNeeded = (targetClanObject.Level) * seedlist.Count() * 100;
					
					// Cost is target level times seed count times 100; for example level 5 with 3
					// seeds needs 1500. CheckGold computes the same amount, so the two must change
					// together.
					var goldNeedBlank = rootMenu.FindChild("Panel_BOTTOM_GOLD/Panel_OUTLINE/Panel_PRM_GOLD_NEED/Text_PRM");
					setText(goldNeedBlank,moneyNeeded);

				}
				else
				{
					// Evolution preview: a level 1 object of the evolved master clan that keeps
					// the current limit break, shown on the right.
					var dummy = new ClanObject("dummy",clan.Clan.EvolvedClan,1,0,false,new DateTime(),clan.Limitbreak);
					clanUp = dummy; 
				}

				Transform panelRightOutline =  rootMenu.FindChild("PANEL_MIDDLE/Panel_RIGHT/Panel_OUTLINE");
				DrawSetText(panelRightOutline,clan,clanUp);

				/*****************************************/
				/*                 進化合成              */
				/*****************************************/
				if(!isStrengthing)
				{
					// Starts from the max-level flag; any item shortfall below clears it.
					this.canEvolate = targetClanLevelMax;

					rootMenu.FindChild("Panel_BOTTOM_ALERT/Text_Alert_1").gameObject.SetActive(!targetClanLevelMax);
					rootMenu.FindChild("Panel_BOTTOM_ALERT/Text_Alert_2").gameObject.SetActive(false);
					var ebase = DrawDefaultEvolutionItem();
					var count = 0;

					// Each required item for this master clan fills the next of the four slots
					// returned by DrawDefaultEvolutionItem, in order.
					foreach(EvolutionNeedItem ni in EvolutionNeedItem.All().Where(ni => ni.Clan == clan.Clan))
					{
						ebase[count].gameObject.SetActive(true);

						var id = ni.NeedEvolutionItem.Id;
						Belririx.Masterdata.Item.Item itemimage = Belririx.Masterdata.Item.Item.Get(Util.TaggedInt32<Belririx.Masterdata.Item.ItemTag>.Make(id.Get()));
						Image itemIcon = ebase[count].FindChild("Image_Item").GetComponent<Image>();
						Transform itemBase = ebase[count].FindChild("BaseItem");

						string path = "BundleResources/Individual/Textures/Item/" + itemimage.ImageName + ".png";
						// The icon loads asynchronously; when it arrives the placeholder base is
						// hidden and the icon shown.
						StartCoroutine(AssetLoader.DownloadOperation<Sprite>( path , (Sprite sprite)=>{
							itemIcon.sprite = sprite;
							itemIcon.gameObject.SetActive(true);
							itemBase.gameObject.SetActive(false);
						}));

						// Owned quantity summed over every player item entry of the same item.
						var sum = MyApplication.Instance.GetPlayerItemList().Sum( i => i.Item != itemimage? 0 : i.Quantity);

						// Shown as owned/required, for example "2/3".
						ebase[count].FindChild("Panel_ItemNum/Text_ItemNum").GetComponent<Text>().text = string.Format("{1}/{0}",ni.Value,sum);
						// A shortfall blocks evolution, shows the second alert, colours the count
						// red and greys the slot; enough items colour it green and reset the tint.
						if(ni.Value > sum)
						{
							this.canEvolate = false;
							rootMenu.FindChild("Panel_BOTTOM_ALERT/Text_Alert_2").gameObject.SetActive(true);

							ebase[count].FindChild("Panel_ItemNum").GetComponent<Image>().color = Color.red;
							ebase[count].GetComponent<Image>().color = new Color(0.5f,0.5f,0.5f,1f);
							ebase[count].FindChild("Image_Item").GetComponent<Image>().color = new Color(0.5f,0.5f,0.5f,1f);
						}
						else
						{
							ebase[count].FindChild("Panel_ItemNum").GetComponent<Image>().color = Color.green;
							ebase[count].GetComponent<Image>().color = new Color(1f,1f,1f,1f);
							ebase[count].FindChild("Image_Item").GetComponent<Image>().color = new Color(1f,1f,1f,1f);
						}
						ebase[count].FindChild("Panel_ItemNum").gameObject.SetActive(true);
						count++;
					}

					DrawEvolutionRarity();

					ClanObject evoClan = targetClanObject;
					// The cast applies before the multiplication, so a ratio of 2.5 gives 2000.
					// CheckEvolution passes the same truncated ratio to CheckGold, which
					// multiplies by 1000 as well.
					int evoMoney = (int)evoClan.Clan.EvolutionConsumeMoneyRatio * 1000;

					int playerMoney =  MyApplication.Instance.GetPlayerObject().Player.Money;

					UI.Window.SetText(rootMenu.FindChild("Panel_BOTTOM_GOLD/Panel_OUTLINE/Panel_PRM_GOLD_NEED/Text_PRM"), evoMoney.ToString());
					UI.Window.SetText(rootMenu.FindChild("Panel_BOTTOM_GOLD/Panel_OUTLINE/Panel_PRM_GOLD/Text_PRM"), playerMoney.ToString());

					// The confirm button and the alert panel both follow the final canEvolate.
					rootMenu.FindChild("PANEL_TO_STRENGTHNING").GetComponent<Button>().interactable = canEvolate;
					rootMenu.FindChild("Panel_BOTTOM_ALERT").gameObject.SetActive(!canEvolate);
				}
				/*****************************************/
				/*                進化合成終了            */
				/*****************************************/
			}
			else if (!isStrengthing)
			{
				// No target in evolution mode: the first alert stays on and the item slots are
				// reset to placeholders.
				this.canEvolate = targetClanLevelMax;
				rootMenu.FindChild("Panel_BOTTOM_ALERT/Text_Alert_1").gameObject.SetActive(true);
				rootMenu.FindChild("Panel_BOTTOM_ALERT/Text_Alert_2").gameObject.SetActive(false);
				DrawDefaultEvolutionItem();
			}
			// Owned gold is refreshed whatever branch ran above.
			var p =  MyApplication.Instance.GetPlayerObject().Player.Money;
			var GoldBlank = rootMenu.FindChild("Panel_BOTTOM_GOLD/Panel_OUTLINE/Panel_PRM_GOLD/Text_PRM");
			setText(GoldBlank,p);
		}

		/// <summary>
		/// Resets the four item slots to placeholder state and returns them in the order L1, R1,
		/// L2, R2, which is the order updateStatus fills them.
		/// </summary>
		Transform[] DrawDefaultEvolutionItem()
		{
			var evoItemRoot = rootMenu.FindChild("PANEL_UPPER/Panel_Right");
			var panel = new Transform[]{
				evoItemRoot.FindChild("Panel_L1/Image_ItemBase"),
				evoItemRoot.FindChild("Panel_R1/Image_ItemBase"),
				evoItemRoot.FindChild("Panel_L2/Image_ItemBase"),
				evoItemRoot.FindChild("Panel_R2/Image_ItemBase")
			};
			foreach(var p in panel)
			{
				p.FindChild("BaseItem").gameObject.SetActive(true);
				p.FindChild("Image_Item").GetComponent<Image>().gameObject.SetActive(false);
				p.FindChild("Panel_ItemNum").gameObject.SetActive(false);
				p.GetComponent<Image>().color = new Color(1f,1f,1f,1f);
				p.FindChild("Image_Item").GetComponent<Image>().color = new Color(1f,1f,1f,1f);
				p.gameObject.SetActive(true);
			}
			return panel;
		}

		/// <summary>
		/// Maps rarity 1 to 6 to a child name; any other value makes the dictionary indexer throw
		/// KeyNotFoundException.
		/// </summary>
		string GetRarityName(int rarity)
		{
			var path = new Dictionary<int,string>{
				{1,"N"},
				{2,"HN"},
				{3,"R"},
				{4,"SR"},
				{5,"SSR"},
				{6,"UR"}
			};
			return path[rarity];
		}
		
		/// <summary>
		/// Shows the target's rarity on the left and its evolved clan's rarity on the right; the
		/// target must have an EvolvedClan.
		/// </summary>
		void DrawEvolutionRarity()
		{
			EraseEvolutionRarity();

			Transform panelLeftRarity =  rootMenu.FindChild("PANEL_MIDDLE/Panel_LEFT/Panel_Rarity");
			Transform panelRightRarity =  rootMenu.FindChild("PANEL_MIDDLE/Panel_RIGHT/Panel_Rarity");

			ClanObject clan = targetClanObject;
			var evolvedClan = clan.Clan.EvolvedClan;
			panelLeftRarity.FindChild( GetRarityName(clan.Clan.Rarity) ).gameObject.SetActive(true);
			panelRightRarity.FindChild( GetRarityName(evolvedClan.Rarity) ).gameObject.SetActive(true);
		}

		/// <summary>
		/// Hides all six rarity children on both sides.
		/// </summary>
		void EraseEvolutionRarity()
		{
			Transform panelLeftRarity =  rootMenu.FindChild("PANEL_MIDDLE/Panel_LEFT/Panel_Rarity");
			Transform panelRightRarity =  rootMenu.FindChild("PANEL_MIDDLE/Panel_RIGHT/Panel_Rarity");
			for(int i=1; i<7; i++){
				panelLeftRarity.FindChild( GetRarityName(i) ).gameObject.SetActive(false);
				panelRightRarity.FindChild( GetRarityName(i) ).gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Position of the clan in the deck list, matched by UniqueId; -1 when it is absent.
		/// </summary>
		int getClanIndex(ClanObject clan) {
			int clanNum = 0;
			foreach (ClanObject c in clanDecks.GetClanList()) {
				if (c.UniqueId == clan.UniqueId) {
					return clanNum;
				}
				clanNum++;
			}
			return -1;
		}
		
		/// <summary>
		/// Strengthening cost is target level times seedCnt times 100; in evolution seedCnt carries
		/// the cost ratio, so the cost is seedCnt times 1000. Having exactly the cost passes; a
		/// shortfall shows msg in a dialog and returns false.
		/// </summary>
		bool CheckGold(string msg,int seedCnt)
		{
			int moneyNeeded = 0;
			int playerMoney =  MyApplication.Instance.GetPlayerObject().Player.Money;
			if(isStrengthing){
				moneyNeeded = (targetClanObject.Level) * seedCnt * 100;
			}
			else{
				moneyNeeded = seedCnt * 1000;
			}

			if( playerMoney >= moneyNeeded){
				return true;
			}

			Dialog dialog = baseScene.AddModalWindow<Dialog>();
			dialog.Make(Dialog.Kind.Ok, "Dialog_Alert", string.Empty, msg, "DialogOpen");
			return false;
		}
		
		void CheckStrengthing()
		{

			// Counts filled slots.
			var seedCnt = slotClans.Where(s => s != null).ToList().Count();
			var panelAlert = rootMenu.FindChild("Panel_BOTTOM_ALERT");
			// The alert texts' active state was set by updateStatus for the current seeds, so this
			// method depends on updateStatus having run after the last seed change.
			var rarerAlert = rootMenu.FindChild("Panel_BOTTOM_ALERT/Text_Alert_1").gameObject.activeSelf;
			var levelAlert = rootMenu.FindChild("Panel_BOTTOM_ALERT/Text_Alert_2").gameObject.activeSelf;

			var cdltmsg = "強化合成の素材となるサーバントクランに以下のものが含まれています。\n";
			cdltmsg += "強化合成を実行した場合、これらのクランは消滅してしまいますがよろしいですか？\n\n";

			var insufficientMsg = "強化合成に必要なコインが不足しています。\n";
			insufficientMsg += "不要なクランを売却するなどしてコインを増やすか、";
			insufficientMsg += "強化合成の素材にするクランを減らしてから再度実行してください。";
			// A confirmation dialog appears only when the alert panel is on and an alert matches
			// an option that is enabled; every other path starts DoStrengthing directly.
			if(CheckGold(insufficientMsg,seedCnt))
			{
				if(panelAlert.gameObject.activeSelf)
				{
					bool alertRank = false;
					bool alertLevel = false;

					if(rarerAlert && option.EnableAlertRankOver)
					{
						cdltmsg += "<color=red>レアリティR以上のサーバントクランが含まれています！</color>\n";
						alertRank = true;
					}
					if(levelAlert  && option.EnableAlertLevelOver)
					{
						cdltmsg += "<color=red>Lv2以上のサーバントクランが含まれています！</color>\n";
						alertLevel = true;
					}

					if(alertRank || alertLevel)
					{
						Dialog dialog = baseScene.AddModalWindow<Dialog>();
						dialog.SetSortOrder(8);
						dialog.Make(Dialog.Kind.OkCancel, "Dialog_Notice", string.Empty, cdltmsg, "DialogOpen");
						dialog.SetOkEvent(()=>{
							PlaySeTag("SuperOk");
							StartCoroutine( DoStrengthing() );
						});
						dialog.SetCancelEvent(()=>{
							PlaySeTag("Cancel");
						});
					}
					else
					{
						PlaySeTag("SuperOk");
						StartCoroutine( DoStrengthing() );
					}
				}
				else
				{
					PlaySeTag("SuperOk");
					StartCoroutine( DoStrengthing() );
				}
			}
		}
		
		/// <summary>
		/// Only one compose request at a time; with no seeds or no target the guard is released and
		/// nothing is sent.
		/// </summary>
		IEnumerator DoStrengthing()
		{
			if(doStrengthing) {
				yield break;
			}
			doStrengthing = true;
			
			List<ClanObject> seedlist = slotClans.Where(s => s != null).ToList();
			if(seedlist.Count == 0 || this.targetClanObject == null) {
				doStrengthing = false;
				yield break;
			}
			
			string target = this.targetClanObject.UniqueId;
			var seeds = new string[seedlist.Count];
			var n = 0;
			// Seed ids are sent in slot order, which the cut-in later relies on when placing
			// icons.
			seedlist.ForEach(s => seeds[n++] = s.UniqueId);
			
			// Kept so that the gauge can compare the state before the request with the result.
			clan = targetClanObject;	// 頭撫で用
			// On success the back button stays locked until two seconds after the result is drawn (waitBack).
			BaseScene.BackbuttonLock = true;
			this.GetPanel("Panel").Find("Processing").gameObject.SetActive(true);
			// The callback runs when the response arrives. On an exception or an error code it
			// logs, unlocks the back button and draws nothing.
			var ComposeF = Belririx.Api.Net.Clan.Compose.Post(new Belririx.Api.Net.Clan.Compose.Request(target, seeds));
			ComposeF.SetCallback( clanCompose => {
				this.GetPanel("Panel").Find("Processing").gameObject.SetActive(false);
				if(clanCompose.HasException) {
					Debug.LogError("Composeで例外発生:");
					BaseScene.BackbuttonLock = false;
					return;
				}
				Belririx.Api.Net.Clan.Compose.Response result = clanCompose.Result;
				if (result.IsError)
				{
					Debug.LogError( "Composeに失敗:" + result.ErrorCode);
					BaseScene.BackbuttonLock = false;
					return;
				}
				// From here the result animates toward the server's clan rather than the local
				// prediction.
				clanUp = result.TargetClan;

				moving = true;
				PlaySeTag("CompSuccess1");
				// Requests a home refresh and ignores the reply.
				GameServer.Instance.RequestHome(home => { });
				StartCoroutine(KuranIcon.LoadClanImage(result.TargetClan.Clan,sprite=>{
					var cutin = GetPanel("Panel").FindChild("Curan_Strengthning/ClanStrengthning/CuranStrengthningCutin2");

					var clanImage = cutin.FindChild("MainClanImage");
					clanImage.GetComponent<Image>().sprite = sprite;
					var beforeSprite = sprite;

					var render = cutin.FindChild("Blur").GetComponent<Renderer>();
					render.material.mainTexture = sprite.texture;

					var root = GetPanel("Panel").FindChild("Curan_Strengthning/ClanStrengthning");

					// Picks which of the six cut-in icons to show for the seed count, and fills
					// them with seeds in order.
					var drawIconNumList = GetDrawIconPosition(seeds.Count());

					var count = 0;
					for(int i=1; i<=6; i++){
						bool excute = drawIconNumList.Any(num=> num==i);
						var item = root.FindChild(string.Format("CuranStrengthningCutin2/Icons/Icon_0{0}",i));
						if(excute){
							// The deck is only replaced later in DrawStrengthningResult, so the
							// consumed seeds can still be found here.
							ClanObject c = clanDecks.GetClanList().FirstOrDefault(x=>x.UniqueId == seeds[count]);
							item.FindChild("ItemImage").GetComponent<Image>().sprite = KuranIcon.LoadClanIcon(c.Clan);
							count += 1;
						}
						item.FindChild("IconBase").gameObject.SetActive(excute);
						item.FindChild("ItemImage").gameObject.SetActive(excute);
					}
					root.gameObject.SetActive(true);

					DrawStrengthningResult(result);
				} ) );
			});
			// Yielding the future's items keeps this coroutine alive until the request finishes;
			// after that the selection is cleared and the guard released, whether or not the
			// request succeeded.
			foreach(var v in ComposeF)
			{
				yield return v;
			}
			
			selected.Clear();
			doStrengthing = false;
		}

		/// <summary>
		/// Returns the 1-based icon positions for a count; for example 3 gives 1, 3 and 5. Six,
		/// zero and any other unlisted count show all six.
		/// </summary>
		List<int> GetDrawIconPosition(int count)
		{
			switch(count)
			{
				case 1:
					return new List<int>{5};
				case 2:
					return new List<int>{2,5};
				case 3:
					return new List<int>{1,3,5};
				case 4:
					return new List<int>{1,3,4,6};
				case 5:
					return new List<int>{1,3,4,5,6};
				default:
					return new List<int>{1,2,3,4,5,6};
			}
		}
		
		/// <summary>
		/// Gold check and start of evolution; DoEvolution rechecks its own conditions.
		/// </summary>
		void CheckEvolution()
		{
			ClanObject evoClan = targetClanObject;
			var insufficientMsg = "進化合成に必要なコインが不足しています。\n";
			insufficientMsg += "不要なクランを売却するなどしてコインを増やしてから";
			insufficientMsg += "再度ご利用ください。";
			if (CheckGold (insufficientMsg, (int)evoClan.Clan.EvolutionConsumeMoneyRatio ))
			{
				StartCoroutine( DoEvolution() );
			}
		}

		/// <summary>
		/// Returns at once if an evolution is running, no target exists, or canEvolate is false.
		/// </summary>
		IEnumerator DoEvolution(){
			moving = false;

			if(doEvolution || this.targetClanObject == null || !canEvolate){ yield break;}
			doEvolution = true;

			string target = this.targetClanObject.UniqueId;
			ClanObject targetClan = this.targetClanObject;
			Belririx.Masterdata.Clan.Clan clan = null;

			// The centre panel is hidden first, so the wait loop below only ends once the
			// animation has activated it again.
			var panel = GetPanel("Panel").FindChild("Curan_Evolution/ClanEvolution/CuranEvolutionCutin2/EvolutionResult/Panel_rarety/Panel_CENTER");
			panel.gameObject.SetActive(false);
			BaseScene.BackbuttonLock = true;
			this.GetPanel("Panel").Find("Processing").gameObject.SetActive(true);
			var EvolutionF = Belririx.Api.Net.Clan.Evolve.Post(new Belririx.Api.Net.Clan.Evolve.Request(target));
			EvolutionF.SetCallback( clanEvolve => {
				this.GetPanel("Panel").Find("Processing").gameObject.SetActive(false);
				if(clanEvolve.HasException) {
					Debug.LogError("Evolveで例外発生:");
					BaseScene.BackbuttonLock = false;
					return;
				}
				Belririx.Api.Net.Clan.Evolve.Response result = clanEvolve.Result;
				if (result.IsError)
				{
					Debug.LogError( "CEvolveに失敗:" + result.ErrorCode);
					BaseScene.BackbuttonLock = false;
					return;
				}

				PlaySeTag("CompSuccess2");
				GameServer.Instance.RequestHome(home => { });
				moving = true;
			
				// A non-null clan marks success for the steps after the request.
				clan = result.TargetClan.Clan;

				// サポート枠の進化対応（IDが更新される）
				if(!string.IsNullOrEmpty(MyApplication.Instance.SupportClanUniqueId)) {
					if( target == MyApplication.Instance.SupportClanUniqueId) {
						MyApplication.Instance.SetSupportClanId(clanEvolve.Result.TargetClan.UniqueId);
					}
				}

				// Reloads the deck list.
				StartCoroutine( clanDecks.LoadClanList() );
				StartCoroutine(KuranIcon.LoadClanImage(targetClan.Clan,sprite=>{

					var cutin = GetPanel("Panel").FindChild("Curan_Evolution/ClanEvolution/CuranEvolutionCutin2");

					var clanImage = cutin.FindChild("MainClanImage");
					clanImage.GetComponent<Image>().sprite = sprite;

					var render = cutin.FindChild("Blur").GetComponent<Renderer>();
					render.material.mainTexture = sprite.texture;


					// Required items of the pre-evolution master clan, placed in icon positions
					// the same way as the strengthening seeds.
					var evolutionNeedItems = EvolutionNeedItem.All().Where(ni => ni.Clan == targetClan.Clan).ToArray();

					var root = GetPanel("Panel").FindChild("Curan_Evolution/ClanEvolution");
					var drawIconNumList = GetDrawIconPosition(evolutionNeedItems.Count());

					var count = 0;
					for(int i=1; i<=6; i++){
						bool excute = drawIconNumList.Any(num=> num==i);
						var item = root.FindChild(string.Format("CuranEvolutionCutin2/Icons/Icon_0{0}",i));
						if(excute){
							var id = evolutionNeedItems[count].NeedEvolutionItem.Id;
							Belririx.Masterdata.Item.Item itemimage = Belririx.Masterdata.Item.Item.Get(Util.TaggedInt32<Belririx.Masterdata.Item.ItemTag>.Make(id.Get()));
							Image itemImage = item.FindChild("ItemImage").GetComponent<Image>();
							StartCoroutine(AssetLoader.DownloadOperation<Sprite>("BundleResources/Individual/Textures/Item/" + itemimage.ImageName + ".png", (Sprite s) => {
								itemImage.sprite = s;
							}));

							count += 1;
						}
						item.FindChild("IconBase").gameObject.SetActive(excute);
						item.FindChild("ItemImage").gameObject.SetActive(excute);
					}
					StartCoroutine(KuranIcon.LoadClanImage(result.TargetClan.Clan, afterSprite=>{
						TargetClanIcon.UpdateClan((ClanObject)null);
						var afterClanImage = GetPanel("Panel").FindChild("Curan_Evolution/ClanEvolution/CuranEvolutionCutin2/EvolutionResult/AfterClanImage");

						afterClanImage.GetComponent<Image>().sprite = afterSprite;

						var evolutionResult = GetPanel("Panel").FindChild("Curan_Evolution/ClanEvolution/CuranEvolutionCutin2/EvolutionResult");
						var paramRoot = evolutionResult.FindChild("Panel_parameter");
						var raretyRoot = evolutionResult.FindChild("Panel_rarety");
						var raretyCenter = raretyRoot.FindChild("Panel_CENTER");
						var raretyLeft = raretyRoot.FindChild("Panel_LEFT");
						var raretyRight = raretyRoot.FindChild("Panel_RIGHT");

						paramRoot.gameObject.SetActive(false);

						// Every rarity child is hidden first; on the last kind, "UR", the centre
						// shows the result rarity and DrawEvolutionResult runs, so that happens
						// exactly once, after everything has been hidden.
						foreach(string kind in rarityKind){
							raretyCenter.FindChild(kind).gameObject.SetActive(false);
							raretyLeft.FindChild(kind).gameObject.SetActive(false);
							raretyRight.FindChild(kind).gameObject.SetActive(false);

							if(kind == "UR") {
								moving = true;
								// Rarity maps to index rarity - 1; for example rarity 4 shows
								// "SR".
								raretyCenter.FindChild( rarityKind[result.TargetClan.Clan.Rarity - 1] ).gameObject.SetActive(true);
								DrawEvolutionResult(result);
							}

						}

						DrawDefaultEvolutionItem();

					} ) );

					root.gameObject.SetActive(true);
					this.GetPanel("Panel").FindChild("Curan_Evolution/ClanEvolution").gameObject.SetActive(true);

				} ) );
			});
			foreach(var v in EvolutionF)
			{
				yield return v;
			}

			doEvolution = false;
			selected.Clear();
			// On success the target and the evolvable flag are cleared, so the next evolution
			// needs a new selection.
			if(clan != null) {
				targetClanObject = null;
				canEvolate = false;
			}

			// On success, this loop does not end until the result animation has activated the centre panel.
			while(clan != null && !panel.gameObject.activeSelf) {
				yield return null;
			}

			if(clan != null)
			{
				// The notice comes from Resources and OnCloseNewStory is its close callback.
				newStoryNotice = Instantiate(Resources.Load<NewStoryNotice>("UI/NewStoryNotice"));
				newStoryNotice.transform.SetParent(this.transform);
				newStoryNotice.Show( clan , OnCloseNewStory);
			}

			// Holds the coroutine until the notice has closed; when no notice is set the loop ends
			// at once.
			while(newStoryNotice != null) {
				yield return null;
			}
		}
		
		/// <summary>
		/// Detaches and destroys the notice, then clears the field so that DoEvolution can finish.
		/// </summary>
		private void OnCloseNewStory()
		{
			newStoryNotice.transform.parent = null;
			UnityEngine.Object.Destroy(newStoryNotice);
			newStoryNotice = null;
		}
		
		/// <summary>
		/// Replaces the deck with the server's list, empties every seed slot and makes the returned
		/// clan the target before filling the balloon and the result panel.
		/// </summary>
		void DrawStrengthningResult(Belririx.Api.Net.Clan.Compose.Response result)
		{
			var clanStrengthning = GetPanel("Panel").FindChild("Curan_Strengthning/ClanStrengthning");
			var strengthningRes  = clanStrengthning.FindChild("CuranStrengthningCutin2/StrengthningResult");

			var clanCutin = clanStrengthning.FindChild("CuranStrengthningCutin2");
			var animator = clanCutin.GetComponent<Animator>();

			clanDecks.UpdateClanList(result.Clans);
			slotClans = new ClanObject[6];
			targetClanObject = result.TargetClan;

			foreach(var seed in seedClanIcons)
			{
				seed.UpdateClan((ClanObject)null);
			}

			var cuframe = strengthningRes.FindChild("Panel_Lv/CuranTweetCanvas");
			var cubase  = GetPanel("Panel").FindChild("ClanBalloon");
			var cumsg = cuframe.FindChild("CuranTweet/Panel/Text");

			var getClanVoice = "";
			voiceFile = null;
			var successTag = string.Empty;

			var flavorObject = FlavorText.Get(result.TargetClan.Clan.Id);
			// Success2 uses powerup2 and "Result_Good", Success3 uses powerup3 and "Result_Best",
			// and Success1 or anything else uses powerup1 and "Result_Normal". Index 0 of each
			// entry is the balloon text, and index 1 names a voice only when it is not empty.
			switch(result.SuccessType)
			{
				case ComposeSuccessType.Success2:
					getClanVoice = flavorObject.powerup2[0];
					if(!String.IsNullOrEmpty(flavorObject.powerup2[1])){
						voiceFile = "Curan" + flavorObject.powerup2[1];
					}
					successTag = "Result_Good";
					break;
				case ComposeSuccessType.Success3:
					getClanVoice = flavorObject.powerup3[0];
					if(!String.IsNullOrEmpty(flavorObject.powerup3[1])){
						voiceFile = "Curan" + flavorObject.powerup3[1];
					}
					successTag = "Result_Best";
					break;
				case ComposeSuccessType.Success1:
				default:
					getClanVoice = flavorObject.powerup1[0];
					if(!String.IsNullOrEmpty(flavorObject.powerup1[1])){
						voiceFile = "Curan" + flavorObject.powerup1[1];
					}
					successTag = "Result_Normal";
					break;
			}

			cumsg.GetComponent<Text>().text = getClanVoice;
			cumsg.gameObject.SetActive(true);
			var cuname = cumsg.FindChild("Name").GetComponent<Text>();
			cuname.text = string.Format("【{0}】",result.TargetClan.Clan.Name);

			cubase.gameObject.SetActive(true) ;

			string animationName = "Strengthning_Starting";
			var btn = cubase.FindChild("ClanBalloonButton").GetComponent<Button>();
			BaseScene.StashHardButton();

			btn.onClick.RemoveAllListeners();
			// First press while the cut-in or gauge is running: skip to the end, play the voice
			// and rebind both buttons so that the next press closes. When nothing is running the
			// first press closes immediately.
			Action backButton = () => {
				PlaySeTag("CuranBalloonOpen");

				BaseScene.prevHardButton();
				if(moving || gageMove)
				{
					this.SkipAnimation(clanStrengthning.FindChild("CuranStrengthningCutin2"),animationName);
					baseScene.PlayVoice(voiceFile,1);
					voiceFile = null;
					btn.onClick.RemoveAllListeners();
					BaseScene.StashHardButton();
					Action backButton2 = () =>
					{
						BaseScene.prevHardButton();
						CloseBalloon(clanStrengthning,successTag);
					};
					btn.onClick.AddListener(() => backButton2());
					BaseScene.HardButtonAction = backButton2;
				}
				else
				{
					btn.onClick.RemoveAllListeners();
					CloseBalloon(clanStrengthning,successTag);
				}
				// A result at max level with limit break 4 cannot be strengthened further, so the
				// target is dropped and the status redrawn empty.
				if(result.TargetClan.Level == result.TargetClan.Clan.MaxLevel && result.TargetClan.Limitbreak == 4)
				{
					targetClanObject = null;
					updateStatus();
				}
			};
			btn.onClick.AddListener(() => backButton());
			BaseScene.HardButtonAction = backButton;

			strengthningRes.FindChild("Panel_SuccessResult").gameObject.SetActive(true);
			strengthningRes.FindChild(string.Format("Panel_SuccessResult/{0}",successTag) ).gameObject.SetActive(true);

			// 進化後のクランIDにより時間がかかる場合があるので最後に描画
			StartCoroutine(KuranIcon.LoadClanImage(result.TargetClan.Clan, sprite=>{
				strengthningRes.FindChild("AfterClanImage").GetComponent<Image>().sprite = sprite;
				strengthningRes.gameObject.SetActive(false);
				strengthningRes.FindChild("AfterClanImage").gameObject.SetActive(true);
				strengthningRes.gameObject.SetActive(true);
			}) );
			// Starting bar width from the pre-compose clan, where 600 spans the current level's
			// experience range. For example RequireExp(level-1)=100, NextExp=300 and Exp=200 give
			// 3 per point and a width of 300.
			int amaba = clan.RequireExp(clan.Level-1);
			float gageX = 600f / ( clan.NextExp - amaba ) ;
			float clanExp =  gageX * ( clan.Exp - amaba );
			strengthningResult.FindChild("Panel_ExpBar/Bar").GetComponent<RectTransform>().sizeDelta = new Vector2(clanExp,20);
			strengthningRes.FindChild("Panel_parameter").gameObject.SetActive(true);
			strengthningRes.FindChild("Panel_ExpBar").gameObject.SetActive(true);
			strengthningRes.FindChild("Panel_Lv").gameObject.SetActive(true);
			DrawStrengthningStatus();
			cuframe.gameObject.SetActive(true);

			// The back button was locked when the request started; it unlocks two seconds after
			// the result is drawn.
			StartCoroutine(waitBack());
		}


		IEnumerator waitBack()
		{
			yield return new WaitForSeconds(2);
			BaseScene.BackbuttonLock = false;
		}

		/// <summary>
		/// kind is the ClanStrengthning or ClanEvolution transform, and subSystemPath builds paths
		/// such as "CuranStrengthningCutin2/StrengthningResult". The method hides the result
		/// panels, resets the upper and middle panels and the gold display, and redraws for the
		/// next round.
		/// </summary>
		void CloseBalloon(Transform kind, string successType = null)
		{
			string subSystemPath = "Evolution";
			string parentPath = "Panel_rarety";
			if(isStrengthing)
			{
				subSystemPath = "Strengthning";
				parentPath = "Panel_Lv";
			}
			var strengthningRoot = kind.FindChild(string.Format("Curan{0}Cutin2/{0}Result",subSystemPath));
			var cubase = GetPanel("Panel").FindChild("ClanBalloon");
			var animation = kind.FindChild(string.Format("Curan{0}Cutin2",subSystemPath)).GetComponent<Animator>();

			Transform strengthning_popup = strengthningRoot.FindChild(string.Format("{0}/CuranTweetCanvas",parentPath));
			Transform tweet_text = strengthning_popup.FindChild("CuranTweet/Panel/Text");

			strengthning_popup.gameObject.SetActive(false);
			PlaySeTag("CuranBalloonClose");
			cubase.gameObject.SetActive(false) ;
			// DrawDefault empties the menu first; in strengthening, MoreStrengthning then redraws
			// it if a target remains.
			DrawDefault();

			strengthningRoot.FindChild("Panel_SuccessResult").gameObject.SetActive(false);
			strengthningRoot.FindChild("AfterClanImage").gameObject.SetActive(false);
			strengthningRoot.FindChild("Panel_parameter").gameObject.SetActive(false);
			kind.gameObject.SetActive(false);
			animation.speed = 1;
			// Strengthening reset: clears the skip and animation flags and hides the level, bar
			// and success panels, so the next result starts from a hidden state.
			if(isStrengthing)
			{
				MoreStrengthning();
				if(this.targetClanObject == null)
				{
					TargetClanIcon = TargetClan.GetComponent<KuranIcon>();
					TargetClanIcon.UpdateClan((ClanObject)null);
				}
				this.isSkip = false;
				moving = false;
				gageMove= false;
				strengthningRoot.FindChild( string.Format("Panel_SuccessResult/{0}",successType) ).gameObject.SetActive(false);
				strengthningRoot.FindChild("Panel_ExpBar").gameObject.SetActive(false);
				strengthningRoot.FindChild("Panel_Lv").gameObject.SetActive(false);
				strengthningRoot.FindChild("Panel_Lv/LevelUpImage").gameObject.SetActive(false);
				strengthningResult.gameObject.SetActive(false);
				
			}
			else
			{
				EraseEvolutionRarity();
				Transform raretyRoot = strengthningRoot.FindChild("Panel_rarety");
				Transform rarityRight = raretyRoot.FindChild("Panel_RIGHT");
				Transform rarityLeft = raretyRoot.FindChild("Panel_LEFT");
				Transform raretyCenter = raretyRoot.FindChild("Panel_CENTER");

				foreach(string rarity in rarityKind){
					rarityRight.FindChild(rarity).gameObject.SetActive(false);
					rarityLeft.FindChild(rarity).gameObject.SetActive(false);
					raretyCenter.FindChild(rarity).gameObject.SetActive(false);
				}

				DrawEvolutionStatus();
			}
			
			Transform panelMidRarityblank = rootMenu.FindChild("Panel_BOTTOM_ALERT/Text_Alert_1");
			Transform panelMidMaxblank = rootMenu.FindChild("Panel_BOTTOM_ALERT/Text_Alert_2");
			Transform panelBgalert = rootMenu.FindChild("Panel_BOTTOM_ALERT");
			panelMidRarityblank.gameObject.SetActive(false);
			panelMidMaxblank.gameObject.SetActive(false);
			panelBgalert.gameObject.SetActive(false);
			
			Transform GoldBlank = rootMenu.FindChild("Panel_BOTTOM_GOLD/Panel_OUTLINE/Panel_PRM_GOLD_NEED/Text_PRM");
			Transform GoldSum = rootMenu.FindChild("Panel_BOTTOM_GOLD/Panel_OUTLINE/Panel_PRM_GOLD/Text_PRM");
			setText(GoldBlank,0);
			setText(GoldSum,MyApplication.Instance.GetPlayerObject().Player.Money);

			// Stage 3 of the tutorial follows a closed strengthening result.
			if(isStrengthing){
				this.listShown = 3;
				StartCoroutine(TutorialStart(() => { }, "Curan_Strengthning"));
			}
		}

		/// <summary>
		/// Redraws the menu, replaces the deck and target with the server's result, then fills the
		/// balloon text and voice and wires the three-press balloon sequence.
		/// </summary>
		void DrawEvolutionResult(Belririx.Api.Net.Clan.Evolve.Response result)
		{
			updateStatus();
			var clanRight = GetPanel("Panel").FindChild("Curan_Evolution/ClanEvolution");
			var clanEvolution  = clanRight.FindChild("CuranEvolutionCutin2/EvolutionResult");

			clanDecks.UpdateClanList(result.Clans);
			targetClanObject = result.TargetClan;

			clanRight.gameObject.SetActive(true);

			var cuframe = clanEvolution.FindChild("Panel_rarety/CuranTweetCanvas");
			var cubase  = GetPanel("Panel").FindChild("ClanBalloon");
			var cumsg = cuframe.FindChild("CuranTweet/Panel/Text");

			var getClanVoice = "";
			voiceFile = null;
			var flavorObject = FlavorText.Get(result.TargetClan.Clan.Id);
			// lankup2 is used when some master clan evolves into the pre-evolution clan (that clan
			// was itself an evolution), otherwise lankup1.
			if(Clan.All().Any( c => c.EvolvedClan == preEvolvedClan.Clan))
			{
				getClanVoice = flavorObject.lankup2[0];
				if(!String.IsNullOrEmpty(flavorObject.lankup2[1])){
					voiceFile = "Curan" + flavorObject.lankup2[1];
				}
			}
			else
			{
				getClanVoice = flavorObject.lankup1[0];
				if(!String.IsNullOrEmpty(flavorObject.lankup1[1])){
					voiceFile = "Curan" + flavorObject.lankup1[1];
				}
			}

			cumsg.GetComponent<Text>().text = getClanVoice;
			cumsg.gameObject.SetActive(true);
			cuframe.gameObject.SetActive(true);

			var cuname = cumsg.FindChild("Name").GetComponent<Text>();
			cuname.text = string.Format("【{0}】",result.TargetClan.Clan.Name);
			cubase.gameObject.SetActive(true) ;

			string animationName = "Evolution_Starting";
			var btn = cubase.FindChild("ClanBalloonButton").GetComponent<Button>();
			btn.onClick.RemoveAllListeners();
			BaseScene.StashHardButton();
			// First press skips a running cut-in and plays the voice; the second draws the before
			// and after parameters; the third closes through CloseBalloon.
			Action backButton = () => {
				PlaySeTag("CuranBalloonOpen");

				BaseScene.prevHardButton();
				if(moving)
				{
					this.SkipAnimation(clanRight.FindChild("CuranEvolutionCutin2"),animationName);
					this.moving = false;
					baseScene.PlayVoice(voiceFile,1);
					voiceFile = null;

				}
				btn.onClick.RemoveAllListeners();
				BaseScene.StashHardButton();
				Action backButton2 = () =>
				{
					BaseScene.prevHardButton();
					btn.onClick.RemoveAllListeners();
					EraseEvolutionRarity();
					DrawEvolutionStatus();

					btn.onClick.AddListener(() => CloseBalloon(clanRight,null));
				};
				btn.onClick.AddListener(() => backButton2());
				BaseScene.HardButtonAction = backButton2;
			};
			btn.onClick.AddListener(() => backButton());
			BaseScene.HardButtonAction = backButton;

			clanEvolution.FindChild("Panel_SuccessResult").gameObject.SetActive(true);
			StartCoroutine(KuranIcon.LoadClanImage(result.TargetClan.Clan, sprite=>{
				clanEvolution.FindChild("AfterClanImage").GetComponent<Image>().sprite = sprite;
				clanEvolution.gameObject.SetActive(false);
				clanEvolution.FindChild("AfterClanImage").gameObject.SetActive(true);
				clanEvolution.gameObject.SetActive(true);
			}));
			clanEvolution.FindChild("Panel_rarety").gameObject.SetActive(true);

			StartCoroutine(waitBack());

		}

		/// <summary>
		/// Evolution only speeds the animator up. Strengthening also jumps the level text and bar
		/// to the final clanUp values, caps the width at 600, and shows the level-up image when the
		/// level rose.
		/// </summary>
		void SkipAnimation(Transform cutin, string animationName){
			var animation = cutin.GetComponent<Animator>();
			if(!isStrengthing)
			{
				animation.speed = 200f;
				moving = false;
				return;
			}
			Text levelTitle = strengthningResult.FindChild("Panel_Lv/Text_Lv").GetComponent<Text>();
			float level = 0f;
			float exp = 600f;

			// Prevents OnUpdate from starting the gauge once the result panel appears.
			this.isSkip = true;

			levelTitle.text = clanUp.Level.ToString();
			if(clan.Level < clanUp.Level){
				strengthningResult.FindChild("Panel_Lv/LevelUpImage").gameObject.SetActive(true);
			}
			int amaba = clanUp.RequireExp(clanUp.Level-1);
			level = 600f / ( clanUp.NextExp - amaba ) ;
			exp =  level * ( clanUp.Exp - amaba );
			if(exp > 600){
				exp = 600;
			}
			// The animator is only sped up if the cut-in was still moving.
			if (moving) animation.speed = 200f;
			moving = false;
			this.gageMove = false;
			strengthningResult.FindChild("Panel_ExpBar/Bar").GetComponent<RectTransform>().sizeDelta = new Vector2(exp,20);
		}

		/// <summary>
		/// Redraws the menu for the current target, which is now the server's updated clan, so the
		/// player can strengthen the same clan again without reselecting it.
		/// </summary>
		void MoreStrengthning()
		{
			if(targetClanObject == null){return;}
			ClanObject clan = targetClanObject;
			TargetClanIcon.UpdateClan(clan);
			rootMenu.FindChild("PANEL_UPPER/Text_Curan_Name").GetComponent<Text>().text = clan.Clan.Name;

			targetClanObject = clan;
			updateStatus();

			var limitbreak = rootMenu.FindChild("PANEL_UPPER/Panel_LimitBreak");
			DrawLimitBreak(limitbreak,clan.Limitbreak);

			StartCoroutine(TutorialStart(() => { }, "Curan_Strengthning"));

			preStrengthningClan = clan;	// 強化演出用
		}

		/// <summary>
		/// Resets the name, limit break, confirm button, gold need and both parameter columns.
		/// </summary>
		void DrawDefault()
		{
			rootMenu.FindChild("PANEL_UPPER/Text_Curan_Name").GetComponent<Text>().text = "選択してください";
			rootMenu.FindChild("PANEL_UPPER/Panel_LimitBreak").gameObject.SetActive(false);

			Button button =  rootMenu.FindChild("PANEL_TO_STRENGTHNING").GetComponent<Button>();
			button.interactable = false;

			rootMenu.FindChild("Panel_BOTTOM_GOLD/Panel_OUTLINE/Panel_PRM_GOLD_NEED/Text_PRM").GetComponent<Text>().text = string.Empty;

			List<string> param = new List<string>(){"HP","ATK","DEF","HEAL","AGI","ENG"};

			// default
			var panelLeftOutline =  rootMenu.FindChild("PANEL_MIDDLE/Panel_LEFT/Panel_OUTLINE");
			var panelLeftLv  = panelLeftOutline.FindChild("Panel_PRM_Lv");
			panelLeftLv.FindChild("Text_PRM").GetComponent<Text>().text = string.Empty;
			panelLeftLv.FindChild("Text_MaxLv").GetComponent<Text>().text = string.Empty;
			// ENG is last in the list, so breaking there in evolution mode clears every other
			// parameter and skips only energy.
			foreach(string p in param){
				if(p == "ENG" && !isStrengthing){
					break;
				}

				panelLeftOutline.FindChild(string.Format("Panel_PRM_{0}/Text_PRM",p)).GetComponent<Text>().text = string.Empty;
			}

			// default
			var panelRightOutline =  rootMenu.FindChild("PANEL_MIDDLE/Panel_RIGHT/Panel_OUTLINE");
			var panelRightLv  = panelRightOutline.FindChild("Panel_PRM_Lv");
			panelRightLv.FindChild("Text_PRM").GetComponent<Text>().text = string.Empty;
			panelRightLv.FindChild("Text_MaxLv").GetComponent<Text>().text = string.Empty;
			foreach(string p in param){
				if(p == "ENG" && !isStrengthing){
					break;
				}

				panelRightOutline.FindChild(string.Format("Panel_PRM_{0}/Text_PRM",p)).GetComponent<Text>().text = string.Empty;
			}

			panelRightOutline.FindChild("Panel_PRM_Lv/Text_Slash").GetComponent<Text>().text = "/";
		}

		/// <summary>
		/// Left column shows the pre-strengthening clan and right column the new target, with
		/// increases in red. The level text starts at the old level for the gauge to advance.
		/// </summary>
		void DrawStrengthningStatus()
		{
			ClanObject clanObject = preStrengthningClan;
			
			Transform strengthningRoot =  this.rootMenu.FindChild("ClanStrengthning/CuranStrengthningCutin2/StrengthningResult");
			
			
			Transform leftRoot =  strengthningRoot.FindChild("Panel_parameter/Panel_LEFT/Panel_OUTLINE");
			DrawSetText(leftRoot,clanObject);
			
			ClanObject clanObjectRight = targetClanObject;

			Transform rightRoot =  strengthningRoot.FindChild("Panel_parameter/Panel_RIGHT/Panel_OUTLINE");
			DrawSetText(rightRoot,clanObject,clanObjectRight);

			setText(strengthningRoot.FindChild("Panel_Lv/Text_Lv"),clanObject.Level);
		}
		
		/// <summary>
		/// Rarity is converted by casting the numeric rarity to RandomGachaItemType and passing it
		/// to GetRarityKind; the parameters show before against after.
		/// </summary>
		void DrawEvolutionStatus()
		{
			ClanObject before = preEvolvedClan;
			
			Transform evolutionRoot =  GetPanel("Panel").FindChild("Curan_Evolution/ClanEvolution/CuranEvolutionCutin2/EvolutionResult");
			Transform raretyRoot = evolutionRoot.FindChild("Panel_rarety");
			
			Transform paramLeft =  evolutionRoot.FindChild("Panel_parameter/Panel_LEFT/Panel_OUTLINE");
			
			ClanObject after = targetClanObject;

			Transform paramRight =  evolutionRoot.FindChild("Panel_parameter/Panel_RIGHT/Panel_OUTLINE");
			
			Transform rarityLeft = evolutionRoot.FindChild("Panel_rarety/Panel_LEFT");
			Transform rarityRight = evolutionRoot.FindChild("Panel_rarety/Panel_RIGHT");
			
			raretyRoot.gameObject.SetActive(false);
			Belririx.Masterdata.Gacha.RandomGachaItemType rarityType;
			foreach(string kind in rarityKind){
				rarityLeft.FindChild(kind).gameObject.SetActive(false);
				rarityRight.FindChild(kind).gameObject.SetActive(false);
				raretyRoot.FindChild("Panel_CENTER/"+kind).gameObject.SetActive(false);
			}
			
			rarityType = (Belririx.Masterdata.Gacha.RandomGachaItemType)before.Clan.Rarity;
			rarityLeft.FindChild( GetRarityKind(rarityType) ).gameObject.SetActive(true);
			
			rarityType = (Belririx.Masterdata.Gacha.RandomGachaItemType)after.Clan.Rarity;
			rarityRight.FindChild( GetRarityKind(rarityType) ).gameObject.SetActive(true);
			
			DrawSetText(paramLeft,before);
			DrawSetText(paramRight,before,after);
			
			evolutionRoot.FindChild("Panel_parameter").gameObject.SetActive(true);
			raretyRoot.gameObject.SetActive(true);
		}
		
		/// <summary>
		/// Writes the clan's values, then marks clanup values in red: when rarity rose every value
		/// is replaced, otherwise only the values that increased. Energy is drawn only in
		/// strengthening mode.
		/// </summary>
		void DrawSetText(Transform prmObject,ClanObject clan,ClanObject clanup = null){
			setText(prmObject.FindChild("Panel_PRM_Lv/Text_PRM"),clan.Level);
			setText(prmObject.FindChild("Panel_PRM_Lv/Text_MaxLv"),clan.Clan.MaxLevel);
			setText(prmObject.FindChild("Panel_PRM_HP/Text_PRM"),clan.Hp);
			setText(prmObject.FindChild("Panel_PRM_ATK/Text_PRM"),clan.Attack);
			setText(prmObject.FindChild("Panel_PRM_DEF/Text_PRM"),clan.Defense);
			setText(prmObject.FindChild("Panel_PRM_HEAL/Text_PRM"),clan.Heal);
			setText(prmObject.FindChild("Panel_PRM_AGI/Text_PRM"),clan.Dex);
			
			prmObject.FindChild("Panel_PRM_Lv/Text_Slash").GetComponent<Text>().text = "/";

			if(isStrengthing){
				setText(prmObject.FindChild("Panel_PRM_ENG/Text_PRM"),clan.Energy);
			}

			if(clanup != null)
			{
				if (clan.Clan.Rarity < clanup.Clan.Rarity ) {
					ChangeStatusTextColor(prmObject,"Lv",clanup.Level);
					prmObject.FindChild("Panel_PRM_Lv/Text_Slash").GetComponent<Text>().text = "<color=red>/</color>";
					prmObject.FindChild("Panel_PRM_Lv/Text_MaxLv").GetComponent<Text>().text = string.Format("<color=red>{0}</color>",clanup.Clan.MaxLevel);
					
					ChangeStatusTextColor(prmObject,"HP",clanup.Hp);
					ChangeStatusTextColor(prmObject,"ATK",clanup.Attack);
					ChangeStatusTextColor(prmObject,"DEF",clanup.Defense);
					ChangeStatusTextColor(prmObject,"HEAL",clanup.Heal);
					ChangeStatusTextColor(prmObject,"AGI",clanup.Dex);
				}
				else
				{
					if (clan.Level < clanup.Level ) {
						ChangeStatusTextColor(prmObject,"Lv",clanup.Level);
						prmObject.FindChild("Panel_PRM_Lv/Text_Slash").GetComponent<Text>().text = "<color=red>/</color>";
						prmObject.FindChild("Panel_PRM_Lv/Text_MaxLv").GetComponent<Text>().text = string.Format("<color=red>{0}</color>",clanup.Clan.MaxLevel);
					}
					if(clan.Hp < clanup.Hp){
						ChangeStatusTextColor(prmObject,"HP",clanup.Hp);
					}
					if(clan.Attack < clanup.Attack){
						ChangeStatusTextColor(prmObject,"ATK",clanup.Attack);
					}
					if(clan.Defense < clanup.Defense){
						ChangeStatusTextColor(prmObject,"DEF",clanup.Defense);
					}
					if(clan.Heal < clanup.Heal){
						ChangeStatusTextColor(prmObject,"HEAL",clanup.Heal);
					}
					if(clan.Dex < clanup.Dex){
						ChangeStatusTextColor(prmObject,"AGI",clanup.Dex);
					}
					if(isStrengthing)
					{
						if(clan.Energy < clanup.Energy){
							ChangeStatusTextColor(prmObject,"ENG",clanup.Energy);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Shows the starting level, plays the voice once and starts the gauge chain.
		/// </summary>
		void CheckGage()
		{
			Text levelTitle = strengthningResult.FindChild("Panel_Lv/Text_Lv").GetComponent<Text>();
			levelTitle.text = clan.Level.ToString();
			baseScene.PlayVoice(voiceFile,1);
			voiceFile = null;

			StartExpGage();
		}

		/// <summary>
		/// Each call animates the bar for the level currently shown in the level text, and when a
		/// level fills, the finish event increments the text and calls again. For example from
		/// level 3 to 5: at 3 the bar goes from the current width to 600; at 4 it goes from 20 to
		/// 600; at 5 it goes from 20 to clanUp's fraction and stops.
		/// </summary>
		void StartExpGage()
		{
			expGageAnimation = null;
			var exp = 20f;
			var nextExp = 600f;
			var gage = 1.0f;
			this.gageMove = false;
			bool isLvMatch = true;

			Text levelTitle = strengthningResult.FindChild("Panel_Lv/Text_Lv").GetComponent<Text>();
			// The level shown is already the final max level: full bar, no animation.
			if(clanUp.Level == int.Parse(levelTitle.text) && clanUp.Level == clanUp.Clan.MaxLevel)
			{
				strengthningResult.FindChild("Panel_ExpBar/Bar").GetComponent<RectTransform>().sizeDelta = new Vector2(nextExp,exp);
				return;
			}

			// The level rose, so isLvMatch means another level follows and the finish event chains
			// on.
			if(clan.Level < clanUp.Level){
				isLvMatch = true;
				if(clan.Level == int.Parse(levelTitle.text)){
					int amaba = clan.RequireExp(clan.Level-1);
					gage = 600f / ( clan.NextExp - amaba ) ;
					nextExp = 600;
					// Level 1 starts from the minimum width of 20.
					if (clan.Level == 1) {
						exp = 20;
					} else {
						exp =  gage * ( clan.Exp - amaba );
					}
				}
				else if(clanUp.Level == int.Parse(levelTitle.text)){
					// Last level of the chain: animate from 20 to the final fraction, capped at
					// 600, then stop.
					isLvMatch = false;
					int amaba = clanUp.RequireExp(clanUp.Level-1);
					gage = 600f / ( clanUp.NextExp - amaba );
					exp = 20;
					nextExp = gage * ( clanUp.Exp - amaba );
					if(nextExp > 600)
					{
						nextExp = 600;
					}
				}
				else{
					exp = 20;
					nextExp = 600;
				}
			}
			else if(clan.Level == clanUp.Level)
			{
				// No level gained: one animation from the old fraction to the new; at max level
				// the bar is simply full.
				isLvMatch = false;
				int amaba = clan.RequireExp(clan.Level-1);
				gage = 600f / ( clan.NextExp - amaba );
				exp = gage * ( clan.Exp - amaba );
				nextExp = gage * ( clanUp.Exp - amaba );
				if(nextExp > 600)
				{
					nextExp = 600;
				}
				if(clanUp.Level == clanUp.Clan.MaxLevel)
				{
					exp = 600;
					nextExp = 600;
				}
			}

			// Animates only while the shown level has not passed clanUp's level.
			if(clanUp != null && int.Parse(levelTitle.text) <= clanUp.Level)
			{
				strengthningResult.FindChild("Panel_ExpBar/Bar").GetComponent<RectTransform>().sizeDelta = new Vector2(exp,20);
				if(!isLvMatch)
				{
					gageMove = true;
					expGageAnimation = new global::Shand.EasingVector2();
					expGageAnimation.SetFinishEvent(() => 
					{
						gageMove = false;
						expGageAnimation = null;
					});
					expGageAnimation.Start(global::Shand.EasingPattern.Linear,0.5f,new Vector2(exp,20),new Vector2(nextExp,20));
				}
				else
				{
					gageMove = true;
					expGageAnimation = new global::Shand.EasingVector2();
					expGageAnimation.SetFinishEvent(() => 
					{
						gageMove = false;
						strengthningResult.FindChild("Panel_Lv/LevelUpImage").gameObject.SetActive(true);
						levelTitle.text = (int.Parse(levelTitle.text) + 1).ToString();
						StartExpGage();
					});
					expGageAnimation.Start(global::Shand.EasingPattern.Linear,1f,new Vector2(exp,20),new Vector2(nextExp,20));
				}
			}
			else if(clanUp != null  && clanUp.Clan.MaxLevel == clanUp.Level && int.Parse(levelTitle.text) == clanUp.Level - 1)
			{
				// Final level is max and the shown level is one below it: the text jumps up
				// without animating.
				gageMove = false;
				levelTitle.text = (int.Parse(levelTitle.text) + 1).ToString();
			}
		}

		/// <summary>
		/// Replaces a parameter's text with the value wrapped in red rich-text colour tags.
		/// </summary>
		void ChangeStatusTextColor(Transform status,string kind,int param){
			var path = string.Format("Panel_PRM_{0}/Text_PRM",kind);
			var t  = status.FindChild(path).GetComponent<Text>();

			t.text = string.Format("<color=red>{0}</color>",param);
		}
		
		/// <summary>
		/// Empty string for any value other than the six clan rarities.
		/// </summary>
		string GetRarityKind(Belririx.Masterdata.Gacha.RandomGachaItemType kind)
		{
			string kindname = string.Empty;
			switch(kind){
				case Belririx.Masterdata.Gacha.RandomGachaItemType.ClanN:
					kindname = "N";
					break;
				case Belririx.Masterdata.Gacha.RandomGachaItemType.ClanHn:
					kindname = "HN";
					break;
				case Belririx.Masterdata.Gacha.RandomGachaItemType.ClanR:
					kindname = "R";
					break;
				case Belririx.Masterdata.Gacha.RandomGachaItemType.ClanSr:
					kindname = "SR";
					break;
				case Belririx.Masterdata.Gacha.RandomGachaItemType.ClanSsr:
					kindname = "SSR";
					break;
				case Belririx.Masterdata.Gacha.RandomGachaItemType.ClanUr:
					kindname = "UR";
					break;
			}
			return kindname;
		}

		/// <summary>
		/// Ignored while a detail window is open or when the slot is empty. seed hides the lock
		/// button; on close, isLock shows the clan's current favorite state; favorite toggles are
		/// written straight onto the clan object.
		/// </summary>
		void onLongClickClan(ClanObject clan, Transform isLock = null, bool seed = false)
		{
			if (longClickProcess) return;
			if (clan == null) return;
			longClickProcess = true;
			ClanObject targetClan = clan;
			ClanDetailWindow window = gameObject.AddComponent<ClanDetailWindow>();
			window.SetClanObject(targetClan);
			window.OnStartedHook = () => {
				if (seed) {
					window.EraseLockButton();
				}
			};
			window.SetCloseEvent(() => {
				if (isLock != null) {
					isLock.gameObject.SetActive(targetClan.Favorite);
				}
				longClickProcess = false;
			});
			window.onChangeFavorite = (isOn) => {
				targetClan.Favorite = isOn;
			};
		}
	}
}
