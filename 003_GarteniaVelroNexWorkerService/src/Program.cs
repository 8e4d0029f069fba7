/*
 * Serves as the entry point for both installing the worker as a Windows service and running it.
 * With exactly one argument, Main treats it as a case-sensitive command: "/Install" registers,
 * configures and starts the service through sc.exe, and "/Uninstall" stops and deletes it. Any
 * other single argument exits without doing anything. With zero or two or more arguments, Main
 * hosts the background service, passing the arguments on to the host builder.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading.Tasks;
using CliWrap;
using Gartenia.VelroNex.Core;
using Gartenia.VelroNex.Core.Config;
using Gartenia.VelroNex.Core.Config.Api;
using Gartenia.VelroNex.Core.ESales;
using Gartenia.VelroNex.Protocol;
using Gartenia.VelroNex.WorkerService.ConnectionHandling;
using Gartenia.VelroNex.WorkerService.Config;
using Gartenia.ESales.ApiConnector;
using Gartenia.ESales.ApiConnector.Protocols.AuthenticationApi;
using Gartenia.Util.Servicing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace Gartenia.VelroNex.WorkerService;

[ExcludeFromCodeCoverage]
public class Program {
    private const string ServiceName = "VelroNex Worker Service";
    private const string ServiceFilename = "Gartenia.VelroNex.WorkerService.exe";

    public static async Task Main(string[] args) {
        if (args is [ var command ]) {
            if (command == "/Install") {
                await InstallService();
            } else if (command == "/Uninstall") {
                await UninstallService();
            }
        } else {
            RunService(args);
        }
    }

    internal static void RunService(string[] args) {
        // This runs before the builder is created so the settings file exists when the host loads
        // its configuration.
        ConfigFileHelper.MakeSureAppSettingsFileExists();
        var builder = Host.CreateApplicationBuilder(args);
        builder.Services.Configure<HostOptions>(options =>
        {
            // Gives hosted services up to two minutes to finish stopping before the host gives up
            // on them.
            options.ShutdownTimeout = TimeSpan.FromMinutes(2);
        });
        
        builder.Services.AddWindowsService(options => {
            options.ServiceName = ServiceName;
        });
        
        // A single ClientConnector instance is shared by everything resolved from this container,
        // including the hosted service.
        builder.Services.AddSingleton<ClientConnector>();
        builder.Services.AddHostedService<WindowsBackgroundService>();

        var host = builder.Build();
        // Blocks until the host shuts down.
        host.Run();
    }

    internal static async Task InstallService() {
        try {
            var serviceFilepath = Path.Combine(AppContext.BaseDirectory, ServiceFilename);
            
            // With default validation, a non-zero exit code makes ExecuteAsync throw, so a failed
            // create skips the remaining steps and the exception is only printed.
            await Cli.Wrap("sc.exe").WithArguments(["create", ServiceName, $"binPath={serviceFilepath}", "start=auto"]).ExecuteAsync();
            // The failure count resets after 86400 seconds, one day, and each of the first three
            // failures triggers a restart after 5000 milliseconds.
            await Cli.Wrap("sc.exe").WithArguments(["failure", ServiceName, "reset=86400", "actions=restart/5000/restart/5000/restart/5000"]).ExecuteAsync();
            await Cli.Wrap("sc.exe").WithArguments(["start", ServiceName]).ExecuteAsync();
        }
        catch (Exception e) {
            Console.WriteLine(e);
        }
    }

    internal static async Task UninstallService() {
        try {
            // Stopping first lets delete remove the service at once instead of marking it for
            // deletion while it runs. A service that is not running cannot be stopped; that
            // refusal does not keep it from being deleted.
            await Cli.Wrap("sc.exe").WithArguments(["stop", ServiceName]).WithValidation(CommandResultValidation.None).ExecuteAsync();
            // Unlike stop, delete is validated, so a non-zero exit, for example from a missing
            // service, throws and is printed.
            await Cli.Wrap("sc.exe").WithArguments(["delete", ServiceName]).ExecuteAsync();
        }
        catch (Exception e) {
            Console.WriteLine(e);
        }
    }
}
