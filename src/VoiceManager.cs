/*
 * Singleton MonoBehaviour that plays voice clips through a pool of MAX_VOICE sources used
 * round-robin, fading each source's volume with one coroutine per source. A clip is loaded from
 * Resources or an asset bundle, then Play stops the next source, fades it in from zero and
 * advances the pool index. Each source reads its master level from Volume, the master volume times
 * every named volume.
 */
using UnityEngine;
using System.Collections;	
using System;
using System.Collections.Generic;
using System.Linq;

public class VoiceManager : MonoBehaviour
{
	
	#region 定数
	
	// 同時に再生できる最大音の数
	private const int MAX_VOICE = 1;
	
	#endregion
	#region インスタンス



	static VoiceManager instance = null;
	static bool dontDestroy = false;

	/// <summary>
	/// Reuses a scene instance if one exists, otherwise creates a GameObject for it, and marks it
	/// once to survive scene loads.
	/// </summary>
	public static VoiceManager Instance {
		get {
			if (instance == null) {
				instance = (VoiceManager)FindObjectOfType (typeof(VoiceManager));
				if (instance == null) {
					GameObject soundManager = new GameObject (typeof(VoiceManager).ToString ());
					instance = soundManager.AddComponent<VoiceManager> ();
				}
				if (!dontDestroy) {
					DontDestroyOnLoad (instance.gameObject);
					dontDestroy = true;
				}
			}
			return instance;
		}
	}
	#endregion

	#region メンバ変数
	
	// オーディオソース
	MasterVolumeAudioSource[] audioSources = new MasterVolumeAudioSource[ MAX_VOICE ];
	
	// 現在のオーディオソースを指すインデックス
	private AudioSource nowSource;
	int current = 0;
	float masterVolume;
	private Dictionary<string, float> volumeDic = new Dictionary<string, float>();
	private Dictionary<MasterVolumeAudioSource, Coroutine> fadeDic = new Dictionary<MasterVolumeAudioSource, Coroutine>();

	#endregion

	void Awake() {
		// オーディオソースを生成する
		for( int i = 0; i < MAX_VOICE; ++ i )
		{
			// オーディオソースを追加する
			AudioSource source = gameObject.AddComponent< AudioSource >();

			// Binding to Volume lets one UpdateVolume call pick up both master and named-volume
			// changes.
			audioSources[i] = new MasterVolumeAudioSource { Source = source, 
				GetMasterVolume = () => Volume };
		}
		// Setting the property here pushes the initial level into every source.
		MasterVolume = 1f;
	}

	public float MasterVolume {
		get{
			return masterVolume;
		}
		set{
			masterVolume = Mathf.Clamp01 (value);
			foreach (MasterVolumeAudioSource source in audioSources) {
				source.UpdateVolume ();
			}
		}
	}

	/// <summary>
	/// Names never set count as full volume, 1.
	/// </summary>
	public float GetVolume(string name){
		if (!volumeDic.ContainsKey (name))
			return 1f;
		else
			return volumeDic [name];
	} 

	public void SetVolume(string name, float volume){
		volumeDic [name] = Mathf.Clamp01 (volume);
		foreach (MasterVolumeAudioSource source in audioSources) {
			source.UpdateVolume ();
		}
	}


	public float Volume {
		get {
			// The product of all named volumes, times master: master 0.8 with entries 0.5 and 0.5
			// gives 0.2; with no entries it is just the master volume.
			return masterVolume * volumeDic.Values.Aggregate (1f, (a, b) => a * b);
		}
	}

	private void DownloadAudioClip(string absolutePath, Action<AudioClip> onDonloaded, bool isRes){
		// Resource loads call back at once; bundle loads run as a coroutine under a
		// "BundleResources/" prefix and call back later.
		if (isRes) {
			onDonloaded (Resources.Load<AudioClip> (absolutePath));
			Debug.Log ("#VOICE_FOR_RES:" + absolutePath);
		} else {
			StartCoroutine (
				AssetLoader.DownloadOperation<AudioClip> ("BundleResources/" + absolutePath, 
					onDonloaded, false, true, 3)
			);
			Debug.Log ("#VOICE_FOR_ASETTE:" + absolutePath);
		}
	}

	#region 音声を再生する
	/// <summary>
	/// 音声コルーチン
	/// </summary>
	/// <param name="source">Source.</param>
	/// <param name="toVolume">To volume.</param>
	/// <param name="timeSeconds">Time seconds.</param>
	private IEnumerator Fade(MasterVolumeAudioSource source,float toVolume,float timeSeconds)
	{
		float startTime = Time.time;
		float startVolume = source.Volume;
		
		while( true )
		{
			float spentTime = Time.time - startTime;
			// Time.time is used, so fades follow the time scale; a 2 s fade from 0 to 1 is at 0.25
			// after 0.5 s.
			float t = spentTime / timeSeconds;
			
			if( t >= 1.0f )
			{
				source.Volume = toVolume;
				yield break;
			}
			
			source.Volume = Mathf.Lerp( startVolume, toVolume, t );
			yield return null;
		}
	}
	
	private void StartFade(MasterVolumeAudioSource source, float toVolume, float timeSeconds)
	{
		Coroutine running;
		// Stopping the previous fade on the same source keeps two coroutines from writing its
		// volume at once.
		if (fadeDic.TryGetValue(source, out running) && running != null)
			StopCoroutine(running);
		fadeDic[source] = StartCoroutine( Fade( source, toVolume, timeSeconds ) );
	}

	/// <summary>
	/// Play the specified voiceName, fadeInTimeSeconds and loop.
	/// </summary>
	/// <param name="voiceName">Voice name.</param>
	/// <param name="fadeInTimeSeconds">Fade in time seconds.</param>
	/// <param name="loop">If set to <c>true</c> loop.</param>
	public void Play( string voiceName, float fadeInTimeSeconds = 0f, bool loop = false, bool isRes = false )
	{
		// For bundle loads this callback may run after Play returns, so the source is chosen then,
		// not at the call.
		DownloadAudioClip (voiceName, (audioClip) => {
			// A missing clip only logs; the pool index doesn't move.
			if (audioClip == null) {
				Debug.LogWarning (string.Format ("VOICE {0} は存在しません。", voiceName));
				return;
			}
			// With MAX_VOICE 1 the index is always 0, so each new voice cuts off the one before.
			MasterVolumeAudioSource source = audioSources[current];

			// いま流れているものは強制的にストップ
			source.Source.Stop();
			source.Source.clip = audioClip;

			// ボリュームを初期化
			source.Volume = 0f;
			source.Source.loop = loop;

			// ボイス再生
			source.Source.Play();
		
			// フェードするコルーチンを作動
			StartFade( source, 1.0f, fadeInTimeSeconds );

			// nowSourceは現在のものを格納しておく
			nowSource = source.Source;
			// 次の番号へ
			current = (current + 1) % audioSources.Length;
		}, isRes);
	}
	
	/// <summary>
	/// Play the specified audioClip, fadeInTimeSeconds and loop.
	/// </summary>
	/// <param name="audioClip">Audio clip.</param>
	/// <param name="fadeInTimeSeconds">Fade in time seconds.</param>
	/// <param name="loop">If set to <c>true</c> loop.</param>
	public void Play( AudioClip audioClip, float fadeInTimeSeconds, bool loop )
	{
		if( audioClip == null )
		{
			Debug.LogWarning( string.Format( "VOICE {0} は存在しません。", audioClip ) );
			return;
		}
		
		MasterVolumeAudioSource source = audioSources[ current ];
		
		// いま流れているものは強制的にストップ
		source.Source.Stop();
		source.Source.clip = audioClip;
		
		
		// ボリュームを初期化
		source.Volume = 0f;
		source.Source.loop = loop;
		
		// ボイス再生
		source.Source.Play();
		
		// フェードするコルーチンを作動
		StartFade( source, 1.0f, fadeInTimeSeconds );
		
		// nowSourceは現在のものを格納しておく
		nowSource = source.Source;
		
		// 次の番号へ
		current = ( current + 1 ) % audioSources.Length;
	}
	#endregion
	
	#region 音を止める
	/// <summary>
	/// 音をフェードアウトして止める
	/// </summary>
	/// <param name="fadeOutTimeSeconds">フェードアウトする時間を秒で指定</param>
	public void Stop( float fadeOutTimeSeconds )
	{
		// Only the volume is faded; the AudioSource keeps playing, so isPlaying can stay true.
		foreach( MasterVolumeAudioSource source in audioSources ) {
			StartFade( source, 0f, fadeOutTimeSeconds );
		}
	}
	#endregion

	// 今再生してるかどうかを調べる
	public bool isPlaying(){
		// Checks only the most recently started source.
		return nowSource != null && nowSource.isPlaying;
	}
}
