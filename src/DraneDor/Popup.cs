using System;
using System.Drawing;
using System.DirectoryServices;
using System.Windows.Forms;
using DaldarenComLib;
using Microsoft.Office.Interop.Outlook;
using SolvoZa.Rtf;

namespace DraneDor
{
	/// <summary>
	/// The window of one call at the bottom right of the first screen: the caller's card, written
	/// as RTF, and a button that opens the Outlook contact or adds the directory user to them.
	/// </summary>
	public class Popup : Form
	{
		public int CallID;
		
		/// <summary>
		/// the number whose lookup result the popup shows
		/// </summary>
		public string Phone = "";
		
		private Popups popups;
		private RichTextBox card = new RichTextBox();
		private Button contactButton = new Button();
		private Timer closeTimer = new Timer();
		private ContactItem contact;
		private SearchResult contactFromAD;
		
		public Popup(int bottom, Popups popups, int call_id, RanCom rancom, Microsoft.Office.Interop.Outlook.Application outlookObject, Settings settings)
		{
			this.popups = popups;
			CallID = call_id;
			FormBorderStyle = FormBorderStyle.None;
			TopMost = true;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			Size = new Size(260, 110);
			card.ReadOnly = true;
			card.BorderStyle = BorderStyle.None;
			card.SetBounds(4, 4, 252, 74);
			contactButton.SetBounds(4, 82, 252, 24);
			contactButton.Visible = false;
			contactButton.Click += new EventHandler(contactButton_Click);
			Controls.Add(card);
			Controls.Add(contactButton);
			closeTimer.Tick += delegate { closeTimer.Stop(); Close(); };
			Reposition(bottom);
		}
		
		protected override bool ShowWithoutActivation
		{
			get { return true; }
		}
		
		public int GetTop()
		{
			return Top;
		}
		
		public void Display()
		{
			Show();
		}
		
		/// <summary>
		/// Places the popup with its lower edge at bottom.
		/// </summary>
		public void Reposition(int bottom)
		{
			Left = Screen.AllScreens[0].WorkingArea.Width - Width;
			Top = bottom - Height;
		}
		
		/// <summary>
		/// Shows the number only; the lookup still runs for it.
		/// </summary>
		public void SetPhone(string phone)
		{
			if(InvokeRequired)
			{
				BeginInvoke(new Action<string>(SetPhone), phone);
				return;
			}
			ShowCard(phone);
		}
		
		public void SetContact(ContactItem c, string phone)
		{
			Phone = phone;
			if(InvokeRequired)
			{
				BeginInvoke(new Action<ContactItem, string>(SetContact), c, phone);
				return;
			}
			contact = c;
			ShowCard(c.FirstName + " " + c.LastName, c.CompanyName, c.JobTitle, phone);
			LangUtils.SetControlText(contactButton, "popup_open_contact");
			contactButton.Visible = true;
		}
		
		public void SetContactFromAD(SearchResult sr, string phone)
		{
			Phone = phone;
			if(InvokeRequired)
			{
				BeginInvoke(new Action<SearchResult, string>(SetContactFromAD), sr, phone);
				return;
			}
			contactFromAD = sr;
			ShowCard(GetADValue(sr, "cn"), GetADValue(sr, "company"), GetADValue(sr, "title"), phone);
			LangUtils.SetControlText(contactButton, "popup_add_contact");
			contactButton.Visible = true;
		}
		
		/// <summary>
		/// Mono gives null for an attribute the user lacks.
		/// </summary>
		private static string GetADValue(SearchResult sr, string name)
		{
			ResultPropertyValueCollection values = sr.Properties[name];
			return (values != null && values.Count > 0) ? values[0].ToString() : "";
		}
		
		/// <summary>
		/// The first line in bold and colour, each other non-empty one below it.
		/// </summary>
		private void ShowCard(string title, params string[] lines)
		{
			RtfDocument doc = new RtfDocument();
			doc.ColorTable.Add(RtfColor.Auto);
			doc.ColorTable.Add(new RtfColor(0, 0, 160));
			RtfParagraph paragraph = new RtfParagraph();
			paragraph.Contents.Add(new RtfFormattedText(title) { Bold = true, ColorIndex = 1 });
			foreach(string line in lines)
			{
				if(StringUtils.IsEmptyString(line))
					continue;
				paragraph.Contents.Add(new RtfLineBreak());
				paragraph.Contents.Add(new RtfFormattedText(line));
			}
			doc.Contents.Add(paragraph);
			card.Rtf = doc.ToRtf();
		}
		
		private void contactButton_Click(object sender, EventArgs e)
		{
			try
			{
				if(contactFromAD != null)
				{
					contact = ADHelper.GetOutlookContactFromADContact(contactFromAD);
					contact.Save();
					contactFromAD = null;
					LangUtils.SetControlText(contactButton, "popup_open_contact");
				}
				contact.Display();
			}
			catch(System.Exception ex)
			{
				Log.WriteLine("Popup::contactButton_Click: " + ex.Message, 1);
				MessageBox.Show("Popup::" + ex.Message, "DraneDor");
			}
		}
		
		public void CloseAt(DateTime closeAt)
		{
			closeTimer.Interval = Math.Max(1, (int)(closeAt - DateTime.Now).TotalMilliseconds);
			closeTimer.Start();
		}
		
		/// <summary>
		/// Leaves the popups, which close the gap.
		/// </summary>
		public new void Close()
		{
			closeTimer.Stop();
			popups.RemovePopup(CallID);
			base.Close();
			popups.Reposition();
		}
	}
}
