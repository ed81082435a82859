/*
 * Makes particle renderers under a Canvas draw in that canvas's sorting layer, stacked above it.
 * Each renderer gets the next order after the canvas's own. Example: a canvas order of 10 with
 * three renderers gives 11, 12 and 13. Orders are recomputed whenever the number of child
 * renderers changes. A parent Canvas is required.
 */
using UnityEngine;
using System.Linq;

public class OverrideParticleLayer : MonoBehaviour {
	private Canvas Canvas;
	private LayerMask Layer;
	private int LayerID;
	private int Order;
	private int ChildeNum;

	void Awake() {
		this.Canvas = this.GetComponentInParent<Canvas>();
		// The layer ID is read only once, while the canvas sorting order is read again on every
		// recompute.
		this.LayerID = this.Canvas.sortingLayerID;
		this.Order = this.Canvas.sortingOrder;
		this.ChildeNum = this.transform.GetComponentsInChildren<ParticleSystemRenderer>().Length;
	}

	// Use this for initialization
	void Start () {
		this.ChangeSortOrder();
		this.ChildeNum = this.transform.GetComponentsInChildren<ParticleSystemRenderer>().Length;
	}
	
	// Update is called once per frame
	void Update () {
		// The child count is compared on every frame, so adding or removing a particle triggers a
		// renumbering.
		var num = this.transform.GetComponentsInChildren<ParticleSystemRenderer>().Length;
		if (num != this.ChildeNum) {
			this.ChildeNum = num;
			this.ChangeSortOrder();
		}
	}

	/// <summary>
	/// //脈絡のないパーティクＬにオーダーを設定
	/// </summary>
	private void ChangeSortOrder() {
		this.Order = this.Canvas.sortingOrder;

		this.transform.GetComponentsInChildren<ParticleSystemRenderer>().ToList().ForEach(x => {
			x.sortingLayerID = this.LayerID;
			x.sortingOrder = ++this.Order;
		});
	}
}
