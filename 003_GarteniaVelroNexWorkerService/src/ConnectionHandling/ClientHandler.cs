/*
 * Serves one connected pipe client on a background task. The first message must be a connection
 * request that the handshake accepts. After that, each message goes to the first registered
 * handler that accepts it, and any response is written back. The loop ends on cancellation, on a
 * handler's request to close, or on any exception; the connection is then disposed and
 * ConnectionClosed is raised. TerminateConnection stops the loop from outside, and a guard ensures
 * the event fires only once.
 */
using Gartenia.VelroNex.Protocol.Messages;
using Gartenia.VelroNex.Protocol.Transport;
using Gartenia.VelroNex.Protocol.Transport.Packing;
using Gartenia.VelroNex.WorkerService.Exceptions;
using Gartenia.VelroNex.WorkerService.MessageHandling.Api;
using Gartenia.VelroNex.WorkerService.MessageHandling.Config;
using Gartenia.VelroNex.WorkerService.MessageHandling.Connection;
using Gartenia.VelroNex.WorkerService.MessageHandling.Messages.Jobs;
using Gartenia.VelroNex.WorkerService.MessageHandling.Messages.Logs;
using Gartenia.VelroNex.WorkerService.MessageHandling.Messages.Signaling;
using Gartenia.Util.Events;
using Gartenia.Util.Logging;
using Gartenia.Util.Servicing;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace Gartenia.VelroNex.WorkerService.ConnectionHandling;

[ExcludeFromCodeCoverage]
public class ClientHandler
{
    private readonly PipeStreamConnection<Envelope> clientConnection;
    private readonly Task mainTask;
    private readonly CancellationTokenSource cts;
    private readonly JsonEnvelopePacker<Envelope> envPacker;
    private readonly IEventDispatcher<LogEvent>? logEventDispatcher;
    /// <summary>
    /// Stays 0 until ConnectionClosed has been raised and is 1 afterwards. It is read and set only
    /// through Interlocked.Exchange.
    /// </summary>
    private int connectionClosedRaised;
    public event ConnectionClosedHandler ConnectionClosed;
    public event ExceptionOccuredHandler ExceptionOccured;

    /// <summary>
    /// Checked in this order, and the first match wins, so if two handlers accept the same message,
    /// the earlier one handles it.
    /// </summary>
    private readonly List<IEnvelopeHandler> handlers = new List<IEnvelopeHandler>()
    {
        new CheckConfigCompleteRequestHandler(),
        new LogStatisticsRequestHandler(),
        new RecentLogsRequestHandler(),
        new JobStatusRequestHandler(),
        new CurrentApplicationConfigRequestHandler(),
        new CurrentServiceExecutionConfigRequestHandler(),
        new ApiConfigSaveRequestHandler(),
        new DatabaseConfigSaveRequestHandler(),
        new ApiConfigTestRequestHandler(),
        new DatabaseConfigTestRequestHandler(),
        new DisconnectIndicationHandler(),
        new JobExecutionSuspensionRequiredIndicationHandler(),
        new JobExecutionResumptionRequiredIndicationHandler(),
        new SingleBaseDataJobExecutionRequiredIndicationHandler()
    };

    public delegate void ConnectionClosedHandler(object sender, EventArgs e);
    public delegate void ExceptionOccuredHandler(object sender, Exception ex);

    public ClientHandler(NamedPipeServerStream pipeServer)
    {
        logEventDispatcher = ServiceResolver.ResolveOptional<IEventDispatcher<LogEvent>>();
        envPacker = new JsonEnvelopePacker<Envelope>();
        // Outside Windows the connector opens the pipe in byte mode, so the framed connection is
        // used there to keep messages apart.
        clientConnection = OperatingSystem.IsWindows()
            ? new PipeStreamConnection<Envelope>(pipeServer, envPacker)
            : new FramedPipeStreamConnection<Envelope>(pipeServer, envPacker);
        cts = new CancellationTokenSource();
        // Reading starts at once, before the caller has attached to the events.
        mainTask = Run(cts.Token);
    }

    public void TerminateConnection()
    {
        try
        {
            cts.Cancel();
            // Closing the connection ends a read the client loop is blocked in, so the wait returns.
            clientConnection.Dispose();
            // If the task was cancelled before it started, Wait throws. The finally still closes
            // the connection and reports it, and the exception reaches the caller.
            mainTask.Wait();
        }
        finally
        {
            // Runs even when the wait throws, so every path out of this method releases the
            // connection and reports the close.
            clientConnection.Dispose();
            RaiseConnectionClosedEvent();
        }
    }

    private Task Run(CancellationToken token)
    {
        return Task.Run(() =>
        {
            bool terminateConnection = false;

            try
            {
                // Blocks until the client sends a message. A read failure lands in the general
                // catch, so the message loop is skipped.
                var firstEnvelope = clientConnection.ReadMessage<Envelope>();
                LogAs(LogLevel.Info, "Received first envelope");
                EstablishConnection(firstEnvelope);
                LogAs(LogLevel.Verbose, "Connection established");
            }
            catch (ConnectionRefusedException ex)
            {
                // Setting the flag skips the message loop, but the closing steps after it still
                // run.
                terminateConnection = true;
                LogAs(LogLevel.Error, $"Connection refused. {ex.Message}");
            }
            catch (Exception ex)
            {
                terminateConnection = true;
                RaiseExceptionOccuredEvent(ex);
                LogAs(LogLevel.Error, $"Exception occured in client handler. {ex.Message}");
            }

            while (!token.IsCancellationRequested && !terminateConnection)
            {
                try
                {
                    var envelope = clientConnection.ReadMessage<Envelope>();

                    // An undecodable message is skipped without closing the connection.
                    if (envelope == null)
                    {
                        LogAs(LogLevel.Warning, "Could not decode message as envelope");
                        continue;
                    }

                    bool anyHandlerInvoked = false;
                    foreach (var handler in handlers)
                    {
                        if (handler.CanHandleMessage(envelope))
                        {
                            anyHandlerInvoked = true;
                            var result = handler.Handle(envelope);
                            // A handler's result can end the connection. Any response is still
                            // written first, and the loop stops after this pass.
                            terminateConnection = result.TerminateConnection;
                            if (result.ResponseEnvelope != null)
                            {
                                clientConnection.WriteMessage(result.ResponseEnvelope);
                            }
                            LogAs(LogLevel.Info, $"Handled message of type '{envelope.MessageType}'");
                            break;
                        }
                    }

                    if (!anyHandlerInvoked)
                    {
                        LogAs(LogLevel.Warning, $"Ignoring message of type '{envelope.MessageType}': No handler registered");
                    }
                }
                catch(Exception ex)
                {
                    RaiseExceptionOccuredEvent(ex);
                    LogAs(LogLevel.Error, $"Exception occured in client handler. {ex.Message}");
                    break;
                }
            }

            // Reached on every path out of the loop, including a refused or failed handshake.
            clientConnection.Dispose();
            RaiseConnectionClosedEvent();
            LogAs(LogLevel.Info, "Connection terminated");
        }, token);
    }

    /// <summary>
    /// Only a connection request is accepted as the first message. Its response is written before
    /// TerminateConnection is checked, so a refused client still receives the reply before the
    /// refusal is thrown.
    /// </summary>
    private void EstablishConnection(Envelope firstEnvelope)
    {
        var connectionRequestHandler = new ConnectionRequestHandler();

        if (connectionRequestHandler.CanHandleMessage(firstEnvelope))
        {
            var result = connectionRequestHandler.Handle(firstEnvelope);
            clientConnection.WriteMessage(result.ResponseEnvelope);

            if (result.TerminateConnection)
            {
                throw new ConnectionRefusedException("Client and Service version mismatch");
            }
        }
        else
        {
            throw new ConnectionRefusedException("First envelope did not contain connection request message");
        }
    }

    private void RaiseConnectionClosedEvent()
    {
        // Both the client loop and TerminateConnection close the connection; it is reported once.
        if (Interlocked.Exchange(ref connectionClosedRaised, 1) == 0)
        {
            ConnectionClosed?.Invoke(this, EventArgs.Empty);
        }
    }

    private void RaiseExceptionOccuredEvent(Exception ex)
    {
        ExceptionOccured?.Invoke(this, ex);
    }

    private void LogAs(LogLevel level, string message)
    {
        var logEvent = Log.From(GetType()).As(level).Concerning("Client handler").Stating(message).Raise();
        logEventDispatcher?.Signal(logEvent);
    }
}
