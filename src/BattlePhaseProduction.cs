/*
 * Plays a timeline chosen by name: each entry of SequenceNameList triggers every Sequence whose
 * Trigger equals that name and waits for the longest EndTime among them before moving on.
 * OnPlayEnd reports each finished name, and the animation-event methods turn Unity events into
 * OnAnimationEvent calls with a name and a number. Update replaces the base timer entirely, so the
 * base class's Sequences order is not used here. Two static flags carry a skip to SelfDestruction
 * and to the cut-in coroutine in Battle3D.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using belririx;
using Entity;

public class BattlePhaseProduction : ProductionControll {
	public List<string> SequenceNameList = new List<string>();

	public System.Action<string> OnPlayEnd;
	public System.Action<string, int> OnAnimationEvent;

	private bool play = false;
	private int step;
	private float timeLeft;

	//イベント実行中のアニメーションを強制的に破棄のためのフラグ
	public static bool ForceDestroy = false;
	//ページを破棄して良い確実に処理中止しているかのフラグ
	public static bool ForceDestroyCoroutine = false;

	public T GetSceneBehaviour<T>() {
		// The scene object is looked up by the name "SceneBehaviour" on every call.
		return GameObject.Find("SceneBehaviour").GetComponent<T>();
	}

	public void StopVoice() {
		var scene = this.GetSceneBehaviour<BaseScene>();
		scene.StopVoice(0.1f);
	}

	/// <summary>
	/// 再生開始
	/// </summary>
	public void Play() {
		this.play = true;
		// step starts at -1 and timeLeft at 0, so the next Update advances to the first name at
		// once without reporting OnPlayEnd.
		this.step = -1;
		this.timeLeft = 0;
	}

	/// <summary>
	/// 再生終了
	/// </summary>
	public void Stop() {
		this.play = false;
	}

	/// <summary>
	/// 再生再開
	/// </summary>
	public void Continue() {
		// Resumes at the current step with the remaining time kept.
		this.play = true;
	}

	/// <summary>
	/// 演出のスキップ
	/// </summary>
	public override void Skip() {
		// Zeroing timeLeft ends the current step on the next Update; this override does not call
		// the base Finalizer, so the name list carries on.
		this.timeLeft = 0.0f;
		ForceDestroy = true;
		ForceDestroyCoroutine = true;
		StopVoice();
	}

	public bool IsPlay() {
		return this.play;
	}

	// Update is called once per frame
	public override void Update() {
		if(this.play) {
			// ForceDestroy is cleared on each playing frame, so a skip reaches SelfDestruction
			// only until this runs again.
			ForceDestroy = false;
			if(this.timeLeft <= 0) {
				if(this.step >= 0 && null != this.OnPlayEnd) {
					this.OnPlayEnd(this.SequenceNameList[this.step]);
				}
				if (++this.step >= this.SequenceNameList.Count) {
					this.play = false;
					return;
				}
				this.timeLeft = 0;
				// The step waits for the longest matching EndTime. Example: two sequences for
				// "Attack2" ending at 1.5 and 2.0 give a 2.0-second step; a name with no match
				// gives 0, and the step moves on next frame.
				foreach (var item in this.Sequences.Where(s => s.Trigger == this.SequenceNameList[this.step])) {
					item.PlayAnimation();
					this.timeLeft = Mathf.Max(this.timeLeft, item.EndTime);
				}
			} else {
				this.timeLeft -= Time.deltaTime;
				if(Input.GetButtonDown("Fire1")) {
					// Tapping skips only during PreAttack steps, which are the cut-ins.
					if(this.SequenceNameList[this.step].Contains("PreAttack")) {
						Skip();
					}
				}
			}
		}
	}

	/// <summary>
	/// Every attack event sends Attack first and then EnemyDamage, because Battle3D relies on the
	/// sound counter being raised before its EnemyDamage check.
	/// </summary>
	public void TrinaryAttack() {
        if (null != this.OnAnimationEvent) {
            this.OnAnimationEvent("Attack", 0);
        }
        if (null != this.OnAnimationEvent) {
            this.OnAnimationEvent("EnemyDamage", 0);
        }
	}

	public void TrinaryAttack1() {
        if (null != this.OnAnimationEvent) {
            this.OnAnimationEvent("Attack", 1);
        }
        if (null != this.OnAnimationEvent) {
            this.OnAnimationEvent("EnemyDamage", 0);
        }
	}

	public void TrinaryAttack2() {
        if (null != this.OnAnimationEvent) {
            this.OnAnimationEvent("Attack", 2);
        }
        if (null != this.OnAnimationEvent) {
            this.OnAnimationEvent("EnemyDamage", 0);
        }
	}

	public void TrinaryAttack3() {
        if (null != this.OnAnimationEvent) {
            this.OnAnimationEvent("Attack", 3);
        }
        if (null != this.OnAnimationEvent) {
            this.OnAnimationEvent("EnemyDamage", 0);
        }
	}

	public void TrinaryAttack4() {
        if (null != this.OnAnimationEvent) {
            this.OnAnimationEvent("Attack", 4);
        }
        if (null != this.OnAnimationEvent) {
            this.OnAnimationEvent("EnemyDamage", 0);
        }
	}

	public void TrinaryAttackVoice1() {
        if (null != this.OnAnimationEvent) {
            this.OnAnimationEvent("Voice", 1);
        }
	}

	public void TrinaryAttackVoice2() {
        if (null != this.OnAnimationEvent) {
            this.OnAnimationEvent("Voice", 2);
        }
	}

	public void TrinaryAttackVoice3() {
        if (null != this.OnAnimationEvent) {
            this.OnAnimationEvent("Voice", 3);
        }
	}

	public void TrinaryAttackVoice4() {
        if (null != this.OnAnimationEvent) {
            this.OnAnimationEvent("Voice", 4);
        }
	}

	public void EnemyDamage() {
        if (null != this.OnAnimationEvent) {
			this.OnAnimationEvent("EnemyDamage", 0);
		}
	}

	public void EnemySerif() {
        if (null != this.OnAnimationEvent) {
            this.OnAnimationEvent("EnemySerif", 0);
        }
	}

	public void EnemyAttack() {
        if (null != this.OnAnimationEvent) {
            this.OnAnimationEvent("EnemyAttack", 0);
        }
	}

	/// <summary>
	/// 敵の攻撃のダメージをあてるタイミングで呼び出すやつ
	/// </summary>
	public void TrinaryDamage() {
		if (null != this.OnAnimationEvent) {
			this.OnAnimationEvent("TrinaryDamage", 0);
		}
	}

	public void TrainaryAttackShout(int index) {
        if (null != this.OnAnimationEvent) {
            this.OnAnimationEvent("TrainaryAttackShout", index);
        }
	}
}
