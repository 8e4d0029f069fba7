/*
 * Accepts clients on a named pipe and keeps one ClientHandler per connected client until that
 * client closes or the service stops. StartListeningAsync runs a loop that creates a pipe
 * instance, waits for a client, hands the connected instance to a new handler and repeats until
 * the token is cancelled. Handlers leave the list through their ConnectionClosed event, with
 * lockObj guarding the list. DisconnectAllClients first waits for the listening loop to end, so
 * the stopping token must be cancelled before it is called.
 */
using Gartenia.VelroNex.WorkerService.Exceptions;
using Gartenia.VelroNex.WorkerService.MessageHandling.Api;
using Gartenia.VelroNex.WorkerService.MessageHandling.Config;
using Gartenia.VelroNex.WorkerService.MessageHandling.Messages.Logs;
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Gartenia.VelroNex.Protocol.Messages;
using Gartenia.VelroNex.Protocol.Transport;
using Gartenia.VelroNex.Protocol.Transport.Packing;
using Gartenia.VelroNex.WorkerService.MessageHandling.Connection;
using Gartenia.Util.Events;
using Gartenia.Util.Logging;
using Gartenia.Util.Servicing;
using System.Diagnostics.CodeAnalysis;
using Gartenia.VelroNex.WorkerService.MessageHandling.Messages.Jobs;
using Gartenia.VelroNex.WorkerService.MessageHandling.Messages.Signaling;


namespace Gartenia.VelroNex.WorkerService.ConnectionHandling;

[ExcludeFromCodeCoverage]
public class ClientConnector
{
    private const string PIPE_NAME = "Gartenia.VelroNex.Svc.NamedPipe";
    // Looked up on each use: the connector is built before the service registers the dispatcher.
    private IEventDispatcher<LogEvent>? logEventDispatcher => ServiceResolver.ResolveOptional<IEventDispatcher<LogEvent>>();
    private readonly object lockObj;
    private readonly List<ClientHandler> connectedClients;
    /// <summary>
    /// Holds only the most recently created instance, since each connected instance is passed on to
    /// its handler. Shutdown therefore disconnects and disposes just this last one.
    /// </summary>
    private NamedPipeServerStream pipeServer;
    private Task? listeningTask;

    public ClientConnector()
    {
        connectedClients = new List<ClientHandler>();
        lockObj = new object();
    }

    public Task StartListeningAsync(CancellationToken stoppingToken)
    {
        listeningTask = Task.Run(async () => { await TakeOnConnectionsAsync(stoppingToken); }, stoppingToken);
        return listeningTask;
    }

    public void DisconnectAllClients()
    {
        try
        {
            // Blocks until the loop ends, which takes a cancelled stopping token. The cancellation
            // arrives here as an OperationCanceledException wrapped in an AggregateException.
            listeningTask?.Wait();
        }
        catch (AggregateException ex) when (ex.InnerException is OperationCanceledException)
        {
            // Task cancelled, do not throw exception
        }

        if (pipeServer != null && pipeServer.IsConnected)
        {
            pipeServer.Disconnect();
        }

        pipeServer?.Close();
        pipeServer?.Dispose();

        var tasks = new List<Task>();
        // Taken as the handler of ConnectionClosed takes it, so a client that closes meanwhile is
        // not removed from the list while it is walked.
        lock (lockObj)
        {
            connectedClients.ForEach(client =>
            {
                tasks.Add(Task.Run(client.TerminateConnection));
            });
        }
        // Waiting happens outside the lock, so each handler's ConnectionClosed can take the lock
        // and remove that handler while the terminations run.
        Task.WaitAll(tasks.ToArray());
    }

    private Task TakeOnConnectionsAsync(CancellationToken stoppingToken)
    {
        return Task.Run((async() =>
        {
            LogAs(LogLevel.Info, "Started listening for connections");
            while (!stoppingToken.IsCancellationRequested)
            {
                // A fresh instance is created for each client. MaxAllowedServerInstances lets
                // several clients stay connected while the next instance waits.
                pipeServer = new NamedPipeServerStream(
                    PIPE_NAME,
                    PipeDirection.InOut,
                    NamedPipeServerStream.MaxAllowedServerInstances,
                    // Other systems have no message mode; there each message is framed by its length.
                    OperatingSystem.IsWindows() ? PipeTransmissionMode.Message : PipeTransmissionMode.Byte,
                    PipeOptions.Asynchronous);

                // A cancelled token makes this await throw OperationCanceledException, which ends
                // the loop. The check below covers cancellation that arrives right after a client
                // connects, in which case no handler is created.
                await pipeServer.WaitForConnectionAsync(stoppingToken);

                if (stoppingToken.IsCancellationRequested)
                {
                    LogAs(LogLevel.Verbose, "Terminating due to cancellation request");
                    return;
                }

                LogAs(LogLevel.Verbose, "Client connected");
                lock(lockObj)
                {
                    // The handler starts reading in its own constructor and takes over the
                    // connected stream from here on.
                    var clientHandler = new ClientHandler(pipeServer);
                    clientHandler.ConnectionClosed += Handler_ConnectionClosed;
                    connectedClients.Add(clientHandler);
                }
            }
            LogAs(LogLevel.Info, "Stopped listening for connections");
        }), stoppingToken);
    }

    private void Handler_ConnectionClosed(object sender, EventArgs e)
    {
        if (sender is not ClientHandler)
        {
            return;
        }

        lock(lockObj)
        {
            connectedClients.Remove(sender as ClientHandler);
            LogAs(LogLevel.Verbose, "Client disconnected");
        }
    }

    private void LogAs(LogLevel level, string message)
    {
        // The log event is built even when no dispatcher is registered, and it is sent only when
        // one resolves.
        var logEvent = Log.From(GetType()).As(level).Concerning("Client connector").Stating(message).Raise();
        logEventDispatcher?.Signal(logEvent);
    }
    
}
