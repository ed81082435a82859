/*
 * Plays Sequences in order on a timer. When OnEnableToPlay is set, enabling the object plays the
 * first one, and Update plays each next one once more than the previous one's EndTime has passed
 * since it started. After the last one ends, Finalizer resets and disables the component.
 * PreProcess and PostProcess are overridable hooks around each play, and PostProcess advances the
 * index.
 */
using UnityEngine;
using System.Collections.Generic;

public class ProductionControll : MonoBehaviour {
	//シーンを動かすために必要な情報を一通り管理
	public List<Sequence> Sequences;
	private int current;
	private float timeElapsed;
	public bool OnEnableToPlay;

	/// <summary>
	/// 演出発動にて、動的にシーン上に出現したときの挙動
	/// </summary>
	public virtual void OnEnable() {
		if(this.OnEnableToPlay) {
			this.PreProcess();
			this.MainProcess();
			this.PostProcess();
		}
	}

	/// <summary>
	/// 帰って良しのシーケンス
	/// </summary>
	public virtual void Finalizer() {
		this.current = 0;
		this.timeElapsed = 0;
		this.enabled = false;
	}

	public virtual void Skip () {
		this.Finalizer();
	}

	public void Next() {
		if (this.current > 0) {
			// Adding the previous EndTime to timeElapsed makes the next Update start the following
			// sequence instead of waiting out the rest.
			this.timeElapsed += this.Sequences[this.current - 1].EndTime;
		}
	}

	// Update is called once per frame
	public virtual void Update () {
		this.timeElapsed += Time.deltaTime;
		if (this.OnEnableToPlay) {
			if( this.Sequences.Count > this.current) {
				// MainProcess zeroes timeElapsed, so this measures time since the previous
				// sequence started. Example: with an EndTime of 2, the next sequence starts on the
				// first frame after 2 seconds.
				if (this.current == 0 || this.Sequences[this.current-1].EndTime < this.timeElapsed) {
					// 各シーンプロダクションで差分を実装したい処理はここを実装（オーバーライド）する
					this.PreProcess();
					this.MainProcess();
					this.PostProcess();			
				}			
			}else {
				if (this.Sequences[this.current-1].EndTime < this.timeElapsed) {
					this.Finalizer();
				}
			}
		}

	}

	/// <summary>
	/// 各シーンプロダクションで差分を実装したい処理はここを実装（オーバーライド）する
	/// </summary>
	public virtual void PreProcess() {

	}

	/// <summary>
	/// シーケンスを上から順番に実行していく
	/// </summary>
	public virtual void MainProcess() {
		// Resetting timeElapsed here is what the EndTime comparisons in Update rely on.
		this.timeElapsed = 0;
		this.Sequences[this.current].PlayAnimation();
	}

	/// <summary>
	/// 各シーンプロダクションで差分を実装したい処理はここを実装（オーバーライド）する
	/// </summary>
	public virtual void PostProcess() {
		this.current++;
	}

}
