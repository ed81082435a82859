/*
 * Saves small per-player records through Storage under fixed keys. These are seen ids in a nested
 * list, read story tags, sort and filter choices for each list mode, and pending request data
 * keyed by command. Every save writes the whole structure back, and every load replaces the copy
 * in memory. The transaction methods read storage again on each call and pass the command through
 * battleStartFullname, so battleStart entries carry the current API version.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
namespace Entity
{
	public class ArrivalMark
	{

		//--------------------既読情報の保存と読み込み
		public void SaveVd(int cate, int vd, int index){//保存したいもの 保存されていなければ、保存したいもの///保存したいもの,保存したいもの
			// Fewer than ten categories means the data has not been loaded yet. Fresh data has ten
			// categories with five lists each, so for it cate must be 0 to 9 and index 0 to 4.
			if(kidoku.Count<10){
				LoadVd();
			}
			// An id already present is not added again, but the grid is still saved.
			if((kidoku [cate] [index].IndexOf (vd)) == -1){

				kidoku [cate] [index].Add (vd);
			}
			Storage.Save<List<List<List<int>>>>("profiles_alrady",kidoku);

		}
		private List<List<List<int>>> kidoku = new List<List<List<int>>>();

		public void LoadVd(){
			var data = new List<List<List<int>>>();
			// When nothing is stored, the code builds the empty ten by five structure instead.
			if(Storage.Load<List<List<List<int>>>>("profiles_alrady",out data))
			{
				kidoku = data;
			}else{
				for(int i = 0; i<10;i++){
					List<List<int>> dataIns = new List<List<int>>() ;
					dataIns.Add (new List<int>());
					dataIns.Add (new List<int>());
					dataIns.Add (new List<int>());
					dataIns.Add (new List<int>());
					dataIns.Add (new List<int>());
					data.Add (dataIns);
				}
				kidoku = data;
			}
		}
		/// <summary> 新しい場合 </summary>
		public bool isNew(int cate,int index,int param){
			// Does not load data itself, so LoadVd or SaveVd must have run first.
			return kidoku [cate] [index].IndexOf (param) == -1;
		}
		//--------------------ストーリーの既読状況
		private Dictionary<string,int> kidokuStory= new Dictionary<string, int>();
		public void SaveStoryVd(string tag){
			// The value 1 only marks that the tag is present.
			kidokuStory [tag] = 1;
			Storage.Save<Dictionary<string,int>>("eventinfo_alrady",kidokuStory);
		}
		public void LoadStoryVd(){
			var data = new Dictionary<string,int>();
			// When nothing is stored, the current dictionary is kept.
			if(Storage.Load<Dictionary<string,int>>("eventinfo_alrady",out data)){
				kidokuStory = data;
			}
		}
		public bool isStoryRead(string tag){
			int txt = 0;
			// Only the key's presence matters; the stored value is ignored.
			return kidokuStory.TryGetValue (tag, out txt);
		}

		//-----------------ソートフィルター情報----------------------------
		private static Dictionary<string,int> sortVal;
		private static Dictionary<string,List<bool>> filterVal;

		public void SaveSortVd(CommonWindow.CuranSortWindow.ClanSortType SortType,List<bool> filters,CommonWindow.ClanWeaponListWindow.ModeType modeType){
			// Loads on first use; the entries are keyed by the mode's enum name.
			if (sortVal == null) LoadSortVd (modeType);
			sortVal [modeType.ToString()] = (int)SortType;
			filterVal [modeType.ToString()] = filters;
			Storage.Save<Dictionary<string,List<bool>>>("CuranFilter",filterVal);//フィルター保存
			Storage.Save<Dictionary<string,int>>("CuranSort",sortVal);//ソート保存
		}
		public CommonWindow.CuranSortWindow.ClanSortType LoadSortVd(CommonWindow.ClanWeaponListWindow.ModeType modeType){
			// The Load call overwrites sortVal. A mode with no entry gets HighLevel for DeckSelect
			// and OldGet otherwise, without that default being stored.
			if(Storage.Load<Dictionary<string,int>>("CuranSort",out sortVal)){
				int sortNum;
				if(sortVal.TryGetValue (modeType.ToString (), out sortNum)){
					return (CommonWindow.CuranSortWindow.ClanSortType)sortNum;//ソートデータ有り
				}
				return (modeType == CommonWindow.ClanWeaponListWindow.ModeType.DeckSelect) ? CommonWindow.CuranSortWindow.ClanSortType.HighLevel : CommonWindow.CuranSortWindow.ClanSortType.OldGet;
			}else{
				// With nothing stored, both dictionaries are filled with defaults for every mode,
				// but nothing is saved.
				setDefaultSort ();
				return (CommonWindow.CuranSortWindow.ClanSortType)(sortVal [modeType.ToString ()]);
			}

		}

		public List<bool> LoadFilterVd(CommonWindow.ClanWeaponListWindow.ModeType modeType){
			var value = new List<bool> ();
			// A mode missing from stored filters returns null, so callers must handle null.
			if(Storage.Load<Dictionary<string,List<bool>>>("CuranFilter",out filterVal)){
				//modeTypeがたまたま新しく追加されてたりしてフィルターがまだ設定されていなかったら
				if (filterVal.ContainsKey (modeType.ToString ())) {
					return filterVal [modeType.ToString ()];//ソートデータ有り
				}
				return null;

			}else{
				//ソートデータが無い場合。
				setDefaultSort ();
				return filterVal [modeType.ToString ()];
			}
		}
		//ソートデータを作成
		private void setDefaultSort(){
			sortVal = new Dictionary<string, int> ();
			filterVal = new Dictionary<string, List<bool>> ();
			sortVal.Clear ();
			filterVal.Clear ();
			// Compares the position i with DeckSelect's numeric value, so these match only when
			// the enum values follow declaration order from zero. Each mode gets one false flag
			// for each ClanSortFilter name.
			for (int i = 0; i < System.Enum.GetNames (typeof(CommonWindow.ClanWeaponListWindow.ModeType)).Length; i++) {
				string key = System.Enum.GetNames (typeof(CommonWindow.ClanWeaponListWindow.ModeType)) [i].ToString ();
				sortVal.Add (key, (i==(int)CommonWindow.ClanWeaponListWindow.ModeType.DeckSelect)?(int)CommonWindow.CuranSortWindow.ClanSortType.HighLevel:(int)CommonWindow.CuranSortWindow.ClanSortType.OldGet);
				filterVal.Add (key, new List<bool> ());
				for(int j=0; j< (System.Enum.GetNames (typeof(CommonWindow.CuranSortWindow.ClanSortFilter)).Length);j++ ){
					filterVal [key].Add (false);
				}
			}

		}

		//トランザクションスタートを見て通信途中に離脱した場合に利用
		public void startTransaction(string command,string data){
			// Storing a command that already exists replaces its data, so at most one pending
			// entry exists for each command.
			command = battleStartFullname (command);
			Dictionary<string,string> transactions = new Dictionary<string, string> ();
			if(Storage.Load<Dictionary<string,string>>("Transactions",out transactions)){
				string txt = null;
				if(transactions.TryGetValue(command,out txt)){
					//同じコマンドが上書きされたっぽいので上書く
					transactions[command]= data;
				}else{
					//コマンド追加
					transactions.Add(command,data);
				}
			}else{
				//コマンド追加
				transactions.Add(command,data);
			}
			Storage.Save<Dictionary<string,string>>("Transactions",transactions);
		}
		//トランザクションスタートから結果報告が無事にされたらエンドを呼び出す
		public void endTransaction(string command){
			command = battleStartFullname (command);
			Dictionary<string,string> transactions = new Dictionary<string, string> ();
			if(Storage.Load<Dictionary<string,string>>("Transactions",out transactions)){
				string txt = null;
				if(transactions.TryGetValue(command,out txt)){
					transactions.Remove (command);
				}
			}
			Storage.Save<Dictionary<string,string>>("Transactions",transactions);
		}
		//結果報告に失敗した項目があったら返す
		public string checkTransaction(string command){
			// Returns the stored data for a command that was started but not ended, or null
			// otherwise.
			command = battleStartFullname (command);
			Dictionary<string,string> transactions = new Dictionary<string, string> ();
			if(Storage.Load<Dictionary<string,string>>("Transactions",out transactions)){
				string val = string.Empty;
				if(transactions.TryGetValue(command,out val)){
					return transactions [command];
				}else{
					return null;
				}

			}else{
				return null;
			}
		}

		/// <summary>
		/// 古い方は消す
		/// </summary>
		/// <returns>The struct.</returns>
		/// <param name="name">Name.</param>
		string battleStartFullname(string name){
			// Names without "battleStart" pass through unchanged. Others get the Android API
			// version appended, and stored battleStart entries from other versions are removed.
			if (!name.Contains ("battleStart")) {
				return name;
			}
			var versionData = Belririx.GameServer.Instance.ApiVersion_Android;
			Dictionary<string,string> transactions = new Dictionary<string, string> ();
			if(Storage.Load<Dictionary<string,string>>("Transactions",out transactions)){
				var isSave = false;
				// The keys are copied first so entries can be removed while looping.
				var ary = new List<string>(transactions.Keys);
				foreach (var item in ary) {
					if (item.Contains("battleStart")&&(!item.Contains(versionData))) {
						transactions.Remove (item);
						isSave = true;
					}
				}
				if (isSave) {
					Storage.Save<Dictionary<string,string>>("Transactions",transactions);
				}
			}
			return name + versionData;

		}


	}
}
