/*
 * Builds and runs the broker from a BrokerConfiguration. It opens a serial adapter for the radio
 * and one for each enabled client, wraps each client in an EndpointContext, and starts the broker
 * loop as a task. Every frame a client port raises is counted against its endpoint and enqueued to
 * the broker. The order matters: the broker exists before handlers are attached, and ports open
 * before RunAsync starts. Dispose cancels, waits briefly, then disposes the broker and finally the
 * serial adapters.
 */
using CivBroker.Broker;
using CivBroker.Core;
using CivBroker.Ports;

namespace CivBroker.GUI;

/// <summary>
/// Manages CivBroker instance and serial port connections.
/// </summary>
internal sealed class BrokerHost : IDisposable
{
    private readonly CancellationTokenSource _cts = new();
    /// <summary>
    /// Only the SerialPortAdapter instances are tracked here for disposal.
    /// </summary>
    private readonly List<IDisposable> _disposables = new();
    private readonly Task _brokerTask;
    private readonly CivBroker.Broker.CivBroker _broker;

    public CivBroker.Core.TelemetrySnapshot GetTelemetry() => _broker.GetTelemetrySnapshot();

    public BrokerHost(BrokerConfiguration config)
    {
        // Create radio port
        var radioSerial = new SerialPortAdapter(config.RadioPort, config.BaudRate);
        var radioPort = new RadioPort(radioSerial);
        _disposables.Add(radioSerial);

        // Create endpoint contexts with client ports
        var endpoints = new List<EndpointContext>();
        // This list is filled in the same loop as endpoints, so index i in both refers to the same
        // client; the handler wiring below depends on that.
        var clientPorts = new List<ClientPort>();

        foreach (var clientConfig in config.Clients.Where(c => c.Enabled))
        {
            // Every client port uses the radio's baud rate.
            var clientSerial = new SerialPortAdapter(clientConfig.Port, config.BaudRate);
            var clientPort = new ClientPort(clientSerial);
            clientPorts.Add(clientPort);
            _disposables.Add(clientSerial);

            var context = new EndpointContext
            {
                Name = clientConfig.Name,
                Weight = clientConfig.Weight,
                Sink = clientPort,
                ForwardSpectrum = clientConfig.ForwardSpectrum,
                ClientTimeoutSeconds = clientConfig.ClientTimeoutSeconds
            };
            endpoints.Add(context);
        }

        // Create scheduler
        var scheduler = new WeightedRoundRobinScheduler();

        // Create broker
        var opts = new BrokerOptions
        {
            ResponseTimeoutMs = config.ResponseTimeoutMs,
            MaxBurstPerEndpoint = config.MaxBurstPerEndpoint,
            EnableCache = config.EnableCache,
            CacheTtlMs = config.CacheTtlMs,
            MaxCacheEntries = config.MaxCacheEntries,
            EnableDebugLogging = config.EnableDebugLogging
        };

        _broker = new CivBroker.Broker.CivBroker(radioPort, endpoints, scheduler, opts);

        // Wire up client port event handlers
        for (int i = 0; i < clientPorts.Count; i++)
        {
            var clientPort = clientPorts[i];
            var context = endpoints[i];
            // The lambda captures the locals of this iteration, so each handler records activity
            // on its own endpoint. It is attached after _broker is assigned.
            clientPort.FrameReady += frame =>
            {
                context.RecordClientActivity();
                context.RecordPacketRx();        // Also count as packet received
                _broker.Enqueue(context, frame);
            };
        }

        try
        {
            // Start radio port
            radioPort.Open();

            // Start all client ports
            foreach (var clientPort in clientPorts)
            {
                clientPort.Open();
            }
        }
        catch
        {
            // A port that fails to open closes those opened before it, so a later START can open
            // them again.
            _broker.Dispose();
            foreach (var disposable in _disposables)
                disposable.Dispose();
            throw;
        }

        // Start broker
        _brokerTask = _broker.RunAsync(_cts.Token);
    }

    public void Dispose()
    {
        // Cancelling first lets RunAsync finish before the ports beneath it are disposed.
        _cts.Cancel();

        // Wait for broker task with timeout
        try
        {
            // Wait returns false after 2000 ms instead of throwing, so disposal goes on even if
            // the loop has not stopped.
            _brokerTask.Wait(2000);
        }
        catch (AggregateException)
        {
            // Task cancelled, suppress
        }

        // Dispose broker
        try
        {
            _broker?.Dispose();
        }
        catch (Exception) { }

        // Dispose all ports
        foreach (var disposable in _disposables)
        {
            try
            {
                // Each disposal has its own try, so one failing adapter does not stop the others
                // from closing.
                disposable?.Dispose();
            }
            catch (Exception) { }
        }

        _cts.Dispose();
    }
}
