/*
 * A dialog that edits the device name and the first-or-last choice, kept as Name and
 * First_Last_Find under HKCU\Software\CUF. The constructor fills the controls from those values.
 * Save writes both back, clears clear_run and closes. Cancel only closes, which leaves clear_run
 * true for the caller to read once the dialog has ended.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace CUFU.Subforms {
	public class Settings : Form {
		/// <summary>
		/// Stays true unless Save stored the settings; Tray_Holder then resets the icon instead of
		/// scanning again.
		/// </summary>
		public bool clear_run = true;

		public Settings() {
			InitializeComponent();
			// If the key is missing, the name stays empty and Last is chosen. A missing value
			// reads as empty text, which also means Last, because only the exact text First checks
			// first_button.
			RegistryKey registry_location = Registry.CurrentUser.OpenSubKey("Software\\CUF");
			if(registry_location != null) {
				this.name_box.Text = (registry_location.GetValue("Name") ?? "").ToString();
				this.first_button.Checked = (registry_location.GetValue("First_Last_Find") ?? "").ToString() == "First";
				registry_location.Close();
			}
			this.last_button.Checked = !this.first_button.Checked;
		}

		private void save_button_Click(object sender, EventArgs e) {
			RegistryKey registry_location = Registry.CurrentUser.CreateSubKey("Software\\CUF");
			registry_location.SetValue("Name", this.name_box.Text);
			registry_location.SetValue("First_Last_Find", this.first_button.Checked ? "First" : "Last");
			registry_location.Close();
			clear_run = false;
			this.Close();
		}

		private void cancel_button_Click(object sender, EventArgs e) {
			this.Close();
		}

		#region "UI"
		private System.Windows.Forms.Label name_label;
		private System.Windows.Forms.TextBox name_box;
		private System.Windows.Forms.GroupBox find_group;
		private System.Windows.Forms.RadioButton first_button;
		private System.Windows.Forms.RadioButton last_button;
		private System.Windows.Forms.Button save_button;
		private System.Windows.Forms.Button cancel_button;

		private void InitializeComponent() {
			this.name_label = new System.Windows.Forms.Label();
			this.name_box = new System.Windows.Forms.TextBox();
			this.find_group = new System.Windows.Forms.GroupBox();
			this.first_button = new System.Windows.Forms.RadioButton();
			this.last_button = new System.Windows.Forms.RadioButton();
			this.save_button = new System.Windows.Forms.Button();
			this.cancel_button = new System.Windows.Forms.Button();
			this.find_group.SuspendLayout();
			this.SuspendLayout();
			// 
			// name_label
			// 
			this.name_label.Location = new System.Drawing.Point(12, 15);
			this.name_label.Name = "name_label";
			this.name_label.Size = new System.Drawing.Size(80, 20);
			this.name_label.Text = "Device name:";
			// 
			// name_box
			// 
			this.name_box.Location = new System.Drawing.Point(95, 12);
			this.name_box.Name = "name_box";
			this.name_box.Size = new System.Drawing.Size(233, 20);
			// 
			// find_group
			// 
			this.find_group.Controls.Add(this.first_button);
			this.find_group.Controls.Add(this.last_button);
			this.find_group.Location = new System.Drawing.Point(12, 42);
			this.find_group.Name = "find_group";
			this.find_group.Size = new System.Drawing.Size(316, 48);
			this.find_group.Text = "When several ports match, show";
			// 
			// first_button
			// 
			this.first_button.Location = new System.Drawing.Point(12, 20);
			this.first_button.Name = "first_button";
			this.first_button.Size = new System.Drawing.Size(120, 20);
			this.first_button.Text = "First";
			// 
			// last_button
			// 
			this.last_button.Location = new System.Drawing.Point(150, 20);
			this.last_button.Name = "last_button";
			this.last_button.Size = new System.Drawing.Size(120, 20);
			this.last_button.Text = "Last";
			// 
			// save_button
			// 
			this.save_button.Location = new System.Drawing.Point(172, 100);
			this.save_button.Name = "save_button";
			this.save_button.Size = new System.Drawing.Size(75, 23);
			this.save_button.Text = "Save";
			this.save_button.Click += new System.EventHandler(this.save_button_Click);
			// 
			// cancel_button
			// 
			this.cancel_button.Location = new System.Drawing.Point(253, 100);
			this.cancel_button.Name = "cancel_button";
			this.cancel_button.Size = new System.Drawing.Size(75, 23);
			this.cancel_button.Text = "Cancel";
			this.cancel_button.Click += new System.EventHandler(this.cancel_button_Click);
			// 
			// Settings
			// 
			this.AcceptButton = this.save_button;
			this.CancelButton = this.cancel_button;
			this.ClientSize = new System.Drawing.Size(340, 135);
			this.Controls.Add(this.name_label);
			this.Controls.Add(this.name_box);
			this.Controls.Add(this.find_group);
			this.Controls.Add(this.save_button);
			this.Controls.Add(this.cancel_button);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Settings";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "CUFU Settings";
			this.find_group.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
