/*
 * Hands out one StackExchange.Redis ConnectionMultiplexer per set of servers and password, so
 * every provider pointing at the same servers reuses a single connection.
 */
using StackExchange.Redis;

namespace Mirinex.Cache.Redis
{
    static class SharedConnections
    {
        internal static object _lockconnections = new object();
        internal static volatile Dictionary<string, ConnectionMultiplexer> connections = new Dictionary<string, ConnectionMultiplexer>();

        public const int ConnectTimeoutInMs = 5000;

        public const int SyncTimeoutInMs = 120000;

        internal static ConnectionMultiplexer GetConnection(string[] serversUrl, string password, int connectTimeoutInMs = SharedConnections.ConnectTimeoutInMs, int syncTimeoutInMs = SharedConnections.SyncTimeoutInMs)
        {
            // Example: servers "b:6379" and "a:6379" with password "x" give "a:6379;b:6379|x", so
            // the order of the list does not matter.
            var config = string.Join(";", serversUrl.OrderBy(m => m)) + "|" + password;

            // A known set is found without taking the lock.
            if (connections.ContainsKey(config))
                return connections[config];
            lock (_lockconnections)
            {
                var conn = StackExchange.Redis.ConnectionMultiplexer.Connect(new ConfigurationOptions()
                {
                    Password = password,
                    ConnectTimeout = connectTimeoutInMs,
                    SyncTimeout = syncTimeoutInMs,

                    EndPoints = new EndPointCollection(serversUrl.Select(m => EndPointCollection.TryParse(m)).Where(m => m != null).ToList()),
                });

                // Threads that race past the first check each connect. Only the first result is
                // stored, and each of the others returns its own connection.
                if (conn != null && connections.ContainsKey(config) == false)
                    connections.Add(config, conn);

                return conn;
            }

        }
    }
}
