/*
 * Models the player's status as a PlayerJson record, with one typed property per field. Counters
 * and flags pass straight through. Three fields are kept as ids or nested records and converted on
 * access: the nested player record, the favorite character and the current main story. FromJson
 * and ToJson share the record by reference, so edits through the object or the record affect both.
 * Clone gives a separate record.
 */
using LitJson;

namespace Belririx.Api.Models.Player
{
	public class PlayerJson
	{
	    public int act_point;					// 現在の AP
	    public int act_point_max;					// AP上限
	    public int? act_point_remaining_seconds;		// AP回復までの残りの秒数
	    public int act_point_healing_time_seconds;	// APが1ポイント回復するのに必要な秒数（ペットなどの影響反映済み）
	    public int vacance_point;					// バカンスポイント 「現在のバカンスポイント × 1時間を消費してバカンスする」
	    public int clan_point;						// 仲間ポイント 「仲間ポイントを消費して仲間を生み出す」
	    public int clanjewel;						// 仲間の源ジュエル
	    public int gokigen_point;						// ごきげんポイント : プレイヤーがゲーム内で行動するごとにプラスされる
	    public int gokigen_point_max;					// 現在設定されている称号のごきげんポイント上限値
	    public int level;
	    public int exp;
	    public int remaining_touch_count;				// なでなで残り回数
	    public int remaining_touch_time;				// 全回復までにかかる時間（秒）
	    /// <summary>
	    /// A record type from the global Api.Models.Player namespace, not this one, nested inside
	    /// this record.
	    /// </summary>
	    public global::Api.Models.Player.PlayerJson player;
	    public int friends_max;						// フレンドの最大登録数
	    public int favorite_character;					// Masterdataにあるキャラクタのid。プレイヤ側が選んだ一推し仲間。
	    public string comment;
	    public int max_kizuna_atack_damage;
	    public int clan_count_max;						// 現在の仲間所持数の上限
	    public int clan_count_max_limit;				// 仲間所持数の上限数
	    public int? current_main_story;					// 最後に遊んだストーリーのid
	    public int tutorial_flag;						// チュートリアルが終わっているかどうか 1以上なら終わっている 0が未完
	    public string menu_flag;						// プレイヤのメニューの開放状況
	}

	public class PlayerObject
	{
		/// <summary>
		/// The single store for all values. Each property reads or writes it directly, so there is
		/// no separate cached state.
		/// </summary>
		private PlayerJson json; // bless C#, don't have to write getter/setter for this
		private PlayerObject () {}

        /// <summary>
        /// The constructor dereferences player and favorite_character without a null check, so both
        /// are required. current_main_story may be null.
        /// </summary>
        public PlayerObject (
		    int act_point, 					// 現在の AP
		    int act_point_max,					// AP上限
		    int? act_point_remaining_seconds,		// AP回復までの残りの秒数
		    int act_point_healing_time_seconds,	// APが1ポイント回復するのに必要な秒数（ペットなどの影響反映済み）
		    int vacance_point,					// バカンスポイント 「現在のバカンスポイント × 1時間を消費してバカンスする」
		    int clan_point,						// 仲間ポイント 「仲間ポイントを消費して仲間を生み出す」
		    int clanjewel,						// 仲間の源ジュエル
		    int gokigen_point,						// ごきげんポイント : プレイヤーがゲーム内で行動するごとにプラスされる
		    int gokigen_point_max,					// 現在設定されている称号のごきげんポイント上限値
		    int level,
		    int exp,
		    int remaining_touch_count,				// なでなで残り回数
		    int remaining_touch_time,				// 全回復までにかかる時間（秒）
		    global::Api.Models.Player.PlayerObject player,
		    int friends_max,						// フレンドの最大登録数
		    Belririx.Masterdata.Character.Character favorite_character,					// Masterdataにあるキャラクタのid。プレイヤ側が選んだ一推し仲間。
		    string comment,
		    int max_kizuna_atack_damage,
		    int clan_count_max,						// 現在の仲間所持数の上限
		    int clan_count_max_limit,				// 仲間所持数の上限数
            Belririx.Masterdata.Story.MainStory current_main_story,					// 最後に遊んだストーリーのid
		    int tutorial_flag,						// チュートリアルが終わっているかどうか 1以上なら終わっている 0が未完
		    string menu_flag						// プレイヤのメニューの開放状況
	    )
        {
			json = new PlayerJson();
			json.act_point = act_point;
			json.act_point_max = act_point_max;
			json.act_point_remaining_seconds = act_point_remaining_seconds;
			json.act_point_healing_time_seconds = act_point_healing_time_seconds;
			json.vacance_point = vacance_point;
			json.clan_point = clan_point;
			json.clanjewel = clanjewel;
			json.gokigen_point = gokigen_point;
			json.gokigen_point_max = gokigen_point_max;
			json.level = level;
			json.exp = exp;
			json.remaining_touch_count = remaining_touch_count;
			json.remaining_touch_time = remaining_touch_time;
            // The nested player is stored in its record form, so JSON mapping of this record
            // includes it.
            json.player = player.ToJson();
			json.friends_max = friends_max;
			// Only the character id is kept. The Character is looked up again whenever
			// FavoriteCharacter is read.
			json.favorite_character = favorite_character.Id.Get();
			json.comment = comment;
			json.max_kizuna_atack_damage = max_kizuna_atack_damage;
			json.clan_count_max = clan_count_max;
			json.clan_count_max_limit = clan_count_max_limit;
			// A null story is stored as a null id. Otherwise the story's integer id is stored.
			json.current_main_story = current_main_story == null ? (int?)null : current_main_story.Id.Get();
			json.tutorial_flag = tutorial_flag;
			json.menu_flag = menu_flag;
		}
        public int ActPoint
        {
			get {
				return json.act_point;
			}
			set {
				json.act_point = value;
			}
		}
        public int ActPointMax
        {
			get {
				return json.act_point_max;
			}
			set {
				json.act_point_max = value;
			}
		}
        /// <summary>
        /// Nullable, unlike the other AP fields, so a null value must be handled by readers.
        /// </summary>
        public int? ActPointRemainingSeconds
        {
			get {
				return json.act_point_remaining_seconds;
			}
			set {
				json.act_point_remaining_seconds = value;
			}
		}
        public int ActPointHealingTimeSeconds
        {
			get {
				return json.act_point_healing_time_seconds;
			}
			set {
				json.act_point_healing_time_seconds = value;
			}
		}
        public int VacancePoint
        {
			get {
				return json.vacance_point;
			}
			set {
				json.vacance_point = value;
			}
		}
        public int ClanPoint
        {
			get {
				return json.clan_point;
			}
			set {
				json.clan_point = value;
			}
		}
        public int Clanjewel
        {
			get {
				return json.clanjewel;
			}
			set {
				json.clanjewel = value;
			}
		}
        public int GokigenPoint
        {
			get {
				return json.gokigen_point;
			}
			set {
				json.gokigen_point = value;
			}
		}
        public int GokigenPointMax
        {
			get {
				return json.gokigen_point_max;
			}
			set {
				json.gokigen_point_max = value;
			}
		}
        public int Level
        {
			get {
				return json.level;
			}
			set {
				json.level = value;
			}
		}
        public int Exp
        {
			get {
				return json.exp;
			}
			set {
				json.exp = value;
			}
		}
        public int RemainingTouchCount
        {
			get {
				return json.remaining_touch_count;
			}
			set {
				json.remaining_touch_count = value;
			}
		}
        public int RemainingTouchTime
        {
			get {
				return json.remaining_touch_time;
			}
			set {
				json.remaining_touch_time = value;
			}
		}
        public global::Api.Models.Player.PlayerObject Player
        {
			get {
				// Builds a fresh wrapper around the nested record on every read, by way of that
				// type's own FromJson.
				return global::Api.Models.Player.PlayerObject.FromJson(json.player);
			}
			set {
				// The setter dereferences value, so a null assignment is not accepted here, unlike
				// CurrentMainStory.
				json.player = value.ToJson();
			}
		}
        public int FriendsMax
        {
			get {
				return json.friends_max;
			}
			set {
				json.friends_max = value;
			}
		}
        public Belririx.Masterdata.Character.Character FavoriteCharacter
        {
			get {
				// Turns the stored int into a tagged id and looks up the master-data Character on
				// each read.
				return Belririx.Masterdata.Character.Character.Get(Util.TaggedInt32<Belririx.Masterdata.Character.CharacterTag>.Make(json.favorite_character));
			}
			set {
				json.favorite_character = value.Id.Get();
			}
		}
        public string Comment
        {
			get {
				return json.comment;
			}
			set {
				json.comment = value;
			}
		}
        public int MaxKizunaAtackDamage
        {
			get {
				return json.max_kizuna_atack_damage;
			}
			set {
				json.max_kizuna_atack_damage = value;
			}
		}
        public int ClanCountMax
        {
			get {
				return json.clan_count_max;
			}
			set {
				json.clan_count_max = value;
			}
		}
        public int ClanCountMaxLimit
        {
			get {
				return json.clan_count_max_limit;
			}
			set {
				json.clan_count_max_limit = value;
			}
		}
        public Belririx.Masterdata.Story.MainStory CurrentMainStory
        {
			get {
				// The null check runs before the cast to int, so a missing story id gives a null
				// MainStory and not an exception.
				return json.current_main_story == null ? null : Belririx.Masterdata.Story.MainStory.Get(Util.TaggedInt32<Belririx.Masterdata.Story.MainStoryTag>.Make((int)json.current_main_story));
			}
			set {
				// Mirrors the getter, so a null story can be assigned and stored as a null id.
				json.current_main_story = value == null ? (int?)null : value.Id.Get();
			}
		}
        public int TutorialFlag
        {
			get {
				return json.tutorial_flag;
			}
			set {
				json.tutorial_flag = value;
			}
		}
        public string MenuFlag
        {
			get {
				return json.menu_flag;
			}
			set {
				json.menu_flag = value;
			}
		}

		/// <summary>
		/// Adopts the caller's record by reference, without a copy.
		/// </summary>
		public static PlayerObject FromJson(PlayerJson json){
			PlayerObject item = new PlayerObject ();
			item.json = json;
			return item;
		}

		public PlayerJson ToJson(){
			return json;
		}

		public override string ToString(){
			return JsonMapper.ToJson (json);
		}

		public PlayerObject Clone(){
			// Serializes to a JSON string and parses it back, so the clone owns its own
			// PlayerJson.
			return PlayerObject.FromJson(JsonMapper.ToObject<PlayerJson>(JsonMapper.ToJson(this.json)));
		}
	}
}
