/*
 * Spawns a configured effect prefab, either under Position with the prefab's local placement or at
 * the root. It adds Offset and Rotation to the spawned transform, sets Scale outright, moves the
 * object and all its descendants to Layer, and attaches SelfDestruction with LifeTime.
 * EffectPlayer spawns the entry at a given index.
 */
using UnityEngine;

[System.Serializable]
public class Effect {
	public GameObject EffectPrefab;
	public float LifeTime = 3.0f;
	public Vector3 Scale = new Vector3(0.1f, 0.1f, 0.1f);
	public Transform Position;
	public Vector3 Offset;
	public Vector3 Rotation;
	public int Layer;
	/// <summary>
	/// 演出のパーティクルを生成します。
	/// </summary>
	/// <returns>演出のパーティクルを処理するＧＯ</returns>
	public GameObject Instantiate() {
		if(this.EffectPrefab == null) {
			return null;
		}

        // With worldPositionStays set to false, the prefab's transform is kept relative to the
        // parent instead of its world pose.
        var obj = (this.Position != null) ? Object.Instantiate(this.EffectPrefab, this.Position, false) as GameObject : Object.Instantiate(this.EffectPrefab);
		var tra = obj.transform;
		tra.position += this.Offset;
		tra.eulerAngles += this.Rotation;
		tra.localScale = this.Scale;
		obj.layer = this.Layer;
		foreach (var item in obj.GetComponentsInChildren<Transform>()) {
			item.gameObject.layer = this.Layer;
		}
		foreach (var item in obj.GetComponentsInChildren<RectTransform>()) {
			item.gameObject.layer = this.Layer;
		}
		var sd = obj.AddComponent<SelfDestruction>();
		sd.LifeTime = this.LifeTime;
		return obj;
	}
}
public class EffectPlayer : MonoBehaviour {
	public System.Collections.Generic.List<Effect> Effects;
	
	public void Play(int index) {
		// Indices at or past the end of the list and null entries are ignored.
		if(this.Effects != null && index < this.Effects.Count && this.Effects[index] != null) {
			this.Effects[index].Instantiate();
		}
	}
}
