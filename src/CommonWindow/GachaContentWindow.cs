/*
 * Stores a gacha entry's title, description, data and probability text in Make, then writes them
 * into named text children of the panel's scroll content in DrawText, along with an image loaded
 * from Resources. Make must run before DrawText, because DrawText reads the fields that Make sets.
 */
using UnityEngine;
using UnityEngine.UI;
using UI;

namespace CommonWindow
{
    public class GachaContentWindow : Window
    {

        //----値----

        //タイトル
        private string title;

        //説明
        private string decription;

        //データ
        private string data;

        //確率
        private string probability;



        //●-------関数-------●//
        public override string GetWindowName()
        {
            return "GachaContentWindow";
        }


        public void Make(string title,string decription,string data,string probability)
        {
            this.title = title;
            this.decription = decription;
            this.data = data;
            this.probability = probability;

            // Make also wires BackButton to Close, so the window can be dismissed once it is
            // built.
            SetButtonEvent("BackButton", Close, false);
        }

        public void DrawText()
        {
            Transform content = GetPanel("Panel").FindChild("Scroll View/Content").transform;

            //各テキストを取得して表示
            GetTextObject(content,"TitleText").text=title;
            GetTextObject(content, "DecriptionText").text=decription;
            GetTextObject(content, "DataText").text=data;
            GetTextObject(content, "ProbabilityText").text=probability;

            //画像を追加する
            Image img = content.FindChild("GachaImage").GetComponent<Image>();
            // The as cast yields null if the loaded asset is missing or isn't a Texture2D, and
            // that null is then handed to SetImage.
            Texture2D texture2d = Resources.Load("Textures/AppealingStill1") as Texture2D;
            SetImage(img, texture2d);
        }

        //テキストのゲームオブジェクトを取得
        private Text GetTextObject(Transform transform,string objectName)
        {
            // A missing child makes FindChild return null, so the following GetComponent call
            // throws.
            return transform.transform.FindChild(objectName).GetComponent<Text>();
        }
    }
}
