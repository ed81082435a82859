/*
 * A window that shows up to ten gacha rewards as rarity-coloured zip boxes, then plays the clan
 * cut-in and hands off to GachaResultWindow. Make stores the draw response, hides the scene panel,
 * grand menu and home background, draws the boxes and sets autoClick, so the next OnUpdate runs
 * OnClickDisplay. That call passes the rewards through GachaShop.GachaCutinEffect, whose returned
 * array replaces result.Rewards. When the cut-in finishes, DrawResult adds and configures the
 * result window. OnUpdate also drives the gauge easings that StartGageAnimation creates, and
 * OnClose restores the hidden UI and fires the close callbacks.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using Shand;
using Belririx.Api.Net.Gacha;
using Belririx.Masterdata.Gacha;
using Belririx.Api.Models.Gacha;
using Belririx.Masterdata.Scenario;

namespace CommonWindow
{
	///<sammary>
	///ガチャ結果自体を表示、ポイントやクラン、ショップの各画面へ移動する
	///ひいて見るためのクラス
	///ポイント、クラン、ショップの各ウインドウは新しい窓やタブのイメージ
	///</sammary>
	public class Get10ItemCatalogWindow : UI.Window
	{
		GachaSceneBehaviour scene;
		private Draw.Response result;
		private GachaShop gachaShop = new GachaShop();
		private GachaObject gachaObject;
		/// <summary>
		/// This stays Jewel until SetRepeat supplies the consume type forwarded to the result
		/// window for repeat draws.
		/// </summary>
		private ConsumeType kind = ConsumeType.Jewel;
		private List<Texture2D> texList = new List<Texture2D> ();
		private List<Belririx.Masterdata.Gacha.RandomGachaItemType> itemTypeList = new List<RandomGachaItemType>();
		private List<string> iconImgNameList = new List<string> ();
		/// <summary>
		/// Holds one rarity colour suffix per drawn box, index-aligned with gachaShop.zipImageList;
		/// the gauge paths are built from both lists.
		/// </summary>
		private List<string> clanRaretyList = new List<string> ();
		private string numTxt;
		private string nextNum;
		private bool isBonus;
		private bool isPoint = false;
		EasingVector2 ProgressAnimation;
		Easing UnZipCounter;
		///<summary>
		///画面立ち上げ時のアニメーション時間
		///</summary>
		private float duration = 1.0f;
		private string canvas;
		/// <summary>
		/// Clan ids collected from the rewards in DrawZipBox, copied to an array when the cut-in
		/// starts.
		/// </summary>
		private List<Util.TaggedInt32<Belririx.Masterdata.Clan.ClanTag>> clans;
		/// <summary>
		/// One-shot flag that makes OnClickDisplay run on the first OnUpdate after Make.
		/// </summary>
		private bool autoClick;
		private System.Action pointUpdata;

		GachaResultWindow resultWindow;
		GrandMenu grandMenu;
		///<summary>
		///カタログを閉じる
		///実装箇所は呼び出し側に任せます
		///</summary>
		public System.Action OnCloseCB;
		/// <summary>
		/// OnClose calls this with the flag reported by the result window, and it is also passed on
		/// to GachaResultWindow.Make.
		/// </summary>
		public System.Action<bool> OnCloseAlwaysCB;
		System.Action buttonColorCheck;
		public override string GetWindowName()
		{
			return "Get10ItemCatalogWindow";
		}

		protected override void OnUpdate()
		{
			// Each frame, the eased vector becomes the size of every box's Gage image, ending at
			// 178 by 22. The finish event nulls ProgressAnimation, which stops this block;
			// clanRaretyList is indexed in step with all ten zip names.
			if(ProgressAnimation != null)
			{
				int i = 0;
				Vector2 Progress = ProgressAnimation.UpdateValue(Time.deltaTime);
				foreach(string zip in gachaShop.zipImageList)
				{
					Image img = GetPanel("Panel").FindChild(string.Format("{0}/Zip_{1}/UnZipGage/Gage",zip,clanRaretyList[i])).GetComponent<Image>();
					img.rectTransform.sizeDelta = Progress;
					i++;
				}
			}

			if(UnZipCounter != null)
			{
				// The value is eased from 1 to 100 and truncated to an int for the percentage
				// label.
				int percent = (int)UnZipCounter.UpdateValue(Time.deltaTime);
				GetPanel("Panel").FindChild("ItemImage/Text").GetComponent<Text>().text = string.Format("{0}%",percent);
			}

			if(autoClick)
			{
				autoClick = false;
				OnClickDisplay();
			}
		}

		/// <summary>
		/// This must run before any other method uses result or scene; pointUpdata is forwarded
		/// unchanged to the result window.
		/// </summary>
		public void Make(Draw.Response res,string nextNum,bool isBonus,bool isPoint,System.Action pointUpdata = null)
		{
			result = res;
			this.nextNum = nextNum;
			this.isBonus = isBonus;
			this.isPoint = isPoint;
			this.pointUpdata = pointUpdata;
			scene = GameObject.Find("SceneBehaviour").GetComponent<GachaSceneBehaviour>();
			scene.GetGameObject().transform.FindChild("Panel").gameObject.SetActive(false);
			SetButtonEvent("TouchButton",OnClickDisplay,false);
			GameObject grandMenuCanvas = GameObject.Find("GrandMenuCanvas");
			if (null != grandMenuCanvas)
			{
				grandMenu = grandMenuCanvas.GetComponent<GrandMenu>();
			}
			// grandMenu is only assigned when GrandMenuCanvas exists.
			if (null != grandMenu)
			{
				grandMenu.Show(false);
			}
			scene.showHomeBackground(false);
			DrawZipBox();
			autoClick = true;
		}

		public void SetCanvasName(string canvasName)
		{
			canvas = canvasName;
		}

		public void SetRepeat(GachaObject gacha,ConsumeType kind,string numTxt)
		{
			gachaObject = gacha;
			this.kind = kind;
			this.numTxt = numTxt;
		}

		public void SetButtonColorCheck(System.Action f)
		{
			buttonColorCheck = f;
		}

		/// <summary>
		/// Lights one box per reward in response order and stops after ten. Each clan reward adds
		/// its id to clans. A reward with no clan but a gacha ticket shows as UR; otherwise
		/// Clan.Rarity is cast to RandomGachaItemType, and N and Hn share the HN box. An unmatched
		/// rarity hits default and reuses the previous reward's colour.
		/// </summary>
		private void DrawZipBox()
		{
			int i = 0;
			string path = null;
			string colorZip = null;
			clans = new List<Util.TaggedInt32<Belririx.Masterdata.Clan.ClanTag>> ();
			foreach (Belririx.Api.Models.Reward.RewardObject reward in result.Rewards)
			{
				if (reward.RewardType == Belririx.Masterdata.Reward.RewardType.Clan)
				{
					clans.Add (reward.Clan.Id);
				}
				if (reward.Clan == null && reward.GachaTicket != null) 
				{
					colorZip = "UR";
				} 
				else 
				{
					switch ((Belririx.Masterdata.Gacha.RandomGachaItemType)reward.Clan.Rarity) 
					{

					default:
						break;
					case Belririx.Masterdata.Gacha.RandomGachaItemType.ClanN:
					case Belririx.Masterdata.Gacha.RandomGachaItemType.ClanHn:
						colorZip = "HN";
						break;
					case Belririx.Masterdata.Gacha.RandomGachaItemType.ClanR:
						colorZip = "R";
						break;
					case Belririx.Masterdata.Gacha.RandomGachaItemType.ClanSr:
						colorZip = "SR";
						break;
					case Belririx.Masterdata.Gacha.RandomGachaItemType.ClanSsr:
						colorZip = "SSR";
						break;
					case Belririx.Masterdata.Gacha.RandomGachaItemType.ClanUr:
						colorZip = "UR";
						break;
					}
				}
				clanRaretyList.Add (colorZip);
				// For example, a third reward of rarity SR activates ZipBoxImage03/Zip_SR.
				path = string.Format ("{0}/Zip_{1}", gachaShop.zipImageList [i], colorZip);
				GetPanel ("Panel").FindChild (path).gameObject.SetActive (true);
				i++;

				if (i >= 10) 
				{
					break;
				}
			}
		}
		///<summary>
		///包みが開く用の感じのゲージ、回転させる用のゲージ
		///メソッドを3つに分けて書くのは読みずらいだけにみえたので1メソッドで簡単に読めるようにした
		///ドットエディット前提の座標
		///</summary>
		public void StartGageAnimation()
		{
			// Gauge width runs from 0 to 178 while the height stays at 22.
			Vector2 startPosUnzip = new Vector2(0f,22f);
			Vector2 endPosUnzip = new Vector2(178f,22f);
			ProgressAnimation = new EasingVector2();
			UnZipCounter = new Easing();
			// When the gauge finishes, every box shows its GageEnd, the touch button and its text
			// appear, and NoEffectPanel is hidden.
			ProgressAnimation.SetFinishEvent(() => {
				ProgressAnimation = null;
				int n = 0;
				foreach(string zip in gachaShop.zipImageList)
				{
					Transform ZipGageEnd = GetPanel("Panel").FindChild(string.Format("{0}/Zip_{1}/UnZipGage/GageEnd",zip,clanRaretyList[n]));
					ZipGageEnd.gameObject.SetActive(true);
					n++;
				}
				Button touchButton = GetPanel("Panel").FindChild("TouchButton").GetComponent<Button>();
				touchButton.gameObject.SetActive(true);
				touchButton.transform.FindChild("Text").GetComponent<Text>().gameObject.SetActive(true);
				GetPanel("Panel").FindChild("NoEffectPanel").gameObject.SetActive(false);
			});
			UnZipCounter.SetFinishEvent(()=>{
				UnZipCounter = null;
			});
			int i = 0;
			foreach(string zip in gachaShop.zipImageList)
			{
				string objPath = string.Format("{0}/Zip_{1}/UnZipGage",zip,clanRaretyList[i]);
				GetPanel("Panel").FindChild(objPath + "/Gage").gameObject.SetActive(true);
				GetPanel("Panel").FindChild(objPath + "/GageBigin").gameObject.SetActive(true);
				i++;
			}
			// Both easings share duration and CircularOut, so the percentage label and the gauge
			// finish together.
			ProgressAnimation.Start(EasingPattern.CircularOut,duration,startPosUnzip,endPosUnzip);
			UnZipCounter.Start(EasingPattern.CircularOut,duration,1f,100f);
		}
		///<summary>
		///最初の開封結果の表示
		///</summary>
		private void OnClickDisplay()
		{
			// Hides this window's panel before the cut-in. result.Rewards is replaced by the
			// filtered array that GachaCutinEffect returns, which is null if the scene behaviour
			// is missing.
			GetPanel("Panel").FindChild("NoEffectPanel").gameObject.SetActive(true);
			GameObject.Find("Get10ItemCatalogWindow(Clone)/Panel").gameObject.SetActive(false);
			result.Rewards = gachaShop.GachaCutinEffect(result,clans.ToArray(),()=>{
				DrawResult();
			});
		}

		private void DrawResult()
		{
			// FadeAnimation gets three callbacks. The first hides the touch button and adds
			// GachaResultWindow. The second calls Make with a setup step that passes repeat data,
			// rewards, canvas name and colour check, then closes the cut-in. The third hides the
			// result window's NoEffectPanel and triggers its touch handling.
			FadeAnimation("GachaResultWindow(Clone)",()=>{
				GetPanel("Panel").FindChild("TouchButton").GetComponent<Button>().gameObject.SetActive(false);
				resultWindow = gameObject.AddComponent<GachaResultWindow>();
			},()=>{
				resultWindow.Make(()=>{
					// A repeat draw started from the result window closes this catalog.
					resultWindow.SetRepeat(gachaObject,kind,numTxt,()=>{
						Close();
					});
					resultWindow.DrawZipBox(result);
					resultWindow.SetCanvasName(canvas);
					resultWindow.SetButtonColorCheck(buttonColorCheck);
					gachaShop.DestroyGachaCutin();
				},(GachaWindowClose)=>{OnClose(GachaWindowClose);},numTxt,false,isBonus,isPoint,pointUpdata,OnCloseAlwaysCB);
			},()=>{
				GameObject.Find("GachaResultWindow(Clone)/Panel/NoEffectPanel").gameObject.SetActive(false);
				resultWindow.OnTouchButton();
			});
		}

		/// <summary>
		/// Restores the grand menu and home background that Make hid, reports the flag to
		/// OnCloseAlwaysCB, and then closes the window.
		/// </summary>
		private void OnClose(bool GachaWindowClose = false)
		{
			if (null != grandMenu)
			{
				grandMenu.Show(true);
			}
			scene.showHomeBackground(true);
			if (null != OnCloseAlwaysCB)
			{
				OnCloseAlwaysCB(GachaWindowClose);
			}
			Close();
			// gachaObject must already be set by SetRepeat; OnCloseCB fires only for Tutorial or
			// Onetime gachas.
			if(gachaObject.GroupType == Belririx.Masterdata.Gacha.GroupType.Tutorial || gachaObject.GroupType == Belririx.Masterdata.Gacha.GroupType.Onetime)
			{
				if (null != OnCloseCB)
				{
					OnCloseCB();
				}
			}
		}
	}
}
