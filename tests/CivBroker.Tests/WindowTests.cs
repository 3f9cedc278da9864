/*
 * Drives the broker's control window through its Window test wrapper: each test builds a window
 * from JSON settings (or none), changes controls or clicks buttons, then checks window.Config, the
 * log, labels and the dialogs that Click and Answer return. WindowTests cover default loading,
 * editing radio, client and advanced settings, the client limit per baud rate, saving, and a
 * refused start. RunningWindowTests use Bench pty pairs to start and stop the broker, exchange
 * frames with a client and watch telemetry and closing. Run returns the result of code run against
 * the controls, Do only runs it, and a null from Click means no dialog appeared.
 */
using System.Drawing;
using System.Windows.Forms;
using CivBroker.GUI;

namespace CivBroker.Tests;

/// <summary>The control window's jobs, clicked through as a user would.</summary>
public class WindowTests
{
    /// <summary>
    /// Four clients are accepted at 38400 baud, since btnStart starts enabled with this file, but
    /// they exceed the limit of 3 at 19200 that the radio-settings test then selects.
    /// </summary>
    private const string FourClientsAt38400 = """
        { "RadioPort": "COM17", "BaudRate": 38400, "Clients": [
          { "Name": "A", "Port": "COM11" }, { "Name": "B", "Port": "COM12" },
          { "Name": "C", "Port": "COM13" }, { "Name": "D", "Port": "COM14" } ] }
        """;

    [Fact]
    public void StartsWithItsTabsArtAndDefaultSettings()
    {
        // A null config and malformed JSON must both fall back to the same defaults: two clients
        // named Control and Logger, one grid row each.
        foreach (var config in new[] { null, "{ not json" })
        {
            // The using inside the loop disposes each window before the next config is tried.
            using var window = new Window(config);
            Assert.Equal(new[] { "Configuration", "Status", "Advanced Settings" },
                window.Run(() => window.Find<TabControl>("tabControl").TabPages.Cast<TabPage>().Select(p => p.Text).ToArray()));
            Assert.Equal(new Size(50, 50), window.Run(() => window.Find<PictureBox>("pictureBox1").Image.Size));
            // Only the colour of pixel (16, 16) of the icon's bitmap is checked.
            Assert.Equal(Color.White.ToArgb(), window.Run(() => window.Form.Icon.ToBitmap().GetPixel(16, 16).ToArgb()));
            Assert.Equal(new[] { "Control", "Logger" }, window.Config.Clients.Select(c => c.Name));
            Assert.Equal(2, window.Run(() => window.Find<DataGridView>("dgvClients").Rows.Count));
            Assert.Contains($"Configuration loaded from: {Settings.File}", window.Log);
        }
    }

    [Fact]
    public void RadioSettingsGoIntoTheSettingsAndTooManyClientsDisableStart()
    {
        using var window = new Window(FourClientsAt38400);
        Assert.True(window.Find<Button>("btnStart").Enabled);

        // Selecting the last listed port must copy that port's text into Config.RadioPort, which
        // the next asserts compare.
        window.Do(() => window.Find<ComboBox>("cmbRadioPort").SelectedIndex = window.Find<ComboBox>("cmbRadioPort").Items.Count - 1);
        window.Do(() => window.Find<ComboBox>("cmbBaudRate").SelectedItem = 19200);

        Assert.Equal(window.Run(() => window.Find<ComboBox>("cmbRadioPort").Text), window.Config.RadioPort);
        Assert.Equal(19200, window.Config.BaudRate);
        Assert.False(window.Find<Button>("btnStart").Enabled);
        Assert.Contains("ERROR: Too many clients (4) for 19200 baud (max 3)", window.Log);
    }

    [Fact]
    public void ClientGridEditsGoIntoTheSettings()
    {
        using var window = new Window();
        var grid = window.Find<DataGridView>("dgvClients");

        // Pressing space on cell (0, 1) toggles the Enabled box of the second client, which must
        // end up false while the first stays true.
        window.PressSpace(grid, 0, 1);
        Edit(window, grid, "colName", editor => editor.Text = "Rig");
        Edit(window, grid, "colPort", editor => ((ComboBox)editor).SelectedItem = "COM11");
        Edit(window, grid, "colWeight", editor => ((ComboBox)editor).SelectedItem = 3);

        var logger = window.Config.Clients[1];
        Assert.False(logger.Enabled);
        Assert.Equal("Rig", logger.Name);
        Assert.Equal("COM11", logger.Port);
        Assert.Equal(3, logger.Weight);
        Assert.True(window.Config.Clients[0].Enabled);
    }

    /// <summary>
    /// Runs a whole grid edit as one Do call: the target cell becomes current, BeginEdit(true)
    /// opens its editor, change acts on that editor, and EndEdit commits so the value reaches
    /// Config. Row defaults to 1, the Logger client.
    /// </summary>
    private static void Edit(Window window, DataGridView grid, string column, Action<Control> change, int row = 1) => window.Do(() =>
    {
        grid.CurrentCell = grid.Rows[row].Cells[column];
        grid.BeginEdit(true);
        change(grid.EditingControl);
        grid.EndEdit();
    });

    [Fact]
    public void AddClientTakesTheFirstFreePortElseAListedCom1UntilTheLimit()
    {
        using var window = new Window();
        // listed is the port column's own Items collection, so adding COM20 guarantees at least
        // one port other than the radio port and the two default clients' ports, which keeps First
        // at the expected-port check from throwing.
        var listed = window.Run(() => ((DataGridViewComboBoxColumn)window.Find<DataGridView>("dgvClients").Columns["colPort"]).Items);
        window.Do(() => listed.Add("COM20"));
        var ports = window.Run(() => listed.Cast<object>().Select(p => p.ToString()).ToList());
        var radio = window.Config.RadioPort;

        // A first add needs no dialog, and the new third client is named Client3 after the new
        // count.
        Assert.Null(window.Click("btnAddClient"));

        var added = window.Config.Clients[2];
        Assert.Equal("Client3", added.Name);
        // The expected port is the first listed one not held by the radio or by the two default
        // clients.
        Assert.Equal(ports.First(p => p != radio && p != "COM11" && p != "COM12"), added.Port);
        Assert.Equal(3, window.Run(() => window.Find<DataGridView>("dgvClients").Rows.Count));

        // With the default 19200 baud the limit is 3, so a fourth add is refused with a dialog and
        // the count stays at 3.
        var refused = window.Click("btnAddClient");
        Assert.Equal("Limit Reached", refused?.Title);
        Assert.Equal("Cannot add more clients. Maximum 3 clients at 19200 baud.", refused?.Text);
        Assert.Equal(3, window.Config.Clients.Count);

        window.Do(() =>
        {
            // Raising the baud to 38400 lifts the limit, and filling the list only with ports
            // clients already use leaves no free port, so the next add must fall back to COM1.
            window.Find<ComboBox>("cmbBaudRate").SelectedItem = 38400;
            listed.Clear();
            listed.AddRange(window.Config.Clients.Select(c => c.Port).ToArray());
        });
        Assert.Null(window.Click("btnAddClient"));
        // Opening and committing the new row's port cell without a change checks that the COM1
        // fallback is kept through a grid edit.
        Edit(window, window.Find<DataGridView>("dgvClients"), "colPort", _ => { }, row: 3);
        Assert.Equal("COM1", window.Config.Clients[3].Port);
    }

    [Fact]
    public void RemoveClientAsksAndRemovesOnlyOnYes()
    {
        using var window = new Window();
        var grid = window.Find<DataGridView>("dgvClients");
        // Selecting row 0 makes Control the client the remove button asks about.
        window.Do(() => grid.Rows[0].Selected = true);

        // Answering No closes the confirmation but leaves both clients in Config.
        var asked = window.Click("btnRemoveClient", "No");
        Assert.Equal("Remove client 'Control'?", asked?.Text);
        Assert.Equal(2, window.Config.Clients.Count);

        window.Click("btnRemoveClient", "Yes");
        Assert.Equal(new[] { "Logger" }, window.Config.Clients.Select(c => c.Name));
        Assert.Equal("Logger", window.Run(() => grid.Rows.Cast<DataGridViewRow>().Single().Cells["colName"].Value));
    }

    [Fact]
    public void AdvancedSettingsGoIntoTheSettings()
    {
        using var window = new Window();
        window.Do(() =>
        {
            window.Find<NumericUpDown>("nudResponseTimeout").Value = 300;
            window.Find<NumericUpDown>("nudMaxBurst").Value = 5;
            window.Find<NumericUpDown>("nudCacheTtl").Value = 700;
            window.Find<NumericUpDown>("nudMaxCacheEntries").Value = 200;
            window.Find<CheckBox>("chkDebugLogging").Checked = true;
            window.Find<CheckBox>("chkEnableCache").Checked = false;
        });

        var config = window.Config;
        Assert.Equal((300, 5, 700, 200, true, false),
            (config.ResponseTimeoutMs, config.MaxBurstPerEndpoint, config.CacheTtlMs, config.MaxCacheEntries, config.EnableDebugLogging, config.EnableCache));
        // Unchecking the cache disables its TTL and entry-count fields, yet the values typed into
        // them are still kept in Config.
        Assert.False(window.Find<NumericUpDown>("nudCacheTtl").Enabled);
        Assert.False(window.Find<NumericUpDown>("nudMaxCacheEntries").Enabled);

        window.Do(() => window.Find<CheckBox>("chkEnableCache").Checked = true);
        Assert.True(window.Config.EnableCache);
        Assert.True(window.Find<NumericUpDown>("nudCacheTtl").Enabled);
        Assert.True(window.Find<NumericUpDown>("nudMaxCacheEntries").Enabled);
    }

    [Fact]
    public void SaveWritesTheSettingsThatTheNextStartLoads()
    {
        // The block disposes the first window before the saved file is read and a second window is
        // built from it.
        using (var window = new Window())
        {
            window.Do(() => window.Find<NumericUpDown>("nudResponseTimeout").Value = 450);
            var saved = window.Click("btnSaveConfig");
            Assert.Equal("Configuration Saved", saved?.Title);
            Assert.Contains(Settings.File, saved?.Text);
        }

        var json = File.ReadAllText(Settings.File);
        // Dropping carriage returns makes the check independent of line endings; the match
        // requires the property on its own line with two-space indentation.
        Assert.Contains("\n  \"ResponseTimeoutMs\": 450,", json.Replace("\r", ""));
        // EffectiveCacheTtlMs and MaxClients must not be written into the settings file.
        Assert.DoesNotContain("EffectiveCacheTtlMs", json);
        Assert.DoesNotContain("MaxClients", json);

        // Building a window from the saved JSON must restore the value into both Config and the
        // numeric control.
        using var next = new Window(json);
        Assert.Equal(450, next.Config.ResponseTimeoutMs);
        Assert.Equal(450, next.Run(() => next.Find<NumericUpDown>("nudResponseTimeout").Value));
    }

    [Fact]
    public void StartWithInvalidSettingsShowsTheErrorAndStartsNothing()
    {
        using var window = new Window("""{ "Clients": [] }""");

        // An empty client list is rejected at START with a Configuration Error dialog, the broker
        // stays stopped and nothing logs a start.
        Assert.Equal(new Dialog("Configuration Error", "At least one client must be configured"), window.Click("btnStart"));
        Assert.False(window.Running);
        Assert.DoesNotContain("Starting CI-V Broker", window.Log);
    }
}

/// <summary>START, STOP, telemetry and closing, on pty pairs with the radio stand-in.</summary>
public class RunningWindowTests
{
    /// <summary>
    /// Serializes the bench config to JSON, then adds Bench's radio port to the combo box and
    /// selects it so Config.RadioPort follows the selection. The caller owns and disposes the
    /// returned window.
    /// </summary>
    private static Window Open(Bench bench, BrokerConfiguration config)
    {
        var window = new Window(System.Text.Json.JsonSerializer.Serialize(config));
        window.Do(() =>
        {
            var radio = window.Find<ComboBox>("cmbRadioPort");
            radio.Items.Add(bench.Port("radio"));
            radio.SelectedItem = bench.Port("radio");
        });
        return window;
    }

    /// <summary>
    /// Controls that START must disable and STOP must enable again; btnStop is checked separately
    /// because it works the other way round.
    /// </summary>
    private static readonly string[] Editors = { "grpClients", "grpRadio", "grpPerformance", "grpCache", "grpDebug", "btnSaveConfig", "btnStart" };

    private static bool[] Editable(Window window) => Editors.Select(name => window.Find<Control>(name).Enabled).ToArray();

    /// <summary>Client 1 reads a level, which the radio echoes and answers.</summary>
    private static void Exchange(Bench bench, byte level = 1)
    {
        using var client = bench.Client(1);
        // The expected answer swaps the two address bytes and appends two zero bytes; its hex must
        // be among the hex strings of the two frames the client waits for.
        client.Send(Civ.Frame(0x94, 0xE0, 0x14, level));
        Assert.Contains(Civ.Hex(Civ.Frame(0xE0, 0x94, 0x14, level, 0x00, 0x00))[0], Civ.Hex(client.WaitFor(2).ToArray()));
    }

    [Fact]
    public void StartOpensThePortsAndLocksTheEditorsUntilStop()
    {
        using var bench = new Bench(2);
        // The second client gets weight 4, which the start log must report as priority 4.
        var config = bench.Config(BrokerTests.Client(), BrokerTests.Client(weight: 4));
        using var window = Open(bench, config);

        Assert.Null(window.Click("btnStart"));

        Assert.True(window.Running);
        Assert.All(Editable(window), Assert.False);
        Assert.True(window.Find<Button>("btnStop").Enabled);
        // The log must show the bench defaults: 19200 baud, cache TTL 500 ms with 1000 entries,
        // 200 ms timeout and a burst of 2.
        foreach (var line in new[] { $"Radio: {bench.Port("radio")} @ 19200 baud", "Cache: ENABLED (TTL=500ms, Entries=1000)",
                     "Timeout: 200ms, Burst: 2", $"✓ Client2 on {bench.Port("client2")} (priority: 4)", "✓ Broker started successfully!" })
            Assert.Contains(line, window.Log);
        Exchange(bench);

        window.Click("btnStop");
        Assert.False(window.Running);
        Assert.All(Editable(window), Assert.True);
        Assert.Contains("✓ Broker stopped.", window.Log);

        // A second START after STOP must open the ports again and serve a client.
        window.Click("btnStart");
        Assert.True(window.Running);
        Exchange(bench);
    }

    [Fact]
    public void StartOnAMissingPortFailsLeavesTheEditorsUsableAndWorksOnceThePortIsThere()
    {
        using var bench = new Bench(1);
        var config = bench.Config(BrokerTests.Client());
        // The Late client's port is only created by bench.Pair below, so this first START must
        // fail.
        config.Clients.Add(new ClientConfiguration { Name = "Late", Port = bench.Port("late") });
        using var window = Open(bench, config);

        var failed = window.Click("btnStart");

        Assert.Equal("Error", failed?.Title);
        Assert.StartsWith("Failed to start broker:", failed?.Text);
        Assert.False(window.Running);
        // After the failed start every editor must be usable again so settings can be changed.
        Assert.All(Editable(window), Assert.True);

        bench.Pair("late");
        Assert.Null(window.Click("btnStart"));
        for (byte level = 1; level <= 5; level++)
            Exchange(bench, level);
    }

    [Fact]
    public void StatusShowsTelemetryEverySecondAndClientCountersEveryTenSeconds()
    {
        using var bench = new Bench(1);
        using var window = Open(bench, bench.Config(BrokerTests.Client()));
        window.Click("btnStart");
        using var client = bench.Client(1);

        // Two identical frequency reads: the labels below then show one command sent to the radio
        // and a cache hit rate starting with 50, that is one hit out of two requests.
        client.Send(BrokerTests.ReadFrequency);
        client.WaitFor(2);
        client.Send(BrokerTests.ReadFrequency);
        client.WaitFor(3);

        string Label(string name) => window.Run(() => window.Find<Label>(name).Text);
        // Waiting up to 2500 ms allows for the one-second refresh of the status labels.
        Wait.Until(() => Label("lblTotalCommands") == "1", 2500);
        Assert.StartsWith("50", Label("lblCacheHitRate"));
        Assert.Equal("0", Label("lblErrorRate"));
        Assert.Matches(@"^\d+\.\d$", Label("lblCommandsPerSec"));
        Assert.Matches(@"^\d+\.\d$", Label("lblCommandsPerSecPk"));
        Assert.Matches(@"^\d+\.\d$", Label("lblAvgLatency"));
        Assert.Matches(@"^\d+\.\d$", Label("lblPkLatency"));
        Assert.Matches(@"^0m \d+s$", Label("lblUptime"));

        // The per-client counters are logged only every ten seconds, hence the 12 second wait for
        // RX 2, TX 3 and an empty queue.
        Wait.Until(() => window.Log.Contains("[Client1] RX: 2  TX: 3  Queue: 0"), 12000);
    }

    [Fact]
    public void ClosingWhileRunningAsksAndStopsOnlyOnYes()
    {
        using var bench = new Bench(1);
        using var window = Open(bench, bench.Config(BrokerTests.Client()));
        window.Click("btnStart");

        // Answering No to the exit question keeps the form visible and the broker still answering
        // a client.
        var asked = window.Answer(() => window.Form.Close(), "No");
        Assert.Equal(new Dialog("Confirm Exit", "Broker is still running. Stop and exit?"), asked);
        Assert.True(window.Run(() => window.Form.Visible));
        Exchange(bench);

        // After Yes the form is disposed and the broker stopped, so a new read gets no frames
        // within 500 ms.
        window.Answer(() => window.Form.Close(), "Yes");
        Assert.True(window.Run(() => window.Form.IsDisposed));
        using var client = bench.Client(1);
        client.Send(BrokerTests.ReadFrequency);
        Thread.Sleep(500);
        Assert.Empty(client.Frames());
    }
}
