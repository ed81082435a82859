/*
 * Lists the bromide cards the player owns for one character tab, shows the selected card's title,
 * description, rarity stars and number, and lets the player swipe through them or view one full
 * screen. Start wires each tab button to a handler that marks the tab, rebuilds the list through
 * Setup and swaps the visible character name. Setup clears the card dictionary and the selection,
 * creates a card for each owned master item on the tab, starts the sprite downloads and selects
 * the first card. Card clicks, swipes and Setup all update the detail panel through
 * onSelectBromideCard.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;
using System.Collections.Generic;

public class BromideMenu : MonoBehaviour
{
    public Transform ScrollContent;

    public Image BromideImage;
    public Transform[] RareImages;
    public Text TitleText;
    public Text DescriptionText;

    public Transform FullScreen;

    public Image FullScreenImage;

    private Action onEnd;

    /// <summary>
    /// Keyed by master item id in the order the cards were added; swipe navigation follows this key
    /// order, so it is cleared and refilled together with ScrollContent.
    /// </summary>
    private Dictionary<int, BromideCard> imageList = new Dictionary<int, BromideCard>();
    /// <summary>
    /// -1 means no card is selected; onSelectBromideCard relies on this to skip un-highlighting.
    /// </summary>
    private int selectedBromideId = -1;

    private List<Belririx.Api.Models.Item.ItemObject> gotbromides;

    public Button[] TrinaryButton;

    /// <summary>
    /// Index of the anonymous tab; tabs run from 0 to AllsNo, so TrinaryButton needs AllsNo+1
    /// entries.
    /// </summary>
    public int AllsNo = 5;
    public int CurrentTrinary;

    public Transform zoomIcon;

    private bool swiping;

    /// <summary>
    /// Child object names under characterName, indexed by tab, so their order must match the tab
    /// order.
    /// </summary>
    public static List<string> charaName = new List<string>() { "Tsubame", "Ayami", "Gabriella", "Miyabi", "Kagura", "Anonymous" };
    public Transform characterName;

    public Text bromaidNumber;



    // Use this for initialization
    void Start()
    {
      CurrentTrinary = MyApplication.Instance.GetCurrentTrinaryIndex();
      SetTrinary(CurrentTrinary);

      for(int i=0; i< AllsNo+1; i++)
      {
        TrinaryButton[i].onClick.RemoveAllListeners();
        // Copied so each listener keeps its own tab index instead of sharing the loop variable.
        int selectNo = i;
        TrinaryButton[i].onClick.AddListener(()=>
        {
          SetTrinary(selectNo);
          CurrentTrinary = selectNo;
          if(OnSetTrinary != null)
          {
            OnSetTrinary(selectNo);
          }
          // Cleared here because selecting nothing in Setup leaves this text unchanged.
          bromaidNumber.text = string.Empty;
          Setup(null);
          OnChaneTrinaryName();
        });
      }

      bromaidNumber.text = string.Empty;
      Setup(null);
      OnChaneTrinaryName();
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void SetTrinary(int tri)
    {
      for(int i=0; i< AllsNo+1; i++)
      {
        TrinaryButton[i].transform.FindChild ("Select").gameObject.SetActive( i == tri );
      }
    }

    public Action<int> OnSetTrinary;

    public void Setup(Action onEnd)
    {
        // Only the first non-null callback is stored, so later Setup(null) calls from tab switches
        // keep it.
        if (this.onEnd == null)
            this.onEnd = onEnd;   
        BaseScene.GetBaseScene().SetBackButtonCallback(OnClickBackButton,true);

        BaseScene.DestroyAllChildlen(ScrollContent);
        imageList.Clear();
        selectedBromideId = -1;

        gotbromides = new List<Belririx.Api.Models.Item.ItemObject>();
        // Tabs below AllsNo match the character id at that index; the AllsNo tab matches
        // "anonymous".
        gotbromides = MyApplication.Instance.GetPlayerItemList().Where(item => item.Item.Category == Belririx.Masterdata.Item.Category.Bromide &&
            item.Item.Param1 == (CurrentTrinary!=AllsNo ? Entity.NameUtil.GetCids()[CurrentTrinary] : "anonymous")).ToList();

        var bromides = Belririx.Masterdata.Item.Item.All().Where(item => item.Category == Belririx.Masterdata.Item.Category.Bromide &&
            item.Param1 ==  (CurrentTrinary!=AllsNo ? Entity.NameUtil.GetCids()[CurrentTrinary] : "anonymous") );
        int firstid = -1;
        foreach (var bromide in bromides)
        {
            int bromideid = bromide.Id.Get();
            if (gotbromides.Any(b => b.Item.Id == bromide.Id))
            {
                addBromideCard(bromideid, null);
                BromideCard card = imageList[bromideid];

                string path = "BundleResources/Individual/BackGround/Bromide/" + bromide.ImageName;
                if(firstid == -1)
                {
                    firstid = bromideid;
                }
                // The sprite arrives later, so the callback drops it when a rebuild has replaced
                // or removed this card; the first card also fills the large images because it was
                // selected before its sprite loaded.
                StartCoroutine(AssetLoader.DownloadOperation<Sprite>(path, (Sprite sprite) =>
                {
                    BromideCard current;
                    if (!imageList.TryGetValue(bromideid, out current) || current != card)
                        return;
                    current.CardImage.overrideSprite = sprite;
                    if(firstid == bromideid)
                    {
                        BromideImage.overrideSprite = sprite;
                        FullScreenImage.sprite = sprite;
                    }
                }));
            }
        }

        // With no owned cards firstid stays -1 and the panel is cleared.
        onSelectBromideCard(firstid);
    }


    private void addBromideCard(int id, Sprite sprite)
    {
        GameObject obj = GameObject.Instantiate(Resources.Load<GameObject>("UI/Menu/BromideCard"));
        obj.transform.SetParent(ScrollContent, false);
        obj.SetActive(true);

        BromideCard bc = obj.GetComponent<BromideCard>();
        if (sprite != null)
        {
            bc.CardImage.overrideSprite = sprite;
        }
        bc.SetSelect(false);
        bc.OnClick = () =>
        {
            onSelectBromideCard(id);
        };

        imageList.Add(id, bc);
    }

    private void onSelectBromideCard(int bid)
    {
        if (selectedBromideId != -1)
        {
            imageList[selectedBromideId].SetSelect(false);
        }
        int rare = -1;
        if (bid != -1)
        {
            imageList[bid].SetSelect(true);
            selectedBromideId = bid;
            var bromideInfo = Belririx.Masterdata.Item.Item.Get(Util.TaggedInt32<Belririx.Masterdata.Item.ItemTag>.Make(bid));
            TitleText.text = bromideInfo.Name;
            DescriptionText.text = bromideInfo.Description.Replace("\\n","\n");
            BromideImage.overrideSprite = imageList[bid].CardImage.overrideSprite;

            FullScreenImage.sprite = imageList[bid].CardImage.overrideSprite;
            rare = bromideInfo.Rarity;

            // Param2 is read as a number and truncated, e.g. "12.0" gives 12 and shows "012".
            float float_number = float.Parse (bromideInfo.Param2);
            int int_number = (int)float_number;
            bromaidNumber.text = int_number.ToString ("D3");
        }
        else
        {
            TitleText.text = string.Empty;
            DescriptionText.text = string.Empty;
            BromideImage.overrideSprite = null;
            FullScreenImage.sprite = null;

            selectedBromideId = -1;
        }

        // Rarity 3 lights the first three of five stars; -1 lights none.
        for (int i = 0; i < 5; ++i)
        {
            RareImages[i].gameObject.SetActive(i + 1 <= rare);
        }
    }
      
    private void OnChaneTrinaryName()
    {
      foreach (var each in charaName) 
      {
        characterName.FindChild (each).gameObject.SetActive (false);
      }

      // All names are hidden first so exactly one is left visible for the current tab.
      characterName.FindChild (charaName[CurrentTrinary]).gameObject.SetActive (true);
    }

    public void OnClickBackButton()
    {
        // The back callback is unregistered before the menu hides, so it does not fire again for
        // an inactive menu.
        BaseScene.GetBaseScene().SetBackButtonCallback(OnClickBackButton, false);
        BaseScene.GetBaseScene().PlaySeTag("Cancel");
        this.gameObject.SetActive(false);
        NetAccessCanvas.addRetCount(0);
        BaseScene.GetBaseScene().ShowLoadingIcon(false);

        if (onEnd != null)
            onEnd();
    }

    public void OnDragFullscreen(BaseEventData ed)
    {
        var aed = ed as PointerEventData;
        // One drag moves one card: swiping stays set until the next full screen click resets it.
        if (swiping == false)
        {
            Vector2 delta = aed.delta;
            if (Mathf.Abs(delta.x) > 10f)
            {
                List<int> keylist = imageList.Keys.ToList();
                int selectIndex = keylist.FindIndex(i => i == selectedBromideId);

                for (int i = 0;i<keylist.Count();i++)
                {
                    // Steps one key with wraparound, e.g. 4 cards at index 3 dragged right gives
                    // (4+3+1)%4 = 0; the loop stops at the first owned card, at most one full
                    // cycle.
                    selectIndex = (keylist.Count() + selectIndex + (aed.delta.x > 0f ? 1 : -1)) % keylist.Count();

                    if (gotbromides.Any(b => b.Item.Id.Get() == keylist[selectIndex]))
                        break;
                }

                swiping = true;
                onSelectBromideCard(keylist[selectIndex]);
            }
        }
    }

    public void OnClickFullscreen()
    {
        // The click that ends a drag only clears the swipe flag instead of closing full screen.
        if (swiping == true)
        {
            swiping = false;
        }
        else
        {
            FullScreen.gameObject.SetActive(false);
            zoomIcon.gameObject.SetActive (true);
        }
    }

    public void OnClickZoomIcon()
    {
        // With no selection the id -1 matches no owned item, so full screen stays closed.
        if (!gotbromides.Any(b => b.Item.Id.Get() == selectedBromideId))
        {
            return;
        }

        zoomIcon.gameObject.SetActive (false);
        FullScreen.gameObject.SetActive(true);
    }
}
