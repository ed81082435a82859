/*
 * Reads the expression master table once from a downloaded JSON resource and serves its rows by id
 * or as an array. Each row carries a name, an ExpressionType and four floats X1, Y1, X2 and Y2.
 * Load runs on the first Get or All and fills the static array and id dictionary that later calls
 * share.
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
    /// (generated from Expression)
    /// </summary>
    internal class ExpressionJson
    {
        public int id;
        public string name;
        /// <summary>
        /// Converted by an unchecked cast, so a number outside ExpressionType's members still
        /// yields a value.
        /// </summary>
        public int expression_type;
        /// <summary>
        /// Passed through unchanged; this code gives them no units or range.
        /// </summary>
        public float x1;
        public float y1;
        public float x2;
        public float y2;
    }

    public class Expression
    {
        ExpressionJson json;

        static Expression[] staticArray;
        static Dictionary<int, Expression> staticDict;

        Expression(ExpressionJson json)
        {
            this.json = json;
        }

        // ID(Int32)
        public TaggedInt32<ExpressionTag> Id { get { return TaggedInt32<ExpressionTag>.Make(json.id); }}
        // 表情(String)
        public string Name { get { return json.name; }}
        // 表情種別(ExpressionType)
        public ExpressionType ExpressionType { get { return (ExpressionType)json.expression_type; }}
        // X1(Single)
        public float X1 { get { return json.x1; }}
        // Y1(Single)
        public float Y1 { get { return json.y1; }}
        // X2(Single)
        public float X2 { get { return json.x2; }}
        // Y2(Single)
        public float Y2 { get { return json.y2; }}

        // データをロード
        static void Load()
        {
            if (staticArray != null)
            {
                return;
            }

            string text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Clan/Expression");
            ExpressionJson[] array = JsonMapper.ToObject<ExpressionJson[]>(text);

            staticArray =  (from x in array select new Expression(x)).ToArray();
            // A repeated id in the resource makes ToDictionary throw ArgumentException.
            staticDict = staticArray.ToDictionary(x => x.Id.Get());
        }

        public static Expression Get(TaggedInt32<ExpressionTag> id)
        {
            Load();
            // Throws KeyNotFoundException when the id has no row.
            return staticDict[id.Get()];
        }

        // 配列で全件を取得
        public static Expression[] All()
        {
            Load();
            return staticArray;
        }

        public override string ToString()
        {
            return JsonMapper.ToJson(json);
        }

        public Expression Clone()
        {
            // Serializes and reparses the record, so the clone has its own record.
            return new Expression(JsonMapper.ToObject<ExpressionJson>(JsonMapper.ToJson(json)));
        }
    }
}
