namespace Belririx.Masterdata.Story
{
    // コンディション

    class ConditionJson
    {
        /// <summary>
        /// The field names must match the JSON keys; the comparison fields stay strings.
        /// </summary>
        public int id; // コンディションID
        public int condition_type; // コンディションタイプ
        public string compare_target; // 比較対象
        public string compare_type; // 比較方法
        public string compare_value; // 比較値
    }
}
