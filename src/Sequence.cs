/*
 * A named step of a production: playing it sets the trigger named Trigger on each listed Animator.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Sequence  {
	public string Trigger;
	public List<Animator> Animators;
	public List<GameObject> LoadAtRuntimeAnimators;
	public float EndTime = 0;
	private bool first = true;

	/// <summary>
	/// プロダクションに登録されたアニメーターを再生する
	/// </summary>
	public void PlayAnimation(){
		// On the first play only, the first Animator found under each runtime object's first child
		// is added, so later plays reuse it.
		if(this.first) {
			this.LoadAtRuntimeAnimators.ForEach(e => {
				if(e != null && e.transform.GetChild(0) != null){
					this.Animators.Add(e.transform.GetChild(0).GetComponentInChildren<Animator>());
				}
			});
			this.first = false;
		}
		this.Animators.ForEach(a => {
			if(a != null) {
				a.SetTrigger(this.Trigger);
			}
		});
	}
}
