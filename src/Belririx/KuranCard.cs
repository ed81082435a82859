/*
 * Builds and fills a clan card. Load instantiates the "UI/KuranCardFrame" prefab and passes the
 * clan to UpdateClan. UpdateClan writes the name, HP and attack text at once and shows the element
 * marker that matches the clan. A coroutine then downloads the back, clan and front sprites one
 * after another. Start routes clicks on Button to the OnButtonClick delegate.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Belririx;
using Belririx.Masterdata.Clan;
using Belririx.Api.Models.Clan;

namespace Belririx
{

    public class KuranCard : MonoBehaviour
    {
        public System.Action OnButtonClick;

        public Image CardImage;
        public Image BackImage;
        public Image FrontImage;
        public Text ClanName;
        public Text ClanHp;
        public Text ClanAtk;
        public Button Button;
        public Transform Emotion;

        /// <summary>
        /// {0} takes the element name and {1:00} pads the rarity to two digits, so rarity 3 becomes
        /// "_03".
        /// </summary>
        string FrameResourceName = "BundleResources/Individual/CuranCard/card_back_{0}_{1:00}";
        string FrontResourceName = "BundleResources/Individual/CuranCard/card_front_{0:00}";

        // Use this for initialization
        void Start()
        {
            if (Button != null)
            {
                // Clears any listeners set in the inspector or added earlier, so this forwarding
                // listener is the only one.
                Button.onClick.RemoveAllListeners();
                // OnButtonClick is read at click time, so it can be assigned after Start has run.
                Button.onClick.AddListener(() => {
                    if (OnButtonClick != null)
                        OnButtonClick();
                });
            }
        }

        // Update is called once per frame
        void Update()
        {

        }
        public void UpdateClan(Clan clan, ClanObject clanObject)
        {
            foreach (var el in System.Enum.GetValues(typeof(Element)))
            {
                // Emotion needs one child named after each Element value. Only the child that
                // matches clan.Element stays active.
                Emotion.FindChild(el.ToString()).gameObject.SetActive((Element)el == clan.Element);
            }
            ClanHp.text = clanObject.Hp.ToString();
            ClanAtk.text = clanObject.Attack.ToString();
            ClanName.text = clan.Name;
            StartCoroutine(updateClanProc(clan));
        }

        private IEnumerator updateClanProc(Clan clan)
        {
            string backimage = string.Format(FrameResourceName, clan.Element.ToString(), clan.Rarity);
            // Each yield waits for its download before the next one starts, so sprites load in the
            // order back, clan image, front.
            yield return AssetLoader.DownloadOperation<Sprite>(backimage, (o) =>
            {
                BackImage.sprite = o;
            });
            yield return KuranIcon.LoadClanImage(clan, (sprite) =>
            {
                CardImage.sprite = sprite;
            });
            string fn = string.Format(FrontResourceName, clan.Rarity);
            yield return AssetLoader.DownloadOperation<Sprite>(fn, (o) =>
            {
                FrontImage.sprite = o;
            });
        }

        /// <summary>
        /// The card is fully filled before parenting. With no parent, the object stays at the root.
        /// </summary>
        static public Transform Load(Clan clan, ClanObject c, Transform parent = null)
        {
            GameObject obj = Instantiate(Resources.Load("UI/KuranCardFrame")) as GameObject;
            obj.GetComponent<KuranCard>().UpdateClan(clan, c);
            if (parent != null)
            {
                obj.transform.SetParent(parent);
                // Scale and position are reset after SetParent so the card sits at the parent's
                // origin at its natural size.
                obj.transform.localScale = Vector3.one;
                obj.transform.localPosition = Vector3.zero;
            }
            return obj.transform;
        }
    }

} //end of namespace Belririx
