/*
 * Holds one serial port entry: its caption, port number and selection flag.
 */
namespace CUF.Types {
	public class COMDevice {
		public string device = "";
		public short com_number = -1;
		public bool selected_device;

		public COMDevice() {
		}
	}
}
