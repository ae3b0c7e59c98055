/*
 * Tests that drive a real Tray_Holder against listed ports and the HKCU\Software\CUF values. They
 * cover its icon and menu at start, Exit, scans with their icons and tooltips, and the Settings
 * and About dialogs. Each test closes its tray in finally so no icon is left behind. The dialogs
 * are modal, so the action on each is queued with Tray.when_shown before the call that opens it,
 * and the returned check is read after that call returns.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using CUFU.Subforms;
using Xunit;

namespace CUFU.Tests {
	public class TrayJobTests {
		const string prolific = "Prolific USB-to-Serial Comm Port";

		/// <summary>
		/// xUnit builds a new instance for each test, so every test starts from these four rows.
		/// Two of them match, on COM7 and COM4 in that order.
		/// </summary>
		public TrayJobTests() {
			Tray.set_ports("Communications Port (COM1)\tSerial", prolific + " (COM7)\tSer2pl", prolific + " (COM4)\tSer2pl", "USB Serial Device (COM9)\tusbser");
		}

		[Fact]
		public void Start_shows_the_logo_and_the_menu() {
			Tray_Holder tray = new Tray_Holder();
			try {
				NotifyIcon icon = Tray.icon_of(tray);
				Assert.True(icon.Visible);
				// Icons are compared by the colour of the pixel at (8, 8) of their bitmaps.
				Assert.Equal(Tray.colour_of("CUFU.logos.Logo.ico"), Tray.colour_of(icon.Icon));
				Assert.Equal(new[] { "Scan For Cable", "Update", "Settings", "About", "Exit" },
					icon.ContextMenu.MenuItems.Cast<MenuItem>().Select(item => item.Text).Where(text => text != "-"));
			} finally {
				Tray.close(tray);
			}
		}

		[Fact]
		public void Exit_ends_the_message_loop() {
			Tray_Holder tray = new Tray_Holder();
			bool forced = false;
			// Exit is clicked from inside the running message loop after 300 ms. The 5-second
			// fallback ends the loop itself and sets forced, so an Exit that does not end the loop
			// fails the test instead of hanging it.
			Timer exit = new Timer { Interval = 300 };
			exit.Tick += (sender, e) => { exit.Stop(); Tray.icon_of(tray).ContextMenu.MenuItems.Cast<MenuItem>().Last().PerformClick(); };
			Timer fallback = new Timer { Interval = 5000 };
			fallback.Tick += (sender, e) => { fallback.Stop(); forced = true; Application.ExitThread(); };
			exit.Start();
			fallback.Start();
			Application.Run(tray);
			exit.Dispose();
			fallback.Dispose();
			Assert.False(Tray.icon_of(tray).Visible);
			Assert.False(forced, "Exit left the message loop running");
		}

		/// <summary>
		/// With matches on COM4 and COM7, the tooltip lists them in ascending order whatever the
		/// row order. The icon shows COM7 for Last or an empty choice, and COM4 for First.
		/// </summary>
		[Theory]
		[InlineData("", "CUFU.StylizedIcons.7.ico")]
		[InlineData("Last", "CUFU.StylizedIcons.7.ico")]
		[InlineData("First", "CUFU.StylizedIcons.4.ico")]
		public void Scan_shows_the_chosen_port_and_lists_the_COM_numbers(string first_last_find, string expected_icon) {
			Tray.set_registry(prolific, first_last_find);
			Tray_Holder tray = new Tray_Holder();
			try {
				tray.scanforcable();
				NotifyIcon icon = Tray.icon_of(tray);
				Assert.Equal(prolific + " found on COMs:  4, 7,", icon.Text);
				Assert.Equal(Tray.colour_of(expected_icon), Tray.colour_of(icon.Icon));
				// No choice stored means Last, and Last is stored.
				Assert.Equal(first_last_find == "" ? "Last" : first_last_find, Tray.registry_value("First_Last_Find"));
			} finally {
				Tray.close(tray);
			}
		}

		[Fact]
		public void Scan_shows_the_red_logo_when_nothing_matches_and_the_green_one_past_COM7() {
			// With no caption matching, the tooltip names the missing device and the red logo
			// shows. A single match on COM12 then shows the green logo.
			Tray.set_registry("FTDI Cable", "Last");
			Tray_Holder tray = new Tray_Holder();
			try {
				tray.scanforcable();
				Assert.Equal("FTDI Cable not found", Tray.icon_of(tray).Text);
				Assert.Equal(Tray.colour_of("CUFU.logos.rLogo.ico"), Tray.colour_of(Tray.icon_of(tray).Icon));
				Tray.set_ports(prolific + " (COM12)\tSer2pl");
				Tray.set_registry(prolific, "Last");
				tray.scanforcable();
				Assert.Equal(Tray.colour_of("CUFU.logos.gLogo.ico"), Tray.colour_of(Tray.icon_of(tray).Icon));
			} finally {
				Tray.close(tray);
			}
		}

		[Fact]
		public void Settings_save_stores_the_values_and_rescans_cancel_stores_nothing_and_resets() {
			Tray.set_registry("FTDI Cable", "Last");
			Tray_Holder tray = new Tray_Holder();
			try {
				Func<Exception> saved = Tray.when_shown<Settings>(form => {
					Assert.Equal("FTDI Cable", Tray.control<TextBox>(form, "name_box").Text);
					Assert.True(Tray.control<RadioButton>(form, "last_button").Checked);
					Tray.control<TextBox>(form, "name_box").Text = prolific;
					Tray.control<RadioButton>(form, "first_button").Checked = true;
					Tray.control<Button>(form, "save_button").PerformClick();
				});
				// This blocks until the queued action clicks Save. The rescan that follows picks
				// First between COM4 and COM7, giving the COM4 icon.
				tray.showSettings(null, EventArgs.Empty);
				Assert.Null(saved());
				Assert.Equal(prolific, Tray.registry_value("Name"));
				Assert.Equal("First", Tray.registry_value("First_Last_Find"));
				Assert.Equal(Tray.colour_of("CUFU.StylizedIcons.4.ico"), Tray.colour_of(Tray.icon_of(tray).Icon));

				Func<Exception> cancelled = Tray.when_shown<Settings>(form => {
					Tray.control<TextBox>(form, "name_box").Text = "Other";
					Tray.control<RadioButton>(form, "last_button").Checked = true;
					Tray.control<Button>(form, "cancel_button").PerformClick();
				});
				// Cancel leaves clear_run true, so the tray resets to the plain logo instead of
				// rescanning.
				tray.showSettings(null, EventArgs.Empty);
				Assert.Null(cancelled());
				Assert.Equal(prolific, Tray.registry_value("Name"));
				Assert.Equal("First", Tray.registry_value("First_Last_Find"));
				Assert.Equal(Tray.colour_of("CUFU.logos.Logo.ico"), Tray.colour_of(Tray.icon_of(tray).Icon));
			} finally {
				Tray.close(tray);
			}
		}

		[Fact]
		public void About_tells_what_CUFU_is_and_OK_closes_it() {
			Tray_Holder tray = new Tray_Holder();
			try {
				Func<Exception> shown = Tray.when_shown<About>(form => {
					Assert.Equal("About CUFU", form.Text);
					Assert.Contains("Device Manager", Tray.control<Label>(form, "about_label").Text);
					Tray.control<Button>(form, "ok_button").PerformClick();
				});
				tray.showAbout(null, EventArgs.Empty);
				Assert.Null(shown());
			} finally {
				Tray.close(tray);
			}
		}
	}
}
