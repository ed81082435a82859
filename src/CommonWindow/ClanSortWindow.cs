/*
 * Shows a sort menu with one button per ClanSortKind value and passes the chosen kind to the
 * callback given through SetSelectEvent. Picking a sort closes the window and then runs that
 * callback.
 */
using UI;
using System;

namespace CommonWindow
{
    public class ClanSortWindow : Window
    {
        Action<ClanSortKind> selectEvent;

        public override string GetWindowName()
        {
            return "ClanSortWindow";
        }

        public override OpenAnimationType GetOpenAnimationType()
        {
            return OpenAnimationType.None;
        }

        public void SetSelectEvent(Action<ClanSortKind> selectEvent)
        {
            this.selectEvent = selectEvent;
        }

        protected override void OnStart()
        {
            // Buttons are numbered from 1 in the order Enum.GetValues returns, so the first value
            // binds SortButton1.
            int ret = 1;
            foreach(var temp in Enum.GetValues(typeof(ClanSortKind)))
            {
                // A local per iteration keeps each button's lambda tied to its own kind.
                var sortKind = (ClanSortKind)temp;
                var index = ret;
                SetButtonEvent(string.Format("SortButton{0}", index), () => { OnSortButton(sortKind); }, false);
                ret++;
            }
            SetButtonEvent("Cancel", () => { PlaySeTag("Cancel"); Close(); }, false);
        }

        void OnSortButton(ClanSortKind sortKind)
        {
            PlaySeTag("ExecSort");
            Close();
            // Runs after Close; SetSelectEvent must be called first, or Invoke on null throws.
            selectEvent.Invoke(sortKind);
        }
    }
}
