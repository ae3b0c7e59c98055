using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

// One tray, one registry and one message loop at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CUFU.Tests {
	/// <summary>
	/// What the tests need to see of a Tray_Holder and to set around it: the tray icon, the
	/// WMI stand-in's ports, the HKCU\Software\CUF values, and a hand on the dialogs it opens.
	/// </summary>
	static class Tray {
		public static NotifyIcon icon_of(Tray_Holder tray) {
			return (NotifyIcon)typeof(Tray_Holder).GetField("notifyIcon1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tray);
		}

		public static Color colour_of(Icon icon) {
			using(Bitmap bitmap = icon.ToBitmap())
				return bitmap.GetPixel(8, 8);
		}

		public static Color colour_of(string resource) {
			using(Icon icon = new Icon(typeof(Tray_Holder).Assembly.GetManifestResourceStream(resource)))
				return colour_of(icon);
		}

		public static void close(Tray_Holder tray) {
			icon_of(tray).Visible = false;
			tray.Dispose();
		}

		/// <summary>
		/// Lists these Win32_PnPEntity rows ("Caption\tService") as the machine's devices.
		/// </summary>
		public static void set_ports(params string[] rows) {
			string folder = Path.Combine(Path.GetTempPath(), "cufu-tests-wmi");
			Directory.CreateDirectory(folder);
			File.WriteAllLines(Path.Combine(folder, "Win32_PnPEntity.txt"), new[] { "Caption\tService" }.Concat(rows));
			Environment.SetEnvironmentVariable("WMI_STUB_DATA", folder);
		}

		public static void set_registry(string name, string first_last_find) {
			using(RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\CUF")) {
				key.SetValue("Name", name);
				key.SetValue("Style", "Stylized");
				key.SetValue("First_Last_Find", first_last_find);
			}
		}

		public static string registry_value(string name) {
			using(RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\CUF"))
				return key.GetValue(name).ToString();
		}

		/// <summary>
		/// Runs act on the dialog of type T once the message loop shows it; what act throws is
		/// kept for the test, and the dialog closed so that the loop can end.
		/// </summary>
		public static Func<Exception> when_shown<T>(Action<T> act) where T : Form {
			Exception failure = null;
			bool done = false;
			Timer timer = new Timer { Interval = 100 };
			timer.Tick += (sender, e) => {
				T form = Application.OpenForms.OfType<T>().FirstOrDefault();
				if(form == null || done)
					return;
				done = true;
				timer.Dispose();
				try {
					act(form);
				} catch(Exception ex) {
					failure = ex;
					form.Close();
				}
			};
			timer.Start();
			return () => done ? failure : new Exception(typeof(T).Name + " was never shown");
		}

		public static T control<T>(Form form, string name) where T : Control {
			return (T)form.Controls.Find(name, true).Single();
		}
	}
}
