/*
 * Builds the episode gacha screen from the server's gacha list. Entries of the episode group are
 * paired: a single-draw entry records its group number, cost text and description. A later entry
 * of the same group adds its ten-draw cost and description, and this triggers one panel, cloned
 * from the GachaItem template. On each panel, the single-draw button posts a Draw request, and the
 * content button fills the title, description, data and probability fields and opens a
 * GachaContentWindow that reads them. Navigation buttons add other window components and share one
 * waiter, polled in OnUpdate, that fires once their clones appear.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UI;
using System.Linq;
using UnityEngine.UI;

using Belririx.Api;
using Belririx.Masterdata;
using Belririx.Masterdata.Gacha;
using Belririx.Masterdata.Item;
using Belririx.Api.Net.Gacha;
using Belririx.Api.Models.Gacha;

namespace CommonWindow 
{
	public class EpisodeGachaWindow : Window 
	{

		GachaContentWindow contentWindow;
		PointGachaWindow pointGachaWindow;
		ArmGachaWindow armGachaWindow;
		ClanGachaWindow clanGachaWindow;
		ShopWindow shopWindow;

		public override string GetWindowName()
		{
			return "EpisodeGachaWindow";
		}

		protected override void OnUpdate()
		{
			waiter.Update();
		}

		Action onClose;
		/// <summary>
		/// These fields are written by SetContentData and read later by the content window
		/// callback, so they hold the values of the last content button pressed.
		/// </summary>
		string title;
		string decription;
		string data;
		string probability;
		GameObject gachaItem;
		public void Make(Action _onClose)
		{
			onClose = _onClose;

			// These locals are captured by the list callback and carry state across loop
			// iterations. For example, the list [Episode Repeat1 group 3, Episode Repeat10 group
			// 3] draws one panel with both costs. A Repeat10 entry whose group differs from the
			// last Repeat1 group draws nothing.
			string numText1 = null;
			string numText10 = null;
			string decription = null;
			bool isJewel = false;
			int gachaNum = 0;
			GachaObject repeat1 = null;
			GachaObject repeat10 = null;
			Belririx.GameServer.Instance.RetrieveGachaList((result)=>
			{
				foreach(var item in result.Gachas)
				{
					var gacha = item;
					if(gacha.GroupType == GroupType.Episode )
					{
					if(gacha.RepeatType == RepeatType.Repeat1)
					{
						gachaNum = gacha.GroupNumber;
						//エピソードガチャとポイントガチャを見分けている
						var usedItem = gacha.ConsumeDataList.FirstOrDefault(consume => consume.ConsumeType == ConsumeType.GachaTicket);
						// With no ticket entry, the single draw is paid in jewels, so the jewel
						// cost is shown.
						if(usedItem == null)
						{
							var num = gacha.ConsumeDataList.FirstOrDefault(consume => consume.ConsumeType == ConsumeType.Jewel).Value;
							isJewel = true;
							numText1 = String.Format("x {0}", num);
						}
						else
						{
							//usedItemは使わない
							var num = gacha.ConsumeDataList.FirstOrDefault(consume => consume.ConsumeType == ConsumeType.GachaTicket).Value;
							isJewel = false;
							//チケットを持ってない時は宝石を使う
							if(num.HasValue && num.Value > MyApplication.Instance.GetTicketNum())
							{
								num = gacha.ConsumeDataList.FirstOrDefault(consume => consume.ConsumeType == ConsumeType.Jewel).Value;
								isJewel = true;
							}
							numText1 = String.Format("x {0}", num);
						}

						// The description restarts with each single-draw entry, and the ten-draw
						// entry appends its own text after a newline.
						decription = gacha.Description;
						repeat1 = gacha;
					}
					else
					{	
						// The ten-draw cost is always read from the jewel entry, whatever was
						// chosen for the single draw.
						var num = gacha.ConsumeDataList.FirstOrDefault(consume => consume.ConsumeType == ConsumeType.Jewel).Value;
						numText10 = String.Format("x {0}", num);
						decription = decription + "\n" + gacha.Description;
						repeat10 = gacha;

						if(gacha.GroupNumber == gachaNum)
						{
							// The contents and description are copied into locals so the content
							// button keeps this panel's values rather than those left by later
							// loop iterations.
							var boxGachaContents = gacha.BoxGacha.Contents.ToList();
							var cardDecription = decription;
							DrawPointGacha(decription, numText1,numText10, isJewel, repeat1, repeat10, ()=>
							{
								contentWindow = gameObject.AddComponent<GachaContentWindow>();
								SetContentData(boxGachaContents, gacha.Title, cardDecription);
								StartWait("GachaContentWindow(Clone)", ()=>
								{
									// this.decription is the field set by SetContentData, not the
									// local of the same name in Make.
									contentWindow.Make(title, this.decription, data, probability);
									contentWindow.DrawText();
								});
							});
						}
					}

					}
				}
			}, true);


			SetButtonEvent();
			// DrawPointGacha clones this template, so it must be set before the list callback
			// draws a panel.
			gachaItem = GetPanel("Panel").FindChild("ScrollView/Content/GachaItem").gameObject;

		}

		void SetButtonEvent()
		{
			SetButtonEvent("HomeButton", OnClickMenu);
			SetButtonEvent("ClanButton", OnClickClanGacha);
			SetButtonEvent("ClanPointButton", OnClickPointGacha);
			SetButtonEvent("ClanArmButton", OnClickArmGacha);
			SetButtonEvent("ShopButton", OnClickShop);
		}

		/// <summary>
		/// Stores the title and description and resets the data and probability texts to their
		/// headers, ready for the content window.
		/// </summary>
		void SetContentData(List<BoxGachaContentObject> ls, string title, string decription)
		{
			this.title = title;
			this.decription = decription;
			data = "♦出現データ\n";
			probability = "♦出現確率\n";

			foreach(var item in ls)
			{
			}
		}

		/// <summary>
		/// Appends a "【rarity】frequency%" line to probability and returns the reward names. The
		/// first name follows "【rarity】\n", and later names are comma-separated. A newline goes
		/// before every third clan or item and every second ticket, counted per kind and starting
		/// after the first reward. Clans A to E give "【R】\nA\n,B,C,D\n,E". If there are no rewards,
		/// it returns null.
		/// </summary>
		string SetListText(RandomGachaFrequencyObject data, string rarity )
		{
			probability = String.Format("{0}【{1}】{2}%\n", probability, rarity, data.Frequency);
			string text = null;

			int clanCount = 0;
			int ticketCount = 0;
			int itemCount = 0;
			foreach(var item2 in data.Rewards)
			{
				if(text == null)
				{
					if(item2.Clan != null)
					{
						text = String.Format("【{0}】\n{1}", rarity, item2.Clan.Name);
					}
					else if (item2.GachaTicket != null)
					{
						text = String.Format("【{0}】\n{1}", rarity, item2.GachaTicket.Name);
					}
					else
					{
						text = String.Format("【{0}】\n{1}", rarity, item2.Item.Name);
					}
				}
				else
				{
					if(item2.Clan != null)
					{
						if(clanCount%3 == 0)
						{
							text = text + "\n";
						}
						text = String.Format("{0},{1}", text, item2.Clan.Name);
						clanCount++;
					}
					else if (item2.GachaTicket != null)
					{
						if(ticketCount%2 == 0)
						{
							text = text + "\n";
						}
						text = String.Format("{0},{1}", text, item2.GachaTicket.Name);
						ticketCount++;
					}
					else
					{
						if(itemCount%3 == 0)
						{
							text = text + "\n";
						}
						text = String.Format("{0},{1}", text, item2.Item.Name);
						itemCount++;
					}
				}
			}

			return text;

		}

		void ChangeConsumeItemImage(Button btn, bool isJewel)
		{
			Image jewelImage = btn.transform.FindChild("JewelImage").GetComponent<Image>();
			Image ticketImage = btn.transform.FindChild("TicketImage").GetComponent<Image>();
			// Exactly one of the two icons stays active: the jewel icon when isJewel is true, the
			// ticket icon otherwise.
			jewelImage.gameObject.SetActive(isJewel);
			ticketImage.gameObject.SetActive(!isJewel);
		}

		void DrawPointGacha(string txt, string numTxt1, string numTxt10, bool isJewel, GachaObject repeat1, GachaObject repeat10, Action ContentDataSet)
		{

			GameObject itemPanel = GameObject.Instantiate(gachaItem);
			itemPanel.gameObject.SetActive(true);
			var scroll = GetPanel("Panel").FindChild("ScrollView/Content").transform;
			itemPanel.transform.SetParent(scroll); //Scrollの子にする
			// SetParent keeps the world transform by default, which can change the local scale, so
			// the scale is reset to 1.
			itemPanel.transform.localScale = new Vector3(1.0f, 1.0f,1.0f);

			var gachaContent = itemPanel.transform.FindChild("Content/GachaImage");
			Image img = gachaContent.GetComponent<Image>();
			Texture2D tex = Resources.Load("Textures/AppealingStill") as Texture2D;
			SetImage(img, tex);

			//回すボタン設定
			Button gacha1Btn = gachaContent.transform.FindChild("Gacha1Button").GetComponent<Button>();
			// The cost kind is fixed when the panel is built, so a click uses it even if the
			// ticket count changes later.
			ConsumeType kind = isJewel ? ConsumeType.Jewel : ConsumeType.GachaTicket;
			// Buttons are bound on this clone's own components.
			gacha1Btn.onClick.AddListener(()=>
			{OnClickGacha1Button(repeat1, kind, numTxt1);});
			Text num1Text = gachaContent.transform.FindChild("Gacha1Button/NumText").GetComponent<Text>();
			num1Text.text = numTxt1;
			Text num2Text = gachaContent.transform.FindChild("Gacha2Button/NumText").GetComponent<Text>();
			num2Text.text = numTxt10;

			//ガチャ説明文
			Text text = itemPanel.transform.FindChild("Content/GachaImage/GuideText").GetComponent<Text>();
			text.text = txt;
			//コンテンツボタン設定
			gachaContent.transform.FindChild("ContentButton").GetComponent<Button>().onClick.AddListener(()=>ContentDataSet());
		}

		/// <summary>
		/// Posts a Draw request with the gacha id and consume type. The ticket is null for jewels
		/// and taken from the consume list for tickets. The response is handled in a callback that
		/// logs any exception and then walks the rewards.
		/// </summary>
		void OnClickGacha1Button(GachaObject item, ConsumeType kind, string numTxt)
		{
			Util.Future<Belririx.Api.Net.Gacha.Draw.Response> drawFuture;
			GachaTicket ticket = null;

			if(kind == ConsumeType.Jewel)
			{
				drawFuture = Belririx.Api.Net.Gacha.Draw.Post(new Belririx.Api.Net.Gacha.Draw.Request(item.GachaId, ConsumeType.Jewel, null));
				drawFuture.SetCallback((Util.Future<Belririx.Api.Net.Gacha.Draw.Response> future) => 
				{ 
					if(future.HasException) 
					{ 
						Debug.Log(future.Exception); 
					} 

					var result = future.Result;
					foreach(var r in result.Rewards)
					{
						Debug.Log("★★★★★★");
					}
				});
			}
			else
			{
				// Takes the ticket of the ticket consume entry in the list.
				foreach(var data in item.ConsumeDataList.ToList())
				{
					// When several entries are tickets, the loop keeps the last one.
					if(data.ConsumeType == ConsumeType.GachaTicket)
						ticket = data.GachaTicket;
				}
				drawFuture = Belririx.Api.Net.Gacha.Draw.Post(new Belririx.Api.Net.Gacha.Draw.Request(item.GachaId, ConsumeType.GachaTicket, ticket));
				drawFuture.SetCallback((Util.Future<Belririx.Api.Net.Gacha.Draw.Response> future) => 
				{ 
					if(future.HasException) 
					{ 
						Debug.Log(future.Exception); 
					} 

					var result = future.Result;
					foreach(var r in result.Rewards)
					{
						Debug.Log("★★★★★★");
					}
				});
			}
			// The future is started as a coroutine on this component only after its callback has
			// been attached.
			StartCoroutine(drawFuture.GetEnumerator());
		}

		void OnClickClanGacha()
		{
			clanGachaWindow = gameObject.AddComponent<ClanGachaWindow>();
			StartWait("ClanGachaWindow(Clone)", ()=>
			{
			});
		}

		void OnClickPointGacha()
		{
			pointGachaWindow = gameObject.AddComponent<PointGachaWindow>();
			StartWait("PointGachaWindow(Clone)", ()=>
			{
			});
		}

		void OnClickArmGacha()
		{
			armGachaWindow = gameObject.AddComponent<ArmGachaWindow>();
			StartWait("ArmGachaWindow(Clone)", ()=>
			{
				// As on the episode button of the arm window, the new window gets a callback that
				// forwards to onClose, and this window then closes.
				armGachaWindow.Make(()=>
				{
					OnClose();
				});
				Close();
			});
		}

		void OnClickShop()
		{
			shopWindow = gameObject.AddComponent<ShopWindow>();
			StartWait("ShopWindow(Clone)", ()=>
			{
			});
		}
		
		Util.Waiter waiter = new Util.Waiter();
		void StartWait(string objectName, Action endFunc)
		{
			// The condition is re-checked by the waiter on each OnUpdate until an active object
			// with this name exists.
			Func<bool> waitFunc = () => {
				if(GameObject.Find(objectName) != null)
				{
					return true;
				}
				return false;
			};
			
			waiter.StartWait(waitFunc, endFunc);
		}

		void OnClose()
		{
			onClose();
		}

		void OnClickMenu()
		{
			// onClose has no null check, so Make must have run first.
			Close();
			onClose();
		}
	}
}
