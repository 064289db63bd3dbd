/*
 * Tests the add-in's behaviour directly: contact lookup by number, the dial commands, the context
 * menu item, call history, language files and their fallback, directory lookups, popup stacking
 * and RTF output. Tests that need a running add-in open an `Outlook` instance in a `using` block,
 * so each one starts and shuts down its own add-in. The history, language, popup and RTF tests
 * build their objects without it. Files written to `LangDir`, the culture and the loaded language
 * are restored in `finally` blocks so later tests start from the defaults.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DaldarenComLib;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using SolvoZa.Rtf;
using Xunit;

namespace DraneDor.Tests
{
    /// <summary>The rules that the jobs rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void FindContacts_MatchesShortNumbersExactlyLongerOnesBySuffixOrInTheFormattedForm()
        {
            using (Outlook outlook = new Outlook())
            {
                ContactItem extension = outlook.AddContact("Ext", "701");
                ContactItem national = outlook.AddContact("Ott", "0049305550199");
                ContactItem formatted = outlook.AddContact("Berg", "+1 (555) 123-4567");
                ContactItem quoted = outlook.AddContact("Quote", "55'01");
                // `Cast<object>().Single()` demands exactly one match, and `Assert.Same` requires
                // the contact object that was just saved.
                Assert.Same(extension, outlook.AddIn.FindContacts("701").Cast<object>().Single());
                // "01" is the tail of both "701" and "55'01" yet finds nothing, so short numbers
                // are not matched by suffix.
                Assert.Empty(outlook.AddIn.FindContacts("01"));
                // The stored "0049305550199" ends with the nine queried digits.
                Assert.Same(national, outlook.AddIn.FindContacts("305550199").Cast<object>().Single());
                // The digits of "+1 (555) 123-4567", read in order, give "15551234567".
                Assert.Same(formatted, outlook.AddIn.FindContacts("15551234567").Cast<object>().Single());
                // The apostrophe must reach the lookup as an ordinary character.
                Assert.Same(quoted, outlook.AddIn.FindContacts("55'01").Cast<object>().Single());
                Assert.Empty(outlook.AddIn.FindContacts("CO701"));
                Assert.Empty(outlook.AddIn.FindContacts(""));
            }
        }

        [Fact]
        public void Dial_FromTheContextMenuOnAMailOrAnInspectorFindsTheContactAndAnEmptyNumberDialsNothing()
        {
            using (Outlook outlook = new Outlook())
            {
                ContactItem anna = outlook.AddContact("O'Neil", "+1 (555) 123-4567", "anna.o'neil@acme.test");
                MailItem mail = (MailItem)outlook.App.CreateItem(OlItemType.olMailItem);
                mail.SenderEmailAddress = "anna.o'neil@acme.test";
                outlook.App.ActiveExplorer().AddToSelection(mail);
                CommandBars bars = outlook.App.ActiveExplorer().CommandBars;
                // The update event lets the add-in fill the context menu for the current selection
                // before the test uses it.
                bars.RaiseOnUpdate();
                Assert.Equal("15551234567", outlook.Dial(((CommandBarButton)bars["Context Menu"].Controls[1]).Execute));
                // Opening the contact gives it an inspector with its own Daldaren bar, which the
                // next dial uses.
                anna.Display();
                Assert.Equal("15551234567", outlook.Dial(((CommandBarButton)outlook.App.Inspectors[1].CommandBars["Daldaren"].Controls[1]).Execute));
                mail.SenderEmailAddress = "nobody@acme.test";
                // With no contact behind the sender, the dial form still opens, offers an empty
                // list and places no call.
                Assert.Null(outlook.Dial(outlook.Button(1).Execute));
                Assert.Empty(outlook.Offered);
            }
        }

        [Fact]
        public void ContextMenu_GetsTheDialItemOnceForAContactAndTheBarsProtectionBack()
        {
            using (Outlook outlook = new Outlook())
            {
                CommandBars bars = outlook.App.ActiveExplorer().CommandBars;
                CommandBar menu = bars["Context Menu"];
                // The add-in must put this protection back after it edits the menu.
                menu.Protection = MsoBarProtection.msoBarNoCustomize;
                bars.RaiseOnUpdate();
                // Nothing is selected, so no item is added.
                Assert.Equal(0, menu.Controls.Count);
                outlook.App.ActiveExplorer().AddToSelection(outlook.AddContact("Berg", "701"));
                bars.RaiseOnUpdate();
                // The second update must not add a second Dial item.
                bars.RaiseOnUpdate();
                Assert.Equal(1, menu.Controls.Count);
                Assert.Equal("Dial", menu.Controls[1].Caption);
                Assert.Equal(MsoBarProtection.msoBarNoCustomize, menu.Protection);
            }
        }

        [Fact]
        public void CallsHistory_KeepsTheNewestTwentyOnceEachAndSkipsTrunksAndEmptyNumbers()
        {
            CallsHistory history = new CallsHistory();
            // Adds "100" through "1024" as incoming calls, the newest last.
            for (int i = 0; i < 25; i++)
                history.Add("10" + i, true);
            // A repeat with the same number and direction moves the existing record to the top
            // instead of adding a second one.
            history.Add("105", true);
            // Same number but outgoing, so it is a separate record.
            history.Add("105", false);
            // "CO"-prefixed, empty and null numbers are skipped.
            history.Add("CO1", true);
            history.Add("", true);
            history.Add(null, true);
            history.Add("7", false);
            CallsHistoryRecord[] calls = history.calls.Cast<CallsHistoryRecord>().ToArray();
            Assert.Equal(20, calls.Length);
            // Newest first: "7", outgoing "105", incoming "105", then "1024" and "1023". The cap
            // of 20 drops "100" through "104" and "106".
            Assert.Equal(new[] { "7", "105", "105", "1024", "1023" }, calls.Take(5).Select(c => c.phone));
            Assert.Equal(new[] { false, false, true }, calls.Take(3).Select(c => c.is_incoming));
            Assert.Single(calls, c => c.phone == "105" && c.is_incoming);
        }

        [Fact]
        public void Lang_ReadsOnlyMarkedFilesSkipsCommentsAndSplitsAtTheFirstEquals()
        {
            // t1 starts with the marker line. Its ";"-comment and its line without '=' give no
            // pairs, and "title=a=b" is split at the first '='.
            File.WriteAllText(Path.Combine(Outlook.LangDir, "t1.lng"), ";%DraneDor%\n;title=comment\nno pair\n\ntitle=a=b\n");
            // The first line is a comment but not the marker, so the whole file is refused.
            File.WriteAllText(Path.Combine(Outlook.LangDir, "t2.lng"), "; not the marker\ntitle=c\n");
            try
            {
                Lang lang = new Lang();
                string value;
                Assert.False(lang.LoadFromFile("t2.lng", false));
                // The refused file left no messages behind.
                Assert.False(lang.GetMessage("title", out value));
                Assert.False(lang.LoadFromFile("missing.lng", false));
                Assert.True(lang.LoadFromFile("t1.lng", false));
                Assert.True(lang.GetMessage("title", out value));
                Assert.Equal("a=b", value);
                // A line without '=' does not become a key.
                Assert.False(lang.GetMessage("no pair", out value));
            }
            finally
            {
                File.Delete(Path.Combine(Outlook.LangDir, "t1.lng"));
                File.Delete(Path.Combine(Outlook.LangDir, "t2.lng"));
            }
        }

        [Fact]
        public void LangUtils_FallsBackToTheCultureThenItsPrimaryLanguageThenEnglishOverEnglish()
        {
            string primary = Path.Combine(Outlook.LangDir, "de.lng"), specific = Path.Combine(Outlook.LangDir, "de-AT.lng");
            File.WriteAllText(primary, ";%DraneDor%\nmain_dial=Wählen\n");
            File.WriteAllText(specific, ";%DraneDor%\nmain_dial=Anrufen\n");
            // Saved so the `finally` block can restore it.
            CultureInfo culture = System.Windows.Forms.Application.CurrentCulture;
            try
            {
                System.Windows.Forms.Application.CurrentCulture = new CultureInfo("de-AT");
                // Returns true even for a missing file because it falls back, here to de-AT.lng.
                Assert.True(LangUtils.Load("missing.lng"));
                Assert.Equal("Anrufen", LangUtils.GetMessage("main_dial"));
                File.Delete(specific);
                Assert.True(LangUtils.Load("missing.lng"));
                // With de-AT.lng gone, the primary-language file de.lng is used.
                Assert.Equal("Wählen", LangUtils.GetMessage("main_dial"));
                // A key missing from de.lng is filled in from English.
                Assert.Equal("Settings", LangUtils.GetMessage("settings_title"));
                File.Delete(primary);
                Assert.True(LangUtils.Load("missing.lng"));
                // With both German files gone, only English is left.
                Assert.Equal("Dial", LangUtils.GetMessage("main_dial"));
            }
            finally
            {
                System.Windows.Forms.Application.CurrentCulture = culture;
                File.Delete(primary);
                File.Delete(specific);
                // Reloads English so later tests do not see this test's language.
                LangUtils.Load("en.lng");
            }
        }

        [Fact]
        public void ADHelper_FindsUsersThroughAnyPhoneAttributeOnlyAsWrittenAndCopiesThem()
        {
            using (new Outlook())
            {
                // "701" and "1725550202" are stored in different phone attributes, and both find a
                // user.
                Assert.Equal("Lena Fischer", ADHelper.FindOneContactInAD("701").Properties["cn"][0]);
                Assert.Equal("Karl Brandt", ADHelper.FindOneContactInAD("1725550202").Properties["cn"][0]);
                // A wildcard or a parenthesised number finds nothing, so the number is matched
                // only exactly as written.
                Assert.Null(ADHelper.FindOneContactInAD("*"));
                Assert.Null(ADHelper.FindOneContactInAD("(701)"));
                Assert.Null(ADHelper.FindOneContactInAD("CO1"));
                // The user found by "4930555701" is copied with manager, assistant, mobile and
                // company fields.
                ContactItem lena = ADHelper.GetOutlookContactFromADContact(ADHelper.FindOneContactInAD("4930555701"));
                Assert.Equal("Karl Brandt", lena.ManagerName);
                Assert.Equal("Mia Roth", lena.AssistantName);
                Assert.Equal("1715550101", lena.MobileTelephoneNumber);
                Assert.Equal("Nordwind GmbH", lena.CompanyName);
            }
        }

        [Fact]
        public void Popups_StackUpFromTheBottomAndCloseTheGapAndIgnoreUnknownCalls()
        {
            Popups popups = new Popups(new RanCom(), Connect.settings);
            // Call 902 is added twice. After it is closed, no popup for 902 remains, so the repeat
            // made no second window.
            foreach (int call in new[] { 901, 902, 903, 902 })
            {
                popups.Add(call);
                popups.Display(call);
            }
            int height = Outlook.Popup(901).Height;
            // The first popup sits at the bottom of the first screen's working area, and each
            // later one sits one popup height above the one before it.
            Assert.Equal(Screen.AllScreens[0].WorkingArea.Height - height, Outlook.Popup(901).Top);
            Assert.Equal(Outlook.Popup(901).Top - height, Outlook.Popup(902).Top);
            Assert.Equal(Outlook.Popup(902).Top - height, Outlook.Popup(903).Top);
            popups.Close(902);
            Assert.Null(Outlook.Popup(902));
            // Closing 902 moves 903 down into the gap, directly above 901.
            Assert.Equal(Outlook.Popup(901).Top - height, Outlook.Popup(903).Top);
            // Unknown call IDs give "" and are ignored by `SetPhone` and `Close`.
            Assert.Equal("", popups.GetPhone(999));
            popups.SetPhone(999, "1");
            popups.Close(999);
            // Closes the rest so no popups stay open for later tests.
            popups.Close(901);
            popups.Close(903);
        }

        [Fact]
        public void RtfWriter_EscapesTextAndLeavesTheColourWordsOfAutoOut()
        {
            RtfDocument doc = new RtfDocument();
            doc.ColorTable.Add(RtfColor.Auto);
            RtfParagraph paragraph = new RtfParagraph();
            RtfFormattedText text = new RtfFormattedText(@"a\b{c}");
            text.AppendText("é€");
            paragraph.Contents.Add(text);
            doc.Contents.Add(paragraph);
            Assert.Equal(@"{\rtf1\ansi{\colortbl;}\pard{\cf0 a\\b\{c\}\u233?\u8364?}\par}", doc.ToRtf());
        }
    }
}
