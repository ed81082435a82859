/*
 * Ten item categories numbered one to ten, from Invite to Bromide.
 */
namespace Belririx.Masterdata.Item {
	/// <summary>アイテムカテゴリ</summary>
	public enum Category {
		Invite = 1,
		Speak = 2,
		Camera = 3,
		Touch = 4,
		Costume = 5,
		Evolution = 6,
		Comment = 7,
		Profile = 8,
		Ticket = 9,
		Bromide = 10,
	}
}
