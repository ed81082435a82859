/*
 * When the error scene starts, forces a near-instant fade reset, waits 0.1 seconds, then loads the
 * Title scene.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using Belririx;

public class ErrorSceneBehaviour : MonoBehaviour
{
	void Start()
	{
		StartCoroutine(goTitleScene());

	}

	private IEnumerator goTitleScene()
	{
		yield return ScreenFadeManager.Instance.ForceFadeInAndReset(0.01f, null);

		yield return new WaitForSeconds(0.1f);

		SceneManager.LoadScene("Title");
	}
}
