/*
 * Holds the broker's settings, checks them with Validate, and keeps them as indented JSON in a
 * per-user application data folder. Load reads that file and falls back to CreateDefault when the
 * file is missing, unreadable or deserializes to null, so callers always get an object, but it is
 * not validated. Save creates the folder if needed and wraps any failure in
 * InvalidOperationException. The derived properties EffectiveCacheTtlMs and MaxClients are marked
 * JsonIgnore, so they are computed at runtime and never stored.
 */
using System.IO.Ports;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CivBroker.GUI;

/// <summary>
/// Broker configuration settings.
/// </summary>
public sealed class BrokerConfiguration
{
    public string RadioPort { get; set; } = "COM17";
    public int BaudRate { get; set; } = 19200;
    public List<ClientConfiguration> Clients { get; set; } = new();
    public int ResponseTimeoutMs { get; set; } = 200;
    public int MaxBurstPerEndpoint { get; set; } = 2;
    public bool EnableCache { get; set; } = true;
    public int CacheTtlMs { get; set; } = 500;
    public int MaxCacheEntries { get; set; } = 1000;
    public bool EnableDebugLogging { get; set; } = false;

    /// <summary>
    /// Gives 0 whenever caching is off; for example, EnableCache false with CacheTtlMs 500 yields
    /// 0.
    /// </summary>
    [JsonIgnore]
    public int EffectiveCacheTtlMs => EnableCache ? CacheTtlMs : 0;

    /// <summary>
    /// Maximum clients allowed based on baud rate.
    /// </summary>
    [JsonIgnore]
    public int MaxClients => BaudRate switch
    {
        <= 19200 => 3,
        <= 38400 => 4,
        <= 57600 => 5,
        _ => 6
    };

    /// <summary>
    /// Validate configuration settings.
    /// </summary>
    public (bool Valid, string? ErrorMessage) Validate()
    {
        if (string.IsNullOrWhiteSpace(RadioPort))
            return (false, "Radio port cannot be empty");

        if (BaudRate <= 0)
            return (false, "Baud rate must be positive");

        if (Clients.Count == 0)
            return (false, "At least one client must be configured");

        // MaxClients allows 3 clients at 19200 baud or less, 4 up to 38400, 5 up to 57600 and 6
        // above that. For example, 38400 baud with 5 clients fails here. Disabled clients count
        // toward this limit too.
        if (Clients.Count > MaxClients)
            return (false, $"Too many clients for {BaudRate} baud (max {MaxClients})");

        // Check for duplicate ports
        var ports = Clients.Select(c => c.Port).ToList();
        // Ports are compared as exact strings, so "COM11" and "com11" count as different ports.
        if (ports.Distinct().Count() != ports.Count)
            return (false, "Duplicate client ports detected");

        // Check for duplicate names
        var names = Clients.Select(c => c.Name).ToList();
        if (names.Distinct().Count() != names.Count)
            return (false, "Duplicate client names detected");

        // Validate client properties
        foreach (var client in Clients)
        {
            // This runs after the duplicate checks, so two clients that both have empty ports are
            // reported as duplicates rather than as missing a port.
            if (string.IsNullOrWhiteSpace(client.Port))
                return (false, $"Client '{client.Name}' has no port");

            // The port check runs first, so a client with both fields empty reports "Client '' has
            // no port".
            if (string.IsNullOrWhiteSpace(client.Name))
                return (false, "Client name cannot be empty");

            if (client.Weight <= 0)
                return (false, $"Client '{client.Name}' weight must be positive");

            // This is an exact string match, so it is case-sensitive like the duplicate checks.
            if (client.Port == RadioPort)
                return (false, $"Client '{client.Name}' port cannot be the same as radio port");
        }

        // Validate broker options
        if (ResponseTimeoutMs < 50 || ResponseTimeoutMs > 5000)
            return (false, "Response timeout must be between 50-5000ms");

        // The checks return on the first failure, so the order of these range checks decides which
        // message the user sees.
        if (MaxBurstPerEndpoint < 1 || MaxBurstPerEndpoint > 20)
            return (false, "Max burst per endpoint must be between 1-20");

        // The cache range checks apply only when caching is enabled; with it off, any TTL and
        // entry count pass.
        if (EnableCache && (CacheTtlMs < 10 || CacheTtlMs > 10000))
            return (false, "Cache TTL must be between 10-10000ms");

        if (EnableCache && (MaxCacheEntries < 10 || MaxCacheEntries > 10000))
            return (false, "Max cache entries must be between 10-10000");

        // A valid result always carries a null message.
        return (true, null);
    }

    // Settings are saved to the platform's application data folder
    // (%APPDATA%\CivBroker\config.json on Windows).
    private static string ConfigFilePath =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                     "CivBroker", "config.json");

    /// <summary>
    /// Save configuration to file.
    /// </summary>
    public void Save()
    {
        try
        {
            var dir = Path.GetDirectoryName(ConfigFilePath);
            // Creates the CivBroker folder on the first save.
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            // Never makes the serializer write default and null values too, while the
            // property-level JsonIgnore attributes still leave out the derived properties.
            var options = new JsonSerializerOptions
            {
                WriteIndented = true,
                DefaultIgnoreCondition = JsonIgnoreCondition.Never
            };

            var json = JsonSerializer.Serialize(this, options);
            File.WriteAllText(ConfigFilePath, json);
        }
        catch (Exception ex)
        {
            // The original exception is kept as the inner exception, and its message is added to
            // the new one.
            throw new InvalidOperationException($"Failed to save configuration: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Load configuration from file, or create default.
    /// </summary>
    public static BrokerConfiguration Load()
    {
        try
        {
            if (File.Exists(ConfigFilePath))
            {
                var json = File.ReadAllText(ConfigFilePath);
                // Properties missing from the file keep their initializer values. A file holding
                // JSON null gives null here and falls through to the defaults.
                var config = JsonSerializer.Deserialize<BrokerConfiguration>(json);
                if (config is not null)
                    return config;
            }
        }
        catch (Exception)
        {
            // If loading fails, fall back to default
        }

        // Any read or parse error is swallowed above, so a corrupt file silently yields defaults
        // and is overwritten by the next Save.
        return CreateDefault();
    }

    /// <summary>
    /// Create default configuration.
    /// </summary>
    public static BrokerConfiguration CreateDefault()
    {
        // These values match the property initializers. The two clients use distinct ports that
        // differ from the radio port, and at 19200 baud two clients are within the limit of 3, so
        // the defaults pass Validate.
        return new BrokerConfiguration
        {
            RadioPort = "COM17",
            BaudRate = 19200,
            ResponseTimeoutMs = 200,
            MaxBurstPerEndpoint = 2,
            EnableCache = true,
            CacheTtlMs = 500,
            MaxCacheEntries = 1000,
            EnableDebugLogging = false,
            Clients = new List<ClientConfiguration>
            {
                new ClientConfiguration { Name = "Control", Port = "COM11", Weight = 5, Enabled = true, ForwardSpectrum = false },
                new ClientConfiguration { Name = "Logger", Port = "COM12", Weight = 1, Enabled = true, ForwardSpectrum = false }
            }
        };
    }

    /// <summary>
    /// Get the configuration file location (for user reference).
    /// </summary>
    public static string GetConfigFileLocation() => ConfigFilePath;
}

/// <summary>
/// Configuration for a single CI-V client.
/// </summary>
public sealed class ClientConfiguration
{
    public string Name { get; set; } = "";
    public string Port { get; set; } = "";
    /// <summary>
    /// Validate rejects zero or negative values, and the value is passed to the scheduler unchanged
    /// as EndpointContext.Weight.
    /// </summary>
    public int Weight { get; set; } = 1;
    /// <summary>
    /// Disabled clients get no port or endpoint in BrokerHost, but they still count in Validate's
    /// limit and duplicate checks.
    /// </summary>
    public bool Enabled { get; set; } = true;
    public bool ForwardSpectrum { get; set; } = false;
    public int ClientTimeoutSeconds { get; set; } = 0;
}
