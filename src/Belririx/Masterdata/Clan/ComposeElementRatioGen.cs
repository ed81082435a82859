/*
 * Holds the compose element ratio master table, read once from a downloaded JSON resource and
 * cached in static fields. Each row pairs an id with a MatchedElement flag and a float Ratio. Rows
 * are reached by id through Get or in file order through All, and both trigger the one-time Load.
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
    /// クランコンポーズ属性確率(generated from ComposeElementRatio)
    /// </summary>
    internal class ComposeElementRatioJson
    {
        public int id;
        /// <summary>
        /// The underscored name matches the JSON key that LitJson maps by name; the property
        /// renames it to MatchedElement.
        /// </summary>
        public bool matched_element;
        public float ratio;
    }

    public class ComposeElementRatio
    {
        ComposeElementRatioJson json;

        static ComposeElementRatio[] staticArray;
        static Dictionary<int, ComposeElementRatio> staticDict;

        ComposeElementRatio(ComposeElementRatioJson json)
        {
            this.json = json;
        }

        // ID(Int32)
        public TaggedInt32<ComposeElementRatioTag> Id { get { return TaggedInt32<ComposeElementRatioTag>.Make(json.id); }}
        // 同属性合成?(Boolean)
        public bool MatchedElement { get { return json.matched_element; }}
        // 確率(Single)
        public float Ratio { get { return json.ratio; }}

        // データをロード
        static void Load()
        {
            if (staticArray != null)
            {
                return;
            }

            string text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Clan/ComposeElementRatio");
            ComposeElementRatioJson[] array = JsonMapper.ToObject<ComposeElementRatioJson[]>(text);

            staticArray =  (from x in array select new ComposeElementRatio(x)).ToArray();
            // With rows 1 and 2 the index holds keys 1 and 2; a repeated id throws here.
            staticDict = staticArray.ToDictionary(x => x.Id.Get());
        }

        public static ComposeElementRatio Get(TaggedInt32<ComposeElementRatioTag> id)
        {
            Load();
            return staticDict[id.Get()];
        }

        // 配列で全件を取得
        public static ComposeElementRatio[] All()
        {
            Load();
            return staticArray;
        }

        public override string ToString()
        {
            // Uses the record's field names, so the key reads matched_element.
            return JsonMapper.ToJson(json);
        }

        public ComposeElementRatio Clone()
        {
            return new ComposeElementRatio(JsonMapper.ToObject<ComposeElementRatioJson>(JsonMapper.ToJson(json)));
        }
    }
}
