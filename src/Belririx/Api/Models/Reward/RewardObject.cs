/*
 * Defines reward records and their typed wrappers. BlindRewardObject holds just a drop table
 * detail id. RewardObject keeps one RewardJson for every kind of reward: reward_type says which
 * kind it is, and the id and record fields for other kinds stay null. Properties convert between
 * stored ids and master-data lookups, or nested player records, on each access. Make builds a
 * reward from a type, an id and a value. Rarity picks a rarity source by reward type.
 */
using Belririx.Api.Models.Clan;
using Belririx.Api.Models.Equipment;
using Belririx.Api.Models.Reward;
using Belririx.Masterdata.Reward;

using Belririx.Masterdata.Battle;
using Belririx.Masterdata.Clan;
using Belririx.Masterdata.Equipment;
using Belririx.Masterdata.Item;
using Belririx.Masterdata.Costume;
using Belririx.Masterdata.Candy;

using LitJson;
using EquipmentJson = Belririx.Api.Models.Equipment.EquipmentJson;
using ClanJson = Belririx.Api.Models.Clan.ClanJson;

namespace Belririx.Api.Models.Reward
{

    /// <summary>
    /// Holds only the integer id of a drop table detail.
    /// </summary>
    public class BlindRewardJson
    {
	    public int droptable_detail;
    }

    public class BlindRewardObject
	{
		private BlindRewardJson json; // bless C#, don't have to write getter/setter for this
		private BlindRewardObject () {}

        public BlindRewardObject (DroptableDetail droptable_detail)
        {
			json = new BlindRewardJson();
			// The argument is dereferenced, so a null DroptableDetail is not accepted.
			json.droptable_detail = droptable_detail.Id.Get();
		}

        public DroptableDetail DroptableDetail
        {
			get {
				// The master-data entry is looked up from the stored id on each read.
				return DroptableDetail.Get(Util.TaggedInt32<DroptableDetailTag>.Make(json.droptable_detail));
			}
			set {
				json.droptable_detail = value.Id.Get();
			}
		}

		/// <summary>
		/// Stores the caller's record by reference, with no copy.
		/// </summary>
		public static BlindRewardObject FromJson(BlindRewardJson json){
			BlindRewardObject item = new BlindRewardObject ();
			item.json = json;
			return item;
		}

		public BlindRewardJson ToJson(){
			return json;
		}

		public override string ToString(){
			return JsonMapper.ToJson (json);
		}

		public BlindRewardObject Clone(){
			// A JSON round trip gives the copy its own record.
			return BlindRewardObject.FromJson(JsonMapper.ToObject<BlindRewardJson>(JsonMapper.ToJson(this.json)));
		}
	}

	/// <summary>
	/// One shape for all reward kinds. Nullable fields belong to kinds other than the one in
	/// reward_type and are left null there.
	/// </summary>
	public class RewardJson
	{
	    public int reward_type;			                                // 報酬の種類を表す定数
	    public int? clan; // Nullable
	    public ClanJson player_clan;	                                // 仲間報酬プレイヤデータ
	    public int? item; // Nullable
	    public int? gacha_ticket; // Nullable
		public int? equipment; // Nullable
	    public EquipmentJson player_equipment;
	    public int? costume; // Nullable
	    public int? candy; // Nullable
	    public int? special_battle; // Nullable
	    public int? value; // Nullable
	    public int? battle_reward_id; // Nullable
	    public int? drop_table_detail_id; // Nullable
	    public bool? already_owned; // Nullable
	    public int? param; // Nullable
    }

    public class RewardObject
    {
		/// <summary>
		/// Every property reads and writes this record directly.
		/// </summary>
		private RewardJson json; // bless C#, don't have to write getter/setter for this
		private RewardObject () {}

        /// <summary>
        /// Each reference argument may be null and is stored as a null id or null record, so
        /// callers pass only the parts that fit the reward type.
        /// </summary>
        public RewardObject (
		    RewardType reward_type, 			                                // 報酬の種類を表す定数
		    Belririx.Masterdata.Clan.Clan clan,
		    ClanObject player_clan,	                                // 仲間報酬プレイヤデータ
		    Belririx.Masterdata.Item.Item item,
		    GachaTicket gacha_ticket,
		    Belririx.Masterdata.Equipment.Equipment equipment,
		    EquipmentObject player_equipment,
		    Belririx.Masterdata.Costume.Costume costume,
		    Belririx.Masterdata.Candy.Candy candy,
		    SpecialBattle special_battle,
		    int? value,
		    int? battle_reward_id,
		    int? drop_table_detail_id,
		    bool? already_owned,
		    int? param
        )
        {
			json = new RewardJson();
			// The enum is stored as its int value for the JSON mapper.
			json.reward_type = (int)reward_type;
			json.clan = clan == null ? (int?) null : clan.Id.Get();
			json.player_clan = player_clan == null ? null : player_clan.ToJson();
			json.item = item == null ? (int?) null : item.Id.Get();
			json.gacha_ticket = gacha_ticket == null ? (int?) null : gacha_ticket.Id.Get();
			json.equipment = equipment == null ? (int?) null : equipment.Id.Get();
			json.player_equipment = player_equipment == null ? null : player_equipment.ToJson();
			json.costume = costume == null ? (int?) null : costume.Id.Get();
			json.candy = candy == null ? (int?) null : candy.Id.Get();
			json.special_battle = special_battle == null ? (int?) null : special_battle.Id.Get();
			json.value = value;
			json.battle_reward_id = battle_reward_id;
			json.drop_table_detail_id = drop_table_detail_id;
			json.already_owned = already_owned;
			json.param = param;
		}

        public RewardType RewardType
        {
			get {
				return (RewardType)json.reward_type;
			}
			set {
				json.reward_type = (int)value;
			}
		}
        public Belririx.Masterdata.Clan.Clan Clan
        {
			get {
				// The null check comes before the int cast, because casting a null int? would
				// throw.
				return json.clan == null ? null : Belririx.Masterdata.Clan.Clan.Get(Util.TaggedInt32<Belririx.Masterdata.Clan.ClanTag>.Make((int)json.clan));
			}
			set {
				json.clan = value == null ? (int?) null : value.Id.Get();
			}
		}

        // 仲間報酬プレイヤデータ
        public ClanObject PlayerClan
        {
			get {
				return json.player_clan == null ? null : ClanObject.FromJson(json.player_clan);
			}
			set {
				// The cast gives both branches of the conditional the type ClanJson.
				json.player_clan = value == null ? (ClanJson)null : value.ToJson();
			}
		}

        public Belririx.Masterdata.Item.Item Item
        {
			get {
				return json.item == null ? null : Belririx.Masterdata.Item.Item.Get(Util.TaggedInt32<Belririx.Masterdata.Item.ItemTag>.Make((int)json.item));
			}
			set {
				json.item = value == null ? (int?) null : value.Id.Get();
			}
		}

        public GachaTicket GachaTicket
        {
			get {
				return json.gacha_ticket == null ? null : GachaTicket.Get(Util.TaggedInt32<Belririx.Masterdata.Item.GachaTicketTag>.Make((int)json.gacha_ticket));
			}
			set {
				json.gacha_ticket = value == null ? (int?) null : value.Id.Get();
			}
		}

        public Belririx.Masterdata.Equipment.Equipment Equipment
        {
			get {
				return json.equipment == null ? null : Belririx.Masterdata.Equipment.Equipment.Get(Util.TaggedInt32<Belririx.Masterdata.Equipment.EquipmentTag>.Make((int)json.equipment));
			}
			set {
				json.equipment = value == null ? (int?) null : value.Id.Get();
			}
		}

        public EquipmentObject PlayerEquipment
        {
			get {
				return json.player_equipment == null ? null : EquipmentObject.FromJson(json.player_equipment);
			}
			set {
				json.player_equipment = value == null ? null : value.ToJson();
			}
		}

        public Belririx.Masterdata.Costume.Costume Costume
        {
			get {
				return json.costume == null ? null : Belririx.Masterdata.Costume.Costume.Get(Util.TaggedInt32<Belririx.Masterdata.Costume.CostumeTag>.Make((int)json.costume));
			}
			set {
				json.costume = value == null ? (int?) null : value.Id.Get();
			}
		}

        public Belririx.Masterdata.Candy.Candy Candy
        {
			get {
				return json.candy == null ? null : Belririx.Masterdata.Candy.Candy.Get(Util.TaggedInt32<Belririx.Masterdata.Candy.CandyTag>.Make((int)json.candy));
			}
			set {
				json.candy = value == null ? (int?) null : value.Id.Get();
			}
		}

        public SpecialBattle SpecialBattle
        {
			get {
				return json.special_battle == null ? null : SpecialBattle.Get(Util.TaggedInt32<Belririx.Masterdata.Battle.SpecialBattleTag>.Make((int)json.special_battle));
			}
			set {
				json.special_battle = value == null ? (int?) null : value.Id.Get();
			}
		}

        public int? Value
        {
			get {
				return json.value;
			}
			set {
				json.value = value;
			}
		}
        public int? BattleRewardId
        {
			get {
				return json.battle_reward_id;
			}
			set {
				json.battle_reward_id = value;
			}
		}
        public int? DropTableDetailId
        {
			get {
				return json.drop_table_detail_id;
			}
			set {
				json.drop_table_detail_id = value;
			}
		}

        // すでに所持しているがget_rewardでもらえるサーバーキャンディ等の場合のみ、trueの値を持つ。
        public bool? AlreadyOwned
        {
			get {
				return json.already_owned;
			}
			set {
				json.already_owned = value;
			}
		}

        // 報酬パラメータ
        public int? Param
        {
			get {
				return json.param;
			}
			set {
				json.param = value;
			}
		}

		public static RewardObject FromJson(RewardJson json){
			RewardObject item = new RewardObject ();
			item.json = json;
			return item;
		}

		public RewardJson ToJson(){
			return json;
		}

		public override string ToString(){
			return JsonMapper.ToJson (json);
		}

		public RewardObject Clone(){
			return RewardObject.FromJson(JsonMapper.ToObject<RewardJson>(JsonMapper.ToJson(this.json)));
		}

        /// <summary>
        /// Resolves id to a master-data entry only for Clan, Item, GachaTicket, Costume and Candy.
        /// For those five types id must not be null, since casting a null int? throws
        /// InvalidOperationException. For any other type no lookup happens and every master-data
        /// reference stays null. For example, Make(RewardType.Item, 5, 3) looks up Item 5, stores
        /// value 3 and also stores 5 as battle_reward_id.
        /// </summary>
        public static RewardObject Make(RewardType type, int? id, int? value)
        {
			Belririx.Masterdata.Clan.Clan clan_master = null;
            ClanObject clan = null;
            Belririx.Masterdata.Item.Item item = null;
			GachaTicket gacha_ticket = null;
			Belririx.Masterdata.Equipment.Equipment equipment_master = null;
			EquipmentObject equipment = null;
			Belririx.Masterdata.Costume.Costume costume = null;
			Belririx.Masterdata.Candy.Candy candy = null;
			SpecialBattle special_battle = null;

            // No default branch, so unknown types fall through with nothing resolved.
            switch (type)
            {
				case RewardType.Clan:
					clan_master = Belririx.Masterdata.Clan.Clan.Get(Util.TaggedInt32<ClanTag>.Make((int)id));
					break;
				case RewardType.Item:
					item = Belririx.Masterdata.Item.Item.Get(Util.TaggedInt32<ItemTag>.Make((int)id));
					break;
				case RewardType.GachaTicket:
					gacha_ticket = GachaTicket.Get(Util.TaggedInt32<GachaTicketTag>.Make((int)id));
					break;
				case RewardType.Costume:
					costume = Belririx.Masterdata.Costume.Costume.Get(Util.TaggedInt32<CostumeTag>.Make((int)id));
					break;
				case RewardType.Candy:
					candy = Belririx.Masterdata.Candy.Candy.Get(Util.TaggedInt32<CandyTag>.Make((int)id));
					break;
            }

			// Player clan, equipment records and special battle are always null from this path.
			// already_owned is set to false, and drop_table_detail_id and param are null.
			return new RewardObject(
				type, 			                                // 報酬の種類を表す定数
				clan_master,
				clan,	                                // 仲間報酬プレイヤデータ
				item,
				gacha_ticket, 
				equipment_master,
				equipment,
				costume,
				candy,
				special_battle,
				value,
				id,
				null,
				false,
				null
			);
        }

        // Hacky way to do this, but okay
		public int Rarity
		{
			// Candy ids up to 4 give 1 and higher ids give 2: candy 4 gives 1, candy 5 gives 2.
			// Clan, Costume and Item use the master entry's own rarity, and every other type gives
			// 1. For those four cases the matching id must be set, or the property returns null
			// and the member access throws NullReferenceException.
			get
			{
				switch (RewardType)
				{
					case RewardType.Candy:
						return (Candy.Id.Get() <= 4) ? 1 : 2;
					case RewardType.Clan:
						return Clan.Rarity;
					case RewardType.Costume:
						return Costume.Rarelity;
					case RewardType.Item:
						return Item.Rarity;
					default:
						return 1;
				}
			}
		}
	}

}
