using System;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace DraneDor
{
    public partial class ContextMenuItemClass
    {
        static ContextMenuItemClass()
        {
        }

        public ContextMenuItemClass()
        {
        }

        private CommandBars ActiveExplorerCBars;
        private CommandBarButton ContextButton;
        private Explorer explorer;
        private bool IgnoreCommandbarsChanges;
        private EventHandler n;
        /// <summary>
        /// These saved values are static and shared by every instance, so ChangingBar calls with
        /// Restore false and true have to come in pairs and must not overlap.
        /// </summary>
        private static MsoBarProtection oldProtect;
        private static bool oldIgnore;

        /// <summary>
        /// Releases each COM reference and clears the field.
        /// </summary>
        public void CleanUp()
        {
            StringUtils.CleanupObject2(ActiveExplorerCBars);
            ActiveExplorerCBars = null;
            StringUtils.CleanupObject2(ContextButton);
            ContextButton = null;
            StringUtils.CleanupObject2(explorer);
            explorer = null;
        }

        /// <summary>
        /// Only acts when the first selected item is a contact or a mail item; Outlook selections
        /// are 1-based, so [1] is the first. Any failure while reading the selection leaves the
        /// menu unchanged.
        /// </summary>
        private void ActiveExplorerCBars_OnUpdate()
        {
            try
            {
                if (this.explorer.Selection.Count == 0)
                {
                    return;
                }
                if (!(this.explorer.Selection[1] is ContactItem) && !(this.explorer.Selection[1] is MailItem))
                {
                    return;
                }
            }
            catch (System.Exception)
            {
                return;
            }
            // This flag is raised by ChangingBar while the bar is being modified, so updates
            // caused by that work return here instead of adding the button again.
            bool ignoreCommandbarsChanges = this.IgnoreCommandbarsChanges;
            if (ignoreCommandbarsChanges)
            {
                return;
            }
            try
            {
                CommandBar bar = this.ActiveExplorerCBars["Context Menu"];
                if (bar != null)
                {
                    AddContextButton(bar);
                }
            }
            catch (System.Exception)
            {
            }
        }

        public event EventHandler MenuClick
        {
            add
            {
                EventHandler eventHandler;
                EventHandler eventHandler1 = this.n;
                // Lock-free add: if another thread replaced n between the read and the swap,
                // CompareExchange returns the newer value and the loop combines again from it.
                do
                {
                    eventHandler = eventHandler1;
                    EventHandler eventHandler2 = (EventHandler)Delegate.Combine(eventHandler, value);
                    eventHandler1 = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.n, eventHandler2, eventHandler);
                }
                while ((object)eventHandler1 != (object)eventHandler);
            }
            remove
            {
                EventHandler eventHandler;
                EventHandler eventHandler1 = this.n;
                // Same retry loop as add, using Delegate.Remove.
                do
                {
                    eventHandler = eventHandler1;
                    EventHandler eventHandler2 = (EventHandler)Delegate.Remove(eventHandler, value);
                    eventHandler1 = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.n, eventHandler2, eventHandler);
                }
                while ((object)eventHandler1 != (object)eventHandler);
            }
        }

        private void ContextButton_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            this.n(this, new EventArgs());
        }

        private void ChangingBar(CommandBar bar, bool Restore)
        {
            if (Restore)
            {
                this.IgnoreCommandbarsChanges = ContextMenuItemClass.oldIgnore;
                bar.Protection = ContextMenuItemClass.oldProtect;
            }
            else
            {
                ContextMenuItemClass.oldIgnore = this.IgnoreCommandbarsChanges;
                this.IgnoreCommandbarsChanges = true;
                ContextMenuItemClass.oldProtect = bar.Protection;
                bar.Protection = MsoBarProtection.msoBarNoProtection;
            }
        }
    }
}
