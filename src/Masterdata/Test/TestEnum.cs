/*
 * Two sample members, Test = 1 and Hoge = 2.
 */
namespace Masterdata.Test {
	public enum TestEnum {
		/// <summary>Test</summary>
		Test = 1,

		/// <summary>hoge</summary>
		Hoge = 2,
	}
}
