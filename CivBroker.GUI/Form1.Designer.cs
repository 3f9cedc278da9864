namespace CivBroker.GUI;

partial class Form1
{
    /// <summary>
    ///  Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    ///  Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    ///  Required method for Designer support - do not modify
    ///  the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        tabControl = new System.Windows.Forms.TabControl();
        tabPageConfig = new System.Windows.Forms.TabPage();
        grpClients = new System.Windows.Forms.GroupBox();
        btnRemoveClient = new System.Windows.Forms.Button();
        btnAddClient = new System.Windows.Forms.Button();
        dgvClients = new System.Windows.Forms.DataGridView();
        colEnabled = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        colName = new System.Windows.Forms.DataGridViewTextBoxColumn();
        colPort = new System.Windows.Forms.DataGridViewComboBoxColumn();
        colWeight = new System.Windows.Forms.DataGridViewComboBoxColumn();
        colFwdSpectrum = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        grpRadio = new System.Windows.Forms.GroupBox();
        pictureBox1 = new System.Windows.Forms.PictureBox();
        cmbBaudRate = new System.Windows.Forms.ComboBox();
        lblBaudRate = new System.Windows.Forms.Label();
        cmbRadioPort = new System.Windows.Forms.ComboBox();
        lblRadioPort = new System.Windows.Forms.Label();
        tabTelemetry = new System.Windows.Forms.TabPage();
        txtLog = new System.Windows.Forms.TextBox();
        grpTelemetry = new System.Windows.Forms.GroupBox();
        label8 = new System.Windows.Forms.Label();
        label7 = new System.Windows.Forms.Label();
        label6 = new System.Windows.Forms.Label();
        label5 = new System.Windows.Forms.Label();
        label4 = new System.Windows.Forms.Label();
        label3 = new System.Windows.Forms.Label();
        label2 = new System.Windows.Forms.Label();
        label1 = new System.Windows.Forms.Label();
        lblErrorRate = new System.Windows.Forms.Label();
        lblUptime = new System.Windows.Forms.Label();
        lblTotalCommands = new System.Windows.Forms.Label();
        lblCacheHitRate = new System.Windows.Forms.Label();
        lblPkLatency = new System.Windows.Forms.Label();
        lblAvgLatency = new System.Windows.Forms.Label();
        lblCommandsPerSecPk = new System.Windows.Forms.Label();
        lblCommandsPerSec = new System.Windows.Forms.Label();
        tabPageSettings = new System.Windows.Forms.TabPage();
        grpDebug = new System.Windows.Forms.GroupBox();
        chkDebugLogging = new System.Windows.Forms.CheckBox();
        grpCache = new System.Windows.Forms.GroupBox();
        nudMaxCacheEntries = new System.Windows.Forms.NumericUpDown();
        lblMaxCacheEntries = new System.Windows.Forms.Label();
        nudCacheTtl = new System.Windows.Forms.NumericUpDown();
        lblCacheTtl = new System.Windows.Forms.Label();
        chkEnableCache = new System.Windows.Forms.CheckBox();
        grpPerformance = new System.Windows.Forms.GroupBox();
        nudMaxBurst = new System.Windows.Forms.NumericUpDown();
        lblMaxBurst = new System.Windows.Forms.Label();
        nudResponseTimeout = new System.Windows.Forms.NumericUpDown();
        lblResponseTimeout = new System.Windows.Forms.Label();
        btnSaveConfig = new System.Windows.Forms.Button();
        btnStop = new System.Windows.Forms.Button();
        btnStart = new System.Windows.Forms.Button();
        tmrTelemetry = new System.Windows.Forms.Timer(components);
        tabControl.SuspendLayout();
        tabPageConfig.SuspendLayout();
        grpClients.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)dgvClients).BeginInit();
        grpRadio.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)pictureBox1).BeginInit();
        tabTelemetry.SuspendLayout();
        grpTelemetry.SuspendLayout();
        tabPageSettings.SuspendLayout();
        grpDebug.SuspendLayout();
        grpCache.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)nudMaxCacheEntries).BeginInit();
        ((System.ComponentModel.ISupportInitialize)nudCacheTtl).BeginInit();
        grpPerformance.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)nudMaxBurst).BeginInit();
        ((System.ComponentModel.ISupportInitialize)nudResponseTimeout).BeginInit();
        SuspendLayout();
        // 
        // tabControl
        // 
        tabControl.Controls.Add(tabPageConfig);
        tabControl.Controls.Add(tabTelemetry);
        tabControl.Controls.Add(tabPageSettings);
        tabControl.Location = new System.Drawing.Point(12, 12);
        tabControl.Name = "tabControl";
        tabControl.SelectedIndex = 0;
        tabControl.Size = new System.Drawing.Size(427, 395);
        tabControl.TabIndex = 0;
        // 
        // tabPageConfig
        // 
        tabPageConfig.Controls.Add(grpClients);
        tabPageConfig.Controls.Add(grpRadio);
        tabPageConfig.Location = new System.Drawing.Point(4, 24);
        tabPageConfig.Name = "tabPageConfig";
        tabPageConfig.Padding = new System.Windows.Forms.Padding(3);
        tabPageConfig.Size = new System.Drawing.Size(419, 367);
        tabPageConfig.TabIndex = 0;
        tabPageConfig.Text = "Configuration";
        tabPageConfig.UseVisualStyleBackColor = true;
        // 
        // grpClients
        // 
        grpClients.Controls.Add(btnRemoveClient);
        grpClients.Controls.Add(btnAddClient);
        grpClients.Controls.Add(dgvClients);
        grpClients.Location = new System.Drawing.Point(10, 100);
        grpClients.Name = "grpClients";
        grpClients.Size = new System.Drawing.Size(403, 210);
        grpClients.TabIndex = 1;
        grpClients.TabStop = false;
        grpClients.Text = "Client Endpoints";
        // 
        // btnRemoveClient
        // 
        btnRemoveClient.Enabled = false;
        btnRemoveClient.Location = new System.Drawing.Point(145, 175);
        btnRemoveClient.Name = "btnRemoveClient";
        btnRemoveClient.Size = new System.Drawing.Size(120, 25);
        btnRemoveClient.TabIndex = 2;
        btnRemoveClient.Text = "➖ Remove Client";
        btnRemoveClient.UseVisualStyleBackColor = true;
        btnRemoveClient.Click += BtnRemoveClient_Click;
        // 
        // btnAddClient
        // 
        btnAddClient.Location = new System.Drawing.Point(15, 175);
        btnAddClient.Name = "btnAddClient";
        btnAddClient.Size = new System.Drawing.Size(120, 25);
        btnAddClient.TabIndex = 1;
        btnAddClient.Text = "➕ Add Client";
        btnAddClient.UseVisualStyleBackColor = true;
        btnAddClient.Click += BtnAddClient_Click;
        // 
        // dgvClients
        // 
        dgvClients.AllowUserToAddRows = false;
        dgvClients.AllowUserToDeleteRows = false;
        dgvClients.AllowUserToOrderColumns = true;
        dgvClients.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
        dgvClients.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        dgvClients.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { colEnabled, colName, colPort, colWeight, colFwdSpectrum });
        dgvClients.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
        dgvClients.Location = new System.Drawing.Point(0, 22);
        dgvClients.MultiSelect = false;
        dgvClients.Name = "dgvClients";
        dgvClients.RowHeadersWidth = 25;
        dgvClients.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
        dgvClients.Size = new System.Drawing.Size(397, 140);
        dgvClients.TabIndex = 0;
        dgvClients.CellEndEdit += DgvClients_CellEndEdit;
        dgvClients.CurrentCellDirtyStateChanged += DgvClients_CurrentCellDirtyStateChanged;
        // 
        // colEnabled
        // 
        colEnabled.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
        colEnabled.FillWeight = 28.172588F;
        colEnabled.HeaderText = "ENBL";
        colEnabled.Name = "colEnabled";
        colEnabled.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        colEnabled.ToolTipText = "Enable or disable an endpoint / client";
        colEnabled.Width = 41;
        // 
        // colName
        // 
        colName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
        colName.FillWeight = 32.744717F;
        colName.HeaderText = "CLIENT NAME";
        colName.Name = "colName";
        colName.Width = 107;
        // 
        // colPort
        // 
        colPort.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
        colPort.FillWeight = 23.389078F;
        colPort.HeaderText = "PORT";
        colPort.Name = "colPort";
        colPort.Resizable = System.Windows.Forms.DataGridViewTriState.True;
        colPort.Sorted = true;
        colPort.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
        colPort.Width = 60;
        // 
        // colWeight
        // 
        colWeight.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
        colWeight.FillWeight = 18.711266F;
        colWeight.HeaderText = "PRIO";
        colWeight.Name = "colWeight";
        colWeight.Resizable = System.Windows.Forms.DataGridViewTriState.True;
        colWeight.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
        colWeight.ToolTipText = "Set the end point / client priority";
        colWeight.Width = 58;
        // 
        // colFwdSpectrum
        // 
        colFwdSpectrum.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
        colFwdSpectrum.FillWeight = 81.98235F;
        colFwdSpectrum.HeaderText = "SPECTRUM";
        colFwdSpectrum.Name = "colFwdSpectrum";
        colFwdSpectrum.ReadOnly = true;
        colFwdSpectrum.Resizable = System.Windows.Forms.DataGridViewTriState.True;
        colFwdSpectrum.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
        colFwdSpectrum.ToolTipText = "Send radio spectrum data to endpoints / clients";
        colFwdSpectrum.Width = 91;
        // 
        // grpRadio
        // 
        grpRadio.Controls.Add(pictureBox1);
        grpRadio.Controls.Add(cmbBaudRate);
        grpRadio.Controls.Add(lblBaudRate);
        grpRadio.Controls.Add(cmbRadioPort);
        grpRadio.Controls.Add(lblRadioPort);
        grpRadio.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        grpRadio.Location = new System.Drawing.Point(10, 10);
        grpRadio.Name = "grpRadio";
        grpRadio.Size = new System.Drawing.Size(403, 84);
        grpRadio.TabIndex = 0;
        grpRadio.TabStop = false;
        grpRadio.Text = "Radio Configuration";
        // 
        // pictureBox1
        // 
        pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
        pictureBox1.Image = Properties.Resources.GhostBroker;
        pictureBox1.Location = new System.Drawing.Point(347, 22);
        pictureBox1.Name = "pictureBox1";
        pictureBox1.Size = new System.Drawing.Size(50, 50);
        pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
        pictureBox1.TabIndex = 4;
        pictureBox1.TabStop = false;
        // 
        // cmbBaudRate
        // 
        cmbBaudRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        cmbBaudRate.FormattingEnabled = true;
        cmbBaudRate.Items.AddRange(new object[] { 4800, 9600, 19200, 38400, 57600, 115200 });
        cmbBaudRate.Location = new System.Drawing.Point(92, 50);
        cmbBaudRate.Name = "cmbBaudRate";
        cmbBaudRate.Size = new System.Drawing.Size(120, 23);
        cmbBaudRate.TabIndex = 3;
        // 
        // lblBaudRate
        // 
        lblBaudRate.Location = new System.Drawing.Point(6, 50);
        lblBaudRate.Name = "lblBaudRate";
        lblBaudRate.Size = new System.Drawing.Size(80, 23);
        lblBaudRate.TabIndex = 2;
        lblBaudRate.Text = "Baud Rate:";
        lblBaudRate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // cmbRadioPort
        // 
        cmbRadioPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        cmbRadioPort.FormattingEnabled = true;
        cmbRadioPort.Location = new System.Drawing.Point(92, 19);
        cmbRadioPort.Name = "cmbRadioPort";
        cmbRadioPort.Size = new System.Drawing.Size(120, 23);
        cmbRadioPort.TabIndex = 1;
        // 
        // lblRadioPort
        // 
        lblRadioPort.Location = new System.Drawing.Point(6, 19);
        lblRadioPort.Name = "lblRadioPort";
        lblRadioPort.Size = new System.Drawing.Size(80, 23);
        lblRadioPort.TabIndex = 0;
        lblRadioPort.Text = "Radio Port:";
        lblRadioPort.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // tabTelemetry
        // 
        tabTelemetry.Controls.Add(txtLog);
        tabTelemetry.Controls.Add(grpTelemetry);
        tabTelemetry.Location = new System.Drawing.Point(4, 24);
        tabTelemetry.Name = "tabTelemetry";
        tabTelemetry.Padding = new System.Windows.Forms.Padding(3);
        tabTelemetry.Size = new System.Drawing.Size(419, 367);
        tabTelemetry.TabIndex = 2;
        tabTelemetry.Text = "Status";
        tabTelemetry.UseVisualStyleBackColor = true;
        // 
        // txtLog
        // 
        txtLog.BackColor = System.Drawing.Color.Black;
        txtLog.Font = new System.Drawing.Font("Consolas", 9F);
        txtLog.ForeColor = System.Drawing.Color.Lime;
        txtLog.Location = new System.Drawing.Point(3, 146);
        txtLog.Multiline = true;
        txtLog.Name = "txtLog";
        txtLog.ReadOnly = true;
        txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
        txtLog.Size = new System.Drawing.Size(410, 215);
        txtLog.TabIndex = 4;
        // 
        // grpTelemetry
        // 
        grpTelemetry.Controls.Add(label8);
        grpTelemetry.Controls.Add(label7);
        grpTelemetry.Controls.Add(label6);
        grpTelemetry.Controls.Add(label5);
        grpTelemetry.Controls.Add(label4);
        grpTelemetry.Controls.Add(label3);
        grpTelemetry.Controls.Add(label2);
        grpTelemetry.Controls.Add(label1);
        grpTelemetry.Controls.Add(lblErrorRate);
        grpTelemetry.Controls.Add(lblUptime);
        grpTelemetry.Controls.Add(lblTotalCommands);
        grpTelemetry.Controls.Add(lblCacheHitRate);
        grpTelemetry.Controls.Add(lblPkLatency);
        grpTelemetry.Controls.Add(lblAvgLatency);
        grpTelemetry.Controls.Add(lblCommandsPerSecPk);
        grpTelemetry.Controls.Add(lblCommandsPerSec);
        grpTelemetry.Location = new System.Drawing.Point(3, 6);
        grpTelemetry.Name = "grpTelemetry";
        grpTelemetry.Size = new System.Drawing.Size(410, 134);
        grpTelemetry.TabIndex = 6;
        grpTelemetry.TabStop = false;
        grpTelemetry.Text = "Telemetry";
        // 
        // label8
        // 
        label8.AutoSize = true;
        label8.Location = new System.Drawing.Point(219, 107);
        label8.Name = "label8";
        label8.Size = new System.Drawing.Size(58, 15);
        label8.TabIndex = 11;
        label8.Text = "Error Rate";
        // 
        // label7
        // 
        label7.AutoSize = true;
        label7.Location = new System.Drawing.Point(219, 89);
        label7.Name = "label7";
        label7.Size = new System.Drawing.Size(78, 15);
        label7.TabIndex = 11;
        label7.Text = "Uptime (min)";
        // 
        // label6
        // 
        label6.AutoSize = true;
        label6.Location = new System.Drawing.Point(224, 34);
        label6.Name = "label6";
        label6.Size = new System.Drawing.Size(73, 15);
        label6.TabIndex = 10;
        label6.Text = "Total Frames";
        // 
        // label5
        // 
        label5.AutoSize = true;
        label5.Location = new System.Drawing.Point(224, 16);
        label5.Name = "label5";
        label5.Size = new System.Drawing.Size(61, 15);
        label5.TabIndex = 10;
        label5.Text = "Cache HIT";
        // 
        // label4
        // 
        label4.AutoSize = true;
        label4.Location = new System.Drawing.Point(6, 107);
        label4.Name = "label4";
        label4.Size = new System.Drawing.Size(64, 15);
        label4.TabIndex = 9;
        label4.Text = "Latency Pk";
        // 
        // label3
        // 
        label3.AutoSize = true;
        label3.Location = new System.Drawing.Point(6, 89);
        label3.Name = "label3";
        label3.Size = new System.Drawing.Size(72, 15);
        label3.TabIndex = 9;
        label3.Text = "Latency Avg";
        // 
        // label2
        // 
        label2.AutoSize = true;
        label2.Location = new System.Drawing.Point(6, 34);
        label2.Name = "label2";
        label2.Size = new System.Drawing.Size(104, 15);
        label2.TabIndex = 8;
        label2.Text = "Frame / sec (peak)";
        // 
        // label1
        // 
        label1.AutoSize = true;
        label1.Location = new System.Drawing.Point(6, 19);
        label1.Name = "label1";
        label1.Size = new System.Drawing.Size(68, 15);
        label1.TabIndex = 7;
        label1.Text = "Frame / sec";
        // 
        // lblErrorRate
        // 
        lblErrorRate.Location = new System.Drawing.Point(303, 107);
        lblErrorRate.Name = "lblErrorRate";
        lblErrorRate.Size = new System.Drawing.Size(59, 15);
        lblErrorRate.TabIndex = 6;
        lblErrorRate.Text = "lblErrorRate";
        // 
        // lblUptime
        // 
        lblUptime.Location = new System.Drawing.Point(303, 89);
        lblUptime.Name = "lblUptime";
        lblUptime.Size = new System.Drawing.Size(59, 15);
        lblUptime.TabIndex = 5;
        lblUptime.Text = "lblUptime";
        // 
        // lblTotalCommands
        // 
        lblTotalCommands.Location = new System.Drawing.Point(303, 34);
        lblTotalCommands.Name = "lblTotalCommands";
        lblTotalCommands.Size = new System.Drawing.Size(101, 15);
        lblTotalCommands.TabIndex = 4;
        lblTotalCommands.Text = "lblTotalCommands";
        // 
        // lblCacheHitRate
        // 
        lblCacheHitRate.Location = new System.Drawing.Point(303, 16);
        lblCacheHitRate.Name = "lblCacheHitRate";
        lblCacheHitRate.Size = new System.Drawing.Size(59, 15);
        lblCacheHitRate.TabIndex = 3;
        lblCacheHitRate.Text = "lblCacheHitRate";
        // 
        // lblPkLatency
        // 
        lblPkLatency.Location = new System.Drawing.Point(116, 107);
        lblPkLatency.Name = "lblPkLatency";
        lblPkLatency.Size = new System.Drawing.Size(45, 15);
        lblPkLatency.TabIndex = 2;
        lblPkLatency.Text = "lblPkLatency";
        // 
        // lblAvgLatency
        // 
        lblAvgLatency.Location = new System.Drawing.Point(116, 89);
        lblAvgLatency.Name = "lblAvgLatency";
        lblAvgLatency.Size = new System.Drawing.Size(45, 15);
        lblAvgLatency.TabIndex = 2;
        lblAvgLatency.Text = "lblAvgLatency";
        // 
        // lblCommandsPerSecPk
        // 
        lblCommandsPerSecPk.Location = new System.Drawing.Point(116, 34);
        lblCommandsPerSecPk.Name = "lblCommandsPerSecPk";
        lblCommandsPerSecPk.Size = new System.Drawing.Size(45, 15);
        lblCommandsPerSecPk.TabIndex = 1;
        lblCommandsPerSecPk.Text = "lblCommandsPerSecPk";
        // 
        // lblCommandsPerSec
        // 
        lblCommandsPerSec.Location = new System.Drawing.Point(116, 19);
        lblCommandsPerSec.Name = "lblCommandsPerSec";
        lblCommandsPerSec.Size = new System.Drawing.Size(45, 15);
        lblCommandsPerSec.TabIndex = 1;
        lblCommandsPerSec.Text = "lblCommandsPerSec";
        // 
        // tabPageSettings
        // 
        tabPageSettings.Controls.Add(grpDebug);
        tabPageSettings.Controls.Add(grpCache);
        tabPageSettings.Controls.Add(grpPerformance);
        tabPageSettings.Location = new System.Drawing.Point(4, 24);
        tabPageSettings.Name = "tabPageSettings";
        tabPageSettings.Padding = new System.Windows.Forms.Padding(3);
        tabPageSettings.Size = new System.Drawing.Size(419, 367);
        tabPageSettings.TabIndex = 1;
        tabPageSettings.Text = "Advanced Settings";
        tabPageSettings.UseVisualStyleBackColor = true;
        // 
        // grpDebug
        // 
        grpDebug.Controls.Add(chkDebugLogging);
        grpDebug.Location = new System.Drawing.Point(10, 260);
        grpDebug.Name = "grpDebug";
        grpDebug.Size = new System.Drawing.Size(350, 72);
        grpDebug.TabIndex = 2;
        grpDebug.TabStop = false;
        grpDebug.Text = "Debug && Configuration";
        // 
        // chkDebugLogging
        // 
        chkDebugLogging.AutoSize = true;
        chkDebugLogging.Location = new System.Drawing.Point(15, 22);
        chkDebugLogging.Name = "chkDebugLogging";
        chkDebugLogging.Size = new System.Drawing.Size(271, 49);
        chkDebugLogging.TabIndex = 0;
        chkDebugLogging.Text = "Enable Debug Logging (impacts performance)\r\nIs for development debug only - don't activate\r\nit as you will see nothing ";
        chkDebugLogging.UseVisualStyleBackColor = true;
        // 
        // grpCache
        // 
        grpCache.Controls.Add(nudMaxCacheEntries);
        grpCache.Controls.Add(lblMaxCacheEntries);
        grpCache.Controls.Add(nudCacheTtl);
        grpCache.Controls.Add(lblCacheTtl);
        grpCache.Controls.Add(chkEnableCache);
        grpCache.ForeColor = System.Drawing.Color.DarkBlue;
        grpCache.Location = new System.Drawing.Point(10, 140);
        grpCache.Name = "grpCache";
        grpCache.Size = new System.Drawing.Size(350, 114);
        grpCache.TabIndex = 1;
        grpCache.TabStop = false;
        grpCache.Text = "Cache Settings (Reduces Radio Traffic 60-70%)";
        // 
        // nudMaxCacheEntries
        // 
        nudMaxCacheEntries.Increment = new decimal(new int[] { 100, 0, 0, 0 });
        nudMaxCacheEntries.Location = new System.Drawing.Point(149, 81);
        nudMaxCacheEntries.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
        nudMaxCacheEntries.Minimum = new decimal(new int[] { 10, 0, 0, 0 });
        nudMaxCacheEntries.Name = "nudMaxCacheEntries";
        nudMaxCacheEntries.Size = new System.Drawing.Size(80, 23);
        nudMaxCacheEntries.TabIndex = 4;
        nudMaxCacheEntries.Value = new decimal(new int[] { 1000, 0, 0, 0 });
        // 
        // lblMaxCacheEntries
        // 
        lblMaxCacheEntries.Location = new System.Drawing.Point(15, 75);
        lblMaxCacheEntries.Name = "lblMaxCacheEntries";
        lblMaxCacheEntries.Size = new System.Drawing.Size(117, 23);
        lblMaxCacheEntries.TabIndex = 3;
        lblMaxCacheEntries.Text = "Max Cache Entries:";
        lblMaxCacheEntries.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // nudCacheTtl
        // 
        nudCacheTtl.Increment = new decimal(new int[] { 100, 0, 0, 0 });
        nudCacheTtl.Location = new System.Drawing.Point(149, 52);
        nudCacheTtl.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
        nudCacheTtl.Minimum = new decimal(new int[] { 10, 0, 0, 0 });
        nudCacheTtl.Name = "nudCacheTtl";
        nudCacheTtl.Size = new System.Drawing.Size(80, 23);
        nudCacheTtl.TabIndex = 2;
        nudCacheTtl.Value = new decimal(new int[] { 500, 0, 0, 0 });
        // 
        // lblCacheTtl
        // 
        lblCacheTtl.Location = new System.Drawing.Point(15, 52);
        lblCacheTtl.Name = "lblCacheTtl";
        lblCacheTtl.Size = new System.Drawing.Size(97, 23);
        lblCacheTtl.TabIndex = 1;
        lblCacheTtl.Text = "Cache TTL (ms):";
        lblCacheTtl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // chkEnableCache
        // 
        chkEnableCache.AutoSize = true;
        chkEnableCache.Checked = true;
        chkEnableCache.CheckState = System.Windows.Forms.CheckState.Checked;
        chkEnableCache.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
        chkEnableCache.Location = new System.Drawing.Point(15, 30);
        chkEnableCache.Name = "chkEnableCache";
        chkEnableCache.Size = new System.Drawing.Size(154, 19);
        chkEnableCache.TabIndex = 0;
        chkEnableCache.Text = "Enable Response Cache";
        chkEnableCache.UseVisualStyleBackColor = true;
        // 
        // grpPerformance
        // 
        grpPerformance.Controls.Add(nudMaxBurst);
        grpPerformance.Controls.Add(lblMaxBurst);
        grpPerformance.Controls.Add(nudResponseTimeout);
        grpPerformance.Controls.Add(lblResponseTimeout);
        grpPerformance.Location = new System.Drawing.Point(10, 10);
        grpPerformance.Name = "grpPerformance";
        grpPerformance.Size = new System.Drawing.Size(350, 120);
        grpPerformance.TabIndex = 0;
        grpPerformance.TabStop = false;
        grpPerformance.Text = "Performance Settings";
        // 
        // nudMaxBurst
        // 
        nudMaxBurst.Location = new System.Drawing.Point(200, 65);
        nudMaxBurst.Maximum = new decimal(new int[] { 20, 0, 0, 0 });
        nudMaxBurst.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        nudMaxBurst.Name = "nudMaxBurst";
        nudMaxBurst.Size = new System.Drawing.Size(80, 23);
        nudMaxBurst.TabIndex = 3;
        nudMaxBurst.Value = new decimal(new int[] { 2, 0, 0, 0 });
        // 
        // lblMaxBurst
        // 
        lblMaxBurst.Location = new System.Drawing.Point(15, 65);
        lblMaxBurst.Name = "lblMaxBurst";
        lblMaxBurst.Size = new System.Drawing.Size(180, 23);
        lblMaxBurst.TabIndex = 2;
        lblMaxBurst.Text = "Max Burst Per Endpoint:";
        lblMaxBurst.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        // 
        // nudResponseTimeout
        // 
        nudResponseTimeout.Increment = new decimal(new int[] { 50, 0, 0, 0 });
        nudResponseTimeout.Location = new System.Drawing.Point(200, 30);
        nudResponseTimeout.Maximum = new decimal(new int[] { 5000, 0, 0, 0 });
        nudResponseTimeout.Minimum = new decimal(new int[] { 50, 0, 0, 0 });
        nudResponseTimeout.Name = "nudResponseTimeout";
        nudResponseTimeout.Size = new System.Drawing.Size(80, 23);
        nudResponseTimeout.TabIndex = 1;
        nudResponseTimeout.Value = new decimal(new int[] { 200, 0, 0, 0 });
        // 
        // lblResponseTimeout
        // 
        lblResponseTimeout.Location = new System.Drawing.Point(15, 30);
        lblResponseTimeout.Name = "lblResponseTimeout";
        lblResponseTimeout.Size = new System.Drawing.Size(180, 23);
        lblResponseTimeout.TabIndex = 0;
        lblResponseTimeout.Text = "Response Timeout (ms):";
        lblResponseTimeout.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        // 
        // btnSaveConfig
        // 
        btnSaveConfig.Font = new System.Drawing.Font("Segoe UI", 9F);
        btnSaveConfig.Location = new System.Drawing.Point(156, 420);
        btnSaveConfig.Name = "btnSaveConfig";
        btnSaveConfig.Size = new System.Drawing.Size(60, 60);
        btnSaveConfig.TabIndex = 3;
        btnSaveConfig.Text = "SAVE";
        btnSaveConfig.UseVisualStyleBackColor = true;
        btnSaveConfig.Click += BtnSaveConfig_Click;
        // 
        // btnStop
        // 
        btnStop.BackColor = System.Drawing.Color.LightCoral;
        btnStop.Enabled = false;
        btnStop.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
        btnStop.Location = new System.Drawing.Point(84, 420);
        btnStop.Name = "btnStop";
        btnStop.Size = new System.Drawing.Size(60, 60);
        btnStop.TabIndex = 2;
        btnStop.Text = "STOP";
        btnStop.UseVisualStyleBackColor = false;
        btnStop.Click += BtnStop_Click;
        // 
        // btnStart
        // 
        btnStart.BackColor = System.Drawing.Color.LightGreen;
        btnStart.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
        btnStart.Location = new System.Drawing.Point(18, 420);
        btnStart.Name = "btnStart";
        btnStart.Size = new System.Drawing.Size(60, 60);
        btnStart.TabIndex = 1;
        btnStart.Text = "START";
        btnStart.UseVisualStyleBackColor = false;
        btnStart.Click += BtnStart_Click;
        // 
        // tmrTelemetry
        // 
        tmrTelemetry.Interval = 1000;
        tmrTelemetry.Tick += TmrTelemetry_Tick;
        // 
        // Form1
        // 
        AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        ClientSize = new System.Drawing.Size(442, 486);
        Controls.Add(btnSaveConfig);
        Controls.Add(btnStop);
        Controls.Add(btnStart);
        Controls.Add(tabControl);
        FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        Name = "Form1";
        Text = "GhostBroker by IXRELIX";
        FormClosing += Form1_FormClosing;
        Load += Form1_Load;
        tabControl.ResumeLayout(false);
        tabPageConfig.ResumeLayout(false);
        grpClients.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)dgvClients).EndInit();
        grpRadio.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)pictureBox1).EndInit();
        tabTelemetry.ResumeLayout(false);
        tabTelemetry.PerformLayout();
        grpTelemetry.ResumeLayout(false);
        grpTelemetry.PerformLayout();
        tabPageSettings.ResumeLayout(false);
        grpDebug.ResumeLayout(false);
        grpDebug.PerformLayout();
        grpCache.ResumeLayout(false);
        grpCache.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)nudMaxCacheEntries).EndInit();
        ((System.ComponentModel.ISupportInitialize)nudCacheTtl).EndInit();
        grpPerformance.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)nudMaxBurst).EndInit();
        ((System.ComponentModel.ISupportInitialize)nudResponseTimeout).EndInit();
        ResumeLayout(false);
    }

    #endregion

    private System.Windows.Forms.TabControl tabControl;
    private System.Windows.Forms.TabPage tabPageConfig;
    private System.Windows.Forms.TabPage tabPageSettings;
    private System.Windows.Forms.GroupBox grpRadio;
    private System.Windows.Forms.Label lblRadioPort;
    private System.Windows.Forms.ComboBox cmbRadioPort;
    private System.Windows.Forms.Label lblBaudRate;
    private System.Windows.Forms.ComboBox cmbBaudRate;
    private System.Windows.Forms.GroupBox grpClients;
    private System.Windows.Forms.DataGridView dgvClients;
    private System.Windows.Forms.Button btnAddClient;
    private System.Windows.Forms.Button btnRemoveClient;
    private System.Windows.Forms.GroupBox grpPerformance;
    private System.Windows.Forms.Label lblResponseTimeout;
    private System.Windows.Forms.NumericUpDown nudResponseTimeout;
    private System.Windows.Forms.Label lblMaxBurst;
    private System.Windows.Forms.NumericUpDown nudMaxBurst;
    private System.Windows.Forms.GroupBox grpCache;
    private System.Windows.Forms.CheckBox chkEnableCache;
    private System.Windows.Forms.Label lblCacheTtl;
    private System.Windows.Forms.NumericUpDown nudCacheTtl;
    private System.Windows.Forms.Label lblMaxCacheEntries;
    private System.Windows.Forms.NumericUpDown nudMaxCacheEntries;
    private System.Windows.Forms.GroupBox grpDebug;
    private System.Windows.Forms.CheckBox chkDebugLogging;
    private System.Windows.Forms.Button btnStart;
    private System.Windows.Forms.Button btnStop;
    private System.Windows.Forms.Button btnSaveConfig;
    private System.Windows.Forms.TextBox txtLog;
    private System.Windows.Forms.PictureBox pictureBox1;
    private System.Windows.Forms.DataGridViewCheckBoxColumn colEnabled;
    private System.Windows.Forms.DataGridViewTextBoxColumn colName;
    private System.Windows.Forms.DataGridViewComboBoxColumn colPort;
    private System.Windows.Forms.DataGridViewComboBoxColumn colWeight;
    private System.Windows.Forms.DataGridViewCheckBoxColumn colFwdSpectrum;
    private System.Windows.Forms.Timer tmrTelemetry;
    private System.Windows.Forms.TabPage tabTelemetry;
    private System.Windows.Forms.GroupBox grpTelemetry;
    private System.Windows.Forms.Label lblErrorRate;
    private System.Windows.Forms.Label lblUptime;
    private System.Windows.Forms.Label lblTotalCommands;
    private System.Windows.Forms.Label lblCacheHitRate;
    private System.Windows.Forms.Label lblAvgLatency;
    private System.Windows.Forms.Label lblCommandsPerSec;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label lblCommandsPerSecPk;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label lblPkLatency;
    private System.Windows.Forms.Label label8;
    private System.Windows.Forms.Label label7;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.Label label5;
}
