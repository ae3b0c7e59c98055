/*
 * Tests the update check against local listeners. The update URL uses a port nobody listens on,
 * the mirror is served by HttpListener on a background thread, and a TCP socket posing as a web
 * proxy records the first request line. check opens the form for version 1.00, and its Load
 * handler runs inside Show, so the labels are final when read.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CUFU.Subforms;
using Xunit;

namespace CUFU.Tests {
	public class UpdateTests {
		static int free_port() {
			// Port 0 lets the system choose a free port. It is released again at once, so nothing
			// listens there unless the caller binds it.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>
		/// Opens an Update_Form for version 1.00 whose update URL refuses and whose mirror serves
		/// version.txt as given (null: no mirror either); gives its status line and whether
		/// Download is enabled.
		/// </summary>
		static Tuple<string, bool> check(string mirror_version) {
			string update_url = "http://127.0.0.1:" + free_port() + "/CUFU/";
			string mirror_url = "http://127.0.0.1:" + free_port() + "/CUFU/";
			HttpListener mirror = new HttpListener();
			if(mirror_version != null) {
				mirror.Prefixes.Add(mirror_url);
				mirror.Start();
				// Only one request is served, which is all one check needs. version.txt gets the
				// given text with status 200, and any other path gets an empty 404.
				new Thread(() => {
					HttpListenerContext context = mirror.GetContext();
					byte[] body = Encoding.ASCII.GetBytes(context.Request.Url.AbsolutePath == "/CUFU/version.txt" ? mirror_version : "");
					context.Response.StatusCode = body.Length > 0 ? 200 : 404;
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				}) { IsBackground = true }.Start();
			}
			using(Update_Form form = new Update_Form("1.00", update_url, mirror_url, "CUFU.exe")) {
				form.Show();
				if(mirror_version != null)
					mirror.Close();
				return Tuple.Create(Tray.control<Label>(form, "status_label").Text, Tray.control<Button>(form, "download_button").Enabled);
			}
		}

		[Fact]
		public void The_mirror_answers_when_the_update_server_refuses() {
			Assert.Equal(Tuple.Create("A newer version is ready to download.", true), check("1.01"));
			Assert.Equal(Tuple.Create("CUFU is up to date.", false), check("1.00"));
		}

		[Fact]
		public void The_tray_asks_the_update_server_over_TLS() {
			TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
			proxy.Start();
			string request = null;
			new Thread(() => {
				using(TcpClient client = proxy.AcceptTcpClient()) {
					request = new StreamReader(client.GetStream()).ReadLine();
					proxy.Stop();
				}
			}) { IsBackground = true }.Start();
			IWebProxy system_proxy = WebRequest.DefaultWebProxy;
			// Every WebClient request now goes to this socket, so the HTTPS check arrives as a
			// CONNECT line for port 443. The saved proxy is put back in finally.
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port);
			Tray_Holder tray = new Tray_Holder();
			try {
				Func<Exception> shown = Tray.when_shown<Update_Form>(form => form.Close());
				tray.showUpdates(null, EventArgs.Empty);
				Assert.Null(shown());
				Assert.Equal("CONNECT programs.cable-finder.example:443 HTTP/1.1", request);
			} finally {
				WebRequest.DefaultWebProxy = system_proxy;
				Tray.close(tray);
			}
		}

		[Fact]
		public void Says_so_when_no_server_answers() {
			Assert.Equal(Tuple.Create("The update server can't be reached.", false), check(null));
		}
	}
}
