/*
 * Looks up Active Directory user objects by phone number and turns a found entry into an Outlook
 * contact. FindAllContactsInAD and FindOneContactInAD build the same filter from an escaped phone
 * value and search from a default directory root. Both return null for a blank phone, for a phone
 * starting with "CO", or when the search throws, in which case the error is logged. A SearchResult
 * they return can then be passed to GetOutlookContactFromADContact, which needs the static
 * applicationObject set first because it creates the new contact through it. That method copies
 * the first value of each present directory attribute into the matching contact field and returns
 * the contact without saving it.
 */
using System;
using System.DirectoryServices;
using System.Text;
using Microsoft.Office.Interop.Outlook;

namespace DraneDor
{
    internal class ADHelper
    {
        /// <summary>
        /// Shared Outlook application used to create contact items; it must be assigned before
        /// GetOutlookContactFromADContact is called, or the CreateItem call throws.
        /// </summary>
        public static Application applicationObject;

        /// <summary>
        /// Each attribute is optional: a contact field is set only when the attribute has at least
        /// one value, and only the first value of a multi-valued attribute is used, so the other
        /// fields keep the new item's defaults.
        /// </summary>
        public static ContactItem GetOutlookContactFromADContact(SearchResult sr)
        {
            var outlookContact = (ContactItem)applicationObject.CreateItem(OlItemType.olContactItem);

            using DirectoryEntry de = sr.GetDirectoryEntry();

            // The attribute values below are read from the bound entry de, which the using
            // declaration disposes when the method returns; this log line records how many
            // property names it carries.
            Log.WriteLine("Start to copy from AD to Outlook contact... Number of property names=" + de.Properties.PropertyNames.Count, 1);

            if (sr.Properties["assistant"].Count > 0)
            {
                outlookContact.AssistantName = de.Properties["assistant"][0].ToString();
            }
            if (de.Properties["co"].Count > 0)
            {
                outlookContact.MailingAddressCountry = de.Properties["co"][0].ToString();
            }
            if (de.Properties["company"].Count > 0)
            {
                outlookContact.CompanyName = de.Properties["company"][0].ToString();
            }
            if (de.Properties["department"].Count > 0)
            {
                outlookContact.Department = de.Properties["department"][0].ToString();
            }
            if (de.Properties["facsimiletelephonenumber"].Count > 0)
            {
                outlookContact.BusinessFaxNumber = de.Properties["facsimiletelephonenumber"][0].ToString();
            }
            if (de.Properties["givenname"].Count > 0)
            {
                outlookContact.FirstName = de.Properties["givenname"][0].ToString();
            }
            if (de.Properties["homephone"].Count > 0)
            {
                outlookContact.HomeTelephoneNumber = de.Properties["homephone"][0].ToString();
            }
            if (de.Properties["homepostaladdress"].Count > 0)
            {
                outlookContact.HomeAddress = de.Properties["homepostaladdress"][0].ToString();
            }
            if (de.Properties["initials"].Count > 0)
            {
                outlookContact.Initials = de.Properties["initials"][0].ToString();
            }
            if (de.Properties["internationalisdnnumber"].Count > 0)
            {
                outlookContact.ISDNNumber = de.Properties["internationalisdnnumber"][0].ToString();
            }
            if (de.Properties["location"].Count > 0)
            {
                outlookContact.OfficeLocation = de.Properties["location"][0].ToString();
            }
            if (de.Properties["mail"].Count > 0)
            {
                outlookContact.Email1Address = de.Properties["mail"][0].ToString();
            }
            // The manager value is a distinguished name. The name follows the first "CN=" and ends
            // at the last comma before the next "=", whether the next part is a CN, OU or DC, so an
            // escaped comma inside the name stays. For example, "CN=Sales Head,OU=Sales" gives
            // iFirst 0 and iSecond 13, so the name is "Sales Head".
            if (de.Properties["manager"].Count > 0)
            {
                string sManager = de.Properties["manager"][0].ToString();
                int iFirst, iSecond;

                iFirst = sManager.IndexOf("CN=");
                iSecond = sManager.LastIndexOf(",", sManager.IndexOf("=", iFirst + 3));

                // Substring starts just past "CN=" and takes iSecond - iFirst - 3 characters; in
                // the example that is 13 - 0 - 3 = 10, exactly the length of "Sales Head".
                outlookContact.ManagerName = sManager.Substring(iFirst+3, iSecond-iFirst-3);
            }
            if (de.Properties["middlename"].Count > 0)
            {
                outlookContact.MiddleName = de.Properties["middlename"][0].ToString();
            }
            if (de.Properties["mobile"].Count > 0)
            {
                outlookContact.MobileTelephoneNumber = de.Properties["mobile"][0].ToString();
            }
            if (de.Properties["otherfacsimiletelephonenumber"].Count > 0)
            {
                outlookContact.OtherFaxNumber = de.Properties["otherfacsimiletelephonenumber"][0].ToString();
            }
            if (de.Properties["otherhomephone"].Count > 0)
            {
                outlookContact.Home2TelephoneNumber = de.Properties["otherhomephone"][0].ToString();
            }
            if (de.Properties["othermobile"].Count > 0)
            {
                // The othermobile attribute is stored in the contact's radio telephone field.
                outlookContact.RadioTelephoneNumber = de.Properties["othermobile"][0].ToString();
            }
            if (de.Properties["othertelephone"].Count > 0)
            {
                outlookContact.OtherTelephoneNumber = de.Properties["othertelephone"][0].ToString();
            }
            if (de.Properties["pager"].Count > 0)
            {
                outlookContact.PagerNumber = de.Properties["pager"][0].ToString();
            }
            if (de.Properties["personaltitle"].Count > 0)
            {
                // personaltitle fills Title, while the separate title attribute fills JobTitle
                // further down.
                outlookContact.Title = de.Properties["personaltitle"][0].ToString();
            }
            if (de.Properties["postaladdress"].Count > 0)
            {
                outlookContact.BusinessAddress = de.Properties["postaladdress"][0].ToString();
            }
            if (de.Properties["postalcode"].Count > 0)
            {
                outlookContact.BusinessAddressPostalCode = de.Properties["postalcode"][0].ToString();
            }
            if (de.Properties["postofficebox"].Count > 0)
            {
                outlookContact.BusinessAddressPostOfficeBox = de.Properties["postofficebox"][0].ToString();
            }
            if (de.Properties["preferredlanguage"].Count > 0)
            {
                outlookContact.Language = de.Properties["preferredlanguage"][0].ToString();
            }
            if (de.Properties["sn"].Count > 0)
            {
                outlookContact.LastName = de.Properties["sn"][0].ToString();
            }

            // The business phone copy sits between numbered log lines, so the log shows which step
            // was reached if reading or assigning the value throws.
            Log.WriteLine("Try to ask for phone...1", 1);
            if (de.Properties["telephonenumber"].Count > 0)
            {
                string sTel = de.Properties["telephonenumber"][0].ToString();
                Log.WriteLine("Try to ask for phone...2", 1);

                outlookContact.BusinessTelephoneNumber = sTel;
                Log.WriteLine("Try to ask for phone...3", 1);
            }
            Log.WriteLine("Phone asking was ended...", 1);

            if (de.Properties["title"].Count > 0)
            {
                outlookContact.JobTitle = de.Properties["title"][0].ToString();
            }
            if (de.Properties["wwwhomepage"].Count > 0)
            {
                outlookContact.WebPage = de.Properties["wwwhomepage"][0].ToString();
            }

            return outlookContact;
        }

        /// <summary>
        /// Returns every matching user, or null when the phone is blank, starts with "CO" or the
        /// search throws; callers must check for null before reading Count.
        /// </summary>
        public static SearchResultCollection FindAllContactsInAD(string phone)
        {
            SearchResultCollection src = null;

            try
            {
                Log.WriteLine("Try to FindAllContactsInAD phone=" + phone, 1);
                // The null test comes before StartsWith, so a null phone short-circuits instead of
                // throwing; both "" and null return the still-null src.
                if ((phone == "") || (phone == null) || phone.StartsWith("CO"))
                    return src;
                // Escaping makes the phone match literally: "555*1" becomes "555\2a1", so the
                // asterisk is not a wildcard and a stored value must equal the phone exactly.
                string escapedPhone = EscapeLdapFilterValue(phone);
                // No path is given, so the search starts from the default directory root rather
                // than a fixed server or container.
                DirectoryEntry searchRoot = new DirectoryEntry();
                DirectorySearcher dirSearch = new DirectorySearcher(searchRoot);
                dirSearch.CacheResults = true;

                // Matches user objects where any one of ten phone attributes equals the value;
                // ipphone is searched here although the contact copy does not read it.
                dirSearch.Filter = "(&(objectClass=user)" +
                        "(|(telephonenumber=" + escapedPhone +
                        ")(homephone=" + escapedPhone +
                        ")(ipphone=" + escapedPhone +
                        ")(internationalisdnnumber=" + escapedPhone +
                        ")(facsimiletelephonenumber=" + escapedPhone +
                        ")(mobile=" + escapedPhone +
                        ")(otherfacsimiletelephonenumber=" + escapedPhone +
                        ")(otherhomephone=" + escapedPhone +
                        ")(othermobile=" + escapedPhone +
                        ")(othertelephone=" + escapedPhone + ")))";

                src = dirSearch.FindAll();
                Log.WriteLine("FindAllContactsInAD result counter=" + src.Count, 1);
            }
            catch (System.Exception e)
            {
                // The exception is logged, not rethrown; if it came after FindAll, src already
                // holds the results and is still returned.
                String sOut = "Connect: FindAllContactsInAD: exception:\n" +
                  e.Message + "\nTarget:" +
                  e.TargetSite.ToString();
                Log.WriteLine(sOut, 1);
            }
            return src;
        }

        /// <summary>
        /// Same filter and blank-phone rules as FindAllContactsInAD, but returns only the first
        /// match; FindOne gives null when nothing matches, so null here means a blank phone, no
        /// match or a logged error.
        /// </summary>
        public static SearchResult FindOneContactInAD(string phone)
        {
            SearchResult sr = null;

            try
            {
                Log.WriteLine("Try to FindOneContactInAD phone=" + phone, 1);
                if ((phone == "") || (phone == null) || phone.StartsWith("CO"))
                    return sr;

                string escapedPhone = EscapeLdapFilterValue(phone);
                DirectoryEntry searchRoot = new DirectoryEntry();
                DirectorySearcher dirSearch = new DirectorySearcher(searchRoot);
                dirSearch.CacheResults = true;

                dirSearch.Filter = "(&(objectClass=user)" +
                        "(|(telephonenumber=" + escapedPhone +
                        ")(homephone=" + escapedPhone +
                        ")(ipphone=" + escapedPhone +
                        ")(internationalisdnnumber=" + escapedPhone +
                        ")(facsimiletelephonenumber=" + escapedPhone +
                        ")(mobile=" + escapedPhone +
                        ")(otherfacsimiletelephonenumber=" + escapedPhone +
                        ")(otherhomephone=" + escapedPhone +
                        ")(othermobile=" + escapedPhone +
                        ")(othertelephone=" + escapedPhone + ")))";

                sr = dirSearch.FindOne();
            }
            catch (System.Exception e)
            {
                String sOut = "Connect: FindOneContactInAD: exception:\n" +
                  e.Message + "\nTarget:" +
                  e.TargetSite.ToString() ;
                Log.WriteLine(sOut, 1);
            }
            return sr;
        }

        /// <summary>
        /// Replaces the five characters that carry meaning in a filter value with a backslash and
        /// two hex digits, so "(5)" becomes "\285\29"; the backslash itself is escaped too, so an
        /// input backslash cannot start a new escape.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\': sb.Append("\\5c"); break;
                    case '*': sb.Append("\\2a"); break;
                    case '(': sb.Append("\\28"); break;
                    case ')': sb.Append("\\29"); break;
                    case '\0': sb.Append("\\00"); break;
                    default: sb.Append(ch); break;
                }
            }
            return sb.ToString();
        }
    }
}
