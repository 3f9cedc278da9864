/*
 * Checks how BrokerConfiguration validates, loads and saves, using the per-user settings file that
 * Settings points at a private folder. The theory starts from CreateDefault, breaks one rule and
 * expects Validate to return false with that rule's message. The facts cover the valid cases,
 * loading from missing, broken or partial JSON, and a save round trip plus a save failure.
 * Settings.Reset runs before each load or save, so a file left by another test is never read.
 */
using CivBroker.GUI;

namespace CivBroker.Tests;

/// <summary>The rules that Validate, Load and Save rest on.</summary>
public class BrokerConfigurationTests
{
    /// <summary>
    /// Together the rows show the defaults: clients Control on COM11 and Logger, radio on COM17,
    /// 19200 baud. Two defaults plus 2 extras make 4, over 19200's limit of 3. At 38400, 5 clients
    /// still fail with one disabled, so disabled clients count toward the limit.
    /// </summary>
    public static TheoryData<Action<BrokerConfiguration>, string> Invalid => new()
    {
        { c => c.RadioPort = " ", "Radio port cannot be empty" },
        { c => c.BaudRate = 0, "Baud rate must be positive" },
        { c => c.Clients.Clear(), "At least one client must be configured" },
        { c => Add(c, 2), "Too many clients for 19200 baud (max 3)" },
        { c => { c.BaudRate = 38400; Add(c, 3); c.Clients[4].Enabled = false; }, "Too many clients for 38400 baud (max 4)" },
        { c => c.Clients[1].Port = "COM11", "Duplicate client ports detected" },
        { c => c.Clients[1].Name = "Control", "Duplicate client names detected" },
        { c => c.Clients[1].Port = "", "Client 'Logger' has no port" },
        { c => c.Clients[1].Name = "", "Client name cannot be empty" },
        { c => c.Clients[1].Weight = 0, "Client 'Logger' weight must be positive" },
        { c => c.Clients[1].Port = "COM17", "Client 'Logger' port cannot be the same as radio port" },
        { c => c.ResponseTimeoutMs = 49, "Response timeout must be between 50-5000ms" },
        { c => c.ResponseTimeoutMs = 5001, "Response timeout must be between 50-5000ms" },
        { c => c.MaxBurstPerEndpoint = 21, "Max burst per endpoint must be between 1-20" },
        { c => c.CacheTtlMs = 9, "Cache TTL must be between 10-10000ms" },
        { c => c.MaxCacheEntries = 10001, "Max cache entries must be between 10-10000" },
    };

    /// <summary>
    /// Names run Extra0 upward on COM30 upward, so they clash with no default name or port and only
    /// the client-count rule can fail.
    /// </summary>
    private static void Add(BrokerConfiguration config, int count)
    {
        for (int i = 0; i < count; i++)
            config.Clients.Add(new ClientConfiguration { Name = $"Extra{i}", Port = $"COM{30 + i}" });
    }

    [Theory]
    [MemberData(nameof(Invalid))]
    public void ValidateNamesTheFirstBrokenRule(Action<BrokerConfiguration> breakIt, string message)
    {
        // Each row must leave every other rule satisfied, because Validate reports only the first
        // broken rule.
        var config = BrokerConfiguration.CreateDefault();
        breakIt(config);
        Assert.Equal((false, message), config.Validate());
    }

    [Fact]
    public void ValidateAcceptsTheDefaultsAndIgnoresCacheRangesWithTheCacheOff()
    {
        Assert.Equal((true, (string?)null), BrokerConfiguration.CreateDefault().Validate());

        var config = BrokerConfiguration.CreateDefault();
        // At 115200 baud, the two defaults plus four extras, six clients in all, pass validation.
        config.BaudRate = 115200;
        Add(config, 4);
        config.EnableCache = false;
        // With the cache off, zero TTL and zero entries fall outside their ranges yet pass, and
        // the effective TTL reads as 0.
        config.CacheTtlMs = 0;
        config.MaxCacheEntries = 0;
        Assert.Equal((true, (string?)null), config.Validate());
        Assert.Equal(0, config.EffectiveCacheTtlMs);
    }

    [Fact]
    public void LoadFallsBackToTheDefaultsAndKeepsInitializersForMissingValues()
    {
        // No file, the JSON literal null and truncated JSON all give back the two default clients.
        foreach (var broken in new[] { null, "null", "{ \"BaudRate\": " })
        {
            Settings.Reset(broken);
            var config = BrokerConfiguration.Load();
            Assert.Equal(new[] { "Control", "Logger" }, config.Clients.Select(c => c.Name));
        }

        // Properties missing from the JSON keep their initializer values: radio COM17, cache TTL
        // 500 and client weight 1.
        Settings.Reset("""{ "BaudRate": 57600, "Clients": [ { "Name": "Rig", "Port": "COM3" } ] }""");
        var partial = BrokerConfiguration.Load();
        Assert.Equal((57600, "COM17", 500, 1), (partial.BaudRate, partial.RadioPort, partial.CacheTtlMs, partial.Clients.Single().Weight));
    }

    [Fact]
    public void SaveKeepsEveryStoredValueAndWrapsFailures()
    {
        Settings.Reset();
        var config = BrokerConfiguration.CreateDefault();
        // Values other than the defaults, so the round trip shows they are written and read back.
        config.Clients[0].ForwardSpectrum = true;
        config.Clients[1].ClientTimeoutSeconds = 30;
        config.EnableDebugLogging = true;
        config.Save();

        var loaded = BrokerConfiguration.Load();
        // The file text equals the indented serialization of what was loaded, so no stored
        // property is lost in either direction.
        Assert.Equal(File.ReadAllText(Settings.File), System.Text.Json.JsonSerializer.Serialize(loaded, new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));
        Assert.True(loaded.Clients[0].ForwardSpectrum);
        Assert.Equal(30, loaded.Clients[1].ClientTimeoutSeconds);

        Settings.Reset();
        var folder = Path.GetDirectoryName(Settings.File)!;
        // A plain file at the folder's path makes writing the settings file fail.
        Directory.Delete(folder);
        File.WriteAllText(folder, "a file where the folder should be");
        try
        {
            var failure = Assert.Throws<InvalidOperationException>(() => config.Save());
            Assert.StartsWith("Failed to save configuration: ", failure.Message);
            Assert.NotNull(failure.InnerException);
        }
        finally
        {
            // Removes the blocking file so later Reset calls can create the folder again.
            File.Delete(folder);
        }
    }
}
