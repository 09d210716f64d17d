// Stand-in for the maker's core library (Alsanor.Core): the device's identity, kept for the install in a file
// under Application.persistentDataPath, and the clock (Alsanor.Core.Utilities.Time).
using System;
using System.IO;
using UnityEngine;

namespace Alsanor.Core
{
    public sealed class DeviceId
    {
        public readonly string uniqueIdentifier;
        public DeviceId(string uniqueIdentifier) { this.uniqueIdentifier = uniqueIdentifier; }
    }

    public static class DeviceInfo
    {
        public static DeviceId DeviceId => new DeviceId(InstallId(Path.Combine(Application.persistentDataPath, "device_id")));

        /// <summary>The id in the given file, made and written there the first time.</summary>
        internal static string InstallId(string file)
        {
            if (File.Exists(file)) return File.ReadAllText(file);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var id = Guid.NewGuid().ToString("N");
            File.WriteAllText(file, id);
            return id;
        }
    }
}

namespace Alsanor.Core.Utilities
{
    public static class Time
    {
        public static DateTime UtcNow() => DateTime.UtcNow;
    }
}
