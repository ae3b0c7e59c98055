/*
 * A fixed-size dialog with a one-line description of CUFU; its OK button, which Enter also
 * presses, closes it.
 */
using System;
using System.Windows.Forms;

namespace CUFU.Subforms {
	public class About : Form {
		public About() {
			InitializeComponent();
		}

		private void ok_button_Click(object sender, EventArgs e) {
			this.Close();
		}

		#region "UI"
		private System.Windows.Forms.Label about_label;
		private System.Windows.Forms.Button ok_button;

		private void InitializeComponent() {
			this.about_label = new System.Windows.Forms.Label();
			this.ok_button = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// about_label
			// 
			this.about_label.Location = new System.Drawing.Point(12, 12);
			this.about_label.Name = "about_label";
			this.about_label.Size = new System.Drawing.Size(276, 48);
			this.about_label.Text = "CUFU, Com<->USB Finder: with a USB to COM cable you don't have to go into Device Manager every time.";
			// 
			// ok_button
			// 
			this.ok_button.Location = new System.Drawing.Point(213, 68);
			this.ok_button.Name = "ok_button";
			this.ok_button.Size = new System.Drawing.Size(75, 23);
			this.ok_button.Text = "OK";
			this.ok_button.Click += new System.EventHandler(this.ok_button_Click);
			// 
			// About
			// 
			this.AcceptButton = this.ok_button;
			this.ClientSize = new System.Drawing.Size(300, 103);
			this.Controls.Add(this.about_label);
			this.Controls.Add(this.ok_button);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "About";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "About CUFU";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
