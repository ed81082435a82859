namespace Belririx.Masterdata.Clan {
	/// <summary>スキル種類</summary>
	public enum SkillKind {
		/// <summary>なし</summary>
		NoSkill = 0,

		/// <summary>AT部分</summary>
		EffectAtk = 1,

		/// <summary>DE部分</summary>
		EffectDef = 2,

		/// <summary>AG部分</summary>
		EffectAgi = 3,

		/// <summary>回復(割合)</summary>
		EffextHeal = 4,

		/// <summary>回復(固定)</summary>
		Heal = 5,

		/// <summary>スキルバインド</summary>
		BindSkill = 7,

		/// <summary>クリティカル</summary>
		EffectCritical = 8,

        /// <summary>エネルギー</summary>
        EffectEnergy = 9,

        /// <summary>スタンス変更</summary>
        StanceChange = 10,

        /// <summary>スロー</summary>
        Slow = 11,

        /// <summary>ダメージアップ</summary>
        DamageUp = 12,

        /// <summary>先攻攻撃</summary>
        FirstAttack = 13,
        
        /// <summary>ふるぼっこ</summary>
        FullbokkoDamage = 14,

        /// <summary>続けて攻撃</summary>
        DoubleAttack = 15,

        /// <summary>デバフ</summary>
        Debuff = 16,

        /// <summary>優先的に敵を攻撃</summary>
        DirectAttack = 17,

        /// <summary>ダメージカット</summary>
        DamageReduction = 18,

        /// <summary>キモチポイント増加</summary>
        EffectEventPoint = 19,

        /// <summary>AT部分ダウン</summary>
        EffectAtkDown = 20,

        /// <summary>DE部分ダウン</summary>
        EffectDefDown = 21,

        /// <summary>AG部分ダウン</summary>
        EffectAgiDown = 22,

        /// <summary>回復(割合)ダウン</summary>
        EffextHealDown = 23,

        /// <summary>呪い封印解除</summary>
        SealCuran = 24,

        /// <summary>呪い封印防止</summary>
        PreventSealCuran = 25,

        /// <summary>コイン増加</summary>
        RewardDropUp = 26,

        /// <summary>残りＨＰ割合ダメージ</summary>
        ProportionAttack = 27,

        /// <summary>無敵</summary>
        Invincible = 28,

        /// <summary>スキル2回チェイン化防止</summary>
        InvalidChain = 29,
        
        /// <summary>敵エネルギー減退</summary>
        RemoveEnergy = 30,

        /// <summary>割合回復</summary>
        HealPercent = 31,
    }
}
