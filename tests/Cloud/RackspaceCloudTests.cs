using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Cloud;
using WelmeVio.Cloud.Exceptions;
using Xunit;

namespace WelmeVio.Tests.Cloud
{
	/// <summary>
	/// A Swift-like object store (Python's http.server) on 127.0.0.1 for the Rackspace Cloud Files
	/// provider, which finds its identity service through the OPENSTACK_IDENTITY_URL setting.
	/// Listings come in pages of two, so a listing goes on from page to page by marker.
	/// </summary>
	public sealed class SwiftServer : IDisposable
	{
		private const string Script = @"# A Swift-like object store for the Rackspace Cloud Files tests, on 127.0.0.1: token sign-in at
# /auth/v1.0 (X-Auth-User/X-Auth-Key), containers and objects in memory, JSON listings in pages.
# Arguments: port, user, key, page size.
import hashlib, json, sys, uuid
from http.server import ThreadingHTTPServer, BaseHTTPRequestHandler
from urllib.parse import urlsplit, parse_qs, unquote

port, user, key, page = int(sys.argv[1]), sys.argv[2], sys.argv[3], int(sys.argv[4])
token = uuid.uuid4().hex
containers = {}

class Handler(BaseHTTPRequestHandler):
    # Connections kept open, as a Swift proxy keeps them: the client reuses them.
    protocol_version = 'HTTP/1.1'

    def log_message(self, *args):
        pass

    def answer(self, code, body=b'', headers=None, length=None):
        self.send_response(code)
        for name, value in (headers or {}).items():
            self.send_header(name, value)
        self.send_header('Content-Length', str(len(body) if length is None else length))
        self.end_headers()
        if self.command != 'HEAD':
            self.wfile.write(body)

    def listing(self, entries, query):
        marker = query.get('marker', [''])[0]
        entries = [e for e in entries if e['name'] > marker][:page]
        self.answer(200, json.dumps(entries).encode(), {'Content-Type': 'application/json'})

    def route(self):
        url = urlsplit(self.path)
        query = parse_qs(url.query)
        if url.path == '/auth/v1.0':
            if self.headers.get('X-Auth-User') == user and self.headers.get('X-Auth-Key') == key:
                return self.answer(200, headers={'X-Auth-Token': token, 'X-Storage-Url': 'http://127.0.0.1:%d/v1/AUTH_%s' % (port, user)})
            return self.answer(401, b'Unauthorized')
        if self.headers.get('X-Auth-Token') != token:
            return self.answer(401, b'Unauthorized')
        names = [unquote(p) for p in url.path.split('/', 4)[3:] if p]
        body = self.rfile.read(int(self.headers.get('Content-Length', 0)))
        if not names:
            return self.listing([{'name': n, 'count': len(o), 'bytes': sum(len(v) for v in o.values())} for n, o in sorted(containers.items())], query)
        c = names[0]
        if len(names) == 1:
            if self.command == 'PUT':
                created = c not in containers
                containers.setdefault(c, {})
                return self.answer(201 if created else 202)
            if c not in containers:
                return self.answer(404)
            if self.command == 'HEAD':
                return self.answer(204)
            if self.command == 'DELETE':
                if containers[c]:
                    return self.answer(409, b'Conflict')
                del containers[c]
                return self.answer(204)
            prefix = query.get('prefix', [''])[0]
            return self.listing([{'name': n, 'bytes': len(v), 'hash': hashlib.md5(v).hexdigest()} for n, v in sorted(containers[c].items()) if n.startswith(prefix)], query)
        if c not in containers:
            return self.answer(404)
        objects, o = containers[c], names[1]
        if self.command == 'PUT':
            source = self.headers.get('X-Copy-From')
            if source:
                sc, so = unquote(source).lstrip('/').split('/', 1)
                if so not in containers.get(sc, {}):
                    return self.answer(404)
                body = containers[sc][so]
            objects[o] = body
            return self.answer(201, headers={'ETag': hashlib.md5(body).hexdigest()})
        if o not in objects:
            return self.answer(404)
        if self.command == 'DELETE':
            del objects[o]
            return self.answer(204)
        return self.answer(200, objects[o], {'ETag': hashlib.md5(objects[o]).hexdigest()}, len(objects[o]))

    do_GET = do_PUT = do_HEAD = do_DELETE = route

ThreadingHTTPServer(('127.0.0.1', port), Handler).serve_forever()
";

		public const string User = "tester";
		public const string Key = "secret-key";

		private readonly string m_script = Path.Combine(Path.GetTempPath(), "h-cloud2-swift-" + Guid.NewGuid().ToString("N") + ".py");
		private readonly LocalServerProcess m_server;

		public SwiftServer()
		{
			File.WriteAllText(m_script, Script);
			int port = LocalServerProcess.FreePort();
			m_server = new LocalServerProcess(new ProcessStartInfo("python3", string.Format("{0} {1} {2} {3} 2", m_script, port, User, Key)), port, "the Swift server", 100);
			Environment.SetEnvironmentVariable("OPENSTACK_IDENTITY_URL", "http://127.0.0.1:" + port + "/auth/v1.0");
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("OPENSTACK_IDENTITY_URL", null);
			m_server.Dispose();
			File.Delete(m_script);
		}
	}

	public class RackspaceCloudTests : IClassFixture<SwiftServer>
	{
		public RackspaceCloudTests(SwiftServer swift)
		{
		}

		[Fact]
		public async Task Objects_UploadedListedReadAndDeleted_ThroughSwift()
		{
			var provider = new RackspaceCloudFileProvider(SwiftServer.User, SwiftServer.Key);
			var container = (RackspaceCloudFileContainer)provider.CreateContainer("backups");
			var data = new byte[100000];
			new Random(16).NextBytes(data);
			foreach (var name in new[] { "set/a", "set/b", "set/c", "other" })
			{
				container.CreateObject(name, new MemoryStream(data));
			}

			// Three names under the prefix span two pages; the uploads' temporary names are gone.
			Assert.Equal(new[] { "set/a", "set/b", "set/c" }, container.ListObjects("set/").ToArray());
			Assert.Equal(new[] { "other", "set/a", "set/b", "set/c" }, container.ListObjects("").ToArray());
			var read = new MemoryStream();
			container.GetObject("set/b", read);
			Assert.Equal(data, read.ToArray());
			Assert.Contains("backups", provider.ListContainers());

			container.DeleteObject("set/b");
			Assert.False(container.ObjectExists("set/b"));
			Assert.False(await ((ICloudFileContainerAsync)container).ObjectExistsAsync(new CloudObjectName("set/b"), false, CancellationToken.None));
			Assert.True(await ((ICloudFileContainerAsync)container).ObjectExistsAsync(new CloudObjectName("set/c"), false, CancellationToken.None));
			Assert.Equal(new[] { "set/a", "set/c" }, container.ListObjects("set/").ToArray());

			// The container goes with the objects still in it.
			container.DeleteContainer();
			Assert.False(provider.GetContainer("backups").HasValue);
		}

		[Fact]
		public void WrongKey_FailsWithUnauthorized()
		{
			var provider = new RackspaceCloudFileProvider(SwiftServer.User, "wrong-key");
			var e = Assert.Throws<CloudException>(() => provider.CreateContainer("backups"));
			Assert.Equal(HttpStatusCode.Unauthorized, e.HttpStatusCode);
		}
	}
}
