/*
 * Builds the add-in's parts and wires it into the host. The constructor creates the RanCom object,
 * the popups and the call history. OnStartupComplete then applies the logging and language
 * settings, collects the contacts folders, adds the Dial and settings toolbar buttons, the context
 * menu item and the inspector hook, and attaches the RanCom event handlers before Connect is
 * called. The fields set here are shared with the class's other methods.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Office = Microsoft.Office.Core;
using Exception = System.Exception;
using DaldarenComLib;

namespace DraneDor
{
	public partial class Connect
	{
		/// <summary>
		/// OnConnection already uses popups, so they are made with the add-in.
		/// </summary>
		public Connect()
		{
			rancom = new RanCom();
			// The popups get the same RanCom instance, so rancom must be created first.
			popups = new Popups(rancom, settings);
			callsHistory = new CallsHistory();
		}
		
		/// <summary>
		/// Implements the OnStartupComplete method of the IDTExtensibility2 interface: loads the
		/// language, finds the contacts folders, adds the toolbar, the context menu item and the
		/// inspectors' button, and connects to the Daldaren server.
		/// </summary>
		public void OnStartupComplete(ref System.Array custom)
		{
			try
			{
				// Logging is set up first, so the later steps log at the chosen level.
				if(settings.log_on)
					Log.On();
				else
					Log.Off();
				Log.SetLogLevel(settings.log_level);
				LangUtils.Load(settings.lang);
				
				contacts_locker = new object();
				contactsFolders = new ArrayList();
				NameSpace mapiNamespace = applicationObject.GetNamespace("MAPI");
				// The folders are gathered into the list, and the namespace is released at once
				// because only the list is kept.
				GetContactsFolders(mapiNamespace.Folders, ref contactsFolders);
				StringUtils.CleanupObject2(mapiNamespace);
				dialPlan = new DialPlan();
				
				Office.CommandBar bar = GetOrCreateDaldarenBar();
				// Without a bar, both toolbar buttons are skipped and their fields stay null.
				if(bar != null)
				{
					dialButton = AddButton(bar, "main_dial");
					dialButton.Click += new Office._CommandBarButtonEvents_ClickEventHandler(DialButtonClick);
					settingsButton = AddButton(bar, "settings_title");
					settingsButton.Click += new Office._CommandBarButtonEvents_ClickEventHandler(settingsButton_Click);
				}
				
				contextMenuItem = new ContextMenuItemClass();
				contextMenuItem.Init(applicationObject.ActiveExplorer());
				contextMenuItem.MenuClick += new EventHandler(contextMenuItem_MenuClick);
				
				myInspectors.NewInspector += new InspectorsEvents_NewInspectorEventHandler(myInspectors_NewInspector);
				
				if(IsFrom2007)
				{
					explorer = applicationObject.ActiveExplorer();
					((ExplorerEvents_10_Event)explorer).Close += new ExplorerEvents_10_CloseEventHandler(Explorer_Close);
				}
				
				// The handlers are attached before Connect, so status events raised while
				// connecting reach them.
				rancom.NewCall += new _IRanComEvents_NewCallEventHandler(rancom_NewCall);
				rancom.CallStateChanged += new _IRanComEvents_CallStateChangedEventHandler(rancom_CallStateChanged);
				rancom.CallInfoChanged += new _IRanComEvents_CallInfoChangedEventHandler(rancom_CallInfoChanged);
				rancom.PbxConnectionStatusChanged += new _IRanComEvents_PbxConnectionStatusChangedEventHandler(rancom_PbxConnectionStatusChanged);
				rancom.ServerConnectionStatusChanged += new _IRanComEvents_ServerConnectionStatusChangedEventHandler(rancom_ServerConnectionStatusChanged);
				rancom.Connect();
				connectTime = DateTime.Now;
				is_reg = rancom.IsRegistered();
				EnDisableButton();
				
				FirstRunHelp();
			}
			catch(Exception ex)
			{
				Log.WriteLine("OnStartupComplete:exception: " + ex.Message, 1);
				MessageBox.Show("OnStartupComplete::" + ex.Message, "DraneDor");
			}
		}
		
		private Office.CommandBarButton AddButton(Office.CommandBar bar, string key)
		{
			// The final true makes the button temporary, so Office drops it when the host closes.
			Office.CommandBarButton button = (Office.CommandBarButton)bar.Controls.Add(Office.MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
			button.Caption = LangUtils.GetMessage(key);
			return button;
		}
		
		/// <summary>
		/// Puts the Dial button on every contact's inspector.
		/// </summary>
		private void myInspectors_NewInspector(Inspector inspector)
		{
			try
			{
				if(!(inspector.CurrentItem is ContactItem))
					return;
				// Every contact inspector gets its own bar, but inspectorButton keeps only the
				// latest button.
				Office.CommandBar bar = inspector.CommandBars.Add("Daldaren", Office.MsoBarPosition.msoBarTop, Type.Missing, true);
				inspectorButton = AddButton(bar, "main_dial");
				inspectorButton.Click += new Office._CommandBarButtonEvents_ClickEventHandler(InspectorButtonClick);
				bar.Visible = true;
			}
			catch(Exception ex)
			{
				Log.WriteLine("myInspectors_NewInspector:exception: " + ex.Message, 1);
			}
		}
	}
}
