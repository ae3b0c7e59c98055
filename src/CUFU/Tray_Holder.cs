/*
 * Runs a hidden, disabled form whose only visible part is a tray icon. The startup balloon, the
 * double-click and the menu's first item all start a scan. A scan reads the device name, icon
 * style and First/Last choice from the CUF key under the current user's Software key, writing
 * defaults when they are missing. It then lists the serial ports and picks the first or last port
 * whose caption contains that name. The chosen port number sets the icon, and all matching ports
 * go into the tooltip. The fields that scan_registry fills are read by the scan, tooltip and icon
 * methods, so scan_registry must run first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Management;

using CUFU.Logic;
using CUFU.Subforms;

using CUF.Types;

namespace CUFU {
	public class Tray_Holder : Form {
		//Registry History
		string public_device_name = "";
		/// <summary>
		/// Expected to be "First" or "Last". Any other value, including the empty string written by
		/// scan_registry, makes scanforcable store "Last".
		/// </summary>
		string public_registry_history_data = "";
		string public_version_number = "1.00";
		/// <summary>
		/// Spliced into the resource name "CUFU." + style + "Icons.&lt;n&gt;.ico" by
		/// setIconWithCardNum. The default written to the registry is "Stylized".
		/// </summary>
		string public_icon_type = "";


		#region "Init"
		//---------------------------------INIT------------------------------------------------------------------
		public Tray_Holder() {
			InitializeComponent();
			this.Hide(); //BOOM!
			// Replaces the notifyIcon1 created by InitializeComponent, so it must come after that
			// call. The balloon and its handler below attach to the new icon.
			InitializeNotifyIcon();
			this.notifyIcon1.ShowBalloonTip(20, "CUFU has started", "Click icon to scan (Windows may hide me!)", ToolTipIcon.Info);
			this.notifyIcon1.BalloonTipClicked += new EventHandler(this.scanforcable_wrapper);
		}
		/// <summary>
		/// Only adds the form to a container. Unlike the parameterless constructor, it sets up no
		/// tray menu, balloon or icon.
		/// </summary>
		public Tray_Holder(System.ComponentModel.IContainer container) {
			///
			/// Required for Windows.Forms Class Composition Designer support
			container.Add(this);
			InitializeComponent();
		}

		//----------------------------- ^ Initalize Form ^ -------------------------------
		//------------------------------ v Initalize Tray v---------------------------------
		private void InitializeNotifyIcon() {
			// Not created with the components container, so Dispose(bool) does not reach this
			// icon.
			this.notifyIcon1 = new NotifyIcon();
			//Events
			this.notifyIcon1.MouseDoubleClick += new MouseEventHandler(Notify_MouseDoubleClick);
			//Do...
			this.notifyIcon1.Icon = new Icon(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("CUFU.logos.Logo.ico"));
			notifyIcon1.Text = "Right Click to Scan";
			this.notifyIcon1.Visible = true;
			//Menu Popup
			MenuItem menuItem_Run = new MenuItem("Scan For Cable", new EventHandler(this.scanforcable_wrapper));
			// Shows Scan For Cable in bold as the menu's default action.
			menuItem_Run.DefaultItem = true;
			// A caption of "-" turns the menu item into a separator line.
			MenuItem separator1 = new MenuItem("-");

			MenuItem menuItem_Update = new MenuItem("Update", new EventHandler(this.showUpdates));
			MenuItem menuItem_Settings = new MenuItem("Settings", new EventHandler(this.showSettings));
			MenuItem menuItem_About = new MenuItem("About", new EventHandler(this.showAbout));
			
			MenuItem separator2 = new MenuItem("-");
			MenuItem menuItem_Exit = new MenuItem("Exit", new EventHandler(this.ExitControlForm));

			ContextMenu popupMenu = new ContextMenu(new MenuItem[] { menuItem_Run,separator1,menuItem_Update,menuItem_Settings,menuItem_About,separator2,menuItem_Exit });
			this.notifyIcon1.ContextMenu = popupMenu;
		}
		//---------------------------------END INIT-------------------------------------------------
		#endregion

		#region "Registry"
		//-----------------------------------------START REGISTRY-----------------------------------
		private bool scan_registry() {
			RegistryKey registry_location = Registry.CurrentUser;
			// Opened writable so the CUF key and its values can be created.
			registry_location = registry_location.OpenSubKey("Software", true);
			RegistryKey software_location = registry_location;

			//only want to create the key if it's needed
			try {
				// OpenSubKey returns null when CUF is absent, and the null check below covers that
				// case. The catch only handles an exception thrown while opening.
				registry_location = registry_location.OpenSubKey("CUF", true);
			} catch {
				registry_location.CreateSubKey("CUF");
				registry_location = registry_location.OpenSubKey("CUF", true);
			}
			if(registry_location == null) {
				registry_location = software_location;
				registry_location.CreateSubKey("CUF");
				registry_location = registry_location.OpenSubKey("CUF", true);
			}
			// Only the Software handle is closed here. The CUF handle stays open until one of the
			// return paths closes it.
			software_location.Close();

			//So test if the key is set...
			try {
				// GetValue returns null for a missing value, so ToString throws and the catch
				// writes the default name.
				public_device_name = registry_location.GetValue("Name").ToString();
			} catch {
				try {
					registry_location.SetValue("Name", "Prolific USB-to-Serial Comm Port");
					registry_location.SetValue("Description", "These keys are for CUF, Com<->USB Finder, so with a USB to COM cable you dont have to go into Device Manager everytime");
					public_device_name = "Prolific USB-to-Serial Comm Port";
				} catch {
					MessageBox.Show("Permissions Error, can not access registry", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			try {
				public_icon_type = registry_location.GetValue("Style").ToString();
			} catch {
				try {
					registry_location.SetValue("Style", "Stylized");
					public_icon_type = registry_location.GetValue("Style").ToString();
				} catch {
					MessageBox.Show("Permissions Error, can not access registry", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			try {
				public_registry_history_data = registry_location.GetValue("First_Last_Find").ToString();
				registry_location.Close();
				return true;
			} catch {
				try {
					// A missing history is stored as empty, which scanforcable treats as unknown
					// and rewrites as "Last".
					registry_location.SetValue("First_Last_Find", "");
					registry_location.Close();
					return true;
				} catch {
					MessageBox.Show("Permissions Error, can not access registry", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					registry_location.Close();
					return false;
				}
			}
		}
		/// <summary>
		/// Opens or creates the CUF key the same way scan_registry does, writes First_Last_Find,
		/// and reads it back into public_registry_history_data so the field matches what was
		/// stored.
		/// </summary>
		private bool setRegistry_history(string passedString) {
			RegistryKey registry_location = Registry.CurrentUser;
			registry_location = registry_location.OpenSubKey("Software", true);
			RegistryKey software_location = registry_location;

			//only want to create the key if it's needed
			try {
				registry_location = registry_location.OpenSubKey("CUF", true);
			} catch {
				registry_location.CreateSubKey("CUF");
				registry_location = registry_location.OpenSubKey("CUF", true);
			}
			if(registry_location == null) {
				registry_location = software_location;
				registry_location.CreateSubKey("CUF");
				registry_location = registry_location.OpenSubKey("CUF", true);
			}
			software_location.Close();

			//So test if the key is set...
			try {
				registry_location.SetValue("First_Last_Find", passedString);
				public_registry_history_data = registry_location.GetValue("First_Last_Find").ToString();
				registry_location.Close();
				return true;
			} catch {
				MessageBox.Show("Permissions Error, can not access registry", "Error: Write", MessageBoxButtons.OK, MessageBoxIcon.Error);
				registry_location.Close();
				return false;
			}
		}
		//------------------------------------END REGISTRY------------------------------------------
		#endregion

		#region "MenuMethods"
		public void scanforcable_wrapper(object sender, EventArgs e) {
			scanforcable();
		}
		public void scanforcable() {
			// Shows the busy logo, which case -1 maps to bLogo, until the result icon is set.
			this.setIconWithCardNum(-1);
			// Fills public_device_name, public_icon_type and public_registry_history_data, which
			// the steps below use.
			bool passed = scan_registry();
			if(passed == false)
				return; //your registry is boned son
			Lanvodex_Logic logic = new Lanvodex_Logic();
			List<COMDevice> temp_devs = logic.findcomports();
			List<int> found_list = logic.find_with_name(temp_devs,public_device_name);
			// history[0] receives the temp_devs index of the chosen port.
			int[] history = new int[2]{-1,-1}; 
			if(found_list.Count >= 1) {
				// Example: with matches at list indexes 1 and 3, "Last" selects index 3 and
				// "First" selects index 1.
				if(public_registry_history_data == "Last") {
					history[0] = found_list[found_list.Count - 1];
					history[1] = temp_devs.Count - 1;
				} else if(public_registry_history_data == "First") {
					history[0] = found_list[0];
					history[1] = temp_devs.Count - 1;
				} else {
					//We failed.. not in registry... the will not be an reset to "Last"
					setRegistry_history("Last");
					history[0] = found_list[found_list.Count - 1];
					history[1] = temp_devs.Count - 1;
				}
				temp_devs[history[0]].selected_device = true;

			} else {
				// With no match, nothing is flagged, so active_com below is 0 and the same red
				// logo is set again.
				this.setIconWithCardNum(0);
			}

			// Turns the flag set above back into a port number, which becomes the icon number.
			int active_com = logic.verify_list_integrety_and_give_active_list(temp_devs);
			this.setIconWithCardNum(active_com);
			this.setmouseoverText(found_list, temp_devs);

			//clean up
			logic = null;
			found_list = null;
			temp_devs.Clear();
			temp_devs = null;
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}
		public void showSettings(object sender, EventArgs e) {
			Subforms.Settings setForm = new Subforms.Settings();
			setForm.ShowDialog();
			// When the dialog reports clear_run, the plain logo comes back. Otherwise a new scan
			// runs, which reads the registry values again.
			if(setForm.clear_run) {
				this.notifyIcon1.Icon = new Icon(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("CUFU.logos.Logo.ico"));
				//if true do nothing done
			} else {
				//if false run the forms
				this.scanforcable();
			}
			if(setForm != null) 
				setForm.Dispose();
			setForm = null;
		}
		public void showAbout(object sender, EventArgs e) {
			Subforms.About aboutForm = new Subforms.About();
			aboutForm.ShowDialog();
			if(aboutForm != null) 
				aboutForm.Dispose();
			aboutForm = null;
		}
		public void showUpdates(object sender, EventArgs e) {
			// Passes the current version, two base URLs and the executable name to the update
			// dialog.
			Subforms.Update_Form updateForm = new Subforms.Update_Form(this.public_version_number,"https://programs.cable-finder.example/CUFU/","https://programs2.cable-finder.example/CUFU/","CUFU.exe");
			updateForm.ShowDialog();
			if(updateForm != null)
				updateForm.Dispose();
			updateForm = null;
		}

		public void ExitControlForm(object sender, EventArgs e) {
			// The tray icon is hidden before closing so it does not stay in the notification area.
			this.notifyIcon1.Visible = false;
			this.Close();   // END   
			// Mono ignores Close() on a disabled form, so the message loop is ended as well.
			Application.Exit();
		}
		#endregion

		#region "Misc"
		/// <summary>
		/// NotifyIcon.Text accepts at most 63 characters, so the device name is shortened to leave
		/// room for the suffix.
		/// </summary>
		private void setmouseoverText(List<int> passed_list, List<COMDevice> passed_devs) {
			//just sets mouseover text
			string mostOpts = " found on COMs: ";
			string deviceName = this.public_device_name;
			if(passed_list.Count == 0) {
				// A 53-character name plus " not found" (10 characters) makes exactly 63.
				if(deviceName.Length < 53)
					this.notifyIcon1.Text = deviceName + " not found";
				else
					this.notifyIcon1.Text = deviceName.Substring(0, 53) + " not found";
			} else {
				// Each match adds " N," with its port number. Example: ports 3 and 5 give " found
				// on COMs:  3, 5,", which is 22 characters.
				if(passed_list.Count > 0 && passed_list.Count < 10) {
					//ok ok all together now-->
					foreach(int i in passed_list) {
						mostOpts += " " + passed_devs[i].com_number + ",";
					}
				} else if(passed_list.Count >= 10)
					mostOpts += "\r\nOver 10 Cards Founds";
				else
					mostOpts += "\r\nNo Cards Found";

				// The test is true when name plus suffix would pass 63 characters. The name is
				// then cut to 63 minus the suffix length. With the 22-character suffix above, the
				// name keeps 41 characters, for 63 in total.
				if((64 - mostOpts.Length) <= deviceName.Length) { //46 + 18 = max char
					deviceName = deviceName.Substring(0, (63 - mostOpts.Length)); //make our string the max length
					this.notifyIcon1.Text = deviceName + mostOpts;
				} else {
					this.notifyIcon1.Text = deviceName + mostOpts;
				}

			}
			mostOpts = null;
			deviceName = null;
		}
		/// <summary>
		/// Maps a bool to the strings "True" or "False".
		/// </summary>
		private string simpleTrueFalse(bool passedBool) {
			//fail case 0, it means it will always return true on set
			if(passedBool == true)
				return "True";
			//so it can only be false then, but still should presume false
			//just in case some error gets set.
			return "False";
		}
		/// <summary>
		/// Maps a number to a tray icon. -1 gives the busy logo, -2 and any value of 0 or less give
		/// the red logo, and 8 or more give gLogo. Values 1 to 7 load the numbered icon from the
		/// style set, so style "Stylized" and 3 give "CUFU.StylizedIcons.3.ico". The old icon is
		/// disposed before its replacement is loaded.
		/// </summary>
		private void setIconWithCardNum(int passedInt) {
			//border red bright red
			this.notifyIcon1.Icon.Dispose();
			switch(passedInt) {
				case -1:
					this.notifyIcon1.Icon = new Icon(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("CUFU.logos.bLogo.ico"));
					break;
				case -2:
					this.notifyIcon1.Icon = new Icon(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("CUFU.logos.rLogo.ico"));
					break;
				default: //only hit if nothing above: if match passedInt
					if((passedInt > 0) && (passedInt < 8)) {
						this.notifyIcon1.Icon = new Icon(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("CUFU." + public_icon_type + "Icons." + passedInt.ToString() + ".ico"));
					} else if(passedInt <= 0) {
						//bright red
						this.notifyIcon1.Icon = new Icon(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("CUFU.logos.rLogo.ico"));
					} else if(passedInt >= 8) {
						//two many
						this.notifyIcon1.Icon = new Icon(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("CUFU.logos.gLogo.ico"));
					}
					break;
			}
		}

		#endregion

		#region "UI"
		/// <summary>
		/// Disposes the components container, which holds the designer-created icon.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		private System.Windows.Forms.NotifyIcon notifyIcon1;

		private System.ComponentModel.IContainer components;	
		/// <summary>
		/// Makes the form inert and invisible. It is disabled, has zero opacity and no border,
		/// stays out of the taskbar and is 8x7 pixels, leaving the tray icon as the only interface.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
			this.SuspendLayout();
			// 
			// notifyIcon1
			// 
			this.notifyIcon1.Text = "notifyIcon1";
			this.notifyIcon1.Visible = true;
			// 
			// Tray_Holder
			//
			this.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(8, 7);
			this.ControlBox = false;
			this.Enabled = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Tray_Holder";
			this.Opacity = 0;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.Manual;
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Windows Forms needs a single-threaded apartment on its UI thread.
		/// </summary>
		[STAThread]
		static void Main() { 
			// The message loop runs until ExitControlForm calls Application.Exit.
			Application.Run(new Tray_Holder());
		}
		
		/// <summary>
		/// A double-click on the tray icon runs the same scan as the menu item.
		/// </summary>
		private void Notify_MouseDoubleClick(object sender, MouseEventArgs e) {
			this.scanforcable();
		}
		#endregion
	}
}
