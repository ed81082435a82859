/// <summary>
/// Phases of Battle3SceneBehaviour's battle loop, in the order a turn passes through them: every
/// phase after Opening is a running battle.
/// </summary>
public enum BattlePhase
{
	None,
	Opening,
	AttackSelect,
	AttackSelected,
	SkillSelect,
	SkillAttack,
	ClanSkillActive,
	ClanSkillClose,
	FullBokko,
	TrinaryAttack,
	AttackEnd,
	EnemyAttack,
	EnemyDead,
	TrinaryDead,
}
