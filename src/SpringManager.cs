/*
 * Root of a spring system. Start collects every SpringBone and SpringCollider beneath it, starts
 * each bone relative to this transform, and scales collider radii by this transform's x scale.
 * FixedUpdate then steps every bone in hierarchy order. SetActive switches whole bone groups on or
 * off by animation state hash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SpringManager : MonoBehaviour {
  #region デバッグ表示
  public bool IsDrowSphere;
  #endregion
  private Transform TranslateRoot;

  #region 関連関数取得
  public List<SpringBone> springBones {
    get; set;
  }
  #endregion

  #region スプリングボーンのUpdateを無効化する処理
  [SerializeField]
  List<DisableBone> disableBones = new List<DisableBone>();

  [Serializable]
  public class DisableBone {
    public string AnimationName;
    public List<GameObject> ParentBones;
    public int AnimationHash {
      get;
      private set;
    }

    public void UpdateHash() {
      AnimationHash = Animator.StringToHash(AnimationName);
    }

  }
  #endregion

  // Use this for initialization
  void Awake() {
    TranslateRoot = this.transform;
  }

  void Start() {
    #region スプリング構造の取得
    // Collected once, so bones added later are not simulated.
    springBones = gameObject.GetComponentsInChildren<SpringBone>().ToList();
    foreach (var springBone in springBones) {
      if (springBone) {
        springBone.StartSpring(TranslateRoot);
      }
    }
    var springColliders = gameObject.GetComponentsInChildren<SpringCollider>().ToList();
    foreach (var springCollider in springColliders) {
      var sc = springCollider;
      #region scale倍率を取得
      sc.SetLocalScale(gameObject.transform);
      #endregion
    }
    #endregion
  }

  void FixedUpdate() {
    #region スプリングボーンのUpdateを無効化する処理のHash化処理
    // Hashes are recomputed every step, so edits to AnimationName take effect; before the first
    // step they are 0.
    disableBones.ForEach(x => x.UpdateHash());
    #endregion

    foreach (var springBone in springBones) {
      if (springBone) {
        springBone.UpdateSpring(IsDrowSphere,TranslateRoot);
      }
    }
  }

  #region SpringManagerに対するアクティブ設定処理
  public void SetActive(int statehash, bool flag) {
    // Uses the first group whose hash matches; with no match nothing changes. Deactivated bones
    // skip their update through the activeInHierarchy check.
    var bone = disableBones.FirstOrDefault(x => x.AnimationHash == statehash);
    if (bone != null) {
      bone.ParentBones.ForEach(x => x.SetActive(flag));
    }
  }
  #endregion
}
