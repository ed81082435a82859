namespace Belririx.Masterdata.Scenario
{
    // 選択肢コマンド

    class SelectionCommandJson
    {
        /// <summary>
        /// The field names must match the JSON keys.
        /// </summary>
        public int id; // 選択肢コマンドID
        public int scenario; // シナリオ
        public string tag1; // 選択肢1のタグ
        public string tag2; // 選択肢2のタグ
        public string tag3; // 選択肢3のタグ
        /// <summary>
        /// Not nullable, so an absent key reads as zero.
        /// </summary>
        public int repeat_type; // リピートタイプ
        public string command; // コマンド
        public string param1; // 引数1
        public string param2; // 引数2
        public string param3; // 引数3
        public string param4; // 引数4
    }
}
