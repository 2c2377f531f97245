/*
 * Loads a flat JSON object into a string dictionary once, at construction, and answers lookups
 * from it. GetValue requires the key to be present, while TryGetValue converts the stored text to
 * the requested type.
 */
namespace TellaDor.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text.Json;

    public interface IConfiguration
    {
        string GetValue(string key);
    }

    /// <summary>
    /// The product's settings, read from a JSON file of keys and values (Configuration.json beside the program).
    /// </summary>
    public class ProductConfiguration : IConfiguration
    {
        private readonly Dictionary<string, string> _values;

        public ProductConfiguration(string path)
        {
            // Every value has to be a JSON string, such as "800" rather than 800, or
            // deserialization throws.
            _values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path));
        }

        public string GetValue(string key)
        {
            // A missing key throws KeyNotFoundException.
            return _values[key];
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            value = default;
            if (!_values.TryGetValue(key, out var text))
                return false;

            // Invariant culture reads "2.5" as 2.5 on any locale; text that cannot be converted
            // throws instead of returning false.
            value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            return true;
        }
    }
}
