/*
 * Hands out one StackExchange.Redis ConnectionMultiplexer per set of servers and password, so
 * every provider pointing at the same servers reuses a single connection.
 */
using StackExchange.Redis;

using System.Collections.Concurrent;

namespace Mirinex.Cache.Redis
{
    static class SharedConnections
    {
        internal static object _lockconnections = new object();
        internal static volatile ConcurrentDictionary<string, ConnectionMultiplexer> connections = new ConcurrentDictionary<string, ConnectionMultiplexer>();

        public const int ConnectTimeoutInMs = 5000;

        public const int SyncTimeoutInMs = 120000;

        internal static ConnectionMultiplexer GetConnection(string[] serversUrl, string password, int connectTimeoutInMs = SharedConnections.ConnectTimeoutInMs, int syncTimeoutInMs = SharedConnections.SyncTimeoutInMs)
        {
            // Example: servers "b:6379" and "a:6379" with password "x" give "a:6379;b:6379|x", so
            // the order of the list does not matter.
            var config = string.Join(";", serversUrl.OrderBy(m => m)) + "|" + password;

            // A known set is found without taking the lock.
            if (connections.TryGetValue(config, out var known))
                return known;
            lock (_lockconnections)
            {
                // A thread that waited here while another connected uses the stored connection.
                if (connections.TryGetValue(config, out known))
                    return known;
                var conn = StackExchange.Redis.ConnectionMultiplexer.Connect(new ConfigurationOptions()
                {
                    Password = password,
                    ConnectTimeout = connectTimeoutInMs,
                    SyncTimeout = syncTimeoutInMs,

                    EndPoints = new EndPointCollection(serversUrl.Select(m => EndPointCollection.TryParse(m)).Where(m => m != null).ToList()),
                });

                if (conn != null)
                    connections.TryAdd(config, conn);

                return conn;
            }

        }
    }
}
