// Plays Outlook's part for the tests as the example does, and answers their dialogs.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DaldarenComLib;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DraneDor.Tests
{
    sealed class Outlook : IDisposable
    {
        /// <summary>
        /// Folder named "lang" beside the add-in's assembly; the language tests write and delete
        /// their .lng files here.
        /// </summary>
        public static readonly string LangDir = Path.Combine(Path.GetDirectoryName(typeof(Connect).Assembly.Location), "lang");
        public readonly Microsoft.Office.Interop.Outlook.Application App = new Microsoft.Office.Interop.Outlook.Application();
        public readonly Connect AddIn;
        /// <summary>
        /// Set only by the dial form handler in `Dial`; it stays null until a dial form has been
        /// answered.
        /// </summary>
        public string[] Offered;
        /// <summary>
        /// The one empty array passed by ref to every add-in lifecycle call.
        /// </summary>
        private Array custom = new object[0];

        public Outlook(bool firstRun = false, bool logOn = false)
        {
            // Written before `new Connect()` so the add-in finds them already in place when it
            // starts.
            Connect.settings.first_run = firstRun;
            Connect.settings.log_on = logOn;
            Connect.settings.show_popup = true;
            Connect.settings.popup_close_delay = 0;
            AddIn = new Connect();
            // Startup mode first, then `OnStartupComplete`, in the order a host uses.
            AddIn.OnConnection(App, ext_ConnectMode.ext_cm_Startup, null, ref custom);
            AddIn.OnStartupComplete(ref custom);
        }

        public CommandBarButton Button(int index)
        {
            // Office command bar controls are numbered from 1, so `Button(1)` is the first control
            // on the bar.
            return (CommandBarButton)App.ActiveExplorer().CommandBars["Daldaren"].Controls[index];
        }

        public ContactItem AddContact(string last, string mobile, string email = null)
        {
            ContactItem contact = (ContactItem)App.CreateItem(OlItemType.olContactItem);
            contact.FirstName = "Anna";
            contact.LastName = last;
            contact.MobileTelephoneNumber = mobile;
            contact.Email1Address = email;
            // Saved so that lookups made after this call can find the contact.
            contact.Save();
            return contact;
        }

        /// <summary>Clicks, keeps the numbers the dial form offers, presses its Dial and returns the number placed.</summary>
        public string Dial(Action click)
        {
            // Stays null unless the watcher announces a call, so a click that places nothing
            // returns null.
            string placed = null;
            RanCom watcher = new RanCom();
            watcher.NewCall += id => placed = watcher.GetCallInfo(id).Phone;
            // The watcher is connected before the click so it is listening when the call is
            // placed.
            watcher.Connect();
            // Queued before the click because the click can open a modal form and block until it
            // closes. The timer then answers from inside that form's message loop.
            WhenDialog(f => { Offered = ((DialForm2)f).comboBox1.Items.Cast<string>().ToArray(); f.AcceptButton.PerformClick(); });
            click();
            // Only calls announced while `click` runs are recorded.
            watcher.Disconnect();
            return placed;
        }

        public void Dispose()
        {
            // Closes the explorer first, then calls `OnBeginShutdown` and `OnDisconnection` as a
            // host shutdown does.
            App.ActiveExplorer().Close();
            AddIn.OnBeginShutdown(ref custom);
            AddIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            // `ToList` takes a copy because closing a form removes it from `OpenForms` during the
            // loop.
            foreach (Popup p in System.Windows.Forms.Application.OpenForms.OfType<Popup>().ToList())
                p.Close();
        }

        /// <summary>Answers the next modal dialog when it shows.</summary>
        public static void WhenDialog(Action<Form> answer)
        {
            // A Forms timer ticks on the UI thread's message loop, so it still fires while a modal
            // form's loop runs. It checks every 50 ms and stops before answering, so each call
            // answers one form only.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += delegate
            {
                // Takes the most recently opened modal form.
                Form dialog = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                if (dialog != null)
                {
                    timer.Stop();
                    answer(dialog);
                }
            };
            timer.Start();
        }

        public static void WaitFor(Func<bool> condition, double seconds = 10)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            // Pumps messages every 20 ms so UI work can run, giving up after `seconds` (10 by
            // default). The final assert checks the condition once more.
            while (!condition() && DateTime.Now < end)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(condition());
        }

        public static Popup Popup(int callId)
        {
            // Returns null when no open popup has that call ID.
            return System.Windows.Forms.Application.OpenForms.OfType<Popup>().FirstOrDefault(p => p.CallID == callId);
        }

        public static string Card(Popup popup)
        {
            // `Single` throws unless the popup holds exactly one rich text box.
            return popup.Controls.OfType<RichTextBox>().Single().Text;
        }
    }
}
