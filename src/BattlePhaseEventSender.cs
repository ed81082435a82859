/*
 * Receives Unity animation events on animated objects and forwards them to the
 * BattlePhaseProduction found among its parents at Start. The voice index is remapped, and shout
 * events are accepted but do nothing.
 */
using UnityEngine;

public class BattlePhaseEventSender : MonoBehaviour {

	BattlePhaseProduction production;
	// Use this for initialization
	void Start () {
		this.production = this.GetComponentInParent<BattlePhaseProduction>();
	}
	
	public void TrinaryAttack() {
		this.production.TrinaryAttack();
	}

	public void EnemyAttack() {
		this.production.EnemyAttack();
	}

	public void TrinaryDamage() {
		this.production.TrinaryDamage();
	}

	public void EnemySerif() {
		this.production.EnemySerif();
	}

	public void TrinaryAttackVoice(int index) {
		// Animation index 2 is dropped, and 3, 4 and 5 map to voices 2, 3 and 4.
		switch (index) {
		case 1:
			this.production.TrinaryAttackVoice1();
			break;
		case 2:
			break;
		case 3:
			this.production.TrinaryAttackVoice2();
			break;
		case 4:
			this.production.TrinaryAttackVoice3();
			break;
		case 5:
			this.production.TrinaryAttackVoice4();
			break;
		}
	}

	public void TrinaryAttackShout(int index) {
		switch (index) {
		case 1:
			break;
		case 2:
			break;
		case 3:
			break;
		case 4:
			break;
		case 5:
			break;
		}
	}
}
