/*
 * Sphere radius used by spring bones for collision. While the component is disabled, the radius is
 * 0 and the real value waits in defaultradius until OnEnable restores it.
 */
using UnityEngine;

public class SpringCollider : MonoBehaviour {
  #region 時間停止用
  private float? defaultradius = null;
  #endregion
  #region パラメータ
  public bool IsDrawDebug = false;
  public bool hit = false;
  public float radius = 0.1f;
  #endregion

  /// <summary>
  /// Multiplies in place, so calling it twice compounds the scale. A disabled collider scales the
  /// radius it holds for OnEnable.
  /// </summary>
  public void SetLocalScale(Transform transform) {
    if (!this.enabled) {
      defaultradius *= transform.localScale.x;
      return;
    }
    radius *= transform.localScale.x;
    defaultradius = radius;
  }

  #region 時間停止用
  /// <summary>
  /// A component that starts disabled stashes its radius and collides with nothing.
  /// </summary>
  void Awake() {
    if (!this.enabled) {
      defaultradius = radius;
      radius = 0;
    }
  }
  #endregion
  void Start() {
    // Only fills the stash if Awake or OnDisable has not already set it.
    if (defaultradius == null) {
      defaultradius = radius;
    }
  }

  #region 時間停止
  void OnEnable() {
    if (defaultradius != null) {
      radius = defaultradius.Value;
    }
  }

  void OnDisable() {
    // Stashes the live radius and zeroes it, so a disabled collider stops pushing bones.
    defaultradius = radius;
    radius = 0;
  }
  #endregion
  #region Gizmoで表示
  void OnDrawGizmos() {
    if (!IsDrawDebug) {
      return;
    }

    if (!this.enabled) {
      return;
    }

    if (hit) {
      Gizmos.color = Color.green;
    }
    else {
      Gizmos.color = Color.cyan;
    }

    Gizmos.DrawWireSphere(transform.position, radius);
    // Cleared after each draw, so green appears only if hit was set since the last draw.
    hit = false;
  }
  #endregion
}
