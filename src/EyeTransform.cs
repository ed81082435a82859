/*
 * Drives an eye's material texture from two transforms. The texture offset follows how far
 * EyeRotate has turned from its starting local y and z angles, and EyeScale's x and y scale set
 * the texture tiling.
 */
using UnityEngine;

public class EyeTransform : MonoBehaviour {
  public Transform EyeRotate;
  private Vector2 InitRotate;
  private Vector2 LastRotate;
  public Transform EyeScale;
  public float RotateScaleFacter = 0.03f;
  private Renderer rend;

  private void Awake() {
    // Overrides any inspector value with 0.02.
    RotateScaleFacter = 0.02f;
    rend = GetComponent<Renderer>();
    InitRotate.x = EyeRotate.localEulerAngles.y;
    InitRotate.y = EyeRotate.localEulerAngles.z;
  }

  private void FixedUpdate() {
    LastRotate.x = (InitRotate.x - EyeRotate.localEulerAngles.y);
    LastRotate.y = (EyeRotate.localEulerAngles.z - InitRotate.y);
    var scaleX = EyeScale.transform.localScale.x;
    var scaleY = EyeScale.transform.localScale.y;
    // Scale 0.5 gives tiling 2 and an extra offset of -0.25 on that axis, and each degree of
    // rotation shifts the offset by the factor.
    rend.material.mainTextureOffset = LastRotate * RotateScaleFacter + new Vector2((1f - scaleX) * -0.5f, (1f - scaleY) * -0.5f);
    rend.material.mainTextureScale = new Vector2(1f / scaleX, 1f / scaleY);
  }
}
