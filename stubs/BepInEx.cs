// Stand-in de BepInEx 6, el cargador de mods: los atributos del plug-in, su clase base y la
// configuracion. BepInEx guarda la configuracion en un .cfg; aqui vive en memoria.
using System;
using System.Collections.Generic;
using System.Globalization;
using BepInEx.Configuration;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;
        public BepInPlugin(string GUID, string Name, string Version) => (this.GUID, this.Name, this.Version) = (GUID, Name, Version);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute { public BepInDependency(string DependencyGUID) { } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute { public BepInProcess(string ProcessName) { } }
}

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        public object DefaultValue { get; protected set; }
        public abstract void SetSerializedValue(string value);
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        public T Value;
        public ConfigEntry(T defaultValue) => (Value, DefaultValue) = (defaultValue, defaultValue);
        /// <summary>
        /// Text that doesn't convert throws FormatException or InvalidCastException here, while
        /// BepInEx logs a warning and keeps the old value.
        /// </summary>
        public override void SetSerializedValue(string value) => Value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }

    public class ConfigFile
    {
        private readonly Dictionary<(string, string), ConfigEntryBase> entradas = new();
        public ConfigEntryBase this[string section, string key] => entradas[(section, key)];

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            (ConfigEntry<T>)(entradas[(section, key)] = new ConfigEntry<T>(defaultValue));
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        public ConfigFile Config { get; } = new();
        public abstract void Load();
    }
}
