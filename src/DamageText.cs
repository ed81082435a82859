/*
 * Renders a battle damage number as a row of sprite images and plays an Animator effect around it.
 * Initialize must run first: it loads ten digit sprites per DamageAdvantage into a static cache
 * shared by every instance, picks a comma sprite per advantage, and pre-creates the pooled digit
 * and comma Images. Each Show call runs setupTexts, which picks the side sprites, fills the pool
 * right to left through setDamageSprite and centres the row. It then runs playDamageAnimation,
 * which waits on RequestAnimationStateMachineBehaviour until the requested state ends or five
 * seconds pass. ShowFullbokkoDamage is a separate path that builds digits under PotisionExDamage.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Belririx.Masterdata.Clan;
using UnityEngine;
using UnityEngine.UI;

public class DamageText : MonoBehaviour {

	private const string DamageTextPrefabPath = "Battle/BattleClanButton/Damage/DamageText";
	private const string DamageFontDir = "Battle/BattleClanButton/Textures/";
	private const string DamageFontCriticalName = "critical";
	private const string DamageTextLayer = "DamageText";
	private string DamageFontFileName            = "damage_{0}";
	private string DamageFontFileNameHeal        = "damage_{0}_HEAL";
	private string DamageFontFileNameRegist      = "damage_{0}_resist";
	private string DamageFontFileNameWeak        = "damage_{0}_weak";
	private string DamageFontFileNameCritical           = "critical_{0}";
	private string DamageFontFileNameRegistCritical     = "critical_{0}_resist";
	private string DamageFontFileNameWeakCritical       = "critical_{0}_weak";

	public enum DamageAdvantage {
		Heal,
		EnemyAttack,
		NormalAttack,
		WeakdAttack,
		RegistedAttack,
		CriticalAttack,
		CriticalWeakdAttack,
		CriticalRegistedAttack,
	}

	public enum TextAlign {
		Center,
		Left,
		Right,
	}

	public Transform PositionEffect;
	public Transform PositionText;
	public Transform PositionCritical;
	public Transform PositionPts;

		//屠龍
	public Transform PotisionExDamage;
	private const int PreloadDamageNumObjectCount = 6; // ダメージ表示で使用するオブジェクトの事前生成数を決める定数
	public Sprite[] ExDamageNum = null;

	public Image CriticalImage = null;
	public Image PtsImage = null;

	/// <summary>
	/// Per-instance view of numsprite, keyed by advantage; each array holds the sprites for digits
	/// 0–9, indexed by digit value.
	/// </summary>
	Dictionary<DamageAdvantage, Sprite[]> damageNumFontSpriteDic; 
	/// <summary>
	/// Pool of digit and comma Images under PositionText, reused across Show calls and grown on
	/// demand; whether a slot is a comma or a digit is fixed by its index.
	/// </summary>
	List<Image> damageNumImageList;

	//カンマのスプライトを原因ごとに割り出す用の変数
	private Dictionary<DamageAdvantage, Sprite> commaSprite = new Dictionary<DamageAdvantage, Sprite>();

	public Sprite damage_attack;//通常ダメッジ
	public Sprite damage_attack_heal;//回復
	public Sprite damage_attack_resist;//耐性
	public Sprite damage_attack_weak;//弱点
	public Sprite damage_critical;//クリティカル
	public Sprite damage_effect_splash;
	public Sprite damage_pts;
	public Sprite damage_pts_enemy;
	public Sprite damage_pts_heal;
	public Sprite damage_pts_resist;
	public Sprite damage_pts_weak;
	public Sprite critical_attack;
	public Sprite critical_attack_resist;
	public Sprite critical_attack_weak;
	public Sprite critical_pts_resist;
	public Sprite critical_pts_weak;
	public Sprite critical_pts;
	/// <summary>
	/// Static, so the loaded digit sprites are shared by all DamageText instances and are kept
	/// between Initialize calls.
	/// </summary>
	static Dictionary<DamageAdvantage, Sprite[]> numsprite = new Dictionary<DamageAdvantage, Sprite[]>();
	public Sprite DamageFontComma;//通常カンマ
	public Sprite DamageFontCommaHeal;//回復
	public Sprite DamageFontCommaRegist;//耐性
	public Sprite DamageFontCommaWeak;//弱点


	//アニメーション終了検知用
	private Animator damageAnimator;
	private RequestAnimationStateMachineBehaviour animatorBehavior;

	// ダメージエフェクトの初期化処理。
	public IEnumerator Initialize() {
		damageNumFontSpriteDic = new Dictionary<DamageAdvantage, Sprite[]>();
		foreach (DamageAdvantage dmgtype in Enum.GetValues(typeof(DamageAdvantage))) {
			Sprite[] tmp = new Sprite[10];
			// Loading is skipped for any advantage already in the static cache, so only the first
			// Initialize pays the Resources.Load cost, and it yields one frame per advantage
			// loaded.
			if (numsprite.TryGetValue(dmgtype, out tmp) == false){
				numsprite[dmgtype] = new Sprite[10];

				// NormalAttack has no case of its own and keeps this default damage_{0} pattern,
				// the same one EnemyAttack selects.
				string fmttext = DamageFontFileName;
				switch (dmgtype) {
				case DamageAdvantage.Heal:
					fmttext = DamageFontFileNameHeal;
					break;
				case DamageAdvantage.EnemyAttack:
					fmttext = DamageFontFileName;
					break;
				case DamageAdvantage.RegistedAttack:
					fmttext = DamageFontFileNameRegist;
					break;
				case DamageAdvantage.WeakdAttack:
					fmttext = DamageFontFileNameWeak;
					break;
				case DamageAdvantage.CriticalAttack:
					fmttext = DamageFontFileNameCritical;
					break;
				case DamageAdvantage.CriticalRegistedAttack:
					fmttext = DamageFontFileNameRegistCritical;
					break;
				case DamageAdvantage.CriticalWeakdAttack:
					fmttext = DamageFontFileNameWeakCritical;
					break;
				default:
					break;
				}
				Sprite assetdata = new Sprite();
				for (int i = 0; i < 10; i++) {
					assetdata = Resources.Load<Sprite>(DamageFontDir + string.Format(fmttext, i));
					numsprite [dmgtype] [i] = assetdata;
				}
				yield return null;
			}
			// Every advantage ends up in damageNumFontSpriteDic, referring to the same array held
			// in the static cache.
			damageNumFontSpriteDic.Add(dmgtype, numsprite[dmgtype]);
		}

		// カンマを事前割り出し。
		commaSprite.Clear();
		// Must run before the preload loop below, because addFontObject reads commaSprite when it
		// creates a comma Image.
		foreach (DamageAdvantage dmgtype in Enum.GetValues(typeof(DamageAdvantage))) {
			switch (dmgtype) {
			case DamageAdvantage.EnemyAttack:
			case DamageAdvantage.NormalAttack:
			case DamageAdvantage.CriticalAttack:
				commaSprite.Add(dmgtype, DamageFontComma);
				break;
			case DamageAdvantage.RegistedAttack:
			case DamageAdvantage.CriticalRegistedAttack:
				commaSprite.Add(dmgtype, DamageFontCommaRegist);
				break;
			case DamageAdvantage.WeakdAttack:
			case DamageAdvantage.CriticalWeakdAttack:
				commaSprite.Add(dmgtype, DamageFontCommaWeak);
				break;
			case DamageAdvantage.Heal:
				commaSprite.Add(dmgtype, DamageFontCommaHeal);
				break;
			default:
				break;
			}
		}

		Sprite criticalSprite = null;
		Sprite asset = Resources.Load<Sprite>(DamageFontDir + string.Format(DamageFontFileName, DamageFontCriticalName));
		criticalSprite = asset;

		// This object needs an Animator whose controller carries a
		// RequestAnimationStateMachineBehaviour; playDamageAnimation uses both.
		damageAnimator = gameObject.GetComponent<Animator>();
		animatorBehavior = damageAnimator.GetBehaviour<RequestAnimationStateMachineBehaviour>();
		damageNumImageList = new List<Image>(PreloadDamageNumObjectCount);
		// Six calls produce seven Images, because the fourth call adds a comma at index 3 before
		// its digit: NUM 0–2, COMMA 3, NUM 4–6.
		for (var i = 1; i <= PreloadDamageNumObjectCount; i++) {
			// 数字とカンマで必ず足りる桁数分用意する
			addFontObject(DamageAdvantage.NormalAttack);
		}

		setCriticalTextActive(false);
		setDamageTextActive(false);
		setPositionObjectActive(false);

		// 画面最前面に表示するエフェクトを強制配置。
		setLayer(gameObject, LayerMask.NameToLayer(DamageTextLayer), true);
	}

	/// <summary>
	/// For non-enemy advantages the animation is "Normal" or "Critical"; the fixed slot 2 only
	/// matters for EnemyAttack, where it selects "Enemy2".
	/// </summary>
	public IEnumerator Show(int damage, bool isCritical, DamageAdvantage advantage) {
		setupTexts(damage, isCritical, advantage, TextAlign.Center);
		yield return playDamageAnimation(2, advantage, isCritical);
	}

	public IEnumerator Show(int damage, bool isCritical, DamageAdvantage advantage, Element clanElement, int slot) {
		setupTexts(damage, isCritical, advantage, TextAlign.Center);
		yield return playDamageAnimation(slot, advantage, isCritical);
	}

	/// <summary>
	/// Always drawn as EnemyAttack, so phase picks the Animator state Enemy{phase}; for example,
	/// phase 1 plays Enemy1.
	/// </summary>
	public IEnumerator ShowTrinaryDamage(int damage, bool isCritical, int phase) {
		setupTexts(damage, isCritical, DamageAdvantage.EnemyAttack, TextAlign.Center);
		yield return playDamageAnimation(phase, DamageAdvantage.EnemyAttack, isCritical);
	}

	// ダメージ表示用Imageのオブジェクトを生成する
	private GameObject createFontObject(string name, out Image component) {
		GameObject fontImageObject = new GameObject(name);
		component = fontImageObject.AddComponent<Image>();
		return fontImageObject;
	}

	/// <summary>
	/// Appends one digit Image, preceded by a comma Image whenever the pool's next index is 3, 7,
	/// 11 and so on. As a result, pool index i is a comma exactly when (i + 1) % 4 == 0, which
	/// matches the digitIndex test in setDamageSprite.
	/// </summary>
	private void addFontObject(DamageAdvantage dmgtype) {
		Image component;
		// 桁数計算を新旧で合わせる
		// 新方式で計算した場合の0始まりの桁位置が(damageNumImageList.Count % 4)と等しい数値になります
		if ((damageNumImageList.Count + 1) % 4 == 0) {
			var instance = createFontObject("COMMA", out component);
			instance.transform.SetParent(PositionText, false);

			// カンマを縦方向に20下げる
			Vector3 pos = instance.transform.localPosition;
			pos.y -= 20;
			instance.transform.localPosition = pos;

			// カンマの基本情報設定
			component.sprite = commaSprite[dmgtype];
			instance.GetComponent<RectTransform>().sizeDelta = new Vector2(commaSprite[dmgtype].rect.width, commaSprite[dmgtype].rect.height);
			damageNumImageList.Add(component);
		}

		var instanceNum = createFontObject("NUM", out component);
		instanceNum.transform.SetParent(PositionText, false);
		// ダメージ画像の場合もサイズ指定
		instanceNum.GetComponent<RectTransform>().sizeDelta = new Vector2(85, 145);
		damageNumImageList.Add(component);
	}

	// ダメージ表示の各Imageを表示状態を切り替える
	private void setDamageTextActive(int index, bool isActive) {
		damageNumImageList[index].gameObject.SetActive(isActive);
	}

	// ダメージ表示の各Imageをすべて表示状態を切り替える
	private void setDamageTextActive(bool isActive) {
		for (var i = 0; i < damageNumImageList.Count; i++) {
			setDamageTextActive(i, isActive);
		}
	}

	// クリティカル表示のImageを表示状態を切り替える
	private void setCriticalTextActive(bool isActive) {
		PositionCritical.gameObject.SetActive(isActive);
	}

	// 移動先位置の目印用オブジェクトを表示状態を切り替える。
	private void setPositionObjectActive(bool isActive) {
		PositionText.gameObject.SetActive(isActive);
		PositionCritical.gameObject.SetActive(isActive);
		PositionPts.gameObject.SetActive(isActive);
	}

	//フォントスプライトをセットするメイン関数
	private void setupTexts(int damage, bool isCritical, DamageAdvantage textureType, TextAlign align) {
		Color color = Color.white;
		//テクスチャー作成
		setCriticalTextActive(isCritical);
		Sprite sprite = null;
		Sprite sprite2 = null;

		//耐性弱点のタイプ分け
		switch (textureType) {
		case DamageAdvantage.RegistedAttack:
			if(isCritical){
				textureType = DamageAdvantage.CriticalRegistedAttack;
			}
			sprite2 = isCritical ? critical_attack_resist : damage_attack_resist;
			sprite = isCritical ? critical_pts_resist : damage_pts_resist;
			break;
		case DamageAdvantage.WeakdAttack:
			if(isCritical){
				textureType = DamageAdvantage.CriticalWeakdAttack;
			}
			sprite2 = isCritical ? critical_attack_weak : damage_attack_weak;
			sprite = isCritical ? critical_pts_weak : damage_pts_weak;
			break;
		case DamageAdvantage.EnemyAttack:
			sprite2 = damage_effect_splash;
			sprite = damage_pts_enemy;
			break;
		case DamageAdvantage.Heal:
			sprite2 = damage_attack_heal;
			sprite = damage_pts_heal;
			break;
		default:
			if(isCritical){
				textureType = DamageAdvantage.CriticalAttack;
			}
			sprite2 = isCritical ? critical_attack : damage_attack;
			sprite = isCritical ? critical_pts : damage_pts;
			break;
		}
		// sprite goes to PtsImage and sprite2 to CriticalImage, each sized to its sprite's rect.
		PtsImage.rectTransform.sizeDelta = new Vector2(sprite.rect.width,sprite.rect.height);
		PtsImage.sprite = sprite;
		CriticalImage.rectTransform.sizeDelta = new Vector2(sprite2.rect.width,sprite2.rect.height);
		CriticalImage.sprite = sprite2;

		var splittedDamageFontImageList = setDamageSprite(damage, textureType);
		// Every caller in this class passes TextAlign.Center.
		switch (align) {
		case TextAlign.Left:
			setLeftPosition(splittedDamageFontImageList);
			break;
		case TextAlign.Right:
			setRightPosition(splittedDamageFontImageList);
			break;
		default:
			setCenterPosition(splittedDamageFontImageList);
			break;
		}
	}

	//ダメージ画像のスプライトを保存し、直列に置いていく。

	private List<GameObject> setDamageSprite(int damage, DamageAdvantage da) {
		// 一度非表示にする
		setDamageTextActive(false);
		// ダメージ数値分のフォント画像をDamageテキスト下に配置
		// 表示するフォント画像のリスト
		var splittedDamageFontImageList = new List<GameObject>();
		var digitIndex = 0;
		var damageString = damage.ToString();
		// Walks the digits from the last one, so digitIndex 0 is the ones digit, and inserting at
		// the front leaves the returned list in reading order. For 1234567, slots 0–2 take 7, 6,
		// 5, slot 3 a comma, slots 4–6 take 4, 3, 2, slot 7 a comma and slot 8 the 1.
		for (var i = damageString.Length - 1; i >= 0; i--) {
			// 先にカンマをセットする
			// 0始まりで(digitIndex + 1) % 4ならカンマを入れる必要がある桁数になります
			if ((digitIndex + 1) % 4 == 0) {
				// When a comma position is past the end of the pool, addFontObject appends both
				// the comma and the following digit slot, so the digit check below then finds its
				// slot.
				if (digitIndex >= damageNumImageList.Count) {
					// 足りなければImageを追加する
					addFontObject(da);
				}
				// 表示リストに挿入
				splittedDamageFontImageList.Insert(0, damageNumImageList[digitIndex].gameObject);
				// カンマを設定
				damageNumImageList[digitIndex].sprite = commaSprite[da];
				// 色設定
				damageNumImageList[digitIndex].color = Color.white;
				setDamageTextActive(digitIndex++, true);
			}
			if (digitIndex >= damageNumImageList.Count) {
				// 足りなければImageを追加する
				addFontObject(da);
			}
			// 表示リストに挿入
			splittedDamageFontImageList.Insert(0, damageNumImageList[digitIndex].gameObject);
			// 数字を設定
			damageNumImageList[digitIndex].sprite = damageNumFontSpriteDic[da][damageString[i] - 48];
			// 色設定
			damageNumImageList[digitIndex].color = Color.white;
			setDamageTextActive(digitIndex++, true);
		}
		return splittedDamageFontImageList;
	}

	// ダメージをセンター指定に置く
	private void setCenterPosition(List<GameObject> fontImageList) {
		setLeftPosition(fontImageList, true);
	}

	// ダメージを右指定に置く
	private void setRightPosition(List<GameObject> fontImageList) {

	}

	// ダメージフォントを渡す際は基本Centerで渡して下さい。
	private void setLeftPosition(List<GameObject> fontImageList, bool center = false) {
		float addX = 0;
		if (center) {
			// Centring moves the start left by half the span between the first and last image,
			// using their average width. Three 85-wide digits give addX = 85 × 2 × -0.5 = -85, so
			// they sit at -85, 0 and 85 from PositionText's x.
			float width = fontImageList.Average(o => o.transform.GetComponent<RectTransform>().sizeDelta.x);
			addX = width * (fontImageList.Count - 1) * -0.5f;
		}
		float setX = PositionText.localPosition.x + addX;
		Transform fontTransform;
		Vector3 pos;
		for (int i = 0; i < fontImageList.Count; ++i) {
		    fontTransform = fontImageList[i].transform;
		    pos = fontTransform.localPosition;
			// 数値かカンマかでXをずらす
			pos.x = setX + (fontImageList[i].name == "COMMA" ? -10 : 0);
		    fontTransform.localPosition = pos;
			// An image narrower than 10 units advances by the digit width of 85 instead of its own
			// width.
			float size = fontTransform.GetComponent<RectTransform>().sizeDelta.x;
			// 数値の場合に文字数*85となるはず
			setX += size < 10 ? 85 : size;
		}
	}

	// エフェクト再生。数字のWaitは今回の課題だったので暫定で作った。
	private IEnumerator playDamageAnimation(int slot, DamageAdvantage advantage, bool isCritical) {
		// The position markers are shown for the length of the effect and hidden again afterwards.
		setPositionObjectActive(true);
		var animationName = isCritical ? "Critical" : "Normal";
		if (advantage == DamageAdvantage.EnemyAttack) {
			// Enemy attacks ignore isCritical and pick a state by slot; for example, slot 3 plays
			// "Enemy3".
			animationName = string.Format("Enemy{0}", slot);
		}
		damageAnimator.Play(animationName, 0, 0);
		// The Change request becomes Receive only when the behaviour's state is entered, so
		// IsRequestedAnimationEnd cannot report the end of a state that was playing earlier.
		animatorBehavior.SetRequest(RequestAnimationStateMachineBehaviour.StateRequest.Change);

		// エフェクトを再生し終わったら関数終了。
		float duration = 5.0f;
		// Polls once per frame; the five-second budget ends the wait if the state never reaches
		// its end, and only in that case is the warning logged.
		while (animatorBehavior.IsRequestedAnimationEnd() == false && duration > 0.0f) {
			duration -= UnityEngine.Time.deltaTime;
			yield return null;
		}
		if (duration <= 0.0f) {
			Debug.LogWarning(string.Format("playDamageAnimation({0},{1},{2}) がIsRequestedAnimationEndでタイムアウトしました", slot, advantage.ToString(), isCritical));
		}
		setPositionObjectActive(false);
		// Discard keeps later polls false until the next Change request.
		animatorBehavior.SetRequest(RequestAnimationStateMachineBehaviour.StateRequest.Discard);
	}


	// オブジェクトのレイヤーを変更。子も変更できる。
	private void setLayer(GameObject obj, int layerId, bool isSetChild = false) {
		// When isSetChild is true this recurses into every descendant, so the whole effect
		// hierarchy moves to the given layer.
		obj.layer = layerId;
		// 子も変更
		if (isSetChild) {
			foreach (Transform childTrans in obj.transform) {
				setLayer(childTrans.gameObject, layerId, isSetChild);
			}
		}
	}

	#region 屠龍日輪

	/// <summary>
	/// Builds the Ex damage digits twice, once under each of two child bases of PotisionExDamage.
	/// For five seconds it then copies each base Image's current colour onto that base's digit
	/// images every frame, so colour changes on the bases show on the digits.
	/// </summary>
	public IEnumerator ShowFullbokkoDamage(int damage)
	{
		GetComponent<Animator> ().StopPlayback ();
		string damageStr = damage.ToString();
		Transform[] scoreBase = new Transform[2]{PotisionExDamage.FindChild ("PositionDamageScore"),PotisionExDamage.FindChild ("PositionDamageScore_Emission")};
		// Both bases are passed to BaseScene.DestroyAllChildlen before the new digit images are
		// added under them.
		BaseScene.DestroyAllChildlen (scoreBase [0]);
		BaseScene.DestroyAllChildlen (scoreBase [1]);
		List<Image>[] images = new List<Image>[2]{ new List<Image>(), new List<Image>() };
		foreach (char c in damageStr) {
			// Characters outside '0'–'9' are clamped into 0–9; for example, a leading '-' gives
			// index 0.
			int tmp = Mathf.Clamp (c - '0', 0, 9);
			for (int j = 0; j < 2; j++) {
				GameObject obj = new GameObject ();
				obj.AddComponent<Image> ();
				Image img = obj.GetComponent<Image>();
				img.sprite = ExDamageNum [tmp];
				obj.transform.SetParent (scoreBase [j], false);
				images[j].Add (img);
			}
		}
		yield return null;
		// The object stays off for one frame while its scale and rotation are reset, then it is
		// turned on together with PotisionExDamage.
		gameObject.SetActive (false);
		gameObject.transform.localScale = Vector3.one;
		gameObject.transform.localRotation = Quaternion.Euler (0, 0, 0);
		yield return null;
		PotisionExDamage.gameObject.SetActive (true);
		gameObject.SetActive (true);
		Color col;
		float duration = 5;
		while(duration > 0)
		{
			for (int i = 0; i < 2; i++) {
				col = scoreBase [i].GetComponent<Image> ().color;
				images [i].ForEach (img => {
					img.color = col;
				});
			}
			duration -= Time.deltaTime;
			yield return null;
		}
		PotisionExDamage.gameObject.SetActive (false);
	}

	#endregion
}
