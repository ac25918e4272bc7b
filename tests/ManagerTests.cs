/*
 * Tests the per-key managers, GetSafeInstance and the shared connections against a live Redis. The
 * manager tests count delegate calls per key in an array indexed by the key. Their assertions
 * therefore show which keys were computed, which were served from Redis and which were refilled
 * after Remove. GetSafeInstance is checked for one instance per name and type arguments.
 * SharedConnections is checked for one connection per set of servers, whatever their order.
 */
using Xunit;

using static Mirinex.Cache.Redis.Tests.TestRedis;

namespace Mirinex.Cache.Redis.Tests
{
    public class ManagerTests
    {
        static readonly TimeSpan Minute = TimeSpan.FromMinutes(1);

        [Fact]
        public void Manager_GivesEachKeyItsOwnCachedValueUnderPrefixAndSelector()
        {
            var prefix = NewKey("manager") + ":";
            // Indexed by key, so keys 1 and 2 use slots 1 and 2, and slot 0 stays 0.
            var calls = new int[3];
            // The selector turns key 2 into "k2", so its Redis key is the prefix plus "k2". The
            // prefix holds only letters, digits and colons, which normalization keeps.
            var manager = new Manager<string, int>(prefix, k => "v" + k + "." + ++calls[k], Minute, Servers, "", "", "", keyValueSelector: k => "k" + k);

            Assert.Equal("v1.1", manager.Get(1));
            Assert.Equal("v2.1", manager.Get(2));
            Assert.Equal("v1.1", manager.Get(1));
            Assert.Equal("v2.1", Stored(prefix + "k2"));
            // Key 1 was read twice, but its delegate ran once.
            Assert.Equal(new[] { 0, 1, 1 }, calls);

            // Removing key 1 refills only key 1; key 2 still serves its first value.
            manager.Remove(1);
            Assert.Equal("v1.2", manager.Get(1));
            Assert.Equal("v2.1", manager.Get(2));
        }

        [Fact]
        public async Task ManagerAsync_GivesEachKeyItsOwnCachedValueUnderPrefix()
        {
            var prefix = NewKey("managerasync") + ":";
            var calls = new int[3];
            var manager = new ManagerAsync<string, int>(prefix, k => Task.FromResult("v" + k + "." + ++calls[k]), Minute, Servers, "", "", "");

            Assert.Equal("v1.1", await manager.GetAsync(1));
            Assert.Equal("v2.1", await manager.GetAsync(2));
            Assert.Equal("v1.1", await manager.GetAsync(1));
            // With no selector, the key's ToString, "2", follows the prefix.
            Assert.Equal("v2.1", Stored(prefix + "2"));
            Assert.Equal(new[] { 0, 1, 1 }, calls);

            await manager.RemoveAsync(1);
            Assert.Equal("v1.2", await manager.GetAsync(1));
            Assert.Equal("v2.1", await manager.GetAsync(2));
        }

        [Fact]
        public void AutoUpdateCacheManager_RefreshesEachKeyInTheBackground()
        {
            var prefix = NewKey("automanager") + ":";
            var calls = new int[3];
            var manager = new AutoUpdateCacheManager<string, int>(prefix, k => k + "." + Interlocked.Increment(ref calls[k]), TimeSpan.FromSeconds(1), Servers, "");

            Assert.Equal("1.1", manager.Get(1));
            Assert.Equal("2.1", manager.Get(2));
            // A value for key 1 other than "1.1" that still starts with "1." shows that the timer
            // rewrote key 1 with its own delegate.
            Assert.True(WaitFor(() => Stored(prefix + "1") is string v && v != "1.1" && v.StartsWith("1.")));
        }

        [Fact]
        public void GetSafeInstance_SharesOneManagerPerNameAndTypes()
        {
            var name = NewKey("safe");
            var manager = Manager<string, int>.GetSafeInstance(name, k => "", Minute, Servers, "", "", "");
            // The same name and type arguments return the first manager, even when another
            // delegate is passed.
            Assert.Same(manager, Manager<string, int>.GetSafeInstance(name, k => "other", Minute, Servers, "", "", ""));
            Assert.NotSame(manager, Manager<string, int>.GetSafeInstance(name + "2", k => "", Minute, Servers, "", "", ""));
            // Another value type under the same name gets its own manager.
            Assert.NotSame(manager, Manager<string, long>.GetSafeInstance(name, k => "", Minute, Servers, "", "", ""));

            var async = ManagerAsync<string, int>.GetSafeInstance(name, k => Task.FromResult(""), Minute, Servers, "", "", "");
            Assert.Same(async, ManagerAsync<string, int>.GetSafeInstance(name, k => Task.FromResult(""), Minute, Servers, "", "", ""));
            Assert.NotSame(async, ManagerAsync<string, int>.GetSafeInstance(name + "2", k => Task.FromResult(""), Minute, Servers, "", "", ""));
            Assert.NotSame(async, ManagerAsync<object, int>.GetSafeInstance(name, k => Task.FromResult(new object()), Minute, Servers, "", "", ""));

            var auto = AutoUpdateCacheManager<string, int>.GetSafeInstance(name, k => "", Minute, Servers, "");
            Assert.Same(auto, AutoUpdateCacheManager<string, int>.GetSafeInstance(name, k => "", Minute, Servers, ""));
            Assert.NotSame(auto, AutoUpdateCacheManager<string, int>.GetSafeInstance(name + "2", k => "", Minute, Servers, ""));
            Assert.NotSame(auto, AutoUpdateCacheManager<string, string>.GetSafeInstance(name, k => "", Minute, Servers, ""));
        }

        [Fact]
        public void SharedConnections_SameServersInAnotherOrderShareOneConnection()
        {
            var port = Server.Split(':').Last();
            var first = SharedConnections.GetConnection(new[] { Server, "localhost:" + port }, "");

            // The same two servers in the other order give the same connection, while a single
            // server gives another.
            Assert.Same(first, SharedConnections.GetConnection(new[] { "localhost:" + port, Server }, ""));
            Assert.NotSame(first, SharedConnections.GetConnection(new[] { Server }, ""));
        }
    }
}
