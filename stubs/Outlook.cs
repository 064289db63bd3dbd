// Stand-in for Microsoft.Office.Interop.Outlook: an in-memory Outlook with one store holding a
// Contacts folder, one explorer and its inspectors.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType { olMailItem = 0, olContactItem = 2 }

    public delegate void ExplorerEvents_10_CloseEventHandler();

    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);

    public interface _Application
    {
        string Version { get; }
        Inspectors Inspectors { get; }
    }

    public class Application : _Application
    {
        private readonly NameSpace mapi = new NameSpace();
        private readonly Explorer explorer = new Explorer();

        /// <summary>
        /// A fixed version string; Outlook reports the version that is installed.
        /// </summary>
        public string Version { get; } = "12.0.0.6423";
        public Inspectors Inspectors { get; } = new Inspectors();

        public Explorer ActiveExplorer()
        {
            return explorer;
        }

        public NameSpace GetNamespace(string Type)
        {
            // Type is ignored and the one namespace is always returned; Outlook accepts only
            // "MAPI" here.
            return mapi;
        }

        public object CreateItem(OlItemType ItemType)
        {
            if (ItemType == OlItemType.olContactItem)
                return new ContactItem(this, mapi.Contacts);
            // Every type other than a contact gives a MailItem, whereas Outlook creates the kind
            // of item that ItemType names.
            return new MailItem();
        }
    }

    public class NameSpace
    {
        internal readonly MAPIFolder Contacts = new MAPIFolder("Contacts", OlItemType.olContactItem);

        public Folders Folders { get; } = new Folders();

        public NameSpace()
        {
            MAPIFolder store = new MAPIFolder("Personal Folders", OlItemType.olMailItem);
            store.Folders.Add(Contacts);
            Folders.Add(store);
        }
    }

    public class Folders : IEnumerable
    {
        private readonly List<MAPIFolder> folders = new List<MAPIFolder>();

        internal void Add(MAPIFolder folder)
        {
            folders.Add(folder);
        }

        public IEnumerator GetEnumerator()
        {
            return folders.GetEnumerator();
        }
    }

    public class MAPIFolder
    {
        public string Name { get; }
        public OlItemType DefaultItemType { get; }
        public Folders Folders { get; } = new Folders();
        public Items Items { get; } = new Items();

        internal MAPIFolder(string name, OlItemType type)
        {
            Name = name;
            DefaultItemType = type;
        }
    }

    public class Items : IEnumerable
    {
        /// <summary>The DASL names of the contact fields that the add-in's filters read.</summary>
        private static readonly Dictionary<string, string> DaslNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "urn:schemas:contacts:organizationmainphone", "CompanyMainTelephoneNumber" },
            { "urn:schemas:contacts:officetelephonenumber", "BusinessTelephoneNumber" },
            { "urn:schemas:contacts:office2telephonenumber", "Business2TelephoneNumber" },
            { "urn:schemas:contacts:homePhone", "HomeTelephoneNumber" },
            { "urn:schemas:contacts:homephone2", "Home2TelephoneNumber" },
            { "http://schemas.microsoft.com/mapi/proptag/0x3A1C001E", "MobileTelephoneNumber" },
            { "urn:schemas:contacts:secretaryphone", "AssistantTelephoneNumber" },
            { "urn:schemas:contacts:callbackphone", "CallbackTelephoneNumber" },
            { "urn:schemas:contacts:otherTelephone", "OtherTelephoneNumber" },
            { "urn:schemas:contacts:facsimiletelephonenumber", "BusinessFaxNumber" },
            { "urn:schemas:contacts:homefax", "HomeFaxNumber" },
            { "urn:schemas:contacts:telexnumber", "TelexNumber" },
            { "urn:schemas:contacts:otherfax", "OtherFaxNumber" },
            { "urn:schemas:contacts:othermobile", "CarTelephoneNumber" },
            { "urn:schemas:contacts:telephoneNumber", "PrimaryTelephoneNumber" },
            { "urn:schemas:contacts:telephonenumber2", "RadioTelephoneNumber" },
        };

        private static readonly Regex Term = new Regex(@"(?:""([^""]+)""|\[(\w+)\])\s*(=|like)\s*'((?:[^']|'')*)'", RegexOptions.IgnoreCase);

        internal readonly List<object> List = new List<object>();

        public int Count
        {
            get { return List.Count; }
        }

        /// <summary>1-based, as in Outlook.</summary>
        public object this[object Index]
        {
            get { return List[(int)Index - 1]; }
        }

        public IEnumerator GetEnumerator()
        {
            return List.GetEnumerator();
        }

        /// <summary>
        /// Keeps the items that match any of the filter's terms, joined by OR: "field" = 'value'
        /// or "field" like '%value' in the @SQL= form, [Property] = 'value' in the other. ''
        /// stands for a quote; = and like ignore case.
        /// </summary>
        public Items Restrict(string Filter)
        {
            if (Filter.StartsWith("@SQL="))
                Filter = Filter.Substring(5);
            Items found = new Items();
            foreach (object item in List)
            {
                // Each term is tried on its own and any one match keeps the item, so AND and NOT
                // in a filter have no effect, and only = and like are read; Outlook's Restrict
                // applies AND, OR, NOT and the other comparisons. A DASL name not in DaslNames
                // throws KeyNotFoundException.
                foreach (Match term in Term.Matches(Filter))
                {
                    string property = term.Groups[2].Success ? term.Groups[2].Value : DaslNames[term.Groups[1].Value];
                    string field = (string)item.GetType().GetProperty(property).GetValue(item, null);
                    string value = term.Groups[4].Value.Replace("''", "'");
                    if (term.Groups[3].Value.ToLower() == "like")
                        value = "^" + Regex.Escape(value).Replace("%", ".*") + "$";
                    else
                        value = "^" + Regex.Escape(value) + "$";
                    if (field != null && Regex.IsMatch(field, value, RegexOptions.IgnoreCase))
                    {
                        found.List.Add(item);
                        break;
                    }
                }
            }
            return found;
        }
    }

    public class ContactItem
    {
        private readonly Application application;
        private readonly MAPIFolder contacts;

        internal ContactItem(Application application, MAPIFolder contacts)
        {
            this.application = application;
            this.contacts = contacts;
        }

        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string Initials { get; set; }
        public string Title { get; set; }
        public string CompanyName { get; set; }
        public string Department { get; set; }
        public string JobTitle { get; set; }
        public string ManagerName { get; set; }
        public string AssistantName { get; set; }
        public string OfficeLocation { get; set; }
        public string Language { get; set; }
        public string WebPage { get; set; }
        public string Email1Address { get; set; }
        public string Email2Address { get; set; }
        public string Email3Address { get; set; }
        public string HomeAddress { get; set; }
        public string BusinessAddress { get; set; }
        public string BusinessAddressPostalCode { get; set; }
        public string BusinessAddressPostOfficeBox { get; set; }
        public string MailingAddressCountry { get; set; }
        public string PrimaryTelephoneNumber { get; set; }
        public string CompanyMainTelephoneNumber { get; set; }
        public string BusinessTelephoneNumber { get; set; }
        public string Business2TelephoneNumber { get; set; }
        public string HomeTelephoneNumber { get; set; }
        public string Home2TelephoneNumber { get; set; }
        public string MobileTelephoneNumber { get; set; }
        public string AssistantTelephoneNumber { get; set; }
        public string CallbackTelephoneNumber { get; set; }
        public string CarTelephoneNumber { get; set; }
        public string OtherTelephoneNumber { get; set; }
        public string RadioTelephoneNumber { get; set; }
        public string TTYTDDTelephoneNumber { get; set; }
        public string PagerNumber { get; set; }
        public string ISDNNumber { get; set; }
        public string TelexNumber { get; set; }
        public string BusinessFaxNumber { get; set; }
        public string HomeFaxNumber { get; set; }
        public string OtherFaxNumber { get; set; }

        /// <summary>A new contact goes into the Contacts folder.</summary>
        public void Save()
        {
            if (!contacts.Items.List.Contains(this))
                contacts.Items.List.Add(this);
        }

        /// <summary>Opens the contact in a new inspector.</summary>
        public void Display(object Modal = null)
        {
            // Modal is ignored; in Outlook a true value opens the inspector as a modal window.
            application.Inspectors.Add(this);
        }
    }

    public class MailItem
    {
        public string SenderEmailAddress { get; set; }
    }

    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_CloseEventHandler Close;
    }

    public class Explorer : ExplorerEvents_10_Event
    {
        private ExplorerEvents_10_CloseEventHandler close;

        public CommandBars CommandBars { get; }
        public Selection Selection { get; } = new Selection();

        public Explorer()
        {
            CommandBars = new CommandBars(this, "Context Menu");
        }

        event ExplorerEvents_10_CloseEventHandler ExplorerEvents_10_Event.Close
        {
            add { close += value; }
            remove { close -= value; }
        }

        public void ClearSelection()
        {
            Selection.List.Clear();
        }

        public void AddToSelection(object Item)
        {
            Selection.List.Add(Item);
        }

        public void Close()
        {
            // Only raises the Close event, while Outlook's Close also shuts the explorer window.
            close?.Invoke();
        }
    }

    public class Selection
    {
        internal readonly List<object> List = new List<object>();

        public int Count
        {
            get { return List.Count; }
        }

        /// <summary>1-based, as in Outlook.</summary>
        public object this[object Index]
        {
            get { return List[(int)Index - 1]; }
        }
    }

    public class Inspectors
    {
        private readonly List<Inspector> inspectors = new List<Inspector>();

        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        public int Count
        {
            get { return inspectors.Count; }
        }

        /// <summary>1-based, as in Outlook.</summary>
        public Inspector this[object Index]
        {
            get { return inspectors[(int)Index - 1]; }
        }

        public Inspector Add(object Item)
        {
            Inspector inspector = new Inspector(Item);
            inspectors.Add(inspector);
            NewInspector?.Invoke(inspector);
            return inspector;
        }
    }

    public class Inspector
    {
        public object CurrentItem { get; }
        public CommandBars CommandBars { get; }

        internal Inspector(object item)
        {
            CurrentItem = item;
            CommandBars = new CommandBars(this);
        }
    }
}
