/*
 * Shows a sort-and-filter panel for a clan list, keeps the chosen sort type and filter flags, and
 * turns them into a comparator and per-group predicates for the caller. Make, PreMake or
 * OnSortButton first load the saved sort type for the mode and take the caller's flag list and
 * dictionaries. Make wires the toggles through setup and leaves the panel open. OK saves the
 * settings, builds SortCompere and invokes onClose; closing otherwise puts the flags back to their
 * earlier values. The flag list is indexed by ClanSortFilter values, and toglList follows the same
 * order.
 */
#pragma warning disable 0414
using UnityEngine;
using System;
using System.Collections.Generic;
using Belririx.Api.Models.Clan;

namespace CommonWindow
{
	public class CuranSortWindow : UI.Window
	{
		/// <summary>
		/// ソートでけんてく
		/// </summary>
		public enum ClanSortType
		{
			OldGet,
			NewGet,
			Atk,
			Def,
			Dex,
			Heal,
			Hp,
			Energy,
			HighLevel,
			LowLevel,
			HighRarity,
			LowRarity,
			IdFirst,
			IdLast,
		}

		//フィルターで見るかどうか
		public enum ClanSortFilter
		{
			//属性
			Ki,	
			Do,
			Ai,
			Raku,
			//カルマ
			tsubame,
			ayami,
			gabriella,
			miyabi,
			//ロック
			ProtectOn,
			ProtectOff,

		}


		//登録されているオブジェクトへの参照
		List<UnityEngine.UI.Toggle> toglList = new List<UnityEngine.UI.Toggle>();
		public Action onClose = null;
		public ClanSortType sortKind = ClanSortType.OldGet;
		/// <summary>
		/// Holds one flag per ClanSortFilter, indexed by its int value. It is the caller's own
		/// list, so changes here are visible to the caller.
		/// </summary>
		List<bool> filterList = new List<bool>();
		List<bool> filterListBackup = new List<bool>();
		/// <summary>
		/// Set by Make, PreMake or OnSortButton, and passed to SaveSortVd when OK is pressed.
		/// </summary>
		ClanWeaponListWindow.ModeType modeType;
		/// <summary>
		/// While sirentSeMode is true, handlers skip their sound effects. Setting isOn from code
		/// fires the same handlers as a tap, so it must be silenced. sirentBackbuttonMode stops
		/// setup from taking over the hardware back button.
		/// </summary>
		bool sirentSeMode = false, sirentBackbuttonMode = false;

		public Dictionary<ClanSortFilter,Func<ClanObject,bool>> filterKindList = new Dictionary<ClanSortFilter,Func<ClanObject,bool>>();
		public Func<ClanObject,ClanObject, int> SortCompere;

		//ソート名のリスト
		Dictionary<ClanSortType,string> sortKindNameDict = new Dictionary<ClanSortType, string>();


		public override string GetWindowName()
		{
			return "CuranSortWindow";
		}

		void setup()
		{
			sirentSeMode = true;
			// Stores a copy of the flags so OnClose can put them back if the user leaves without
			// pressing OK.
			filterListBackup = new List<bool> (filterList);
			var scr1 = GetPanel ("Panel").FindChild ("CuranSort/OrderSheet1/Scroll View/Viewport");
			var scr2 = GetPanel ("Panel").FindChild ("CuranSort/OrderSheet2/Scroll View/Viewport");
			//戻る
			SetButtonEvent ("CuranSort/TopBar_SORT/Panel/BackButton", () => {OnClose();}, false);
			//リセット
			SetButtonEvent ("CuranSort/Reset", OnClickFilterReset, false);
			//OK
			SetButtonEvent ("CuranSort/OK", OnClickOkButton, false);
			//ハードボタン
			if (!sirentBackbuttonMode) {
				BaseScene.StashHardButton ();
				BaseScene.HardButtonAction = () => {OnClose ();};
			}

			//ソート
			var enNum = (int)ClanSortType.IdLast;
			// IdLast is the last ClanSortType, so this loop visits every sort toggle by its enum
			// name.
			for (int i = 0; i <= enNum; i++) {
				var tog = scr1.FindChild (Enum.GetName (typeof(ClanSortType), i)).GetComponent<UnityEngine.UI.Toggle> ();
				//タブ移動
				tog.onValueChanged.RemoveAllListeners ();
				// Copies the index so each listener keeps its own value and not the shared loop
				// variable.
				int num = i;
				tog.onValueChanged.AddListener ((on) => {
					OnClickButton ((ClanSortType)num, on);
				});
				//最初はまず
				if (sortKind == (ClanSortType)i) {
					// Marks the saved sort type. A Unity toggle only fires onValueChanged when its
					// value changes, and the handler then sets sortKind to this same value.
					tog.isOn = true;
				}
			}

			//フィルター
			foreach (ClanSortFilter n in Enum.GetValues(typeof(ClanSortFilter))) {
				UnityEngine.UI.Toggle toggle=scr2.FindChild(n.ToString()).GetComponent<UnityEngine.UI.Toggle>();
				//タブ移動
				toggle.onValueChanged.RemoveAllListeners ();
				var num = n;
				toggle.onValueChanged.AddListener ((on) => {
					OnClickFilter (num,on);
				});
				//登録
				toglList.Add(toggle);
				if (filterList[(int)num]) {
					toggle.isOn = true;
				}

			}

			//ソート
			sortKindNameDict.Clear();
			sortKindNameDict [ClanSortType.OldGet] = "入手が古い";
			sortKindNameDict [ClanSortType.NewGet] = "入手が新しい";
			sortKindNameDict [ClanSortType.Atk] = "攻撃力が高い";
			sortKindNameDict [ClanSortType.Def] = "守備力が高い";
			sortKindNameDict [ClanSortType.Dex] = "敏捷性が高い";
			sortKindNameDict [ClanSortType.Heal] = "回復量が多い";
			sortKindNameDict [ClanSortType.Hp] = "HPが高い";
			sortKindNameDict [ClanSortType.Energy] = "エナジーが高い";
			sortKindNameDict [ClanSortType.HighLevel] = "LVが高い";
			sortKindNameDict [ClanSortType.LowLevel] = "LVが低い";
			sortKindNameDict [ClanSortType.HighRarity] = "レアリティが高い";
			sortKindNameDict [ClanSortType.LowRarity] = "レアリティが低い";
			sortKindNameDict [ClanSortType.IdFirst] = "ID昇順";
			sortKindNameDict [ClanSortType.IdLast] = "ID降順";

			//フィルター詳細
			filterKindList.Clear ();
			// Every key in a group maps to the same group check, which reads all flags of that
			// group at once.
			filterKindList.Add(ClanSortFilter.Ki,x => Element (x));
			filterKindList.Add(ClanSortFilter.Do,x => Element(x));
			filterKindList.Add(ClanSortFilter.Ai,x => Element(x));
			filterKindList.Add(ClanSortFilter.Raku,x => Element(x));
			filterKindList.Add(ClanSortFilter.tsubame,x => Affinity(x));
			filterKindList.Add(ClanSortFilter.ayami,x => Affinity(x));
			filterKindList.Add(ClanSortFilter.gabriella,x => Affinity(x));
			filterKindList.Add(ClanSortFilter.miyabi,x => Affinity(x));
			filterKindList.Add(ClanSortFilter.ProtectOn,x => Protect(x));
			filterKindList.Add(ClanSortFilter.ProtectOff,x => Protect(x));
			sirentSeMode = false;
		}
			
		/// <summary>
		/// Each group check returns true when none of its flags is set. Otherwise it returns true
		/// only if the clan matches one of the set flags. Here ProtectOn matches favourites and
		/// ProtectOff matches non-favourites.
		/// </summary>
		bool Protect (ClanObject clan){
			bool jud1 = true;
			for (int i = (int)ClanSortFilter.ProtectOn; i <= (int)ClanSortFilter.ProtectOff; i++) {
				if (filterList [i]) {
					if (i == (int)ClanSortFilter.ProtectOn && clan.Favorite) {
						return true;
					}
					if (i == (int)ClanSortFilter.ProtectOff && !clan.Favorite) {
						return true;
					}
					jud1 = false;
				}
			}
			return jud1;
		}

		bool Element (ClanObject clan){
			bool jud1 = true;
			for (int i = (int)ClanSortFilter.Ki; i <= (int)ClanSortFilter.Raku; i++) {
				if (filterList [i]) {
					// Flag index i stands for element value i + 1. For example, with Do (1) and
					// Raku (3) set, element 2 passes at i = 1. Element 1 fails because neither set
					// flag matches.
					if ((int)clan.Clan.Element == i + 1) {
						return true;
					}
					jud1 = false;
				}
			}
			return jud1;
		}

		bool Affinity(ClanObject clan){
			bool jud1 = true;
			for (int i = (int)ClanSortFilter.tsubame; i <= (int)ClanSortFilter.miyabi; i++) {
				if (filterList [i]) {
					// Subtracting 4 maps tsubame (4) through miyabi (7) to Affinity arguments 0 to
					// 3. A clan passes with a positive value for any flag that is set.
					if (clan.Affinity (i - 4) > 0) {
						return true;
					}
					jud1 = false;
				}
			}
			return jud1;
		}
			



		protected override void OnUpdate(){
		}

		//ソート
		public void PreMake(List<bool> filterList, Dictionary<ClanSortFilter,Func<ClanObject,bool>> filter, Dictionary<ClanSortType,string> kindName, Action close,ClanWeaponListWindow.ModeType mode){
			// Keeps the back button untouched, because this path shows no panel to the user. It
			// loads the saved settings, builds the comparator, then calls close and shuts the
			// window at once.
			sirentBackbuttonMode = true;
			var ar = new Entity.ArrivalMark ().LoadSortVd (mode);
			this.sortKind = ar;
			//フィルター
			this.modeType = mode;
			this.filterList = filterList;
			this.filterKindList = filter;
			this.sortKindNameDict = kindName;
			setup ();
			// onClose is assigned after setup and before it is invoked.
			this.onClose = close;
			OnSort ();
			onClose ();
			Close ();
		}


		public void Make(List<bool> filterList, Dictionary<ClanSortFilter,Func<ClanObject,bool>> filter, Dictionary<ClanSortType,string> kindName, Action close, ClanWeaponListWindow.ModeType mode){
			var ar = new Entity.ArrivalMark ().LoadSortVd (mode);
			this.sortKind = ar;
			//フィルター
			this.modeType = mode;
			this.filterList = filterList;
			this.filterKindList = filter;
			//ソート
			this.sortKindNameDict = kindName;
			setup ();
			this.onClose = close;
		}

		/// <summary>
		/// Applies sort type n without calling setup. It builds SortCompere from n and invokes
		/// close right away, and the settings are not saved.
		/// </summary>
		public void OnSortButton(List<bool> filterList, Dictionary<ClanSortFilter,Func<ClanObject,bool>> filter, Dictionary<ClanSortType,string> kindName, Action close, ClanSortType n, bool on, ClanWeaponListWindow.ModeType mode){
			var ar = new Entity.ArrivalMark ().LoadSortVd (mode);
			this.sortKind = ar;
			//フィルター
			this.modeType = mode;
			this.filterList = filterList;
			this.filterKindList = filter;
			//ソート
			this.sortKindNameDict = kindName;
			this.onClose = close;
			OnClickButton (n, on);
			OnSort ();
			onClose ();
		}


		/// <summary>
		/// ソートの種類のトグル
		/// </summary>
		void OnClickButton(ClanSortType n,bool on){
			if (!sirentSeMode) {
				if (on) {
					this.PlaySeTag ("ExecSort");
				}
			}
			print ("OnClickButton:" + n.ToString () + " : " + on.ToString ());
			sortKind = n;
		}

		/// <summary>
		/// フィルターのトグル
		/// </summary>
		void OnClickFilter(ClanSortFilter n,bool on){
			if (!sirentSeMode) {
				this.PlaySeTag ("ExecSort");
			}
			print ("OnClickFilter:" + n.ToString () + "(" + (int)n + ") : " + on.ToString ());
			// Reads the toggle's current state rather than `on`, so the flag always matches what
			// is shown.
			if (toglList [(int)n].isOn) {
				filterList [(int)n] = true;
			} else {
				filterList [(int)n] = false;
			}
			var keep = sirentSeMode;
			// ProtectOn and ProtectOff exclude each other. Turning one on clears the other
			// silently, which runs this handler again and writes false to its flag.
			sirentSeMode = true;
			if (n == ClanSortFilter.ProtectOn) {
				if (on == true && toglList.Count > (int)ClanSortFilter.ProtectOff) {
					toglList [(int)ClanSortFilter.ProtectOff].isOn = false;
				}
			}
			if (n == ClanSortFilter.ProtectOff) {
				if (on == true && toglList.Count > (int)ClanSortFilter.ProtectOn) {
					toglList [(int)ClanSortFilter.ProtectOn].isOn = false;
				}
			}
			sirentSeMode = keep;
		}

		/// <summary>
		/// OKボタン
		/// </summary>
		void OnClickOkButton(){
			if (!sirentSeMode) {
				this.PlaySeTag ("SuperOk");
			}
			// Hands the back button back to its previous action before the window closes.
			BaseScene.prevHardButton();
			var ar = new Entity.ArrivalMark ();
			// Saves the settings for this mode, so the next Make or PreMake loads this sort type.
			ar.SaveSortVd(sortKind,filterList,modeType);
			OnSort ();
			onClose ();
			Close ();
		}

		/// <summary>
		/// Each comparator reads sortKind when it runs, not when it is built, so paired types such
		/// as OldGet and NewGet share one lambda. Equal keys fall back to ascending Clan.Id.
		/// </summary>
		void OnSort(){
			switch (sortKind) {
			case ClanSortType.OldGet:
			case ClanSortType.NewGet:
				SortCompere = (a, b) => {
					if (a.CreatedAt == b.CreatedAt) {
						return a.Clan.Id.Get () - b.Clan.Id.Get ();
					}
					if (sortKind == ClanSortType.NewGet) {
						return b.CreatedAt.CompareTo (a.CreatedAt);
					}
					return a.CreatedAt.CompareTo (b.CreatedAt);
				};
				break;

			case ClanSortType.Atk:
				SortCompere = (a, b) => {
					if (a.Attack == b.Attack) {
						return a.Clan.Id.Get () - b.Clan.Id.Get ();
					}
					// A negative result places a first. For example, Attack 120 against 90 gives
					// -30, so higher values come first.
					return b.Attack - a.Attack;
				};
				break;

			case ClanSortType.Def:
				SortCompere = (a, b) => {
					if (a.Defense == b.Defense) {
						return a.Clan.Id.Get () - b.Clan.Id.Get ();
					}
					return b.Defense - a.Defense;
				};
				break;

			case ClanSortType.Dex:
				SortCompere = (a, b) => {
					if (a.Dex == b.Dex) {
						return a.Clan.Id.Get () - b.Clan.Id.Get ();
					}
					return b.Dex - a.Dex;
				};
				break;

			case ClanSortType.Heal:
				SortCompere = (a, b) => {
					if (a.Heal == b.Heal) {
						return a.Clan.Id.Get () - b.Clan.Id.Get ();
					}
					return b.Heal - a.Heal;
				};
				break;
			case ClanSortType.Hp:
				SortCompere = (a, b) => {
					if (a.Hp == b.Hp) {
						return a.Clan.Id.Get () - b.Clan.Id.Get ();
					}
					return b.Hp - a.Hp;
				};
				break;
			case ClanSortType.Energy:
				SortCompere = (a, b) => {
					if (a.Energy == b.Energy) {
						return a.Clan.Id.Get () - b.Clan.Id.Get ();
					}
					return b.Energy - a.Energy;
				};
				break;

			case ClanSortType.HighLevel:
			case ClanSortType.LowLevel:
				SortCompere = (a, b) => {
					if (a.Level == b.Level) {
						return a.Clan.Id.Get () - b.Clan.Id.Get ();
					}
					// LowLevel gives the ascending order, a.Level - b.Level.
					if (sortKind == ClanSortType.HighLevel) {
						return b.Level - a.Level;
					}else{
						return a.Level - b.Level;
					}
				};
				break;
			case ClanSortType.HighRarity:
			case ClanSortType.LowRarity:
				SortCompere = (a, b) => {
					if (a.Clan.Rarity == b.Clan.Rarity) {
						return a.Clan.Id.Get () - b.Clan.Id.Get ();
					}
					if (sortKind == ClanSortType.HighRarity) {
						return b.Clan.Rarity - a.Clan.Rarity;
					}else{
						return a.Clan.Rarity - b.Clan.Rarity;
					}
				};
				break;
			case ClanSortType.IdFirst:
			case ClanSortType.IdLast:
				SortCompere = (a, b) => {
					// For equal ids, higher Level comes first.
					if (a.Clan.Id.Get () == b.Clan.Id.Get ()) {
						return b.Level - a.Level;
					}
					if (sortKind == ClanSortType.IdFirst) {
						return a.Clan.Id.Get () - b.Clan.Id.Get ();
					}else{
						return b.Clan.Id.Get () - a.Clan.Id.Get ();
					}
				};
				break;
			}
		}

		/// <summary>
		/// リセット
		/// </summary>
		void OnClickFilterReset()
		{
			// Cancel is played here no matter what. The SE flag is set only afterwards, to mute
			// the per-toggle handlers.
			this.PlaySeTag ("Cancel");
			sirentSeMode = true;
			foreach (var tog in toglList) {
				// Each uncheck runs OnClickFilter, which writes false into filterList. The result
				// is kept only if OK is pressed later.
				tog.isOn = false;
			}
			sirentSeMode = false;
		}



		void OnClose(){
			if (!sirentSeMode) {
				this.PlaySeTag ("Cancel");
			}
			// Refills the same list instance rather than replacing it, so the caller's list
			// returns to its earlier values. onClose is not invoked on this path.
			filterList.Clear ();
			filterList.AddRange (filterListBackup);
			BaseScene.prevHardButton();
			Close ();
		}
	}
}
