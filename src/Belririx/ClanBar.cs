/*
 * Shows one clan in a bar. Setup creates the clan icon under the "Icon" child and forwards the
 * icon's click and long click to OnClick and OnLongClick. UpdateClan then fills the icon and the
 * stat texts for a clan, or blanks them when there is none. Setup has to run first, because
 * UpdateClan reads the icon that Setup stores.
 */
using UnityEngine;
using Belririx.Api.Models.Clan;

namespace Belririx
{
    public class ClanBar : MonoBehaviour
    {
        public GameObject KuranIcon;
        public UnityEngine.UI.Text HPvalue;
        public UnityEngine.UI.Text ATKvalue;
        public UnityEngine.UI.Text DEFvalue;
        public UnityEngine.UI.Text HEALvalue;
        public UnityEngine.UI.Text DEXvalue;
        public UnityEngine.UI.Text COSTvalue;
        public UnityEngine.UI.Text MaxLevel;
        public UnityEngine.UI.Text Level;
        public UnityEngine.UI.Image Skill1;
        public UnityEngine.UI.Image Skill2;

        /// <summary>
        /// Read when the icon is clicked rather than at Setup, so these can be assigned or replaced
        /// after Setup; null means the click does nothing.
        /// </summary>
        public System.Action OnClick;
        public System.Action OnLongClick;

        Transform kuranIcon;

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// クラン構築画面用セットアップ
        /// クラン情報を表示するパネルを作成する
        /// </summary>
        public void Setup(bool isDeck = true)
        {
            // Each call adds a new icon instance. Its Text and Lock children are hidden, and the
            // parameter panel is shown only when isDeck is true.
            var obj = Instantiate<GameObject>(KuranIcon);
            kuranIcon = obj.transform;
            kuranIcon.SetParent(gameObject.transform.FindChild("Icon"));
            kuranIcon.localScale = Vector3.one;
            kuranIcon.localPosition = Vector3.zero;
            kuranIcon.FindChild("Text").gameObject.SetActive(false);
            kuranIcon.FindChild("Lock").gameObject.SetActive(false);
            gameObject.transform.FindChild("Panel_Parameter").gameObject.SetActive(isDeck);

            var panel = kuranIcon.GetComponent<KuranIcon>();
            panel.OnButtonClick = delegate ()
            {
                if (OnClick != null) { OnClick(); }
            };
            panel.OnButtonLongClick = delegate ()
            {
                if (OnLongClick != null) { OnLongClick(); }
            };
        }

        /// <summary>
        /// クラン情報を表示する
        /// </summary>
        /// <param name="clan"></param>
        public void UpdateClan(ClanObject clan, int? trinaryIndex = null)
        {
            var kIcon = kuranIcon.GetComponent<KuranIcon>();
            // Affinity is passed only when both clan and trinaryIndex are given; otherwise 0 is
            // passed.
            kIcon.UpdateClan(clan, true, clan != null && trinaryIndex != null ? clan.Affinity(trinaryIndex.Value) : 0);
            if (clan != null)
            {
                // A non-null clan needs a trinaryIndex here, because reading Value of an empty
                // nullable throws InvalidOperationException.
                var clIndex = trinaryIndex.Value;
                // HP, attack, defense and heal go through CalcAffinity with the index; dex, deck
                // cost and levels are shown as stored.
                HPvalue.text = clan.CalcAffinity(clan.Hp, clIndex).ToString();
                ATKvalue.text = clan.CalcAffinity(clan.Attack, clIndex).ToString();
                DEFvalue.text = clan.CalcAffinity(clan.Defense, clIndex).ToString();
                HEALvalue.text = clan.CalcAffinity(clan.Heal, clIndex).ToString();
                DEXvalue.text = clan.Dex.ToString();
                COSTvalue.text = clan.Clan.DeckCost.ToString();
                Level.text = clan.Level.ToString();               
                MaxLevel.text = "/" + clan.Clan.MaxLevel.ToString();
                Skill1.sprite = Belririx.KuranIcon.LoadSkillIcon(clan.Clan, true);
                Skill2.sprite = Belririx.KuranIcon.LoadSkillIcon(clan.Clan, false);
            }
            else
            {
                // With no clan, the texts are emptied and both skill sprites are cleared; the icon
                // itself was already updated with null above.
                HPvalue.text = string.Empty;
                ATKvalue.text = string.Empty;
                DEFvalue.text = string.Empty;
                HEALvalue.text = string.Empty;
                DEXvalue.text = string.Empty;
                COSTvalue.text = string.Empty;
                Level.text = string.Empty;
                Skill1.sprite = null;
                Skill2.sprite = null;
            }
        }
    }
}
