/*
 * Fades an Image's alpha over time between a start alpha and FadeInEndtAlpha. Setup starts a fade,
 * Update advances it each frame, and IsFadeEnd polls for completion. Setting flg starts a fade-in
 * at speed 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadeDirection : MonoBehaviour
{
	public enum FadeState
	{
		IN = 0,
		OUT = 1,
		END = -1
	}

	public Image image;

	private float FadeInStartAlpha;

	[Range(0f, 1f)]
	public float FadeInEndtAlpha;

	private float speed;

	private bool isAll;

	private FadeState state = FadeState.END;

	public bool flg;

	private void Update()
	{
		if (flg)
		{
			flg = false;
			Setup(FadeState.IN, false, 1f);
		}
		if (state != FadeState.END)
		{
			float deltaTime = Time.deltaTime;
			Color color = image.color;
			float num = color.a;
			// Alpha changes by speed per second, upward for IN and downward otherwise. For
			// example, speed 1 toward an end alpha of 0.5 takes about half a second.
			num += deltaTime * speed * ((state != FadeState.IN) ? (-1f) : 1f);
			bool flag = ((state == FadeState.OUT) ? (num < 0f) : (num >= FadeInEndtAlpha));
			if (flag)
			{
				num = ((state != FadeState.IN) ? 0f : FadeInEndtAlpha);
				if (isAll)
				{
					isAll = false;
					if (state == FadeState.IN)
					{
						Setup(FadeState.OUT, false, speed);
					}
					else
					{
						Setup(FadeState.IN, false, speed);
					}
				}
				else
				{
					state = FadeState.END;
				}
			}
			image.color = new Color(color.r, color.g, color.b, num);
		}
	}

	public void Setup(FadeState fadestate, bool isall, float fadespeed)
	{
		float a = ((fadestate != FadeState.IN) ? 1f : FadeInStartAlpha);
		image.color = new Color(image.color.r, image.color.g, image.color.b, a);
		state = fadestate;
		isAll = isall;
		speed = fadespeed;
	}

	public bool IsFadeEnd()
	{
		return state == FadeState.END;
	}
}
