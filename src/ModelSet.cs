/*
 * Inspector lists of a scene's background, prop and attached-prop objects, and its cameras.
 */
using UnityEngine;
using System.Collections.Generic;

public class ModelSet : MonoBehaviour {
  public List<GameObject> BackGround;
  public List<GameObject> Props;
  public List<GameObject> AttachProps;
  public List<Camera> Cameras;
}
