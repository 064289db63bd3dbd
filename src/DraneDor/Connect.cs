/*
 * Connects a telephony component (rancom) to Outlook as an IDTExtensibility2 add-in. Outgoing
 * calls start from a toolbar button, a context menu or a contact inspector: a contact is taken
 * from the selection or looked up by a mail sender's address, and its numbers are offered in
 * DialForm2 and then dialled. Incoming call events open a popup per call id, record the number in
 * the call history, and search the collected Outlook contact folders, then Active Directory, on a
 * separate thread. applicationObject, rancom, popups, contactsFolders and the static settings are
 * shared by all these paths. OnConnection must set applicationObject before anything else runs,
 * and UninitHandlers releases the COM references at the end.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Extensibility;
using Microsoft.Office.Interop.Outlook;
using Office = Microsoft.Office.Core;
using Exception = System.Exception;

using System.DirectoryServices;

using SolvoZa.Rtf;
using DaldarenComLib;

namespace DraneDor
{
	/// <summary>
	///   The object for implementing an Add-in.
	///   The public class must be named "Connect".
	/// </summary>
	[GuidAttribute("0D3EB911-2563-4AEB-81EA-18CB641A49E3"), ProgIdAttribute("DraneDor.Connect")]
	public partial class Connect : Object, Extensibility.IDTExtensibility2
	{
		/// <summary>
		/// Set in OnConnection and read by every Outlook lookup; UninitHandlers sets it to null.
		/// </summary>
		private Microsoft.Office.Interop.Outlook.Application applicationObject;
		private object addInInstance;
		/// <summary>
		/// Dials, turns raw numbers into dialable form with ToDialable and supplies call info; set
		/// to null by UninitHandlers and when the demo period runs out.
		/// </summary>
		private RanCom rancom = null;
		/// <summary>
		/// Popups keyed by call id: DisplayPopup adds and shows them, rancom_CallInfoChanged fills
		/// in the contact, and rancom_CallStateChanged closes them.
		/// </summary>
		private Popups popups;
		private DialPlan dialPlan;
		private Office.CommandBarButton dialButton = null;
		private Office.CommandBarButton settingsButton = null;
		private ContextMenuItemClass contextMenuItem;
		/// <summary>
		/// Gets one entry per call-info change and is handed to every DialForm2.
		/// </summary>
		private CallsHistory callsHistory;
		private Microsoft.Office.Interop.Outlook.Inspectors myInspectors;
		/// <summary>
		/// Stays true unless CheckVersion reads a major version below 12.
		/// </summary>
		private bool IsFrom2007 = true; // if this addin is for Outlook 2007
		
		//explorer for Outlook 2007 
		private Microsoft.Office.Interop.Outlook.Explorer explorer;
		
		/// <summary>
		/// Loaded once when the class is first used, shared with the settings form, and written
		/// back to the file in UninitHandlers.
		/// </summary>
		public static Settings settings = SettingsSaver.LoadSettingsFromFile();
		
		/// <summary>
		/// flag is the currently registered user is a registered user
		/// if it is a demo version of a software
		/// </summary>
		private bool is_reg = true;
		
		/// <summary>
		/// start of the demo period
		/// </summary>
		private DateTime connectTime;	
		
		/// <summary>
		/// list of found contacts folders
		/// in outlook
		/// </summary>
		private ArrayList contactsFolders;
		//popup button in Inspector
		private Office.CommandBarButton inspectorButton = null;
		
		/// <summary>
		/// demo period for unregistered
		/// users in minutes
		/// </summary>
		private int demoPeriod = 15;
		
		/// <summary>
		/// Guards the loop over contactsFolders in FindContacts, which runs on the worker threads
		/// started by rancom_CallInfoChanged.
		/// </summary>
		private object contacts_locker;
		
		/// <summary>
		/// Stores the Outlook objects and hands them to popups and ADHelper. When the add-in is
		/// loaded after Outlook has already started, it calls OnStartupComplete itself so the same
		/// startup work still runs.
		/// </summary>
		public void OnConnection(object application, Extensibility.ext_ConnectMode connectMode, object addInInst, ref System.Array custom)
		{
			applicationObject = (Microsoft.Office.Interop.Outlook.Application)application;
			addInInstance = addInInst;
			
			// Must come after the assignment above because it reads Version from
			// applicationObject.
			CheckVersion();
			
			popups.outlookObject = applicationObject;
			
			ADHelper.applicationObject = applicationObject;
			
			// The cast to _Application gives access to Inspectors.
			myInspectors = ((Microsoft.Office.Interop.Outlook._Application)applicationObject).Inspectors;
			
			if(connectMode != Extensibility.ext_ConnectMode.ext_cm_Startup)
			{
				OnStartupComplete(ref custom);
			}
		}
		
		/// <summary>
		/// Parses the part of the version before the first dot. For example, "12.0.6423" gives 12
		/// and leaves the flag true, while "11.0.8000" gives 11 and clears it. A non-numeric
		/// version throws, and the empty catch leaves the default of true.
		/// </summary>
		private void CheckVersion()
		{
			try
			{
				String ver = ((Microsoft.Office.Interop.Outlook._Application)applicationObject).Version;
				String[] parts = ver.Split(new char[]{'.'});
				if(parts.Length < 1)
					return;
				int version = Int32.Parse(parts[0]);
				if(version < 12) // if version of outlook is before 2007
					IsFrom2007 = false;
			}
			catch
			{}
		}
		
		/// <summary>
		///     Implements the OnDisconnection method of the IDTExtensibility2 interface.
		///     Receives notification that the Add-in is being unloaded.
		///     If the disconnect mode is not ext_DisconnectMode.ext_dm_HostShutdown, 
		///     then OnBeginShutdown is called.
		/// </summary>
		/// <param name="disconnectMode">
		///     Describes how the Add-in is being unloaded.
		/// </param>
		/// <param name="custom">
		///     Array of parameters that are host application specific.
		/// </param>
		public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref System.Array custom)
		{
			// Exceptions are logged rather than passed back to the host.
			try
			{
				if(disconnectMode != Extensibility.ext_DisconnectMode.ext_dm_HostShutdown)
				{
					OnBeginShutdown(ref custom);
				}
			}
			catch(Exception ex)
			{
				Log.WriteLine("Connect::OnDisconnection: exception: " + ex.Message, 1);
			}
		}
		
		/// <summary>
		/// Disconnects the telephony component and saves settings first, then releases each held
		/// COM object and nulls its field. The steps share one try block, so an exception at any
		/// step skips all the steps after it and is only logged.
		/// </summary>
		private void UninitHandlers()
		{
			try
			{
				if(rancom != null)
					rancom.Disconnect();
				SettingsSaver.SaveSettingsToFile(Connect.settings);
				contextMenuItem.CleanUp();
				rancom = null;
				
				myInspectors = null;
				StringUtils.CleanupObject2(settingsButton);
				settingsButton = null;
				StringUtils.CleanupObject2(dialButton);
				dialButton = null;
				StringUtils.CleanupObject2(inspectorButton);
				inspectorButton = null;
				applicationObject = null;
				StringUtils.CleanupObject2(addInInstance);
				addInInstance = null;
				StringUtils.CleanupObject2(explorer);
				explorer = null;
				popups.CleanUp();
				
				// Each collected folder is released once and its slot nulled; the list keeps its
				// length.
				for(int i = 0; i < contactsFolders.Count; i++)
				{
					Marshal.ReleaseComObject(contactsFolders[i]);
					contactsFolders[i] = null;
				}
				
				// Forces a collection so that runtime wrappers no longer referenced can give up
				// their COM references.
				GC.Collect();
			}
			catch(Exception ex)
			{
				Log.WriteLine("UninitHandlers:exception: " + ex.Message, 1);
			}
		}
		
		/// <summary>
		///    Implements the OnAddInsUpdate method of the IDTExtensibility2 interface.
		///    Receives notification when the collection of Add-ins has changed.
		/// </summary>
		/// <param name="custom">
		///    Array of parameters that are host application specific.
		/// </param>
		public void OnAddInsUpdate(ref System.Array custom)
		{
		}

		/// <summary>
		/// Closing the explorer runs the full teardown.
		/// </summary>
		private void Explorer_Close()
		{
			UninitHandlers();
		}
		
		/// <summary>
		///    Implements the OnBeginShutdown method of the IDTExtensibility2 interface.
		///    Receives notification that the host application is being unloaded.
		/// </summary>
		/// <param name="custom">
		///    Array of parameters that are host application specific.
		/// </param>
		public void OnBeginShutdown(ref System.Array custom)
		{
		}
		
		private void DialButtonClick(Office.CommandBarButton cmdBarbutton, ref bool cancel)
		{
			try
			{
				DialClick();
			}
			catch(Exception ex)
			{
				MessageBox.Show("DialButtonClick::" + ex.Message, "DraneDor");
			}
		}
		
		private void InspectorButtonClick(Office.CommandBarButton cmdBarbutton, ref bool cancel)
		{
			try
			{
				// The button's Parent.Parent is taken as the inspector. An open item that is not a
				// contact fails the cast and ends up in the message box below.
				Microsoft.Office.Interop.Outlook.ContactItem myContact = (Microsoft.Office.Interop.Outlook.ContactItem)((Microsoft.Office.Interop.Outlook.Inspector)cmdBarbutton.Parent.Parent).CurrentItem;
				DisplayDialForm2(myContact);
				StringUtils.CleanupObject2(myContact);
				myContact = null;
			}
			catch(Exception ex)
			{
				MessageBox.Show("InspectorButtonClick::" + ex.Message, "DraneDor");
			}
		}
		
		/// <summary>
		/// Fills the combo box with the contact's numbers, in the fixed order below, then shows the
		/// form modally. It dials only when the user confirms with a non-empty number. With a null
		/// contact the list stays empty and the user types the number.
		/// </summary>
		private void DisplayDialForm2(Microsoft.Office.Interop.Outlook.ContactItem myContact)
		{
			try
			{
				using DialForm2 df = new DialForm2(dialPlan, callsHistory);
				
				df.comboBox1.Items.Clear();
							
				if(myContact != null)
				{
					AddPhone(myContact.PrimaryTelephoneNumber, df);
					AddPhone(myContact.CompanyMainTelephoneNumber, df);
					AddPhone(myContact.BusinessTelephoneNumber, df);
					AddPhone(myContact.Business2TelephoneNumber, df);
					AddPhone(myContact.HomeTelephoneNumber, df);
					AddPhone(myContact.Home2TelephoneNumber, df);
					AddPhone(myContact.MobileTelephoneNumber, df);
					AddPhone(myContact.AssistantTelephoneNumber, df);
					AddPhone(myContact.CallbackTelephoneNumber, df);
					AddPhone(myContact.CarTelephoneNumber, df);
					AddPhone(myContact.OtherTelephoneNumber, df);
					AddPhone(myContact.RadioTelephoneNumber, df);
					AddPhone(myContact.TTYTDDTelephoneNumber, df);
					AddPhone(myContact.BusinessFaxNumber, df);
					AddPhone(myContact.HomeFaxNumber, df);
				}
				
				// The first number added is preselected, so the primary number wins when it is
				// set.
				if(df.comboBox1.Items.Count > 0)
				{
					df.comboBox1.Text = (string)(df.comboBox1.Items[0]);
				}

				df.ShowDialog();
				
				// A failed dial shows a localized message here instead of reaching the outer
				// handler.
				if (df.DialogResult == DialogResult.OK && df.phone != "")
				{
					try
					{
						rancom.Dial(df.phone);
					}
					catch
					{
						MessageBox.Show(LangUtils.GetMessage("main_dialfailed"));
					}
				}
			}
			catch(Exception ex)
			{
				Log.WriteLine("DisplayDialForm2:exception: " + ex.Message, 1);
				MessageBox.Show("DisplayDialForm2::" + ex.Message, "DraneDor");
			}
		}

		/// <summary>
		/// Skips null and empty fields, strips formatting, then converts to dialable form. For
		/// example, "+1 (555) 123-4567" becomes "15551234567" before ToDialable.
		/// </summary>
		private void AddPhone(string phone, DialForm2 form)
		{
			if(String.IsNullOrEmpty(phone))
				return;
			phone = CleanPhone(phone);
			form.AddPhone(rancom.ToDialable(phone));
		}

		private void rancom_NewCall(int call_id)
		{
			Log.WriteLine("New call... call_id=" + call_id, 1);
		}
		
		/// <summary>
		/// Does nothing when show_popup is off. Otherwise it creates and shows the popup for the
		/// call id first, then sets the converted number after a 100 ms pause.
		/// </summary>
		public void DisplayPopup(string phone, int call_id)
		{
			Log.WriteLine("DisplayPopup... phone=" + phone + " call_id=" + call_id, 1);
			
			try
			{
				if(!Connect.settings.show_popup)
					return;
				
				string dialable_phone = rancom.ToDialable(phone);
				
				popups.Add(call_id);
				popups.Display(call_id);
				System.Threading.Thread.Sleep(100); // wait a moment until the popup shows up
				popups.SetPhone(call_id, dialable_phone);
			}
			catch(Exception ex)
			{
				Log.WriteLine("Connect:DisplayPopup:Exception: " + ex.Message, 1);
				MessageBox.Show("DisplayPopup::" + ex.Message, "DraneDor");
			}
		}

		/// <summary>
		/// Removes only parentheses, spaces, plus signs and hyphens; dots, letters and other
		/// characters stay. For example, "+44 20-7946" becomes "44207946".
		/// </summary>
		private string CleanPhone(string phone)
		{
			phone = phone.Replace("(","");
			phone = phone.Replace(")","");
			phone = phone.Replace(" ","");
			phone = phone.Replace("+","");
			phone = phone.Replace("-","");
			return phone;
		}
		
		/// <summary>
		/// When the user is not registered and connectTime is set, each event first checks the demo
		/// period. For example, with connectTime at 10:00 and an event at 10:16, 16 minutes exceeds
		/// demoPeriod of 15, so the component is disconnected and later events find rancom null.
		/// </summary>
		private void rancom_CallStateChanged(int call_id, CallState call_state)
		{
			Log.WriteLine("rancom_CallStateChanged... call_id=" + call_id + " call_state=" + call_state, 1);
			
			try
			{
				if(!is_reg && connectTime != DateTime.MinValue)
				{
					if((DateTime.Now - connectTime).TotalMinutes > demoPeriod)
					{
						MessageBox.Show(LangUtils.GetMessage("main_demo_time_elapsed") , "DraneDor", MessageBoxButtons.OK, MessageBoxIcon.Error);
						rancom.Disconnect();
						rancom = null;
						return;
					}
				}
				
				// The Incoming state alone is not enough; the call info must also mark the call as
				// incoming before a popup opens.
				if(call_state == CallState.Incoming)
				{
					CallInfo info = rancom.GetCallInfo(call_id);
					if(info.IsIncoming != 0)
					{
						DisplayPopup(info.Phone, call_id);
					}
				}
				
				if(call_state == CallState.Closed)
				{
					// A delay of 0 closes the popup at once, any other value that many seconds
					// after the call ends.
					if(Connect.settings.popup_close_delay == 0)
					{
						popups.Close(call_id);
					}
					else
					{
						// For example, a delay of 5 schedules the close for five seconds after
						// this event.
						popups.CloseAt(call_id, DateTime.Now.AddSeconds(Connect.settings.popup_close_delay));
					}
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show("rancom_CallStateChanged::" + ex.Message, "DraneDor");
			}
		}
		
		/// <summary>
		/// The form gets the shared settings, the popups, this Connect and the Outlook application.
		/// </summary>
		private void settingsButton_Click(Office.CommandBarButton Ctrl, ref bool CancelDefault)
		{
			try
			{
				SettingsForm sf = new SettingsForm(settings, popups, this, applicationObject);
				sf.ShowDialog();
			}
			catch (Exception ex)
			{
				MessageBox.Show("settingsButton_Click::" + ex.Message, "DraneDor");
			}
		}
		
		/// <summary>
		/// Records the call's number in the history. It starts a contact lookup only when the
		/// number differs from the one the popup already shows, so repeated info events for the
		/// same number do not search again. Exceptions are only logged.
		/// </summary>
		private void rancom_CallInfoChanged(int call_id)
		{
			Log.WriteLine("rancom_CallInfoChanged... call_id=" + call_id, 1);
			
			try
			{
				ThreadStart findcontact = null;
				
				CallInfo info = rancom.GetCallInfo(call_id);
				
				Log.WriteLine("rancom_CallInfoChanged::GetCallInfo  thread[" + Thread.CurrentThread.ManagedThreadId + "]  ", 1);
				Log.WriteLine("Phone:" + info.Phone + " CO:" + info.CO + " IsIncoming:" + info.IsIncoming +
				              " IsInternal:" + info.IsInternal + " CallerId:" + info.CallerId + " CalledId:" + info.CalledId + " ConnectedId:" + info.ConnectedId, 1);
				string phone_dialable = rancom.ToDialable(info.Phone);
				
				Log.WriteLine("rancom_CallInfoChanged::ToDialable  thread[" + Thread.CurrentThread.ManagedThreadId + "]  ", 1);
				
				callsHistory.Add(phone_dialable, info.IsIncoming == 1);
				
				Log.WriteLine("rancom_CallInfoChanged::AddToHistory  thread[" + Thread.CurrentThread.ManagedThreadId + "]  ", 1);
				
				if(phone_dialable != popups.GetPhone(call_id))
				{
					if(findcontact == null)
					{
						// Runs on its own thread and captures phone_dialable and call_id. The
						// first Outlook match is used; Active Directory is searched only when
						// Outlook finds none, and its result only when it has properties.
						findcontact = delegate()
						{
							ArrayList contacts = FindContacts(phone_dialable);
							
							Log.WriteLine("rancom_CallInfoChanged::FindContacts", 1);
							if(contacts.Count > 0)
							{
								Log.WriteLine("rancom_CallInfoChanged::ContactFound", 1);
								popups.SetContact(call_id, (ContactItem)contacts[0], phone_dialable);
								Log.WriteLine("rancom_CallInfoChanged::ContactWasSet", 1);
							}
							else
							{
								Log.WriteLine("rancom_CallInfoChanged::FindContactsInAD", 1);
								SearchResult res = ADHelper.FindOneContactInAD(phone_dialable);
								Log.WriteLine("rancom_CallInfoChanged::FindContactsInAD ends", 1);
								if(res != null)
								{
									if(res.Properties.Count > 0)
									{
										Log.WriteLine("rancom_CallInfoChanged::ContactInAD found", 1);
										popups.SetContactFromAD(call_id, res, phone_dialable);
										Log.WriteLine("rancom_CallInfoChanged::ContactFromAD was set", 1);
									}
								}
							}
						};
					}
					
					// The thread is started and not waited on, so this handler returns while the
					// lookup runs.
					Thread th = new Thread(findcontact);
					Log.WriteLine("New thread: " + th.ManagedThreadId, 1);
					th.Start();
				}
			}
			catch(Exception ex)
			{
				Log.WriteLine("rancom_CallInfoChanged::" + ex.Message + "\ncall_id=" + call_id.ToString(), 1);
			}
		}

		/// <summary>
		/// Depth-first walk that appends every folder whose default item type is contact and then
		/// descends into its subfolders, so contact folders nested under other folders are found
		/// too. It adds to the caller's list without clearing it.
		/// </summary>
		private void GetContactsFolders(Microsoft.Office.Interop.Outlook.Folders folders, ref ArrayList contactsFolders)
		{
			foreach(Microsoft.Office.Interop.Outlook.MAPIFolder folder in folders)
			{
				if(folder.DefaultItemType == Microsoft.Office.Interop.Outlook.OlItemType.olContactItem)
				{
					contactsFolders.Add(folder);
				}
				GetContactsFolders(folder.Folders, ref contactsFolders);
			}
		}

		/// <summary>
		/// Doubles single quotes so the value fits inside a quoted filter literal, for example
		/// "O'Brien" becomes "O''Brien"; null is returned unchanged.
		/// </summary>
		private static string EscapeQueryValue(string value)
		{
			return value == null ? value : value.Replace("'", "''");
		}

		/// <summary>
		/// Builds one DASL filter over sixteen phone properties and collects every matching item
		/// from all folders in contactsFolders. On an exception it logs and returns whatever was
		/// collected before.
		/// </summary>
		public ArrayList FindContacts(string phone)
		{
			ArrayList contacts = new ArrayList();
			try
			{
				// Null, empty and "CO"-prefixed numbers return the empty list without a search.
				if((phone == "") || (phone == null) || (phone.StartsWith("CO")))
					return contacts;
				
				// The unescaped value is kept because the length checks below must not count the
				// doubled quotes.
				string rawPhone = phone;
				phone = EscapeQueryValue(phone);
				
				string query;

				// Numbers of up to four characters must match exactly. Longer ones match as a
				// suffix, so "5551234567" also finds a stored "15551234567".
				if(rawPhone.Length <= 4)
				{
					query = "\"urn:schemas:contacts:organizationmainphone\" = '" + phone + "'";
					query += " OR \"urn:schemas:contacts:officetelephonenumber\" = '" + phone + "'";
					query += " OR \"urn:schemas:contacts:office2telephonenumber\" = '" + phone + "'";
					query += " OR \"urn:schemas:contacts:homePhone\" = '" + phone + "'";
					query += " OR \"urn:schemas:contacts:homephone2\" = '" + phone + "'";
					query += " OR \"http://schemas.microsoft.com/mapi/proptag/0x3A1C001E\" = '" + phone + "'";
					query += " OR \"urn:schemas:contacts:secretaryphone\" = '" + phone + "'";
					query += " OR \"urn:schemas:contacts:callbackphone\" = '" + phone + "'";
					query += " OR \"urn:schemas:contacts:otherTelephone\" = '" + phone + "'";
					query += " OR \"urn:schemas:contacts:facsimiletelephonenumber\" = '" + phone + "'";
					query += " OR \"urn:schemas:contacts:homefax\" = '" + phone + "'";
					query += " OR \"urn:schemas:contacts:telexnumber\" = '" + phone + "'";
					query += " OR \"urn:schemas:contacts:otherfax\" = '" + phone + "'";
					query += " OR \"urn:schemas:contacts:othermobile\" = '" + phone + "'";
					query += " OR \"urn:schemas:contacts:telephoneNumber\" = '" + phone + "'";
					query += " OR \"urn:schemas:contacts:telephonenumber2\" = '" + phone + "'";
				}
				else
				{
					query = "\"urn:schemas:contacts:organizationmainphone\" like '%" + phone + "'";
					query += " OR \"urn:schemas:contacts:officetelephonenumber\" like '%" + phone + "'";
					query += " OR \"urn:schemas:contacts:office2telephonenumber\" like '%" + phone + "'";
					query += " OR \"urn:schemas:contacts:homePhone\" like '%" + phone + "'";
					query += " OR \"urn:schemas:contacts:homephone2\" like '%" + phone + "'";
					query += " OR \"http://schemas.microsoft.com/mapi/proptag/0x3A1C001E\" like '%" + phone + "'";
					query += " OR \"urn:schemas:contacts:secretaryphone\" like '%" + phone + "'";
					query += " OR \"urn:schemas:contacts:callbackphone\" like '%" + phone + "'";
					query += " OR \"urn:schemas:contacts:otherTelephone\" like '%" + phone + "'";
					query += " OR \"urn:schemas:contacts:facsimiletelephonenumber\" like '%" + phone + "'";
					query += " OR \"urn:schemas:contacts:homefax\" like '%" + phone + "'";
					query += " OR \"urn:schemas:contacts:telexnumber\" like '%" + phone + "'";
					query += " OR \"urn:schemas:contacts:otherfax\" like '%" + phone + "'";
					query += " OR \"urn:schemas:contacts:othermobile\" like '%" + phone + "'";
					query += " OR \"urn:schemas:contacts:telephoneNumber\" like '%" + phone + "'";
					query += " OR \"urn:schemas:contacts:telephonenumber2\" like '%" + phone + "'";
					
					if(rawPhone.Length == 10 || rawPhone.Length == 11)
					{
						// For example, "15551234567" (11 characters) gives pos 1, then "555",
						// "123" and "4567", which are formatted below as "(555) 123-4567" and
						// searched in fifteen properties.
						int pos = rawPhone.Length - 10;
						string p1, p2, p3;
						
						p1 = rawPhone.Substring(pos, 3);
						p2 = rawPhone.Substring(pos+3, 3);
						p3 = rawPhone.Substring(pos+6, 4);
						
						string google_phone = EscapeQueryValue("(" + p1 + ") " + p2 + "-" + p3);
						
						query += " OR \"urn:schemas:contacts:officetelephonenumber\" like '%" + google_phone + "'";
						query += " OR \"urn:schemas:contacts:office2telephonenumber\" like '%" + google_phone + "'";
						query += " OR \"urn:schemas:contacts:homePhone\" like '%" + google_phone + "'";
						query += " OR \"urn:schemas:contacts:homephone2\" like '%" + google_phone + "'";
						query += " OR \"http://schemas.microsoft.com/mapi/proptag/0x3A1C001E\" like '%" + google_phone + "'";
						query += " OR \"urn:schemas:contacts:secretaryphone\" like '%" + google_phone + "'";
						query += " OR \"urn:schemas:contacts:callbackphone\" like '%" + google_phone + "'";
						query += " OR \"urn:schemas:contacts:otherTelephone\" like '%" + google_phone + "'";
						query += " OR \"urn:schemas:contacts:facsimiletelephonenumber\" like '%" + google_phone + "'";
						query += " OR \"urn:schemas:contacts:homefax\" like '%" + google_phone + "'";
						query += " OR \"urn:schemas:contacts:telexnumber\" like '%" + google_phone + "'";
						query += " OR \"urn:schemas:contacts:otherfax\" like '%" + google_phone + "'";
						query += " OR \"urn:schemas:contacts:othermobile\" like '%" + google_phone + "'";
						query += " OR \"urn:schemas:contacts:telephoneNumber\" like '%" + google_phone + "'";
						query += " OR \"urn:schemas:contacts:telephonenumber2\" like '%" + google_phone + "'";
					}
				}

				// The "@SQL=" prefix makes Restrict read the filter as DASL syntax.
				query = "@SQL=" + query;
				
				Log.WriteLine("SQL query=" + query, 1);
				
				lock(contacts_locker)
				{
					foreach(Microsoft.Office.Interop.Outlook.MAPIFolder folder in contactsFolders)
					{
						Microsoft.Office.Interop.Outlook.Items items = folder.Items.Restrict(query);
						
						Log.WriteLine("FindContacts::num of items found=" + items.Count, 1);
						
						foreach(object itm in items)
						{
							contacts.Add(itm);							
						}
						// The filtered collection for each folder is released before moving to the
						// next folder.
						StringUtils.CleanupObject2(items);
						items = null;
					}
				}
			}
			catch(Exception ex)
			{
				string str = "Connect: FindContacts: exception:\n" + ex.Message + "\nTarget:" + ex.TargetSite;
				Log.WriteLine(str, 1);
			}
			
			return contacts;
		}

		
		/// <summary>
		/// Reloads the captions from LangUtils for whichever buttons exist.
		/// </summary>
		public void ChangeLang()
		{
			if(dialButton != null)
				dialButton.Caption = LangUtils.GetMessage("main_dial");
			
			if(settingsButton != null)
				settingsButton.Caption = LangUtils.GetMessage("settings_title");
		}

		private void contextMenuItem_MenuClick(object sender, EventArgs e)
		{
			DialClick();
		}
		
		/// <summary>
		/// Builds a fresh folder list from the MAPI namespace instead of using the shared
		/// contactsFolders. It returns the first contact whose Email1, Email2 or Email3 address
		/// matches, or null; Outlook collections are 1-based, hence items[1].
		/// </summary>
		private ContactItem GetContactByEmail(string email)
		{
			ContactItem res = null;
			
			NameSpace mapiNamespace = applicationObject.GetNamespace("MAPI");
			ArrayList contactsFolders = new ArrayList();
			GetContactsFolders(mapiNamespace.Folders, ref contactsFolders);
			
			email = EscapeQueryValue(email);
			string filter = "[Email1Address] = '" + email + "' OR [Email2Address] = '" + email + "' OR [Email3Address] = '" + email + "'";
			
			foreach(MAPIFolder folder in contactsFolders)
			{
				Items items = folder.Items.Restrict(filter);
				if(items.Count != 0)
				{
					res = (ContactItem)items[1];
					break;
				}
				StringUtils.CleanupObject2(items);
				items = null;
			}

			StringUtils.CleanupObject2(mapiNamespace);
			mapiNamespace = null;
			
			for(int i = 0; i < contactsFolders.Count; i++)
			{
				StringUtils.CleanupObject2(contactsFolders[i]);
				contactsFolders[i] = null;
			}			
			
			return res;
		}
		
		/// <summary>
		/// Uses the first selected item in the active explorer. A contact is used directly, and a
		/// mail item leads to a lookup by the sender's address. Any other item, or an error while
		/// reading the selection, opens the dial form with no contact.
		/// </summary>
		private void DialClick()
		{
			try
			{
				ContactItem selectedContact = null;
				try
				{
					if(applicationObject.ActiveExplorer().Selection.Count != 0)
					{
						if(applicationObject.ActiveExplorer().Selection[1] is ContactItem)
						{
							selectedContact = (ContactItem)applicationObject.ActiveExplorer().Selection[1];
						}
						if(applicationObject.ActiveExplorer().Selection[1] is MailItem)
						{
							MailItem mi = (MailItem)applicationObject.ActiveExplorer().Selection[1];
							selectedContact = GetContactByEmail(mi.SenderEmailAddress);
						}
					}
				}
				catch(Exception)
				{}
	
				DisplayDialForm2(selectedContact);
				StringUtils.CleanupObject2(selectedContact);
				selectedContact = null;
			}
			catch(Exception ex)
			{
				MessageBox.Show("DialClick::" + ex.Message, "DraneDor");
			}
		}

		/// <summary>
		/// Returns the "Daldaren" toolbar of the active explorer and creates it when the lookup by
		/// name throws. Returns null when there is no active explorer.
		/// </summary>
		private Office.CommandBar GetOrCreateDaldarenBar()
		{
			Explorer explorer = applicationObject.ActiveExplorer();
			
			if(explorer == null)
			{
				StringUtils.CleanupObject2(explorer);
				explorer = null;
				return null;
			}
			
			Microsoft.Office.Core.CommandBars cBars = explorer.CommandBars;
			
			Office.CommandBar DaldarenBar = null;
			try
			{
				// Looking up a missing bar by name throws, and the catch creates it. Passing false
				// as the last argument makes the new bar non-temporary, and only a newly created
				// bar is made visible here.
				DaldarenBar = cBars["Daldaren"];
			}
			catch(Exception)
			{
				try
				{
					DaldarenBar = cBars.Add("Daldaren", Microsoft.Office.Core.MsoBarPosition.msoBarTop, Type.Missing, false);
				}
				catch(Exception ex)
				{
					MessageBox.Show("Exception " + ex.Message);
				}
				if(DaldarenBar != null)
					DaldarenBar.Visible = true;
			}

			StringUtils.CleanupObject2(cBars);
			cBars = null;
			StringUtils.CleanupObject2(explorer);
			explorer = null;
			return DaldarenBar;
		}

		/// <summary>
		/// The flag is cleared before the form opens, so the settings form is shown only once as
		/// long as the settings are saved later.
		/// </summary>
		private void FirstRunHelp()
		{
			if(settings.first_run)
			{
				settings.first_run = false;
				SettingsForm sf = new SettingsForm(settings, popups, this, applicationObject);
				sf.ShowDialog();
			}
		}
		
		/// <summary>
		/// Both connection events re-evaluate the dial button from the PBX state.
		/// </summary>
		private void rancom_PbxConnectionStatusChanged(bool status)
		{
			Log.WriteLine("PBX connection status changed... new status=" + status, 1);
			EnDisableButton();
		}

		private void rancom_ServerConnectionStatusChanged(bool status)
		{
			Log.WriteLine("Daldaren Server connection status changed... new status=" + status, 1);
			EnDisableButton();
		}

		/// <summary>
		/// The dial button is enabled exactly when IsConnectedToPbx returns true, even when the
		/// event came from the server connection.
		/// </summary>
		private void EnDisableButton()
		{
			if(rancom.IsConnectedToPbx())
				dialButton.Enabled = true;
			else
				dialButton.Enabled = false;
		}
	}
}
