/*
 * Shows the results of a clan gacha draw and lets the player close the window or draw again. A
 * single draw goes through DrawResult; a ten-draw goes through DrawZipBox and then the
 * OnClickDisplay coroutine, which opens the boxes one at a time, presents each newly owned clan,
 * optionally hands out a bonus reward, and finally shows the retry controls. The isDraw flag is
 * shared by these steps: each step clears it while it runs and sets it again when it finishes, and
 * the coroutines spin until it is true. BaseScene.HardButtonAction is pointed at whatever the
 * current step's dismiss action is. Make must run first; OnClickDisplay waits for isInitEnded, and
 * SetRepeat must have supplied gachaObject before the retry controls are drawn. Retrying confirms
 * the cost in a dialog, requests a new draw, opens the next result window and closes this one;
 * closing goes through an optional store prompt and then writes the refreshed balances back to
 * MyApplication.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine.UI;
using Shand;
using System.Linq;
using System;
using Util;
using Belririx;
using static Belririx.Api.Net.Gacha.Draw;
using Belririx.Api.Net;
using Belririx.Masterdata.Gacha;
using static Belririx.Api.Net.Gacha.Ticket;
using static Belririx.Api.Net.Player.PlayerInfo;
using Belririx.Api.Models.Gacha;
using Belririx.Api.Net.Clan;
using Belririx.Masterdata.Clan;
using Easing = Util.Easing;
using String = System.String;

namespace CommonWindow
{
	/// <summary>
	/// One instance serves either a single draw (the "ItemImage" canvas) or ten draws (the
	/// "Item10Image" canvas); isOnce selects which canvas the retry controls use.
	/// </summary>
	public class GachaResultWindow : Window
	{
		/// <summary>
		/// Supplies the per-slot child names (zipImageList, iconImageList), indexed 0 to 9, and the
		/// GetDrawData request used when retrying.
		/// </summary>
		private GachaShop gachaShop = new GachaShop();

		/// <summary>
		/// Both waiters are advanced once per frame in OnUpdate.
		/// </summary>
		private Waiter waiter = new Waiter();
		private Waiter playerDataUpdateWaiter = new Waiter();

		private GetItemCatalogWindow getItemWindow ;
		private Get10ItemCatalogWindow get10ItemWindow;

		/// <summary>
		/// Called last in OnCloseCoroutine with the GachaWindowClose flag; Make assigns it and
		/// nothing checks it for null, so Make must run before closing.
		/// </summary>
		private System.Action<bool> _OnClose = null;
		/// <summary>
		/// Set through SetRepeat and invoked just before the next result window is created during a
		/// retry.
		/// </summary>
		private System.Action _close = null;
        /// <summary>
        /// Run on close only in point mode, and also forwarded to the next result window.
        /// </summary>
        private System.Action pointUpdata=null;
        /// <summary>
        /// Run after Close in OnCloseCoroutine and forwarded to the single-draw window on retry.
        /// </summary>
        private System.Action buttonColorCheck=null;
        /// <summary>
        /// Only stored and forwarded to the next result window created by a retry.
        /// </summary>
        private System.Action<bool> OnCloseAlwaysCB = null;
        private GrandMenu grandMenu;

		/// <summary>
		/// Gate shared by the reveal steps: false while a reveal, bonus panel or new-clan card is
		/// on screen, true when the next step may proceed.
		/// </summary>
		private bool isDraw = true;

        /// <summary>
        /// Cost of the next draw as text; it is parsed with int.Parse, so a non-numeric value
        /// throws FormatException in the retry paths.
        /// </summary>
        private string nextNum;
        /// <summary>
        /// Set once the tenth slot (index 9) is reached, or from outside through SetIsEnd; together
        /// with isDraw it tells OnClickDisplay to finish.
        /// </summary>
        private bool isEnd = false;
        private bool isOnce;

        /// <summary>
        /// Its GroupType decides whether the retry button is offered; it must be set through
        /// SetRepeat before OnClickDisplay finishes or DrawRetryButton runs.
        /// </summary>
        private GachaObject gachaObject=null;
        private ConsumeType kind;
        /// <summary>
        /// Draw response kept by DrawZipBox; Rewards[0..9] are the ten draws and Rewards[10] is the
        /// bonus when isBonus is set.
        /// </summary>
        private Belririx.Api.Net.Gacha.Draw.Response result = null;
        /// <summary>
        /// Cost text shown in the confirmation dialogs and parsed as an integer for the
        /// before/after figures.
        /// </summary>
        private string numTxt=null;
        private string itemName=null;
        private string informationText=null;
        private string imageName=null;
        /// <summary>
        /// Only forwarded to the next result window via SetCanvasName.
        /// </summary>
        private string canvas=null;

        /// <summary>
        /// Star count for the bonus panel; DrawRare turns on Star1 through Star{rare}.
        /// </summary>
        private int rare;
        /// <summary>
        /// These three balances come from the latest RetrievePlayerInfo response and are pushed
        /// back to MyApplication in OnCloseCoroutine.
        /// </summary>
        private int freeJewel;
        private int paidJewel;
        private int clanPoint;

        /// <summary>
        /// When true, the eleventh reward is treated as a bonus and shown through DrawBonus after
        /// the ten reveals.
        /// </summary>
        private bool isBonus = false;
        private bool isPoint;
        private bool isRetry;

        /// <summary>
        /// False from the start of each playerDataUpdata call until its response arrives;
        /// OnCloseCoroutine waits for it.
        /// </summary>
        private bool playerDataUpdateFinish = false;

        /// <summary>
        /// True when the bonus was an item ticket shown as a costume; it toggles the
        /// "ExchangeCosTicket" child of the bonus panel.
        /// </summary>
        private bool cosTicket;

        /// <summary>
        /// Slide-in of the bonus button; OnUpdate applies it each frame until its finish event sets
        /// it back to null.
        /// </summary>
        private EasingVector3 getBonusAnimation;
        private Easing timer = null;

        private GachaSceneBehaviour scene;

        /// <summary>
        /// Drives StartMoveAnimation; its finish event nulls it so OnUpdate stops advancing it.
        /// </summary>
        private Easing moveWindowAnimation;
        /// <summary>
        /// Set only at the end of the Make setup chain; OnClickDisplay will not reveal anything
        /// before that.
        /// </summary>
        private bool isInitEnded = false;

        /// <summary>
        /// Static, so it outlives this window; set when a revealed reward has rarity 5 or 6 and
        /// cleared by gotoStore, which uses it to decide whether to offer the store prompt.
        /// </summary>
        private static bool getSSR = false;
        private NewStoryNotice newStoryNotice;

        /// <summary>
        /// The member names double as child object names: Enum.GetName builds paths such as
        /// "BonusGetButton/GetImage/Prize_Itemget".
        /// </summary>
        private enum BonusKind
        {
            Prize_Costumeget,
            Prize_GachaTicketget,
            Prize_Itemget
        }
        private BonusKind bonusKind;

        /// <summary>
        /// Values run from 1 to 6, so Enum.GetName maps a clan rarity straight to a child name, for
        /// example 5 gives "SSR" and 4 gives "SR".
        /// </summary>
        enum Rarity
        {
            N = 1,
            HN,
            R,
            SR,
            SSR,
            UR
        }

        /// <summary>
        /// Buttons switched on and off together by ButtonControl.ChangeButtonActive while a dialog
        /// or request is pending; it is cleared only in Make.
        /// </summary>
        private List<Button> gachaBtnList = new List<Button>();

        /// <summary>
        /// Ticket holdings from gachaTicketUpdata; DrawRetryButton reads the quantity of the ticket
        /// this gacha consumes from it.
        /// </summary>
        private Belririx.Api.Models.Item.GachaTicketObject[] tickets;
        /// <summary>
        /// Index of the slot currently being revealed in the ten-draw, from 0 to 9; it is a field,
        /// so it carries over between OnClickDisplay runs.
        /// </summary>
        private int item10count = 0;

        private ShopWindow shopWindow;

        public override string GetWindowName()
        {
            return "GachaResultWindow";
        }

        /// <summary>
        /// Advances per-frame work from the window's own update: the two waiters and whichever
        /// easing animations are currently non-null.
        /// </summary>
        protected override void OnUpdate()
        {
            waiter.Update();
            playerDataUpdateWaiter.Update();

            if (getBonusAnimation != null)
            {
                // The easing returns a position rather than applying one, so the bonus button is
                // moved here every frame until the animation is cleared.
                GetPanel("Panel").FindChild("BonusGetButton").transform.localPosition = getBonusAnimation.UpdateValue(Time.deltaTime);
            }

            if (timer != null)
            {
                timer.UpdateValue(Time.deltaTime);
            }

            if (moveWindowAnimation != null)
            {
                moveWindowAnimation.Update(Time.deltaTime);
            }
        }

        /// <summary>
        /// Fetches the player's jewel and clan point balances from the server and caches them;
        /// onEnd runs only after the response has been stored.
        /// </summary>
        private void playerDataUpdata(System.Action onEnd = null)
        {
            // Cleared before the request so that anything waiting on the flag sees only this
            // response, not an earlier one.
            playerDataUpdateFinish = false;
            GameServer.Instance.RetrievePlayerInfo((Belririx.Api.Net.Player.PlayerInfo.Response result) =>
            {
                freeJewel = result.FreeCoin;
                paidJewel = result.PaidCoin;
                clanPoint = result.Player.ClanPoint;
                playerDataUpdateFinish = true;
                if (onEnd != null)
                {
                    onEnd();
                }
            });
        }
        /// <summary>
        /// Refreshes the cached ticket list; on a null response it only logs the error and does not
        /// call onEnd.
        /// </summary>
        private void gachaTicketUpdata(System.Action onEnd = null)
        {
            GameServer.Instance.RetrieveGachaTicket((Belririx.Api.Net.Gacha.Ticket.Response result) =>
            {
                if (result != null)
                {
                    tickets = result.GachaTickets;

                    if (onEnd != null)
                    {
                        onEnd();
                    }

                }
                else
                {
                    Debug.LogError("playerDataUpdataに失敗");
                }
            });
        }

		/// <summary>
		/// 初期化処理
		/// </summary>
		/// <param name="_close">ウィンドウが閉じたときの処理</param>
        public void Make(System.Action _SetupEnd, System.Action<bool> _close, string num,bool isOnce,bool isBonus,bool isPoint,System.Action pointUpdata,System.Action<bool> OnCloseAlwaysCB)
        {
            // Reset so that a touch arriving during setup is held in OnClickDisplay until the
            // chain below completes.
            isInitEnded = false;
			_OnClose = _close;
            this.nextNum = num;
            this.isOnce = isOnce;
            this.isBonus = isBonus;
            this.isPoint = isPoint;
            this.pointUpdata = pointUpdata;
            this.OnCloseAlwaysCB = OnCloseAlwaysCB;

            // The grand menu is looked up by object name; its buttons are toggled when setup ends
            // and again on close.
            var grand = GameObject.Find("GrandMenuCanvas");
            if (grand != null) {
                grandMenu = grand.GetComponent<GrandMenu>();
            }

            gachaBtnList.Clear();

            // The back button is registered first so that it is disabled along with the other
            // buttons whenever a dialog is open.
            gachaBtnList.Add(GetPanel("Panel").FindChild("BackButton").GetComponent<Button>());
            
            SetButtonEvent("BackButton", () =>
            {
                OnClose();

            } );

            // The gacha scene's own panel is hidden while results are shown; OnCloseCoroutine
            // makes it visible again.
            scene = GameObject.Find("SceneBehaviour").GetComponent<GachaSceneBehaviour>();
            scene.GetGameObject().transform.FindChild("Panel").gameObject.SetActive(false);
            // Clearing Initialized makes the Initialize call below reload the deck data rather
            // than skip it.
            scene.clanDecks.Initialized = false;

            // The ticket refresh is started without waiting for it; setup completion depends only
            // on the player data chain.
            gachaTicketUpdata();
            // The setup runs in order: player balances, then clan deck initialization, then the
            // clan limit check, and only then _SetupEnd, re-enabling the grand menu and marking
            // init as finished.
            playerDataUpdata(()=> {
                StartCoroutine(
                    scene.clanDecks.Initialize(() =>
                    {
                        StartCoroutine(scene.isLimitHasClan(() =>
                        {
                            _SetupEnd();
                            grandMenu.DisableButton(false);
                            isInitEnded = true;
                        }));
                    })
                );
                
            });
            
        }

        public void SetCanvasName(string canvasName)
        {
            this.canvas = canvasName;
        }

        /// <summary>
        /// Stores what a retry needs: the gacha definition, how it is paid for, the cost text, and
        /// the action run when handing over to the next result window.
        /// </summary>
        public void SetRepeat(GachaObject gacha, ConsumeType kind, string numTxt, System.Action _onClose)
        {
            this.gachaObject = gacha;
            this.kind = kind;
            this.numTxt = numTxt;
            this._close = _onClose;
        }

        public void SetIsEnd()
        {
            isEnd = true;
        }

        public void SetButtonColorCheck(System.Action f)
        {
            this.buttonColorCheck = f;
        }

        /// <summary>
        /// Hides the closed box image of the given slot; the child name comes from zipImageList, so
        /// count must be within that list.
        /// </summary>
        public void EraseZipBox(int count)
        {
            this.GetPanel ("Panel").FindChild ("Item10Image/" + gachaShop.zipImageList [count]).gameObject.SetActive(false);
        }

		/// <summary>
		/// Lays out one closed box per reward for the first ten rewards, coloured by rarity, and
		/// captures the bonus details from the eleventh reward when isBonus is set. Rewards beyond
		/// the eleventh are ignored. Finally the full-screen touch button is armed so that a tap
		/// starts OnClickDisplay.
		/// </summary>
		public void DrawZipBox(Belririx.Api.Net.Gacha.Draw.Response result)
		{
            int count = 0;
            string sTMP = "Item10Image";
            string zipRarityPath = null;
            string zipPath = null;
            this.result = result;
            this.GetPanel ("Panel").FindChild (sTMP).gameObject.SetActive(true);
            foreach (var r in result.Rewards) {
                var reward = r;
                // The eleventh reward (index 10) ends the loop: it is never shown as a box, only
                // read as the bonus.
                if (count == 10) {
                    if(this.isBonus){
                        this.cosTicket = false;
                        switch (reward.RewardType)
                        {
                        case Belririx.Masterdata.Reward.RewardType.Costume:
                            this.bonusKind = BonusKind.Prize_Costumeget;
                            this.itemName = reward.Costume.Name;
                            this.informationText = reward.Costume.Character.Name;
                            this.imageName = reward.Costume.IconName;
                            this.rare = reward.Costume.Rarelity;
                            break;
                        // For a ticket bonus imageName is not updated, because DrawBonusContents
                        // loads a fixed ticket sprite for this kind.
                        case Belririx.Masterdata.Reward.RewardType.GachaTicket:
                            this.bonusKind = BonusKind.Prize_GachaTicketget;
                            this.itemName = string.Format("{0} x {1}枚", reward.GachaTicket.Name, reward.Value);
                            this.informationText = "チケット1枚で対象のガチャが一回引けます。";
                            break;
                        case Belririx.Masterdata.Reward.RewardType.Item:
                            // An item in the Ticket category is presented as the costume it refers
                            // to: reward.Param is matched against costume ids and cosTicket marks
                            // the panel as an exchange ticket.
                            if (reward.Item.Category == Belririx.Masterdata.Item.Category.Ticket)
                            {
                                    var costume = Belririx.Masterdata.Costume.Costume.All().FirstOrDefault(c=> c.Id.Get() == reward.Param);
                                this.bonusKind = BonusKind.Prize_Costumeget;
                                this.itemName = costume.Name;
                                this.informationText = costume.Character.Name;
                                this.imageName = costume.IconName;
                                this.rare = costume.Rarelity;
                                    this.cosTicket = true;
                            }else{
                                this.bonusKind = BonusKind.Prize_Itemget;
                                this.itemName = reward.Item.Name;
                                this.informationText = reward.Item.Commentary;
                                this.imageName = reward.Item.ImageName;
                                this.rare = reward.Item.Rarity;
                            }
                            break;
                        }
                    }

                    break;
                }
                // && binds tighter than ||, so this reads (no clan and a gacha ticket) or any
                // item; both cases use the UR box colour, and everything else is coloured by clan
                // rarity.
                if (reward.Clan == null && reward.RewardType == Belririx.Masterdata.Reward.RewardType.GachaTicket
                    || reward.RewardType == Belririx.Masterdata.Reward.RewardType.Item)
                {
                    zipRarityPath = sTMP + "/" + gachaShop.zipImageList[count] + "/Zip_UR";
                }else
                {
                    // Clan rarity selects the box colour; N and HN share the "Zip_HN" box.
                    switch (reward.Clan.Rarity)
                    {
                        case (int)RandomGachaItemType.ClanN:
                        case (int)RandomGachaItemType.ClanHn:
                            zipRarityPath = sTMP + "/" + gachaShop.zipImageList[count] + "/Zip_HN";
                            break;
                        case (int)RandomGachaItemType.ClanR:
                            zipRarityPath = sTMP + "/" + gachaShop.zipImageList[count] + "/Zip_R";
                            break;
                        case (int)RandomGachaItemType.ClanSr:
                            zipRarityPath = sTMP + "/" + gachaShop.zipImageList[count] + "/Zip_SR";
                            break;
                        case (int)RandomGachaItemType.ClanSsr:
                            zipRarityPath = sTMP + "/" + gachaShop.zipImageList[count] + "/Zip_SSR";
                            break;
                        case (int)RandomGachaItemType.ClanUr:
                            zipRarityPath = sTMP + "/" + gachaShop.zipImageList[count] + "/Zip_UR";
                            break;
                        default:
                            break;
                    }
                }
                
                // The slot root and its colour child are both switched on, so the box appears in
                // the chosen colour.
                zipPath = sTMP + "/" + gachaShop.zipImageList[count] + "";
                
				this.GetPanel ("Panel").FindChild (zipPath).gameObject.SetActive(true);
                this.GetPanel ("Panel").FindChild (zipRarityPath).gameObject.SetActive(true);

				count++;
			}			
			SetButtonEvent("TouchButton", () =>
			              {
				StartCoroutine (OnClickDisplay ());
			}, false);
		}

        /// <summary>
        /// Public entry that starts the same reveal coroutine as the touch button.
        /// </summary>
        public void OnTouchButton()
        {
            StartCoroutine(OnClickDisplay());
        }

		/// <summary>
		/// touch接触時の挙動
		/// </summary>
		/// <returns>The click display.</returns>
        IEnumerator OnClickDisplay()
        {
            // Waits until the Make setup chain has finished.
            while (!isInitEnded)
            {
                yield return null;
            }

			this.GetPanel("Panel").FindChild("TouchButton").gameObject.SetActive (false); //タッチボタンを消す
			this.GetPanel("Panel").FindChild("NoEffectPanel").gameObject.SetActive(true); //他のタッチを拒否
            // cnt counts the slots revealed during this run; item10count advances only when it
            // equals cnt - 1, that is, once the current slot has been revealed. For example, after
            // slot 0 is revealed cnt is 1, so item10count moves to 1.
            var cnt = 0;
            var isnew = true;
            var newCurans = new List<int>();
            
            // Trace of a normal run: slots 0 to 8 are each revealed and then advanced; at slot 9
            // isEnd is set, the slot is revealed, the end sequence runs and leaves isDraw false,
            // and the check below then breaks the loop on the next pass.
            while (item10count <= 9)
            {

				if (this.item10count == 9 && this.isEnd && this.isDraw == false)
				{
					break;
				}

				if(this.item10count == 9)
				{
					this.isEnd = true;
				}

                // Rarities 5 and 6 are SSR and UR in the Rarity enum; either one arms the store
                // prompt shown on close.
                var rare = result.Rewards[item10count].Rarity;

                if(rare == 5 ||rare == 6){
                    getSSR = true;	
                }

                // A clan counts as new when its id is not in the owned list; a gacha ticket is
                // never new.
                isnew = true;
                if (result.Rewards[item10count].Clan != null)
                {
                    if (MyApplication.Instance.GetClanIdList.Contains(result.Rewards[item10count].Clan.Id.Get()))
                    {
                        isnew = false;
                    }
                }else if(result.Rewards[item10count].GachaTicket != null){
                    isnew = false;
                }

				if (isnew)
				{
                    // Only the first copy of a clan within this draw is marked new. For example,
                    // if the same unowned clan lands in slots 2 and 5, slot 2 is new and slot 5 is
                    // not.
                    for (int i = item10count; i > 0; i--)
                    {
                        if (result.Rewards[i - 1].Clan != null && result.Rewards[item10count].Clan.Id == result.Rewards[i - 1].Clan.Id)
                        {
                            isnew = false;
                        }
                    }
				}

				// Each reveal is framed by two 0.2 second pauses, so ten slots take at least four
				// seconds.
				if (this.isDraw)
				{
                    yield return new WaitForSeconds(0.2f);
					this.EraseZipBox(this.item10count);
					this.Draw10Result(isnew);
					cnt++;
                    yield return new WaitForSeconds(0.2f);
				}
                // Slot indexes of new clans are collected so that their cards are shown one after
                // another once all ten slots are open.
                if (isnew && this.isDraw)
                {
                    newCurans.Add(this.item10count);
                }
                
                if (this.isEnd && this.isDraw)
                {
                    //新規チェック
                    if (this.item10count == cnt - 1)
                    {
                        // The nested coroutine runs to completion here, showing every new clan
                        // card before the bonus or the retry controls appear.
                        yield return DrawNewCuran(newCurans);
                        PlaySeTag("ViewOmake");
                        // DrawBonus leaves isDraw false until the bonus panel's OK action sets it
                        // back to true; without a bonus the wait below is skipped.
                        if (isBonus)
                        {
                            DrawBonus();
                        }
                        else
                        {
                        
                            isDraw = true;
                            
                        }
                        while (isDraw == false)
                        {
                            yield return null;
                        }

                        // Tutorial and one-time gachas skip the slide animation; DrawRetryButton
                        // then only unblocks input, and the hardware button closes the window.
                        if (gachaObject.GroupType == GroupType.Tutorial || gachaObject.GroupType == GroupType.Onetime)
                        {
                            DrawRetryButton();
                            Debug.Log("#######HARD : close");
                            BaseScene.HardButtonAction = () =>
                            {
                                OnClose();
                            };
                        }
                        else
                        {
                            // Other gachas first slide and enlarge the ten-slot panel, then show
                            // the retry controls and map the hardware button to closing.
                            StartMoveAnimation(() =>
                            {
                                DrawRetryButton();
                                Debug.Log("#######HARD : close");
                                BaseScene.HardButtonAction = () =>
                                {
                                    OnClose();
                                };
                            });
                        }
                        // Leaves isDraw false so that the break check at the top of the loop ends
                        // the coroutine on its next pass.
                        isDraw = false;
                    }

                }
                else if(isDraw && item10count==cnt-1)
                {
                    this.item10count++;
                }

                yield return null;
            }

            yield return null;
        }

        /// <summary>
        /// Presents each new clan card in slot order after a one-second pause, waiting for isDraw
        /// between cards so that each card is dismissed before the next appears; an empty list
        /// returns at once.
        /// </summary>
        private IEnumerator DrawNewCuran(List<int> newCurans)
        {
            if (newCurans.Count == 0)
            {
                yield break;
            }
            yield return new WaitForSeconds(1f);
            foreach (var CuranID in newCurans)
            {
                while (isDraw == false)
                {
                    yield return null;
                }
                yield return Draw10ResultNewItem(CuranID);
            }
            while (isDraw == false)
            {
                yield return null;
            }
        }

		/// <summary>
		/// 10回のガチャ結果を反映
		/// </summary>
        private void Draw10Result(bool isnew = false)
        {
			// Kept false for the duration of the reveal and set back to true at the end of this
			// method.
			if (isDraw){
				isDraw = false;
            }
            // A reward has either a clan or a gacha ticket; only a clan enables the tap-to-enlarge
            // view below.
            Clan clan = null;
            Belririx.Masterdata.Item.GachaTicket ticket = null;
            if (result.Rewards[item10count].Clan != null)
            {
                clan = result.Rewards[item10count].Clan;
            }else{
                ticket = result.Rewards[item10count].GachaTicket;
            }

            this.EraseZipBox ((int)item10count);
			Transform itemImageParent = this.GetPanel ("Panel").FindChild ("Item10Image");
			// The open icon for a slot uses iconImageList at the same index as the closed box in
			// zipImageList.
			Transform itemImage = itemImageParent.FindChild (gachaShop.iconImageList [item10count]);
			itemImage.gameObject.SetActive (true);
			itemImage.FindChild ("NewText").gameObject.SetActive(isnew);
			// The closure captures this slot's clan, so tapping any revealed icon later shows that
			// icon's own clan image; for tickets the handler does nothing.
			itemImage.FindChild("KuranIconFrame").GetComponent<KuranIcon>().OnButtonClick = () =>
            {
                var status = GetPanel("Panel").FindChild("ClanStatus");
                var img = status.FindChild("ClanImage").GetComponent<Image>();
                if (clan != null)
                {
                    PlaySeTag("CuranPic");
                    StartCoroutine(KuranIcon.LoadClanImage(clan, (sprite) =>
                    {
                        img.sprite = sprite;
                        status.gameObject.SetActive(true);
                    }));
                    // Tapping the enlarged view closes it and releases the sprite reference.
                    SetButtonEvent("ClanStatus", () =>
                    {
                        PlaySeTag("Cancel");
                        status.gameObject.SetActive(false);
                        img.sprite = null;
                    });
                }
            };
			this.PlaySeTag("BoxOpen");
            if (clan != null)
            {
                itemImage.FindChild("KuranIconFrame").GetComponent<KuranIcon>().UpdateClan(clan);
            }else if (ticket != null)
            {
                DrawTicketIcon(itemImage, ticket);
            }

			isDraw = true;
        }

        /// <summary>
        /// Reuses the clan icon frame to show a gacha ticket: a fixed ticket sprite and the ticket
        /// name, with every clan-specific part hidden.
        /// </summary>
        private void DrawTicketIcon( Transform item , Belririx.Masterdata.Item.GachaTicket ticket)
        {
			var iconTransform = item.FindChild("KuranIconFrame");
            var image = iconTransform.FindChild("Image").GetComponent<Image>();
            image.sprite = Resources.Load<Sprite>("Textures/GachaTicketImage");
            image.gameObject.SetActive(true);
            var text = iconTransform.FindChild("Text").GetComponent<Text>();
            text.text = ticket.Name;
            var panel = iconTransform.FindChild("Panel_Curan"); 
            panel.FindChild("Image_Curan_Icon").gameObject.SetActive(false);
            panel.FindChild("Image_Curan_Att").gameObject.SetActive(false);
            panel.FindChild("Image_Curan_Rank").gameObject.SetActive(false);
            panel.FindChild("Image_Curan_RELATIONSHIP").gameObject.SetActive(false);
            panel.FindChild("Image_Tsubame").gameObject.SetActive(false);
        }


        /// <summary>
        /// Fills the large new-clan card and its speech balloon, then opens the new-story notice.
        /// drawReady becomes true only after the clan image has loaded, which is when the card and
        /// balloon button become visible.
        /// </summary>
        private void DrawNewItem(Belririx.Api.Models.Reward.RewardObject clan)
        {
			if (isDraw){
				isDraw = false;
            }

            var btn = GetPanel("Panel").FindChild("NewClanGetButton").GetComponent<Button>();
            var balloon = GetPanel("Panel").FindChild("ClanBalloon");
            var img = btn.transform.FindChild("ClanImage").GetComponent<Image>();
            StartCoroutine(KuranIcon.LoadClanImage(clan.Clan, (sprite) =>
            {
                img.sprite = sprite;
                img.gameObject.SetActive(true);
                btn.gameObject.SetActive(true);
                PlaySeTag("NewCuran");
                balloon.FindChild("Button").gameObject.SetActive(true);
                drawReady = true;
            }));
 
            var text = btn.transform.FindChild("Panel_BottomBar/ClanNameText").GetComponent<Text>();
			text.text = clan.Clan.Name;
            // The rarity badge child is found by the Rarity enum name, for example rarity 3 shows
            // the "R" badge.
            btn.transform.FindChild(Enum.GetName(typeof(Rarity), clan.Clan.Rarity)).gameObject.SetActive(true);
            // Rarities above 3, that is SR, SSR and UR, also get the effect panel.
            if (clan.Clan.Rarity > 3){
                btn.transform.FindChild("EffectPanel").gameObject.SetActive(true);
            }

            // All four element markers are hidden first, because the card is reused and may still
            // show a previous clan's element.
            btn.transform.FindChild("Element/Ki").gameObject.SetActive(false);
            btn.transform.FindChild("Element/Do").gameObject.SetActive(false);
            btn.transform.FindChild("Element/Ai").gameObject.SetActive(false);
            btn.transform.FindChild("Element/Raku").gameObject.SetActive(false);
            var name = string.Format("Element/{0}", Enum.GetName(typeof(Element), clan.Clan.Element));
			btn.transform.FindChild(name).gameObject.SetActive(true);

			balloon.FindChild ("Button/CuranTweetCanvas").gameObject.SetActive(true);
            var tweet = balloon.FindChild("Button/CuranTweetCanvas/CuranTweet/Panel/Text");
            // Index 0 of the flavor text is the balloon line and index 1 is a voice suffix; the
            // voice plays only when the suffix is non-empty, as "Curan" followed by the suffix.
            var flavorTexts = FlavorText.Get(clan.Clan.Id).newget;
            tweet.GetComponent<Text>().text = flavorTexts[0];
			tweet.gameObject.SetActive(true);
			var name2 = tweet.FindChild("Name").GetComponent<Text>();
			name2.text = string.Format("【{0}】", clan.Clan.Name);

            if (!string.IsNullOrEmpty(flavorTexts[1]))
            {
                GetSceneBehaviour<BaseScene>().PlayVoice("Curan" + flavorTexts[1]);//ボイス再生
            }
            // Removes any notice left from a previous card before creating the new one.
            if (newStoryNotice != null)
            {
                Destroy(newStoryNotice);
                newStoryNotice = null;
            }

            newStoryNotice = Instantiate<NewStoryNotice>(Resources.Load<NewStoryNotice>("UI/NewStoryNotice"));
            newStoryNotice.transform.SetParent(transform);
            // OnCloseNewStory clears newStoryNotice when the notice is dismissed, which releases
            // the wait in Draw10ResultNewItem.
            newStoryNotice.Show(clan.Clan, OnCloseNewStory);
		}
        /// <summary>
        /// Shows one new clan card during the ten-draw. If isDraw is already false another
        /// presentation owns the screen and this returns at once. Otherwise it waits for the card
        /// image and the story notice, then sets up a two-step dismissal: the first tap hides the
        /// balloon, and the second hides the card and sets isDraw to true so that DrawNewCuran can
        /// continue.
        /// </summary>
        private IEnumerator Draw10ResultNewItem(int CuranID)
        {
            if (isDraw)
            {
                isDraw = false;
            }
            else
            {
                yield break;
            }
            StopCoroutine(OnClickDisplay());
            var clan = result.Rewards[CuranID];
            var btn = GetPanel("Panel").FindChild("NewClanGetButton").GetComponent<Button>();
            // Reset before DrawNewItem so that the wait below reflects only this card's image
            // load.
            drawReady = false;
            DrawNewItem(clan);
            while (!drawReady)
            {
                yield return null;
            }
            while (newStoryNotice != null)
            {
                yield return null;
            }
                var panel = GetPanel("Panel");
                // The second step puts the card back to a clean state (rarity badge off, sprite
                // cleared) so that the next card shows only its own badge.
                Action CuranSkip2 = () =>
                {
                    BaseScene.BackbuttonLock = true;
                    Debug.Log("#######HARD : delete3");
                    BaseScene.HardButtonAction = null;
                    GetPanel("Panel").Find("NoEffectPanel").gameObject.SetActive(true);
                    btn.transform.FindChild(Enum.GetName(typeof(Rarity), clan.Clan.Rarity)).gameObject.SetActive(false);
                    btn.transform.FindChild("ClanImage").GetComponent<Image>().sprite = null;
                    btn.gameObject.SetActive(false);
                    isDraw = true;
                };
                // The first step moves both the hardware button and the card button on to the
                // second step.
                Action CuranSkip1 = () =>
                {
                    Debug.Log("#######HARD : curan10skip2");
                    BaseScene.HardButtonAction = CuranSkip2;
                    panel.FindChild("ClanBalloon/Button").gameObject.SetActive(false);
                    SetButtonEvent("NewClanGetButton", CuranSkip2);
                };
                SetButtonEvent("ClanBalloon/Button", CuranSkip1);
                // Input is unblocked only once both steps are wired, so a tap cannot arrive before
                // a handler exists.
                panel.Find("NoEffectPanel").gameObject.SetActive(false);
                BaseScene.BackbuttonLock = true;
                Debug.Log("#######HARD : curan10skip1");
                BaseScene.HardButtonAction = CuranSkip1;

        }

        /// <summary>
        /// Slides the bonus button in from the left over 0.5 seconds and keeps isDraw false until
        /// the bonus is collected. Input stays blocked until the slide ends, and only then is the
        /// button's click wired; the hardware button is mapped at once.
        /// </summary>
        private void DrawBonus()
        {
            this.isDraw = false;
            GetPanel("Panel").FindChild("NoEffectPanel").gameObject.SetActive(true);
            Button getButton = GetPanel("Panel").FindChild("BonusGetButton").GetComponent<Button>();
            gachaBtnList.Add(getButton);

            getButton.gameObject.SetActive(true);

            // The start position is one screen width to the left at the button's current height;
            // on a 720-pixel-wide screen it moves from x = -720 to x = 0.
            Vector3 fromPos = new Vector3(-Screen.width, getButton.transform.localPosition.y, 0);
            Vector3 toPos = fromPos;
            toPos.x = 0;

            getBonusAnimation = new EasingVector3();
            getBonusAnimation.SetFinishEvent(() =>
            {
                getBonusAnimation = null;
                GetPanel("Panel").FindChild("NoEffectPanel").gameObject.SetActive(false);

                this.SetButtonEvent("BonusGetButton", () =>
                {
                    OnClickGetBonusButton();
                });
            });

            this.GetPanel("Panel").FindChild("BonusGetButton/BonusGetImage").gameObject.SetActive(true);

            Debug.Log("#######HARD : getBonus");
            BaseScene.HardButtonAction = OnClickGetBonusButton;

            getBonusAnimation.Start(
                EasingPattern.CircularOut,
                0.5f,
                fromPos,
                toPos
            );
        }

        /// <summary>
        /// Opens the panel for the bonus kind and wires its OK button. The guard returns when that
        /// panel is already open, so repeated taps do not reload the contents.
        /// </summary>
        void OnClickGetBonusButton()
        {
            ButtonControl.ChangeButtonActive(gachaBtnList, false);
            Debug.Log("#######HARD : delete4");
            BaseScene.HardButtonAction = null;

            String canvasName = null;
            canvasName = "BonusGetButton/GetImage/" + Enum.GetName(typeof(BonusKind), this.bonusKind);
            
            if (this.GetPanel("Panel").FindChild(canvasName).gameObject.activeSelf)
            {
                return;
            }
            Transform getButton = GetPanel("Panel").FindChild("BonusGetButton");
            getButton.FindChild("BonusGetImage").gameObject.SetActive(false);
            Transform getImage = getButton.transform.FindChild("GetImage");

            switch (this.bonusKind)
            {
                case BonusKind.Prize_Costumeget:
                case BonusKind.Prize_GachaTicketget:
                case BonusKind.Prize_Itemget:
                    PlaySeTag("ViewCosPanel");
                    DrawBonusContents(getImage);
                    break;
                default:
                    break;
            }
            
            // The OK button sits under the kind's panel, for example
            // "BonusGetButton/GetImage/Prize_Costumeget/Base/Button_OK".
            canvasName += "/Base/Button_OK";
            // Closing the bonus sets isDraw to true, which lets OnClickDisplay go on to the retry
            // controls, and re-enables the button list.
            Action action1 = () =>
            {
                PlaySeTag("Cancel");
                Debug.Log("#######HARD : delete6");
                BaseScene.HardButtonAction = null;
                EraseBonus(Enum.GetName(typeof(BonusKind), this.bonusKind));

                isDraw = true;
                ButtonControl.ChangeButtonActive(gachaBtnList, true);
            };
            SetButtonEvent(canvasName, action1);
            Debug.Log("#######HARD : costumeclose");
            BaseScene.HardButtonAction = action1;
        }
		/// <summary>
		/// ボーナスの表示を消す
		/// </summary>
        private void EraseBonus(string kindName)
        {
			Transform getButton = GetPanel("Panel").FindChild ("BonusGetButton");
            getButton.FindChild(string.Format("GetImage/{0}", kindName)).gameObject.SetActive(false); //特典を消す
			getButton.gameObject.SetActive(false); // ボタンが見えないように消す
			// The x of -720 matches the off-screen start used by DrawBonus on a 720-pixel-wide
			// screen.
			getButton.transform.localPosition = new Vector3(-720, 0, 0); //表示の為に左によせていた座標を戻す
			this.GetPanel ("Panel").FindChild ("NoEffectPanel").gameObject.SetActive (false); //他のタッチを受け付ける
        }

        /// <summary>
        /// Fills the panel of the current bonus kind. Costume and item images are downloaded
        /// asynchronously from the bundle path built from imageName; the name, text and stars are
        /// set right away, so they can appear before the image does.
        /// </summary>
        private void DrawBonusContents(Transform getImage)
        {
            string bonusKindName = Enum.GetName(typeof(BonusKind), this.bonusKind);
            Transform bonusKindObject = getImage.transform.FindChild(bonusKindName);
            Transform baseEffect = bonusKindObject.FindChild("Base");
            Transform itemImage = baseEffect.FindChild("PicArea");
            Image img = itemImage.GetComponent<Image>();
            Sprite iconTexture = null;
            switch (this.bonusKind)
            {
                case BonusKind.Prize_Costumeget:
                    StartCoroutine(AssetLoader.DownloadOperation<Sprite>("BundleResources/Individual/Textures/Costume/" + this.imageName + ".png", s =>
                    {
					    // The loading indicator is hidden whether or not the download succeeded;
					    // the get effect appears only when a sprite arrived.
					    itemImage.transform.FindChild("kuru2").gameObject.SetActive(false);
                        if (s == null)
                        {
                            Debug.LogError(string.Format("アイコンがロードできません:{0}", this.imageName));
                        }else{
						    this.PlaySeTag("ViewCosPanel2");
                            img.sprite = s;
                            bonusKindObject.parent.Find("GetEffect").gameObject.SetActive(true);
	                }
                    }, false, false, 10));
                    break;
                case BonusKind.Prize_Itemget:
                    StartCoroutine(AssetLoader.DownloadOperation<Sprite>("BundleResources/Individual/Textures/Item/" + this.imageName + ".png", s =>
                   {
					    itemImage.transform.FindChild("kuru2").gameObject.SetActive(false);
                        if (s == null)
                       {
                           Debug.LogError(string.Format("アイコンがロードできません:{0}", this.imageName));
                       }else{
						    this.PlaySeTag("ViewCosPanel2");
                           img.sprite = s;
                            bonusKindObject.parent.Find("GetEffect").gameObject.SetActive(true);
                       }
                   }, false, false, 10));
                    break;
                case BonusKind.Prize_GachaTicketget:
                    // Ticket bonuses use a sprite bundled in Resources, loaded synchronously with
                    // no loading indicator or effect.
                    iconTexture = Resources.Load("Textures/GachaTicketImage") as Sprite;
                    if (iconTexture == null)
                    {
                        Debug.LogError(string.Format("アイコンがロードできません:{0}", this.imageName));
                    }
                    else
                    {
                        img.sprite = iconTexture;
                    }
                    break;
                default:
                    break;
            }
            bonusKindObject.gameObject.SetActive(true);
            baseEffect.FindChild("ExchangeCosTicket").gameObject.SetActive(this.cosTicket);
            baseEffect.FindChild("ItemName").GetComponent<Text>().text = this.itemName;
            // Escaped "\n" sequences in the text are turned into real line breaks, so "a\nb"
            // displays on two lines.
            BaseScene.SetText(baseEffect.FindChild("InformationText"), this.informationText.Replace("\\n", "\n"));
            DrawRare(bonusKindObject);
        }
		/// <summary>
		/// レアリティ表示
		/// </summary>
        private void DrawRare(Transform bonusKindObject)
        {
            var path = null as string;
            for (int i = 0; i < this.rare; i++)
            {
                path = string.Format("Base/Stars/Star{0}", i + 1);
                bonusKindObject.transform.FindChild(path).gameObject.SetActive(true);

            }

        }

        /// <summary>
        /// Shows the result of a single draw. A ticket reward shows the ticket icon and the retry
        /// controls and returns. A clan reward shows its card and stats; then an unowned clan goes
        /// through the new-clan presentation and an owned one goes straight to the retry controls.
        /// count is only logged.
        /// </summary>
        public void DrawResult(int count,Belririx.Api.Models.Reward.RewardObject reward, Belririx.Api.Models.Clan.ClanObject c = null)
        {
			Debug.Log (string.Format("DrawResult:{0}",count));
			Transform itemImageParent = this.GetPanel("Panel").FindChild("ItemImage");
			itemImageParent.gameObject.SetActive (true);
			if (reward.Clan == null){
                var img = itemImageParent.GetComponent<Image>();
				img.sprite = Resources.Load<Sprite>("Textures/GachaTicketImage");
				DrawTicketIcon(itemImageParent.FindChild("GetIconImage"), reward.GachaTicket);
				itemImageParent.FindChild ("GetIconImage").gameObject.SetActive (true);
	            DrawRetryButton();
				Debug.Log("#######HARD : close");
				BaseScene.HardButtonAction = () =>
				{
					OnClose();
				};
				return;
			}else{
				// Rarities 5 and 6 arm the store prompt shown on close, just as in the ten-draw
				// reveal.
				if(reward.Clan.Rarity == 5 || reward.Clan.Rarity == 6){
                	getSSR = true;
				}
				Transform kuranCard = KuranCard.Load(reward.Clan, c, itemImageParent.FindChild("ClanCard"));
				kuranCard.localPosition = new Vector3(0,130,0);
				// Tapping the card opens the enlarged clan image; the image is filled in
				// asynchronously once it loads.
				kuranCard.GetComponent<KuranCard> ().OnButtonClick = () =>
				{
					PlaySeTag("CuranPic");
					var status = GetPanel("Panel").FindChild("ClanStatus");
					status.gameObject.SetActive(true);
					var img = status.FindChild("ClanImage").GetComponent<Image>();
					if (reward.Clan != null)
					{
						StartCoroutine(KuranIcon.LoadClanImage(reward.Clan, (sprite) =>
                            {
                          						img.sprite = sprite;
																										}));
					SetButtonEvent("ClanStatus", () =>
                        {
                           						PlaySeTag("Cancel");
                           						status.gameObject.SetActive(false);
															});
					}
				};
				PlaySeTag("BoxOpen");

				itemImageParent.FindChild ("GetIconImage").gameObject.SetActive (true);
                itemImageParent.FindChild("GetIconImage/KuranIconFrame").GetComponent<KuranIcon>().UpdateClan(reward.Clan);
				Text hp = itemImageParent.FindChild("Image/HP").GetComponent<Text>();
				Text atk = itemImageParent.FindChild("Image/ATK").GetComponent<Text>();
				hp.text = reward.Clan.InitialHp.ToString();
				atk.text = reward.Clan.InitialAttack.ToString();
            }
            // The owned-clan check happens before DrawRetryButton refreshes the owned list, so a
            // clan from this draw still counts as new.
            if (!MyApplication.Instance.getClanIdList.Contains(reward.Clan.Id.Get()))
            {
                DrawResultNewItem(reward);
            }
            else
            {
                DrawRetryButton();
                Debug.Log("#######HARD : close");
                BaseScene.HardButtonAction = () =>
                {
                    OnClose();
                };
            }
        }

        /// <summary>
        /// Marks the card as NEW, and after StartTimer fires fades to black, shows the new-clan
        /// card with its two-step dismissal, and fades back in. The second dismissal step hides the
        /// card and, after another fade, maps the hardware button to closing the window.
        /// </summary>
        private void DrawResultNewItem(Belririx.Api.Models.Reward.RewardObject clan)
        {
            GetPanel("Panel").Find("ItemImage/NewImage").gameObject.SetActive(true);
            StartTimer(() =>
            {
                var btn = GetPanel("Panel").FindChild("NewClanGetButton").GetComponent<Button>();
                var balloon = GetPanel("Panel").FindChild("ClanBalloon");
                ScreenFadeManager.Instance.FadeOut(0.3f, Color.black, delegate () {
                    DrawNewItem(clan);
                    Action Curan1Skip2 = () =>
                    {
                        PlaySeTag("NewCuran");
                        Debug.Log("#######HARD : delete7");
                        BaseScene.HardButtonAction = null;
                        GetPanel("Panel").Find("NoEffectPanel").gameObject.SetActive(true);
                        btn.gameObject.SetActive(false);
                        ScreenFadeManager.Instance.FadeIn(1f, Color.black, delegate ()
                        {
                            Debug.Log("#######HARD : close");
                            BaseScene.HardButtonAction = () =>
                            {
                                OnClose();
                            };
                            GetPanel("Panel").Find("NoEffectPanel").gameObject.SetActive(false);
                        });
                    };
                    // The first step hides the balloon and moves both the hardware button and the
                    // card button on to the second step.
                    Action Curan1Skip1 = () =>
                    {
                        GetPanel("Panel").FindChild("ClanBalloon/Button").gameObject.SetActive(false);
                        Debug.Log("#######HARD : curan1skip2");
                        BaseScene.HardButtonAction = Curan1Skip2;
                        SetButtonEvent("NewClanGetButton", Curan1Skip2);

                    };
                    BaseScene.BackbuttonLock = true;
                    BaseScene.HardButtonAction = Curan1Skip1;
                    Debug.Log("#######HARD : curan1skip1");
                    SetButtonEvent("ClanBalloon/Button", Curan1Skip1);
                    ScreenFadeManager.Instance.FadeIn(1f, Color.black, delegate ()
                    {
                        balloon.FindChild("Button").gameObject.SetActive(true);
                    });

                });
                // This fade-in is requested right after the fade-out, not from its callback; its
                // callback shows the retry controls and unblocks input.
                ScreenFadeManager.Instance.FadeIn(1f, Color.black, delegate ()
                {
                    DrawRetryButton();
                    GetPanel("Panel").Find("NoEffectPanel").gameObject.SetActive(false);
                });
            }, 120);
        }

		/// <summary>
		/// 10回で出た１０クランを整列させる関数
		/// </summary>
		private void StartMoveAnimation(System.Action onEndOpenAnimation)
		{
			// The easing goes from 0 to 1 over 0.5 seconds, and each update applies only the
			// change since the previous one (x - temp). The increments therefore add up to 132
			// units of upward movement and 160 units of extra height; a step from 0.3 to 0.5 adds
			// 26.4 and 32.
			float temp = 0;
			this.moveWindowAnimation = new Easing();
			this.moveWindowAnimation.Start(EasingPattern.QuadraticOut, 0.5f, 0f, 1f);
			this.moveWindowAnimation.SetOnUpdate(x =>
			{
				var t = x - temp;
				var transform = this.GetPanel ("Panel").Find ("Item10Image").GetComponent<RectTransform>();
				transform.localPosition = new Vector2 (transform.localPosition.x, transform.localPosition.y + 132 * t);
				transform.sizeDelta = new Vector2 (transform.sizeDelta.x, transform.sizeDelta.y + 160 * t );
				temp = x;
			});
			this.moveWindowAnimation.SetFinishEvent(() =>
			{
				this.moveWindowAnimation = null;
				onEndOpenAnimation ();
			});
		}

        /// <summary>
        /// Shows the back button and, except for tutorial and one-time gachas, the retry button
        /// with its cost and the player's balance, then unblocks input. The owned-clan list is
        /// refreshed first so that later new-clan checks include this draw.
        /// </summary>
        private void DrawRetryButton()
        {
            GetButton("BackButton").gameObject.SetActive(true);

            gachaBtnList.Add(GetButton("BackButton"));

            scene.UpdateGetClanIdList();

            if (gachaObject.GroupType == GroupType.Tutorial || gachaObject.GroupType == GroupType.Onetime)
            {
				this.GetPanel ("Panel").FindChild ("NoEffectPanel").gameObject.SetActive (false);
                return;
            }

            String canvasName;
            // The retry controls live under the canvas of the draw size just shown.
            if(isOnce){
                canvasName = "ItemImage";
            }else{
                canvasName = "Item10Image";
            }

			var button = this.GetPanel ("Panel").FindChild (canvasName + "/GachaButton");
			var hasJewel = this.GetPanel ("Panel").FindChild (canvasName + "/HasJewelImage");
			this.PlaySeTag("RetryDisp");
			this.GetPanel ("Panel").Find ("EffHikari").gameObject.SetActive (false);
			button.gameObject.SetActive (true);
			hasJewel.gameObject.SetActive (true);

			this.gachaBtnList.Add (this.GetPanel ("Panel").FindChild (canvasName + "/GachaButton").GetComponent<Button> ());
			this.SetButtonEvent (canvasName + "/GachaButton", () =>
            {
				this.RetryGacha();
            }, false);

			Text pointText;
            Text jewelText =null;

			pointText = button.transform.FindChild("Point/PointWaku/PointNumText").GetComponent<Text>();
			jewelText = button.transform.FindChild("NumText").GetComponent<Text>();

			//表示の切り替え
            if(isPoint){
				button.transform.FindChild ("Point").gameObject.SetActive(true);
				button.FindChild ("JewelImage").gameObject.SetActive (false);
				pointText.text = " " + nextNum;
				pointText.gameObject.SetActive (true);
				Text hadJewel = hasJewel.transform.FindChild ("Text").GetComponent<Text> ();
				hadJewel.text = string.Format ("所持ポイント：{0}pt.", this.clanPoint);
			}else{
				Text hadJewel = hasJewel.transform.FindChild ("Text").GetComponent<Text> ();
				if (this.isOnce) {
					Belririx.Masterdata.Item.GachaTicket ticket = null; 
					// The ticket consumed is the one in the last ConsumeDataList entry; its held
					// quantity becomes the ticket count in MyApplication, or 0 when the gacha
					// lists no ticket.
					if (this.kind == ConsumeType.GachaTicket) {
						foreach (var consume in this.gachaObject.ConsumeDataList) {
							ticket = consume.GachaTicket;
						}
						if (ticket != null) {
							MyApplication.Instance.SetGachaTicketCount (this.tickets.FirstOrDefault (x => x.GachaTicket.Id == ticket.Id).Quantity);
						} else {
							MyApplication.Instance.SetGachaTicketCount (0);
						}
					}
				}
				
				// Tickets are offered only while at least one is held; otherwise the retry
				// switches to jewel payment for good by changing kind.
				if (kind == ConsumeType.GachaTicket && MyApplication.Instance.GachaTicket > 0) {
					jewelText.text = " " + nextNum;
					button.FindChild ("TicketImage").gameObject.SetActive (true);
				} else {
					kind = ConsumeType.Jewel;
					// When falling back to jewels, a cost of 1 (one ticket) is replaced by 25, and
					// numTxt follows so that the confirmation dialog shows the same figure.
					if (int.Parse(nextNum) == 1)
					{
						nextNum = "25";
						numTxt = nextNum;
					}
					jewelText.text = " " + nextNum;
					button.FindChild("JewelImage").gameObject.SetActive(true);
				}
				hadJewel.text = string.Format ("所持ジュエル：{0}個", freeJewel + paidJewel);
				jewelText.gameObject.SetActive (true);
			}
				this.GetPanel ("Panel").FindChild ("NoEffectPanel").gameObject.SetActive (false);
        }

        /// <summary>
        /// Opens the confirmation dialog for a retry, with different text and before/after figures
        /// for points, tickets and jewels. The confirm action plays the start sound, re-enables the
        /// buttons and runs right; the cancel action re-enables the buttons and runs center when it
        /// is given. drawNum is used only in the message.
        /// </summary>
        private void SetDialogEvent(int drawNum, bool ticket, System.Action right, System.Action center)
        {

            string dialogMassage = null;

            if(isPoint){
                // For example, 500 clan points and a cost of "200" show 500 before and 300 after.
                dialogMassage = string.Format("クランptを<color=red>{0}</color>pt消費して\nポイントガチャを<color=red>{1}</color>回引きます。", int.Parse(this.numTxt), drawNum);
                dialogMassage = string.Format("\n{0}よろしいですか？", dialogMassage);
			Dictionary<string,string> dialogDic = new Dictionary<string, string > (){
				{"PicArea/Jewels/Before1",this.clanPoint.ToString("D")},
				{"PicArea/Jewels/After1",(this.clanPoint-int.Parse(this.numTxt)).ToString("D")}
			};
                scene.DrawDialogMassage(dialogMassage, GachaSceneBehaviour.DialogKind.ClanPConfirmation, null,
                    () =>
                    {
                        this.PlaySeTag("GachaStart");
                        ButtonControl.ChangeButtonActive(this.gachaBtnList, true);
                        right();
                    },
                    () =>
                    {
                        this.PlaySeTag("Cancel");
                        ButtonControl.ChangeButtonActive(this.gachaBtnList, true);
                    },"DialogOpen",dialogDic,16);


            }else if(ticket){
                dialogMassage = string.Format("チケットを<color=red>{0}</color>枚消費して\nクランガチャを<color=red>{1}</color>回引きます。\nよろしいですか？", int.Parse(this.numTxt),drawNum);
                // The ticket line always shows the held count going down by exactly one, whatever
                // numTxt says.
                dialogMassage = string.Format("{0}\n\nガチャチケット{1}枚→{2}枚", dialogMassage, MyApplication.Instance.GachaTicket, MyApplication.Instance.GachaTicket - 1);
                scene.DrawDialogMassage(dialogMassage, GachaSceneBehaviour.DialogKind.NormalInfo, null,
                    () =>
                    {

                        this.PlaySeTag("GachaStart");
                        ButtonControl.ChangeButtonActive(this.gachaBtnList, true);
                        right();
                    },
                    () =>
                    {
                        this.PlaySeTag("Cancel");
                        ButtonControl.ChangeButtonActive(this.gachaBtnList, true);
                        if(center != null){
                            center();
                        }
                    },"DialogOpen");


            }else{
                dialogMassage = string.Format("ジュエルを<color=red>{0}</color>個消費して\nクランガチャを<color=red>{1}</color>回引きます。\nよろしいですか？", int.Parse(this.numTxt),drawNum);
                // Paid jewels are spent first: when they cover the cost, free jewels are shown
                // unchanged.
                if (int.Parse(this.numTxt) <= paidJewel)
                {
				Dictionary<string,string> dialogDic = new Dictionary<string, string > (){
					{"PicArea/Jewels/Before1",this.freeJewel.ToString("D")},
					{"PicArea/Jewels/After1",this.freeJewel.ToString("D")},
					{"PicArea/Jewels/Before2",this.paidJewel.ToString("D")},
					{"PicArea/Jewels/After2",(this.paidJewel-int.Parse(this.numTxt)).ToString("D")}
				};
                    if (scene != null)
                    {
                        scene.DrawDialogMassage(dialogMassage, GachaSceneBehaviour.DialogKind.Confirmation, null,
                        () =>
                        {

                            this.PlaySeTag("GachaStart");
                            ButtonControl.ChangeButtonActive(this.gachaBtnList, true);
                            right();
                        },
                        () =>
                        {
                            this.PlaySeTag("Cancel");
                            ButtonControl.ChangeButtonActive(this.gachaBtnList, true);
                            if(center != null){
                                center();
                            }
                        },"DialogOpen",dialogDic,16);
                    }
                }
                else
                {
                    // Otherwise paid jewels drop to 0 and free jewels pay the rest. For example,
                    // free 100, paid 30 and cost 50 give diff 20, so free goes to 80 and paid to
                    // 0.
                    var diff = int.Parse(this.numTxt) - paidJewel;
                    var v1 = freeJewel - diff;
				Dictionary<string,string> dialogDic = new Dictionary<string, string > (){
					{"PicArea/Jewels/Before1",freeJewel.ToString("D")},
					{"PicArea/Jewels/After1",v1.ToString("D")},
					{"PicArea/Jewels/Before2",paidJewel.ToString("D")},
					{"PicArea/Jewels/After2","0"}
				};
                    if (scene != null)
                    {
                        scene.DrawDialogMassage(dialogMassage, GachaSceneBehaviour.DialogKind.Confirmation, null,
                            () =>
                            {
                                this.PlaySeTag("GachaStart");
                                ButtonControl.ChangeButtonActive(this.gachaBtnList, true);
                                right();
                            },
                            () =>
                            {
                                this.PlaySeTag("Cancel");
                                ButtonControl.ChangeButtonActive(this.gachaBtnList, true);
                                if (center != null)
                                {
                                    center();
                                }
                            }, "DialogOpen", dialogDic,16);
                    }
                }



            }
        }

		/// <summary>
		/// ガチャを回すとメソッドを切り替える
		/// </summary>
        private void RetryGacha()
        {
            string dialogMassage = null;
            ButtonControl.ChangeButtonActive(gachaBtnList, false);
            if (isPoint)
            {
                // Points are affordable when the cost is within the cached clan point balance.
                if (int.Parse(this.nextNum) <= clanPoint)
                {
                    isRetry = true;
                }
                else
                {
                    isRetry = false;

                }
            }
            else if (kind == ConsumeType.GachaTicket)
            {

                if (MyApplication.Instance.GachaTicket > 0)
                {
                    this.isRetry = true;
                }
            }
            else
            {



                // Jewels are affordable when the cost is within free plus paid jewels combined.
                if (int.Parse(this.nextNum) <= freeJewel + paidJewel)
                {
                    this.isRetry = true;
                }
                else
                {
                    this.isRetry = false;

                }

            }

            if (this.isRetry == false)
            {
                if (this.isPoint)
                {
                    dialogMassage = "クランptが不足しているためガチャを利用することができません。\nバトル等でクランptを貯めてから再度ご利用ください。\n";

                    Dictionary<string, string> dialogDic = new Dictionary<string, string>(){
					{"PicArea/Jewels/Before1", MyApplication.Instance.ClanPoint.ToString ("D")},
				};
                    scene.DrawDialogMassage(dialogMassage, GachaSceneBehaviour.DialogKind.WantPoint, null, null, () =>
                    {
                        this.PlaySeTag("Cancel");
                        ButtonControl.ChangeButtonActive(this.gachaBtnList, true);
                    }, "DialogOpen", dialogDic,16);
                }
                else
                {
                    dialogMassage = string.Format("ジュエルが不足しているためガチャを利用することができません。ジュエルを購入しますか？");
                    Dictionary<string, string> dialogDic = new Dictionary<string, string>(){
					{"PicArea/Jewels/Before1",(freeJewel + paidJewel).ToString ("D")},
				};

                    scene.DrawDialogMassage(dialogMassage, GachaSceneBehaviour.DialogKind.WantJewel, null,
                       () =>
                       {
						this.PlaySeTag("Ok");
                           // After the jewel shop closes, balances are re-read from MyApplication
                           // and affordability is recomputed, but no retry starts; the player taps
                           // the retry button again.
                           JewelShopWindow jewelShop = this.gameObject.AddComponent<JewelShopWindow>();
                           jewelShop.OnStartHook = () =>
                           {
                               jewelShop.Make(() =>
                               {
                                   ButtonControl.ChangeButtonActive(gachaBtnList, true);
                                   freeJewel = MyApplication.Instance.FreeJewel;
						paidJewel = MyApplication.Instance.PaidJewel; 
                                   if (int.Parse(this.nextNum) <= freeJewel + paidJewel)
                                   {
                                       isRetry = true;
                               }else{
                                   isRetry = false;
                               }

                               });
                           };

                       },
                        () =>
                        {
                           this.PlaySeTag("Cancel");
                            ButtonControl.ChangeButtonActive(gachaBtnList, true);
                        }, "DialogOpen", dialogDic,16);

                }
            }
            else if (scene.hasClanCountOver)
            {
                // The clan over-limit check runs only after the cost check has passed.
                dialogMassage = "サーバントクランの所持数が最大数を超過しているため、ガチャを利用することができません。\nクラン所持枠の拡張や強化合成、売却でお手持ちのクラン数を減らしてください。";
                scene.DrawDialogMassage(dialogMassage, GachaSceneBehaviour.DialogKind.ClanOver
                                        , () => { ButtonControl.ChangeButtonActive(gachaBtnList, true); }, () =>
                {
                    PlaySeTag("Ok");
                    PlayBgm("M11");
                    DrawClanMenu();
                },
                                        () =>
                                        {
                                            PlaySeTag("Ok");

                                            ClanDilationWindow dilation = this.gameObject.AddComponent<ClanDilationWindow>();
                                            dilation.OnStartedHook = () =>
                                             {
                                                 // After the box is expanded, the clan limit check
                                                 // runs again so that hasClanCountOver is brought up
                                                 // to date.
                                                 dilation.OnClickDilationClan(() =>
                                                {
                                                      StartCoroutine(scene.isLimitHasClan(null));
                                            });
                        };
						// Closing the expansion window refreshes the balances and, for jewel
						// gachas, updates the held-jewel label on the current canvas.
						dilation.OnCloseWindow = () =>
						{
							this.playerDataUpdata(() =>
							{
								if(!this.isPoint)
								{
									string canvasName = "ItemImage";
									if (isOnce == false)
									{
										canvasName = "Item10Image";
									}
									var hasJewel = this.GetPanel ("Panel").FindChild (canvasName + "/HasJewelImage");
									Text hadJewel = hasJewel.transform.FindChild ("Text").GetComponent<Text> ();
									hadJewel.text = string.Format ("所持ジュエル：{0}個", freeJewel + paidJewel);
								}
							});
						};
						dilation.ButtonList = this.gachaBtnList;
					}, "DialogOpen");
            }
            else
            {
                    int drawNum = 0;
                if (isOnce)
                {
                    drawNum = 1;
                }
                else
                {
                    drawNum = 10;
                }
                bool ticket = true;
                if(this.kind != ConsumeType.GachaTicket){
                    ticket = false;
                }

                    // The confirm action below blocks input, locks the back button and shows the
                    // Processing indicator until the server replies.
                    SetDialogEvent(drawNum, ticket, () =>
                    {

                       GetPanel("Panel").FindChild("NoEffectPanel").gameObject.SetActive(true);
                        BaseScene.BackbuttonLock = true;
                        GetPanel("Panel").Find("Processing").gameObject.SetActive(true);


                        // The request is created here but only runs when its enumerator is started
                        // as a coroutine at the end of this action, after the callback has been
                        // attached.
                        var op = this.gachaShop.GetDrawData(gachaObject, kind);
                        op.SetCallback(future =>
                        {
                            GetPanel("Panel").Find("Processing").gameObject.SetActive(false);
                            BaseScene.BackbuttonLock = false;
                            // On error the buttons are turned back on and nothing below runs.
                            if (future.HasException)
                            {
                                ButtonControl.ChangeButtonActive(gachaBtnList, true);
                                GetPanel("Panel").FindChild("NoEffectPanel").gameObject.SetActive(false);
                                Debug.Log(future);
                                return;
                            }
                            // Only the local ticket count is decremented here; jewel and point
                            // balances come from the player data refresh that follows.
                            if (kind == ConsumeType.GachaTicket){
                                var count = MyApplication.Instance.GachaTicket;
                                MyApplication.Instance.SetGachaTicketCount(count - 1);
                            }

                            // The next window is opened only after the balances are refreshed, so
                            // this window's cached values are current when it closes.
                            playerDataUpdata(()=>{
                                var res = future.Result;
                                if (this.isOnce)
                                {
                                    ScreenFadeManager.Instance.FadeOut(0.5f, Color.black, delegate ()
                                    {
                                        // _close runs before the new window is added, and this
                                        // window closes itself after StartTimer fires, once the
                                        // new window has started.
                                        this._close();

                                        getItemWindow = this.gameObject.AddComponent<GetItemCatalogWindow>();
							            getItemWindow.OnStartHook = () =>
							            {
								            ButtonControl.ChangeButtonActive(this.gachaBtnList, true);
								            GameObject.Find("GetItemCatalogWindow(Clone)/Panel/NoEffectPanel").gameObject.SetActive(true);
								            this.getItemWindow.Make(res, this.numTxt, this.isPoint, pointUpdata);
                                            this.getItemWindow.SetRepeat(this.gachaObject, this.kind, this.numTxt);
								            this.getItemWindow.SetCanvasName(this.canvas);
								            this.getItemWindow.OnCloseAlwaysCB = this.OnCloseAlwaysCB;
                                            StartTimer(()=>{
                                                Close();   
                                                ScreenFadeManager.Instance.FadeIn(1f, Color.black, delegate ()
                                                {
                                                        
                                                });
                                            },30);
							
							            };
                                        getItemWindow.SetButtonColorCheck(this.buttonColorCheck);
                                    });
                                }
                                else
                                {
                                    ScreenFadeManager.Instance.FadeOut(0.5f, Color.black, delegate ()
                                    {
                                        this._close();

                                        get10ItemWindow = this.gameObject.AddComponent<Get10ItemCatalogWindow>();
                                        get10ItemWindow.OnStartHook = () =>
                                        {
                                            GameObject.Find("Get10ItemCatalogWindow(Clone)/Panel/NoEffectPanel").gameObject.SetActive(true);
                                            ButtonControl.ChangeButtonActive(this.gachaBtnList, true);
                                            this.get10ItemWindow.Make(res, this.numTxt, this.isBonus, this.isPoint, pointUpdata);
                                            this.get10ItemWindow.SetRepeat(this.gachaObject, this.kind, this.numTxt);
                                            this.get10ItemWindow.SetCanvasName(this.canvas);
                                            this.get10ItemWindow.OnCloseAlwaysCB = this.OnCloseAlwaysCB;
                                            // The ten-draw window starts its gauge animation only
                                            // after the screen has faded back in.
                                            StartTimer(()=>{
                                                Close();   
                                                ScreenFadeManager.Instance.FadeIn(1f, Color.black, delegate ()
                                                {
                                                    this.get10ItemWindow.StartGageAnimation();	
                                                        
                                                });
                                            },30);
                                        };

                                    });

                                }

                            });
                        });

                        this.StartCoroutine(op.GetEnumerator());
                    },null);

            }
        }
        /// <summary>
        /// Static and created once; it looks up the home scene behaviour only when it runs, which
        /// is after this window has closed.
        /// </summary>
        private static System.Action drv;
        /// <summary>
        /// クランメニュー表示
        /// </summary>
        private void DrawClanMenu()
        {
            grandMenu.DisableButton(false);
            playerDataUpdata(()=>{
                if (drv == null){
                    drv = () =>
                    {
                        var ob = GameObject.Find("SceneBehaviour").GetComponent<HomeSceneBehaviour>();
                        ob.ShowCuranMenu();
                    };
                }
                OnClose(drv, true);
            });
        }

        /// <summary>
        /// Set by DrawNewItem once the new clan image has loaded; Draw10ResultNewItem clears it and
        /// waits for it.
        /// </summary>
        private bool drawReady = false;
        
        /// <summary>
		/// ガチャウィンドウを閉じる処理
		/// </summary>
		private void OnClose(System.Action onEnd = null,bool GachaWindowClose = false)
        {
			// Clearing the hardware action and locking the back button first stops a second close
			// from starting while the store prompt or the player data wait is pending.
			Debug.Log("#######HARD : delete10");
			BaseScene.HardButtonAction = null;
            BaseScene.BackbuttonLock = true;
			this.GetPanel ("Panel").Find ("Processing").gameObject.SetActive (true);
            
			this.PlaySeTag("Cancel");
            gotoStore(() =>
            {
                StartCoroutine(OnCloseCoroutine(onEnd, GachaWindowClose));
            });
        }
        /// <summary>
        /// Waits for the latest player data refresh, restores the gacha scene panel and the grand
        /// menu, closes this window, and runs buttonColorCheck and, for point gachas, pointUpdata.
        /// It then writes the cached balances to MyApplication and the jewel label, and calls
        /// _OnClose followed by onEnd.
        /// </summary>
        private IEnumerator OnCloseCoroutine(System.Action onEnd = null, bool GachaWindowClose = false)
        {
            // The flag is false until the latest playerDataUpdata response arrives, so the
            // balances written below come from the server.
            while (playerDataUpdateFinish == false)
            {
                yield return null;
            }
            this.GetPanel("Panel").Find("Processing").gameObject.SetActive(false);
            BaseScene.BackbuttonLock = false;
            this.PlayBgm("M11");
            GachaSceneBehaviour.nowPerformance = false;
            grandMenu.DisableButton(false);
            StartCoroutine(scene.isLimitHasClan(null));
            var panel = scene.GetGameObject().transform.FindChild("Panel");
            if(panel != null){
                panel.gameObject.SetActive(true);
            }
            Close();
            if (buttonColorCheck != null)
            {
                buttonColorCheck();
            }
            scene.GetGameObject().transform.FindChild("Panel/GachaList/NoEffectPanel").gameObject.SetActive(false);
            if (this.isPoint && pointUpdata != null)
            {
                pointUpdata();
            }

            var txt = scene.GetGameObject().transform.FindChild("Panel/GachaList/Buy/BuyJewel/Icon_Jewel/Text").GetComponent<Text>();

            // The scene's jewel label shows free plus paid jewels combined.
            var jewelNum = freeJewel + paidJewel;
            MyApplication.Instance.SetClanPoint(clanPoint);
            MyApplication.Instance.SetFreeJwel(freeJewel);
            MyApplication.Instance.SetPaidJewel(paidJewel);
            txt.text = jewelNum.ToString();
            _OnClose(GachaWindowClose);

            if (onEnd != null)
            {
                onEnd();
            }
        }
        /// <summary>
        /// Detaches and destroys the story notice; nulling the field is what ends the wait in
        /// Draw10ResultNewItem.
        /// </summary>
        private void OnCloseNewStory()
        {
            newStoryNotice.transform.parent = null;
            Destroy(newStoryNotice);
            newStoryNotice = null;
        }


        /// <summary>
        /// When an SSR or UR was drawn, offers once to open the store, unless the player has
        /// accepted before or this is a tutorial gacha. getSSR is cleared first, so each qualifying
        /// draw prompts at most once. Accepting saves GotoStore = true so the offer is not shown
        /// again. Each branch shown here ends by calling onEnd, and after a decline the Store2
        /// dialog calls onEnd on its cancel action.
        /// </summary>
        private void gotoStore(System.Action onEnd)
        {
            if (getSSR)
            {
                getSSR = false;
                Entity.Option option = MyApplication.Instance.GetOptionData();
            if(!option.GotoStore){
                if (gachaObject.GroupType != GroupType.Tutorial)
                {
                    scene.DrawDialogMassage(null, GachaSceneBehaviour.DialogKind.Store1, null,
                            () =>
                            {
                                option.GotoStore = true;
                                MyApplication.Instance.SaveOptionData();
                                BaseScene.gotoStore();
                                if (onEnd != null)
                                {
                                    onEnd();
                                }
                            },
                            () =>
                            {
                                scene.DrawDialogMassage(null, GachaSceneBehaviour.DialogKind.Store2, null, null,
                                        () =>
                                        {
                                            this.PlaySeTag("Cancel");
                                            if (onEnd != null)
                                            {
                                                onEnd();
                                            }
                                        }, "DialogOpen");
                            }, "DialogOpen");
                }else{                  
                    if (onEnd != null){
                        onEnd();
                    }
                }                    
            }else{
                if (onEnd != null)
                {
                    onEnd();
                }
            }
        }else{         
                if (onEnd != null){
                    onEnd();
                }
        }
    }
    }
}
