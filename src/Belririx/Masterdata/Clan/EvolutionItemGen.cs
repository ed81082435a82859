/*
 * Caches the evolution item master table, id and name pairs read once from a downloaded JSON
 * resource. EvolutionNeedItem resolves its material reference through Get here, so this table
 * loads the first time that reference is read.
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
    /// クラン進化素材ID(generated from EvolutionItem)
    /// </summary>
    internal class EvolutionItemJson
    {
        /// <summary>
        /// The id becomes the dictionary key and the TaggedInt32 Id.
        /// </summary>
        public int id;
        public string name;
    }

    public class EvolutionItem
    {
        EvolutionItemJson json;

        static EvolutionItem[] staticArray;
        static Dictionary<int, EvolutionItem> staticDict;

        EvolutionItem(EvolutionItemJson json)
        {
            this.json = json;
        }

        // ID(Int32)
        public TaggedInt32<EvolutionItemTag> Id { get { return TaggedInt32<EvolutionItemTag>.Make(json.id); }}
        // 名前(String)
        public string Name { get { return json.name; }}

        // データをロード
        static void Load()
        {
            // Skips work once the array is built, so repeated lookups cost only a dictionary read.
            if (staticArray != null)
            {
                return;
            }

            string text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Clan/EvolutionItem");
            EvolutionItemJson[] array = JsonMapper.ToObject<EvolutionItemJson[]>(text);

            staticArray =  (from x in array select new EvolutionItem(x)).ToArray();
            staticDict = staticArray.ToDictionary(x => x.Id.Get());
        }

        public static EvolutionItem Get(TaggedInt32<EvolutionItemTag> id)
        {
            Load();
            // With items 1 and 2 loaded, Get(Make(2)) returns item 2 and Get(Make(9)) throws
            // KeyNotFoundException.
            return staticDict[id.Get()];
        }

        // 配列で全件を取得
        public static EvolutionItem[] All()
        {
            Load();
            return staticArray;
        }

        public override string ToString()
        {
            // Serializes the record, giving its id and name keys.
            return JsonMapper.ToJson(json);
        }

        public EvolutionItem Clone()
        {
            return new EvolutionItem(JsonMapper.ToObject<EvolutionItemJson>(JsonMapper.ToJson(json)));
        }
    }
}
