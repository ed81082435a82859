/*
 * Picks the Win, Lose or Default sequence list for the result and plays it through the base timer.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResultPhaseProduction : ProductionControll {
	public enum Result {
		Win,
		Lose,
		Default,
	}
	public List<Sequence> Win;
	public List<Sequence> Lose;
	public List<Sequence> Default;

	public void SetSequences(Result result) {
		// SetSequences must run before enabling, because the base OnEnable plays Sequences[0] at
		// once.
		switch (result) {
		case Result.Win:
			this.Sequences = this.Win;
			break;
		case Result.Lose:
			this.Sequences = this.Lose;
			break;
		case Result.Default:
			this.Sequences = this.Default;
			break;
		}
	}

	public override void OnEnable() {
		base.OnEnable();
	}
}
