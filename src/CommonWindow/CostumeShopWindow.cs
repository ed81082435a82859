/*
 * Builds and runs a costume exchange shop window. Make wires the back and hardware buttons,
 * registers one scroll view per character, fills each view with a cloned item for every listed
 * costume from master data, and sets up character toggles so only one view shows at a time.
 * Clicking an item asks for confirmation against the ticket count, then posts an exchange request;
 * on success it deducts tickets, records the costume, marks the item sold out and shows a get
 * dialog. The noTouch flag gates item clicks while a zoom dialog or exchange is pending. OnUpdate
 * redraws the ticket count every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Belririx.Masterdata;
using UnityEngine;
using UnityEngine.UI;
using Belririx.Masterdata.Character;
using Belririx.Api.Net.Shop;
using Belririx.Api.Models.Costume;

namespace CommonWindow
{
	/// <summary>
	/// コスチュームショップ
	/// </summary>
	public class CostumeShopWindow : UI.Window
	{
		// シーンに張り付いているオブジェクト名

		private const string SHOP_TOP_OBJECT = "CostumeList";
		private const string SHOP_LIST = "ShopList";
		private const string SCROLL_VIEWPORT = "Scroll View/Viewport";

		private List<int> itemIdList = new List<int>();
		private Dialog dialogWindow;
		private BaseScene baseScene;		// シーンのボタンなどの管理
		private int costumeTicket;
		/// <summary>
		/// One list per character, indexed by character id minus 1, holding the item clones made by
		/// CreateCostumeList so DeleteList can destroy them.
		/// </summary>
		private List<Transform>[] costumeItemList;
		/// <summary>
		/// Keyed by the 1-based character id as int; only buttons actually found in the scene are
		/// added.
		/// </summary>
		private Dictionary<int, Toggle> characterToggleMap = new Dictionary<int, Toggle>();		// 表示キャラクタボタンマップ
		/// <summary>
		/// Keyed by character id; OnChangedToggle activates only the entry matching the selected
		/// character.
		/// </summary>
		private Dictionary<AppConst.eCharacterId, Transform> scrollViewList = new Dictionary<AppConst.eCharacterId, Transform>();	// 表示キャラタートルのリスト

		public override string GetWindowName()
		{
			return "CostumeShopWindow";
		}

		protected override void OnStart()
		{
			// DrawPlayerData returns without drawing until baseScene has been found here or in
			// Make.
			baseScene = GameObject.Find("SceneBehaviour").GetComponent<BaseScene>();

			InitializeList();
		}

		// 各リストスロットの初期化
		private void InitializeList()
		{
			// スクロール用キャラクター初期化
			int maxTrinaryCount = MyApplication.Instance.GetMaxTrinaryCount();

			// Sized by GetMaxTrinaryCount, so with 3 characters the slots 0..2 serve ids 1..3.
			costumeItemList = new List<Transform>[maxTrinaryCount];

			for (int i = 0; i < costumeItemList.Length; ++i)
			{
				costumeItemList[i] = new List<Transform>();
			}
		}

		protected override void OnUpdate()
		{
			DrawPlayerData();
		}

		/// <summary>
		/// Set when a zoom icon or item is clicked so further clicks return at once; reset by the
		/// dialog handlers or at the start of ExchangeCostume.
		/// </summary>
		private bool noTouch;
		private Action onClose;	// クローズ後に呼び出される

		/// <summary>
		/// The order of the last three calls matters: CreateCostumeList indexes scrollViewList, so
		/// InitializeScrollView must fill it first, and InitializeCharacterButton then selects the
		/// first character, hiding the other views.
		/// </summary>
		public void Make(Action close=null)
		{
			onClose = close;

			// バックボタン対応
			BaseScene.StashHardButton();
			BaseScene.HardButtonDefaultAction = false;
			BaseScene.HardButtonAction = buttonClose;

			// 閉じるボタン
			SetButtonEvent(SHOP_TOP_OBJECT + "/" + "BackButton", () => buttonClose());

			baseScene = GameObject.Find("SceneBehaviour").GetComponent<BaseScene>();

			PlaySeTag("WindowOpen");

            InitializeScrollView();
            CreateCostumeList();
			InitializeCharacterButton();
		}

        /// <summary>
        /// キャラ別のスクロールビューをリストに登録する
        /// </summary>
        private void InitializeScrollView()
        {
			Transform shopList = GetPanel("Panel").FindChild(SHOP_TOP_OBJECT + "/" + SHOP_LIST);
            int maxTrinaryCount = MyApplication.Instance.GetMaxTrinaryCount();

            // Ids run from 1 to the max count inclusive, matching the 1-based CHARACTER_NAME
            // index.
            for (int characterId = 1; characterId < maxTrinaryCount + 1; ++characterId)
            {
                Transform scrollView = GetPanel("Panel").FindChild(SHOP_TOP_OBJECT + "/" + SHOP_LIST + "/" + "Scroll View_" + AppConst.CHARACTER_NAME[characterId]);
                // This refers to the same Transform found in the scene; it is only reparented
                // under ShopList.
                Transform clone = scrollView;
                clone.SetParent(shopList);

				// Dictionary.Add throws if the id is already present, so this registration can run
				// only once per window instance.
				scrollViewList.Add((AppConst.eCharacterId)characterId, clone);
            }
        }

		private void AddViewCostume(AppConst.eCharacterId character_id, Transform trans)
		{
			Transform scrollView = null;

			// If no view is registered for the id, scrollView stays null and the item keeps its
			// current parent.
			scrollViewList.TryGetValue(character_id, out scrollView);

			if (scrollView)
			{
				Transform viewport = scrollView.FindChild("Viewport");
				trans.SetParent(viewport);
			}
		}

		AppConst.eCharacterId currentListCharacterId;

        private void InitializeCharacterButton()
        {
			characterToggleMap.Clear();
			// Starting from なし ensures the first OnChangedToggle call is not skipped by its
			// equality check.
			currentListCharacterId = AppConst.eCharacterId.なし;

            int maxTrinaryCount = MyApplication.Instance.GetMaxTrinaryCount();

			for (int i = 0; i < maxTrinaryCount; i++)
            {
                // Declared inside the loop so each listener captures its own id rather than the
                // final loop value.
                int characterId = i + 1;
				Transform characterButton = GetPanel("Panel").FindChild(string.Format("{0}/TrinaryList/{1}", SHOP_TOP_OBJECT, AppConst.CHARACTER_NAME[characterId]));
				if (characterButton)
				{
					var toggle = characterButton.GetComponent<Toggle>();
					// The toggle's on/off value is ignored; any change requests this character,
					// and OnChangedToggle returns early if it is already selected.
					toggle.onValueChanged.AddListener((on) => OnChangedToggle((AppConst.eCharacterId)characterId));
					characterToggleMap.Add(characterId, toggle);
				}
            }

			OnChangedToggle(AppConst.eCharacterId.つばめ);
        }

		private void OnChangedToggle(AppConst.eCharacterId characterId)
		{
			// currentListCharacterId is updated before the isOn writes below, so a listener those
			// writes trigger for the selected character returns here.
			if (characterId == currentListCharacterId)
			{
				return;
			}

			foreach (var obj in scrollViewList)
			{
				obj.Value.gameObject.SetActive(obj.Key == characterId);
			}

			currentListCharacterId = characterId;

			foreach (var data in characterToggleMap)
			{
				Image image = data.Value.transform.FindChild("Background").GetComponent<Image>();

				// The selected toggle is switched on with a white background; every other is
				// switched off and tinted gray.
				data.Value.isOn = data.Key == (int)currentListCharacterId;
				
				// 選択中
				if (data.Value.isOn)
				{
					image.color = new Color(1.0f, 1.0f, 1.0f);
				}
				// 未選択
				else
				{
					image.color = new Color(0.655f, 0.655f, 0.655f);
				}
			}
		}

		/// <summary>
		/// コスチュームリストのスロットを削除
		/// </summary>
		private void DeleteList()
		{
			// Nothing to delete if the slots were never created.
			if (costumeItemList == null)
				return;

			int maxTrinaryCount = MyApplication.Instance.GetMaxTrinaryCount();
			for (int i = 0; i < maxTrinaryCount; ++i)
			{
				if (costumeItemList[i] == null)
					continue;

				foreach (Transform trans in costumeItemList[i])
				{
					UnityEngine.Object.Destroy(trans.gameObject);
				}

				costumeItemList[i].Clear();
				// Each slot and then the array are nulled, so InitializeList must run before the
				// slots are used again, as CreateCostumeList does.
				costumeItemList[i] = null;
			}

			costumeItemList = null;
		}

		/// <summary>
		/// ShopListにショップ情報を表示
		/// </summary>
		private void CreateCostumeList()
		{
			// Rebuilding from scratch destroys earlier clones so repeated calls do not duplicate
			// items.
			DeleteList();
			InitializeList();


			// コスチューム
			foreach (var costume in Belririx.Masterdata.Costume.Costume.All())
			{
				// 交換済かどうか
				bool isExchanged = IsExchanged(costume.Id.Get());
				// リストに表示しないで、かつ、交換済ではないなら
				if ((costume.IsListUp == 0) && (!isExchanged))
				{
					// Costumes with IsListUp 0 are hidden unless already exchanged, so owned
					// costumes stay visible with their SoldOut mark.
					continue;
				}

				// キャラテーブルから、使用しているキャラのIDを見て、そのキャラが使用可能かどうか
				if (costume.Character.Id.Get() > MyApplication.Instance.GetMaxTrinaryCount())
				{
					// Costumes for characters above the max count are skipped, as no scroll view
					// or slot exists for them.
					continue;
				}

				int characterId = costume.Character.Id.Get();
                int characterIndex = characterId - 1;
                // Every id from 1 to the max count was registered by InitializeScrollView, so ids
                // that pass the check above are found here.
                Transform scrollCharacter = scrollViewList[(AppConst.eCharacterId)characterId];
                Transform viewport = scrollCharacter.FindChild("Viewport");

                // ScrollView/Viewport/各キャラ/に即した中身を入れる
                Transform staticBord = viewport.FindChild("ItemSet_Costume");
 
                // ItemSet_Costume inside each viewport serves as the template; each costume gets
                // its own copy, activated below.
                Transform clone = UnityEngine.Object.Instantiate(staticBord) as Transform;
				int id = costume.Id.Get();

				clone.SetParent(viewport);
				clone.gameObject.SetActive(true);

                 // SetParent keeps world position by default, which can change local scale, so the
                 // scale is reset to 1.
                 clone.localScale = new Vector3(1, 1, 1);

				AddViewCostume((AppConst.eCharacterId)characterId, clone);

				// Recorded so DeleteList can destroy the clone on the next rebuild.
				costumeItemList[characterIndex].Add( clone);


				// Text_Title
				Text ownerText = clone.FindChild("TitleBase/Text_Title").GetComponent<Text>();
				ownerText.text = costume.Name;
				clone.name = costume.Name;

				// Text_GP
				Text useGP_Text = clone.FindChild("TitleBase/Text_GP").GetComponent<Text>();
				// ExchangeCostume parses this text back with int.Parse, so it must stay a plain
				// integer string.
				useGP_Text.text = costume.CostumeTicketSpendValue.ToString();


				// SoldOut
				clone.FindChild("SoldOut").gameObject.SetActive(isExchanged);

				// New
				if (isExchanged)
				{
					ShowNew(clone.FindChild("NEW").GetComponent<Image>(), false); //交換済
				}
				else
				{
					// The NEW badge is shown only for unexchanged costumes whose IsNew is 1.
					ShowNew(clone.FindChild("NEW").GetComponent<Image>(), costume.IsNew == 1);
				}

				// 拡大表示
				string zoomImagePath = string.Format("BundleResources/Individual/Textures/Costume/{0}.png", costume.IconName);
				Button zoomButton = clone.FindChild("TitleBase/Icon_Costume").GetComponent<Button>();
				zoomButton.onClick.AddListener(() =>
				{
					if (noTouch)
					{
						return;
					}

					// Cleared only by the zoom dialog's OK handler.
					noTouch = true;	// 入力ボタンを無効にする

					var dlg = gameObject.AddComponent<Dialog>();
					dlg.Make(Dialog.Kind.Ok, "Dialog_ZoomCostume", zoomImagePath);
					dlg.SetOkEvent(() =>
					{
						noTouch = false;
					});
				});

				// コスチューム画像の読み込み
				Image costumeImage = clone.FindChild("TitleBase/Icon_Costume/Image_costume").GetComponent<Image>();
				// The sprite loads asynchronously; if the download yields null, the template's
				// image is kept.
				StartCoroutine(AssetLoader.DownloadOperation<UnityEngine.Sprite>("BundleResources/Individual/Textures/Costume/" + costume.IconName + ".png", (data) =>
				{
					if (data != null)
					{
						costumeImage.sprite = data;
					}
				}));

				// 購入ボタン
				Button button = clone.FindChild("TitleBase").GetComponent<Button>();
				button.onClick.AddListener(() =>
				{
					if (noTouch)
					{
						return;
					}

					noTouch = true;	// 入力ボタンを無効にする

					// id and clone are per-iteration locals, so each listener acts on its own
					// costume and item.
					StartCoroutine(GetCostumeCorutine(button, id, clone));
                });
			}


            GameObject loading = GetPanel("Panel").Find("Loading").gameObject;
            loading.SetActive(false);
		}

        /// <summary>
        /// 交換済みのコスチュームかどうか
        /// </summary>
        private bool IsExchanged(int costumeId)
		{
            // A linear scan of owned costumes per call, so building the list costs listed costumes
            // times owned costumes.
            var costumeList = MyApplication.Instance.GetCostumeList();
            foreach (var c in costumeList)
            {
                if (c.Costume.Id.Get() == costumeId)
                    return true;
            }

            return false;
		}


		private IEnumerator GetCostumeCorutine(Button button, int costumeId, Transform item)
		{
			yield return new WaitForSeconds(0.05f);

			ExchangeCostume(button, costumeId, item);

			yield return null;
		}

		private void ExchangeCostume(Button button, int costumeId, Transform item)
		{
			// Clicks are re-enabled here, before the confirm or shortage dialog appears.
			noTouch = false;

			string name = button.transform.FindChild("Text_Title").GetComponent<Text>().text;
			string price = button.transform.FindChild("Text_GP").GetComponent<Text>().text;

			string message = null;

			int costumeTicket = MyApplication.Instance.GetCostumeTicketNum();	// コスチューム引換券所持数

			// With 5 tickets and a price of 3, the dialog shows 5 before and 2 after; with 2
			// tickets the shortage notice is shown instead.
			if (costumeTicket >= int.Parse(price))
			{
				int afterCostumeTicket = costumeTicket - int.Parse(price);

				message = "<color=green>『" + name + "』</color>\nをコスチューム引換券と交換します。\nよろしいですか？";

				var dictionaryParams = new Dictionary<string, string>
				{
					{ "PicArea/Ticket/Before1", costumeTicket.ToString("D") },
					{ "PicArea/Ticket/After1", afterCostumeTicket.ToString("D") }
				};

				DrawDialogMassage(message, Dialog.Kind.OkCancel, "Dialog_Info_Costume", true, "DialogOpen", dictionaryParams);

				dialogWindow.SetOkEvent(() =>
				{
					// The back button lock and the Processing overlay are held until the error
					// path or the get dialog's OK releases them.
					BaseScene.BackbuttonLock = true;
					GetPanel("Panel").Find("Processing").gameObject.SetActive(true);

					// アイテム交換
					var future = Belririx.Api.Net.Shop.ExchangeCostume.Post(new Belririx.Api.Net.Shop.ExchangeCostume.Request(costumeId));
                    UnityEngine.Debug.Log("コスチューム交換API呼びだし");

					// Runs when the request finishes; the coroutine started after this
					// registration drives the future.
					future.SetCallback((itemIdList) =>
					{
						var response = future.Result;

						// アイテムを交換できなかったら抜ける
						if (response.IsError)
						{
							// On error, input, the overlay and the back button are restored before
							// the notice is left for the user.
							noTouch = false;
							DrawDialogMassage("交換できませんでした。", Dialog.Kind.Ok, "Dialog_Notice", true, "DialogOpen", null);
							GetPanel("Panel").Find("Processing").gameObject.SetActive(false);
							BaseScene.BackbuttonLock = false;

							string log = string.Format("ExchangeCostume CostumeId:{0}", costumeId);
							UnityEngine.Debug.Log(log);

							throw new ArgumentException();
						}

                        // The deduction uses the spend value from the response, not the price text
                        // shown on the item.
                        MyApplication.Instance.UseCostumeTicket(response.Costume.Costume.CostumeTicketSpendValue);
						DrawPlayerData();

						// 交換済フラグを立てる。及びリストに追加
						MyApplication.Instance.AddCostumeList(response.Costume);

						// The item is updated in place instead of rebuilding the list.
						item.FindChild("SoldOut").gameObject.SetActive(true);

						GetPanel("Panel").Find("Processing").gameObject.SetActive(false);
						ShowNew(item.FindChild("NEW").GetComponent<Image>(), false); //交換完了


						// ゲットダイアログ
						var dlg = gameObject.AddComponent<Dialog>();

						var str = string.Format("BundleResources/Individual/Textures/Costume/{0}.png", response.Costume.Costume.IconName);

						dlg.Make(Dialog.Kind.Ok, "Dialog_GETCostume", str,
							string.Format("コスチューム\n<size=40><color=red><b>{0}</b></color></size>\nをゲットしました！", response.Costume.Costume.Name));
						dlg.SetAlignment(Dialog.Alignment.Center);
						dlg.SetEnableHardButton(true);
						// Closing the get dialog releases the back button lock taken when the
						// exchange started.
						dlg.SetOkEvent(() =>
						{
							noTouch = false;
							BaseScene.BackbuttonLock = false;
                            UnityEngine.Debug.Log("コスチューム購入完了 ID:" + response.Costume.Costume.Id.Get() + " " + response.Costume.Costume.Name);
						});
					});

					StartCoroutine(future.GetEnumerator());
				});
			}
			else
			{
				DrawDialogMassage("コスチューム引換券が足りません", Dialog.Kind.Ok, "Dialog_Notice", true, "DialogOpen", null);
				dialogWindow.SetOkEvent(() =>
				{
					PlaySeTag("Cancel");

					noTouch = false;
			    });
			}
		}

        /// <summary>
        /// 所持コスチューム引換券を引く
        /// </summary>
        private void DrawPlayerData()
        {

            // Skipped until OnStart or Make has found the scene behaviour.
            if (!baseScene)
                return;

			int costumeTicket = MyApplication.Instance.GetCostumeTicketNum();

			Text ticketText = GetPanel("Panel").FindChild(SHOP_TOP_OBJECT + "/" + "CostumeTicket/Text").GetComponent<Text>();
			ticketText.text = string.Format("所持コスチューム引換券：{0} 枚", costumeTicket);
        }
		private void buttonClose()
		{
			PlaySeTag("Cancel");

			StartCoroutine(BackButtonCor());
		}

		private IEnumerator BackButtonCor()
		{
			// 実行中のネットワーク通信があれば終了を待つ
			yield return AssetBundleManager.AllLoadingCancel(GetPanel("Panel").Find("Processing"));
			NetAccessCanvas.addRetCount(0);
			BaseScene.GetBaseScene().ShowLoadingIcon(false);
			Close();
			if (onClose != null)
				onClose();
		}

		/// <summary>
		/// ダイアログを出して、ボタンの有効無効をセット
		/// </summary>
		private void DrawDialogMassage(string msg, Dialog.Kind kind, string prefab, bool isEnableBackButton, string setag= "DialogOpen", Dictionary<string, string> OptionParam = null, Action onClose = null)
		{
			// ダイアログを出して、ボタンの有効無効をセット
			dialogWindow = gameObject.AddComponent<Dialog>();

			dialogWindow.SetSortOrder(8);
			dialogWindow.Make(kind, prefab, string.Empty, msg, setag, OptionParam);
			// The callback is stored after Make, so Make itself never sees it.
			dialogWindow.OnCloseWindow = onClose;	// 閉じるボタンの作成前に行うこと

			dialogWindow.SetEnableHardButton(isEnableBackButton);	// ハードボタン対応
		}

		private void ShowNew(Image image, bool isDisp)
		{
			image.gameObject.SetActive(isDisp);
		}

		void DestroyBoard()
		{
			// GetComponentsInChildren with false skips inactive objects and includes the
			// viewport's own Transform; matches are found by name substring.
			GameObject scrollView = GetPanel("Panel").Find(SHOP_TOP_OBJECT + "/" + SHOP_LIST + "/" + SCROLL_VIEWPORT).gameObject;
			Transform[] scrollViewChildren = scrollView.GetComponentsInChildren<Transform>(false);
			foreach (var character in scrollViewChildren)
			{
				if (character.name.Contains("GokigenPointItem"))
				{
					Destroy(character.gameObject);
				}
			}

			// The id list is reset together with the removed items.
			itemIdList.Clear();
		}
	}
}
