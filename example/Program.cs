// The start: plays Outlook's part with the stand-in Outlook. It loads the DraneDor add-in as Outlook
// does, runs a message loop and runs the commands typed on standard input on the loop's thread.
using System;
using System.Threading;
using System.Windows.Forms;
using DaldarenComLib;
using Extensibility;
using Microsoft.Office.Interop.Outlook;
using Office = Microsoft.Office.Core;

/// <summary>
/// Lines typed on standard input are read on a background thread, then posted through the hidden
/// control ui so that Run, Click and Quit execute on the thread that runs the message loop and
/// created the add-in.
/// </summary>
static class Program
{
    static readonly Microsoft.Office.Interop.Outlook.Application app = new Microsoft.Office.Interop.Outlook.Application();
    static Items contacts;
    static DraneDor.Connect connect;
    /// <summary>
    /// An empty array, passed by reference to every add-in call as the custom argument.
    /// </summary>
    static Array custom = new object[0];
    /// <summary>
    /// Its handle is created on the main thread, before any BeginInvoke, so every posted delegate
    /// runs on that thread's message loop.
    /// </summary>
    static readonly Control ui = new Control();

    [STAThread]
    static void Main()
    {
        // Only two folder levels under each store are searched, and the last contacts folder found
        // wins; if none is found, contacts stays null and the commands that use it fail inside
        // Run's catch.
        foreach (MAPIFolder store in app.GetNamespace("MAPI").Folders)
            foreach (MAPIFolder folder in store.Folders)
                if (folder.DefaultItemType == OlItemType.olContactItem)
                    contacts = folder.Items;
        connect = new DraneDor.Connect();
        // OnConnection runs before the loop starts, while OnStartupComplete is only queued, so it
        // runs once Application.Run begins pumping.
        connect.OnConnection(app, ext_ConnectMode.ext_cm_Startup, null, ref custom);
        // BeginInvoke needs a handle, and creating it here ties the posted work to this thread.
        ui.CreateControl();
        ui.BeginInvoke(new Action(() => connect.OnStartupComplete(ref custom)));
        // The thread is a background thread, so a blocked ReadLine does not keep the process alive
        // after Application.Exit.
        new Thread(() =>
        {
            string line;
            // End of input (null) stops the reader just as "quit" does, and both post Quit.
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                ui.BeginInvoke(new Action<string>(Run), line.Trim());
            ui.BeginInvoke(new Action(Quit));
        }) { IsBackground = true }.Start();
        Console.WriteLine("Outlook is up. Commands: contact, mail, select, dial, menu, open, settings, ring, hangup, press, type, show, quit");
        System.Windows.Forms.Application.Run();
    }

    static void Run(string line)
    {
        // Splitting at the first space only keeps the spaces in the argument: "contact
        // FirstName=Anna; LastName=Berg" gives the word "contact" and the argument
        // "FirstName=Anna; LastName=Berg".
        string[] words = line.Split(new[] { ' ' }, 2);
        string arg = words.Length > 1 ? words[1] : "";
        try
        {
            switch (words[0])
            {
                case "contact":
                    // contact FirstName=Anna; LastName=Berg; MobileTelephoneNumber=+1 555 123 4567
                    ContactItem contact = (ContactItem)app.CreateItem(OlItemType.olContactItem);
                    // Each pair names a ContactItem property, set by reflection. A name that
                    // matches no property, or a pair without '=', throws, and the catch below
                    // reports it.
                    foreach (string pair in arg.Split(';'))
                    {
                        string[] kv = pair.Split(new[] { '=' }, 2);
                        typeof(ContactItem).GetProperty(kv[0].Trim()).SetValue(contact, kv[1].Trim(), null);
                    }
                    contact.Save();
                    Console.WriteLine("contact " + contacts.Count + " saved");
                    break;
                case "mail":
                    MailItem mail = (MailItem)app.CreateItem(OlItemType.olMailItem);
                    mail.SenderEmailAddress = arg;
                    Select(mail);
                    break;
                case "select":
                    // The argument indexes the contacts folder's Items, which Outlook counts from
                    // 1.
                    Select(contacts[int.Parse(arg)]);
                    break;
                case "dial":
                case "settings":
                    Office.CommandBar bar = app.ActiveExplorer().CommandBars["Daldaren"];
                    // Dial is control 1 and settings is control 2, which is the order in which
                    // OnStartupComplete adds them.
                    Click(bar.Controls[words[0] == "dial" ? 1 : 2]);
                    break;
                case "menu":
                    Office.CommandBars bars = app.ActiveExplorer().CommandBars;
                    // Raising OnUpdate lets the add-in's handler add its Dial item; then the last
                    // control of the context menu is clicked, since Controls.Add appends.
                    bars.RaiseOnUpdate();
                    Click(bars["Context Menu"].Controls[bars["Context Menu"].Controls.Count]);
                    break;
                case "open":
                    ((ContactItem)contacts[int.Parse(arg)]).Display();
                    // Display raises NewInspector, which gives the newest inspector, the last one,
                    // a Daldaren bar with Dial as its first control.
                    Click(app.Inspectors[app.Inspectors.Count].CommandBars["Daldaren"].Controls[1]);
                    break;
                case "ring":
                    Pbx.Ring(arg);
                    break;
                case "hangup":
                    Pbx.HangUp(arg == "" ? 0 : int.Parse(arg));
                    break;
                case "press":
                case "type":
                    // The most recently opened form, such as a dialog that a posted Click opened.
                    Form form = System.Windows.Forms.Application.OpenForms[System.Windows.Forms.Application.OpenForms.Count - 1];
                    if (words[0] == "type")
                        form.ActiveControl.Text = arg;
                    else
                        Press(form, arg);
                    break;
                case "show":
                    Office.CommandBarControls buttons = app.ActiveExplorer().CommandBars["Daldaren"].Controls;
                    for (int i = 1; i <= buttons.Count; i++)
                        Console.WriteLine("toolbar: " + buttons[i].Caption + (buttons[i].Enabled ? "" : " (disabled)"));
                    foreach (Form f in System.Windows.Forms.Application.OpenForms)
                        Show(f, "window");
                    break;
                default:
                    Console.WriteLine("unknown command: " + line);
                    break;
            }
        }
        catch (System.Exception ex)
        {
            // Only this command is abandoned, and the reader keeps posting lines.
            Console.WriteLine(words[0] + ": " + ex.Message);
        }
    }

    static void Select(object item)
    {
        app.ActiveExplorer().ClearSelection();
        app.ActiveExplorer().AddToSelection(item);
    }

    /// <summary>A click on a command bar button. It runs after this command, since it may open a dialog.</summary>
    static void Click(Office.CommandBarControl button)
    {
        // While a modal dialog opened by Execute is up, its own loop still pumps the lines posted
        // later, so press and type can reach it.
        ui.BeginInvoke(new Action(((Office.CommandBarButton)button).Execute));
    }

    /// <summary>Clicks a button or a check box by its text; a label's text puts the focus on the field after it.</summary>
    static void Press(Control parent, string text)
    {
        foreach (Control c in parent.Controls)
        {
            // The search is depth first and does not stop at a match, so every control with that
            // text acts. A label, or any other match, passes the focus to the next control in tab
            // order.
            if (c.Text != text)
                Press(c, text);
            else if (c is Button)
                ((Button)c).PerformClick();
            else if (c is CheckBox)
                ((CheckBox)c).Checked = !((CheckBox)c).Checked;
            else
                c.Parent.SelectNextControl(c, true, true, false, false);
        }
    }

    static void Show(Control control, string indent)
    {
        // A hidden or empty control is not printed, but its children are still walked.
        if (control.Visible && control.Text != "")
            Console.WriteLine(indent + ": " + control.Text.Replace("\n", " / ") + (control is CheckBox && ((CheckBox)control).Checked ? " [x]" : ""));
        if (control is ListBox)
            foreach (object item in ((ListBox)control).Items)
                Console.WriteLine(indent + ": " + item);
        foreach (Control c in control.Controls)
            Show(c, "  " + indent);
    }

    static void Quit()
    {
        // Shutdown runs in the host's order: the explorer closes, the add-in gets OnBeginShutdown
        // and then OnDisconnection, and Exit ends Application.Run.
        app.ActiveExplorer().Close();
        connect.OnBeginShutdown(ref custom);
        connect.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
        System.Windows.Forms.Application.Exit();
    }
}
