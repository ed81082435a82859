using UnityEngine;

/// <summary>
/// Animates a text over a duration each time it is enabled; isPlaying stays true until the
/// duration has passed (never for Loop).
/// </summary>
public class TypefaceAnimator : MonoBehaviour
{
	public enum TimeMode { Time, Speed }
	public enum Style { Once, Loop, PingPong }

	public TimeMode timeMode = TimeMode.Time;
	public Style style = Style.Once;
	public float duration = 1.0f;
	public float speed = 5.0f;
	public bool isPlaying { get; private set; }

	float elapsed;

	void OnEnable()
	{
		elapsed = 0f;
		isPlaying = true;
	}

	void OnDisable()
	{
		isPlaying = false;
	}

	void Update()
	{
		if (!isPlaying)
			return;
		elapsed += Time.deltaTime;
		if (style == Style.Loop)
			return;
		float length = timeMode == TimeMode.Time ? duration : GetComponent<UnityEngine.UI.Text>().text.Length / speed;
		if (elapsed >= length)
			isPlaying = false;
	}
}
