/*
 * Hosts the broker's control panel: it loads a BrokerConfiguration, shows it in the radio, client
 * grid and settings controls, and keeps that one configuration object in step with every edit.
 * Plain controls write into _config through handlers wired once at construction, while the client
 * grid is copied back row by row in UpdateConfigFromGrid, which pairs grid row i with
 * _config.Clients[i]. Start syncs and validates the configuration, builds a BrokerHost and locks
 * the editors; Stop disposes the host and unlocks them. While a host exists, a one-second timer
 * pulls telemetry snapshots into the Status tab and timestamped log.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;

namespace CivBroker.GUI;

public partial class Form1 : Form
{
    /// <summary>
    /// Non-null only while the broker is running; the Start button, the closing prompt and the
    /// telemetry timer all test it to decide whether a broker is live.
    /// </summary>
    private BrokerHost? _broker;
    /// <summary>
    /// The single configuration object edited by the UI; it is replaced by LoadConfiguration, and
    /// the handlers read the field each time, so they always write into the current object.
    /// </summary>
    private BrokerConfiguration _config = new();
    /// <summary>
    /// Stays true until the grid and controls are filled from the loaded configuration, so grid
    /// edit events fired meanwhile do not copy half-filled rows back into _config.
    /// </summary>
    private bool _isInitializing = true;

    public Form1()
    {
        // Order matters: both grid columns must have their items before LoadConfiguration fills
        // the grid, because a combo box cell whose value is not in its items list makes the grid
        // raise errors.
        InitializeComponent();
        InitializeEvents();
        SetupComPortColumn();
        SetupPriorityColumn();
        LoadConfiguration();
        ApplyConfigToUI();
        _isInitializing = false;  // ← Initialization complete

        LogMessage($"Configuration loaded from: {BrokerConfiguration.GetConfigFileLocation()}");
    }

    /// <summary>
    /// Setup COM Port column with available ports as dropdown items
    /// </summary>
    private void SetupComPortColumn()
    {
        // The port column is sorted, so the names it offers appear in sorted order; with no serial
        // ports found the list stays empty until saved client ports are added.
        var portColumn = (DataGridViewComboBoxColumn)dgvClients.Columns["colPort"]!;
        portColumn.Items.Clear();

        var availablePorts = SerialPort.GetPortNames();
        if (availablePorts.Length > 0)
        {
            portColumn.Items.AddRange(availablePorts);
        }

        portColumn.DisplayStyle = DataGridViewComboBoxDisplayStyle.ComboBox;
    }

    private void SetupPriorityColumn()
    {
        var weightColumn = (DataGridViewComboBoxColumn)dgvClients.Columns["colWeight"]!;
        weightColumn.Items.Clear();

        // Fills the PRIO dropdown with boxed ints 1 to 5; ValueType int makes the cells hand back
        // ints, which UpdateConfigFromGrid takes through its first branch.
        for (int i = 1; i <= 5; i++)
        {
            weightColumn.Items.Add(i);
        }
        weightColumn.ValueType = typeof(int);
        weightColumn.DisplayStyle = DataGridViewComboBoxDisplayStyle.ComboBox;
    }

    private void InitializeEvents()
    {
        // Add available COM ports
        var availablePorts = SerialPort.GetPortNames();
        // With no serial ports present the radio dropdown still offers fixed names, so
        // ApplyConfigToUI always has something to select.
        if (availablePorts.Length > 0)
            cmbRadioPort.Items.AddRange(availablePorts);
        else
            cmbRadioPort.Items.AddRange(new object[] { "COM1", "COM2", "COM3", "COM17" });

        // These handlers also fire when ApplyConfigToUI sets the controls, which just writes the
        // loaded values back into _config unchanged.
        cmbRadioPort.SelectedIndexChanged += (s, e) =>
            _config.RadioPort = cmbRadioPort.Text;

        cmbBaudRate.SelectedIndexChanged += (s, e) =>
        {
            // SelectedItem holds a boxed int from the designer's item list, so the unboxing cast
            // matches the stored type.
            _config.BaudRate = (int)cmbBaudRate.SelectedItem!;
            ValidateClientCount();
        };

        nudResponseTimeout.ValueChanged += (s, e) => _config.ResponseTimeoutMs = (int)nudResponseTimeout.Value;
        nudMaxBurst.ValueChanged += (s, e) => _config.MaxBurstPerEndpoint = (int)nudMaxBurst.Value;

        chkEnableCache.CheckedChanged += (s, e) =>
        {
            _config.EnableCache = chkEnableCache.Checked;
            nudCacheTtl.Enabled = chkEnableCache.Checked;
            nudMaxCacheEntries.Enabled = chkEnableCache.Checked;
            grpCache.ForeColor = chkEnableCache.Checked ? Color.DarkBlue : Color.Gray;
        };
        nudCacheTtl.ValueChanged += (s, e) => _config.CacheTtlMs = (int)nudCacheTtl.Value;
        nudMaxCacheEntries.ValueChanged += (s, e) => _config.MaxCacheEntries = (int)nudMaxCacheEntries.Value;

        chkDebugLogging.CheckedChanged += (s, e) => _config.EnableDebugLogging = chkDebugLogging.Checked;
    }

    private void LoadConfiguration()
    {
        _config = BrokerConfiguration.Load();
        RefreshClientsGrid();
    }

    private void ApplyConfigToUI()
    {
        // Set radio port (check if exists first)
        if (cmbRadioPort.Items.Contains(_config.RadioPort))
            cmbRadioPort.SelectedItem = _config.RadioPort;
        else if (cmbRadioPort.Items.Count > 0)
            cmbRadioPort.SelectedIndex = 0;

        cmbBaudRate.SelectedItem = _config.BaudRate;
        // NumericUpDown throws when assigned a value outside its range, so loaded values must lie
        // within the designer limits: timeout 50 to 5000, burst 1 to 20, TTL and entry count 10 to
        // 10000.
        nudResponseTimeout.Value = _config.ResponseTimeoutMs;
        nudMaxBurst.Value = _config.MaxBurstPerEndpoint;
        chkEnableCache.Checked = _config.EnableCache;
        nudCacheTtl.Value = _config.CacheTtlMs;
        nudMaxCacheEntries.Value = _config.MaxCacheEntries;
        // Repeated here because CheckedChanged does not fire when the loaded flag equals the
        // current check state.
        nudCacheTtl.Enabled = _config.EnableCache;
        nudMaxCacheEntries.Enabled = _config.EnableCache;
        chkDebugLogging.Checked = _config.EnableDebugLogging;
    }

    private void RefreshClientsGrid()
    {
        dgvClients.Rows.Clear();

        foreach (var client in _config.Clients)
        {
            // Rows are added in the same order as _config.Clients; that order is the only link
            // between a row and its client.
            var rowIndex = dgvClients.Rows.Add(
                client.Enabled,
                client.Name,
                null, // Port - will set after adding
                null, // Priority - will set after adding
                client.ForwardSpectrum
            );

            var portCell = dgvClients.Rows[rowIndex].Cells["colPort"];
            var priorityCell = dgvClients.Rows[rowIndex].Cells["colWeight"];

            var portColumn = (DataGridViewComboBoxColumn)dgvClients.Columns["colPort"]!;

            // A saved port or weight missing from the dropdown is appended first, so a port that
            // is currently absent, such as an unplugged adapter, still displays instead of causing
            // a grid data error.
            if (!portColumn.Items.Contains(client.Port)) portColumn.Items.Add(client.Port);

            var priorityColumn = (DataGridViewComboBoxColumn)dgvClients.Columns["colWeight"]!;

            if (!priorityColumn.Items.Contains(client.Weight)) priorityColumn.Items.Add(client.Weight);

            // Set values
            portCell.Value = client.Port;
            priorityCell.Value = client.Weight;
        }

        btnRemoveClient.Enabled = dgvClients.Rows.Count > 0;
    }

    private void ValidateClientCount()
    {
        var maxClients = _config.MaxClients;
        // Start stays disabled while the client list is larger than the MaxClients value reported
        // by _config for the chosen baud rate.
        if (_config.Clients.Count > maxClients)
        {
            btnStart.Enabled = false;
            LogMessage($"ERROR: Too many clients ({_config.Clients.Count}) for {_config.BaudRate} baud (max {maxClients})");
        }
        else
        {
            // Start is re-enabled only when no broker is running, so changing the baud rate cannot
            // re-enable Start mid-run.
            btnStart.Enabled = _broker == null; // Only enable if not running
        }
    }

    private void DgvClients_CurrentCellDirtyStateChanged(object sender, EventArgs e)
    {
        // Force checkbox changes to commit immediately
        if (dgvClients.IsCurrentCellDirty && dgvClients.CurrentCell is DataGridViewCheckBoxCell)
        {
            dgvClients.CommitEdit(DataGridViewDataErrorContexts.Commit);
            UpdateConfigFromGrid();
        }
    }

    private void DgvClients_CellEndEdit(object? sender, DataGridViewCellEventArgs e)
    {
        if (_isInitializing) return; // ← Don't update during initialization

        UpdateConfigFromGrid();
    }

    private void UpdateConfigFromGrid()
    {
        if (_isInitializing) return;

        // Stops at the shorter of the two lists, so a mismatch leaves the surplus rows or clients
        // untouched.
        for (int i = 0; i < dgvClients.Rows.Count && i < _config.Clients.Count; i++)
        {
            var row = dgvClients.Rows[i];
            var client = _config.Clients[i];

            // A cell that is empty or not a bool counts as true, so both flags default to on.
            client.Enabled = (row.Cells["colEnabled"].Value is bool enabled ? enabled : true);
            client.Name = row.Cells["colName"].Value?.ToString() ?? "";
            client.Port = row.Cells["colPort"].Value?.ToString() ?? "";

            client.ForwardSpectrum =
                (row.Cells["colFwdSpectrum"].Value is bool forwardSpectrum ? forwardSpectrum : true);

            var priorityValue = row.Cells["colWeight"].Value;
            // Ints come straight from the dropdown; any other value is parsed and raised to at
            // least 1, so a text value of "0" gives weight 1, and unparseable text leaves the old
            // weight.
            if (priorityValue is int priorityInt)
                client.Weight = priorityInt;
            else if (int.TryParse(priorityValue?.ToString(), out int parsed))
                client.Weight = Math.Max(1, parsed);
        }
    }

    private void BtnAddClient_Click(object sender, EventArgs e)
    {
        var maxClients = _config.MaxClients;
        if (_config.Clients.Count >= maxClients)
        {
            MessageBox.Show($"Cannot add more clients. Maximum {maxClients} clients at {_config.BaudRate} baud.",
                "Limit Reached", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        // Picks the first listed port not used by another client and not the radio port; if every
        // port is taken, "COM1" is used, and listed like a saved port that is absent.
        var usedPorts = _config.Clients.Select(c => c.Port).ToHashSet();
        var newPort = "COM1";
        var portColumn = (DataGridViewComboBoxColumn)dgvClients.Columns["colPort"]!;

        foreach (var item in portColumn.Items)
        {
            var port = item?.ToString() ?? "";
            if (!usedPorts.Contains(port) && port != _config.RadioPort)
            {
                newPort = port;
                break;
            }
        }
        if (!portColumn.Items.Contains(newPort)) portColumn.Items.Add(newPort);

        // The default name counts existing clients, so with two clients the new one is called
        // "Client3".
        var newClient = new ClientConfiguration
        {
            Name = $"Client{_config.Clients.Count + 1}",
            Port = newPort,
            Weight = 1,
            Enabled = true
        };

        // Added to the configuration and the grid together, keeping row index equal to client
        // index.
        _config.Clients.Add(newClient);
        dgvClients.Rows.Add(
            newClient.Enabled,
            newClient.Name,
            newClient.Port,
            newClient.Weight,
            newClient.ForwardSpectrum
            );
        btnRemoveClient.Enabled = true;

        ValidateClientCount();
    }

    private void BtnRemoveClient_Click(object sender, EventArgs e)
    {
        if (dgvClients.SelectedRows.Count == 0) return;

        var rowIndex = dgvClients.SelectedRows[0].Index;
        if (rowIndex >= 0 && rowIndex < _config.Clients.Count)
        {
            var clientName = _config.Clients[rowIndex].Name;
            var result = MessageBox.Show($"Remove client '{clientName}'?",
                "Confirm Remove", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            if (result == DialogResult.Yes)
            {
                // The same index is removed from both lists so the row-to-client pairing holds. The
                // row goes first: removing it ends the cell edit, whose CellEndEdit copies the grid
                // into _config while both lists still pair up.
                dgvClients.Rows.RemoveAt(rowIndex);
                _config.Clients.RemoveAt(rowIndex);
                btnRemoveClient.Enabled = dgvClients.Rows.Count > 0;
                ValidateClientCount();
            }
        }
    }

    private void BtnSaveConfig_Click(object sender, EventArgs e)
    {
        try
        {
            // Force UI to commit all values
            dgvClients.EndEdit();
            UpdateConfigFromGrid();

            // Save configuration
            _config.Save();
            LogMessage("✓ Configuration saved successfully");

            MessageBox.Show(
              $"Configuration saved to:\n\n{BrokerConfiguration.GetConfigFileLocation()}",
                "Configuration Saved",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            LogMessage($"ERROR: Failed to save configuration: {ex.Message}");
            MessageBox.Show($"Failed to save configuration:\n{ex.Message}",
                "Save Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void BtnStart_Click(object sender, EventArgs e)
    {
        // Pulls the latest grid values in first, so validation and the broker see what is on
        // screen.
        UpdateConfigFromGrid();

        var (valid, error) = _config.Validate();
        if (!valid)
        {
            MessageBox.Show(error, "Configuration Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }

        try
        {
            LogMessage("════════════════════════════════════════");
            LogMessage("Starting CI-V Broker...");
            LogMessage($"Radio: {_config.RadioPort} @ {_config.BaudRate} baud");
            LogMessage($"Cache: {(_config.EnableCache ? $"ENABLED (TTL={_config.CacheTtlMs}ms, Entries={_config.MaxCacheEntries})" : "DISABLED")}");
            LogMessage($"Timeout: {_config.ResponseTimeoutMs}ms, Burst: {_config.MaxBurstPerEndpoint}");

            foreach (var client in _config.Clients.Where(c => c.Enabled))
            {
                LogMessage($"  ✓ {client.Name} on {client.Port} (priority: {client.Weight})");
            }
            // Controls are locked only after the host is built; if the constructor throws, the
            // catch reports it and the panel stays editable with _broker still null.
            _broker = new BrokerHost(_config);
            btnStart.Enabled = false;
            btnStop.Enabled = true;
            grpClients.Enabled = false;
            grpRadio.Enabled = false;
            grpPerformance.Enabled = false;
            grpCache.Enabled = false;
            grpDebug.Enabled = false;
            btnSaveConfig.Enabled = false;
            tmrTelemetry.Start();

            LogMessage("✓ Broker started successfully!");
            LogMessage("════════════════════════════════════════");
        }
        catch (Exception ex)
        {
            LogMessage($"✗ ERROR: {ex.Message}");
            MessageBox.Show($"Failed to start broker:\n{ex.Message}",
                "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void BtnStop_Click(object sender, EventArgs e)
    {
        try
        {
            LogMessage("Stopping CI-V Broker...");
            // The timer is stopped before the host is disposed so no tick queries a disposed
            // broker.
            tmrTelemetry.Stop();
            _broker?.Dispose();
            _broker = null;
            btnStart.Enabled = true;
            btnStop.Enabled = false;
            grpClients.Enabled = true;
            grpRadio.Enabled = true;
            grpPerformance.Enabled = true;
            grpCache.Enabled = true;
            grpDebug.Enabled = true;
            btnSaveConfig.Enabled = true;
            LogMessage("✓ Broker stopped.");
        }
        catch (Exception ex)
        {
            LogMessage($"✗ ERROR stopping broker: {ex.Message}");
        }
    }

    private void LogMessage(string message)
    {
        // Calls from other threads are marshalled onto the UI thread with a blocking Invoke, since
        // the text box may only be touched there.
        if (InvokeRequired)
        {
            Invoke(new Action(() => LogMessage(message)));
            return;
        }

        var timestamp = DateTime.Now.ToString("HH:mm:ss.fff");
        txtLog.AppendText($"[{timestamp}] {message}\r\n");
        // Moving the caret to the end and scrolling keeps the newest line in view.
        txtLog.SelectionStart = txtLog.Text.Length;
        txtLog.ScrollToCaret();
    }

    private void Form1_FormClosing(object? sender, FormClosingEventArgs e)
    {
        if (_broker != null)
        {
            var result = MessageBox.Show("Broker is still running. Stop and exit?",
                "Confirm Exit", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            if (result == DialogResult.No)
            {
                // Cancelling keeps the form and the running broker open; answering Yes disposes
                // the broker before the form closes.
                e.Cancel = true;
                return;
            }

            _broker?.Dispose();
        }
    }

    private void Form1_Load(object sender, EventArgs e)
    {
        this.Icon = Properties.Resources.GhostBrokerIcon; // In Properties.Resources.resx
    }

    private void TmrTelemetry_Tick(object? sender, EventArgs e)
    {
        // The timer stops itself if it ticks with no broker, such as after the broker was cleared.
        if (_broker == null)
        {
            tmrTelemetry.Stop();
            return;
        }

        try
        {
            var snapshot = _broker.GetTelemetry();

            // Update display
            lblCommandsPerSec.Text = $"{snapshot.CommandsPerSecond:F1}";
            lblCommandsPerSecPk.Text = $"{snapshot.PeakCommandsPerSecond:F1}";

            // Color code based on performance
            lblCommandsPerSec.ForeColor = snapshot.CommandsPerSecond > 20 ? Color.DarkGreen : Color.Black;

            lblAvgLatency.Text = $"{snapshot.AverageLatencyMs:F1}";
            lblPkLatency.Text = $"{snapshot.PeakLatencyMs:F1}";

            // Color code latency
            lblAvgLatency.ForeColor = snapshot.AverageLatencyMs < 20 ? Color.DarkGreen :
                                      snapshot.AverageLatencyMs < 50 ? Color.DarkOrange :
                                      Color.DarkRed;

            // The hit rate is a fraction formatted as a percentage, so 0.625 shows as about 62.5
            // %, and it turns green above one half.
            lblCacheHitRate.Text = $"{snapshot.CacheHitRate:P1}";
            lblCacheHitRate.ForeColor = snapshot.CacheHitRate > 0.50 ? Color.DarkGreen :
                                        Color.DarkOrange;

            lblTotalCommands.Text = $"{snapshot.TotalCommands:N0}";
            // An uptime of 65 minutes shows as "1h 5m"; under an hour, 4 minutes 7 seconds shows
            // as "4m 7s".
            lblUptime.Text = snapshot.Uptime.TotalHours >= 1
                ? $"{(int)snapshot.Uptime.TotalHours}h {snapshot.Uptime.Minutes}m"
                : $"{snapshot.Uptime.Minutes}m {snapshot.Uptime.Seconds}s";

            // The label shows the error count, while its colour comes from ErrorRate: green with
            // no errors, orange below 0.01, red otherwise.
            lblErrorRate.Text = $"{snapshot.TotalErrors:N0}";
            lblErrorRate.ForeColor = snapshot.TotalErrors == 0 ? Color.DarkGreen :
                                     snapshot.ErrorRate < 0.01 ? Color.DarkOrange :
                                     Color.DarkRed;

            // Log triage messages
            if (snapshot.Uptime.TotalSeconds % 10 < 1)
            {
                // Check for queue depth issues
                foreach (var ep in snapshot.EndpointStats)
                {
                    if (ep.QueueDepth > 10)
                    {
                        LogMessage($"⚠ [{ep.Name}] Queue depth: {ep.QueueDepth}");
                    }
                }
            }

            // Uses whole seconds, so per-endpoint counters are logged at 10 s, 20 s and so on; 0 s
            // is excluded by the second test.
            if ((int)snapshot.Uptime.TotalSeconds % 10 == 0 && snapshot.Uptime.TotalSeconds > 0)
            {
                foreach (var ep in snapshot.EndpointStats)
                {
                    LogMessage($"  [{ep.Name}] RX: {ep.PacketsRx:N0}  TX: {ep.PacketsTx:N0}  Queue: {ep.QueueDepth}");
                }
            }
        }
        catch (Exception)
        {
        }
    }
}
