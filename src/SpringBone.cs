/*
 * Simulates one bone of a spring chain as a tip point moved by Verlet integration. Awake on the
 * chain's topmost bone walks its descendants, gives each SpringBone its first child as tip, and
 * shifts each bone's forces by depth-scaled attenuation values. The manager calls StartSpring once
 * and then UpdateSpring every physics step, passing the root transform. Tip positions are stored
 * relative to that root, so translating the root alone does not move them.
 */
using UnityEngine;

public class SpringBone : MonoBehaviour {
  private Transform child;
  /// <summary>
  /// Local direction from the bone to its tip; stiffness pulls the tip back toward it.
  /// </summary>
  public Vector3 boneAxis = new Vector3(-1.0f, 0.0f, 0.0f);
  public float radius = 0.02f;
  public float stiffnessForce = 0.2f;
  public float dragForce = 0.1f;
  public Vector3 springForce = new Vector3(0.0f, -0.05f, 0.0f);
  #region スプリング着せ替え用
  public Vector3 springForceAttenuationValue = new Vector3();
  #endregion
  public float Threshold = 0.0f;
  public float stiffnessForceAttenuationValue;
  public float dragForceAttenuationValue;
  #region スプリング補正用
  public float rootForwardScalar;
  public float boneAxisScalar;
  public Transform CentrifugalCenter;
  public float centrifugalScalar;
  #endregion
  #region private parameters
  private float springLength;
  private Quaternion localRotation;
  private Transform trs;
  private Vector3 currTipPos;
  private Vector3 prevTipPos;
  private Vector3 prevRootVector = new Vector3();
  private float centrifugal = 0.0f;
  #endregion
  #region デバッグ表示
  private bool IsDrawSphere = true;
  #endregion
  public SpringCollider[] colliders;

  void Start() {
  }

  /// <summary>
  /// Recurses with count as depth. Values are clamped: drag to 0..2, stiffness to at least 0, and
  /// each springForce component to at most 0. For example, drag 0.1 with attenuation -0.05 at depth
  /// 3 gives -0.05, which is clamped to 0. The attenuation values used are the root's, not each
  /// bone's own.
  /// </summary>
  void setSpringBoneParam(Transform jointnode, int count) {
    SpringBone springbone = jointnode.GetComponent<SpringBone>();
    if (springbone != null) {
      if (jointnode.childCount != 0) {
        Transform start = jointnode.GetChild(0);
        springbone.child = start;
        #region スプリング着せ替え用
        springbone.dragForce += dragForceAttenuationValue * count;
        springbone.stiffnessForce += stiffnessForceAttenuationValue * count;
        springbone.springForce += springForceAttenuationValue * count;
        if (springbone.dragForce < 0) {
          springbone.dragForce = 0;
        }
        if (springbone.dragForce > 2) {
          springbone.dragForce = 2;
        }
        if (springbone.stiffnessForce < 0) {
          springbone.stiffnessForce = (0);
        }
        if (springbone.springForce.x > 0) {
          springbone.springForce.x = 0;
        }
        if (springbone.springForce.y > 0) {
          springbone.springForce.y = 0;
        }
        if (springbone.springForce.z > 0) {
          springbone.springForce.z = 0;
        }

        #endregion
        count++;
        // Visits every child, and count rises once per level, so siblings share a depth. Recursion
        // stops at nodes without a SpringBone.
        foreach (Transform jointObj in jointnode) {
          setSpringBoneParam(jointObj, count);
        }
      }
      else {
        // A leaf bone uses itself as its tip, which makes its springLength zero.
        springbone.child = jointnode;
      }
    }
  }

  void Awake() {
    // Only a bone whose parent has no SpringBone starts the walk; a parent transform must exist.
    if (transform.parent.GetComponent<SpringBone>() == null) {
      setSpringBoneParam(transform,0);
    }
    trs = this.transform;
    localRotation = this.transform.localRotation;
    // The first step compares the centre's forward against +Z.
    prevRootVector = new Vector3(0.0f, 0.0f, 1.0f);
  }

  #region スプリングボーン更新メソッド
  public void StartSpring(Transform translate) {
    // Needs child, which is set in Awake. The rest length is fixed from the distance at this
    // moment.
    springLength = Vector3.Distance(trs.position, child.position);
    currTipPos = prevTipPos = child.position - translate.position;
    if (CentrifugalCenter == null) {
      CentrifugalCenter = translate;
    }
  }

  public void UpdateSpring(bool _isDrawSphere, Transform translate) {
    if(!gameObject.activeInHierarchy) {
      return;
    }

    // d is the dot product of the centre's previous and current forward. A turn adds 1 - (1 - x)²
    // with x = (1 - d)/2, then clamps and scales by 0.95. For example, a 90° turn (d = 0) adds
    // 0.75. With no turn, the value decays by 0.75 per step.
    var d = Vector3.Dot(prevRootVector, CentrifugalCenter.forward);
    if (d < 1.0f) {
      centrifugal = Mathf.Clamp01(centrifugal + (-Mathf.Pow((1.0f - d) / 2 - 1, 2) + 1)) * 0.95f;
    }
    else {
      centrifugal = Mathf.Clamp01(centrifugal * 0.75f);
    }

    var parent = trs.position - translate.position;
    // Resets to the rest rotation each step, so rotations from earlier steps don't accumulate.
    trs.localRotation = Quaternion.identity * localRotation;

    var force = trs.rotation * boneAxis * stiffnessForce;
    // The previous position minus the current one acts as a velocity damper.
    force += (prevTipPos - currTipPos) * dragForce;
    force += springForce;
    force += translate.forward * rootForwardScalar;

    // Horizontal outward directions, with y zeroed, from the parent and from the centrifugal
    // centre.
    var inoutVector = transform.position - transform.parent.position;
    inoutVector.y = 0;
    inoutVector = inoutVector.normalized;
    var frontVector = transform.position - CentrifugalCenter.position;
    frontVector.y = 0;
    frontVector = frontVector.normalized;
    force += inoutVector * boneAxisScalar;
    force += frontVector * Mathf.Lerp(0.0f, 0.2f, centrifugal) * centrifugalScalar;

    var temp = currTipPos;
    // Verlet step: the new tip is current + (current - previous) + force.
    currTipPos = currTipPos + currTipPos - prevTipPos + force;

    var worldBoneAxisDir = trs.rotation * boneAxis * springLength + parent;

    var moveVec = currTipPos - worldBoneAxisDir;
    // Caps how far the tip may stray from its rest position; a Threshold of 0 disables the cap.
    if ((Threshold > 0) && (moveVec.magnitude > Threshold)) {
      currTipPos = moveVec.normalized * Threshold + worldBoneAxisDir;
    }
    // Re-projects the tip to exactly springLength from the bone's root.
    currTipPos = (currTipPos - parent).normalized * springLength + parent;

    //Collision
    for (int i = 0;i < colliders.Length;i++) {
      if (colliders[i] == null) {
        continue;
      }
      // Positions are made relative to the root, matching the tip's space. An overlapping tip is
      // pushed out to the sum of the radii, then projected back onto the bone length.
      var dest = colliders[i].transform.position - translate.position;
      if (Vector3.Distance(currTipPos, dest) <= radius + colliders[i].radius) {
        Vector3 normal = (currTipPos - dest);
        normal = normal.normalized;
        currTipPos = dest + normal * (radius + colliders[i].radius);
        currTipPos = (currTipPos - parent).normalized * springLength + parent;
      }
    }

    prevTipPos = temp;

    // Rotates the bone so its axis points at the new tip.
    var head = trs.TransformDirection(boneAxis);
    var newHead = currTipPos - parent;
    var from = Quaternion.FromToRotation(head, newHead);
    trs.rotation = from * trs.rotation;
    // Stored for the next step's turn measure d.
    prevRootVector = CentrifugalCenter.forward;
  }
  #endregion

#region Gizmoで表示取得
void OnDrawGizmos() {
  }
  #endregion
}
