/*
 * Plays one battle turn's 3D presentation through the BattlePhaseProduction on the same
 * GameObject. After AttachTrinary supplies a character, the first Update swaps that character's
 * Animator and per-character controllers into the production. TrinaryAttack queues attack records.
 * StartBattleAnimation turns the chain flags and queued attacks into an ordered list of sequence
 * names and starts playback. Animation events then come back by name and drive sounds, damage
 * numbers, enemy callbacks and cut-ins. The attack records and the counters attackEffectSequence,
 * trinaryAttackSeSequence and trinaryDamageCount are shared between the queueing side and the
 * event handler, and the counters are reset at each StartBattleAnimation.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using Entity;
using belririx;
using Belririx;
using Belririx.Masterdata.Clan;
using Belririx.Masterdata.Battle;

public class Battle3D : MonoBehaviour {
	public enum TriggerType {
		Default,
		TrinaryAttack,
		EnemyAttack,
		TrinaryDamage,
		EnemyDamage,
	}

	/// <summary>
	/// One queued attack: its damage, clan, critical flag and drop value, plus a callback that
	/// EnemyDamage invokes when this attack's hit is shown.
	/// </summary>
	private class TrinaryAttackData {
		public System.Action callback;
		public Clan clan;
		public int damage;
		public bool critical;
		public int dropenergy;
	}

	public Transform BackGround;
	public Transform Curan;
	public SpriteRenderer CuranSprite;
	public SpriteRenderer CuranSpriteBack;
	public Transform Character;
	public Camera DefaultCamera;
	public Camera BackgroundCamera;
	public Camera CuranCamera;

	public DamageText DamageText;
	public SkillEffect EnemySkillEffect;

	public RuntimeAnimatorController[] CuranPositionAnimators;
	public RuntimeAnimatorController[] CharacterPositionAnimators;
	public RuntimeAnimatorController[] CharacterCameras;

	public System.Action<Clan, string> ShowSerif;
	public System.Action<Clan, string> SpeakVoice;

	private BattleCharacter battleCharacter;
	/// <summary>
	/// Counts TrinaryAttack calls and wraps to 0 after the fourth call, so the next call starts a
	/// fresh list.
	/// </summary>
	private int trinaryAttackSequence = 0;
	private string cid;
	private bool attacked = false;
	/// <summary>
	/// Read in order by EnemyDamage through attackEffectSequence, and by index in the cut-in code,
	/// so its order must match the Attack1, Attack2 and later sequence names.
	/// </summary>
	private List<TrinaryAttackData> trinaryAttackData = new List<TrinaryAttackData>();
	/// <summary>
	/// Enemy callbacks stored by EnemyAttack and called later from the animation-event handler, not
	/// when they are stored.
	/// </summary>
	private System.Action<System.Action<int>> enemyAttack;
	private System.Func<int, IEnumerator> enemyEffect;
	private System.Func<System.Func<Skill, IEnumerator>, System.Action, IEnumerator> enemySerif;
	private ChainEffect.ParamType chainType;
	private int attackEffectSequence = 0;
	private int trinaryDamage = 0;
	private int trinaryDamageCount = 0;

	/// <summary>
	/// One flag per queued attack, rebuilt in StartBattleAnimation; a flag is cleared once its
	/// cut-in starts, so each cut-in plays only once.
	/// </summary>
	private bool[] hasCutin;//カットインできるかどうか
	public bool alwaysCutin;

	private int trinaryAttackSeSequence = 0;

	void Start () {
	
	}
	
	void Update () {
		// The attacked flag is not reset anywhere here, so the setup runs once per component, on
		// the first frame after a character is attached.
		if(this.battleCharacter != null && this.attacked == false) {
			this.attackTrinary();
			this.attacked = true;
		}
	}

	/// <summary>
	/// アニメーションの画面への取り付け
	/// </summary>
	/// <param name="character">Character.</param>
	/// <param name="cid">Cid.</param>
	public void AttachTrinary(BattleCharacter character, string cid) {
		this.battleCharacter = character;
		this.cid = cid;
	}

	/// <summary>
	/// 三本攻撃の再生準備
	/// </summary>
	private void attackTrinary() {
		var production = gameObject.GetComponent<BattlePhaseProduction>();
		// プロダクションの中身のゲームオブジェクトのトランスフォームをメニューで選ばれた
		// クランやサイネリアに変更する			
		production.Sequences.ForEach(
			seq => {
				// Each sequence's first Animator is replaced with the attached character's
				// Animator, so authored triggers drive that character; sequences with no Animators
				// are left alone.
				if(seq.Animators.Count > 0) {
					//Animatorは、サイネリア本体の物を入れる(例えば由の下フォルダにある)
					seq.Animators[0] = this.battleCharacter.GetAnimator ();
				}
			}
		);


		// This index selects from all three controller arrays, so each array needs an entry for
		// every index that NameUtil.CidToIndex can return.
		var ind = NameUtil.CidToIndex(this.cid);

		// プロダクションが使用する背景画像なども、登場アニメーションが読み込まれた時点で
		// 正しい状態になるようにしておく
		// アニメーションで必要な要素のためだけに配置している
		this.Curan.GetComponent<Animator>().runtimeAnimatorController = this.CuranPositionAnimators[ind];
		this.Character.GetComponent<Animator>().runtimeAnimatorController = this.CharacterPositionAnimators[ind];
		// This needs a child named "Cameras" with an Animator.
		gameObject.transform.FindChild("Cameras").GetComponent<Animator>().runtimeAnimatorController = this.CharacterCameras[ind];

		this.trinaryAttackSequence = 0;
		this.trinaryAttackData.Clear();
	}

	public void TrinaryAttack(int damage, Clan clan, bool critical,int drop, System.Action cb) {
		// A zero sequence means the previous batch wrapped or was reset by a non-attack motion.
		// Example: calls one to four leave the sequence at 1, 2, 3 and then 0, so a fifth call
		// clears the list and holds one record.
		if(this.trinaryAttackSequence == 0) {
			this.trinaryAttackData.Clear();
		}
		this.trinaryAttackData.Add(new TrinaryAttackData(){ callback = cb, clan = clan, damage = damage, critical = critical, dropenergy = drop});
		this.SetMotion(TriggerType.TrinaryAttack);
	}

	/// <summary>
	/// The callbacks are only stored here; they run when the production raises the EnemyAttack and
	/// EnemySerif events during StartBattleAnimation.
	/// </summary>
	public IEnumerator EnemyAttack(System.Action<System.Action<int>> attack, System.Func<int, IEnumerator> effect, System.Func<System.Func<Skill, IEnumerator>, System.Action, IEnumerator> serif) {
		this.enemyAttack = attack;
		this.enemyEffect = effect;
		this.enemySerif = serif;
		yield return this.StartBattleAnimation();
	}


	/// <summary>
	/// 指定モーションの再生
	/// </summary>
	public void SetMotion(TriggerType trigger = TriggerType.Default) {
		string trig = string.Empty;
		// Only the attack counter changes here; any other trigger resets it to 0, and that makes
		// the next TrinaryAttack clear the queued records.
		if(trigger == TriggerType.TrinaryAttack) {
			this.trinaryAttackSequence++;
			if(this.trinaryAttackSequence == 4) {
				this.trinaryAttackSequence = 0;
			}
		} else {
			this.trinaryAttackSequence= 0;
			trig = trigger.ToString();
		}

	}

	public void Next() {
	}

	public void SetChainType(ChainEffect.ParamType chainType) {
		this.chainType = chainType;
	}

	/// <summary>
	/// プロダクションの指定シーケンスをスキップして強制的に再生するコルーチン
	/// 
	/// </summary>
	/// <returns>The animation.</returns>
	public IEnumerator ImmidiateAnimation(string[] keyList) {
		// With a no-op here, an EnemyAttack event reaching the handler that StartBattleAnimation
		// installed does not run a stale enemy callback.
		this.enemyAttack = a => {};

		var bpp = gameObject.GetComponent<BattlePhaseProduction>();
		// OnEnableToPlay is turned off so that activating the object does not start the base
		// timeline; playback runs only through Play and the name list.
		bpp.OnEnableToPlay = false;
		bpp.gameObject.SetActive(true);
		bpp.SequenceNameList.Clear();
		foreach (var item in keyList) {
			bpp.SequenceNameList.Add(item);
		}
	
		bpp.Play();

		while(bpp.IsPlay()) {
			yield return null;
		}
	}

	public IEnumerator StartBattleAnimation() {
		var bpp = gameObject.GetComponent<BattlePhaseProduction>();
		bpp.OnEnableToPlay = false;
		bpp.gameObject.SetActive(true);
		bpp.SequenceNameList.Clear();

		// チェインの追加シーケンスをリストに登録する
		if((this.chainType & ChainEffect.ParamType.Attack) != 0) {
			bpp.SequenceNameList.Add("StanceChainAttack");
		}
		if((this.chainType & ChainEffect.ParamType.Energy) != 0) {
			bpp.SequenceNameList.Add("StanceChainEnergy");
		}

		// プロダクションに攻撃演出のシーケンスを登録する
		var ehp = BattleLogic3.Instance.EnemyHp;
		this.hasCutin = new bool[this.trinaryAttackData.Count()];
		for(var i = 0; i < this.trinaryAttackData.Count(); i++) {
			Clan clan = this.trinaryAttackData[i].clan;
			if(this.trinaryAttackData[i].critical) {
				this.hasCutin[i] = this.IsFlavorText(clan);
				if(this.hasCutin[i]) {	
					bpp.SequenceNameList.Add(string.Format("PreAttack{0}", i + 1));
				}
			} else {
				this.hasCutin[i] = false;
			}
			bpp.SequenceNameList.Add(string.Format("Attack{0}",  i + 1));
			ehp -= this.trinaryAttackData[i].damage;
		}

		// In no-damage mode the enemy is treated as alive, so the EnemyAttack and TrinaryDamage
		// sequences are still queued.
		if(BattleLogic3.Instance.IsEnemyNoDamageMode() && ehp <= 0) {
			ehp = 1;
		}

		yield return null;

		if(ehp > 0) {
			bpp.SequenceNameList.Add(TriggerType.EnemyAttack.ToString());
			bpp.SequenceNameList.Add(TriggerType.TrinaryDamage.ToString());
		}

		// trinaryDamage is set only by the EnemyAttack callback, so this compares against the
		// value left from an earlier enemy attack, or against 0.
		if(BattleLogic3.Instance.BattleTrinaryHp > this.trinaryDamage) {
			bpp.SequenceNameList.Add("Default");
		}

		// プロダクションのシーケンスが終了するか飛び出したか
		var done = false;
		// The counters are reset before Play because the event handler indexes the attack data and
		// builds sound tags from them.
		this.attackEffectSequence = 0;
		this.trinaryAttackSeSequence = 0;
		// 三体攻撃ダメージ数の初期化
		this.trinaryDamageCount = 0;

		// アニメーション終了処理イベント
		bpp.OnPlayEnd = trigger => {
		};

		// アニメーション内のイベントを受け取るイベント
		bpp.OnAnimationEvent = (method, value) => {
			Debug.Log(string.Format("AnimationEvent({0},{1})",method, value));

			//メソッド毎の処理
			switch (method) {
			case "Attack":
				{
					var scene =  BaseScene.GetBaseScene() as Battle3SceneBehaviour;
					scene.PlayVoiceSysChr("sys_attack", cid, 3);
					this.TrinaryAttack();
					break;
				}
			case "EnemyDamage":
				{
					this.EnemyDamage();
					// By this point the Attack event of the same production call has already
					// raised trinaryAttackSeSequence, so equality means the last queued attack has
					// landed on an enemy at zero HP. The wait loop can then end without running
					// enemy sequences.
					if(ehp <= 0 && trinaryAttackSeSequence == trinaryAttackData.Count()) {
						done = true;
					}
					break;
				}
			case "EnemyAttack":
				{
					this.playSeTag("btlact_enemy_phase");
					// プロダクションの中からこのメソッドを呼ばれたら、
					// 内部に保存されているコールバックメソッドを取り出して
					// 敵攻撃カットインを再生する（EnemyPhase()を参照して確認すると良い）
					this.enemyAttack(
						damage => {
							this.trinaryDamage = damage;
							StartCoroutine(this.enemyEffect(damage));
						}
					);
					break;
				}
			case "EnemySerif":
				{
					// 一時処理を止めるためにプロダクションを停止する
					bpp.Stop();
					// プロダクションの中からこのメソッドを呼ばれたら、
					// 内部に保存されているコールバックメソッドを取り出して
					// 敵スキルセリフを再生する（なおこの名称は不適切）
					StartCoroutine(this.enemySerif(
						skill => {
							return this.EnemySkillEffect.EnemySkill(skill);
						}, () => {
							bpp.Continue();
						}
					));
					break;
				}
			case "TrinaryDamage":
				{
					StartCoroutine(TrinaryDamage(() => {
						done = true;
					}));
					// done is set at once, so the wait loop ends without waiting for the damage
					// coroutine to finish.
					done = true;
					break;
				}
			case "TrainaryAttackShout":
				{
					break;
				}
			case "Voice":
				{
					Debug.Log("Voice" + value);
					// Voice values are 1-based attack numbers; value 1 refers to hasCutin[0].
					if(hasCutin[value - 1]) {
						hasCutin[value - 1] = false;
						StartCoroutine(CutinSerifAndVoice(value - 1));
					}
					break;
				}
			default:
				{
					// 不正なメソッドはコンパイルが通るけど
					// 実行は出来ないので、基本的に何も処理しない
					break;
				}
			}

		};

		// プロダクションを再生開始意思を伝える
		bpp.Play();
		// The 30-second limit ends the wait even if no event sets done.
		var duration = 30.0f;
		while (duration > 0) {
			duration -= Time.deltaTime;
			if(done) {
				break;
			}
			yield return null;
		}
	}

	private void playSeTag(string setag) {
		var bs = BaseScene.GetBaseScene();
		bs.PlaySeTag(setag);
	}

	private IEnumerator TrinaryDamage(System.Action act) {
		// Only the first TrinaryDamage event after each StartBattleAnimation plays the sound, the
		// voice and the damage number; later ones only run the callback.
		if(this.trinaryDamageCount == 0) {
			//打撃音
			{
				var setag = "btlact_enemy_atk0{0}";
				this.playSeTag(string.Format(setag, ++this.trinaryDamageCount));
			}

			//ボイス
			{
				var scene = BaseScene.GetBaseScene() as Battle3SceneBehaviour;
				// The integer percentage of HP remaining selects the voice. Example: 50 of 120 HP
				// gives 5000 / 120 = 41, which plays sys_damage_02; 67 and above plays
				// sys_damage_01, and below 34 plays sys_damage_03.
				var dmgp = BattleLogic3.Instance.BattleTrinaryHp * 100 / BattleLogic3.Instance.BattleTrinaryHpMax;
				if(dmgp >= 67) {
					scene.PlayVoiceSysChr("sys_damage_01", cid, 1);
				} else if(dmgp >= 34) {
					scene.PlayVoiceSysChr("sys_damage_02", cid, 1);
				} else {
					scene.PlayVoiceSysChr("sys_damage_03", cid, 1);
				}
			}

			yield return this.DamageText.ShowTrinaryDamage(this.trinaryDamage, false, this.trinaryDamageCount);
		}
		act();
	}

	private void TrinaryAttack() {
		var setag = "btlact_{0}_atk0{1}";

		var bs = BaseScene.GetBaseScene();
		// The tag number increments on every Attack event, so the third event plays
		// btlact_{cid}_atk03.
		bs.PlaySeTag(string.Format(setag, cid, ++this.trinaryAttackSeSequence));
	}

	private void EnemyDamage() {
		// At most four attacks are shown per playback; events past the fourth are ignored, which
		// also stops reads beyond the queued records.
		if(this.attackEffectSequence >= 4) {
			return;
		}
		var atk = this.trinaryAttackData[this.attackEffectSequence];
		this.trinaryAttackData[this.attackEffectSequence].callback();
		StartCoroutine(this.ShowDamage(atk.damage, atk.critical, BattleLogic3.Instance.EnemyEmotion, atk.clan));
		this.attackEffectSequence++;
	}

	//ダメージ表示
	public IEnumerator ShowDamage(int damage, bool critical, EmotionType enemyEmotion, Clan clan) {
		// 敵の感情と技の属性から属性補正率を計算する
		float dmgscale = BattleLogic3.AttributeCorrectionRatio(ClanData.GetEmotion(clan), enemyEmotion);

		var scene = BaseScene.GetBaseScene();

		if(critical) {
			//おっと クリティカル
			scene.PlaySeTag("btlui_cretical");
		}
			
		// 敵のダメージセリフを介さないので、専用ダメージメソッドからダメージを表す画像の
		// アニメーションを開始させて終了するまで待つ
		yield return this.DamageText.Show(damage, critical, dmgscale == 0 ? DamageText.DamageAdvantage.NormalAttack :
			(dmgscale < 0 ? DamageText.DamageAdvantage.RegistedAttack : DamageText.DamageAdvantage.WeakdAttack));
	}

	/// <summary>
	/// 敵が回復する場合のダメージ表示
	/// </summary>
	/// <returns>The heal.</returns>
	/// <param name="heal">Heal.</param>
	public IEnumerator ShowHeal(int heal){
		yield return this.DamageText.Show(heal, false, DamageText.DamageAdvantage.Heal);
	}

	private string[] GetCutinFlavoerText(Clan clan) {
		// The character is looked up from CurrentTrinaryIndex, not from the cid field.
		string cid = NameUtil.GetCids()[BattleLogic3.Instance.CurrentTrinaryIndex];
		var flavorText = FlavorText.Get(clan.Id).ssr_atk[cid];
		// Random.Range with integer bounds excludes the upper bound, so any entry can be picked.
		// An entry must hold exactly three strings: index 0 is shown as the line and index 2 is
		// spoken.
		var texts = flavorText[UnityEngine.Random.Range(0, flavorText.Count())];
		if(texts.Count() != 3) {
			Debug.LogError(clan.Name +"のssr_atkフレーバーテキストが異常です");
			texts = new string[]{ string.Empty, string.Empty, string.Empty };//［エラー出た時用に空文字を入れて回避］
		}

		Debug.Log(clan.Name + ":\n");
		for(int n = 0; n < texts.Length; n++) {
			Debug.Log(string.Format("msg{0}:{1}\n", n, texts[n]));
		}

		return texts;
	}

	private IEnumerator CutinSerifAndVoice(int n) {
		// The flag is cleared first so that only a Skip during this cut-in stops it; each wait is
		// followed by a check so that a skipped cut-in shows neither the text nor the voice.
		BattlePhaseProduction.ForceDestroyCoroutine = false;

		var attack = this.trinaryAttackData[n];
		// This draws its own random entry, which may differ from the one IsFlavorText checked.
		var flavor = this.GetCutinFlavoerText(attack.clan);

		yield return new WaitForSeconds(0.2f);
		if(BattlePhaseProduction.ForceDestroyCoroutine ) {
			BattlePhaseProduction.ForceDestroyCoroutine = false;
			yield break;
		}
			
		this.ShowSerif(attack.clan, flavor[0]);
		yield return new WaitForSeconds(0.1f);
		if(BattlePhaseProduction.ForceDestroyCoroutine ) {
			BattlePhaseProduction.ForceDestroyCoroutine = false;
			yield break;
		}
		this.SpeakVoice(attack.clan, flavor[2]);

		yield return new WaitForSeconds(2);
	}

	public void StartBattleFinishAnimation(ResultPhaseProduction.Result type) {
		var production = gameObject.GetComponent<ResultPhaseProduction>();
		// OnEnableToPlay and the sequence set are assigned before activation, because the base
		// OnEnable plays the first sequence as soon as the object is enabled.
		production.OnEnableToPlay = true;
		production.SetSequences(type);
		production.enabled = true;
		production.gameObject.SetActive(true);
	}

	private bool IsFlavorText(Clan clan) {
		// Returns true when the randomly chosen entry has at least one non-empty string; a
		// malformed entry, which was replaced with empty strings, gives false and so no cut-in.
		var tx = GetCutinFlavoerText(clan);
		for(int n = 0; n < tx.Length; n++) {
			if (tx[n] != string.Empty) {
				return true;
			}
		}
		return false;
	}
}
