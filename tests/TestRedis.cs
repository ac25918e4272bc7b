using StackExchange.Redis;

using Xunit;

// Several tests swap Console.Error to read the log, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mirinex.Cache.Redis.Tests
{
    /// <summary>
    /// The Redis server every test runs against: REDIS_SERVER, or 127.0.0.1:6379 by default.
    /// </summary>
    static class TestRedis
    {
        public static readonly string Server = Environment.GetEnvironmentVariable("REDIS_SERVER") ?? "127.0.0.1:6379";
        public static readonly string[] Servers = { Server };
        static readonly ConnectionMultiplexer connection = ConnectionMultiplexer.Connect(Server);
        public static IDatabase Db => connection.GetDatabase();

        /// <summary>A key of lower-case letters and digits that no other test or run uses.</summary>
        public static string NewKey(string name) => name + ":" + Guid.NewGuid().ToString("N");

        /// <summary>The JSON string stored under the key, without its quotes; null when absent.</summary>
        public static string Stored(string key) => ((string)Db.StringGet(key))?.Trim('"');

        /// <summary>Runs the action with standard error captured and returns what was written.</summary>
        public static string CaptureLog(Action action)
        {
            var old = Console.Error;
            var writer = new StringWriter();
            Console.SetError(writer);
            try { action(); }
            finally { Console.SetError(old); }
            return writer.ToString();
        }

        /// <summary>Polls until the condition holds, for at most 30 seconds.</summary>
        public static bool WaitFor(Func<bool> condition)
        {
            var end = DateTime.UtcNow.AddSeconds(30);
            while (DateTime.UtcNow < end)
            {
                if (condition())
                    return true;
                Thread.Sleep(100);
            }
            return false;
        }
    }
}
