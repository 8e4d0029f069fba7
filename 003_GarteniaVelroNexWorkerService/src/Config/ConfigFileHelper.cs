/*
 * Finds the settings files in a Config folder beside the assembly that calls in. When the app
 * settings file is missing there, it writes that file from a resource embedded in the assembly.
 * MakeSureAppSettingsFileExists resolves the path and checks for the file before extracting, so an
 * existing file is never overwritten.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Gartenia.VelroNex.WorkerService.Config;

public class ConfigFileHelper
{
    public const string APP_SETTINGS_FILE_NAME = "appsettings.json";
    public const string SVC_SETTINGS_FILE_NAME = "svcsettings.json";
    public const string SETTINGS_FOLDER_NAME = "Config";

    public static void MakeSureAppSettingsFileExists()
    {
        var settingsPath = GetAppSettingsFilePath();
        if (!File.Exists(settingsPath))
        {
            ExtractAppSettingsFile(settingsPath);
        }
    }

    public static string GetAppSettingsFilePath()
    {
        // GetCallingAssembly gives the assembly whose code called this method, so the path follows
        // that assembly's folder rather than the current directory.
        var callingAssembly = Assembly.GetCallingAssembly();
        var assemblyFolder = new FileInfo(callingAssembly.Location).Directory;
        var settingsFilePath = Path.Combine(assemblyFolder.FullName, SETTINGS_FOLDER_NAME, APP_SETTINGS_FILE_NAME);
        return settingsFilePath;
    }

    [Obsolete("SEND-5063")]
    [ExcludeFromCodeCoverage]
    public static string GetServiceSettingsFilePath()
    {
        var callingAssembly = Assembly.GetCallingAssembly();
        var assemblyFolder = new FileInfo(callingAssembly.Location).Directory;
        var settingsFilePath = Path.Combine(assemblyFolder.FullName, SETTINGS_FOLDER_NAME, SVC_SETTINGS_FILE_NAME);
        return settingsFilePath;
    }

    private static void ExtractAppSettingsFile(string targetPath)
    {
        ExtractSettingsFile(APP_SETTINGS_FILE_NAME, targetPath);
    }

    private static void ExtractSettingsFile(string resourceFileName, string targetPath)
    {
        var assembly = Assembly.GetCallingAssembly();
        // Single throws unless exactly one resource name contains the fragment, so both a missing
        // resource and two resources that both contain it end in an exception.
        var fullResourceName = assembly.GetManifestResourceNames()
                                        .Where(name => name.Contains($"Config.{resourceFileName}"))
                                        .Single();

        using (var stream = assembly.GetManifestResourceStream(fullResourceName))
        using (var reader = new StreamReader(stream))
        {
            // The whole resource is read as text and written in one go. The Config folder is not
            // created here, so File.WriteAllText fails if it does not exist yet.
            File.WriteAllText(targetPath, reader.ReadToEnd());
        }
    }
}
