/*
 * Supplies the scene behaviour with a coroutine that plays a full special-attack sequence. The
 * sequence plays music, animation and sound, spends energy in whole multiples of the cost, and
 * computes a percentage bonus. It then applies the damage and shows it, restores the UI, and
 * chooses the next battle phase. The scene object decides when to run it; this component only
 * registers it.
 */
using System.Collections;
using belririx;
using Belririx.Masterdata.Clan;
using UnityEngine;

namespace Belririx
{
	public class FullBokkoAttack : MonoBehaviour
	{
		public Battle3SceneBehaviour battle3;

		private void Start()
		{
			// The coroutine is handed over as a delegate, so battle3 must be assigned before Start
			// runs.
			battle3.DoFullbokkoAttack = DoFullbokkoAttack;
		}

		private IEnumerator DoFullbokkoAttack()
		{
			battle3.PlayBgm("M18_2", true);
			Animator animator = battle3.Enemy.GetComponent<Animator>();
			animator.enabled = false;
			battle3.Enemy.position = battle3.defaultEnemyPosition;
			yield return new WaitForSeconds(0.2f);
			battle3.PlaySeTag("fb_enemyAction");
			battle3.BattleUIsAllVisible(false);
			string[] cmdDefault = new string[1] { "Default" };
			string[] cmd1 = new string[1] { "Fullbokko" };
			StartCoroutine(battle3.Battle3D.ImmidiateAnimation(cmd1));
			yield return new WaitForSeconds(0.5f);
			battle3.PlayVoiceSysChr("sys_spcial_attack", MyApplication.Instance.GetCurrentTrinaryName(99), 3);
			battle3.PlaySeTag("fb_exec");
			// Integer division gives the number of whole costs held, e.g. energy 250 at cost 100
			// gives 2, so bonus becomes 250 and 200 energy is spent. Energy below the cost gives
			// 0, keeping bonus 200 and spending nothing here.
			int superrate = battle3.battleLogic.KokoroEnergy / battle3.battleLogic.Setting.FullbokkoCost;
			int bonus = 200;
			if (superrate > 1)
			{
				bonus = 250;
			}
			if (superrate > 2)
			{
				bonus = 300;
			}
			battle3.battleLogic.UseKokoroEnergy(battle3.battleLogic.Setting.FullbokkoCost * superrate);
			// Each active EffectAtk skill adds its Param as extra percentage points, and the
			// current character's Love2Level adds more below.
			battle3.battleLogic.activeSkillProc(null, SkillKind.EffectAtk, delegate(ActiveSkillData s)
			{
				bonus += s.Skill.Param;
			});
			int love2level = MyApplication.Instance.GetCharacterObjects()[battle3.battleLogic.CurrentTrinaryIndex].Love2Level;
			bonus += love2level;
			// Integer percentage, e.g. attack power 1000 with bonus 260 gives 2600 damage.
			int damage = battle3.battleLogic.TrinaryAndAllClanAttackPower() * bonus / 100;
			int clanattack = battle3.battleLogic.TrinaryAndAllClanAttackPower();
			battle3.PlaySeTag("fb_damageA");
			StartCoroutine(battle3.KizunaCutin.GetComponent<KizunaAttack>().ShowKizunaAttack((CommonWindow.ClanDeckWindow.Trinaries)battle3.battleLogic.CurrentTrinaryIndex));
			yield return new WaitForSeconds(2.5f);
			battle3.PlaySeTag("fb_damageB");
			yield return new WaitForSeconds(2.5f);
			battle3.playEnemyDamageEffect();
			battle3.PlaySeTag("fb_damage_uiA");
			// Damage is applied before the gauge refresh and the damage text so both show the new
			// HP.
			battle3.battleLogic.TakeEnemyDamage(damage, false);
			battle3.updateHpGauge();
			yield return battle3.DamageText.ShowFullbokkoDamage(damage);
			battle3.PlaySeTag("fb_damage_uiB");
			battle3.battleLogic.ClearKokoroEnergy();
			battle3.FeverBg.gameObject.SetActive(false);
			battle3.LowArea.gameObject.SetActive(true);
			yield return battle3.Battle3D.ImmidiateAnimation(cmdDefault);
			battle3.PlayBgm("Revert", true);
			// A dead enemy moves the phase to EnemyDead and starts its coroutine. Otherwise the
			// phase returns to AttackSelect only if it is still FullBokko, so a phase set
			// elsewhere meanwhile is kept.
			if (battle3.battleLogic.EnemyHp <= 0)
			{
				battle3.battlePhase = BattlePhase.EnemyDead;
				StartCoroutine(battle3.EnemyDead());
			}
			else if (battle3.battlePhase == BattlePhase.FullBokko)
			{
				battle3.battlePhase = BattlePhase.AttackSelect;
			}
			battle3.BattleUIsAllVisible(true);
			battle3.updateHpGauge();
		}
	}
}
