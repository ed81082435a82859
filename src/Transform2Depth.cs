/*
 * Sets the attached camera's depth to the negative of its world z at Awake, e.g. z of -5 gives
 * depth 5.
 */
using UnityEngine;

public class Transform2Depth : MonoBehaviour
{
	private void Awake()
	{
		Camera component = GetComponent<Camera>();
		if (component != null)
		{
			component.depth = 0f - base.transform.position.z;
		}
	}
}
