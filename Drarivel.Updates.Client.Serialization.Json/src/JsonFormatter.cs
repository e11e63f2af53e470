/*
 * Wraps Newtonsoft.Json behind static serialize and deserialize methods that share one lazily
 * built settings object, so enums are written and read as names rather than numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Drarivel.Updates.Client.Serialization.Json;

public class JsonFormatter
{
    private static readonly object lockObject = new();

    private static JsonSerializerSettings? _settings;

    public static string SerializeObject(object target, bool indented = false)
    {
        var settings = GetSettings();
        return JsonConvert.SerializeObject(target, indented ? Formatting.Indented : Formatting.None, settings);
    }

    public static T? DeserializeObject<T>(string content)
    {
        var settings = GetSettings();
        return JsonConvert.DeserializeObject<T>(content, settings);
    }

    private static JsonSerializerSettings GetSettings()
    {
        // The unlocked check lets calls skip the lock once settings exist; the ??= inside the lock
        // makes sure that if two threads both get past this check, only the first one creates the
        // settings.
        if (_settings is null)
        {
            lock (lockObject)
            {
                _settings ??= new JsonSerializerSettings
                {
                    Converters =
                    {
                        new StringEnumConverter()
                    }
                };
            }
        }

        return _settings;
    }
}
