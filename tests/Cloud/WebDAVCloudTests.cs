using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Cloud;
using Xunit;

namespace WelmeVio.Tests.Cloud
{
	/// <summary>
	/// A WebDAV server (Python's http.server) on 127.0.0.1 over a folder, for CloudTest's "webdav"
	/// provider. As WebDAV servers do, it takes an escaped slash in a path as a separator and
	/// answers 409 to a PUT or MKCOL whose parent collection is not there.
	/// </summary>
	public sealed class WebDAVServer : IDisposable
	{
		private const string Script = @"# A WebDAV server over a folder for the WebDAV provider tests, on 127.0.0.1.
# Arguments: port, folder.
import os, shutil, sys
from http.server import ThreadingHTTPServer, BaseHTTPRequestHandler
from urllib.parse import urlsplit, unquote, quote

port, root = int(sys.argv[1]), sys.argv[2]

class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def log_message(self, *args):
        pass

    def answer(self, code, body=b'', length=None):
        self.send_response(code)
        self.send_header('Content-Length', str(len(body) if length is None else length))
        self.end_headers()
        if self.command != 'HEAD':
            self.wfile.write(body)

    def entry(self, href, path):
        if os.path.isdir(path):
            prop = '<D:resourcetype><D:collection/></D:resourcetype>'
        else:
            prop = '<D:resourcetype/><D:getcontentlength>%d</D:getcontentlength>' % os.path.getsize(path)
        return '<D:response><D:href>%s</D:href><D:propstat><D:prop>%s</D:prop><D:status>HTTP/1.1 200 OK</D:status></D:propstat></D:response>' % (quote(href), prop)

    def route(self):
        href = unquote(urlsplit(self.path).path)
        path = os.path.join(root, href.strip('/'))
        body = self.rfile.read(int(self.headers.get('Content-Length', 0)))
        if self.command in ('PUT', 'MKCOL'):
            if not os.path.isdir(os.path.dirname(path.rstrip('/'))):
                return self.answer(409)
            if self.command == 'MKCOL':
                if os.path.exists(path):
                    return self.answer(405)
                os.mkdir(path)
            else:
                with open(path, 'wb') as f:
                    f.write(body)
            return self.answer(201)
        if not os.path.exists(path):
            return self.answer(404)
        if self.command == 'DELETE':
            shutil.rmtree(path) if os.path.isdir(path) else os.remove(path)
            return self.answer(204)
        if self.command == 'PROPFIND':
            entries = [self.entry(href, path)]
            if os.path.isdir(path) and self.headers.get('Depth') == '1':
                entries += [self.entry(href.rstrip('/') + '/' + n, os.path.join(path, n)) for n in sorted(os.listdir(path))]
            return self.answer(207, ('<?xml version=""1.0""?><D:multistatus xmlns:D=""DAV:"">%s</D:multistatus>' % ''.join(entries)).encode())
        with open(path, 'rb') as f:
            data = f.read()
        return self.answer(200, data, len(data))

    do_GET = do_PUT = do_HEAD = do_DELETE = do_MKCOL = do_PROPFIND = route

ThreadingHTTPServer(('127.0.0.1', port), Handler).serve_forever()
";

		private readonly string m_script = Path.Combine(Path.GetTempPath(), "h-aud3-webdav-" + Guid.NewGuid().ToString("N") + ".py");
		private readonly LocalServerProcess m_server;

		public string Folder { get; } = Path.Combine(Path.GetTempPath(), "h-aud3-webdav-" + Guid.NewGuid().ToString("N"));

		public string Url { get; }

		public WebDAVServer()
		{
			File.WriteAllText(m_script, Script);
			Directory.CreateDirectory(Path.Combine(Folder, "backups"));
			int port = LocalServerProcess.FreePort();
			Url = "http://127.0.0.1:" + port + "/backups/";
			m_server = new LocalServerProcess(new ProcessStartInfo("python3", string.Format("{0} {1} {2}", m_script, port, Folder)), port, "the WebDAV server", 100);
		}

		public void Dispose()
		{
			m_server.Dispose();
			File.Delete(m_script);
			Directory.Delete(Folder, true);
		}
	}

	public class WebDAVCloudTests : IClassFixture<WebDAVServer>
	{
		private readonly WebDAVServer m_dav;

		public WebDAVCloudTests(WebDAVServer dav)
		{
			m_dav = dav;
		}

		[Fact]
		public async Task Objects_StoredReadListedAndDeleted_InCollections()
		{
			var provider = CloudFileProviderFactory.CreateWebDAVProviderAsync(new WebDAVCloudProviderConfig(m_dav.Url, "", "", false, TimeSpan.FromMinutes(1)));
			var container = await provider.CreateContainerAsync("box", CancellationToken.None);
			var bytes = Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray();

			// A name with a slash (the chunks of a backup) goes into a collection made for it.
			await container.CreateObjectAsync("chunks/abc", new CreateObjectAsyncArgs(new MemoryStream(bytes)), CancellationToken.None);
			await container.CreateObjectAsync("ROOT", new CreateObjectAsyncArgs(new MemoryStream(bytes)), CancellationToken.None);

			Assert.True(File.Exists(Path.Combine(m_dav.Folder, "backups", "box", "chunks", "abc")));
			Assert.Contains("box", await provider.ListContainersAsync(CancellationToken.None));
			var read = new MemoryStream();
			await container.GetObjectAsync("chunks/abc", read, CancellationToken.None);
			Assert.Equal(bytes, read.ToArray());
			Assert.Equal(new[] { "chunks/abc" }, await CloudHelper.ListObjectsAsync(container, "chunks/", CancellationToken.None));
			Assert.Equal(new[] { "ROOT", "chunks/abc" }, (await CloudHelper.ListObjectsAsync(container, "", CancellationToken.None)).OrderBy(n => n, StringComparer.Ordinal));

			await container.DeleteObjectAsync("chunks/abc", null, CancellationToken.None);
			Assert.False(await container.ObjectExistsAsync("chunks/abc", true, CancellationToken.None));
			Assert.Empty(await CloudHelper.ListObjectsAsync(container, "chunks/", CancellationToken.None));
		}
	}
}
