using System.Drawing;
using System.Windows.Forms;
using CivBroker.GUI;

namespace CivBroker.Tests;

/// <summary>The control window's jobs, clicked through as a user would.</summary>
public class WindowTests
{
    private const string FourClientsAt38400 = """
        { "RadioPort": "COM17", "BaudRate": 38400, "Clients": [
          { "Name": "A", "Port": "COM11" }, { "Name": "B", "Port": "COM12" },
          { "Name": "C", "Port": "COM13" }, { "Name": "D", "Port": "COM14" } ] }
        """;

    [Fact]
    public void StartsWithItsTabsArtAndDefaultSettings()
    {
        foreach (var config in new[] { null, "{ not json" })
        {
            using var window = new Window(config);
            Assert.Equal(new[] { "Configuration", "Status", "Advanced Settings" },
                window.Run(() => window.Find<TabControl>("tabControl").TabPages.Cast<TabPage>().Select(p => p.Text).ToArray()));
            Assert.Equal(new Size(50, 50), window.Run(() => window.Find<PictureBox>("pictureBox1").Image.Size));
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

        window.Do(() =>
        {
            grid.CurrentCell = grid.Rows[1].Cells["colEnabled"];
            ((DataGridViewCheckBoxCell)grid.CurrentCell).EditingCellFormattedValue = false;
            grid.NotifyCurrentCellDirty(true);
        });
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

    private static void Edit(Window window, DataGridView grid, string column, Action<Control> change) => window.Do(() =>
    {
        grid.CurrentCell = grid.Rows[1].Cells[column];
        grid.BeginEdit(true);
        change(grid.EditingControl);
        grid.EndEdit();
    });

    [Fact]
    public void AddClientTakesTheFirstFreePortUntilTheLimit()
    {
        using var window = new Window();
        var ports = window.Run(() => ((DataGridViewComboBoxColumn)window.Find<DataGridView>("dgvClients").Columns["colPort"]).Items
            .Cast<object>().Select(p => p.ToString()).ToList());
        var radio = window.Config.RadioPort;

        Assert.Null(window.Click("btnAddClient"));

        var added = window.Config.Clients[2];
        Assert.Equal("Client3", added.Name);
        Assert.Equal(ports.First(p => p != radio && p != "COM11" && p != "COM12"), added.Port);
        Assert.Equal(3, window.Run(() => window.Find<DataGridView>("dgvClients").Rows.Count));

        var refused = window.Click("btnAddClient");
        Assert.Equal("Limit Reached", refused?.Title);
        Assert.Equal("Cannot add more clients. Maximum 3 clients at 19200 baud.", refused?.Text);
        Assert.Equal(3, window.Config.Clients.Count);
    }

    [Fact]
    public void RemoveClientAsksAndRemovesOnlyOnYes()
    {
        using var window = new Window();
        var grid = window.Find<DataGridView>("dgvClients");
        window.Do(() => grid.Rows[0].Selected = true);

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
        using (var window = new Window())
        {
            window.Do(() => window.Find<NumericUpDown>("nudResponseTimeout").Value = 450);
            var saved = window.Click("btnSaveConfig");
            Assert.Equal("Configuration Saved", saved?.Title);
            Assert.Contains(Settings.File, saved?.Text);
        }

        var json = File.ReadAllText(Settings.File);
        Assert.Contains("\n  \"ResponseTimeoutMs\": 450,", json.Replace("\r", ""));
        Assert.DoesNotContain("EffectiveCacheTtlMs", json);
        Assert.DoesNotContain("MaxClients", json);

        using var next = new Window(json);
        Assert.Equal(450, next.Config.ResponseTimeoutMs);
        Assert.Equal(450, next.Run(() => next.Find<NumericUpDown>("nudResponseTimeout").Value));
    }

    [Theory]
    [InlineData("""{ "Clients": [] }""", "At least one client must be configured")]
    [InlineData("""{ "RadioPort": "COM17", "Clients": [ { "Name": "A", "Port": "COM17" } ] }""", "Client 'A' port cannot be the same as radio port")]
    public void StartWithInvalidSettingsShowsTheErrorAndStartsNothing(string config, string message)
    {
        using var window = new Window(config);
        window.Do(() => window.Find<ComboBox>("cmbRadioPort").Items.Add("COM17"));
        window.Do(() => window.Find<ComboBox>("cmbRadioPort").SelectedItem = "COM17");

        Assert.Equal(new Dialog("Configuration Error", message), window.Click("btnStart"));
        Assert.False(window.Running);
        Assert.DoesNotContain("Starting CI-V Broker", window.Log);
    }
}
