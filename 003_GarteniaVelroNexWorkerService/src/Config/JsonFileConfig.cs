/*
 * Keeps a TConfig object read from a JSON file with Newtonsoft.Json, lets callers get and set its
 * public properties by name through reflection, and writes it back indented on Save. The eager
 * strategy reads the file in the constructor, while the lazy one reads it on the first get, set or
 * save. unsavedChanges is set by each successful set and cleared by Load and Save.
 */
using Gartenia.VelroNex.Core.Config.Api;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Gartenia.VelroNex.WorkerService.Config;

public abstract class JsonFileConfig<TConfig> : IConfigLoader, IConfigGetter, IConfigSaver, IConfigSetter where TConfig : class
{
    private readonly string jsonFilePath;
    private readonly ConfigLoadingStrategy loadingStrategy;
    protected TConfig config;
    protected bool unsavedChanges;

    public JsonFileConfig(string jsonFilePath, ConfigLoadingStrategy loadingStrategy = ConfigLoadingStrategy.Eager)
    {
        this.jsonFilePath = jsonFilePath;
        this.loadingStrategy = loadingStrategy;
        if(loadingStrategy == ConfigLoadingStrategy.Eager)
        {
            config = LoadConfigFromFile();
        }
    }

    public void Load()
    {
        // Reloading replaces the object and so drops any changes not yet saved, which is why the
        // flag is cleared as well.
        config = LoadConfigFromFile();
        unsavedChanges = false;
    }

    public void Save()
    {
        LoadIfLazyAndNotYetLoaded();

        var jsonCfg = JsonConvert.SerializeObject(config, Formatting.Indented);
        File.WriteAllText(jsonFilePath, jsonCfg);
        unsavedChanges = false;
    }

    public TKey GetConfigValue<TKey>(string configKey)
    {
        LoadIfLazyAndNotYetLoaded();

        var pInfo = typeof(TConfig).GetProperty(configKey);
        if (null == pInfo)
        {
            throw new KeyNotFoundException($"The given key '{configKey}' was not present in the config.");
        }

        var value = pInfo.GetValue(config);
        // Convert.ChangeType needs an IConvertible value. For example, a string property holding
        // "30" read as int gives 30, while a null value read as a value type throws.
        return (TKey)Convert.ChangeType(value, typeof(TKey));
    }

    public void SetConfigValue(string configKey, object? value)
    {
        // The key is checked before any lazy load, so an unknown name fails without reading the
        // file. The lookup uses the exact, case-sensitive public property name.
        var pInfo = typeof(TConfig).GetProperty(configKey);
        if (null == pInfo)
        {
            throw new KeyNotFoundException($"The given key '{configKey}' was not present in the config.");
        }

        LoadIfLazyAndNotYetLoaded();

        // SetValue does no conversion, so the value must already have the property's type.
        // Otherwise reflection throws before the flag is set.
        pInfo.SetValue(config, value);
        unsavedChanges = true;
    }

    public bool HasUnsavedChanges()
    {
        return unsavedChanges;
    }

    #region HELPERs ------------------------------------------------------------------
    private void LoadIfLazyAndNotYetLoaded()
    {
        if(loadingStrategy == ConfigLoadingStrategy.Lazy && config == null)
        {
            config = LoadConfigFromFile();
        }
    }

    private TConfig LoadConfigFromFile()
    {
        var content = File.ReadAllText(jsonFilePath);
        return JsonConvert.DeserializeObject<TConfig>(content);
    }
    #endregion -------------------------------------------------------------------------
}
