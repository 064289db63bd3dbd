/*
 * A fixed dialog where the user picks or types a number. AddPhone fills the combo box, the list
 * shows a copy of the call history, and choosing a row copies that call's number into the combo
 * box. Dial passes the combo box text through the dial plan, stores the result in phone and closes
 * with OK; Cancel closes and leaves phone empty.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using DaldarenComLib;

namespace DraneDor
{
	/// <summary>
	/// Offers a contact's numbers and the recent calls; Dial leaves the dialable number in phone.
	/// </summary>
	public class DialForm2 : Form
	{
		public ComboBox comboBox1 = new ComboBox();
		
		/// <summary>
		/// the number to dial, empty until Dial is pressed
		/// </summary>
		public string phone = "";
		
		private DialPlan dialPlan;
		private ArrayList calls;
		private Label historyLabel = new Label();
		private ListBox historyList = new ListBox();
		private Button dialButton = new Button();
		private Button cancelButton = new Button();
		
		public DialForm2(DialPlan dialPlan, CallsHistory callsHistory)
		{
			this.dialPlan = dialPlan;
			// The copy keeps the list's row indexes matching calls while the dialog is open.
			calls = (ArrayList)callsHistory.calls.Clone();
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new System.Drawing.Size(260, 220);
			comboBox1.SetBounds(10, 10, 240, 24);
			historyLabel.SetBounds(10, 40, 240, 18);
			historyList.SetBounds(10, 60, 240, 114);
			dialButton.SetBounds(90, 184, 75, 26);
			cancelButton.SetBounds(175, 184, 75, 26);
			foreach(CallsHistoryRecord rec in calls)
				historyList.Items.Add(LangUtils.GetMessage(rec.is_incoming ? "dial_incoming" : "dial_outgoing") + "  " + rec.phone);
			historyList.SelectedIndexChanged += new EventHandler(historyList_SelectedIndexChanged);
			dialButton.Click += new EventHandler(dialButton_Click);
			cancelButton.DialogResult = DialogResult.Cancel;
			AcceptButton = dialButton;
			CancelButton = cancelButton;
			Controls.AddRange(new Control[] { comboBox1, historyLabel, historyList, dialButton, cancelButton });
			LangUtils.SetControlText(this, "dial_title");
			LangUtils.SetControlText(historyLabel, "dial_history");
			LangUtils.SetControlText(dialButton, "main_dial");
			LangUtils.SetControlText(cancelButton, "dial_cancel");
		}
		
		/// <summary>
		/// Lists a number once; empty ones are skipped.
		/// </summary>
		public void AddPhone(string phone)
		{
			if(!StringUtils.IsEmptyString(phone) && !comboBox1.Items.Contains(phone))
				comboBox1.Items.Add(phone);
		}
		
		private void historyList_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The index is -1 when the selection is cleared, and then the text is left alone.
			if(historyList.SelectedIndex >= 0)
				comboBox1.Text = ((CallsHistoryRecord)calls[historyList.SelectedIndex]).phone;
		}
		
		private void dialButton_Click(object sender, EventArgs e)
		{
			// Whatever text is in the box is used, whether typed or picked, including an empty
			// one.
			phone = dialPlan.ToDialable(comboBox1.Text);
			DialogResult = DialogResult.OK;
		}
	}
}
