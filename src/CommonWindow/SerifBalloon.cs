/*
 * Builds a speech balloon for a character's line of dialogue and places it on screen. Create, a
 * coroutine, reuses or instantiates the balloon prefab and loads the glossary table once into the
 * static TipsData. It then highlights the first glossary word in the line and picks a traits
 * object by balloon kind. With those traits it sizes and places the text, the nameplate or time
 * label, the tail, the texture and the mesh, then calls CorrectIntoCamera. CorrectIntoCamera reads
 * the traits and the balloonWidth and balloonHeight fields that Create sets. Close destroys the
 * balloon object, so the next Create instantiates a fresh one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using LitJson;
using Belririx.Masterdata.Scenario;
using Util;
using Util.Extension;
using Entity;
using Belririx;

namespace CommonWindow
{
	/// <summary>
	/// 吹き出しクラス
	/// </summary>
	public class SerifBalloon
	{
		/// <summary>
		/// Small offset shared by the nameplate, text, time label and tooltip placement.
		/// </summary>
		const float yofs = 0.03f;
		/// <summary>
		/// Viewport region that CorrectIntoCamera clamps the balloon centre into: 5% to 95% of the
		/// width and the full height.
		/// </summary>
		static readonly Rect LIMIT = Rect.MinMaxRect(0.05f, 0f, 0.95f, 1f);

		/// <summary>
		/// Reused across Create calls; only Close clears it.
		/// </summary>
		GameObject balloonObject = null;

		/// <summary>
		/// Balloon size in GetBalloonSize units (pixels divided by 600), kept so CorrectIntoCamera
		/// can clamp and place the tail.
		/// </summary>
		float balloonWidth;
		float balloonHeight;

		/// <summary>
		/// Replaced on each Create according to the balloon kind; it is null until the first Create
		/// reaches that point, which is what IsReady tests.
		/// </summary>
		SerifBalloonTraits traits;

		/// <summary>
		/// Added to the balloon's local position at the end of CorrectIntoCamera, so a new value
		/// takes effect only on the next correction.
		/// </summary>
		Vector2 quakeOffset;


		/// <summary>
		/// 吹き出し生成済みの判定
		/// </summary>
		/// <returns>true:生成済 / false:未生成</returns>
		public bool IsReady()
		{
			return (traits != null);
		}

		/// <summary>
		/// バルーンの幅タイプを取得する
		/// </summary>
		/// <returns>The balloon width type.</returns>
		/// <param name="maxTextLength">Max text length.</param>
		private int GetBalloonWidthType(int maxTextLength)
		{
			// Buckets the longest line into three widths: 6 characters gives 8, 9 or more gives
			// 12, and zero or fewer gives 4.
			if (maxTextLength <= 4)
			{
				return 4;
			}
			else if (maxTextLength <= 8)
			{
				return 8;
			}
			return 12;
		}

		/// <summary>
		/// 種別ごとの吹き出し固有名を取得する
		/// </summary>
		/// <returns>The name.</returns>
		/// <param name="kind">一般/シンキング/ホーム/スピリチュアル</param>
		/// <param name="lineCount">Line count.</param>
		/// <param name="widthType">Width type.</param>
		private string BalloonName(BalloonKind kind, int lineCount, int widthType)
		{
			// Home and Spiritual get their own prefixes; for example, Normal with width type 8 and
			// 2 lines formats as "event_talkBalloon_8Wx2L".
			var fmtDict = new Dictionary<BalloonKind, string>
			{
				{BalloonKind.Normal, "event_talkBalloon_{0}Wx{1}L"},
				{BalloonKind.Think,  "event_thinkBalloon_{0}Wx{1}L"},
				{BalloonKind.Home,   "home_talkBalloon_{0}Wx{1}L"},
				{BalloonKind.Spiritual, "homeSpiritual_talkBalloon_{0}Wx{1}L"}
			};
			return string.Format(fmtDict.CheckedAt(kind), widthType, lineCount);
		}

		/// <summary>
		/// テクスチャ名から吹き出しテクスチャを読み込みます
		/// </summary>
		/// <returns>The balloon texture.</returns>
		/// <param name="textureName">Texture name.</param>
		private Texture2D LoadBalloonTexture(string textureName)
		{
			// The `as` cast yields null when the asset is missing or is not a texture.
			return Resources.Load(string.Format("Textures/Balloon/{0}", textureName)) as Texture2D;
		}

		/// <summary>
		/// 指定したオブジェクトにテクスチャを設定する
		/// </summary>
		/// <param name="targetObject">Target object.</param>
		/// <param name="textureName">Texture.</param>
		private Texture2D SetBalloonTexture(GameObject targetObject, string textureName)
		{
			// The loaded texture is returned so a caller can keep it, as CreateTail does for the
			// left tail texture.
			var tex = LoadBalloonTexture(textureName);
			var meshRenderer = targetObject.GetComponent <MeshRenderer> ();
			meshRenderer.material.mainTexture = tex;
			meshRenderer.material.shader = Shader.Find("Sprites/Default");
			return tex;
		}

		/// <summary>
		/// 指定したオブジェクトにテクスチャを設定を変更する
		/// </summary>
		/// <param name="targetObject">変更対象オブジェクト</param>
		/// <param name="tex">Tex.</param>
		private void ChangeBalloonTexture(GameObject targetObject, Texture2D tex)
		{
			// A null texture leaves the current one in place instead of blanking the tail.
			if (tex == null)
			{
				return;
			}
			var meshRenderer = targetObject.GetComponent<MeshRenderer>();
			// Texture and shader are reassigned only when the texture actually changes, so
			// repeated corrections do no extra work.
			if (meshRenderer.material.mainTexture != tex)
			{
				meshRenderer.material.mainTexture = tex;
				meshRenderer.material.shader = Shader.Find("Sprites/Default");
			}
		}

		/// <summary>
		/// 吹き出しのサイズを取得
		/// </summary>
		/// <returns>The balloon size.</returns>
		/// <param name="lineCount">Line count.</param>
		/// <param name="widthType">Width type.</param>
		/// <param name="param">Param.</param>
		private Vector2 GetBalloonSize(int lineCount, int widthType, BalloonParameter param)
		{
			// Sizes are pixel sizes divided by 600: a Normal balloon of width type 8 with 2 lines
			// is 275/600 ≈ 0.458 wide by 124/600 ≈ 0.207 tall. Any line count other than 1 or 2
			// gets the tallest size, and any width type other than 4 or 8 gets the widest.
			if (param.Kind == BalloonKind.Normal)
			{
				float width = (widthType == 4)? 172 :
					(widthType == 8)? 275 : 385;
				float height = (lineCount == 1)? 84 : (lineCount == 2)? 124 : 165;
				return new Vector2(width / 600, height / 600);
			}
			else if (param.Kind == BalloonKind.Think)
			{
				float width = (widthType == 4)? 192 :
					(widthType == 8)? 330 : 461;
				float height = (lineCount == 1)? 111 : (lineCount == 2)? 169 : 207;
				return new Vector2(width / 600, height / 600);
			}
			// Home and Spiritual share this last size table.
			float spWidth = (widthType == 4)? 167 : (widthType == 8)? 275 : 381;
			float spHeight = (lineCount == 1)? 107 : (lineCount == 2)? 145 : 185;
			return new Vector2(spWidth / 600, spHeight / 600);
		}

		/// <summary>
		/// Builds the clock text for wide Home and Spiritual balloons, taking the hour from the
		/// game's time slot rather than from the real hour.
		/// </summary>
		private string GetCurrentTimeText()
		{
			var now = System.DateTime.Now;
			var status = MyApplication.Instance.GetTimeSlotStatus();

			var addHourDict = new Dictionary<Timezone, int>
			{
				{Timezone.Morning,   8},
				{Timezone.Afternoon, 12},
				{Timezone.Evening,   16},
				{Timezone.Night,     20}
			};

			// ゲーム内のTimezoneの0時間を現在の時刻にセットする
			var diff = now.Hour % 3;
			// The real hour modulo 3 is added to the slot's base hour. At 14:05 in the Afternoon
			// slot, 14 % 3 = 2 gives hour 14 and "02:05 P.M."; at 10:30 in the Morning slot, 1 + 8
			// = 9 gives "09:30 A.M.". Minutes come from the real clock.
			var hour = diff + addHourDict.CheckedAt(status);
			var ampm = (hour >= 12)? "P.M." : "A.M.";
			// Hour 12 displays as 12 rather than 0.
			var displayHour = (hour % 12 == 0)? 12 : hour % 12;

			return string.Format("{0:D2}:{1:D2} {2}", displayHour, now.Minute, ampm);
		}

		/// <summary>
		///吹き出しの生成
		/// </summary>
		/// <param name="parent">親オブジェクト</param>
		/// <param name="modelObject">モデルオブジェクト</param>
		/// <param name="isScenarioScene">If set to <c>true</c> is scenario scene.</param>
		/// <param name="cid">キャラID</param>
		/// <param name="serif">吹き出し名</param>
		/// <param name="param">様々な引数</param>
		/// <param name="camDic">キャメラディクショナリー</param>
		/// <param name="balloonColorDict">吹き出し色設定用ディクショナリ</param>
		/// <param name="tooltipCb">TooltipのADVボタン押下用コールバック</param>
		public IEnumerator Create(GameObject parent, GameObject modelObject, bool isScenarioScene, string cid,
			string serif, BalloonParameter param, Dictionary<string, Camera> camDic, Dictionary<string, Color> balloonColorDict,
			System.Action<IDictionary<string,string>> tooltipCb, string nameAlias = null)
		{
			// The prefab is instantiated only once; later calls reparent and rebuild the same
			// object.
			if (balloonObject == null)
			{
				var balloon = Resources.Load("UI/SerifBalloon") as GameObject;
				balloonObject = GameObject.Instantiate(balloon) as GameObject;
			}
			balloonObject.transform.SetParent(parent.transform);
			// The balloon stays inactive while it is rebuilt and is shown again just before
			// CorrectIntoCamera.
			balloonObject.SetActive(false);
			var tooltip = balloonObject.transform.FindChild("ToolTip");
			var hasTooltip = false;
			// -----------------------------
			// Tooltip処理
			// デコード済んでなければyougoをデコードする
			if (TipsData == null)
			{
				// The loop keeps yielding frames until the download callback has parsed the table
				// and set ready.
				var ready = false;
				yield return AssetLoader.DownloadOperation<TextAsset>("BundleResources/Individual/Texts/yougo", s =>
					{
						// Parsed as word to attribute map; the inner dictionary of the matched
						// word is what the tooltip button passes to tooltipCb.
						TipsData = JsonMapper.ToObject<Dictionary<string, Dictionary<string, string>>>(s.text);
						ready = true;
					}, false, false, 10);
				while (!ready)
				{
					yield return null;
				}
			}
			// serif中にTooltip対象である言葉(タグで挟まれた言葉)が入っているか確認
			var tip = TipsData.FirstOrDefault(k => serif.Contains("[" + k.Key + "]"));
			// FirstOrDefault gives a pair with a null Key when no bracketed word is present.
			// Otherwise only the first matching entry is coloured and gets a button.
			if (!string.IsNullOrEmpty(tip.Key))
			{
				// Tooltip対象がserifにあった場合、色づけ処理
				serif = serif.Replace("[" + tip.Key + "]", string.Format("<color=red>{0}</color>", tip.Key));
				hasTooltip = true;
				// Button押下時にADVボタンを出す処理を登録
				var child = tooltip.FindChild("WordHelp/Button");
				var btn = child.GetComponent<Button>();
				// Clearing the listeners matters because the balloon object is reused; without it,
				// callbacks from earlier lines would fire too.
				btn.onClick.RemoveAllListeners();
				btn.onClick.AddListener(() =>
				{
					Debug.LogWarning("Tooltipボタンが押された!");
					tooltipCb(tip.Value);
				});

			}

			// Any kind other than Normal, Think or Home falls through to the Spiritual traits.
			if (param.Kind == BalloonKind.Normal)
			{
				traits = new TalkSerifBalloonTraits();
			}
			else if (param.Kind == BalloonKind.Think)
			{
				traits = new ThinkSerifBalloonTraits();
			}
			else if (param.Kind == BalloonKind.Home)
			{
				traits = new HomeSerifBalloonTraits();
			}
			else
			{
				traits = new SpiritualSerifBalloonTraits();
			}

			Transform textObject = balloonObject.transform.FindChild("Text");
			// The line count and the longest line drive the text, the size, the texture name and
			// the traits offsets, so these four stay consistent.
			int lineCount = serif.LineCount();
			int widthType = GetBalloonWidthType(serif.GetMaxLineLength());

			//吹き出ししゃべり部分の余白を削除
			param.LineSpacing = 0.64f;

			// Returns the renderer bounds after the text is set; SetTextPositionCenter uses them
			// to centre the text.
			Bounds textBounds = CreateText(textObject, lineCount, serif, traits.Scale(), param);
			Vector2 balloonSize = GetBalloonSize(lineCount, widthType, param);
			balloonWidth = balloonSize.x;
			balloonHeight = balloonSize.y;

			// In the traits offset, x is a fraction of the balloon width and y is absolute.
			// balloonPos starts at minus half the width, which centres the balloon on the parent
			// origin before the offset.
			Vector2 diffPos = traits.Position(lineCount, widthType);
			Vector2 balloonPos = new Vector2(-balloonSize.x / 2, 0)
				+ new Vector2(balloonWidth * diffPos.x, diffPos.y);

			// タイプにより分岐
			if (param.Kind == BalloonKind.Normal || param.Kind == BalloonKind.Think)
			{
				// ネームプレート
				CreateNameplate(cid, balloonPos, balloonSize, traits.GetNamePlateDiffPosition(lineCount, widthType),
					balloonColorDict, nameAlias);
				HideObject("TimeText");
				// Only Normal and Think balloons get a nameplate and a tail; their TimeText child
				// is hidden.
				CreateTail(traits, param.Kind, balloonPos);
			}
			else
			{
				// Home and Spiritual balloons show a name or time label instead, and hide the
				// nameplate and the tail.
				CreateTimeText(cid, balloonPos, balloonSize, balloonColorDict, widthType);
				HideNameplate();
				HideObject("Tail");
			}

			// ToolTipのポジション
			var toolTipDiffX = yofs;
			// The tooltip sits above the balloon: x at half the width plus yofs, and y at 0.41
			// above the balloon height.
			tooltip.localPosition = new Vector3(toolTipDiffX+balloonWidth / 2, 0.41f + balloonHeight, 0);
			tooltip.gameObject.SetActive(hasTooltip);

			// Text位置
			Vector2 deltaPos = new Vector2 (0, 0.02f);
			if (param.Kind == BalloonKind.Home || param.Kind == BalloonKind.Spiritual) {
				// Home and Spiritual text skips the 0.02 downward shift.
				deltaPos = new Vector2 (0, 0);
			}
			SetTextPositionCenter(textObject, traits, balloonPos - deltaPos, balloonSize, textBounds.size, lineCount);
			
			// 吹き出し
			SetBalloonTexture(balloonObject, BalloonName(param.Kind, lineCount, widthType));

			// Mesh生成
			CreateBalloonMesh(balloonObject, traits, balloonPos, 0, balloonSize);

			balloonObject.SetActive(true);
			// Moves the balloon toward the model's head and keeps it on screen.
			CorrectIntoCamera(modelObject, camDic, isScenarioScene);
		}
			
		private void HideNameplate()
		{
			HideObject("Nameplate");
		}

		/// <summary>
		/// ネームプレート生成
		/// </summary>
		/// <param name="cid">キャラID</param>
		/// <param name="balloonPos">吹き出しポジション</param>
		/// <param name="balloonSize">吹き出しサイズ</param>
		/// <param name="nameplateDiffPos">ネームプレートの位置補正</param>
		/// <param name="colorDict">Color dict.</param>
		private void CreateNameplate(string cid, Vector2 balloonPos, Vector2 balloonSize, Vector2 nameplateDiffPos,
			Dictionary<string, Color> colorDict, string nameAlias = null)
		{
			var nameplate = balloonObject.transform.FindChild("Nameplate");
			// A given nameAlias overrides the full name looked up from the character ID.
			string name = (nameAlias != null) ? NameUtil.getAliasParam(nameAlias, "key") : NameUtil.GetFullName(cid);
			Color col = colorDict.CheckedAt(cid);
			// Places the nameplate at the balloon's top-left corner, pulled in by yofs, then
			// shifted by the traits offset.
			Vector2 namePos = balloonPos + new Vector2(-yofs, balloonSize.y - yofs) + nameplateDiffPos;
			// The three-argument Color constructor sets alpha to 1, so the nameplate is opaque
			// whatever alpha the dictionary holds.
			Color backCol = new Color(col.r, col.g, col.b);
			nameplate.GetComponent<RectTransform>().position = namePos;
			nameplate.FindChild("Text").GetComponent<Text>().text = name;
			nameplate.GetComponent<Image>().color = backCol;
		}
			
		private void CreateTimeText(string cid, Vector2 balloonPos, Vector2 balloonSize,
			Dictionary<string, Color> colorDict, int widthType)
		{
			var name = string.Empty;
			// The label grows with width: type 4 shows the uppercased ID, type 8 the alphabet full
			// name, and wider types the name plus the clock text.
			if (widthType == 4)
			{
				name = cid.ToUpper ();
			}
			else if (widthType == 8)
			{
				name = NameUtil.GetAlphabetFullName (cid);
			}
			else
			{
				var ename = NameUtil.GetAlphabetFullName (cid);
				var time = GetCurrentTimeText();

				name = string.Format ("{0} - {1}", ename, time);
			}

			Transform timeText = balloonObject.transform.FindChild("TimeText");
			// Uses its own fixed font parameters rather than the caller's; only the colour comes
			// from the character.
			var param = new BalloonParameter();
			param.FontName = "Roboto-Black";
			param.FontSize = 8;
			param.LineSpacing = 0.7f;
			param.Color = colorDict.CheckedAt(cid);
			var bounds = this.CreateText(timeText, 1, name, traits.Scale(), param);
			Vector2 textPos = balloonPos + new Vector2(bounds.size.x/2+0.06f, bounds.size.y - yofs);
			// Passing bounds.size as both the balloon size and the text size makes x land at
			// balloonPos.x + 0.06. Y lands at balloonPos.y plus twice the text height.
			SetTextPositionLeft(timeText, traits, textPos, bounds.size, bounds.size, 1, 0);
		}

		private void HideObject(string objectName)
		{
			// Used for the children that vary by kind: Nameplate, TimeText and Tail.
			Transform obj = balloonObject.transform.FindChild(objectName);
			obj.gameObject.SetActive(false);
		}

		/// <summary>
		/// How tail is generated
		/// </summary>
		/// <param name="traits">トレイツ</param>
		/// <param name="kind">種別</param>
		/// <param name="balloonPos">風船の位置</param>
		private void CreateTail(SerifBalloonTraits traits, BalloonKind kind, Vector2 balloonPos)
		{
			Transform tail = balloonObject.transform.FindChild("Tail");
			
			// テクスチャ処理
			if (kind == BalloonKind.Normal)
			{
				// Normal balloons use one tail texture. Think balloons store left and right
				// textures in the traits so CorrectIntoCamera can swap them by side.
				SetBalloonTexture(tail.gameObject, "event_talkBalloon_tail");
			}
			else
			{
				var texL = SetBalloonTexture(tail.gameObject, "event_thinkBalloon_tail_L");
				var texR = LoadBalloonTexture("event_thinkBalloon_tail_R");
				traits.SetLeftTailTexture(texL);
				traits.SetRightTailTexture(texR);
			}

			// サイズ
			float balloonShadowHeight = traits.GetBalloonShadowHeight();
			float yMargin = traits.GetTailMarginY();
			var size = traits.GetTailSize();

			// The tail hangs below the balloon with its top overlapping the balloon bottom by the
			// shadow height, lowered by the margin. X is 0 here, and CorrectIntoCamera moves it
			// horizontally later.
			Vector2 pos = new Vector2(0, balloonPos.y - (size.y - balloonShadowHeight + yMargin));

			// Mesh生成
			CreateBalloonMesh(tail.gameObject, traits, pos, -0.6f, size);
		}

		/// <summary>
		/// テキストポジション設定
		/// </summary>
		/// <param name="textObject">Text object.</param>
		/// <param name="traits">Traits.</param>
		/// <param name="balloonPos">Balloon position.</param>
		/// <param name="balloonSize">Balloon size.</param>
		/// <param name="textBounds">Text bounds.</param>
		/// <param name="lineCount">Line count.</param>
		private void SetTextPositionCenter(Transform textObject, SerifBalloonTraits traits, Vector2 balloonPos,
			Vector2 balloonSize, Vector2 textBounds, int lineCount)
		{
			TextMesh text = textObject.GetComponent<TextMesh>();

			// Centres the text: x = balloonPos.x + (balloon width − text width)/2, so a 0.3-wide
			// text in a 0.458-wide balloon sits 0.079 in. It lies in front of the body at z -1.
			text.transform.localPosition = new Vector3(balloonPos.x, balloonPos.y + yofs, -1)
				+ new Vector3(((balloonSize.x/2) - (textBounds.x)/2)
				, (balloonSize.y/2) + textBounds.y/2, 0);
		}

		/// <summary>
		/// Sets the text position left.
		/// </summary>
		/// <param name="textObject">Text object.</param>
		/// <param name="traits">Traits.</param>
		/// <param name="balloonPos">Balloon position.</param>
		/// <param name="balloonSize">Balloon size.</param>
		/// <param name="textBounds">Text bounds.</param>
		/// <param name="lineCount">Line count.</param>
		/// <param name="diffPosX">Position offset</param>
		private void SetTextPositionLeft(Transform textObject, SerifBalloonTraits traits, Vector2 balloonPos,
			Vector2 balloonSize, Vector2 textBounds, int lineCount, float diffPosX)
		{
			TextMesh text = textObject.GetComponent<TextMesh>();
			// Unlike the centred version, this subtracts the full text width and then adds
			// diffPosX.
			text.transform.localPosition = new Vector3(balloonPos.x, balloonPos.y + yofs, -1)
				+ new Vector3(((balloonSize.x/2) - textBounds.x + diffPosX)
				, (balloonSize.y/2) + textBounds.y/2, 0);
		}

		/// <summary>
		/// バルーンのメッシュを作成する
		/// </summary>
		/// <param name="balloon">生成するオブジェクト</param>
		/// <param name="traits">吹き出し特徴</param>
		/// <param name="pos">オブジェクトの座標</param>
		/// <param name="zpos">Z座標</param>
		/// <param name="serifSize">サイズ</param>
		private void CreateBalloonMesh(GameObject balloon, SerifBalloonTraits traits,
			Vector2 pos, float zpos, Vector2 serifSize)
		{
			MeshFilter meshFilter = balloon.GetComponent <MeshFilter>();
			Mesh mesh = meshFilter.mesh;

			// メッシュを生成させる基盤となる辺情報の作成とメッシュの生成
			mesh.triangles = traits.GetTriangles();
			mesh.vertices = traits.GetVertices(pos, zpos, serifSize);
			mesh.uv = traits.GetUv();
			// Normals and bounds are recomputed after the geometry changes so shading and culling
			// match the new shape.
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();

			// アップデート
			meshFilter.sharedMesh = mesh;
		}

		/// <summary>
		/// カメラの範囲内に収まるように吹き出しの補正を行う。
		/// 頭部分に対して水平・垂直方向に補正を行う
		/// </summary>
		/// <param name="modelObject">Model object.</param>
		/// <param name="camDic">"カメラ　辞書".</param>
		/// <param name="isScenarioScene">シナリオシーンかどうか</param>
		public void CorrectIntoCamera(GameObject modelObject,
			Dictionary<string, Camera> camDic, bool isScenarioScene)
		{
			// Nothing to correct before Create or after Close; the method also returns when there
			// is no "cam_bc" camera.
			if (this.balloonObject == null)
				return;

			var bcCamera = camDic.CheckedAt ("cam_bc");
			if (bcCamera == null) {
				return;
			}
			// When the head bone is missing, the point used is 1.3 above the model's grandparent.
			var head = modelObject.transform.FindChild ("skeleton/Hip/Spine00/Spine01/Spine02/Neck00/Neck01/Head");

			// The head is projected to screen space by the scene camera, then mapped back through
			// the balloon camera, to carry the point between the two cameras.
			Vector3 pos = bcCamera.WorldToScreenPoint (head != null ?
				head.position :
				modelObject.transform.parent.parent.position + new Vector3 (0, 1.3f, 0));
			GameObject objectCamera = traits.GetCameraObject (isScenarioScene);
			Camera baseCamera = objectCamera.GetComponent<Camera> ();
			Vector3 target = baseCamera.ScreenToWorldPoint (pos);
			Vector3 targetViewport = baseCamera.WorldToViewportPoint (new Vector3 (target.x, target.y, -1));
			// Keeps the balloon edges inside LIMIT: a 0.458-wide balloon gets x clamped to [0.279,
			// 0.721]. A balloon wider than LIMIT is centred at 0.5. The vertical axis works the
			// same way.
			if (balloonWidth <= LIMIT.width) {
				targetViewport.x = Mathf.Clamp (targetViewport.x,
					LIMIT.xMin + balloonWidth / 2, LIMIT.xMax - balloonWidth / 2);
			}
			else {
				targetViewport.x = (LIMIT.xMin + LIMIT.xMax) / 2;
			}
			if (balloonHeight <= LIMIT.height) {
				targetViewport.y = Mathf.Clamp (targetViewport.y,
					LIMIT.yMin + balloonHeight / 2, LIMIT.yMax - balloonHeight/2);
			}
			else {
				targetViewport.y = (LIMIT.yMin + LIMIT.yMax) / 2;
			}

			// 画角調整
			balloonObject.transform.position = baseCamera.ViewportToWorldPoint (targetViewport);

			float diff = 0;
			// ワールド座標でのy方向のマックス
			float @max = 160;
			if (WatchAnimeSceneBehaviour.isFromAnime)
			{
				// 動画シーンの場合は下に固定
				@max = -200 - balloonHeight * 640;
			}
			if (balloonObject.transform.localPosition.y > @max)
			{
				diff = @max - balloonObject.transform.localPosition.y;
			}
			// The quake offset and the cap correction are applied together in local space.
			balloonObject.transform.localPosition += new Vector3 (quakeOffset.x, quakeOffset.y + diff, 0);
			{
				// 水平方向の画角補正値の計算
				var viewport = baseCamera.WorldToViewportPoint (new Vector3 (target.x, target.y, -1));
				float diffX = viewport.x - targetViewport.x;
				float diffXRevised = 0;
				// Screen aspect relative to 16:9 (0.5625 = 9/16); at 16:9, screenDiff is 1.
				float screenDiff = (float)Screen.width / (float)Screen.height / 0.5625f;
				// The tail follows the head when the head is more than 0.1 off-screen or sits well
				// inside the balloon. Otherwise it is pinned near the balloon edge on the head's
				// side. For example, with width 0.458, centre 0.5, head at 0.2 and screenDiff 1,
				// the tail goes to 0.5 − 0.229 + 0.1 = 0.371.
				if (viewport.x > 1.1f) {
					diffXRevised = viewport.x;
				} else if (viewport.x < -0.1f) {
					diffXRevised = viewport.x;
				} else if (-balloonWidth / 2 > diffX - 0.1f * screenDiff) {
					diffXRevised = targetViewport.x - balloonWidth / 2 + 0.1f * screenDiff;
				} else if (balloonWidth / 2 < diffX + 0.15f * screenDiff) {
					diffXRevised = targetViewport.x + balloonWidth / 2 - 0.15f * screenDiff;
				} else {
					diffXRevised = viewport.x;
				}
				var w = baseCamera.ViewportToWorldPoint (new Vector3 (diffXRevised, viewport.y, viewport.z));

				// 吹き出しの尻尾を吹き出し先端の位置に合わせる
				var Tail = balloonObject.transform.FindChild("Tail");
				var tailPos = Tail.position;
				// Only x changes; the tail keeps its height and depth.
				Tail.position = new Vector3(w.x, tailPos.y, tailPos.z);

				// テクスチャも変更する
				ChangeBalloonTexture(Tail.gameObject, Tail.localPosition.x < 0 ? traits.GetLeftTailTexture() : traits.GetRightTailTexture());
			}
		}
		/// <summary>
		/// テキスト生成
		/// </summary>
		/// <param name="targetTextObject">テキスト適用オブジェクト</param>
		/// <param name="lineCount">改行数</param>
		/// <param name="serif">台詞文</param>
		/// <returns>text生成データ</returns>
		private Bounds CreateText(Transform targetTextObject, int lineCount, string serif, float scale, BalloonParameter param)
		{
			TextMesh text = targetTextObject.GetComponent<TextMesh>();
			// The local scale is fixed; size comes from the font size times traits.Scale(), so
			// size 8 at scale 1.5 becomes 12.
			text.transform.localScale = new Vector3(0.04f, 0.04f, 0.04f);

			Font font = Resources.Load<Font>(string.Format("Font/{0}", param.FontName));
			if (font == null) {
				Debug.LogError(string.Format("font {0} is invalid", param.FontName));
			}
			MeshRenderer textMeshRenderer = text.GetComponent <MeshRenderer>();

			text.font = font;
			text.fontSize = (int)(param.FontSize * scale);
			text.fontStyle = FontStyle.Normal;
			text.text = serif;
			text.color = param.Color;
			text.characterSize = 0.5f;
			text.lineSpacing = param.LineSpacing;

			// The renderer needs the font's own material so the glyph texture matches the font.
			textMeshRenderer.material = font.material;

			// These are world-space renderer bounds taken after the text is assigned.
			return targetTextObject.GetComponent<MeshRenderer> ().bounds;
		}
		/// <summary>
		/// 吹き出しオブジェクトの破棄
		/// </summary>
		/// <returns>成否</returns>
		public bool Close()
		{
			// Returns false when there is nothing to destroy, such as on a second Close.
			if (balloonObject != null)
			{
				GameObject.Destroy (balloonObject);
				balloonObject = null;
				return true;
			}
			return false;
		}

		/// <summary>
		/// 吹き出し揺れ用のオフセット
		/// </summary>
		public Vector2 QuakeOffset
		{
			// A new value has no effect until the next CorrectIntoCamera.
			get { return quakeOffset; }
			set { quakeOffset = value; }
		}

        /// <summary>
        /// Static, so the glossary is downloaded once and shared by every balloon; Create fills it
        /// the first time it is null.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> TipsData = null;
	}
}
