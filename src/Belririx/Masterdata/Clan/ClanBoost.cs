/*
 * Loads the clan boost master table from a downloaded JSON resource on first use and serves
 * read-only wrappers over its records. Get and All both call Load, which parses the whole table,
 * wraps each record and caches the results in two static fields shared by every caller. Property
 * getters read straight from the wrapped record on each access.
 */
using System;
using LitJson;
using Util;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Belririx.Masterdata.Clan
{
    /// <summary>
    /// クラン強化(generated from ClanBoost)
    /// </summary>
    public class ClanBoost
    {
        ClanBoostJson json;

        /// <summary>
        /// Written only by Load and used as its loaded flag; All returns this same array.
        /// </summary>
        static ClanBoost[] staticArray;
        /// <summary>
        /// Index over staticArray by record id, e.g. records with ids 3 and 7 give keys 3 and 7.
        /// </summary>
        static Dictionary<int, ClanBoost> staticDict;

        ClanBoost(ClanBoostJson json)
        {
            this.json = json;
        }

        // ID(Int32)
        public TaggedInt32<ClanBoostTag> Id { get { return TaggedInt32<ClanBoostTag>.Make(json.id); }}
        // クランID(String)
        public string Cid { get { return json.cid; }}
        // 章(Int32)
        public int Chapter { get { return json.chapter; }}
        // スペシャルクランID(Int32)
        public int Specialid { get { return json.specialId; }}
        // 強化番号(Int32)
        public int Boostnumber { get { return json.boostNumber; }}
        // 強化クラン名(String)
        public string Boostname { get { return json.boostName; }}
        // 数量(Int32)
        public int Numclans { get { return json.numClans; }}
        // 必要クラン数(Int32)
        public int Requireclans { get { return json.requireClans; }}
        // クランID1(Int32)
        public int Clanid1 { get { return json.clanId1; }}
        // クランID2(Int32)
        public int Clanid2 { get { return json.clanId2; }}
        // クランID3(Int32)
        public int Clanid3 { get { return json.clanId3; }}
        // クランID4(Int32)
        public int Clanid4 { get { return json.clanId4; }}
        // クランID5(Int32)
        public int Clanid5 { get { return json.clanId5; }}
        // クラン効果種別(String)
        public string Kind { get { return json.kind; }}
        // 効果値(Int32)
        public int Param { get { return json.param; }}
        // イベントタグ(String)
        public string Eventtag { get { return json.eventTag; }}
        // キャプション(String)
        public string Description { get { return json.description; }}
        // クラン種別キャプション(String)
        public string Kinddescription { get { return json.kindDescription; }}

        // データをロード
        static void Load()
        {
            // The array is the loaded flag, and it is assigned before the dictionary.
            if (staticArray != null)
            {
                return;
            }

            string text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Clan/ClanBoost");
            ClanBoostJson[] array = JsonMapper.ToObject<ClanBoostJson[]>(text);

            staticArray =  (from x in array select new ClanBoost(x)).ToArray();
            // A duplicate id makes ToDictionary throw after staticArray is already set.
            staticDict = staticArray.ToDictionary(x => x.Id.Get());
        }

        public static ClanBoost Get(TaggedInt32<ClanBoostTag> id)
        {
            Load();
            // An id absent from the table throws KeyNotFoundException, e.g. Get(Make(5)) when the
            // ids are 3 and 7.
            return staticDict[id.Get()];
        }

        // 配列で全件を取得
        public static ClanBoost[] All()
        {
            Load();
            return staticArray;
        }

        public override string ToString()
        {
            return JsonMapper.ToJson(json);
        }

        public ClanBoost Clone()
        {
            // Round-trips the record through JSON so the copy has its own record; the new wrapper
            // is not put in the cache.
            return new ClanBoost(JsonMapper.ToObject<ClanBoostJson>(JsonMapper.ToJson(json)));
        }
    }
}
