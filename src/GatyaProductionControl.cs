/*
 * Runs the cut-in as a coroutine whose length is secondsPerCard times the number of cards. It ends
 * early on a mouse press, then clears IsPlaying and calls onEnd.
 */
using UnityEngine;
using System;
using System.Collections;

namespace GatyaProduction
{
	/// <summary>
	/// ガチャのカットイン演出。PlayAnimation で各カードのレアリティ(0オリジン)と最初のカードの絵を受け取り、
	/// 演出が終わるか画面をタップで飛ばすと onEnd を一度だけ呼ぶ。
	/// </summary>
	public class GatyaProductionControl : MonoBehaviour
	{
		// 1枚あたりの演出時間(秒)
		public float secondsPerCard = 0.5f;

		public int[] Rarities { get; private set; }
		public Sprite CardSprite { get; private set; }
		public bool IsPlaying { get; private set; }

		public void PlayAnimation(int[] rarities, Sprite cardSprite, Action onEnd)
		{
			Rarities = rarities;
			CardSprite = cardSprite;
			IsPlaying = true;
			StartCoroutine(Play(onEnd));
		}

		IEnumerator Play(Action onEnd)
		{
			// For example, 10 cards at 0.5 s each give 5 s.
			float rest = secondsPerCard * Rarities.Length;
			// GetMouseButtonDown is true only on the frame of the press, and it is checked once
			// per frame after each yield.
			while (rest > 0 && !Input.GetMouseButtonDown(0)) {
				rest -= Time.deltaTime;
				yield return null;
			}
			IsPlaying = false;
			if (onEnd != null) {
				onEnd();
			}
		}
	}
}
