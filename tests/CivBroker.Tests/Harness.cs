using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using CivBroker.Core;
using CivBroker.GUI;
using CivBroker.Ports;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CivBroker.Tests;

/// <summary>Points the per-user settings at a folder of the tests' own, never at the user's.</summary>
internal static class Settings
{
    public static readonly string File;

    static Settings()
    {
        var home = Path.Combine(Path.GetTempPath(), $"civbroker-tests-{Process.GetCurrentProcess().Id}");
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
        File = Path.Combine(home, "CivBroker", "config.json");
        if (BrokerConfiguration.GetConfigFileLocation() != File)
            throw new InvalidOperationException("The settings folder does not follow XDG_CONFIG_HOME.");
    }

    /// <summary>Removes the settings file, or writes the given JSON into it.</summary>
    public static void Reset(string? json = null)
    {
        if (System.IO.File.Exists(File))
            System.IO.File.Delete(File);
        if (json == null)
            return;
        Directory.CreateDirectory(Path.GetDirectoryName(File)!);
        System.IO.File.WriteAllText(File, json);
    }
}

internal sealed record Dialog(string Title, string Text);

/// <summary>The main window as Program starts it, on one STA thread under Xvfb.</summary>
internal sealed class Window : IDisposable
{
    private static readonly Control Ui = StartUiThread();

    public Form1 Form { get; }

    public Window(string? configJson = null)
    {
        Settings.Reset(configJson);
        Form = Run(() =>
        {
            var form = new Form1();
            form.Show();
            return form;
        });
    }

    private static Control StartUiThread()
    {
        Control? ui = null;
        var ready = new ManualResetEventSlim();
        var thread = new Thread(() =>
        {
            ui = new Control();
            ui.CreateControl();
            ready.Set();
            Application.Run();
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        ready.Wait();
        return ui!;
    }

    public T Run<T>(Func<T> action) => (T)Ui.Invoke(action);

    public void Do(Action action) => Ui.Invoke(action);

    public T Find<T>(string name) where T : Control => Run(() => (T)Form.Controls.Find(name, true).Single());

    public BrokerConfiguration Config => Run(() => (BrokerConfiguration)Field(Form, "_config"));

    public string Log => Run(() => Find<TextBox>("txtLog").Text);

    public bool Running => Run(() => Field(Form, "_broker") != null);

    /// <summary>Does the action and answers the message box it shows, if any, with the named button.</summary>
    public Dialog? Answer(Action action, string answer = "OK") => Run(() =>
    {
        Dialog? seen = null;
        var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (_, _) =>
        {
            var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
            if (box == null)
                return;
            timer.Stop();
            seen = new Dialog(box.Text, (string)Field(box, "msgbox_text"));
            ((Button[])Field(box, "buttons")).First(b => b?.Text.Replace("&", "") == answer).PerformClick();
        };
        timer.Start();
        action();
        timer.Dispose();
        return seen;
    });

    /// <summary>Clicks a button: it takes the focus, as under a mouse, then is pressed.</summary>
    public Dialog? Click(string button, string answer = "OK") => Answer(() =>
    {
        var pressed = Find<Button>(button);
        pressed.Select();
        pressed.PerformClick();
    }, answer);

    /// <summary>Makes a grid cell current and presses and releases the space bar on it.</summary>
    public void PressSpace(DataGridView grid, int column, int row) => Do(() =>
    {
        grid.CurrentCell = grid.Rows[row].Cells[column];
        foreach (var name in new[] { "OnKeyDown", "OnKeyUp" })
            typeof(Control).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(grid, new object[] { new KeyEventArgs(Keys.Space) });
    });

    public static object Field(object owner, string name)
    {
        for (var type = owner.GetType(); type != null; type = type.BaseType)
        {
            var field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
            if (field != null)
                return field.GetValue(owner);
        }
        throw new MissingFieldException(name);
    }

    public void Dispose()
    {
        if (Run(() => Form.IsDisposed))
            return;
        if (Running)
            Click("btnStop");
        Do(() => Form.Close());
        Do(() => Form.Dispose());
    }
}

/// <summary>
/// socat pty pairs in a folder of the test's own (NAME for the broker, NAME.far for the far end),
/// with the radio stand-in on the radio's far end.
/// </summary>
internal sealed class Bench : IDisposable
{
    private readonly List<Process> _processes = new();
    private readonly string _dir = Path.Combine(Path.GetTempPath(), $"civbroker-bench-{Guid.NewGuid():N}");

    public Bench(int clients)
    {
        Directory.CreateDirectory(_dir);
        foreach (var name in new[] { "radio" }.Concat(Enumerable.Range(1, clients).Select(n => $"client{n}")))
            Pair(name);
        var radio = Start("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RadioStub.exe")}\" {Port("radio")}.far");
        radio.StandardOutput.ReadLine();
    }

    public string Port(string name) => Path.Combine(_dir, name);

    public void Pair(string name)
    {
        Start("socat", $"pty,raw,echo=0,link={Port(name)} pty,raw,echo=0,link={Port(name)}.far");
        Wait.Until(() => File.Exists(Port(name)) && File.Exists(Port(name) + ".far"));
    }

    /// <summary>A configuration whose radio and clients use this bench's ports; client n is "Client n".</summary>
    public BrokerConfiguration Config(params ClientConfiguration[] clients)
    {
        for (int i = 0; i < clients.Length; i++)
        {
            clients[i].Name = $"Client{i + 1}";
            clients[i].Port = Port($"client{i + 1}");
        }
        return new BrokerConfiguration { RadioPort = Port("radio"), Clients = clients.ToList() };
    }

    public FarEnd Client(int n) => new(Port($"client{n}") + ".far");

    private Process Start(string file, string arguments)
    {
        var process = Process.Start(new ProcessStartInfo(file, arguments)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true
        })!;
        _processes.Add(process);
        return process;
    }

    public void Dispose()
    {
        foreach (var process in _processes)
        {
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit();
        }
        Directory.Delete(_dir, true);
    }
}

/// <summary>The far end of a client's pty: what a client program writes and reads.</summary>
internal sealed class FarEnd : IDisposable
{
    private readonly SerialPortAdapter _port;
    private readonly CivFrameParser _parser = new();
    private readonly List<(byte[] Raw, long At)> _frames = new();

    public FarEnd(string path)
    {
        _port = new SerialPortAdapter(path, 19200);
        _port.DataReceived += data =>
        {
            lock (_frames)
                _frames.AddRange(_parser.Push(data).Select(f => (f.Raw, Stopwatch.GetTimestamp())));
        };
        _port.Open();
    }

    public void Send(params byte[][] frames) => Assert.True(_port.WriteAsync(frames.SelectMany(f => f).ToArray()).Result);

    /// <summary>Frames received so far with the time each came, scope frames (0x27) left out unless asked for.</summary>
    public List<(byte[] Raw, long At)> Timed(bool scope = false)
    {
        lock (_frames)
            return _frames.Where(f => scope || f.Raw[4] != 0x27).ToList();
    }

    public List<byte[]> Frames(bool scope = false) => Timed(scope).Select(f => f.Raw).ToList();

    /// <summary>Waits until at least count frames (scope frames left out) have come, and returns them.</summary>
    public List<byte[]> WaitFor(int count, bool scope = false)
    {
        Wait.Until(() => Frames(scope).Count >= count);
        return Frames(scope);
    }

    public void Dispose() => _port.Dispose();
}

internal static class Wait
{
    public static void Until(Func<bool> condition, int timeoutMs = 3000)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            if (watch.ElapsedMilliseconds > timeoutMs)
                throw new TimeoutException("The condition was not met in time.");
            Thread.Sleep(20);
        }
    }
}

internal static class Civ
{
    /// <summary>FE FE, the given bytes (To, From, command, data), FD.</summary>
    public static byte[] Frame(params byte[] body) =>
        new byte[] { 0xFE, 0xFE }.Concat(body).Concat(new byte[] { 0xFD }).ToArray();

    public static CivFrame Of(params byte[] body) => new() { Raw = Frame(body) };

    /// <summary>Frames as hex text in sorted order, to compare what came without its order: the
    /// broker hands each frame to a client on a task of its own.</summary>
    public static string[] Hex(params byte[][] frames) => frames.Select(f => BitConverter.ToString(f)).OrderBy(f => f).ToArray();
}
