/*
 * Opens a modal choice window for the scenario and holds the executor in a select wait until an
 * option is clicked. The click handler closes the window, stores the chosen text and the skip
 * flag, ends the wait and then reports the index. ActClose lets the scenario abandon a pending
 * choice. Close and Show act only while a window is open.
 */
namespace BranoTo
{
    using UnityEngine;
    using System.Collections.Generic;

    public class SelectCommand
    {
        private CommonWindow.SelectWindow selectWindow;

        /// <summary>
        /// Copied from the window when an option is clicked, so it reflects the last completed
        /// choice.
        /// </summary>
        public bool isSkipped;

        private string lastSelectedText = string.Empty;

        // 選択IDは選んだときに使えない時が存在するので、文字列を指定し、
        // indexを操作するように修正。

        public bool Show( bool en )
        {
            // Returns false when no window is open, so the caller knows nothing was shown or
            // hidden.
            if ( selectWindow != null )
            {
                selectWindow.GetPanel( "Panel" ).gameObject.SetActive( en );
                // The candy panel is toggled only when the window marks it as in use, so showing
                // the window never turns on an unused candy panel.
                if( selectWindow.candyPanelActive )
                {
                    selectWindow.GetPanel( "CandyPanel" ).gameObject.SetActive( en );
                }
                return true;
            }
            return false;
        }

        private ScenarioExecutor scenarioExecutor;

        public void Act( ScenarioExecutor executor, List<string> answerList, List<string> needCandyList, Belririx.SelectionHistory history, System.Action<int> onSelect, System.Action<bool> pausing, bool isSkipping = false )
        {
            this.scenarioExecutor = executor;

            BaseScene scene = GameObject.Find( "SceneBehaviour" ).GetComponent<BaseScene>();
            this.selectWindow = scene.AddModalWindow<CommonWindow.SelectWindow>();
            this.selectWindow.SetChoiceList( answerList, needCandyList, history );
            this.selectWindow.SetCandyData( MyApplication.Instance.GetCandyData() );
            
            this.selectWindow.setSkipping( isSkipping );
            this.selectWindow.SetClickEvent( ( int selectedIndex ) =>
            {
                // Ignores clicks that arrive after the window has already been handled or closed.
                if ( this.selectWindow == null )
                {
                    return;
                }
                this.isSkipped = selectWindow.isSkipped;
                scene.ClosedModalWindow();
                this.selectWindow = null;

                // selectedIndex must be a valid index into the answerList passed to Act.
                this.lastSelectedText = answerList[selectedIndex];

                // The wait ends before onSelect runs, so the callback sees the executor no longer
                // waiting on a selection.
                executor.EndSelectWait();
                onSelect.Invoke( selectedIndex );
            } );

            // ポーズ中の表示を制御するために代入する.
            this.selectWindow.Pausing = pausing;

            executor.StartSelectWait();

            return;
        }

        public string GetLastSelectedText()
        {
            return this.lastSelectedText;
        }

        public void Close()
        {
            if( this.selectWindow != null )
            {
                this.selectWindow.Close();
                this.selectWindow = null;
            }
        }

        public void ActClose( System.Action onCloseSelect )
        {
            if( this.scenarioExecutor == null )
            {
                return;
            }

            // onCloseSelect fires only when a choice was still pending; the window is closed in
            // either case.
            if( this.scenarioExecutor.IsSelectWaiting() )
            {
                this.scenarioExecutor.EndSelectWait();
                onCloseSelect.Invoke();
            }

            this.Close();
        }
    }
}
