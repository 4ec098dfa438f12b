using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Text.RegularExpressions;

using Bellemex.Toolbox.Tasks;

using YamlDotNet.Serialization;

namespace WelteLio.Shared.Configuration;

/// <summary>
/// Exception thrown when configuration cannot be retrieved or processed.
/// </summary>
public class TalaryonConfigurationException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TalaryonConfigurationException"/> class.
    /// </summary>
    public TalaryonConfigurationException()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TalaryonConfigurationException"/> class with a message.
    /// </summary>
    /// <param name="message">The error message.</param>
    public TalaryonConfigurationException(string message) : base(message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TalaryonConfigurationException"/> class with a message and inner exception.
    /// </summary>
    /// <param name="message">The error message.</param>
    /// <param name="innerException">The inner exception.</param>
    public TalaryonConfigurationException(string message, Exception innerException) : base(message, innerException)
    {
    }
}

/// <summary>
/// Centralized configuration system with ASP.NET Core-style configuration sources.
/// Command line arguments take precedence over YAML file values.
/// </summary>
public sealed class TalaryonConfiguration : IDisposable, ITaskConfiguration
{
    /// <summary>
    /// All three maps ignore case. _cachedValues is the merged view that every lookup reads. A
    /// command-line entry always overwrites it, and YAML writes skip any key the command line
    /// already set.
    /// </summary>
    private readonly Dictionary<string, string> _commandLineValues = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, string> _yamlValues = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, string> _cachedValues = new(StringComparer.OrdinalIgnoreCase);
    private bool _disposed = false;

    /// <summary>
    /// Initializes a new instance of the <see cref="TalaryonConfiguration"/> class.
    /// </summary>
    public TalaryonConfiguration()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TalaryonConfiguration"/> class with command line arguments.
    /// </summary>
    /// <param name="args">Command line arguments to parse.</param>
    public TalaryonConfiguration(string[] args)
    {
        AddCommandLineArgs(args);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TalaryonConfiguration"/> class with command line arguments and YAML file.
    /// </summary>
    /// <param name="args">Command line arguments to parse.</param>
    /// <param name="yamlFilePath">Path to YAML configuration file.</param>
    public TalaryonConfiguration(string[] args, string yamlFilePath)
    {
        // Arguments must be parsed first only for the parameterless AddYamlFile, which reads
        // --config. Precedence holds in either order, because command-line writes always overwrite
        // the cache.
        AddCommandLineArgs(args);
        AddYamlFile(yamlFilePath);
    }

    /// <summary>
    /// Adds command line arguments as a configuration source.
    /// </summary>
    /// <param name="args">Command line arguments to add.</param>
    /// <returns>This configuration instance.</returns>
    public TalaryonConfiguration AddCommandLineArgs(string[] args)
    {
        ParseCommandLineArgs(args);
        return this;
    }

    /// <summary>
    /// Adds a YAML file as a configuration source.
    /// If no YAML file is specified, defaults to looking for appsettings.yaml.
    /// </summary>
    /// <returns>This configuration instance.</returns>
    public TalaryonConfiguration AddYamlFile()
    {
        // Needs AddCommandLineArgs to have run first, or "--config" is not yet known and the
        // default file is used.
        string defaultPath = GetConfigFilePath() ?? "appsettings.yaml";
        LoadYamlFile(defaultPath);
        return this;
    }

    /// <summary>
    /// Adds a YAML file as a configuration source.
    /// </summary>
    /// <param name="yamlFilePath">Path to the YAML configuration file.</param>
    /// <returns>This configuration instance.</returns>
    public TalaryonConfiguration AddYamlFile(string yamlFilePath)
    {
        LoadYamlFile(yamlFilePath);
        return this;
    }

    /// <summary>
    /// Gets the configuration file path from command line arguments.
    /// </summary>
    /// <returns>Configuration file path if specified, null otherwise.</returns>
    public string? GetConfigFilePath()
    {
        if (_commandLineValues.TryGetValue("config", out var configPath))
        {
            return configPath;
        }
        return null;
    }

    private void ParseCommandLineArgs(string[] args)
    {
        for (int i = 0; i < args.Length; i++)
        {
            string arg = args[i];
            
            // A bare "--", single-dash options and positional arguments are ignored.
            if (arg.StartsWith("--") && arg.Length > 2)
            {
                string keyValuePart = arg.Substring(2);
                string key;
                string value;

                // Splits at the first '=' only, so values may contain '='. "--a=" stores an empty
                // value.
                int equalsIndex = keyValuePart.IndexOf('=');
                if (equalsIndex >= 0)
                {
                    string originalKey = keyValuePart[..equalsIndex];
                    value = keyValuePart[(equalsIndex + 1)..];
                    key = NormalizeKey(originalKey);
                    _commandLineValues[key] = value;
                    _cachedValues[key] = value;
                }
                else if (i + 1 < args.Length && !args[i + 1].StartsWith("--"))
                {
                    key = NormalizeKey(keyValuePart);
                    value = args[i + 1];
                    _commandLineValues[key] = value;
                    _cachedValues[key] = value;
                    i++; // Skip the next argument since we consumed it
                }
                else
                {
                    // Flag without value
                    key = NormalizeKey(keyValuePart);
                    // A flag is stored as an empty string. GetRequiredValue<string> treats that
                    // the same as a missing value.
                    _commandLineValues[key] = string.Empty;
                    _cachedValues[key] = string.Empty;
                }
            }
        }
    }

    private void LoadYamlFile(string yamlFilePath)
    {
        // A missing file, or a path that is null or empty, leaves the configuration unchanged
        // without error.
        if (string.IsNullOrEmpty(yamlFilePath) || !File.Exists(yamlFilePath))
        {
            return; // Silently skip if file doesn't exist
        }

        try
        {
            string yamlContent = File.ReadAllText(yamlFilePath);
            var deserializer = new DeserializerBuilder().Build();
            var yamlObject = deserializer.Deserialize<Dictionary<string, object>>(yamlContent);

            // An empty YAML document deserializes to null, and this check skips it.
            if (yamlObject is Dictionary<string, object> dict)
            {
                FlattenYamlDictionary(dict, string.Empty);
            }
        }
        catch
        {
            // Silently ignore YAML parsing errors
        }
    }

    private void FlattenYamlDictionary(object dictObj, string prefix)
    {
        if (dictObj is not IDictionary dict) return;

        foreach (DictionaryEntry entry in dict)
        {
            string key = entry.Key?.ToString() ?? string.Empty;
            if (string.IsNullOrEmpty(key)) continue;

            // Normalize the key segment immediately
            string normalizedSegment = NormalizeKey(key);
            // Segments are joined with '_', so "Valkey: { ConnectTimeout: 10 }" becomes
            // "valkey_connect_timeout", the same key a lookup of "valkey:connectTimeout" produces.
            string fullKey = string.IsNullOrEmpty(prefix) ? normalizedSegment : NormalizeKey(prefix) + "_" + normalizedSegment;
            string configKey = fullKey;

            if (entry.Value is IDictionary nestedDict)
            {
                FlattenYamlDictionary(nestedDict, fullKey);
            }
            else if (entry.Value is IList list && entry.Value is not string)
            {
                // Handle arrays - join them with commas
                var items = new List<string>();
                foreach (var item in list)
                {
                    if (item != null)
                    {
                        items.Add(item.ToString()!);
                    }
                }
                // Null items are dropped. An item that itself contains a comma will split into
                // several entries when read back as List<string>.
                string value = string.Join(",", items);
                
                // Later YAML files overwrite earlier YAML values but never a command-line value.
                if (!_commandLineValues.ContainsKey(configKey))
                {
                    _yamlValues[configKey] = value;
                    _cachedValues[configKey] = value;
                }
            }
            else
            {
                string value = entry.Value?.ToString() ?? string.Empty;
                if (!_commandLineValues.ContainsKey(configKey))
                {
                    _yamlValues[configKey] = value;
                    _cachedValues[configKey] = value;
                }
            }
        }
    }

    private string NormalizeKey(string key)
    {
        if (string.IsNullOrEmpty(key)) return key;

        // Fast path for strings that are already in a reasonable format and contain no uppercase letters (typical CLI keys)
        if (Regex.IsMatch(key, @"^[a-z]+(_[a-z]+)*$"))
        {
            return key;
        }

        // 1. Replace dashes and colons with underscores
        key = key.Replace('-', '_').Replace(':', '_');

        // 2. Insert underscore before capital letters that follow sequences of lower-case letters
        key = Regex.Replace(key, @"([a-z])([A-Z])", "$1_$2");
        // Splits acronyms from the next word: "HTTPServer" becomes "HTTP_Server", then
        // "http_server". The earlier rule turns "connectTimeout" into "connect_Timeout".
        key = Regex.Replace(key, @"([A-Z])([A-Z][a-z])", "$1_$2");

        // 3. Clean up repeated underscores and ensure lowercase
        key = Regex.Replace(key, @"_+", "_");
        // Lowercasing runs last, so the case-based splits above still see the original capitals.
        // "valkey:host" becomes "valkey_host".
        return key.ToLowerInvariant();
    }

    /// <summary>
    /// Gets a configuration object of type T populated with configuration values.
    /// Creates a new instance and populates all properties marked with ConfigurationValueAttribute.
    /// </summary>
    /// <typeparam name="T">The type of configuration object to populate.</typeparam>
    /// <returns>A new instance of T with configured properties set.</returns>
    /// <exception cref="TalaryonConfigurationException">Thrown if a required configuration value is missing.</exception>
    public T Get<T>() where T : new()
    {
        var instance = new T();
        PopulateConfigurationObject(instance);
        return instance;
    }

    private void PopulateConfigurationObject<T>(T instance)
    {
        Type type = typeof(T);
        // Uses the static type T, so properties declared only on a derived runtime type are not
        // filled.
        var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);

        foreach (var property in properties)
        {
            var attribute = property.GetCustomAttribute<ConfigurationValueAttribute>();
            if (attribute == null) continue;

            string configKey = attribute.Name ?? property.Name;
            string normalizedKey = NormalizeKey(configKey);

            // A value that is present but cannot be converted leaves an optional property at its
            // initializer default, with no error.
            if (_cachedValues.TryGetValue(normalizedKey, out string? rawValue))
            {
                if (TryConvertValue(rawValue, property.PropertyType, _commandLineValues.ContainsKey(normalizedKey), out object? convertedValue))
                {
                    property.SetValue(instance, convertedValue);
                }
                else if (attribute.IsRequired)
                {
                    throw new TalaryonConfigurationException($"Required configuration value '{configKey}' could not be converted to type {property.PropertyType.Name}.");
                }
            }
            else if (attribute.IsRequired)
            {
                // Both required-value failures report the key as written in the attribute, not its
                // normalized form.
                throw new TalaryonConfigurationException($"Required configuration value '{configKey}' was not found.");
            }
        }
    }

    /// <summary>
    /// Gets a configuration value by name and type.
    /// </summary>
    /// <typeparam name="T">The expected type of the configuration value.</typeparam>
    /// <param name="name">The configuration key name.</param>
    /// <returns>The configuration value of type T, or default(T) if not found.</returns>
    public T? GetValue<T>(string name)
    {
        string normalizedKey = NormalizeKey(name);

        if (_cachedValues.TryGetValue(normalizedKey, out string? rawValue))
        {
            if (TryConvertValue(rawValue, typeof(T), _commandLineValues.ContainsKey(normalizedKey), out object? convertedValue))
            {
                return (T?)convertedValue;
            }
        }

        return default;
    }

    /// <summary>
    /// Gets a required configuration value by name and type.
    /// </summary>
    /// <typeparam name="T">The expected type of the configuration value.</typeparam>
    /// <param name="name">The configuration key name.</param>
    /// <returns>The configuration value of type T.</returns>
    /// <exception cref="ConfigurationException">Thrown when the configuration value is not found or cannot be converted.</exception>
    public T GetRequiredValue<T>(string name)
    {
        var value = GetValue<T>(name);
        // A missing key throws for every T, including value types whose default is not null.
        if (!_cachedValues.ContainsKey(NormalizeKey(name)) || value == null || (value is string str && string.IsNullOrEmpty(str)))
        {
            throw new ConfigurationException($"Required configuration value '{name}' was not found.");
        }

        return value;
    }

    private bool TryConvertValue(string value, Type targetType, bool fromCommandLine, out object? result)
    {
        result = null;

        if (targetType == typeof(string))
        {
            result = value;
            return true;
        }

        // A bare command-line flag is stored as an empty string and reads as true.
        if (fromCommandLine && value.Length == 0 && (Nullable.GetUnderlyingType(targetType) ?? targetType) == typeof(bool))
        {
            result = true;
            return true;
        }

        if (targetType.IsEnum)
        {
            // Matching ignores case and also accepts numeric strings.
            if (Enum.TryParse(targetType, value, true, out result))
            {
                return true;
            }
            return false;
        }

        // Only an exact List<string> gets comma splitting. Other collection types fall through to
        // TypeConverter.
        if (targetType.IsGenericType && targetType.GetGenericTypeDefinition() == typeof(List<>) &&
            targetType.GetGenericArguments()[0] == typeof(string))
        {
            // "a, ,b" yields ["a","b"], because entries are trimmed and blank entries are removed.
            var items = value
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Trim())
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .ToList();
            result = items;
            return true;
        }

        // Use TypeConverter for other types
        try
        {
            // Invariant culture, so "1.5" parses the same under any locale. Converter failures
            // return false.
            result = TypeDescriptor.GetConverter(targetType).ConvertFromInvariantString(value);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Disposes resources used by the configuration.
    /// </summary>
    public void Dispose()
    {
        // Repeated calls do nothing. After disposal every lookup finds nothing, so optional values
        // fall back to their defaults.
        if (_disposed) return;
        _disposed = true;

        _commandLineValues.Clear();
        _yamlValues.Clear();
        _cachedValues.Clear();
    }
}
