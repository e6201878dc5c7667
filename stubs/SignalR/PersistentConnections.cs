// Stands in for the ASP.NET SignalR server (Microsoft.AspNet.SignalR.Core and its OWIN extension; no
// package registry serves it here): persistent connections mapped on the OWIN pipeline, answering the
// SignalR 2 protocol's negotiate, connect, reconnect, poll, start and abort requests with the
// server-sent events and long polling transports, and the connection manager whose contexts broadcast to every connected client.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Infrastructure;
using Microsoft.Owin;
using Newtonsoft.Json;

namespace Microsoft.AspNet.SignalR
{
    /// <summary>A connection endpoint; subclasses name it, its clients are kept by the connection manager.</summary>
    public abstract class PersistentConnection
    {
    }

    public class ConnectionConfiguration
    {
        public TimeSpan KeepAlive { get; set; } = TimeSpan.FromSeconds(10);
        public TimeSpan DisconnectTimeout { get; set; } = TimeSpan.FromSeconds(30);
    }

    public interface IConnection
    {
        /// <summary>Sends the value (as JSON) to every client of the connection.</summary>
        Task Broadcast(object value, params string[] excludeConnectionIds);
    }

    public interface IPersistentConnectionContext
    {
        IConnection Connection { get; }
    }

    public interface IConnectionManager
    {
        IPersistentConnectionContext GetConnectionContext<T>() where T : PersistentConnection;
    }

    public static class GlobalHost
    {
        public static IConnectionManager ConnectionManager { get; } = new ConnectionManager();
    }
}

namespace Microsoft.AspNet.SignalR.Infrastructure
{
    public class ConnectionManager : IConnectionManager
    {
        private readonly ConcurrentDictionary<Type, ConnectionClients> connections = new ConcurrentDictionary<Type, ConnectionClients>();

        public IPersistentConnectionContext GetConnectionContext<T>() where T : PersistentConnection
        {
            return GetClients(typeof(T));
        }

        internal ConnectionClients GetClients(Type connectionType)
        {
            return connections.GetOrAdd(connectionType, t => new ConnectionClients());
        }
    }

    /// <summary>The clients of one connection type and the messages waiting for each.</summary>
    internal class ConnectionClients : IPersistentConnectionContext, IConnection
    {
        private readonly ConcurrentDictionary<string, BlockingCollection<string>> clients = new ConcurrentDictionary<string, BlockingCollection<string>>();
        private long messageId;

        public IConnection Connection => this;

        public Task Broadcast(object value, params string[] excludeConnectionIds)
        {
            var json = JsonConvert.SerializeObject(value);
            foreach (var client in clients.Where(c => !excludeConnectionIds.Contains(c.Key)))
            {
                client.Value.TryAdd(json);
            }
            return Task.FromResult(0);
        }

        /// <summary>A message frame (cursor and messages) of the SignalR protocol; initialized marks the first answer of a long poll.</summary>
        public string Frame(IEnumerable<string> messages, bool initialized = false)
        {
            var cursor = Interlocked.Increment(ref messageId).ToString();
            return "{\"C\":\"" + cursor + "\"," + (initialized ? "\"S\":1," : "") + "\"M\":[" + string.Join(",", messages) + "]}";
        }

        /// <summary>The client's queue; a new transport (fresh) gets a new one and ends the one before, whose messages it takes over.</summary>
        public BlockingCollection<string> Register(string connectionId, bool fresh)
        {
            if (!fresh)
            {
                return clients.GetOrAdd(connectionId, id => new BlockingCollection<string>());
            }
            var queue = new BlockingCollection<string>();
            BlockingCollection<string> previous = null;
            clients.AddOrUpdate(connectionId, queue, (id, old) => { previous = old; return queue; });
            if (previous != null)
            {
                previous.CompleteAdding();
                string message;
                while (previous.TryTake(out message))
                {
                    queue.Add(message);
                }
            }
            return queue;
        }

        public void Remove(string connectionId, BlockingCollection<string> queue = null)
        {
            if (queue == null ? clients.TryRemove(connectionId, out queue) : ((ICollection<KeyValuePair<string, BlockingCollection<string>>>)clients).Remove(new KeyValuePair<string, BlockingCollection<string>>(connectionId, queue)))
            {
                queue.CompleteAdding();
            }
        }
    }
}

namespace Owin
{
    public static class OwinExtensions
    {
        private static readonly Encoding Utf8 = new UTF8Encoding(false);

        /// <summary>Serves the connection T at the pipeline's (mapped) path.</summary>
        public static void RunSignalR<T>(this IAppBuilder app, ConnectionConfiguration configuration) where T : PersistentConnection
        {
            var clients = ((ConnectionManager)GlobalHost.ConnectionManager).GetClients(typeof(T));
            app.Use(async (context, next) =>
            {
                var query = System.Web.HttpUtility.ParseQueryString(context.Request.QueryString);
                var connectionToken = query["connectionToken"];
                switch ((context.Request.Path.Value ?? "").TrimEnd('/'))
                {
                    case "/negotiate":
                        var connectionId = Guid.NewGuid().ToString("D");
                        await WriteJson(context, new Dictionary<string, object>
                        {
                            ["Url"] = context.Request.PathBase.Value,
                            ["ConnectionToken"] = connectionId,
                            ["ConnectionId"] = connectionId,
                            ["KeepAliveTimeout"] = configuration.KeepAlive.TotalSeconds * 2,
                            ["DisconnectTimeout"] = configuration.DisconnectTimeout.TotalSeconds,
                            ["ConnectionTimeout"] = 110.0,
                            ["TryWebSockets"] = false,
                            ["ProtocolVersion"] = query["clientProtocol"] ?? "1.5",
                            ["TransportConnectTimeout"] = 5.0,
                            ["LongPollDelay"] = 0.0,
                        });
                        return;
                    case "/start":
                        await WriteJson(context, new Dictionary<string, object> { ["Response"] = "started" });
                        return;
                    case "/abort":
                        if (connectionToken != null) clients.Remove(connectionToken);
                        context.Response.StatusCode = 200;
                        return;
                    case "/connect":
                    case "/reconnect":
                    case "/poll":
                        if (connectionToken == null)
                        {
                            context.Response.StatusCode = 400;
                            return;
                        }
                        if (query["transport"] == "serverSentEvents")
                        {
                            await Stream(context, clients, connectionToken, configuration);
                            return;
                        }
                        if (query["transport"] == "longPolling")
                        {
                            await Poll(context, clients, connectionToken, configuration, context.Request.Path.Value.TrimEnd('/') == "/connect");
                            return;
                        }
                        context.Response.StatusCode = 400;
                        return;
                    case "/ping":
                        await WriteJson(context, new Dictionary<string, object> { ["Response"] = "pong" });
                        return;
                }
                context.Response.StatusCode = 400;
            });
        }

        private static async Task Stream(IOwinContext context, ConnectionClients clients, string connectionId, ConnectionConfiguration configuration)
        {
            var queue = clients.Register(connectionId, true);
            context.Response.StatusCode = 200;
            context.Response.ContentType = "text/event-stream";
            context.Request.ListenerContext.Response.SendChunked = true;
            try
            {
                await Send(context, "initialized");
                while (!queue.IsCompleted)
                {
                    // No message within the keep-alive time: an empty one tells the client the connection lives.
                    string message;
                    await Send(context, queue.TryTake(out message, configuration.KeepAlive) ? clients.Frame(new[] { message }) : "{}");
                }
            }
            catch (Exception e) when (e is System.IO.IOException || e is System.Net.HttpListenerException || e is ObjectDisposedException)
            {
                // The client went away.
            }
            finally
            {
                clients.Remove(connectionId, queue);
            }
        }

        /// <summary>A long poll: the connect answers at once; a poll waits for messages up to the keep-alive time and takes all that are there.</summary>
        private static Task Poll(IOwinContext context, ConnectionClients clients, string connectionId, ConnectionConfiguration configuration, bool connect)
        {
            var queue = clients.Register(connectionId, connect);
            var messages = new List<string>();
            string message;
            if (!connect && queue.TryTake(out message, configuration.KeepAlive))
            {
                messages.Add(message);
                while (queue.TryTake(out message))
                {
                    messages.Add(message);
                }
            }
            context.Response.StatusCode = 200;
            context.Response.ContentType = "application/json; charset=UTF-8";
            return context.Response.WriteAsync(Utf8.GetBytes(clients.Frame(messages, connect)));
        }

        private static async Task Send(IOwinContext context, string data)
        {
            var bytes = Utf8.GetBytes("data: " + data + "\n\n");
            await context.Response.Body.WriteAsync(bytes, 0, bytes.Length);
            await context.Response.Body.FlushAsync();
        }

        private static Task WriteJson(IOwinContext context, object value)
        {
            context.Response.StatusCode = 200;
            context.Response.ContentType = "application/json; charset=UTF-8";
            return context.Response.WriteAsync(Utf8.GetBytes(JsonConvert.SerializeObject(value)));
        }
    }
}
