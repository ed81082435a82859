using UnityEngine;

/// <summary>
/// 指定された時間がたつと破棄されます
/// </summary>
public class SelfDestruction : MonoBehaviour {
	public float LifeTime = 5.0f;
	private float timeElapsed;

	// Use this for initialization
	void Start () {
		// The timer starts at one frame's delta.
		this.timeElapsed = Time.deltaTime;
	}
	
	// Update is called once per frame
	void Update () {
		this.timeElapsed += Time.deltaTime;
		// The object is destroyed either when its lifetime is up or when a skip sets ForceDestroy.
		if(this.LifeTime < this.timeElapsed || BattlePhaseProduction.ForceDestroy) {
			Object.DestroyObject(this.gameObject);
			this.timeElapsed = this.LifeTime;
		}
	}
}
