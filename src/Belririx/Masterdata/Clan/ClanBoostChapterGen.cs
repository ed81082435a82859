/*
 * Lazily loads the clan boost chapter table from its downloaded JSON resource and looks records up
 * by id or returns them all. Load fills the shared static array and id dictionary on the first Get
 * or All call and returns at once afterwards. Getters expose the record's fields unchanged.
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
    /// クラン強化章(generated from ClanBoostChapter)
    /// </summary>
    internal class ClanBoostChapterJson
    {
        /// <summary>
        /// LitJson fills these fields by name, so they must keep the JSON key spelling.
        /// </summary>
        public int id;
        public string cid;
        public int chapter;
        public int specialId;
        public string name;
    }

    public class ClanBoostChapter
    {
        ClanBoostChapterJson json;

        /// <summary>
        /// Stays null until the first Load builds it.
        /// </summary>
        static ClanBoostChapter[] staticArray;
        static Dictionary<int, ClanBoostChapter> staticDict;

        /// <summary>
        /// Private; callers receive instances from Get, All or Clone.
        /// </summary>
        ClanBoostChapter(ClanBoostChapterJson json)
        {
            this.json = json;
        }

        // ID(Int32)
        public TaggedInt32<ClanBoostChapterTag> Id { get { return TaggedInt32<ClanBoostChapterTag>.Make(json.id); }}
        // クランID(String)
        public string Cid { get { return json.cid; }}
        // 章(Int32)
        public int Chapter { get { return json.chapter; }}
        // スペシャルクランID(Int32)
        public int Specialid { get { return json.specialId; }}
        // クラン名(String)
        public string Name { get { return json.name; }}

        // データをロード
        static void Load()
        {
            if (staticArray != null)
            {
                return;
            }

            string text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Clan/ClanBoostChapter");
            ClanBoostChapterJson[] array = JsonMapper.ToObject<ClanBoostChapterJson[]>(text);

            // Keeps the file's record order, which All exposes.
            staticArray =  (from x in array select new ClanBoostChapter(x)).ToArray();
            staticDict = staticArray.ToDictionary(x => x.Id.Get());
        }

        public static ClanBoostChapter Get(TaggedInt32<ClanBoostChapterTag> id)
        {
            Load();
            // Throws KeyNotFoundException for an id not in the table.
            return staticDict[id.Get()];
        }

        // 配列で全件を取得
        public static ClanBoostChapter[] All()
        {
            Load();
            // The shared cached array, not a copy.
            return staticArray;
        }

        public override string ToString()
        {
            return JsonMapper.ToJson(json);
        }

        public ClanBoostChapter Clone()
        {
            return new ClanBoostChapter(JsonMapper.ToObject<ClanBoostChapterJson>(JsonMapper.ToJson(json)));
        }
    }
}
