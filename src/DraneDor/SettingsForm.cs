/*
 * A fixed dialog that loads the current settings into its controls, lists the installed languages
 * and selects the one whose file name equals settings.lang. OK copies the control values back into
 * that same Settings object, saves it, reloads the language, has the add-in apply it and switches
 * logging on or off; Cancel changes nothing.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace DraneDor
{
	/// <summary>
	/// Shows and keeps the settings: popups, their close delay, the language and the log.
	/// </summary>
	public class SettingsForm : Form
	{
		private Settings settings;
		private Connect connect;
		private CheckBox showPopupCheck = new CheckBox();
		private Label delayLabel = new Label();
		private NumericUpDown delayUpDown = new NumericUpDown();
		private Label langLabel = new Label();
		private ComboBox langCombo = new ComboBox();
		private CheckBox logCheck = new CheckBox();
		private Button okButton = new Button();
		private Button cancelButton = new Button();
		
		public SettingsForm(Settings settings, Popups popups, Connect connect, Microsoft.Office.Interop.Outlook.Application application)
		{
			this.settings = settings;
			this.connect = connect;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new System.Drawing.Size(300, 170);
			showPopupCheck.SetBounds(10, 10, 280, 22);
			delayLabel.SetBounds(10, 42, 200, 20);
			delayUpDown.SetBounds(220, 40, 70, 22);
			langLabel.SetBounds(10, 74, 100, 20);
			langCombo.SetBounds(120, 72, 170, 22);
			logCheck.SetBounds(10, 102, 280, 22);
			okButton.SetBounds(130, 134, 75, 26);
			cancelButton.SetBounds(215, 134, 75, 26);
			// The Value set below throws if the stored delay falls outside 0 to 3600, the
			// control's default minimum and this maximum.
			delayUpDown.Maximum = 3600;
			langCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			
			showPopupCheck.Checked = settings.show_popup;
			delayUpDown.Value = settings.popup_close_delay;
			logCheck.Checked = settings.log_on;
			ArrayList langs = new ArrayList();
			LangUtils.GetLangsInfo(ref langs);
			foreach(LangInfo info in langs)
			{
				langCombo.Items.Add(info);
				// If no language file matches, nothing is selected, and OK keeps the old
				// settings.lang.
				if(info.file_name == settings.lang)
					langCombo.SelectedItem = info;
			}
			
			okButton.Click += new EventHandler(okButton_Click);
			cancelButton.DialogResult = DialogResult.Cancel;
			AcceptButton = okButton;
			CancelButton = cancelButton;
			Controls.AddRange(new Control[] { showPopupCheck, delayLabel, delayUpDown, langLabel, langCombo, logCheck, okButton, cancelButton });
			LangUtils.SetControlText(this, "settings_title");
			LangUtils.SetControlText(showPopupCheck, "settings_show_popup");
			LangUtils.SetControlText(delayLabel, "settings_close_delay");
			LangUtils.SetControlText(langLabel, "settings_language");
			LangUtils.SetControlText(logCheck, "settings_log");
			LangUtils.SetControlText(okButton, "settings_ok");
			LangUtils.SetControlText(cancelButton, "settings_cancel");
		}
		
		/// <summary>
		/// Keeps and saves the settings, then brings in the language and the log they choose.
		/// </summary>
		private void okButton_Click(object sender, EventArgs e)
		{
			settings.show_popup = showPopupCheck.Checked;
			// The control has no decimal places by default, so the cast loses nothing: a delay of
			// 5 stays 5.
			settings.popup_close_delay = (int)delayUpDown.Value;
			settings.log_on = logCheck.Checked;
			if(langCombo.SelectedItem != null)
				settings.lang = ((LangInfo)langCombo.SelectedItem).file_name;
			// The file is written before the language is reloaded; log_level is kept as it is.
			SettingsSaver.SaveSettingsToFile(settings);
			LangUtils.Load(settings.lang);
			connect.ChangeLang();
			if(settings.log_on)
				Log.On();
			else
				Log.Off();
			// Setting DialogResult closes the dialog when it is shown modally.
			DialogResult = DialogResult.OK;
		}
	}
}
