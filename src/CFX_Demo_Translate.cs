/*
 * At start, picks a random local rotation masked per axis by rotation; then each frame it moves
 * along axis in local space at speed units per second.
 */
using System;
using UnityEngine;

public class CFX_Demo_Translate : MonoBehaviour {
    public bool gravity = false;

    public Vector3 rotation=Vector3.forward;
	public Vector3 axis=Vector3.forward;
    public float speed = 30;

	private Vector3 dir;
	void Start(){
		dir = new Vector3(UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(0f, 360f));
		dir.Scale(rotation);
        transform.localEulerAngles = dir;
    }

    void Update(){
		transform.Translate(axis * speed * Time.deltaTime, Space.Self);
    }
}
