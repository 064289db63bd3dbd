/*
 * Adds a button to the Outlook explorer's "Context Menu" command bar when a contact or mail item
 * is selected, and raises MenuClick when that button is clicked. ActiveExplorerCBars_OnUpdate
 * decides whether the button is added. ChangingBar saves and restores the bar's protection and the
 * ignore flag around edits, in static fields shared by every instance. CleanUp passes each held
 * COM reference to StringUtils.CleanupObject2 and then drops it.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace DraneDor
{
    public partial class ContextMenuItemClass
    {
        public ContextMenuItemClass()
        {
        }

        private CommandBars ActiveExplorerCBars;
        private CommandBarButton ContextButton;
        private Explorer explorer;
        private bool IgnoreCommandbarsChanges;
        private EventHandler menuClick;
        private static MsoBarProtection oldProtect;
        private static bool oldIgnore;

        public void CleanUp()
        {
            // Each reference is passed to CleanupObject2 and then set to null, so that later code
            // does not reach the released object through this instance.
            StringUtils.CleanupObject2(ActiveExplorerCBars);
            ActiveExplorerCBars = null;
            StringUtils.CleanupObject2(ContextButton);
            ContextButton = null;
            StringUtils.CleanupObject2(explorer);
            explorer = null;
        }

        /// <summary>
        /// Passes the context bar to AddContextButton only when the first selected item is a
        /// ContactItem or MailItem and IgnoreCommandbarsChanges is false.
        /// </summary>
        private void ActiveExplorerCBars_OnUpdate()
        {
            try
            {
                // Selection is 1-based, so Selection[1] below is the first selected item. An empty
                // selection or any exception while reading it ends the method without adding a
                // button.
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
            // This flag is true while ChangingBar has the bar open for editing, so updates raised
            // by this code's own changes do not add the button again.
            if (this.IgnoreCommandbarsChanges)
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
                EventHandler expected;
                EventHandler actual = this.menuClick;
                // Lock-free add: if another thread replaced menuClick between the read and the
                // swap, CompareExchange returns the newer value and the loop combines again from it.
                do
                {
                    expected = actual;
                    EventHandler updated = (EventHandler)Delegate.Combine(expected, value);
                    actual = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.menuClick, updated, expected);
                }
                while ((object)actual != (object)expected);
            }
            // Uses the same compare-and-swap loop as add, but with Delegate.Remove. Removing a
            // handler that is not in the list leaves the list unchanged.
            remove
            {
                EventHandler expected;
                EventHandler actual = this.menuClick;
                do
                {
                    expected = actual;
                    EventHandler updated = (EventHandler)Delegate.Remove(expected, value);
                    actual = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.menuClick, updated, expected);
                }
                while ((object)actual != (object)expected);
            }
        }

        private void ContextButton_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            this.menuClick(this, new EventArgs());
        }

        /// <summary>
        /// Call with Restore false before changing the bar and with true afterwards. The saved
        /// values are static, so a second save before the restore overwrites the first.
        /// </summary>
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
                // Removes all protection so the bar can be edited; the saved value is put back on
                // restore.
                bar.Protection = MsoBarProtection.msoBarNoProtection;
            }
        }
    }
}
