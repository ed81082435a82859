/*
 * Shows one clan as an icon and provides static sprite loaders that split ids into a sheet index
 * (id / 256) and a slot in that sheet (id % 256). Clan icon sheets are cached per sheet and shared
 * by every instance. The skill sheet is reloaded on each call. UpdateClan fills the icon, name,
 * lock, element, rank, trinary and affinity markers, or clears them when the clan is null. Clicks
 * come through IconButton, and long clicks through a LongPushButton on the same object when one is
 * present. The support-clan marker is looked up by child path.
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
    public class KuranIcon : MonoBehaviour
    {
        /// <summary>
        /// Sheet n holds ids n*256 through n*256+255.
        /// </summary>
        static string[] KuranIconTexture = {
            "Textures/Kuran/AllKuranIcon",
            "Textures/Kuran/AllKuranIcon2",
            "Textures/Kuran/AllKuranIcon3",
            "Textures/Kuran/AllKuranIcon4"
        };
        static string[] SkillIconTexture = {
            "Textures/Kuran/AllSkillIcon",
            "Textures/Kuran/AllSkillIcon2",
            "Textures/Kuran/AllSkillIcon3",
            "Textures/Kuran/AllSkillIcon4"
        };
        /// <summary>
        /// {0:0000} pads the id to four digits, so id 42 gives "curan_0042.png".
        /// </summary>
        static string KuranImageTexture = "BundleResources/Individual/Curan/curan_{0:0000}.png";

        /// <summary>
        /// One slot per icon sheet, loaded on first use by LoadClanIcon and kept for the life of
        /// the process.
        /// </summary>
        static Sprite[][] sprites = new Sprite[4][];
        /// <summary>
        /// Holds only the sheet loaded by the latest LoadSkillIcon call.
        /// </summary>
        static Sprite[] skillSprites;

        public Image IconImage;
        public Text IconText;
        public Button IconButton;
        public Image LockImage;
        public Image SelectedImage;
        public Image RankIcon;
        public Image AttrIcon;

        /// <summary>
        /// Indexed by rarity minus one, covering rarities 1 to 6 (see SetRank).
        /// </summary>
        public Sprite[] RankSprite = new Sprite[6];
        /// <summary>
        /// Indexed by element value minus one (see SetAttribute).
        /// </summary>
        public Sprite[] AttrSprite = new Sprite[4];
        /// <summary>
        /// Affinity markers: index 0 for a positive value, 1 for zero, 2 for a negative value.
        /// </summary>
        public Transform[] Relationship = new Transform[3];

        public Transform[] TrinaryIcon = new Transform[5];  //Element.Water ~ Element.Lightにその属性は関係ありません。代理妖精召喚時にindex=(属性-1)を代理妖精のキャラ前か背景に指定してください。
        //代理妖精でない場合はSetTrinaryを呼ばないか、呼び出しの引数をnullにすれば非表示になります。


        public System.Action OnButtonClick;
        public System.Action OnButtonLongClick;


        public bool ShowClanName = true;
        //pubicに外部から設定してください

        private Entity.ButtonLongClickDetector2 longClickDetector;

        /// <summary>
        /// Stays null when the "Panel_Curan/Image_FriendCuran" child is absent, and every use
        /// checks for that.
        /// </summary>
        private Image imageSupporClan;

		/// <summary>
		/// Stored only for callers through SetUniqueId and GetUniqueId. Nothing else in this class
		/// reads it.
		/// </summary>
		private string clanUniqueId = null;

		private LongPushButton lpButton;

        void Start()
        {
            // Without a LongPushButton, only short clicks are handled, through Button.onClick.
            lpButton = IconButton.GetComponent<LongPushButton>();

            if (lpButton != null)
            {
                lpButton.OnLongClick = onLongClickButton;
            }
           
            IconButton.onClick.AddListener(onClickButton);

            InitializeSupportClanIcon();

        }

        /// <summary>
        /// 援助クランアイコンの初期化
        /// </summary>
        private void InitializeSupportClanIcon()
        {
            var transformImageFriendClan = transform.FindChild("Panel_Curan/Image_FriendCuran");
            if (transformImageFriendClan != null)
            {
                imageSupporClan = transformImageFriendClan.GetComponent<Image>();
            }
        }

        private void onClickButton()
        {
            // Clicks are ignored while the button is not interactable, for example while
            // UpdateClan has it disabled.
            if (!IconButton.IsInteractable())
                return;

            if (OnButtonClick != null)
            {
                OnButtonClick();

                
            }
        }

        private void onLongClickButton()
        {
            if (OnButtonLongClick != null)
            {
                OnButtonLongClick();
                
            }
        }

        void Update()
        {
            if (longClickDetector != null)
            {
                longClickDetector.Update();
            }
        }

        static public Sprite LoadClanIcon(Clan clan)
        {
            var id = clan.Id.Get();
            return LoadClanIcon(id);        
        }

        static public Sprite LoadClanIcon(int id)
        {
            // Worked example: id 300 gives sheet 1 and slot 44.
            var spriteId = id / 256;
            var index = id % 256;

            if (sprites[spriteId] == null)
                sprites[spriteId] = Resources.LoadAll<Sprite>(KuranIconTexture[spriteId]);
                
            // A missing or too-short sheet falls back to reloading sheet 0, logs an error, and
            // returns sheet 0's first sprite as a placeholder.
            if (sprites[spriteId] == null || index >= sprites[spriteId].Length)
            {
                sprites[0] = Resources.LoadAll<Sprite>(KuranIconTexture[0]);
                Debug.LogError(string.Format("クラン{0}のアイコンがありません", id));
                return sprites[0][0];
            }

            return sprites[spriteId][index];
        }
        static public Sprite LoadSkillIcon(Clan clan, bool active = true)
        {
            // The id comes from the active or passive skill and is split the same way as clan ids:
            // id 513 gives sheet 2, slot 1.
            int id = (active) ? clan.ActiveSkill.Id.Get() : clan.PassiveSkill.Id.Get();
            int tex = id / 256;
            id %= 256;
            // Nothing is cached here. A missing sheet loads as an empty array, so the method logs
            // and returns null.
            skillSprites = Resources.LoadAll<Sprite>(SkillIconTexture[tex]);
            if (skillSprites.Length == 0)
            {
                Debug.LogError(string.Format("スキルアイコンファイルがありません：{0}", SkillIconTexture[tex]));
                return null;
            }
            if (id >= skillSprites.Length)
            {
                Debug.LogError(string.Format("スキルアイコン:{0}がありません", id));
                return null;
            }
            return skillSprites[id];
        }

        static public IEnumerator LoadClanImage(Clan clan, System.Action<Sprite> onLoaded)
        {
            return LoadClanImage(clan.Id, onLoaded);
        }

        static public IEnumerator LoadClanImage(Util.TaggedInt32<ClanTag> id, System.Action<Sprite> onLoaded)
        {
            // Returns the download coroutine, so a caller can yield on it as KuranCard does.
            // onLoaded receives the sprite.
            return AssetLoader.DownloadOperation<Sprite>(string.Format(KuranImageTexture, id.Get()), onLoaded);
        }

        public void UpdateClan(ClanObject clan, bool enable = true, int? affinity = null)
        {
            // This overload never marks the icon as selected and passes the affinity only when the
            // clan exists.
            if (clan == null)
                UpdateClan(null, enable, false, null);
            else
                UpdateClan(clan.Clan, enable, false, affinity);
        }

        public void UpdateClan(Clan clan, bool enable = true, bool sel = false, int? affinity = null)
        {
            if (clan != null)
            {
                // overrideSprite is drawn in place of the Image's own sprite, so the prefab's
                // default sprite stays untouched.
                IconImage.overrideSprite = LoadClanIcon(clan);

                if (ShowClanName)
                    IconText.text = clan.ShortName;
                else
                    IconText.gameObject.SetActive(false);
                // A disabled icon shows the lock and rejects clicks.
                LockImage.gameObject.SetActive(!enable);
                IconButton.interactable = enable;
                SetAttribute(clan.Element);
                SetRank(clan.Rarity);
                // Trinary markers are always cleared here. Callers show one by calling SetTrinary
                // after UpdateClan.
                SetTrinary(null);
                SetRelationship(affinity);
            }
            else
            {
                SetAttribute(null);
                SetRank(0);
                SetTrinary(null);
                SetRelationship(null);
                IconButton.interactable = enable;
                IconImage.overrideSprite = null;
                IconText.text = string.Empty;
                LockImage.gameObject.SetActive(false);
                // -1 matches no index, so all trinary markers stay hidden, the same as null.
                SetTrinary(-1);
            }
            // Selection is applied for both a clan and an empty slot.
            SelectedImage.gameObject.SetActive(sel);
        }

        public void SetAttribute(Element? ele)
        {
            if(ele.HasValue)
            {
                // Assumes element values start at 1, so value 1 uses AttrSprite[0].
                var id = (int)ele.Value - 1;
                AttrIcon.gameObject.SetActive(true);
                AttrIcon.sprite = AttrSprite[id];
            }
            else
            {
                AttrIcon.gameObject.SetActive(false);
            }
        }

        public void SetRank(int rank)
        {
            // A rank of 0 or above 6 hides the icon. Rank 3, for example, shows RankSprite[2].
            if (rank == 0 || rank > 6)
                RankIcon.gameObject.SetActive(false);
            else
            {
                RankIcon.gameObject.SetActive(true);
                RankIcon.sprite = RankSprite[rank - 1];
            }
        }

        public void SetTrinary(int? index)
        {
            // Only TrinaryIcon[index] is shown. A null or out-of-range index hides all five.
            for(int i=0; i < 5; i++)
            {
                //null か -1 の場合は全て常にfalse
                TrinaryIcon[i].gameObject.SetActive((index != null) ? i == index : false);
            }
        }

        /// <summary>
        /// The sign of the affinity picks the marker: 5 shows [0], 0 shows [1], -2 shows [2]. Null
        /// hides all three.
        /// </summary>
        public void SetRelationship(int? v)
        {
            if (v == null)
            {
                Relationship[0].gameObject.SetActive(false);
                Relationship[1].gameObject.SetActive(false);
                Relationship[2].gameObject.SetActive(false);
            }
            else
            {
                Relationship[0].gameObject.SetActive(v != null && v > 0);
                Relationship[1].gameObject.SetActive(v == 0 && v != null);
                Relationship[2].gameObject.SetActive(v != null && v < 0);
            }
        }

        public void Selected(bool sel)
        {
            SelectedImage.gameObject.SetActive(sel);
        }
		
		public void SetUniqueId(string uniqueId){
			clanUniqueId = uniqueId;
		}
		
		public string GetUniqueId(){
			return clanUniqueId;
		}

        /// <summary>
        /// 援助クランの表示設定
        /// </summary>
        /// <param name="isVisible"></param>
        public void SetVisibleSuportClan(bool isVisible)
        {

            // The lookup normally happens in Start. If this is called before Start, the lookup
            // runs here first so the setting still takes effect.
            if (imageSupporClan != null)
            {
                imageSupporClan.gameObject.SetActive(isVisible);
            }
            else
            {
                InitializeSupportClanIcon();
                if (imageSupporClan != null)
                    imageSupporClan.gameObject.SetActive(isVisible);
            }

        }

    }


} //end of namespace
