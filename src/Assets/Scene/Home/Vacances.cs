/*
 * Shows a count from 0 to 5 as one of six pre-placed images, and chooses which of two buttons
 * under IconCanvas is visible. Make must run first: it finds the six images under
 * FixingObjectCanvas once and caches them, and the draw and erase methods use only those cached
 * fields. The two button roots are found by path on every call instead. The two click handlers
 * only write a log line.
 */
using System.Collections.Generic;
using BranoTo;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Shand;
using Boomlagoon.JSON;

namespace Assets.Scene.Home{
    public class Vacances
    {
        private Image count0;
        private Image count1;
        private Image count2;
        private Image count3;
        private Image count4;
        private Image count5;

        public Vacances()
        {

        }

        public void Make()
        {
            this.SetVacancesObject();
        }

        private void SetVacancesObject()
        {
            // Each lookup goes through GetCountImage, so the child names must match its table
            // exactly.
            this.count0 = GameObject.Find("FixingObjectCanvas").transform.FindChild(this.GetCountImage(0)).GetComponent<UnityEngine.UI.Image>();
            this.count1 = GameObject.Find("FixingObjectCanvas").transform.FindChild(this.GetCountImage(1)).GetComponent<UnityEngine.UI.Image>();
            this.count2 = GameObject.Find("FixingObjectCanvas").transform.FindChild(this.GetCountImage(2)).GetComponent<UnityEngine.UI.Image>();
            this.count3 = GameObject.Find("FixingObjectCanvas").transform.FindChild(this.GetCountImage(3)).GetComponent<UnityEngine.UI.Image>();
            this.count4 = GameObject.Find("FixingObjectCanvas").transform.FindChild(this.GetCountImage(4)).GetComponent<UnityEngine.UI.Image>();
            this.count5 = GameObject.Find("FixingObjectCanvas").transform.FindChild(this.GetCountImage(5)).GetComponent<UnityEngine.UI.Image>();
        }

        /// <summary>
        /// Maps 0 to 5 to an image name; for example, 3 gives VacancesCount3Image. The table is
        /// rebuilt on each call, and any other count makes the indexer throw KeyNotFoundException.
        /// </summary>
        public string GetCountImage(int count)
        {
            Dictionary<int,string> dict = new Dictionary<int,string>(){
                { 0,"VacancesCount0Image" },
                { 1,"VacancesCount1Image" },
                { 2,"VacancesCount2Image" },
                { 3,"VacancesCount3Image" },
                { 4,"VacancesCount4Image" },
                { 5,"VacancesCount5Image" }
            };
            return dict[count];
        }

        /// <summary>
        /// Needs Make to have run first, because the fields are null until then.
        /// </summary>
        public void EraseVacencesCount()
        {
            count0.gameObject.SetActive(false);
            count1.gameObject.SetActive(false);
            count2.gameObject.SetActive(false);
            count3.gameObject.SetActive(false);
            count4.gameObject.SetActive(false);
            count5.gameObject.SetActive(false);
        }

        public void DrawVacancesCount(int count)
        {
            // Everything is hidden first, so at most one count image is visible. A count outside 0
            // to 5 leaves none shown.
            this.EraseVacencesCount();
            switch(count)
            {
            case 0:
                count0.gameObject.SetActive(true);
                break;
            case 1:
                count1.gameObject.SetActive(true);
                break;
            case 2:
                count2.gameObject.SetActive(true);
                break;
            case 3:
                count3.gameObject.SetActive(true);
                break;
            case 4:
                count4.gameObject.SetActive(true);
                break;
            case 5:
                count5.gameObject.SetActive(true);
                break;
            }
            // GoVacances replaces Vacances only when the count is 5 and isRead() returns false.
            // Every other count, including counts outside 0 to 5, shows Vacances.
            if(count != 5)
            {
                GetVacancesTransform(UsualDayUtility.IconKind.Vacances).gameObject.SetActive(true);
                GetVacancesTransform(UsualDayUtility.IconKind.GoVacances).gameObject.SetActive(false);
            }else
            {
                if(MyApplication.Instance.isRead())
                {
                    GetVacancesTransform(UsualDayUtility.IconKind.Vacances).gameObject.SetActive(true);
                    GetVacancesTransform(UsualDayUtility.IconKind.GoVacances).gameObject.SetActive(false);
                }else
                {
                    GetVacancesTransform(UsualDayUtility.IconKind.Vacances).gameObject.SetActive(false);
                    GetVacancesTransform(UsualDayUtility.IconKind.GoVacances).gameObject.SetActive(true);
                }
            }
            
        }

        public void OnclickVacancesButton()
        {
            Debug.Log("VacancesClick");
        }

        public void OnClickGoVacancesButton()
        {
            Debug.Log("GoVacancesClick");
        }

        /// <summary>
        /// Hides both buttons and leaves the count images as they are.
        /// </summary>
        public void EraseVacancesButton()
        {
            GetVacancesTransform(UsualDayUtility.IconKind.Vacances).gameObject.SetActive(false);
            GetVacancesTransform(UsualDayUtility.IconKind.GoVacances).gameObject.SetActive(false);
        }

        /// <summary>
        /// Any kind other than Vacances, not just GoVacances, resolves to GoVacancesRoot. The
        /// IconCanvas lookup is repeated on each call.
        /// </summary>
        private Transform GetVacancesTransform(UsualDayUtility.IconKind kind)
        {
            if(kind == UsualDayUtility.IconKind.Vacances)
            {
                return GameObject.Find("IconCanvas").transform.FindChild("VacancesRoot").transform;
            }else
            {
                return GameObject.Find("IconCanvas").transform.FindChild("GoVacancesRoot").transform;
            }
        }
    }
}
