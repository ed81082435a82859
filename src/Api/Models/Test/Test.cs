/*
 * Stores a test record in its JSON shape: relations as integer ids, enums as their int values, and
 * the optional ones as nullable ints. TestObject converts on each access, turning ids back into
 * TestRelation through TestRelation.Get and ints back into TestEnum by a cast, so relations and
 * enums sit in the record as plain numbers that LitJson can write. FromJson and ToJson share the
 * record, and Clone copies it through a JSON round trip.
 */
using System;
using LitJson;
using Util;

namespace Api.Models.Test
{
    /// <summary>
    /// テストです
    /// </summary>
    public class TestJson
    {
        /// <summary>
        /// 名前
        /// </summary>
        public string name;

        /// <summary>
        /// 必須のリレーション
        /// </summary>
        public int relation;

        /// <summary>
        /// 任意のリレーション
        /// </summary>
        public int? nullable_relation;

        /// <summary>
        /// 必須の列挙型
        /// </summary>
        public int enum_value;

        /// <summary>
        /// 任意の列挙型
        /// </summary>
        public int? nullable_enum_value;

        /// <summary>
        /// 更新日時
        /// </summary>
        public DateTime? updated_at;
    }

    public class TestObject
    {
        private TestJson json;

        private TestObject() { }

        /// <summary>
        /// イミュータブルのテストオブジェクトを作る
        /// </summary>
        public TestObject(string name, global::Masterdata.Test.TestRelation relation, global::Masterdata.Test.TestRelation nullable_relation, global::Masterdata.Test.TestEnum enum_value, global::Masterdata.Test.TestEnum? nullable_enum_value, DateTime? updated_at)
        {
            json = new TestJson();
            json.name = name;
            // relation is read without a null check, so it must be given; nullable_relation below
            // may be null and is then stored as a JSON null.
            json.relation = relation.Id.Get();
            json.nullable_relation = nullable_relation == null ? (int?)null : nullable_relation.Id.Get();
            json.enum_value = (int)enum_value;
            // A missing enum stays null rather than becoming 0, so the record can tell an absent
            // value from the enum value 0.
            json.nullable_enum_value = nullable_enum_value.HasValue ? (int?)nullable_enum_value.Value : (int?)null;
            json.updated_at = updated_at;
        }

        // 名前

        public string Name
        {
            get { return json.name; }
            set { json.name = value; }
        }

        // 必須のリレーション

        public global::Masterdata.Test.TestRelation Relation
        {
            // Looks the relation up again from the stored id on every read, so the result is
            // whatever TestRelation.Get returns for that id at that time.
            get { return global::Masterdata.Test.TestRelation.Get(TaggedInt32<global::Masterdata.Test.TestRelationTag>.Make(json.relation)); }
            set { json.relation = value.Id.Get(); }
        }

        // 任意のリレーション

        public global::Masterdata.Test.TestRelation NullableRelation
        {
            get { return json.nullable_relation.HasValue ? global::Masterdata.Test.TestRelation.Get(TaggedInt32<global::Masterdata.Test.TestRelationTag>.Make(json.nullable_relation.Value)) : null; }
            set { json.nullable_relation = value == null ? (int?)null : value.Id.Get(); }
        }

        // 必須の列挙型

        public global::Masterdata.Test.TestEnum EnumValue
        {
            // A plain cast does no range check: a stored 7 reads back as (TestEnum)7 even if no
            // member has that value.
            get { return (global::Masterdata.Test.TestEnum)json.enum_value; }
            set { json.enum_value = (int)value; }
        }

        // 任意の列挙型

        public global::Masterdata.Test.TestEnum? NullableEnumValue
        {
            // Null in the record reads as null; any number is cast the same unchecked way as in
            // EnumValue.
            get { return json.nullable_enum_value != null ? (global::Masterdata.Test.TestEnum?)json.nullable_enum_value.Value : (global::Masterdata.Test.TestEnum?)null; }
            set { json.nullable_enum_value = value != null ? (int?)value.Value : (int?)null; }
        }

        // 更新日時

        public DateTime? UpdatedAt
        {
            get { return json.updated_at; }
            set { json.updated_at = value; }
        }

        public static TestObject FromJson(TestJson json)
        {
            var obj = new TestObject();

            obj.json = json;

            return obj;
        }

        public TestJson ToJson()
        {
            return json;
        }

        public override string ToString()
        {
            return JsonMapper.ToJson(json);
        }

        public TestObject Clone()
        {
            return FromJson(JsonMapper.ToObject<TestJson>(JsonMapper.ToJson(json)));
        }
    }
}
