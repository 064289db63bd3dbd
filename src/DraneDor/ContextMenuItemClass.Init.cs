using System;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace DraneDor
{
    public partial class ContextMenuItemClass
    {
        /// <summary>
        /// Watches the explorer's command bars, so the Dial item joins its context menu.
        /// </summary>
        public void Init(Explorer explorer)
        {
            this.explorer = explorer;
            this.ActiveExplorerCBars = explorer.CommandBars;
            this.ActiveExplorerCBars.OnUpdate += new _CommandBarsEvents_OnUpdateEventHandler(ActiveExplorerCBars_OnUpdate);
        }

        /// <summary>
        /// Adds the Dial button once, with the bar's protection lifted meanwhile.
        /// </summary>
        private void AddContextButton(CommandBar bar)
        {
            if (this.ContextButton != null)
            {
                return;
            }
            ChangingBar(bar, false);
            this.ContextButton = (CommandBarButton)bar.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
            this.ContextButton.Caption = LangUtils.GetMessage("main_dial");
            this.ContextButton.Click += new _CommandBarButtonEvents_ClickEventHandler(ContextButton_Click);
            ChangingBar(bar, true);
        }
    }
}
