/*
 * Builds a settings object by reflection, filling each class-typed property from the configuration
 * section named after that property's type.
 */
using Microsoft.Extensions.Configuration;
using System;

namespace CalvoTo.Alerts.Server.Settings
{
    public class SettingsHelper
    {
        public static TSettings LoadConfiguration<TSettings>(IConfiguration configuration)
        {
            return (TSettings)LoadConfiguration(configuration, typeof(TSettings));
        }
        private static object LoadConfiguration(IConfiguration configuration, Type targetType)
        {
            object obj = Activator.CreateInstance(targetType);

            foreach (var prop in targetType.GetProperties())
            {
                // Strings are classes but are read as plain values; any other class-typed property
                // recurses into its own section.
                if (prop.PropertyType.IsClass && prop.PropertyType != typeof(string))
                {
                    var configSectionValue = LoadConfiguration(configuration.GetSection(prop.PropertyType.Name), prop.PropertyType);
                    prop.SetValue(obj, configSectionValue);
                }
                else
                {
                    // Other properties are read by name within the current section; a missing key
                    // gives the type's default, such as false for ConsoleMode.
                    prop.SetValue(obj, configuration.GetValue(prop.PropertyType, prop.Name));
                }
            }
            return obj;
        }
    }
}
