/*
 * Gets or requests a push registration ID through an Android plugin and reports it to the server.
 * Start reaches the plugin through Unity's Android bridge and clears its cache. It then asks for a
 * stored ID, and only when none comes back does it ask the plugin to register in the background.
 * OnRegister takes an ID, keeps a non-empty one in PlayerPrefs and starts SendRegisterIDToKT. That
 * coroutine compares the ID with the one saved in GcmId.json, unregisters the old ID when they
 * differ, registers the new one and then saves it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// push 通知
/// </summary>


public class GcmEvents : MonoBehaviour
{
    /// <summary>
    /// OnRegister writes the ID under this PlayerPrefs key; nothing shown here reads it back.
    /// </summary>
    public const string PlayerPrefsKey = "GcmRegistrationID";
    private string m_regid = string.Empty;

    void Start()
    {
        Debuglogger.Log( "***** Start UnityGCMPluginSample" );
        var up = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" );
        var currentActivity =
            up.GetStatic<AndroidJavaObject>("currentActivity");
        var context = currentActivity.Call<AndroidJavaObject>
                        ( "getApplicationContext" );
        var registrar =
            new AndroidJavaClass( ("info.snaka.unitygcmplugin.GcmRegistrar") );

        registrar.CallStatic( "clearCache", context );
        var regid = registrar.CallStatic<string>
                        ( "getRegistrationId", context );
        if( !string.IsNullOrEmpty( regid ) ) {
            Debuglogger.Log( "***** RegistrationId:[" + regid + "]" );
        }
        else {
            Debuglogger.Log( "***** id empty" );
            // The ID from background registration is not returned here; this call only starts the
            // request.
            registrar.CallStatic( "registerInBackground", context );
        }
    }

    public void OnRegister(string registerId)
    {
        Debuglogger.Log("##### RegisterId: " + registerId);

        m_regid = registerId;

        // A null or empty ID is kept in m_regid but is neither persisted nor sent.
        if (!string.IsNullOrEmpty (registerId)) {
            PlayerPrefs.SetString (PlayerPrefsKey, registerId);
            StartCoroutine (SendRegisterIDToKT (registerId));
        }
    }

    private IEnumerator SendRegisterIDToKT(string registerID)
    {
        // 保存していたgcmIDを取得
        // カクトラのgcmIDを保存するjson読み込み
        List<string> OldGcmId;
        // The list in GcmId.json holds one element, the last ID this coroutine registered and
        // saved.
        if (Entity.Storage.Load("GcmId.json", out OldGcmId))
        {
            Debuglogger.Log("Gcm OldID : " + OldGcmId[0]);
            Debuglogger.Log("Gcm NewID : " + registerID);
            // 保存していたgcmIDと取得したものが同じならスキップ
            if (OldGcmId[0] == registerID)
                yield break;

            // gcmIDが変わっていれば古いgcmIDとサーバーの登録を解除
            Debuglogger.Log("Gcm ID changed !!");
            var resultDel = Api.Net.RequestToKtServer.PushRegister(OldGcmId[0], false);
            // Running through the enumerable drives the unregister request to its end before the
            // new ID is registered.
            foreach (var v in resultDel) yield return v;
        }
        // 新しいgcmIDの登録
        Debuglogger.Log ("Android RegistrationID send to KT server");
        var result = Api.Net.RequestToKtServer.PushRegister(registerID);
        foreach (var v in result) yield return v;

        // 取得したgcmIDを保存
        List<string>GcmId = new List<string>();
        GcmId.Add(registerID);
        // The file is written only after the register request finishes, so an interrupted run
        // leaves the old ID on disk and the next run sends again.
        Entity.Storage.Save("GcmId.json", GcmId);
        Debuglogger.Log("Gcm NewID SAVED: " + registerID);
    }
}
