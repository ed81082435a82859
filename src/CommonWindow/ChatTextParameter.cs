//
// チャットのテキスト
//


namespace CommonWindow
{
	/// <summary>
	/// Holds one chat line: speaker, text, balloon, whether the line is the player's own, and
	/// stamp.
	/// </summary>
	class ChatTextParameter
	{
		public string Cid { get; set; }
		public string Text { get; set; }

		public BalloonParameter BalloonParam { get; set; }		//!< フキダシ
		public bool IsMyText { get; set; }						//!< 自分のセリフか
		public string Stamp { get; set; }						//!< スタンプの絵
	}
}
