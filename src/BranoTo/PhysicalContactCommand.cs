/*
 * Drives the touch icon on the game screen. It shows or hides the icon, switches it between its
 * enabled and disabled look as the remaining touch count changes, and plays a floating heart with
 * a sound when a touch lands. Each frame, Update moves the heart along its tween and refreshes the
 * countdown, bar and count text, all found by hierarchy path through GameObject.Find. The count
 * lives in MyApplication; when it is zero and the countdown has run out, it is read again once
 * from the server's shop list. isShow and isEnableTch record which Animator state was last
 * triggered, so changeAnimeState can skip redundant triggers.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using Shand;

namespace BranoTo
{
	public class PhysicalContactCommand : MonoBehaviour
	{
		/// <summary>
		/// Tween of the heart image's position; non-null only while a heart is floating, which also
		/// keeps a new heart from starting.
		/// </summary>
		EasingVector3 feelingAnimation;

		//触れるマークがタップできる状態フラグ
		public bool isPhysicalContact { get; set; }

		//表示状態フラグ
		private bool isShow;
		//タップ可能状態フラグ
		private bool isEnableTch = true;
		//カウントが0になった時に一度だけサーバーから所持数を読み直すフラグ
		private bool isCountUpdateOnce = true;

		//シーン毎のコンポーネント取得
		public T GetSceneBehaviour<T>()
		{
			// Looks up the object named SceneBehaviour on every call and returns its component of
			// type T.
			return GameObject.Find("SceneBehaviour").GetComponent<T>();
		}

		/// <summary>
		/// 効果音を演奏する
		/// </summary>
		public void PlaySeTag(string tagname)
		{	
            GetSceneBehaviour<BaseScene>().PlaySeTag(tagname);
		}

		//おさわり残り時間やカウント表示
		public void Update()
		{
			if(feelingAnimation != null) {
				// UpdateValue advances the tween and returns the new position; the finish event
				// set in DrawFeelingAnimation clears the field after 1.2 seconds.
				GameObject.Find("FeelingAnimationCanvas/FeelingUpImage").transform.position = feelingAnimation.UpdateValue(Time.deltaTime);
			}
			// Runs every frame, so the countdown text and bar follow the clock.
			SetPhysicalContactRemainingTime();
		}

		/// <summary>
		/// おさわり回復までの残り時間と可能回数を表示する
		/// </summary>
		private void SetPhysicalContactRemainingTime()
		{
			GameObject  disable = GameObject.Find ("IconCanvas/IconRoot/PhysicalContactImage/Disable");
			GameObject  enable = GameObject.Find ("IconCanvas/IconRoot/PhysicalContactImage/Enable");

			// Scenes without the icon hierarchy skip all work here.
			if (disable == null) {
				return;
			}

			if (MyApplication.Instance.GetPhysicalContactCount () == 0)
			{
				changeAnimeState ("Exchange", false);
				// Whole seconds left until physicalCountRemain; the value goes negative once that
				// time has passed.
				int remainSeconds = (int)(MyApplication.Instance.physicalCountRemain - DateTime.Now).TotalSeconds;
				// The countdown text is visible only while the value is zero or positive.
				disable.transform.Find ("Text").gameObject.SetActive (remainSeconds >= 0);

				// At or past the deadline the count is refreshed through getTouchCount, which
				// queries the server only once until a positive countdown sets isCountUpdateOnce
				// again.
				if (remainSeconds <= 0)
				{
					getTouchCount ();
				}
				else
				{
					isCountUpdateOnce = true;
					// Minutes and seconds with two digits each: 125 seconds gives "02:05".
					disable.transform.Find ("Text").GetComponent<Text> ().text = string.Format ("{0:D2}:{1:D2}", remainSeconds / 60, remainSeconds % 60);
					RectTransform bar = disable.transform.Find ("Bar").GetComponent<RectTransform> ();
					// The bar fills as time runs down: 1800 seconds left gives an x scale of 0,
					// 900 gives 0.5 and 0 gives 1.
					float rate = remainSeconds / 1800f;
					bar.localScale = new Vector3 (1f - rate, bar.localScale.y, bar.localScale.z);
				}

				// Text and bar follow the icon image's alpha, so they stay hidden while the icon
				// is faded below half opacity.
				if (disable.GetComponent<Image> ().color.a < 0.5f)
				{
					disable.transform.Find ("Text").gameObject.SetActive (false);
					disable.transform.Find ("Bar").gameObject.SetActive (false);
				}
				else
				{
					disable.transform.Find ("Text").gameObject.SetActive (true);
					disable.transform.Find ("Bar").gameObject.SetActive (true);
				}
			}
			else
			{
				// A non-zero count asks for the enabled look; changeAnimeState ignores the request
				// unless the icon is shown and currently disabled.
				changeAnimeState ("Exchange", true);
				if (enable.GetComponent<Image> ().color.a < 0.5f)
				{
					enable.transform.Find ("Text").gameObject.SetActive (false);
				}
				else
				{
					enable.transform.Find ("Text").gameObject.SetActive (true);
				}
				SetPhysicalContactCountImage ();
			}
		}

		//触れるマークを表示状態にする
		public void PhysicalContactAnimation(bool isPhysicalContact)
		{
			// ゲームシーンじゃない場合は処理スキップ
			if (GameObject.Find ("IconCanvas/IconRoot/PhysicalContactImage") == null) {
				return;
			}

			Debug.Log("#physicalContact: " + isPhysicalContact);

			GameObject obj = GameObject.Find ("IconCanvas/IconRoot/PhysicalContactImage");
			GameObject  disable = GameObject.Find ("IconCanvas/IconRoot/PhysicalContactImage/Disable");
			GameObject  enable = GameObject.Find ("IconCanvas/IconRoot/PhysicalContactImage/Enable");

			// The branch reads the property set through SetPhysicalContactStatus; the parameter is
			// only logged above.
			if (this.isPhysicalContact) {
				//触れるマークが未表示状態の時だけ処理する
				if (isShow == false) {
					//表示時にカウントが0だったら無効アイコンを表示する
					isEnableTch = (MyApplication.Instance.GetPhysicalContactCount () == 0) ? false : true;
					// isEnableTch is chosen before Show, so the Show trigger goes to the matching
					// icon, the disabled one when the count is 0.
					SetPhysicalContactCountImage ();
					changeAnimeState ("Show");
				}
			} else {
				if (isShow) {
					changeAnimeState ("Hide");
				}
			}
		}

		//SceneControlから触れ可能状態フラグをセット
		public void SetPhysicalContactStatus(bool status)
		{
			isPhysicalContact = status;
		}

		//ハートアイコン生成
		public void DrawFeelingAnimation(Vector3 pos)
		{

			BaseScene baseScene = GameObject.Find("SceneBehaviour").GetComponent<BaseScene>();
			// Nothing happens while a modal window is open.
			if (baseScene.HasModalWindow())
				return;
			// The heart starts 30 units to the right of the touch point and rises 70 units over
			// 1.2 seconds.
			pos.x += 30f;

			Vector3 pos2 = pos;
			pos2.y = pos.y +70;

			// While IsRetertn returns true no heart is drawn; with a zero count only the count
			// display is refreshed.
			if (IsRetertn ())
			{
				// 落下アニメしている最中は処理しない
				// おさわり可能回数部分の文字と数表記を最新に更新
				if (MyApplication.Instance.GetPhysicalContactCount () == 0) {
					SetPhysicalContactCountImage ();
				}
			}
			else
			{
				// Only one heart runs at a time; touches made while it floats start nothing.
				if (feelingAnimation == null)
				{
					//宙に浮くハートエフェクト開始
					Image up = GameObject.Find("FeelingAnimationCanvas/FeelingUpImage")
						.GetComponent<Image>();

					feelingAnimation = new EasingVector3();
					feelingAnimation.SetFinishEvent(() =>
					{
						feelingAnimation = null;
						// アニメーション終了時におさわり可能回数を更新表示しておく
						SetPhysicalContactCountImage();
					});

					// Resets the image to opaque white before the Animator trigger plays.
					up.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
					feelingAnimation.Start(EasingPattern.Linear, 1.2f, pos, pos2); // 開始位置を変更
					PlaySeTag("Nade");
					up.GetComponent<Animator>().SetTrigger("Trigger1");
				}
			}
		}

		/// <summary>
		/// おさわり可能回数部分の文字と数表記を更新する
		/// </summary>
		private void SetPhysicalContactCountImage()
		{
			int physicalContactCount = MyApplication.Instance.GetPhysicalContactCount ();

			GameObject physicalCountCanvas = GameObject.Find ("IconCanvas/IconRoot/PhysicalContactImage");

			// Non-zero count: the enabled text shows the number and is hidden while its icon is
			// below half alpha, and the disabled text and bar are hidden.
			if(physicalContactCount != 0)
			{
				physicalCountCanvas.transform.Find ("Enable/Text").GetComponent<Text> ().text = physicalContactCount.ToString();
				if (physicalCountCanvas.transform.Find ("Enable").GetComponent<Image> ().color.a < 0.5f)
				{
					physicalCountCanvas.transform.Find ("Enable/Text").gameObject.SetActive (false);
				}
				else
				{
					physicalCountCanvas.transform.Find ("Enable/Text").gameObject.SetActive (true);
				}
				physicalCountCanvas.transform.Find ("Disable/Text").gameObject.SetActive (false);
				physicalCountCanvas.transform.Find ("Disable/Bar").gameObject.SetActive (false);
			}
			else
			{
				// Zero count: the enabled text is hidden, and the disabled text and bar follow the
				// disabled icon's alpha.
				physicalCountCanvas.transform.Find ("Enable/Text").gameObject.SetActive (false);
				if (physicalCountCanvas.transform.Find ("Disable").GetComponent<Image> ().color.a < 0.5f)
				{
					physicalCountCanvas.transform.Find ("Disable/Text").gameObject.SetActive (false);
					physicalCountCanvas.transform.Find ("Disable/Bar").gameObject.SetActive (false);
				}
				else
				{
					physicalCountCanvas.transform.Find ("Disable/Text").gameObject.SetActive (true);
					physicalCountCanvas.transform.Find ("Disable/Bar").gameObject.SetActive (true);
				}
			}
		}

		/// <summary>
		/// 落下アニメーションの終了条件
		/// </summary>
		private bool IsRetertn()
		{
			GameObject physicalCountCanvas = GameObject.Find ("IconCanvas/IconRoot/PhysicalContactImage");
			GameObject  enable = GameObject.Find ("IconCanvas/IconRoot/PhysicalContactImage/Enable");

			// Returns true, which blocks a new heart, when the icon is missing or inactive, when
			// the enabled icon's Animator layer 0 is not in PhysicalDrawIdleAnimation, or when the
			// count is zero.
			if (physicalCountCanvas == null) {
				return true;
			}
			if (!physicalCountCanvas.gameObject.activeSelf) {
				return true;
			}
			if (!enable.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0).IsName ("PhysicalDrawIdleAnimation")) {
				return true;
			}
			if (MyApplication.Instance.GetPhysicalContactCount () == 0) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// サーバーからおさわり所持数を取得する
		/// </summary>
		private void getTouchCount()
		{
			//カウントが0になった時に一度だけサーバーから所持数を読み直す
			if (isCountUpdateOnce)
			{
				// Cleared before the request, so later frames at zero send no more requests; a
				// positive countdown sets it back.
				isCountUpdateOnce = false;
				const int defaultTouchCount = 10;
				// The new count starts at 10 and adds each positive GetCount of shop items whose
				// master item is in the Touch category; two such entries with 3 and 0 give 13.
				int touchCount = defaultTouchCount;
				//おさわりカウントを取得
				Debug.Log("###GOKIGEN1");

				Belririx.GameServer.Instance.RetrieveShopList (Belririx.Masterdata.Shop.ShopType.GokigenPointShop, (Belririx.Api.Net.Shop.List.Response result) =>
					{
						Debug.Log("###GOKIGEN2");
						foreach( Belririx.Api.Models.Shop.ListItemObject each in result.Items )
						{
							Debug.Log("#####LIST:" + each.Item.Name + "/" + each.GetCount);
							// Master items are matched by id to read their category; an id with no
							// master entry adds nothing.
							foreach (Belririx.Masterdata.Item.Item item in Belririx.Masterdata.Item.Item.All().Where(delegate (Belririx.Masterdata.Item.Item it){ return it.Id == each.Item.Id; }))
							{
								if (item.Category == Belririx.Masterdata.Item.Category.Touch)
								{
									Debug.Log("#####GET:" + each.Item.Name + "/" + each.GetCount);
									if (each.GetCount > 0)
									{
										touchCount += each.GetCount;
									}
								}
							}
						}

						//アプリケーションクラスにおさわり可能回数を保存
						MyApplication.Instance.SetPhysicalContactCount (touchCount);
						//おさわり可能回数部分の文字と数表記を更新する
						SetPhysicalContactCountImage();

					}, false);
			}
			else
			{
				//おさわり可能回数部分の文字と数表記を更新する
				SetPhysicalContactCountImage ();
			}
		}

		//アニメモードの切り替え
		//モード：Show、Hide、Exchange（Show切り替え）
		//isTouch:false：無効アイコン、true：有効アイコン
		private void changeAnimeState(string mode,bool isTouch = true)
		{	
			//表示（Show）の時、表示状態なら、何もしない
			if (isShow && mode == "Show" ) return;
			//非表示（Hide）の時、非表示状態なら、何もしない
			if (!isShow && mode == "Hide" ) return;
			//表示切替（Exchange）の時、表示状態でなければ、何もしない
			if (!isShow && mode == "Exchange" ) return;
			//有効アイコン表示中に、有効アイコン設定なら処理しない
			if (mode == "Exchange" &&  isTouch == true &&  isEnableTch == true) return;
		
			//無効アイコン表示中に、無効アイコン設定なら処理しない
			if (mode == "Exchange" &&  isTouch == false &&  isEnableTch == false) return;


			// Reached only when the request changes something: Show while hidden, Hide while
			// shown, or Exchange while shown toward the other icon.
			GameObject  disable = GameObject.Find ("IconCanvas/IconRoot/PhysicalContactImage/Disable");
			GameObject  enable = GameObject.Find ("IconCanvas/IconRoot/PhysicalContactImage/Enable");
			Animator anideOut = disable.GetComponent<Animator> ();
			Animator anideIn = enable.GetComponent<Animator> ();

			switch (mode)
			{
			     case "Show" :
                    {
                        // アイコン表示

                        if (isEnableTch)
                        {
                            //アイコン拡大アニメ 非表示⇒表示
                            anideIn.SetTrigger("Trigger1");
                            // Clearing the opposite trigger stops a Trigger2 left unconsumed by an
                            // earlier call from firing after this Show; Hide below does the same
                            // for Trigger1.
                            anideIn.ResetTrigger("Trigger2");
                        }
                        else
                        {
                            //アイコン拡大アニメ 非表示⇒表示
                            anideOut.SetTrigger("Trigger1");
                            anideOut.ResetTrigger("Trigger2");
                        }
                        isShow = true;
                        break;
                    }
			     case "Hide" :
                    {
                        // アイコン非表示
                        if (isEnableTch)
                        {
                            //アイコン縮小アニメ 表示⇒非表示
                            anideIn.SetTrigger("Trigger2");
                            anideIn.ResetTrigger("Trigger1");
                        }
                        else
                        {
                            //アイコン縮小アニメ 表示⇒非表示
                            anideOut.SetTrigger("Trigger2");
                            anideOut.ResetTrigger("Trigger1");
                        }
                        isShow = false;
                        break;
                    }
			     case "Exchange" :
                    {
                        // アイコン切り替え
                        if (isTouch)
                        {
                            //無効アイコン非表示
                            anideOut.SetTrigger("Trigger2");
                            //有効アイコン表示
                            anideIn.SetTrigger("Trigger1");
                        }
                        else
                        {
                            //有効アイコン非表示
                            anideIn.SetTrigger("Trigger2");
                            //無効アイコン表示
                            anideOut.SetTrigger("Trigger1");
                        }
                        // Exchange also records the new icon kind, so later Show and Hide triggers
                        // go to the icon now visible.
                        isShow = true;
                        isEnableTch = isTouch;
                        break;
                    }
			}
		}
	}
}
