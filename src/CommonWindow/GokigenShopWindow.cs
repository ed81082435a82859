/*
 * Shows an exchange shop where the player spends points on items, grouped into blocks of ten
 * chapters, and handles each purchase. Make routes the back button to this window, checks that the
 * shop is unlocked, then on its first run fetches the shop list, builds the chapter toggles,
 * selects the highest block and fills the board through execGokigen. A toggle change runs
 * onClickChapBtn, which clears the board and rebuilds it for the chosen block. A tapped item
 * raises noTouch, asks for confirmation, posts the exchange, deducts points, then refetches the
 * list and rebuilds, so result, itemIdList and noTouch are shared by all these paths.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

using Util;

using Belririx.Masterdata.Shop;
using Belririx.Api;
using Belririx.Api.Models.Shop;

namespace CommonWindow{
	
	public class GokigenShopWindow : UI.Window {

		/// <summary>
		/// Holds the dialog most recently created by DrawDialogMassage, so every SetOkEvent or
		/// SetCancelEvent call must follow the DrawDialogMassage it belongs to.
		/// </summary>
		Dialog dialogWindow;
		
		/// <summary>
		/// Latest shop list response, read by execGokigen, setupChapterComp and the purchase
		/// lookup, and replaced after each successful exchange.
		/// </summary>
		Belririx.Api.Net.Shop.List.Response result;
		
		/// <summary>
		/// Zero marks that Make has not loaded the shop yet, and later calls check it to skip the
		/// fetch.
		/// </summary>
		private int NowGokigenChapter = 0;
		/// <summary>
		/// Chapter that chapterFilter uses to pick the visible block; a toggle sets it to the
		/// block's first chapter, for example 21 for Chapter2.
		/// </summary>
		private double NowButtonChapter = 0;
		private double MaxChapter = 0;

		private System.Action close;

		private int ChapterBlock = 10;

		/// <summary>
		/// Ids of items already placed on the board, so a second execGokigen over the same result
		/// adds no duplicate rows; DestroyBoard empties it.
		/// </summary>
		List<int> itemIdList = new List<int> ();
		/// <summary>
		/// Set on an item tap to block further taps until a cancel, OK, error or post-refresh path
		/// clears it.
		/// </summary>
		private bool noTouch = false;
		
		/// <summary>
		/// Becomes true after the board is first built, which tutorialReady reports for the step
		/// that needs it.
		/// </summary>
		private bool gokigenButtonReady01 = false;

		override public string GetWindowName ()
		{
			return "GokigenShopWindow";
		}

		/// <summary>
		/// Runs every frame, so the shown balance follows MyApplication.Instance.GokigenPoint
		/// without an explicit refresh.
		/// </summary>
		protected override void OnUpdate(){
			DrawPlayerData();
		}
		protected override void OnStart(){
			AssetBundleManager.AssetLoadingActiveCount = 0;
			SetIsReadyToTutorial( tutorialReady );
		}
		IEnumerator DelayedStart(float delay) {
			// 指定したディレイ(秒)待つ
			yield return new WaitForSeconds(delay);
			playerDataUpdate();
		}
		/// <summary>
		/// Returns 0 for "TutorialGShop1B" until the board exists, and 1 for that step afterwards
		/// and for any other step.
		/// </summary>
		int tutorialReady( string tutorial ){
			switch( tutorial ){
			case "TutorialGShop1B":
				return  gokigenButtonReady01 ? 1 : 0 ;
			}
			return 1;
		}
		/// <summary>
		/// The player info response is ignored here; onEnd is invoked only once the request calls
		/// back.
		/// </summary>
		public void playerDataUpdate( Action onEnd = null ) {
			Belririx.GameServer.Instance.RetrievePlayerInfo(
				(Belririx.Api.Net.Player.PlayerInfo.Response result) => {
					if( onEnd != null ) onEnd();
				}
			);
		}
		private void DrawPlayerData() {
			var txtObj = GetPanel("Panel").FindChild("GokigenPoint/GokigenPoint/Text").GetComponent<Text>();
			txtObj.text = string.Format("所持ゴキゲンポイント：{0} Pts.", MyApplication.Instance.GokigenPoint);
		}

		void buttonClose(){
			PlaySeTag("Cancel");
			StartCoroutine( BackButtonCor() );
		}
		/// <summary>
		/// Waits for the asset loads under Processing to be cancelled before hiding the loading
		/// icon, closing the window and finally invoking the callback stored by Make.
		/// </summary>
		IEnumerator BackButtonCor(){

			// LoadingResourceがあれば読み込み終了を待つ
			yield return AssetBundleManager.AllLoadingCancel( GetPanel("Panel").Find("Processing") );

			NetAccessCanvas.addRetCount(0);

			BaseScene.GetBaseScene().ShowLoadingIcon(false);

			Close();
			if( close != null ) close();
		}

		public void Make (Action close = null)
		{
			this.close = close;

			// Stays true unless the visibility callback reports false for "GokigenShop" before the
			// check below.
			var enable = true;
			
			// HardCode
			BaseScene.StashHardButton();
			BaseScene.HardButtonDefaultAction = false;
			BaseScene.HardButtonAction = buttonClose;

			// ゴキゲンポイント 解禁判定
			SetButtonEvent("GokigenPoint/BackButton", () => buttonClose(), false );


			Belririx.Tutorial.Instance.ButtonVisibleSetup( ( name, en ) => {
				if( name == "GokigenShop" ) enable = en;
			} );
			if( !enable ){
				Debug.LogWarning("ゴキゲンポイントショップは解禁されていません");
				return;
			}

			PlaySeTag("WindowOpen");

			if(NowGokigenChapter == 0){
				NowGokigenChapter = MyApplication.Instance.GetCurrentChapter();
				NowButtonChapter = NowGokigenChapter;
				MaxChapter = MyApplication.Instance.GetMaxCharacterChapter();

				Belririx.GameServer.Instance.RetrieveShopList( Belririx.Masterdata.Shop.ShopType.GokigenPointShop, (Belririx.Api.Net.Shop.List.Response result) => {
					this.result = result;

					SetChapterButton();
					// Index of the last block toggle; for MaxChapter 23, Max(22, 0) / 10 floors to
					// 2, giving Chapter2, and MaxChapter 0 gives Chapter0.
					double chap = System.Math.Floor(System.Math.Max(MaxChapter - 1, 0d) / ChapterBlock);
					string div = string.Format("GokigenPoint/ChapterButton/Chapter{0}", chap);
					var topButton = GetPanel("Panel").Find( div );
					var active = topButton.GetComponent<Toggle>();
					// If this changes the toggle, its onClickChapBtn listener has already rebuilt
					// the board, and itemIdList keeps the next execGokigen from doubling the rows.
					active.isOn = true;
					execGokigen();
					
				}, true );

				StartCoroutine( TutorialStart( () => {
					
				},"GokigenPoint" ) );
			} else {
				// Later calls reuse the cached list and skip the network fetch.
				DestroyBoard();
				if( result != null )
				{
					execGokigen();
				}
			}
		}

		private void execGokigen(){

			// Sorting by item id keeps the row order stable across rebuilds.
			var itemList = from i in result.Items orderby i.Item.Id select i;

			foreach (var item in itemList) {

				if(item.MoneyType != MoneyType.GokigenPoint){
					continue;
				}
				// Only items whose chapter lies in the current block and not above MaxChapter are
				// shown.
				if(!chapterFilter(item.Chapter.Id.Get(),NowButtonChapter)){
					continue;
				}

				if(itemIdList.Contains(item.Item.Id.Get())) continue;
				
				//作成処理
				var ShopList = GetPanel( "Panel").FindChild ("GokigenPoint/ShopList/Scroll View/Viewport");
				
				// Each row is a copy of the GokigenPointItem template under the viewport, made
				// visible and given unit scale.
				var instance = UnityEngine.Object.Instantiate(ShopList.FindChild("GokigenPointItem")) as Transform;
				instance.SetParent(ShopList);
				instance.gameObject.SetActive(true);
				instance.localScale = new Vector3( 1f, 1f, 1f );
				itemIdList.Add(item.Item.Id.Get());

				var needPoint = instance.FindChild ("TitleBase/NeedPointText").GetComponent<Text>();
				var itemNameText = instance.FindChild ("TitleBase/ItemNameText").GetComponent<Text>();
				var informationText = instance.FindChild ("TitleBase/InformationText").GetComponent<Text>();
				var itemImage = instance.Find ("TitleBase/ItemImage").GetComponent<Image>();
				
				// The spinner is hidden whether or not the image loads, and a null sprite shows
				// the noImage marker instead.
				StartCoroutine( AssetLoader.DownloadOperation<Sprite>( "BundleResources/Individual/Textures/Item/" + item.Item.ImageName + ".png", ( Sprite s ) => {
					itemImage.transform.Find("kuru2").gameObject.SetActive(false);
					if( s != null ){
						itemImage.sprite = s;
					} else {
						itemImage.transform.Find("noImage").gameObject.SetActive(true);
					}
				}, false, true, 10 ) );
				
				needPoint.text = item.Price.ToString (); 
				itemNameText.text = item.Item.Name;
				informationText.text = item.Item.Description;
				
				var soldOut = instance.FindChild("SoldOut");

				// Consumables and outright items still under their possession limit get a purchase
				// listener; outright items at or above the limit show SoldOut, and any other
				// product type stays inert.
				if(item.ProductType == ProductType.Consume || (item.ProductType == ProductType.Outright && item.GetCount < item.Item.PossessionLimit) ){

					if(item.IsNew){ instance.FindChild("NEW").gameObject.SetActive(true); }

					var btnObj = instance.FindChild ("TitleBase");
					Button button = btnObj.GetComponent<Button>();
					button.onClick.RemoveAllListeners();

					//クロージャ問題
					var btnItemId = item.Item.Id;
					// The first tap sets noTouch, so repeated taps during the short delay or the
					// dialog do nothing.
					button.onClick.AddListener(
						() => {
							if( noTouch ) return;
							noTouch = true;
							StartCoroutine( GetPointCorutine(button,item,soldOut,btnItemId) );
						}
					);
				}
				else if(item.ProductType == ProductType.Outright && item.GetCount >= item.Item.PossessionLimit){
					soldOut.gameObject.SetActive(true);
				}


			}
			
			gokigenButtonReady01 = true;
			
			GetPanel( "Panel").Find ("GokigenPoint").gameObject.SetActive(true);
			GetPanel( "Panel").Find ("Loading").gameObject.SetActive(false);
		}
		IEnumerator GetPointCorutine(Button button , ListItemObject x , Transform soldOut, TaggedInt32<Belririx.Masterdata.Item.ItemTag> itemId){
			yield return new WaitForSeconds(0.05f);
			GetPointItem(button,x,soldOut,itemId);

			yield return null;
		}
		
		/// <summary>
		/// Name and price are read back from the row's texts, and the price must parse as an
		/// integer.
		/// </summary>
		void GetPointItem( Button button, ListItemObject ls, Transform soldOut, TaggedInt32<Belririx.Masterdata.Item.ItemTag> itemId)
		{
			string	itemTxt = button.transform.FindChild ("ItemNameText").GetComponent<Text> ().text;
			string	needPoint = button.transform.FindChild ("NeedPointText").GetComponent<Text> ().text;
			
			
			string dialogMsg = null;
	
			// With a balance of 500 and a price of 120, the dialog shows 500 before and 380 after.
			if(MyApplication.Instance.GokigenPoint >= int.Parse(needPoint))
			{
				int ls_GpCalc = MyApplication.Instance.GokigenPoint - int.Parse(needPoint);
				
				
				dialogMsg = string.Format("<color=green>『{0}』</color>\nをゴキゲンポイントと交換します。\nよろしいですか？",itemTxt);
				var options = new Dictionary<string,string>{
					{"PicArea/Jewels/Before1",MyApplication.Instance.GokigenPoint.ToString("D")},
					{"PicArea/Jewels/After1",ls_GpCalc.ToString("D")},
				};
				
				DrawDialogMassage(dialogMsg, Dialog.Kind.OkCancel , "Dialog_Info_Gokigen" , "DialogOpen" , options );
			
				dialogWindow.SetOkEvent(()=> {

					BaseScene.BackbuttonLock = true;
					GetPanel( "Panel").Find ("Processing").gameObject.SetActive(true);

					// The purchased entry is found again in result by name, price and id; if none
					// matches, the failure dialog below is shown.
					foreach(var x in result.Items){
						if(x.Item.Name == itemTxt && x.Price == int.Parse(needPoint) && x.Item.Id == itemId) {
							
							ShopType type = ShopType.GokigenPointShop;
							int id = x.Item.Id.Get();
							int quantity = 1;
							
							Future<Belririx.Api.Net.Shop.Exchange.Response> buy = Belririx.Api.Net.Shop.Exchange.Post( new Belririx.Api.Net.Shop.Exchange.Request( type , id , quantity ) );
							
							buy.SetCallback( (Future<Belririx.Api.Net.Shop.Exchange.Response> item) => {
								
								Belririx.Api.Net.Shop.Exchange.Response response = buy.Result;
								
								// The error path clears noTouch, the Processing overlay and the
								// back button lock before logging the request.
								if( response.IsError ) {
									// エラー処理
									noTouch = false;
									DrawDialogMassage("購入できませんでした。", Dialog.Kind.Ok , "Dialog_Notice");
									GetPanel( "Panel").Find ("Processing").gameObject.SetActive(false);
									BaseScene.BackbuttonLock = false;

									var log = string.Format("ShopType:{0} Id:{1} Quantity:{2}",type,id,quantity);
									Debug.Log(log);

									throw new ArgumentException();
								}
								
								//ゴキゲンポイントのデータを処理する
								MyApplication.Instance.SetGokigenPoint( MyApplication.Instance.GokigenPoint - int.Parse(needPoint) );
								
								Belririx.GameServer.Instance.RequestHome(null);
								
								if(x.ProductType == ProductType.Outright && x.GetCount >= x.Item.PossessionLimit){
									soldOut.gameObject.SetActive(true);
								} else {
									soldOut.gameObject.SetActive(false);
								}
								

								dialogMsg = string.Format("新しい機能\n<color=green><size=30>『{0}』</size></color>\nをゲットしました！",itemTxt);
								DrawDialogMassage(dialogMsg, Dialog.Kind.Ok , "Dialog_Information" , "UrtlaOk");
								
								GetPanel( "Panel").Find ("Processing").gameObject.SetActive(false);
								BaseScene.BackbuttonLock = false;

								//SHOP LIST DLとボード作り直し＋再描画処理
								Belririx.GameServer.Instance.RetrieveShopList( Belririx.Masterdata.Shop.ShopType.GokigenPointShop, (Belririx.Api.Net.Shop.List.Response result) => {
									this.result = result;
									DestroyBoard();
									SetChapterButton();
									execGokigen();
									noTouch = false;
								}
								, false );
								
							}
							);
							
							// The Future runs as a coroutine and its callback fires when it
							// completes, and return ends the search after the first match.
							StartCoroutine( buy.GetEnumerator() );
							return;
						}
					}

					//ゴキゲンポイント交換失敗時の表示
					DrawDialogMassage("購入できませんでした。", Dialog.Kind.Ok , "Dialog_Notice");
					// This targets the notice dialog just created, not the confirmation dialog.
					dialogWindow.SetOkEvent(()=> {
						PlaySeTag("Cancel");
						GetPanel( "Panel").Find ("Processing").gameObject.SetActive(false);
						BaseScene.BackbuttonLock = false;
						noTouch = false;
					});
					return;
					
				});
				dialogWindow.SetCancelEvent(()=> {
					noTouch = false;
				});
			}
			else
			{
				//ゴキゲンポイントが足りない場合
				DrawDialogMassage("ゴキゲンポイントが足りません", Dialog.Kind.Ok , "Dialog_Notice");
				dialogWindow.SetOkEvent(()=> {
					PlaySeTag("Cancel");
					noTouch = false;
				});
			}
		}

		
		
		void SetTitleBar(double MinChap , double MaxChap){
			string chapter = string.Format("{0}~{1}" , MinChap , MaxChap);
			var title = GetPanel("Panel").FindChild ("GokigenPoint/ShopList/Text").GetComponent<Text>();
			title.text = "Episode" + chapter + "で追加された交換アイテム";
		}
		
		/// <summary>
		/// For nowBtn 21, iChap is 20, so chapters 21 to 30 pass, capped at MaxChapter.
		/// </summary>
		bool chapterFilter(int chap,double nowBtn){
			double iChap = Math.Floor(nowBtn / ChapterBlock) * ChapterBlock;
			if( chap > iChap && chap <= iChap + ChapterBlock && chap <= MaxChapter ){
				return true;
			}
			return false;
		}

		/// <summary>
		/// The argument is ignored; the group's active toggle decides the block, so "Chapter2"
		/// gives 2 * 10 + 1 = 21, and with no toggle on it falls back to the current chapter.
		/// </summary>
		void onClickChapBtn(bool value){
			PlaySeTag("ChapterToggle");
			var p = GetPanel("Panel").FindChild ("GokigenPoint/ChapterButton");
			var a = p.GetComponent<ToggleGroup>();
			var toggle = a.ActiveToggles ().FirstOrDefault ();
			if (a.AnyTogglesOn ()) {
				NowButtonChapter = int.Parse(toggle.name.Replace ("Chapter","")) * ChapterBlock + 1;
			} else {
				NowButtonChapter = NowGokigenChapter;
			}

			DestroyBoard();

			double minChap = 0.0d;
			double maxChap = 0.0d;

			// For NowButtonChapter 21 the title covers 21 to 30, reduced to 23 when MaxChapter is
			// 23.
			minChap = Math.Floor(NowButtonChapter / ChapterBlock ) * ChapterBlock + 1;
			maxChap = minChap + ChapterBlock - 1;

			if( maxChap > MaxChapter ){
				maxChap = MaxChapter;
			}

			SetTitleBar(minChap,maxChap);
			execGokigen();
		}
		
		/// <summary>
		/// For MaxChapter 23 this enables Chapter0 to Chapter2 labelled "1~10", "11~20" and
		/// "21~23", and marks each block that setupChapterComp reports complete.
		/// </summary>
		void SetChapterButton()
		{
			double ChapCount = Math.Floor(Math.Max(MaxChapter - 1, 0d) / ChapterBlock);
			string sButton = string.Empty;
			double maxChap = 0.0d;
			for (int i=0; i<=ChapCount; i++) {
				string div = string.Format("GokigenPoint/ChapterButton/Chapter{0}", i);
				//数字の入っているものをアクティブ化                            
				//ToggleのイベントにonClickChapBtnを割り振る
				GetPanel("Panel").FindChild (div).gameObject.SetActive(true);
				
				GetPanel("Panel").FindChild(div).GetComponent<Toggle>().onValueChanged.AddListener (onClickChapBtn);
				if( (i + 1) * ChapterBlock >= MaxChapter ){
					maxChap = MaxChapter;
				} else {
					maxChap = (i + 1) * ChapterBlock;
				}
				sButton = string.Format("{0}~{1}", i * ChapterBlock + 1 , maxChap);
				GetPanel("Panel").FindChild( string.Format("GokigenPoint/ChapterButton/Chapter{0}/TextNum" , i)).GetComponent<Text>().text = sButton;
				//クリアじゃなく、達成条件
				//クリアしてたら
				if(setupChapterComp( i * ChapterBlock + 1 )){
					GetPanel("Panel").FindChild ( string.Format("GokigenPoint/ChapterButton/Chapter{0}/Complete", i) ).gameObject.SetActive(true);
				}
			}
		}

		/// <summary>
		/// A block counts as complete when every point item in it is an outright item held at
		/// exactly its limit; consumables and unbought or partly bought items count toward the
		/// total but never toward completion, and a block with no point items returns true.
		/// </summary>
		bool setupChapterComp( double nowChap ){
			var chap = 0;
			var whole = 0;
			foreach (var item in result.Items) {
				if(item.MoneyType != MoneyType.GokigenPoint){
					continue;
				}
				if(chapterFilter(item.Chapter.Id.Get(),nowChap)){
					whole++;
					if(item.ProductType == ProductType.Consume || (item.ProductType == ProductType.Outright && item.GetCount == 0) ){
						continue;
					} else if(item.ProductType == ProductType.Outright && item.GetCount == item.Item.PossessionLimit ){
						chap++;
					}
				}
			}
			if( chap == whole ){
				return true;
			}
			return false;
		}

		/// <summary>
		/// GetComponentsInChildren(false) returns only active objects, so inactive items under the
		/// viewport are left in place, while active objects whose name contains "GokigenPointItem"
		/// are destroyed.
		/// </summary>
		void DestroyBoard(){
			//ShopListを空っぽにする処理
			var children = GetPanel("Panel").Find ("GokigenPoint/ShopList/Scroll View/Viewport").GetComponentsInChildren<Transform> (false);
			foreach( var child in children )
			{
				if( child.name.Contains("GokigenPointItem") ) Destroy( child.gameObject );
			}
			itemIdList.Clear();
		}

		/// <summary>
		/// Each call adds a new Dialog component at sort order 8 and makes it the current
		/// dialogWindow.
		/// </summary>
		private void DrawDialogMassage(string msg, Dialog.Kind kind, string prefab , string setag = "DialogOpen" , Dictionary<string,string> OptionParam = null , Action onClose = null)
		{
			dialogWindow = gameObject.AddComponent<Dialog>(); 
			dialogWindow.SetSortOrder(8); 
			dialogWindow.Make(kind, prefab, string.Empty, msg , setag , OptionParam); 
			dialogWindow.OnCloseWindow = onClose;
		}
	}
}
