/*
 * Wraps a MissionJson record behind typed properties. The category is stored as an int and cast to
 * and from MissionCategoryType, and the other fields pass straight through. FromJson adopts the
 * caller's record by reference, ToJson returns that same record, and Clone makes a separate one
 * through a JSON round trip.
 */
using Belririx.Api.Models.Mission;
using Belririx.Masterdata.Mission;
using LitJson;

namespace Belririx.Api.Models.Mission
{

	/// <summary>
	/// Progress and need are stored as separate values, for example 3 of 10. This record does not
	/// check that progress stays within need or that the status matches them.
	/// </summary>
	public class MissionJson
	{
	    public int mission_category_type;	// ミッション種別を返却。
	    public string unique_id;	// プレイヤが所持しているミッションのID
	    public string title;		// ミッション名
	    public int mission_id;		// ミッションマスタID
	    public int mission_status_id;	// ミッション状態 (1:未達成、2:達成、3:報酬受取済)
	    public int progress_value;	// 進捗状況の数値
	    public int need_value;		// 達成するために必要な数
	}

	public class MissionObject
	{
		private MissionJson json; // bless C#, don't have to write getter/setter for this
		private MissionObject () {}

        public MissionObject (
		    MissionCategoryType mission_category_type, 
		    string unique_id, 
		    string title, 
		    int mission_id, 
		    int mission_status_id, 
		    int progress_value,
            int need_value)
        {
			json = new MissionJson();
			// The enum is stored as its underlying int, because the record holds only plain values
			// for the JSON mapper.
			json.mission_category_type = (int)mission_category_type;
			json.unique_id = unique_id;
			json.title = title;
			json.mission_id = mission_id;
			json.mission_status_id = mission_status_id;
			json.progress_value = progress_value;
			json.need_value = need_value;
		}


	public MissionCategoryType MissionCategoryType {
			get {
				// Casting an int to an enum does not check it, so a value with no matching member
				// comes back as an unnamed MissionCategoryType.
				return (MissionCategoryType)json.mission_category_type;
			}
			set {
				json.mission_category_type = (int)value;
			}
		}

        // ミッションを識別するユニークid
        public string UniqueId {
			get {
				return json.unique_id;
			}
			set {
				json.unique_id = value;
			}
		}

        public string Title {
			get {
				return json.title;
			}
			set {
				json.title = value;
			}
		}

        public int MissionId {
			get {
				return json.mission_id;
			}
			set {
				json.mission_id = value;
			}
		}

        // ミッション状態を表すid
        public int MissionStatusId {
			get {
				return json.mission_status_id;
			}
			set {
				json.mission_status_id = value;
			}
		}
        public int ProgressValue
        {
			get {
				return json.progress_value;
			}
			set {
				json.progress_value = value;
			}
		}

        public int NeedValue
        {
			get {
				return json.need_value;
			}
			set {
				json.need_value = value;
			}
		}

		/// <summary>
		/// No copy is made, so the caller's record and this object stay linked.
		/// </summary>
		public static MissionObject FromJson(MissionJson json){
			MissionObject item = new MissionObject ();
			item.json = json;
			return item;
		}

		public MissionJson ToJson(){
			return json;
		}

		public override string ToString(){
			return JsonMapper.ToJson (json);
		}

		public MissionObject Clone(){
			// A JSON round trip gives the copy its own MissionJson.
			return MissionObject.FromJson(JsonMapper.ToObject<MissionJson>(JsonMapper.ToJson(this.json)));
		}
	}
}
