/*
 * Describes one clan in a battle slot: its API clan object, the button and balloon transforms that
 * show it, its chosen stance and the skill picked for activation. Skill lookups go through
 * EachActiveSkill, which visits the ActiveSkill slot and then the PassiveSkill slot, so
 * SkillActivate and ExistActiveSkill count rows in that same order. ActiveSkillData pairs a skill
 * with its owning clan and a remaining Life that starts at the skill's turn count.
 */
using Belririx.Masterdata.Battle;
using Belririx.Masterdata.Clan;
using System;
using UnityEngine;

namespace belririx
{
    public class ClanData
    {
        public Belririx.Api.Models.Clan.ClanObject Clan;

        public int SlotNum;

        public BattleClanButton ClanButton;

        public Transform SkillBalloon;

        public Transform Dialog;

        public StanceType Stance;

        public bool SpecialtyAttack;

        public Skill ActivatedSkill;

        public bool[] SkillReady = new bool[2];

        public EmotionType Emotion
        {
            get
            {
                return GetEmotion(Clan.Clan);
            }
        }

        public static EmotionType GetEmotion(Clan clan)
        {
            // Maps each element to the emotion of the same name; any other element falls back to
            // Ki.
            switch (clan.Element)
            {
                case Element.Ki:
                    return EmotionType.Ki;

                case Element.Do:
                    return EmotionType.Do;

                case Element.Ai:
                    return EmotionType.Ai;

                case Element.Raku:
                    return EmotionType.Raku;
            }
            return EmotionType.Ki;
        }

        /// <summary>
        /// Row 0 picks the first skill EachActiveSkill yields and row 1 the second; if fewer
        /// qualify, ActivatedSkill stays null because it is cleared first.
        /// </summary>
        public void SkillActivate(int row)
        {
            int cnt = 0;
            ActivatedSkill = null;

            EachActiveSkill((s) =>
            {
                if (cnt == row)
                {
                    ActivatedSkill = s;
                }
                cnt++;
            });
        }

        public bool ExistActiveSkill(int row)
        {
            int cnt = 0;

            EachActiveSkill((s) =>
            {
                ++cnt;
            });

            // Only rows 0 and 1 exist; with one qualifying skill, for example, row 0 gives true
            // and row 1 false, and any other row is false.
            if (row == 0)
            {
                return cnt > 0;
            }
            else if (row == 1)
            {
                return cnt > 1;
            }
            return false;
        }

        public Transform StanceIcon()
        {
            switch (Stance)
            {
                case StanceType.Attack:
                    return ClanButton.AttackIcon;
                case StanceType.Energy:
                    return ClanButton.EnergyIcon;
                case StanceType.Heal:
                    return ClanButton.HealIcon;
            }
            return null;
        }

        public void SetStance(StanceType stance)
        {
            // The old stance's icon is hidden before it is replaced; the None check matters
            // because StanceIcon returns null for None.
            if (Stance != StanceType.None)
            {
                StanceIcon().gameObject.SetActive(false);
            }
            Stance = stance;
        }

        public void ShowStanceIcon(bool show)
        {
            // All three icons are turned off first, so at most one, the current stance's, can be
            // visible.
            ClanButton.AttackIcon.gameObject.SetActive(false);
            ClanButton.EnergyIcon.gameObject.SetActive(false);
            ClanButton.HealIcon.gameObject.SetActive(false);

            if (Stance != StanceType.None)
            {
                StanceIcon().gameObject.SetActive(show);
            }
        }

        public void ShowGuardIcon(bool show)
        {
            ClanButton.ShowGuard(show);
        }

        public void EachActiveSkill(Action<Skill> act)
        {
            // A slot qualifies when its Activeskill value is positive, whichever slot it sits in;
            // EachPassiveSkill does the same with Passiveskill.
            if (Clan.Clan.ActiveSkill.Activeskill > 0)
            {
                act(Clan.Clan.ActiveSkill);
            }
            if (Clan.Clan.PassiveSkill.Activeskill > 0)
            {
                act(Clan.Clan.PassiveSkill);
            }
        }

        public void EachPassiveSkill(Action<Skill> act)
        {
            if (Clan.Clan.ActiveSkill.Passiveskill > 0)
            {
                act(Clan.Clan.ActiveSkill);
            }
            if (Clan.Clan.PassiveSkill.Passiveskill > 0)
            {
                act(Clan.Clan.PassiveSkill);
            }
        }
    }

    public class ActiveSkillData
    {
        public Skill Skill;

        public ClanData Clan;

        public int Life;

        public ActiveSkillData(Skill sk, ClanData clan = null)
        {
            Skill = sk;
            // With a skill whose Turns is 3, Life begins at 3.
            Life = sk.Turns;
            Clan = clan;
        }
    }
}
