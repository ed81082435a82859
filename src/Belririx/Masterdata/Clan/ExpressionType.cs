/*
 * Bezier, numbered one, is the only formula kind listed here.
 */
namespace Belririx.Masterdata.Clan {
	/// <summary>属性間の数式</summary>
	public enum ExpressionType {
		Bezier = 1,
	}
}
