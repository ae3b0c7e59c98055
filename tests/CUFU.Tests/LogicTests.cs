/*
 * Unit tests for the port logic. findcomports reads the Win32_PnPEntity rows written by
 * Tray.set_ports and returns ports ordered by COM number. The active-port lookup gives the COM
 * number of the first marked port, or 0 when none is marked.
 */
using System.Collections.Generic;
using System.Linq;
using CUF.Types;
using CUFU.Logic;
using Xunit;

namespace CUFU.Tests {
	public class LogicTests {
		[Fact]
		public void Ports_come_sorted_by_COM_number_and_captions_without_a_COM_are_skipped() {
			Tray.set_ports("Prolific USB-to-Serial Comm Port (COM12)\tSer2pl", "Prolific USB-to-Serial Comm Port\tSer2pl",
				"Communications Port (COM3)\tSerial", "USB Serial Device (COM9)\tusbser");
			List<COMDevice> ports = new Lanvodex_Logic().findcomports();
			// Only COM3 and COM12 come back. The caption without a COM is dropped, and so is the
			// COM9 row. COM12 is listed first but sorts after COM3 as a number.
			Assert.Equal(new short[] { 3, 12 }, ports.Select(port => port.com_number));
			Assert.Equal("Prolific USB-to-Serial Comm Port (COM12)", ports[1].device);
		}

		[Fact]
		public void The_first_marked_port_wins_and_none_gives_0() {
			List<COMDevice> ports = new List<COMDevice> {
				new COMDevice { com_number = 2 }, new COMDevice { com_number = 5, selected_device = true }, new COMDevice { com_number = 8, selected_device = true }
			};
			Lanvodex_Logic logic = new Lanvodex_Logic();
			Assert.Equal(5, logic.verify_list_integrety_and_give_active_list(ports));
			ports.ForEach(port => port.selected_device = false);
			Assert.Equal(0, logic.verify_list_integrety_and_give_active_list(ports));
		}
	}
}
