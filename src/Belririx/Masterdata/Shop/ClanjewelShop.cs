/*
 * Wraps clan jewel shop rows, each a price, a reward described by type, id and amount, an exchange
 * limit and an optional reset period. Load parses the downloaded JSON once on the first Get or All
 * and keeps a static array plus a dictionary keyed by id. Getters return the stored numbers,
 * converting only the reward type and reset period to enums.
 */
using System.Linq;

namespace Belririx.Masterdata.Shop
{
    // クラン・ジュエルショップ
    public class ClanjewelShop
    {
        ClanjewelShopJson json;
        ClanjewelShop(ClanjewelShopJson json)
        {
            this.json = json;
        }

        /// <summary>クランジュエルショップID</summary>
        public Util.TaggedInt32<ClanjewelShopTag> Id
        {
            get { return Util.TaggedInt32<ClanjewelShopTag>.Make(json.id); }
        }

        /// <summary>価格</summary>
        public int Price
        {
            get { return json.price; }
        }

        /// <summary>報酬種別</summary>
        public Belririx.Masterdata.Reward.RewardType RewardType
        {
            // The int is cast without checking that it names a RewardType member.
            get { return (Belririx.Masterdata.Reward.RewardType)json.reward_type; }
        }

        /// <summary>報酬ID</summary>
        public int RewardId
        {
            get { return json.reward_id; }
        }

        /// <summary>報酬</summary>
        public int Reward
        {
            get { return json.reward; }
        }

        /// <summary>交換可能回数</summary>
        public int ExchangeCount
        {
            get { return json.exchange_count; }
        }

        /// <summary>クランジュエル回数リセット期間</summary>
        public ClanjewelResetType? ClanjewelResetType
        {
            get
            {
                var value = json.clanjewel_reset_type;
                // An empty reset column stays null rather than becoming the enum's zero member.
                return value.HasValue
                    ? (ClanjewelResetType?)value.Value
                    : null;
            }
        }

        /// <summary>PLATINAトレードで1枚目の交換対象リストに含まれたかどうか</summary>
        public int IsListUp
        {
            // Returned as the raw int from the data, not as a bool; no particular value is
            // interpreted here.
            get { return json.is_list_up; }
        }

        static void Load()
        {
            // Guard so later calls reuse the parsed rows.
            if (ClanjewelShop.staticArray != null) return;
            var text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Shop/ClanjewelShop");
            var json = LitJson.JsonMapper.ToObject<ClanjewelShopJson[]>(text);
            staticArray = json.Select(x => new ClanjewelShop(x)).ToArray();
            // Duplicate ids throw during this first load.
            staticDict = staticArray.ToDictionary(x => x.Id.Get());
        }

        static ClanjewelShop[] staticArray;
        static System.Collections.Generic.Dictionary<int, ClanjewelShop> staticDict;

        public static ClanjewelShop Get(Util.TaggedInt32<ClanjewelShopTag> id)
        {
            Load();
            // A missing id throws KeyNotFoundException.
            return staticDict[id.Get()];
        }

        public static ClanjewelShop[] All()
        {
            Load();
            return staticArray;
        }

        public override string ToString()
        {
            return LitJson.JsonMapper.ToJson(json);
        }

        public ClanjewelShop Clone()
        {
            // Clones through a JSON round trip, giving a separate backing row.
            return new ClanjewelShop(LitJson.JsonMapper.ToObject<ClanjewelShopJson>(LitJson.JsonMapper.ToJson(json)));
        }
    }
}
