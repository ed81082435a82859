/*
 * Drives an inventory screen with four category panels (DateItem, Costume, BattleItem, Candy),
 * each listing the player's holdings as Image_BOX tiles beside an info area for the selected tile.
 * A category button first cancels pending asset loads, then resets that panel's info area through
 * initInfo, shows only that panel and calls MakeMenu. MakeMenu builds RewardObjects from player
 * data and hands them to setup, which rebuilds the tiles and selects the first one. Selection runs
 * the setInfoIcon coroutine, which fills the info area once the tile's icon is ready. The setupEnd
 * flag ignores tile clicks until that fill, or the empty-state text, has been applied.
 */
using UnityEngine;
using UnityEngine.UI;

using Belririx;
using Belririx.Api.Models.Reward;

using System.Collections;
using System.Collections.Generic;
using System.Linq;

using CommonWindow;


public class ItemMenu : MonoBehaviour {
    #region メンバー変数

    // ゲームオブジェクト
    public Transform DateItem;     // 贈答品
    public Transform Costume;      // コスチューム
    public Transform BattleItem;   // 進化素材
    public Transform Candy;        // 絆アイテム

    public GameObject Loading;

    public Transform[] CharacterIcons;

    System.Action onEnd;

    bool setupEnd;
    Coroutine cor;

    /// <summary>
    /// Per-panel selection state. SelectedIndex is -1 while nothing is selected, and Images holds
    /// the tiles in creation order, so a tile's position in Images equals the index its click
    /// handler captured.
    /// </summary>
    class Contents {
        public int SelectedIndex            = -1;
        public List<Image_BOX> Images  = new List<Image_BOX>();

        public void Clear() {
            SelectedIndex = -1;
            Images.Clear();
        }
    }

    /// <summary>
    /// Keyed by the panel Transform's name, so the four panels need distinct names or they would
    /// share one selection state.
    /// </summary>
    Dictionary<string, Contents> contents = new Dictionary<string, Contents>();

    #endregion

    #region ローカルメソッド

    // 操作音再生
    public void PlaySeTag(string tagname) {
        BaseScene.GetBaseScene().PlaySeTag(tagname);
    }

    void Start() { }

    void Update() { }

    #region Setup

    /// <summary>
    /// Must run before the menu is used. It stores the callback that BackButtonCor invokes after
    /// the menu hides, registers the back button handler and opens the DateItem panel as the
    /// starting category.
    /// </summary>
    public void Setup(System.Action onEnd) {
        AssetBundleManager.AssetLoadingActiveCount = 0;

        this.onEnd = onEnd;

        BaseScene.GetBaseScene().SetBackButtonCallback(OnClickBackButton, true);

        // 贈答品の再セットアップ
        OnClickDateItem();
    }

    /// <summary>
    /// Clears setupEnd so clicks on tiles from the previous build are ignored until the new first
    /// selection finishes. Unrecognised menu strings build nothing and leave setupEnd false.
    /// </summary>
    private void MakeMenu(string menu) {
        setupEnd = false;

        // 贈答品
        if (menu == "item") {
            var DateItems =
                from item in MyApplication.Instance.GetPlayerItemList()
                where item.Item.Category == Belririx.Masterdata.Item.Category.Invite
                select Belririx.Api.Models.Reward.RewardObject.Make(
                        Belririx.Masterdata.Reward.RewardType.Item,
                        item.Item.Id.Get(),
                        item.Quantity
                );

            setup(DateItem, DateItems.OrderBy(item => item.Item.Id.Get()));
        }

        // コスチューム
        if (menu == "costume") {
            var itemDic = new Dictionary<string, RewardObject>();

            // 所持コスチュームの達成フラグ設定
            foreach (var val in MyApplication.Instance.GetCostumeList().OrderBy(cos => cos.Costume.Id.Get())) {
                // Costumes belonging to characters above GetMaxTrinaryCount are left out entirely.
                if (val.Costume.Character.Id.Get() > MyApplication.Instance.GetMaxTrinaryCount()) continue;

                // Shift binds looser than subtraction, so this is 1 << (id - 1): character 1 gives
                // 1, character 3 gives 4.
                int bit = 1 << val.Costume.Character.Id.Get() - 1;
                // Costumes sharing a name collapse into one tile whose Value is a bitmask of the
                // characters owning it. For example, owned by characters 1 and 3 gives 1 | 4 = 5.
                // The Id comes from the lowest-Id costume, because of the ordering above.
                if (itemDic.ContainsKey(val.Costume.Name)) {
                    int lastFlag = itemDic[val.Costume.Name].Value.Value;
                    itemDic[val.Costume.Name].Value = lastFlag | bit;
                } else {
                    itemDic.Add(val.Costume.Name, RewardObject.Make(global::Belririx.Masterdata.Reward.RewardType.Costume, val.Costume.Id.Get(), bit));
                }
            }

            var CostumeItems =
                from item in MyApplication.Instance.GetPlayerItemList()
                where item.Item.Category == Belririx.Masterdata.Item.Category.Ticket
                select Belririx.Api.Models.Reward.RewardObject.Make(
                        Belririx.Masterdata.Reward.RewardType.Item,
                        item.Item.Id.Get(),
                        item.Quantity
                );

            // Tickets are keyed by item name in the same dictionary, so they appear as tiles
            // alongside the grouped costumes.
            foreach (var item in CostumeItems) {
                itemDic.Add(item.Item.Name, item);
            }

            setup(Costume, itemDic.Values);
        }

        // 進化素材
        if (menu == "battleitem") {
            var BattleItems =
                from item in MyApplication.Instance.GetPlayerItemList()
                where item.Item.Category == Belririx.Masterdata.Item.Category.Evolution
                select Belririx.Api.Models.Reward.RewardObject.Make(
                        Belririx.Masterdata.Reward.RewardType.Item,
                        item.Item.Id.Get(),
                        item.Quantity
                );

            setup(BattleItem, BattleItems.OrderBy(item => item.Item.Id.Get()));
        }

        // 絆アイテム
        if (menu == "candy") {
            var Candies =
                from candy in MyApplication.Instance.GetCandyData()
                select Belririx.Api.Models.Reward.RewardObject.Make(
                        Belririx.Masterdata.Reward.RewardType.Candy,
                        candy.Candy.Id.Get(),
                        candy.Quantity
                );

            setup(Candy, Candies);
        }
    }

    /// <summary>
    /// Rebuilds one panel's tile list from scratch: it resets or creates its Contents entry,
    /// destroys old tiles and instantiates one tile per reward. If rewards is empty, the loop never
    /// clears isFirst and the panel falls back to the "no items" info text.
    /// </summary>
    private void setup(Transform root, IEnumerable<RewardObject> rewards) {
        var name = root.name;

        if (contents.ContainsKey(root.name)) {
            contents[root.name].Clear();
        } else {
            contents.Add(root.name, new Contents());
        }

        Transform content = root.FindChild("ItemSelectWindow/Panel/Scroll View/Viewport/Content");
        BaseScene.DestroyAllChildlen(content);    // 前回の描画を削除

        GameObject ImageItemBox = Resources.Load<GameObject>("UI/Battle/Image_BOX");

        bool isFirst = true;
        foreach (var reward in rewards) {
            GameObject item = Instantiate(ImageItemBox) as GameObject;
            item.transform.SetParent(content);
            item.transform.localScale = Vector3.one;

            Image_BOX box = item.GetComponent<Image_BOX>();
            // The second flag is true for costumes and for rewards without a Value.
            box.Setup(reward, reward.RewardType == global::Belririx.Masterdata.Reward.RewardType.Costume ||
                    !reward.Value.HasValue);

            if (reward.RewardType == Belririx.Masterdata.Reward.RewardType.Costume) {
                // For costumes, Value is the character bitmask built in MakeMenu, not a quantity.
                box.SetCostumeTrinaryMark(reward.Value.Value);
            }
            if (reward.RewardType == Belririx.Masterdata.Reward.RewardType.Item) {
                box.transform.Find("Item/ItemCount").gameObject.SetActive(true);
            }
            if (reward.RewardType == Belririx.Masterdata.Reward.RewardType.Candy) {
                box.transform.Find("Candy/ItemCount").gameObject.SetActive(true);
            }

            // Captured before the Add below, so the closure's index is this tile's own slot in
            // Images.
            var index = contents[root.name].Images.Count();
            var param = reward.Value;
            var rarity = reward.Rarity;
            // index, rarity and param are per-iteration locals, so each closure keeps its own
            // reward's values.
            box.OnClick = () => {
                if (!setupEnd) return;

                PlaySeTag("ItemSelect");
                onSelectContents(root, index, rarity, param);
            };
            contents[root.name].Images.Add(box);

            // 最初のコンテンツを強制的に選択状態にする
            if (isFirst) {
                // Auto-selecting the first tile starts setInfoIcon, which is what eventually sets
                // setupEnd back to true for a non-empty panel.
                onSelectContents(root, index, rarity, param);
            }

            isFirst = false;
        }

        if (isFirst) initInfo(root, true);
    }

    /// <summary>
    /// Deselects the previous tile and records the new index immediately. It then stops any running
    /// setInfoIcon, so a slow earlier selection cannot overwrite the info area after a newer one;
    /// the new tile is highlighted only when its coroutine completes.
    /// </summary>
    private void onSelectContents(Transform root, int n, int rarity, int? param) {
        var content = contents[root.name];

        // 1つ前に選択していたコンテンツをunselected状態に
        if (content.SelectedIndex != -1) content.Images[content.SelectedIndex].Select(false);

        // 選択中のidxを上書保存
        contents[root.name].SelectedIndex = n;

        // コルーチン中止
        if (cor != null) StopCoroutine(cor);

        // 画面上でいま選択したコンテンツに合わせて、情報部UIを書き換える
        cor = StartCoroutine(
            setInfoIcon(
                root,
                content.Images[n],
                rarity,
                param)
            );
    }

    /// <summary>
    /// Waits frame by frame until the tile's icon is ready, then copies that tile into the info
    /// area. Count and costume marks are cleared on the copy only, and the text, character icons,
    /// rarity stars and held count are filled for the selected reward.
    /// </summary>
    IEnumerator setInfoIcon(Transform root, Image_BOX content, int rarity, int? param) {
        // ローディング中の描画対策
        while (!content.isIconStandby()) {
            yield return null;
        }

        GameObject icon = Instantiate(content.gameObject) as GameObject;
        var imagebox = icon.GetComponent<Image_BOX>();
        imagebox.ClearCountNum();
        imagebox.ClearCostumeTrinaryMark();

        // コスチューム引換券の場合はちょっと特殊なので別処理
        if (root == Costume) {
            // Ticket entries are detected by their item name containing the literal string here,
            // not by category.
            CosTicketMode(root, imagebox.ItemName.Contains("コスチューム引換券"));
        }

        BaseScene.SetText(root.FindChild("InfoWindow/ItemName"), imagebox.ItemName);

        var yoto = root.FindChild("InfoWindow/ItemInfo/YotoText");
        if (yoto != null) BaseScene.SetText(yoto, imagebox.ItemDescription);

        var kaisetsu = root.FindChild("InfoWindow/ItemInfo/KaisetsuText");
        if (kaisetsu != null) BaseScene.SetText(kaisetsu, imagebox.ItemCommentary);

        if (root.FindChild("InfoWindow/ItemInfo/CharaIcon") != null) {
            for (int i = 0; i < CharacterIcons.Count(); i++) {
                // A character icon is greyed out when its bit in param is clear. For example,
                // param 5 (binary 101) leaves icons 0 and 2 active.
                CharacterIcons[i].FindChild("Disable").gameObject.SetActive((param.Value & (1 << i)) == 0);
            }
        }

        // Star 1 is always shown, and star k appears when rarity exceeds k - 1. Rarity 3 shows
        // stars 1–3; star 6 exists only on panels that have Star6Back.
        if (root.FindChild("InfoWindow/Rare") != null) {
            root.FindChild("InfoWindow/Rare/Star1Back/Star1").gameObject.SetActive(true);
            root.FindChild("InfoWindow/Rare/Star2Back/Star2").gameObject.SetActive(rarity > 1);
            root.FindChild("InfoWindow/Rare/Star3Back/Star3").gameObject.SetActive(rarity > 2);
            root.FindChild("InfoWindow/Rare/Star4Back/Star4").gameObject.SetActive(rarity > 3);
            root.FindChild("InfoWindow/Rare/Star5Back/Star5").gameObject.SetActive(rarity > 4);
            if (root.FindChild("InfoWindow/Rare/Star6Back") != null) {
                root.FindChild("InfoWindow/Rare/Star6Back/Star6").gameObject.SetActive(rarity > 5);
            }
        }

        var syoji = root.FindChild("InfoWindow/ItemInfo/SyojiCount");
        // For Item and Candy tiles param is the quantity, so this shows the held count.
        if (syoji != null && param.HasValue) BaseScene.SetText(syoji, param.Value.ToString());

        // アイコンを更新
        var iconRoot = root.FindChild("InfoWindow/ItemIcon");
        BaseScene.DestroyAllChildlen(iconRoot);
        icon.transform.SetParent(iconRoot);
        // The copied tile is enlarged 1.6× in X and Y and centred in the info icon slot, after the
        // slot's previous icon is destroyed.
        icon.transform.localScale = new Vector3(1.6f, 1.6f, 1f);
        icon.transform.localPosition = Vector3.zero;

        // いま選択したコンテンツを選択状態にする
        content.Select(true);

        setupEnd = true;
    }

    /// <summary>
    /// With tf true (ticket), the commentary and held-count fields are shown and the character
    /// icons and YotoTitle are hidden. With tf false (costume), this is reversed. These paths have
    /// no null checks, so the Costume panel must contain all of them.
    /// </summary>
    void CosTicketMode(Transform root, bool tf) {
        root.FindChild("InfoWindow/ItemInfo/KaisetuTitle").gameObject.SetActive(tf);
        root.FindChild("InfoWindow/ItemInfo/KaisetsuText").gameObject.SetActive(tf);
        root.FindChild("InfoWindow/ItemInfo/SyojiTitle").gameObject.SetActive(tf);
        root.FindChild("InfoWindow/ItemInfo/SyojiCount").gameObject.SetActive(tf);
        root.FindChild("InfoWindow/ItemInfo/Syoji_X").gameObject.SetActive(tf);
        root.FindChild("InfoWindow/ItemInfo/CharaIcon").gameObject.SetActive(!tf);
        root.FindChild("InfoWindow/ItemInfo/YotoTitle").gameObject.SetActive(!tf);
    }

    #endregion

    #region initInfo

    /// <summary>
    /// Puts a panel's info area into a neutral state, "no items" when isEmpty and a loading
    /// placeholder otherwise. It also greys out all character icons and sets setupEnd true.
    /// YotoText, SyojiCount and CharaIcon are optional, while ItemName and KaisetsuText are looked
    /// up without a null check.
    /// </summary>
    private void initInfo(Transform root, bool isEmpty = false) {
        foreach(Transform val in root.Find("InfoWindow/ItemIcon").transform) {
            Destroy(val.gameObject);
        }

        if (isEmpty) {
            BaseScene.SetText(root.FindChild("InfoWindow/ItemName"), "持っていません");
            var yoto = root.FindChild("InfoWindow/ItemInfo/YotoText");
            if (yoto != null) BaseScene.SetText(yoto, "<color=#ccccccff>There are no items.</color>");
            BaseScene.SetText(root.FindChild("InfoWindow/ItemInfo/KaisetsuText"), "<color=#ccccccff>There are no items.</color>");

        } else {
            BaseScene.SetText(root.FindChild("InfoWindow/ItemName"), string.Empty);
            var yoto = root.FindChild("InfoWindow/ItemInfo/YotoText");
            if (yoto != null) BaseScene.SetText(yoto, "<color=#ccccccff>Now Loading...</color>");
            BaseScene.SetText(root.FindChild("InfoWindow/ItemInfo/KaisetsuText"), "<color=#ccccccff>Now Loading...</color>");
        }

        {
            var syoji = root.FindChild("InfoWindow/ItemInfo/SyojiCount");
            if (syoji != null) BaseScene.SetText(syoji, " --");

            if (root.FindChild("InfoWindow/ItemInfo/CharaIcon") != null) {
                for (int i = 0; i < CharacterIcons.Count(); i++) {
                    CharacterIcons[i].FindChild("Disable").gameObject.SetActive(true);
                }
            }
        }

        setupEnd = true;
    }

    #endregion

    #endregion

    #region ボタン動作

    /// <summary>
    /// 戻るボタンを押した時の処理
    /// </summary>
    public void OnClickBackButton() {
        PlaySeTag("Cancel");
        StartCoroutine(BackButtonCor());
    }

    /// <summary>
    /// Waits for pending loads to be cancelled before unregistering the back button and hiding the
    /// menu. It then calls onEnd, and only afterwards unloads unused resources and hides the
    /// scene's loading icon.
    /// </summary>
    IEnumerator BackButtonCor() {
        yield return AssetBundleManager.AllLoadingCancel(Loading.transform);

        BaseScene.GetBaseScene().SetBackButtonCallback(OnClickBackButton, false);
        gameObject.SetActive(false);
        if (onEnd != null) onEnd();

        NetAccessCanvas.addRetCount(0);
        Resources.UnloadUnusedAssets();
        GameObject.Find("SceneBehaviour").GetComponent<BaseScene>().ShowLoadingIcon(false);
    }

    /// <summary>
    /// 贈答品ボタンを押したときの処理。
    /// </summary>
    public void OnClickDateItem() {
        PlaySeTag("CateButton");
        StartCoroutine(DateItemButtonCor());
    }

    /// <summary>
    /// Same sequence as the other category coroutines: cancel loads, reset info, leave exactly this
    /// panel active, then rebuild. Initialising before MakeMenu ensures the panel shows placeholder
    /// text until the first tile's icon is ready.
    /// </summary>
    IEnumerator DateItemButtonCor() {
        yield return AssetBundleManager.AllLoadingCancel(Loading.transform);

        initInfo(DateItem);

        DateItem.gameObject.SetActive(true);
        Costume.gameObject.SetActive(false);
        BattleItem.gameObject.SetActive(false);
        Candy.gameObject.SetActive(false);

        MakeMenu("item");
    }

    /// <summary>
    /// コスチュームボタンを押したときの処理。
    /// </summary>
    public void OnClickCostume() {
        PlaySeTag("CateButton");
        StartCoroutine(CostumeButtonCor());
    }

    IEnumerator CostumeButtonCor() {
        yield return AssetBundleManager.AllLoadingCancel(Loading.transform);

        initInfo(Costume);

        DateItem.gameObject.SetActive(false);
        Costume.gameObject.SetActive(true);
        BattleItem.gameObject.SetActive(false);
        Candy.gameObject.SetActive(false);

        MakeMenu("costume");
    }

    /// <summary>
    /// 進化素材ボタンを押したときの処理。
    /// </summary>
    public void OnClickBattleItem() {
        PlaySeTag("CateButton");
        StartCoroutine(BattleItemButtonCor());
    }

    IEnumerator BattleItemButtonCor() {
        yield return AssetBundleManager.AllLoadingCancel(Loading.transform);

        initInfo(BattleItem);

        DateItem.gameObject.SetActive(false);
        Costume.gameObject.SetActive(false);
        BattleItem.gameObject.SetActive(true);
        Candy.gameObject.SetActive(false);

        MakeMenu("battleitem");
    }

    /// <summary>
    /// 絆アイテムボタンを押したときの処理。
    /// </summary>
    public void OnClickCandy() {
        PlaySeTag("CateButton");
        StartCoroutine(CandyButtonCor());
    }

    IEnumerator CandyButtonCor() {
        yield return AssetBundleManager.AllLoadingCancel(Loading.transform);

        initInfo(Candy);

        DateItem.gameObject.SetActive(false);
        Costume.gameObject.SetActive(false);
        BattleItem.gameObject.SetActive(false);
        Candy.gameObject.SetActive(true);

        MakeMenu("candy");
    }

    /// <summary>
    /// ショートカット絆アイテムボタンを押したときの処理。
    /// </summary>
    public void OnClickBuyCandy() {
        PlaySeTag("ItemBuyButton");
        gameObject.transform.parent.gameObject.SetActive(false);

        var scene = GameObject.Find("SceneBehaviour").GetComponent<BaseScene>();
        var shopWindow = scene.gameObject.AddComponent<ShopWindow>();
        shopWindow.OnStartHook = () => {
            shopWindow.Make2(null, () => {
                shopWindow = null;
                gameObject.transform.parent.gameObject.SetActive(true);
                scene.ClosedModalWindow();
                OnClickBackButton();
            }, 0, GachaSceneBehaviour.ShortCutKind.Candy, null);
        };
    }

    #endregion
}
