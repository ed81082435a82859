/*
 * Debug screen with two buttons. Load fetches one bundle from streaming assets, instantiates every
 * prefab in it, and rebinds each material's shader by name. Cache Clear empties Unity's asset
 * bundle cache.
 */
using UnityEngine;

public class AssetBundleTest:MonoBehaviour {

	// Use this for initialization
	private void Start() {
	}

	// Update is called once per frame
	private void Update() {
	}

	protected void OnGUI() {
		if (GUILayout.Button("Load")){
			System.Action<AssetBundle,string> onEnd = (asset,err) => {
				var names =asset.GetAllAssetNames();
				foreach (var name in names) {
					var prefab = asset.LoadAsset<GameObject>(name);
					var obj = Instantiate<GameObject>(prefab);
					var renderers = obj.GetComponentsInChildren<Renderer>();
					foreach(var renderer in renderers) {
						foreach(var mat in renderer.materials) {							
							// Looks up a shader with the same name in the running player and swaps
							// it in when one exists; materials whose shader name is not found keep
							// their bundled shader.
							var sh = Shader.Find(mat.shader.name);
							if (sh != null) {
								mat.shader = sh;
							}
						}
					}
				}
			};
			StartCoroutine(AssetBundleManager.AsyncLoadFileFromStreamingAsset("erika_00_00.unity3d",onEnd ));
			StartCoroutine(AssetBundleManager.AsyncLoadFileFromStreamingAsset("erika_00_00.unity3d", onEnd));
		}

		if (GUILayout.Button("Cache Clear")) {
			Caching.CleanCache();
		}
	}	
}
