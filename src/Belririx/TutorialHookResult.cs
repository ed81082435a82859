/*
 * Four tutorial hook outcomes with implicit values, so ShowIfFirst is 0 and the default.
 */
namespace Belririx {
	public enum TutorialHookResult {
		/// <summary>初回の場合に表示する</summary>
		ShowIfFirst,
		/// <summary>初回でも表示しない</summary>
		SkipThis,
		/// <summary>初回でも表示しない、チュートリアルは終了しない</summary>
		SkipAndDoNotFinish,
		/// <summary>初回でなくても表示する</summary>
		Show,
	}
}
