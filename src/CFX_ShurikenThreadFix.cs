/*
 * On enable, stops and clears every particle system on the object and its children, then restarts
 * them all one frame later through a coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CFX_ShurikenThreadFix : MonoBehaviour {
	private ParticleSystem[] systems;

	void OnEnable () {
		
		systems = GetComponentsInChildren<ParticleSystem> ();
		foreach (ParticleSystem ps in systems) {
			ps.Stop (true);
			ps.Clear (true);
		}
		StartCoroutine ("WaitFrame");
	}

	IEnumerator WaitFrame () {
		yield return null; //Wait one frame
		foreach (ParticleSystem ps in systems) {
			ps.Play (true);
		}
    }
}
