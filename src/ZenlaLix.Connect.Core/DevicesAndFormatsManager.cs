/*
 * Finds every concrete device and format type in the ZenlaLix.Connect.Core assembly by reflection
 * and creates instances of them. The type list is loaded once and cached. Devices are built with
 * the customer's parsed settings and formats with a parameterless constructor. A single format can
 * be rebuilt from a fingerprint string whose part before the first colon is its class name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ZenlaLix.Connect.Core.Interfaces;

namespace ZenlaLix.Connect.Core
{
    public class DevicesAndFormatsManager
    {
        private static Type[] _coreTypes;
        /// <summary>
        /// Loaded on first use and reused by every later call.
        /// </summary>
        private static Type[] CoreTypes => _coreTypes ?? (_coreTypes = Assembly.Load("ZenlaLix.Connect.Core").GetTypes());
        /// <summary>
        /// Obsolete device types are skipped, but format types are not filtered by that attribute.
        /// </summary>
        public static IEnumerable<Type> DeviceTypes => CoreTypes
            .Where(t => typeof(IDevice).IsAssignableFrom(t) && !t.IsAbstract 
                // exclude base types
                && t != typeof(IDevice) && !t.IsDefined(typeof(System.ObsoleteAttribute), false)
            );
        public static IEnumerable<Type> FormatTypes => CoreTypes
            .Where(t => typeof(IFormat).IsAssignableFrom(t) && !t.IsAbstract
                // exclude base types
                && t != typeof(IFormat)
            );


        public static IEnumerable<IDevice> Devices(string customerDeviceSettingsJson)
        {
            // Parsed once, so the same settings object, or null for empty JSON, goes to every
            // device constructor.
            var deviceSettings = CustomerDeviceSettings.FromJson(customerDeviceSettingsJson);
            // ToList creates all instances now, so a bad constructor throws here rather than
            // during later enumeration.
            return DeviceTypes.Select(t =>
            {
                try
                {
                    return (IDevice) System.Activator.CreateInstance(t, deviceSettings);
                }
                catch (System.MissingMethodException e)
                {
                    throw new System.MissingMethodException(
                        $"All classes implementing IDevice must have a constructor defined which takes an optional CustomerDeviceSettings parameter.",
                        e);
                }
            }).ToList();
        }

        /// <summary>
        /// This is a property, so each read creates a fresh set of format instances.
        /// </summary>
        public static IEnumerable<IFormat> Formats => FormatTypes.Select(t =>
        {
            try
            {
                return (IFormat) System.Activator.CreateInstance(t);
            }
            catch (System.MissingMethodException e)
            {
                throw new System.MissingMethodException(
                    $"All classes implementing IFormat must have a default constructor defined.", e);
            }
        }).ToList();

        public static IFormat GetFormatFromFingerprint(string formatFingerprint)
        {
            // For example "CsvFormat:a:b" gives "CsvFormat", and the whole fingerprint, colons
            // included, is still passed to ConfigureFromFingerprint.
            var formatName = formatFingerprint.Split(new[] {':'}, 2)[0];

            // Single throws if no format class, or more than one, has that name.
            var matchingType = FormatTypes.Single(t => t.Name == formatName);
            try
            {
                var format = (IFormat) System.Activator.CreateInstance(matchingType);
                format.ConfigureFromFingerprint(formatFingerprint);
                return format;
            }
            catch (System.MissingMethodException e)
            {
                throw new System.MissingMethodException(
                    $"All classes implementing IFormat must have a default constructor defined.", e);
            }
        }
    }
}
