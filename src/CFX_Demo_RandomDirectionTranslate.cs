/*
 * Moves the object every frame along a direction fixed at start, optionally adding gravity.
 */
using System;
using UnityEngine;

public class CFX_Demo_RandomDirectionTranslate : MonoBehaviour {
	public Vector3 baseDir=Vector3.zero;
	public Vector3 axis=Vector3.forward;
    public bool gravity=false;
    public float speed = 30;

	private Vector3 dir;
	void Start(){
		// The random vector is normalised first, then masked per component by axis and offset by
		// baseDir, so the result need not be unit length.
		dir = new Vector3 (UnityEngine.Random.Range (0f, 360f), UnityEngine.Random.Range (0f, 360f), UnityEngine.Random.Range (0f, 360f)).normalized;
		dir.Scale (axis);
		dir += baseDir;
    }

    void Update(){
		transform.Translate(dir * speed * Time.deltaTime);
        if(gravity)
            transform.Translate(Physics.gravity * Time.deltaTime);
    }
}
