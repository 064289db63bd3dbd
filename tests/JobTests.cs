/*
 * Drives the add-in end to end under xUnit. Each test builds an Outlook harness, which loads the
 * add-in, and disposing the harness shuts the add-in down. In between, a test acts through the
 * toolbar buttons, through calls rung and hung up on the in-memory Pbx, and through dialogs
 * answered by callbacks given to Outlook.WhenDialog. Every such callback is registered before the
 * step that opens its dialog. The add-in's settings sit in the static Connect.settings, so the
 * language test puts its changes back in finally. The last test checks the RTF writer on its own,
 * without the harness.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;
using DaldarenComLib;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using SolvoZa.Rtf;
using Xunit;

namespace DraneDor.Tests
{
    /// <summary>One test a job, through the add-in as Outlook loads it.</summary>
    public class JobTests
    {
        [Fact]
        public void Load_AddsTheToolbarAndOpensTheSettingsOnTheFirstRun()
        {
            // The callback is registered before the harness exists, because on a first run the
            // settings dialog opens while the add-in loads; the callback records the dialog's
            // title and closes it.
            string title = null;
            Outlook.WhenDialog(f => { title = f.Text; f.Close(); });
            using (Outlook outlook = new Outlook(firstRun: true))
            {
                Assert.Equal("Settings", title);
                Assert.False(Connect.settings.first_run);
                // Buttons are 1-based: 1 is Dial and 2 is Settings, which the other tests rely on.
                Assert.Equal("Dial", outlook.Button(1).Caption);
                Assert.Equal("Settings", outlook.Button(2).Caption);
                Assert.True(outlook.Button(1).Enabled);
            }
        }

        [Fact]
        public void Dial_FromTheToolbarOffersTheSelectedContactsNumbersAndPlacesTheFirst()
        {
            using (Outlook outlook = new Outlook())
            {
                // Dial is expected to offer the selected contact's numbers in dialable form: the
                // business 701 first, then +1 (555) 123-4567 stripped to its digits, 15551234567.
                ContactItem anna = outlook.AddContact("Berg", "+1 (555) 123-4567");
                anna.BusinessTelephoneNumber = "701";
                outlook.App.ActiveExplorer().AddToSelection(anna);
                // The number that outlook.Dial returns for the click is expected to be the first
                // one offered.
                Assert.Equal("701", outlook.Dial(outlook.Button(1).Execute));
                Assert.Equal(new[] { "701", "15551234567" }, outlook.Offered);
            }
        }

        [Fact]
        public void IncomingCall_ShowsTheOutlookContactAndClosesTheSetDelayAfterTheCall()
        {
            using (Outlook outlook = new Outlook())
            {
                outlook.AddContact("Berg", "+1 (555) 123-4567");
                // One second of close delay means the popup must outlast HangUp and yet be gone
                // within the 2.5 given to the last wait.
                Connect.settings.popup_close_delay = 1;
                int call = Pbx.Ring("15551234567");
                Popup popup = Outlook.Popup(call);
                Rectangle area = Screen.AllScreens[0].WorkingArea;
                // The popup is expected in the bottom-right corner of the first screen's working
                // area, with its right and bottom edges at the area's width and height.
                Assert.Equal(new Point(area.Width, area.Height), new Point(popup.Right, popup.Bottom));
                // The card is waited for rather than read at once; the ringing 15551234567 is
                // expected to find the contact saved with +1 (555) 123-4567.
                Outlook.WaitFor(() => Outlook.Card(popup).Contains("Anna Berg"));
                Pbx.HangUp(call);
                // Right after the hang-up the popup is still open, since the close delay has not
                // run out.
                Assert.NotNull(Outlook.Popup(call));
                Outlook.WaitFor(() => Outlook.Popup(call) == null, 2.5);
            }
        }

        [Fact]
        public void IncomingCall_FromADirectoryUserShowsThemAndAddsThemToTheContacts()
        {
            using (Outlook outlook = new Outlook())
            {
                // 4930555701 belongs to no Outlook contact, so the name on the card must come from
                // the directory.
                int call = Pbx.Ring("4930555701");
                Popup popup = Outlook.Popup(call);
                Outlook.WaitFor(() => Outlook.Card(popup).Contains("Lena Fischer"));
                // The popup's one button adds the caller to the contacts and opens the new
                // contact, which becomes the first inspector.
                popup.Controls.OfType<Button>().Single().PerformClick();
                ContactItem lena = (ContactItem)outlook.AddIn.FindContacts("4930555701").Cast<object>().Single();
                Assert.Equal("Fischer", lena.LastName);
                Assert.Same(lena, outlook.App.Inspectors[1].CurrentItem);
                // For a withheld number, Pbx.Ring passes null, the call's phone becomes the trunk
                // CO1, and the card shows just that.
                Assert.Equal("CO1", Outlook.Card(Outlook.Popup(Pbx.Ring(null))).Trim());
            }
        }

        [Fact]
        public void CallsHistory_IsListedInTheDialFormAndPickingOnePutsItsNumberInTheDialBox()
        {
            using (Outlook outlook = new Outlook())
            {
                // With popups off the call shows none; ringing and hanging up at once leaves one
                // call in the history.
                Connect.settings.show_popup = false;
                Pbx.HangUp(Pbx.Ring("+49 30 555-0199"));
                string picked = null;
                Outlook.WhenDialog(f =>
                {
                    // Picking the first history entry fills the dial box, comboBox1, with the
                    // number's digits: +49 30 555-0199 gives 49305550199.
                    f.Controls.OfType<ListBox>().Single().SelectedIndex = 0;
                    picked = ((DialForm2)f).comboBox1.Text;
                    f.Close();
                });
                outlook.Button(1).Execute();
                Assert.Equal("49305550199", picked);
            }
        }

        [Fact]
        public void Settings_OkSavesThemAndRenamesTheButtonsInTheChosenLanguage()
        {
            string file = Path.Combine(Outlook.LangDir, "xx.lng");
            // The language file holds the ;%DraneDor% header line, then key=value pairs giving the
            // English and national language names and the Dial caption.
            File.WriteAllText(file, ";%DraneDor%\nlanguage_english=Test\nlanguage_national=Testisch\nmain_dial=Wählen\n");
            try
            {
                using (Outlook outlook = new Outlook())
                {
                    Outlook.WhenDialog(f =>
                    {
                        f.Controls.OfType<NumericUpDown>().Single().Value = 9;
                        ComboBox langs = f.Controls.OfType<ComboBox>().Single();
                        // Languages are picked by their national name, here Testisch from the
                        // file.
                        langs.SelectedItem = langs.Items.Cast<LangInfo>().Single(l => l.lang_name_national == "Testisch");
                        // OK saves the settings and renames the buttons; xx.lng has no caption for
                        // Settings, so that button keeps its English one.
                        f.AcceptButton.PerformClick();
                    });
                    outlook.Button(2).Execute();
                    Assert.Equal("Wählen", outlook.Button(1).Caption);
                    Assert.Equal("Settings", outlook.Button(2).Caption);
                    Settings saved = SettingsSaver.LoadSettingsFromFile();
                    Assert.Equal(9, saved.popup_close_delay);
                    Assert.Equal("xx.lng", saved.lang);
                }
            }
            finally
            {
                // Deleting the file and going back to en.lng keeps the shared settings and the
                // loaded language from reaching the other tests.
                File.Delete(file);
                Connect.settings.lang = "en.lng";
                LangUtils.Load("en.lng");
            }
        }

        [Fact]
        public void DemoLimit_CutsAnUnregisteredCopyOffWhenTheDemoPeriodIsOver()
        {
            using (Outlook outlook = new Outlook())
            {
                // Sets the private connectTime 16 minutes back so the demo period counts as over;
                // the server here refuses every registration, so the copy is unregistered.
                typeof(Connect).GetField("connectTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(outlook.AddIn, DateTime.Now.AddMinutes(-16));
                string caption = null;
                Outlook.WhenDialog(f => { caption = f.Text; f.Close(); });
                // Past the limit a ring brings no popup but a message titled DraneDor, and the
                // Dial button is disabled.
                Assert.Null(Outlook.Popup(Pbx.Ring("701")));
                Assert.Equal("DraneDor", caption);
                Assert.False(outlook.Button(1).Enabled);
            }
        }

        [Fact]
        public void Shutdown_DisconnectsSavesTheSettingsAndReleasesWhatIsHeld()
        {
            // There is no using block, because Dispose is itself the step under test.
            Outlook outlook = new Outlook();
            Connect.settings.popup_close_delay = 7;
            outlook.Dispose();
            // Dispose saved the settings to file, so reading them back gives the 7 set before.
            Assert.Equal(7, SettingsSaver.LoadSettingsFromFile().popup_close_delay);
            // After shutdown the add-in no longer hears the Pbx, so a ring shows no popup.
            Assert.Null(Outlook.Popup(Pbx.Ring("701")));
            // The private explorer field is cleared on shutdown.
            Assert.Null(typeof(Connect).GetField("explorer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(outlook.AddIn));
        }

        [Fact]
        public void Log_WithLoggingOnGoesToOutlookLogInRander()
        {
            int call;
            try
            {
                // Logging is on from load; Log.Off in finally runs even if the call fails, so
                // logging is not left on for other tests.
                using (new Outlook(logOn: true))
                    Pbx.HangUp(call = Pbx.Ring("701"));
            }
            finally
            {
                Log.Off();
            }
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Rander", "outlook.log");
            // The file is opened with FileShare.ReadWrite so that it can be read while the log may
            // still be held open for writing.
            using (StreamReader log = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                Assert.Contains("rancom_CallStateChanged... call_id=" + call + " call_state=Closed", log.ReadToEnd());
        }

        [Fact]
        public void Rtf_WritesADocumentThatARichTextBoxLoads()
        {
            RtfDocument doc = new RtfDocument();
            // Entry 0 is Auto, written as nothing before the first semicolon of \colortbl, so the
            // red added next is \cf1; text with no ColorIndex is written with \cf0.
            doc.ColorTable.Add(RtfColor.Auto);
            doc.ColorTable.Add(new RtfColor(255, 0, 0));
            RtfParagraph paragraph = new RtfParagraph();
            paragraph.Contents.Add(new RtfFormattedText("Caller") { Bold = true, ColorIndex = 1 });
            paragraph.Contents.Add(new RtfLineBreak());
            paragraph.Contents.Add(new RtfTabCharacter());
            paragraph.Contents.Add(new RtfFormattedText("a"));
            paragraph.Contents.Add(new RtfNonbreakingSpace());
            paragraph.Contents.Add(new RtfFormattedText("b"));
            paragraph.Contents.Add(new RtfOptionalHyphen());
            paragraph.Contents.Add(new RtfHyperlink("http://x.test/", new RtfFormattedText("link")));
            doc.Contents.Add(paragraph);
            doc.Contents.Add(new RtfPageBreak());
            string rtf = doc.ToRtf();
            // Each element maps to one control word: line break to \line, tab to \tab,
            // non-breaking space to \~ and optional hyphen to \-. The hyperlink becomes a
            // HYPERLINK field with its text in \fldrslt, and the page break becomes \page after
            // the paragraph's \par.
            Assert.Equal(@"{\rtf1\ansi{\colortbl;\red255\green0\blue0;}\pard{\b\cf1 Caller}\line\tab{\cf0 a}\~{\cf0 b}\-" +
                @"{\field{\fldinst HYPERLINK ""http://x.test/""}{\fldrslt{\cf0 link}}}\par\page}", rtf);
            // A RichTextBox taking the string and showing text that starts with Caller shows that
            // the output loads.
            Assert.StartsWith("Caller", new RichTextBox { Rtf = rtf }.Text);
        }
    }
}
