"""Stand-in for CUFU's two update servers: serves stubs/update-site/<host>/<path> for the
host that a request names, on 127.0.0.1 and the port given on the command line. CUFU
reaches it as its HTTP proxy: http_proxy=http://127.0.0.1:<port>. An https request comes
as CONNECT and is answered over TLS with stubs/update-cert.pem and update-key.pem, which the
README makes once."""
import http.server, os, ssl, sys, urllib.parse

SITE = os.path.join(os.path.dirname(os.path.abspath(__file__)), "update-site")

class Handler(http.server.BaseHTTPRequestHandler):
    def do_CONNECT(self):
        self.send_response(200)
        self.end_headers()
        Handler(TLS.wrap_socket(self.connection, server_side=True), self.client_address, self.server)
        self.close_connection = True

    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        host = (url.hostname or self.headers.get("Host", "").split(":")[0]).lower()
        path = os.path.normpath(os.path.join(SITE, host, urllib.parse.unquote(url.path).lstrip("/")))
        if not path.startswith(SITE + os.sep) or not os.path.isfile(path):
            self.send_error(404)
            return
        with open(path, "rb") as f:
            body = f.read()
        self.send_response(200)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

TLS = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
TLS.load_cert_chain(os.path.join(os.path.dirname(SITE), "update-cert.pem"), os.path.join(os.path.dirname(SITE), "update-key.pem"))
http.server.ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
