/*
 * Uses the base ProductionControll timeline unchanged, with no behaviour of its own.
 */
using UnityEngine;

public class StartPhaseProduction : ProductionControll {
}
