/*
 * A dialog that checks for a newer CUFU and can download it. On load it fetches version.txt from
 * the update URL, falls back to the mirror, and remembers which server answered. Download stays
 * disabled until the check finds a higher version. It then saves file_name from that same server
 * to a path the user picks. Both URLs are joined directly to file names, so each must end with its
 * slash.
 */
using System;
using System.Globalization;
using System.Net;
using System.Windows.Forms;

namespace CUFU.Subforms {
	public class Update_Form : Form {
		string installed_version;
		string update_url;
		string mirror_url;
		string file_name;
		// The server that answered the version check; the download comes from it too.
		string answering_url = null;

		public Update_Form(string passed_version, string passed_url, string passed_mirror_url, string passed_file_name) {
			installed_version = passed_version;
			update_url = passed_url;
			mirror_url = passed_mirror_url;
			file_name = passed_file_name;
			InitializeComponent();
			this.installed_label.Text = "Installed version: " + installed_version;
		}

		private void Update_Form_Load(object sender, EventArgs e) {
			string latest_version = null;
			// The update URL is tried first and the mirror only after a WebException. The first
			// success stops the loop, so answering_url stays null only when both fail.
			foreach(string url in new string[] { update_url, mirror_url }) {
				try {
					using(WebClient client = new WebClient()) {
						latest_version = client.DownloadString(url + "version.txt").Trim();
					}
					answering_url = url;
					break;
				} catch(WebException) {
				}
			}
			if(answering_url == null) {
				this.latest_label.Text = "Latest version: unknown";
				this.status_label.Text = "The update server can't be reached.";
			} else {
				this.latest_label.Text = "Latest version: " + latest_version;
				// Both versions are read as decimals in the invariant culture, so a dot is the
				// separator: 1.01 beats 1.00, while 1.10 and 1.1 count as equal.
				if(decimal.Parse(latest_version, CultureInfo.InvariantCulture) > decimal.Parse(installed_version, CultureInfo.InvariantCulture)) {
					this.status_label.Text = "A newer version is ready to download.";
					this.download_button.Enabled = true;
				} else {
					this.status_label.Text = "CUFU is up to date.";
				}
			}
		}

		private void download_button_Click(object sender, EventArgs e) {
			SaveFileDialog save_dialog = new SaveFileDialog();
			save_dialog.FileName = file_name;
			if(save_dialog.ShowDialog() == DialogResult.OK) {
				try {
					using(WebClient client = new WebClient()) {
						client.DownloadFile(answering_url + file_name, save_dialog.FileName);
					}
					this.status_label.Text = "Saved to " + save_dialog.FileName;
				} catch(WebException) {
					this.status_label.Text = "The download failed.";
				}
			}
			save_dialog.Dispose();
		}

		private void close_button_Click(object sender, EventArgs e) {
			this.Close();
		}

		#region "UI"
		private System.Windows.Forms.Label installed_label;
		private System.Windows.Forms.Label latest_label;
		private System.Windows.Forms.Label status_label;
		private System.Windows.Forms.Button download_button;
		private System.Windows.Forms.Button close_button;

		private void InitializeComponent() {
			this.installed_label = new System.Windows.Forms.Label();
			this.latest_label = new System.Windows.Forms.Label();
			this.status_label = new System.Windows.Forms.Label();
			this.download_button = new System.Windows.Forms.Button();
			this.close_button = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// installed_label
			// 
			this.installed_label.Location = new System.Drawing.Point(12, 12);
			this.installed_label.Name = "installed_label";
			this.installed_label.Size = new System.Drawing.Size(316, 20);
			// 
			// latest_label
			// 
			this.latest_label.Location = new System.Drawing.Point(12, 36);
			this.latest_label.Name = "latest_label";
			this.latest_label.Size = new System.Drawing.Size(316, 20);
			// 
			// status_label
			// 
			this.status_label.Location = new System.Drawing.Point(12, 60);
			this.status_label.Name = "status_label";
			this.status_label.Size = new System.Drawing.Size(316, 34);
			// 
			// download_button
			// 
			this.download_button.Enabled = false;
			this.download_button.Location = new System.Drawing.Point(172, 100);
			this.download_button.Name = "download_button";
			this.download_button.Size = new System.Drawing.Size(75, 23);
			this.download_button.Text = "Download";
			this.download_button.Click += new System.EventHandler(this.download_button_Click);
			// 
			// close_button
			// 
			this.close_button.Location = new System.Drawing.Point(253, 100);
			this.close_button.Name = "close_button";
			this.close_button.Size = new System.Drawing.Size(75, 23);
			this.close_button.Text = "Close";
			this.close_button.Click += new System.EventHandler(this.close_button_Click);
			// 
			// Update_Form
			// 
			this.CancelButton = this.close_button;
			this.ClientSize = new System.Drawing.Size(340, 135);
			this.Controls.Add(this.installed_label);
			this.Controls.Add(this.latest_label);
			this.Controls.Add(this.status_label);
			this.Controls.Add(this.download_button);
			this.Controls.Add(this.close_button);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Update_Form";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "CUFU Update";
			this.Load += new System.EventHandler(this.Update_Form_Load);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
