/*
 * Loads and plays a finishing cut-in and an optional explosion effect for a battle trinary state.
 * Initialize must be run to completion first: it downloads two prefabs whose names are built from
 * the state, instantiates them hidden under the front effect layer and stores them.
 * ShowKizunaAttack then shows the cut-in and plays its sound, runs the effect for its longest
 * particle time, and finally hides the cut-in.
 */
using UnityEngine;
using System.Collections;

using State = CommonWindow.ClanDeckWindow.Trinaries;
using UnityEngine.UI;
using System;

public class KizunaAttack : MonoBehaviour
{
	private const string KizunaAssetDir = "Battle/BattleProduction/Kizuna/Prefab/";
	private const string TrinaryPrefabName = "Finish{0}";
	private const string EffectPrefabName = "effect_{0}";

	public Transform Cutin;
	public Transform KizunaDamage;
	public Text SerifText;

	/// <summary>
	/// Sound callback given to Initialize and called with a sound key.
	/// </summary>
	private System.Action<string> playSeMethod;

	private Transform frontEffectLayer;

	private GameObject trinaryObj;
	private GameObject effectObj;

	public IEnumerator Initialize( System.Action<string> playSeMethod, Transform frontEffectLayer, State trinary )
	{
		this.playSeMethod = playSeMethod;
		this.frontEffectLayer = frontEffectLayer;

		string trinaryName = trinary.ToString();

		// トリニティPrefab読み込み
		yield return this.loadPrefab( string.Format(TrinaryPrefabName, trinaryName), (GameObject obj) =>
		{
					trinaryObj = obj;
		});

		// エフェクトPrefab読み込み
		yield return this.loadPrefab( string.Format(EffectPrefabName, trinaryName), (GameObject obj) =>
		{
					effectObj = obj;
		});

		// A missing effect prefab is allowed and skipped at play time; a missing cut-in prefab is
		// only logged.
		if ( trinaryObj == null ) {
			Debug.LogError("Load Trinary Prefab Error. Name=" + trinaryName);
			yield break;
		}
	}

	public IEnumerator ShowKizunaAttack( State trinary )
	{
		// カットイン再生
		yield return this.playCutin( trinaryObj );

		// 絆爆エフェクト再生
		if ( effectObj != null ) {
			yield return this.playEffect( effectObj );
		}

		// 絆爆予想図非表示
		trinaryObj.SetActive( false );
	}

	private IEnumerator loadPrefab( string prefabName, Action<GameObject> action )
	{
		// Only a non-null asset is instantiated, so on failure the action never runs and the field
		// stays null.
		yield return AssetLoader.DownloadOperation<GameObject>(KizunaAssetDir + prefabName, ( GameObject asset ) =>
		{
			if( asset != null )
			{
				GameObject trinaryObj = MonoBehaviour.Instantiate( asset ) as GameObject;
				trinaryObj.transform.SetParent(frontEffectLayer, false );
				trinaryObj.SetActive( false );

				action( trinaryObj );
				
			}
		}, false, false, 10);
	}

	private IEnumerator playCutin( GameObject obj )
	{
		Animator animator = obj.GetComponent<Animator>();

		
		// 表示
		obj.SetActive( true );
		
		// アニメーション総再生時間
		float waitTime = 0.5F;
		if ( animator == null ) {
			Debug.LogError("Not Found to Animator.");
		} else {
			// アニメーション総再生時間を取得
			waitTime = animator.GetCurrentAnimatorStateInfo(0).length;
			// A zero-length animation state falls back to 0.5 seconds.
			if ( waitTime == 0.0F ) {
				waitTime = 0.5F;
			}
		}
		
		playSeMethod("fb_cutin");

		yield return null;
	}

	private IEnumerator playEffect( GameObject obj )
	{
		float waitTime = 0.0F;

		ParticleSystem[] particles =  obj.GetComponentsInChildren<ParticleSystem>();

		foreach( ParticleSystem particle in particles ) {
			// Total time of one particle system; for example a delay of 0.2, a duration of 1.0 and
			// a lifetime of 0.5 give 1.7 seconds, and the longest time across children is kept.
			float time = particle.startDelay + particle.duration + particle.startLifetime;
			if(waitTime < time){ waitTime = time; }
		}

		obj.SetActive( true );

		playSeMethod("fb_explode");

		// Hides the effect once the longest particle time has passed.
		yield return new WaitForSeconds( waitTime );

		obj.SetActive(false);
	}
}
