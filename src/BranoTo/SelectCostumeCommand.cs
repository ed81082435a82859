/*
 * Lets the player pick a costume for one character from the costumes they own that are listed for
 * the given TPO, previewing each one before it is confirmed. Act builds the menu from masterdata,
 * posts a prompt into the chat and opens a modal window. Its select and cancel handlers share
 * state through fields and captured locals. A first tap reserves and previews a costume, a second
 * tap on the same one confirms it, and a tap on another switches the preview. Cancel equips the
 * fixed costume again and closes only after that load completes.
 */
namespace BranoTo
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using Util.Extension;
    using Belririx.Api.Models.Item;
    using Belririx.Api.Models.Costume;
    using Belririx.Masterdata.Item;

    public class SelectCostumeCommand
    {
        private CommonWindow.SelectItemWindow window;
        private GameObject pleaseSelectItem;

        private bool isSelecting;
        private GameObject selectingItem;
        private int? selectingId;

        /// <summary>
        /// Both handlers ignore input while this is true; OnLoaded clears it.
        /// </summary>
        private bool isLoading;

        public void Act( string cid, string tpo, Action<string> onSelect, Action onCancel, ChatCommand chatCommand, string currentFixedCostume, Action<string, Action> equipCostume )
        {
            // データが渡されてきたら、それをもとにウィンドウを作る
            var menus = new List<CommonWindow.SelectItemWindow.Content>();
            var costumeName2Costume = new Dictionary<int, Belririx.Masterdata.Costume.Costume>( );

            // Tracks the costume that equipCostumeF last requested, starting from the fixed one;
            // asking for it again calls onLoaded at once without another equip.
            var currentCostume = currentFixedCostume;
            Action<string, Action> equipCostumeF = ( costumeName, onLoaded ) =>
            {
                if( costumeName == currentCostume )
                {
                    // 既に再生中.
                    onLoaded( );
                }
                else
                {
                    currentCostume = costumeName;
                    equipCostume( costumeName, onLoaded );
                }
            };

            chatCommand.StartSelectCostume();
            this.pleaseSelectItem = chatCommand.PleaseItemSelect( "costume" );

            var costumeList = MyApplication.Instance.GetCostumeList();

            // These owned costumes are only logged; the menu is built separately below.
            foreach( var c in costumeList.Where( c => c.Costume.Character.Cid == cid ) )
            {
                Debug.LogWarning( string.Format( "{0}が所持しているコスチューム: Id:{1}, Name:{2}", cid, c.Costume.Id.Get(), c.Costume.Name ) );    
            }

            var allTpos = Belririx.Masterdata.Costume.Tpo.All();
            foreach( var t in allTpos )
            {
                // Only entries for this character and the requested TPO are offered, and only when
                // the player owns that costume, matched by id.
                if( t.Character.Cid != cid || t.TpoName != tpo )
                {
                    continue;
                }

                if( costumeList.FirstOrDefault( y => y.Costume.Id.Get() == t.Costume.Id.Get() ) == null )
                {
                    continue;
                }

                var costume = t.Costume;
                menus.Add( new CommonWindow.SelectItemWindow.Content()
                {
                    Id = costume.Id.Get(),
                    Name = costume.Name,
                    IconName = "BundleResources/Individual/Textures/Costume/" + costume.IconName,
                    Description = t.Message
                } );

                // Dictionary.Add throws if two matching TPO entries share one costume id.
                costumeName2Costume.Add( costume.Id.Get(), costume );
            }

            var scene = GameObject.Find( "SceneBehaviour" ).GetComponent<BaseScene>();
            this.window = scene.AddModalWindow<CommonWindow.SelectItemWindow>();
            this.window.SetSelectEvent( ( content ) =>
            {
                if ( this.window == null )
                {
                    return;
                }

                if( this.isLoading )
                {
                    return;
                }

                // The prompt bubble is removed on the first tap or cancel and is not posted again.
                if( this.pleaseSelectItem != null )
                {
                    chatCommand.RemoveItem( this.pleaseSelectItem );
                    this.pleaseSelectItem = null;
                }

                if( !isSelecting )
                {
                    // 本選択ではなく、選択予定のアイテム

                    // 選択予定.
                    equipCostumeF( content.Name, this.OnLoaded ); // リロードをかける。
                    this.isSelecting = true;
                    this.selectingId = content.Id;
                    this.selectingItem = chatCommand.ReservePresentCostumeSelect( content.Name, content.IconName, content.Description );
                }
                else
                {
                    // selectingId is assigned whenever isSelecting becomes true, so it has a value
                    // here.
                    if( this.selectingId.Value == content.Id )
                    {
                        // 選択予定。

                        // 予定を消す
                        chatCommand.RemoveItem( this.selectingItem );

                        // 本決定。
                        chatCommand.AddPretentedCostumeBalloon( content.Name, content.IconName );
                        // Resetting the tracked name makes a later equipCostumeF call with the
                        // fixed costume equip it again instead of treating it as already on.
                        currentCostume = currentFixedCostume;

                        this.OnLoaded();

                        chatCommand.EndSelectCostume();

                        this.isSelecting = false;
                        this.selectingItem = null;
                        scene.ClosedModalWindow();
                        this.window.Close();
                        this.window = null;

                        // onSelect receives the costume name only after the window has been closed
                        // and cleared.
                        onSelect( content.Name );
                    }
                    else
                    {
                        // 変更。
                        // 選択予定を変更する。

                        equipCostumeF( content.Name, this.OnLoaded );
                        // Changing the preview updates the existing chat reservation in place
                        // instead of adding a new one.
                        this.selectingId = content.Id;
                        chatCommand.ChangeReservePresentCostume( this.selectingItem, content.Name, content.IconName, content.Description );
                    }
                }
                

            } );

            this.window.SetCancelEvent( () =>
            {
                if( this.window == null )
                {
                    return;
                }

                if( this.isLoading )
                {
                    return;
                }

                if( this.pleaseSelectItem != null )
                {
                    chatCommand.RemoveItem( this.pleaseSelectItem );
                    this.pleaseSelectItem = null;
                }

                if( this.selectingItem != null )
                {
                    chatCommand.RemoveItem( this.selectingItem );
                    this.selectingItem = null;
                }
                
                // The window stays open until the fixed costume has loaded; closing and onCancel
                // run in that callback, immediately if the fixed costume is already the tracked
                // one.
                equipCostumeF( currentFixedCostume, ( ) =>
                {
                    this.OnLoaded();

                    chatCommand.EndSelectCostume();

                    this.isSelecting = false;
                    scene.ClosedModalWindow();
                    onCancel();
                    this.window.Close();
                    this.window = null;
                } );

                
            } );

            this.window.SetContentList( menus );
            this.window.SetCountlessMode();
        }

        private void OnLoaded()
        {
            this.isLoading = false;
        }


        /// <summary>
        /// Resets the selection state only when a window is open, so a second call does nothing.
        /// </summary>
        public void Close()
        {
            if( this.window != null )
            {
                this.window.Close();
                this.window = null;

                this.isSelecting = false;
                this.selectingItem = null;
                this.pleaseSelectItem = null;
            }
        }

    }
}
