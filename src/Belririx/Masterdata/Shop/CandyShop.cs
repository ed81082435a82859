/*
 * Exposes candy shop rows from a downloaded JSON master. They are loaded once, on the first Get or
 * All call, into a static array and a dictionary keyed by id. Price and reward come back as raw
 * ints, and the candy column is resolved into a Candy row through its own master on each read.
 */
using System.Linq;

namespace Belririx.Masterdata.Shop
{
    // キャンディショップ
    public class CandyShop
    {
        CandyShopJson json;
        CandyShop(CandyShopJson json)
        {
            this.json = json;
        }

        /// <summary>キャンディショップID</summary>
        public Util.TaggedInt32<CandyShopTag> Id
        {
            get { return Util.TaggedInt32<CandyShopTag>.Make(json.id); }
        }

        /// <summary>価格</summary>
        public int Price
        {
            get { return json.price; }
        }

        /// <summary>キャンディ</summary>
        public Belririx.Masterdata.Candy.Candy Candy
        {
            // The candy column is not nullable, so a lookup is made on every read, with no caching
            // here.
            get { return Belririx.Masterdata.Candy.Candy.Get(Util.TaggedInt32<Belririx.Masterdata.Candy.CandyTag>.Make(json.candy)); }
        }

        /// <summary>報酬</summary>
        public int Reward
        {
            get { return json.reward; }
        }

        static void Load()
        {
            // Array null-check keeps the load to a single parse.
            if (CandyShop.staticArray != null) return;
            var text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Shop/CandyShop");
            var json = LitJson.JsonMapper.ToObject<CandyShopJson[]>(text);
            staticArray = json.Select(x => new CandyShop(x)).ToArray();
            // A repeated id throws ArgumentException from ToDictionary.
            staticDict = staticArray.ToDictionary(x => x.Id.Get());
        }

        static CandyShop[] staticArray;
        static System.Collections.Generic.Dictionary<int, CandyShop> staticDict;

        public static CandyShop Get(Util.TaggedInt32<CandyShopTag> id)
        {
            Load();
            // An unknown id throws KeyNotFoundException.
            return staticDict[id.Get()];
        }

        public static CandyShop[] All()
        {
            Load();
            return staticArray;
        }

        public override string ToString()
        {
            return LitJson.JsonMapper.ToJson(json);
        }

        public CandyShop Clone()
        {
            // The JSON round trip gives the clone an independent backing row.
            return new CandyShop(LitJson.JsonMapper.ToObject<CandyShopJson>(LitJson.JsonMapper.ToJson(json)));
        }
    }
}
