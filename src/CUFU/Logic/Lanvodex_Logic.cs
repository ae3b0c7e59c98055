/*
 * Queries WMI for Plug and Play devices run by the Serial or Ser2pl service, turns each caption
 * containing "(COM" into a COMDevice, and returns them sorted by port number. The other two
 * methods work on that list: find_with_name returns list indexes, not port numbers, so its results
 * only make sense against the same list it was given. verify_list_integrety_and_give_active_list
 * then turns the selection flag set by the caller back into a port number.
 */
using System;
using System.Collections.Generic;
using CUF.Types;
using System.Management;

namespace CUFU.Logic {
	class Lanvodex_Logic {
		public List<COMDevice> findcomports() {
			List<COMDevice> Computer_COM_List = new List<COMDevice>();
			EnumerationOptions enumerationOptions = new EnumerationOptions();
			enumerationOptions.Rewindable = false;
			enumerationOptions.ReturnImmediately = true;

			string query = "select Caption from Win32_PnPEntity WHERE Service = 'Ser2pl' OR Service = 'Serial'";

			ManagementObjectSearcher mos = new ManagementObjectSearcher("root\\cimv2", query, enumerationOptions);
			try {
				foreach(ManagementObject rObject in mos.Get()) {
					string result = rObject["Caption"].ToString();
					if(result.Contains("(COM")) {
						COMDevice comdev = new COMDevice();
						comdev.device = result;
						comdev.selected_device = false;
						// For a caption such as "USB Serial (COM12)", com_start lands just past
						// "(COM", and the text up to the last ")" is "12".
						int com_start = result.LastIndexOf("(COM") + 4;
						comdev.com_number = Convert.ToInt16(result.Substring(com_start, result.LastIndexOf(")") - com_start));
						Computer_COM_List.Add(comdev);
						comdev = null;
					}
					result = null;
				}
				enumerationOptions = null;
			} finally {
				if(mos != null)
					mos.Dispose();
			}
			Computer_COM_List.Sort((COMDevice d1,COMDevice d2) => d1.com_number.CompareTo(d2.com_number));
			return (Computer_COM_List);
		}
		public List<int> find_with_name(List<COMDevice> passed_List,string passedDeviceName) {
			List<int> foundDevices = new List<int>();
			for(int i = 0;i < passed_List.Count;i++) {
				if(passed_List[i].device.Contains(passedDeviceName))
					foundDevices.Add(i);
			}
			return foundDevices;
		}
		public int verify_list_integrety_and_give_active_list(List<COMDevice> passed_List) {
			int active_com = 0;
			foreach(COMDevice dev in passed_List) {
				// Only the first selected device counts. The result stays 0 when nothing is
				// selected.
				if(dev.selected_device && active_com == 0)
					active_com = dev.com_number;
			}
			return active_com;
		}
	}
}
