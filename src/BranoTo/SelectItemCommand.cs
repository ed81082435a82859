/*
 * Lets the player pick an item in a modal window, showing a reservation in the chat before the
 * choice is confirmed. Act builds the menu either from the player's inventory or from the
 * selection filters for a character. It then posts a prompt and attaches select and cancel
 * handlers that share the selection fields. A first tap reserves an item, a second tap on the same
 * item confirms it and reports its name, and a tap on a different item updates the reservation.
 * Cancel removes any chat items, closes the modal, calls onCancel and then closes the window.
 */
namespace BranoTo
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using Util.Extension;
    using Belririx.Api.Models.Item;

    public class SelectItemCommand
    {
        private CommonWindow.SelectItemWindow window;
        private GameObject pleaseSelectItem;

        private bool isSelecting;
        private GameObject selectingItem;
        private int? selectingId;

        /// <summary>
        /// Returns false when no window is open.
        /// </summary>
        public bool Show( bool en )
        {
            if ( this.window != null )
            {
                this.window.GetPanel( "Panel" ).gameObject.SetActive( en );
                return true;
            }
            return false;
        }

        public void Act( string cid, string filter, Action<string> onSelect, Action onCancel, ChatCommand chatCommand )
        {
            // データが渡されてきたら、それをもとにウィンドウを作る
            var menus = this.GetItemList( cid, filter );

            this.pleaseSelectItem = chatCommand.PleaseItemSelect( "item" );

            var scene = GameObject.Find( "SceneBehaviour" ).GetComponent<BaseScene>();
            this.window = scene.AddModalWindow<CommonWindow.SelectItemWindow>();
            this.window.SetSelectEvent( ( content ) =>
            {
                if ( this.window == null )
                {
                    return;
                }

                if( this.pleaseSelectItem != null )
                {
                    chatCommand.RemoveItem( this.pleaseSelectItem );
                    this.pleaseSelectItem = null;
                }

                // The first tap only reserves the item, so confirming always takes two taps on the
                // same item.
                if( !isSelecting )
                {
                    this.isSelecting = true;
                    this.selectingId = content.Id;
                    this.selectingItem = chatCommand.ReservePresentItemSelect( content.Name, content.IconName, content.Count, content.ConsumeCount, content.Description, filter );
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
                        chatCommand.AddPretentedItemBalloon( content.Name, content.IconName );

                        this.isSelecting = false;
                        this.selectingItem = null;
                        scene.ClosedModalWindow();
                        this.window.Close();
                        this.window = null;

                        // onSelect receives the item name after the window has been closed and
                        // cleared.
                        onSelect( content.Name );
                    }
                    else
                    {
                        // 変更。
                        // 選択予定を変更する。

                        this.selectingId = content.Id;
                        // Reusing selectingItem updates the same reservation bubble instead of
                        // adding another one.
                        chatCommand.ChangeReservePresentItem( this.selectingItem, content.Name, content.IconName, content.Count, content.ConsumeCount, content.Description, filter );
                    }
                }
            } );

            this.window.SetCancelEvent( () =>
            {
                if( this.window == null )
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
                // Clearing this before closing lets a later Act start with nothing reserved.
                this.isSelecting = false;

                scene.ClosedModalWindow();
                onCancel();
                this.window.Close();
                this.window = null;
            } );

            this.window.SetContentList( menus );
        }

        private int GetHasItemCount( Util.TaggedInt32<Belririx.Masterdata.Item.ItemTag> itemId )
        {
            Belririx.Api.Models.Item.ItemObject[] allItems = MyApplication.Instance.GetPlayerItemList();

            // Returns the quantity of the first inventory entry whose id matches, or 0 when the
            // player has none.
            foreach( Belririx.Api.Models.Item.ItemObject item in allItems )
            {
                if( item.Item.Id == itemId )
                {
                    return item.Quantity;
                }
            }

            return 0;
        }

        private List<CommonWindow.SelectItemWindow.Content> GetItemList( string cid, string filter )
        {
            Belririx.Api.Models.Item.ItemObject[] allItems = MyApplication.Instance.GetPlayerItemList();

            // The "all" filter lists the player's inventory in order, ignores cid, and sets each
            // choice to consume one unit.
            if( filter == "all" )
            {
                var menus = new List<CommonWindow.SelectItemWindow.Content>();

                int loopCount = 0;
                foreach( var p in allItems )
                {

                    Belririx.Masterdata.Item.Item item = p.Item;
                    menus.Add( new CommonWindow.SelectItemWindow.Content
                    {
                        Id = item.Id.Get(),
                        Name = item.Name,
                        IconName = "BundleResources/Individual/Textures/Item/" + item.ImageName,
                        Count = p.Quantity,
                        ConsumeCount = 1,
                        Description = item.Description,
                    } );

                    ++loopCount;
                    // The check comes after the increment, so at most ten items are listed: the
                    // tenth add brings loopCount to 10 and breaks.
                    if( loopCount > 9 )
                    {
                        break;
                    }
                }

                return menus;
            }
            else
            {
                var menus = new List<CommonWindow.SelectItemWindow.Content>();

                var allSelectionFilters = Belririx.Masterdata.Item.SelectionFilter.All();
                foreach( var x in allSelectionFilters )
                {
                    // Any other filter lists masterdata entries whose filter name and character
                    // both match, showing the quantity owned and the amount each choice consumes.
                    if ( filter == x.FilterName && x.Character.Cid == cid ){
                        Belririx.Masterdata.Item.Item item = x.Item;
                        menus.Add( new CommonWindow.SelectItemWindow.Content
                        {
                            Id = item.Id.Get(),
                            Name = item.Name,
                            IconName = "BundleResources/Individual/Textures/Item/" + item.ImageName,
                            Count = this.GetHasItemCount( item.Id ),
                            ConsumeCount = x.Quantity,
                            Description = item.Description,
                        } );
                    }
                }

                // filter に対応するアイテムが見つからないことは　あんまりありえないはず．
                if( menus.Count <= 0 )
                {
                    // An empty result logs the filter and shows an error dialog, but the empty
                    // list is still returned and the window still opens.
                    string errorLog = "SELITEMコマンドで、対応していないフィルターが渡されました : " + filter;
                    Debug.LogError( errorLog );
                    BaseScene.GetBaseScene().ShowErrorDialog( "不正なシナリオデータです。\n<size=20>(Filter Not Found.)</size>", 118 );
                }
                
                return menus;
            }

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
