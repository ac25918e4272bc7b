// Uses the caches against the local Redis server: REDIS_SERVER, or 127.0.0.1:6379 by default.
using Mirinex.Cache.Redis;

// REDIS_SERVER may list one server; the caches take an array of them.
var servers = new[] { Environment.GetEnvironmentVariable("REDIS_SERVER") ?? "127.0.0.1:6379" };
var minute = TimeSpan.FromMinutes(1);

var calls = 0;
// Remove clears a value left by an earlier run, so the first Get calls the delegate and the second
// reads Redis; calls prints 1.
var greeting = new Cache<string>(minute, "example:greeting", o => "hello #" + ++calls, servers, "", "", "");
greeting.Remove();
Console.WriteLine($"Cache: {greeting.Get()}, then {greeting.Get()} (delegate called {calls} time)");

// Each key gets its own value: 3 gives "9", 4 gives "16".
var squares = new Manager<string, int>("example:square:", k => (k * k).ToString(), minute, servers, "", "", "");
Console.WriteLine($"Manager: 3 -> {squares.Get(3)}, 4 -> {squares.Get(4)}");

var clock = new AutoUpdateRedisCache<string>(minute, "example:time", o => DateTime.UtcNow.ToString("O"), servers, "");
Console.WriteLine($"AutoUpdateRedisCache: {clock.Get()}");
