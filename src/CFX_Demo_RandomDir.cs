/*
 * On wake, gives the object a random world rotation, with each Euler axis picked between min and
 * max (by default only yaw, from 0 to 360).
 */
using UnityEngine;

public class CFX_Demo_RandomDir : MonoBehaviour {
	
	public Vector3 min=new Vector3(0, 0, 0);
	public Vector3 max=new Vector3(0, 360, 0);
    
    private void Awake()
    {
        this.transform.eulerAngles= new Vector3(
            Random.Range(this.min.x, this.max.x),
            Random.Range(this.min.y, this.max.y),
            Random.Range(this.min.z, this.max.z));
    }
}
