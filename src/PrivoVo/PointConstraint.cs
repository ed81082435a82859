/*
 * Keeps this object at the world offset from Target captured in Awake, reapplying it every frame.
 */
using UnityEngine;

namespace PrivoVo {
  public class PointConstraint : MonoBehaviour {
    public Transform Target;
    public Vector3 offset;
    
     void Awake() {
      offset = transform.position - Target.position;
    }

    void Update() {
      transform.position = (Target.position + offset);
    }
  }
}
