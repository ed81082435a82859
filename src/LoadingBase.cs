/*
 * Base for loading panels. Initialize stores the detail type, the LoadingDetail and a completion
 * callback, and the next Update calls the subclass's Setup once with that callback. Subclasses
 * build their screen from shared helpers: FindType shows the child panel named after the type,
 * SetupPicture fills the picture from Resources or a downloaded asset and reports completion, and
 * SetupCharacter and SetupTips write the character and tip text. BGM volume is copied from the
 * scene's BaseScene at Start and again after Setup.
 */
using System;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using Belririx.Masterdata.Character;
using Belririx.Masterdata.Scenario;

public abstract class LoadingBase : MonoBehaviour {
    

    //********************************************
    //  インスペクタ上からセットアップする
    //********************************************

   
    //********************************************
    //  変数
    //********************************************
    protected string detailType;
    protected LoadingDetail loadingDetail;

    /// <summary>
    /// Initialize clears this flag, so each Initialize makes Setup run once on a later Update.
    /// </summary>
    private bool setupDone = false;    
    private Action onEndInitialize;

    public GameObject nowLoading;

    public float MinimumFadeoutTime = 0.1f;
    
    
    //********************************************
    //  関数
    //********************************************
    /// <summary>
    /// ロード・パネルのセットアップ
    /// </summary>
    /// <param name="onEnd">完了したら実行する</param>
    protected abstract void Setup(Action onEnd);


    /// <summary>
    /// ロード・パネルの初期化
    /// </summary>
    /// <param name="detailType">タイプ</param>
    /// <param name="detail">ロード・パネルの設定情報</param>
    /// <param name="onEnd">設定が終わったらしてほしい処理</param>
    public void Initialize(string detailType, LoadingDetail detail, Action onEnd)
    {
        this.onEndInitialize = onEnd;
        this.detailType = detailType;
        this.loadingDetail = detail;
        this.setupDone = false;
    }
    

    private void Start()
    {
        setBgmVolume();
    }

    private void OnDestroy()
    {
        Debug.Log("OnDestroy");
    }


    private void setBgmVolume()
    {
        AudioSource bgmAudio = this.gameObject.GetComponent<AudioSource>();

        if (bgmAudio != null)
        {
            BaseScene baseScene = GameObject.Find("SceneBehaviour").GetComponent<BaseScene>();
            bgmAudio.volume = baseScene.BgmVolume;
        }
    }

    /// <summary>
    /// 最終的にSetupを呼び出すようにしています
    /// </summary>
    private void Update()
    {

        // Setup never runs while the callback is null, so Initialize needs a non-null onEnd.
        if ((!setupDone) && (onEndInitialize != null))
        {
            this.setupDone = true;
            Setup(onEndInitialize);
            setBgmVolume();
        }
    }

    /// <summary>
    /// Every panel except the one named detailType is deactivated. With duplicate names the last
    /// match is returned; with no match all panels are hidden and null is returned.
    /// </summary>
    protected Transform FindType(string detailType, Transform[] panels)
    {
        Transform findedTransform = null;

        foreach (Transform t in panels)
        {
            if (t.name == detailType)
            {
                findedTransform = t;
                t.gameObject.SetActive(true);
            }
            else
            {
                t.gameObject.SetActive(false);
            }
        }
	
        return findedTransform;
    }
    

    /// <summary>
    /// onEnd runs once the picture is in place. It runs at once when there is no picture, no
    /// PicArea/Pic child or no asset found, and otherwise from the download callback. TypeB and
    /// TypeA download from their own folders; other types try Resources first, then the dialog
    /// texture folder if AssetLoader reports that the asset exists.
    /// </summary>
    protected void SetupPicture(Transform panel, LoadingDetail detail, Action onEnd)
    {
        // ローディングアイコンを表示
        if (this.nowLoading != null) this.nowLoading.SetActive(true);

        if(string.IsNullOrEmpty(detail.Picture) == false)
        {
            Transform pic = panel.FindChild("PicArea/Pic");

            if (pic != null)
            {
                if (detail.Type == "TypeB")
                {
                    // Clearing the override first keeps an earlier downloaded picture from showing
                    // during the download.
                    pic.GetComponent<Image>().overrideSprite = null;
                    this.StartCoroutine(AssetLoader.DownloadOperation<Sprite>("BundleResources/Individual/Textures/Tips/" + detail.Picture + ".png", (s) => {
                        pic.GetComponent<Image>().overrideSprite = s;
                        onEnd();
                    }));
                    return;
                }
                else if (detail.Type == "TypeA")
                {
                    pic.GetComponent<Image>().overrideSprite = null;
                    this.StartCoroutine(AssetLoader.DownloadOperation<Sprite>("BundleResources/Individual/Curan/" + detail.Picture + ".png", (s) => {
                        pic.GetComponent<Image>().overrideSprite = s;
                        // ローディングアイコンを削除
                        if (this.nowLoading != null) this.nowLoading.SetActive(false);
                        onEnd();
                    }));
                    return;
                }

                else if(string.IsNullOrEmpty(detail.Picture) == false)
                {
                    // 前から有ったResourceから優先して拾う
                    Sprite s = Resources.Load<Sprite>(detail.Picture);

                    if (s != null)
                    {
                        pic.GetComponent<Image>().sprite = s;
                        onEnd();
                        return;
                    }
                    else
                    {
                        string rp = "Dialog/00DialogTextures/" + detail.Picture + ".png";

                        if (AssetLoader.ExistAsset(rp))
                        {
                            pic.GetComponent<Image>().sprite = null;
                            this.StartCoroutine(AssetLoader.DownloadOperation<Sprite>(rp, (loaded) => {
                                pic.GetComponent<Image>().sprite = loaded;
                                onEnd();
                               
                            }));
                            return;
                        }
                    }
                }
			}
		}
        
		// Reached when nothing was started asynchronously, so the caller is still told that setup
		// ended.
		onEnd();
    }


    /// <summary>
    /// Chara children are matched by position: child i is shown only when i + 1 equals the id from
    /// NameToId. So id 1 shows the first child, and an id of 0 or past childCount shows none.
    /// </summary>
    protected void SetupCharacter(Transform panel, LoadingDetail detail)
    {
        // 空文字でなければセット
        if (string.IsNullOrEmpty(detail.Character) == false)
        {
            Transform chara = panel.FindChild("Chara");
            string charaName = detail.Character;

            if (chara != null)
            {
                // 名前からIDを取得
                int id = Entity.NameUtil.NameToId(detail.Character);

                // キャラクタオブジェクトをONにする
                for (int i = 0; i < chara.childCount; i++)
                {
                    chara.GetChild(i).gameObject.SetActive((i + 1) == id);
                }

                // First throws when no Character has that id. Without a Chara child, the name from
                // the detail is shown as given.
                charaName = Character.All().First(c => c.Id.Get() == id).Fullname;
            }

            // 名前枠および名前に関する処理
            Transform nameText = panel.FindChild("NameWaku/Text");

            if (nameText != null)
            {
                BaseScene.SetText(nameText, charaName);
            }
        }
    }


    protected void SetupTips(Transform panel, LoadingDetail detail)
    {
        Transform word = panel.FindChild("WordArea/Text");
        
        if (word != null)
        {
            // Tips store line breaks as a backslash followed by n, and these are turned into real
            // newlines here. Tips must not be null.
            BaseScene.SetText(word, detail.Tips.Replace("\\n", "\n"));
        }
    }

}
