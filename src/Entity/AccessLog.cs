namespace Entity
{
    /// <summary>
    /// アクセス履歴保存用の型定義.
    /// </summary>
    public class AccessLog
    {
        /// <summary>
        /// アクセスを試行した回数
        /// </summary>
        public int TryCount = 0;
        /// <summary>
        /// データ取得出来た回数
        /// </summary>
        public int ResCount = 0;
        /// <summary>
        /// 失敗回数
        /// </summary>
        public int ErrCount = 0;
        /// <summary>
        /// パスにアクセスして処理が返ってくるまでの合計秒数
        /// </summary>
        public float totalTime = 0;
    }
}
