/*
 * Shows animated speech text during battle. Initialize must finish first. It downloads and
 * instantiates the text prefab, hides its parts, maps each SerifPosition to the child of the same
 * name, and registers the text objects. Each Show coroutine sets the emotion icon and moves the
 * group by re-parenting it, then animateSerifText writes the lines and fades in the background. It
 * waits for every line's animator to stop, or for StopAnimation or ForceDestroy, and then hides
 * the text and fades out. IsAnimation stays true while a line is running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Belririx.Masterdata.Battle;
using UnityEngine;
using UnityEngine.UI;

public class SerifController : MonoBehaviour
{
	private enum SerifPosition
	{
		Enemy,
		EnemyTelop,
		CuranSkill
	}

	/// <summary>
	/// These comparers let the enum-keyed dictionaries compare keys by integer value.
	/// </summary>
	private struct SerifPositionComparer : IEqualityComparer<SerifPosition>
	{
		public bool Equals(SerifPosition x, SerifPosition y)
		{
			return x == y;
		}

		public int GetHashCode(SerifPosition obj)
		{
			return (int)obj;
		}
	}

	private struct EmotionTypeComparer : IEqualityComparer<EmotionType>
	{
		public bool Equals(EmotionType x, EmotionType y)
		{
			return x == y;
		}

		public int GetHashCode(EmotionType obj)
		{
			return (int)obj;
		}
	}

	private const string SerifPrefabPath1 = "Battle/BattleProduction/Serif/SerifGroup";

	private const string SerifPrefabPath2 = "Battle/BattleProduction/Serif/FleverText";

	private const bool usingSerifPath2 = true;

	private const string NormalSerifObjectName = "Normal";

	private const string RightInLeftOutSerifObjectName = "RightInLeftOut";

	/// <summary>
	/// Child names for lines one to four, so text with more lines shows only the first four.
	/// </summary>
	private readonly string[] TextObjectNames;

	/// <summary>
	/// The Show methods index this map by emotion, so an emotion not listed here throws
	/// KeyNotFoundException.
	/// </summary>
	private readonly Dictionary<EmotionType, string> SerifObjectNameDic;

	private bool isWaitAnimation;

	private Transform serifGroupTran;

	private Dictionary<SerifPosition, Transform> serifPositionDic;

	private Dictionary<string, Transform> serifObjectDic;

	private Coroutine fadeCor;

	public bool IsAnimation { get; private set; }

	public SerifController()
	{
		TextObjectNames = new string[4] { "FirstLine", "SecondLine", "ThirdLine", "FourthLine" };
		Dictionary<EmotionType, string> dictionary = new Dictionary<EmotionType, string>(default(EmotionTypeComparer));
		dictionary.Add(EmotionType.Ki, "Grad");
		dictionary.Add(EmotionType.Do, "Angry");
		dictionary.Add(EmotionType.Ai, "Sad");
		dictionary.Add(EmotionType.Raku, "Fun");
		SerifObjectNameDic = dictionary;
		serifPositionDic = new Dictionary<SerifPosition, Transform>(default(SerifPositionComparer));
	}

	public IEnumerator Initialize(Action onEnd = null)
	{
		SerifPosition[] serifPositons = (SerifPosition[])Enum.GetValues(typeof(SerifPosition));
		serifObjectDic = new Dictionary<string, Transform>(serifPositons.Length);
		bool done = false;
		// The callback sets done and the loop below waits for it, so the setup that follows runs
		// only after the prefab is instantiated.
		yield return AssetLoader.DownloadOperation<GameObject>(SerifPrefabPath2, (GameObject asset) =>
			{
				GameObject gameObject = UnityEngine.Object.Instantiate(asset);
				gameObject.transform.SetParent(base.transform, false);
				serifGroupTran = gameObject.transform;
				serifGroupTran.FindChild("Text").gameObject.SetActive(false);
				showEmotionIcon(false);
				showBackground(false, true);
				done = true;
			}, false, false, 10);
		while (!done)
		{
			yield return null;
		}
		// onEnd runs only when the group was created; on failure an error is logged and no
		// positions are registered.
		if (serifGroupTran == null)
		{
			Debug.LogError("Battle/BattleProduction/Serif/FleverText の読み込みに失敗しました");
		}
		else
		{
			for (int i = 0; i < serifPositons.Length; i++)
			{
				// Positions are found as children named after the enum values: Enemy, EnemyTelop
				// and CuranSkill.
				serifPositionDic.Add(serifPositons[i], base.transform.FindChild(serifPositons[i].ToString()));
			}
			// Emotion objects are registered only if the prefab contains them.
			foreach (string current in SerifObjectNameDic.Values)
			{
				Transform serifObject = serifGroupTran.FindChild(current);
				if (serifObject != null)
				{
					serifObjectDic.Add(current, serifObject);
				}
			}
			// "both" is the Text child that animateSerifText writes to, and hideSerifObjects hides
			// it with the others.
			serifObjectDic.Add("both", serifGroupTran.FindChild("Text"));
			if (onEnd != null)
			{
				onEnd();
			}
		}
	}

	private Transform showBackground(bool show, bool immidiate = false)
	{
		Transform transform = serifGroupTran.FindChild("BackGround");
		if (immidiate)
		{
			transform.gameObject.SetActive(show);
		}
		else
		{
			// Fades to 0.7 alpha over 0.5 seconds; the coroutine handle is kept so a forced stop
			// can cancel it.
			fadeCor = StartCoroutine(FadeImage(transform, show, 0.5f, 0.7f));
		}
		return transform;
	}

	private IEnumerator FadeImage(Transform obj, bool show, float duration = 0.5f, float maxalpha = 1f)
	{
		obj.gameObject.SetActive(true);
		Image image = obj.GetComponent<Image>();
		// Alpha is progress over duration, inverted when hiding. For example, 0.25 of 0.5 seconds
		// at maxalpha 0.7 gives 0.35 either way. The lines after the loop set the exact final
		// alpha and active state, since the loop can stop short of duration.
		for (float progress = 0f; progress <= duration; progress += Time.deltaTime)
		{
			float value = progress / duration;
			if (!show)
			{
				value = 1f - value;
			}
			image.color = new Color(1f, 1f, 1f, value * maxalpha);
			yield return null;
		}
		image.color = ((!show) ? new Color(1f, 1f, 1f, 0f) : new Color(1f, 1f, 1f, maxalpha));
		obj.gameObject.SetActive(show);
	}

	private Transform showEmotionIcon(bool show)
	{
		Transform transform = serifGroupTran.FindChild("IconOffset/Icon");
		transform.gameObject.SetActive(show);
		return transform;
	}

	/// <summary>
	/// Emotions other than these four leave the icon shown without playing a new state.
	/// </summary>
	private void setEmotionIcon(EmotionType emotionType)
	{
		Animator component = showEmotionIcon(true).GetComponent<Animator>();
		switch (emotionType)
		{
		case EmotionType.Ki:
			component.Play("ki");
			break;
		case EmotionType.Do:
			component.Play("do");
			break;
		case EmotionType.Ai:
			component.Play("ai");
			break;
		case EmotionType.Raku:
			component.Play("raku");
			break;
		}
	}

	public IEnumerator ShowEnemySerif(string text, EmotionType emotionType)
	{
		setEmotionIcon(emotionType);
		setSerifPosition(SerifPosition.Enemy);
		yield return animateSerifText(SerifObjectNameDic[emotionType], text);
	}

	public IEnumerator ShowEnemySkillSerif(string text)
	{
		showEmotionIcon(false);
		setSerifPosition(SerifPosition.EnemyTelop);
		// Enemy skill telops show no emotion icon.
		yield return animateSerifText("RightInLeftOut", text);
	}

	public IEnumerator ShowClanSkillSerif(string text, EmotionType emotionType)
	{
		setEmotionIcon(emotionType);
		setSerifPosition(SerifPosition.CuranSkill);
		yield return animateSerifText(SerifObjectNameDic[emotionType], text);
	}

	public IEnumerator ShowClanCutinSerif(string text, EmotionType emotionType)
	{
		setEmotionIcon(emotionType);
		setSerifPosition(SerifPosition.CuranSkill);
		yield return animateSerifText(SerifObjectNameDic[emotionType], text);
	}

	public void StopAnimation()
	{
		// The wait loop in animateSerifText sees this on its next frame and ends early.
		isWaitAnimation = false;
	}

	private void setSerifPosition(SerifPosition serifPosition)
	{
		// Passing false keeps the group's local offsets under the new parent.
		serifGroupTran.SetParent(serifPositionDic[serifPosition], false);
	}

	private TypefaceAnimator[] setText(Transform target, string text)
	{
		string[] array = text.Split('\n');
		// For example, "a\nb" fills two lines and hides the third and fourth.
		TypefaceAnimator[] array2 = new TypefaceAnimator[Math.Min(array.Length, TextObjectNames.Length)];
		for (int i = 0; i < TextObjectNames.Length; i++)
		{
			Transform transform = target.FindChild(TextObjectNames[i]);
			if (transform == null)
			{
				break;
			}
			if (i < array.Length)
			{
				transform.GetComponent<Text>().text = array[i];
				transform.gameObject.SetActive(true);
				array2[i] = transform.GetComponent<TypefaceAnimator>();
				array2[i].duration = 0.5f;
				array2[i].timeMode = TypefaceAnimator.TimeMode.Time;
			}
			else
			{
				transform.gameObject.SetActive(false);
			}
		}
		return array2;
	}

	private void hideSerifObjects()
	{
		foreach (Transform current in serifObjectDic.Values)
		{
			current.gameObject.SetActive(false);
		}
	}

	private IEnumerator animateSerifText(string objectName, string text)
	{
		hideSerifObjects();
		showBackground(true, false);
		// isWaitAnimation can be cleared from outside, while IsAnimation is cleared only at the
		// end.
		IsAnimation = (isWaitAnimation = true);
		Transform tran = serifObjectDic["both"];
		TypefaceAnimator[] typefaceAnimators = setText(tran, text);
		tran.gameObject.SetActive(true);
		// Deactivating and reactivating after one frame makes the object's components run their
		// disable and enable callbacks again.
		yield return null;
		tran.gameObject.SetActive(false);
		tran.gameObject.SetActive(true);
		int i = 0;
		// Lines are checked one per frame, and the loop moves on when the current line stops
		// playing. A Loop-style line never stops, so it is logged and skipped.
		while (isWaitAnimation && i < typefaceAnimators.Length && !BattlePhaseProduction.ForceDestroy)
		{
			if (typefaceAnimators[i].style == TypefaceAnimator.Style.Loop)
			{
				Debug.LogError("TypefaceAnimatorがLoop設定のため終了タイミングが取れません。");
				i++;
			}
			else if (!typefaceAnimators[i].isPlaying)
			{
				i++;
			}
			yield return null;
		}
		tran.gameObject.SetActive(false);
		showEmotionIcon(false);
		// A forced stop cancels any running fade and hides the background at once; otherwise it
		// fades out.
		if (BattlePhaseProduction.ForceDestroy)
		{
			if (fadeCor != null)
			{
				StopCoroutine(fadeCor);
			}
			showBackground(false, true);
		}
		else
		{
			showBackground(false);
		}
		// The background fade-out can still be running when this flag goes false.
		IsAnimation = false;
	}
}
