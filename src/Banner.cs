/*
 * Fetches a banner list from the server, downloads each banner image one at a time, builds a
 * clickable UI banner per image from a child template named "Banner", and rotates the banners with
 * a slide animation. loadBanner drives the flow: it clears old banners, sizes the ready list,
 * starts bannerLoop, then fills ban and sets each ready flag as its image arrives. bannerLoop
 * shares ban, ready and nowIndex with loadBanner and waits on those flags before it touches any
 * banner. Clicking a banner opens its url in a web view and keeps isBannerShowing true until that
 * view reports it closed.
 */
using UnityEngine;
using Util;
using LitJson;
using System.Collections.Generic;

public class Banner : MonoBehaviour
{
    /// <summary>
    /// Built banners in download order; index i matches ready[i] because both lists are cleared
    /// together and filled in the same loop.
    /// </summary>
    private	List<Transform>	ban = new List<Transform>();
    /// <summary>
    /// One flag per banner in the server list, false until that banner's image has been turned into
    /// a sprite; bannerLoop polls these.
    /// </summary>
    private List<bool>	ready = new List<bool>();
    /// <summary>
    /// Index of the banner on screen in bannerLoop; -1 before the first slide, when nothing is
    /// shown yet.
    /// </summary>
    private	int		nowIndex;
    /// <summary>
    /// True from a banner click until the close callback of that banner's web view runs.
    /// </summary>
    public	bool	isBannerShowing;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// バナーの読み込みを開始します。
    /// 複数一気に読んでしまうと回線がパンクしがちです。
    /// 結果ぐるぐる処理が止まったりします。
    /// 　⇒とりあえず待つようにしました。
    /// </summary>
    /// <returns></returns>
    public System.Collections.IEnumerator loadBanner()
    {
        // 画像などを開放しておく
        Resources.UnloadUnusedAssets();

        // 古い画像を消す
        foreach (var b in ban)
        {
            // Both the clone and the texture behind its sprite are destroyed, so repeated loads do
            // not keep old images in memory.
            GameObject.Destroy(b.gameObject);
            GameObject.Destroy(b.GetComponent<UnityEngine.UI.Image>().mainTexture);
        }
        ban.Clear();
        ready.Clear();

        // サーバー取得
        Api.Net.Requests.MaxRetryCount = 1;
        // Retries are lowered to one for this call only and restored on both the error path and
        // the success path. The request is enumerated below so this coroutine yields each step;
        // HasException and Result are read only after that.
        var data = Api.Net.RequestToKtServer.Get("api/banner", "limit=5&userId=12345678", "");
        foreach (var v in data)
        {
            yield return v;
        }

        // エラーが出たら終了
        if (data.HasException)
        {
            Debuglogger.LogError("通信エラー:バナーの取得に失敗");
            // Restored before leaving, so later requests do not keep the lowered count.
            Api.Net.Requests.MaxRetryCount = Api.Net.Requests.DefauntRetryCount;
            yield break;
        }

        // Max回数を戻しておく
        Api.Net.Requests.MaxRetryCount = Api.Net.Requests.DefauntRetryCount;

        Debuglogger.Log(string.Format("{0}", data.Result["responseCode"].ToString()));
        foreach (JsonData b in data.Result["bannerList"])
        {
            Debuglogger.Log(string.Format("{0}:{1}:{2}", b["id"].ToString(), b["displayDate"].ToString(), b["imageUrl"].ToString()));
        }

        // 画像のアドレスを取得
        JsonData banners = data.Result["bannerList"];
        if (banners.Count > 0)
        {
            // The flags exist before bannerLoop starts, so its count check sees the full count,
            // e.g. three entries for three banners, before any image has loaded.
            for(int i = 0; i < banners.Count; i++)
                ready.Add(false);

            StartCoroutine(bannerLoop());
            for(int i = 0; i < banners.Count; i ++){
                JsonData b = banners[i];
                string url = b["imageUrl"].ToString();
                Debuglogger.Log("loading banner image:" + url);
                // The next WWW is created only after the previous yield completes, so one download
                // runs at a time.
                using(var www = new WWW(url))
                {
                    yield return www;
                    Debuglogger.Log("loading banner image done.");

                    ban.Add(MakeBanner(www, b));
                    // The flag is set after ban.Add, so when bannerLoop sees ready[i] as true,
                    // ban[i] already exists.
                    ready[i]	=	true;
                }
            }
            // 画像を読んだらGCを呼んでみる
            System.GC.Collect();
            Resources.UnloadUnusedAssets();
        }
    }

    /// <summary>
    /// バナーを作成する
    /// </summary>
    private Transform MakeBanner(WWW www, JsonData b)
    {
        // バナーの生成
        Transform bobj = Instantiate(transform.Find("Banner"));
        bobj.SetParent(transform);

        var img = bobj.GetComponent<UnityEngine.UI.Image>();
        // The sprite covers the whole texture, with its pivot at the bottom-left corner.
        img.sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), Vector2.zero);

        // 最初は表示しない
        img.color = new Color(0f, 0f, 0f, 0f);

        // 位置
        bobj.GetComponent<RectTransform>().localPosition = new Vector3(0f, 0f, 0);
        bobj.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);

        // クリック時はブラウザを開く
		bobj.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
		// The handler captures this banner's JsonData, so each banner opens its own url entry.
		System.Action OnClickBanner	=	delegate() {
		    var basescene = BaseScene.GetBaseScene();
		    basescene.SetModalWindow(true);
            SeManager.Instance.Play("SE/01_SE_Enter01");
		    isBannerShowing	= true;
            var webview = basescene.GetWebView("Information NEWS.", "拡張少女系トライナリー新着運営情報", "WebView_Infomation");
            // The close callback undoes the flag and the modal state set above.
            webview.OpenUrl(b["url"].ToString(), delegate () {
                isBannerShowing	= false;
                basescene.SetModalWindow(false);
            });
        };
        bobj.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => OnClickBanner());

        bobj.gameObject.SetActive(true);
        return bobj;
    }

    /// <summary>
    /// バナーを動かしてみる予定。
    /// とりあえず10秒表示
    /// </summary>
    /// <returns></returns>
    private System.Collections.IEnumerator bannerLoop()
    {
        // A single banner skips the rotation: it waits for its image, becomes opaque and stays
        // where MakeBanner placed it.
        if (ready.Count == 1)
        {
            while (ready[0] == false)
            {
                yield return null;
            }
            ban[0].GetComponent<UnityEngine.UI.Image>().color = new Color(1f, 1f, 1f, 1f);
            yield break;
        }

        // とりあえずready待つ
        nowIndex	=	0;
        // Waits on every flag in order, so rotation starts only after all images are built;
        // nowIndex serves as the cursor here.
        while(nowIndex < ready.Count)
        {
            while(!ready[nowIndex])
                yield return null;
            nowIndex++;
        }

        nowIndex	=	-1;
        while(true)
        {
            int nextIndex	=	nowIndex + 1;
            // Wraps to the first banner: with three banners, nowIndex 2 gives nextIndex 0.
            if(nextIndex >= ban.Count)
                nextIndex	=	0;

            foreach (var b in ban)
            {
                // Every banner is first parked 1000 units below, so only the outgoing and incoming
                // banners are in view.
                b.GetComponent<RectTransform>().localPosition = new Vector3(0f, -1000f, 0f);
            }

            // 現在のもの以外を表示する
            RectTransform	pos1	=	new RectTransform();
            // Skipped on the first pass, when nowIndex is -1 and only the incoming banner slides
            // in.
            if (nowIndex >= 0)
            {
                pos1	=	ban[nowIndex].GetComponent<RectTransform>();
                pos1.localPosition = new Vector3(0f, 0f, 0);

                ban[nowIndex].GetComponent<UnityEngine.UI.Image>().color = new Color(1f, 1f, 1f, 1f);
            }
            RectTransform	pos2	=	ban[nextIndex].GetComponent<RectTransform>();
            // The incoming banner starts 500 units to the left and slides right by that distance.
            pos2.localPosition = new Vector3(-500f, 0f, 0);

            ban[nextIndex].GetComponent<UnityEngine.UI.Image>().color = new Color(1f, 1f, 1f, 1f);

            float i = 0;
            while(i < 500)
            {
                yield return null;
                // Each frame adds 1000 × deltaTime, so the 500-unit slide lasts about half a
                // second at any frame rate; at 60 fps that is about 16.7 units a frame over 30
                // frames.
                i += 500f / (0.5f / Time.deltaTime);
                if (nowIndex >= 0)
                {
                    pos1.localPosition = new Vector3((float)i, 0f, 0);
                }
                pos2.localPosition = new Vector3(-500f + (float)i, 0f, 0);
            }
            // After the slide, the outgoing banner is moved 500 units up. The incoming one is
            // snapped to 0, because i can overshoot 500.
            if (nowIndex >= 0)
            {
                pos1.localPosition = new Vector3(0f, 500f, 0);
            }
            pos2.localPosition = new Vector3(0f, 0f, 0);

            Debuglogger.Log("###BANNER : " + nowIndex);
            // Each banner stays for ten seconds before the next slide.
            yield return new WaitForSeconds(10f);

            // From here nowIndex wraps within 0..Count-1 and never returns to -1, so later passes
            // move both banners.
            nowIndex++;
            if(nowIndex >= ban.Count)
                nowIndex = 0;
        }

    }
}
