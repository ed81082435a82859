/*
 * Plays the gacha cutin by downloading a per-character prefab for a single or ten-pull,
 * instantiating it, and starting its GatyaProductionControl animation with per-pull rarity indices
 * and a card sprite. Play picks the path by clan count. Both paths run through nested callbacks:
 * the prefab download, then a clan image load, then the animation start. After the animation
 * starts, the gacha scene's loading object is hidden. The instantiated object stays in cutinObject
 * until Close destroys it.
 */
using UnityEngine;
using Entity;
using System.Linq;
using Belririx;
using Belririx.Masterdata.Clan;
using Util;

using Belririx.Masterdata.Character;

public class GachaCutin : MonoBehaviour {

    private GameObject cutinObject;
    private GatyaProduction.GatyaProductionControl gatyaProductionControl;
    /// <summary>
    /// Read once when the component is created, so a volume change made later is not seen by the
    /// cutins.
    /// </summary>
    Option option = MyApplication.Instance.GetOptionData();
    
    //リソースパス
    string OneTimeResourcePath = "Gatya/Gatya1/OneTime/";
    /// <summary>
    /// Prefab paths are these prefixes plus the CharacterName entry chosen by trinaryIndex.
    /// </summary>
    string TenTimesResourcePath = "Gatya/Gatya1/TenTimes/";
    //3姉妹の名前リスト
    public string[] CharacterName = new string[] { "Tsubame", "Ayami", "Gabriella", "Miyabi", "Tsubame" };

    // Use this for initialization
    void Start () {
        
    }
    
    // Update is called once per frame
    void Update () {
    
    }

    /// <summary>
    /// Any count other than exactly one, including zero, goes to PlayTenTimes.
    /// </summary>
    public void Play(int trinaryIndex, TaggedInt32<ClanTag>[] clans, System.Action onEnd) {
        if (clans.Count() != 1) {
            PlayTenTimes(trinaryIndex, clans, onEnd);
        }
        else {
            PlayOneTime(trinaryIndex, clans[0], onEnd);
        }
    }

    /// <summary>
    /// Destruction is delayed 0.1 s, but the reference is cleared at once, so a second Close does
    /// nothing.
    /// </summary>
    public void Close(){
        if(cutinObject != null){
            Destroy(cutinObject, 0.1f);
            cutinObject = null;
        }
    }
    
    //1回引きガチャを再生
    public void PlayOneTime(int trinaryIndex, TaggedInt32<ClanTag> clanid, System.Action onEnd){
        string path = OneTimeResourcePath + CharacterName[trinaryIndex];

        StartCoroutine(AssetLoader.DownloadOperationNoCache<GameObject>(
            path,
            (obj) =>
            {
                // カットイン表示用のプレハブ読み込み
                cutinObject = Instantiate(obj);
                gatyaProductionControl = cutinObject.GetComponent<GatyaProduction.GatyaProductionControl>();
                // Holds one rarity index for the single pull; it stays 0 on the ticket path.
                int [] rarities = new int[1];
                
                // Clan ID 0 marks a gacha ticket, which uses a fixed sprite from Resources instead
                // of clan master data.
                if (clanid.Get() == 0) {
                    // ガチャチケットは無条件でレア
                    Sprite cardSprite = Resources.Load<Sprite>("Textures/GachaTicketImage");
                    gatyaProductionControl.PlayAnimation(rarities, cardSprite, onEnd);
                    GachaSceneBehaviour.GetSceneBehaviour<GachaSceneBehaviour>().loadingObject.SetActive(false);
                }
                else {
                    // カードクランは結果に表示するクランデータ取得
                    Belririx.Masterdata.Clan.Clan clan;
                    // Master data lookup for the pulled clan; a rarity of 3 ends up as index 2
                    // below.
                    clan = Belririx.Masterdata.Clan.Clan.Get(clanid);
                    rarities[0] = clan.Rarity - 1; // レアリティは配列番号(0オリジン)に合わせて1を引く
                    // The image loads asynchronously, so the animation start and the hiding of the
                    // loading object happen only in this callback, after the volume code below has
                    // already run.
                    StartCoroutine(KuranIcon.LoadClanImage(clan,
                    (cardSprite) =>
                    {
                        gatyaProductionControl.PlayAnimation(rarities, cardSprite, onEnd);
                        GachaSceneBehaviour.GetSceneBehaviour<GachaSceneBehaviour>().loadingObject.SetActive(false);
                    }));
                }
                
                //カットインのオブジェクトから、該当３姉妹のオブジェクトだけの音声ボリュームを変更する
                var CutinObj = cutinObject.transform.Find(CharacterName[trinaryIndex] + "OneTime");
                // The child is named after the character plus "OneTime"; when it is absent, only
                // an error is logged and all volumes stay unchanged.
                if (CutinObj != null)
                {
                    AudioSource[] audioSources = CutinObj.GetComponentsInChildren<AudioSource>(true);
                    foreach (AudioSource AS in audioSources)
                    {
                        // Sound effects are tripled and capped at 1, e.g. SeVolume 0.2 gives 0.6
                        // and 0.5 gives 1.0.
                        AS.volume = Mathf.Clamp(option.SeVolume * 3.0f, 0, 1.0f);
                    }
                }
                else
                {
                    Debug.LogError(CharacterName[trinaryIndex] + "OneTime がありません");
                }
            })
        );
    }
    
    public void PlayTenTimes(int trinaryIndex, TaggedInt32<ClanTag> [] clanIds, System.Action onEnd){
        string path = TenTimesResourcePath + CharacterName[trinaryIndex];

        StartCoroutine(AssetLoader.DownloadOperationNoCache<GameObject>(
            path,
            (obj) =>
            {
                // カットイン表示用のプレハブ読み込み
                cutinObject = Instantiate(obj);
                gatyaProductionControl = cutinObject.GetComponent<GatyaProduction.GatyaProductionControl>();
                
                // 演出用カードクランの結果に表示するクランデータ取得
                StartCoroutine(
                    KuranIcon.LoadClanImage(clanIds[0],
                    (cardSprite) =>
                    {
                        // レアカードクランの取得
                        int [] rarityCount = new int[10];
                        // Rarity indices fill the slots in pull order, each being the master
                        // rarity minus one; slots past the clan count are padded with 0.
                        for(int i = 0; i < clanIds.Count(); i++) {
                            var item = Belririx.Masterdata.Clan.Clan.Get(clanIds[i]);
                            rarityCount[i] = item.Rarity - 1;
                        }
                        for(int i = clanIds.Count(); i < 10; i++) {
                            rarityCount[i] = 0;
                        }
                        // 反転
                        var length = 10;
                        // Copies the ten slots in reverse, e.g. three pulls [a,b,c,0,0,0,0,0,0,0]
                        // become [0,0,0,0,0,0,0,c,b,a], so the animation receives the last pull
                        // first.
                        var array = new int[length];
                        for (var i = 0; i < 10; i++) {
                            length--;
                            array[i] = rarityCount[length];
                        }

                        // 演出開始
                        gatyaProductionControl.PlayAnimation(array, cardSprite, onEnd);
                        GachaSceneBehaviour.GetSceneBehaviour<GachaSceneBehaviour>().loadingObject.SetActive(false);
                    })
                );

                //カットインのオブジェクトから、該当３姉妹のオブジェクトだけの音声ボリュームを変更する
                AudioSource[] audioSources = cutinObject.transform.Find(CharacterName[trinaryIndex] + "TenTime").GetComponentsInChildren<AudioSource>(true);
                // Volumes here go to the child named after the character plus "TenTime", doubled
                // rather than tripled and capped at 1, e.g. SeVolume 0.4 gives 0.8.
                foreach (AudioSource AS in audioSources)
                {
                    AS.volume = Mathf.Clamp(option.SeVolume * 2.0f, 0, 1.0f);
                }
            })
        );
    }
}
