/*
 * Stand-in for the host's configuration database (Torderel.ConfigDB). Components, their
 * program, config, log and data directories and their settings keys come from the
 * <Component> elements of HostSettings.xml. Changed entry values live as long as the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Torderel.ConfigDB
{
    public enum ConfigKeySection
    {
        Settings
    }

    public interface IConfigEntry
    {
        object Value { get; set; }
    }

    public interface IConfigKey
    {
        IConfigKey GetKey(string name);
        IConfigEntry GetEntry(string name);
    }

    public interface IConfigAvailableDirectory
    {
        string PathDnc { get; }
    }

    public interface IConfigDataCategory
    {
        IConfigAvailableDirectory GetActiveDirectory();
    }

    public interface IConfigComponent
    {
        string LogPath { get; }
        string ConfigPath { get; }
        string ProgPath { get; }
        IConfigDataCategory GetDataCategory(string category);
        IConfigKey GetAppSectionCurrentUser(ConfigKeySection section);
    }

    public interface IConfigProduct
    {
        string ProductName { get; }
        string ProductVersion { get; }
        IConfigKey GetAppSectionMachine(ConfigKeySection section);
    }

    public interface IConfigDBBase
    {
        IConfigComponent GetComponent(string componentId);
    }

    /// <summary>The host service that Globals.ConfigDBManager returns.</summary>
    public class ConfigDBManager
    {
        public ConfigDBManager(HostSettings settings)
        {
            ConfigDB = new ConfigDBBase(settings.Root);
        }

        public object ConfigDB { get; private set; }
    }

    internal class ConfigDBBase : IConfigDBBase
    {
        private readonly XElement _root;
        private readonly Dictionary<string, Component> _components = new Dictionary<string, Component>();

        public ConfigDBBase(XElement root) { _root = root; }

        public IConfigComponent GetComponent(string componentId)
        {
            lock (_components)
            {
                Component component;
                if (!_components.TryGetValue(componentId, out component))
                {
                    var el = _root.Elements("Component").FirstOrDefault(e => (string)e.Attribute("Id") == componentId);
                    if (el == null)
                    {
                        throw new InvalidOperationException("ConfigDB: component '" + componentId + "' is not registered");
                    }
                    component = new Component(el);
                    _components[componentId] = component;
                }
                return component;
            }
        }
    }

    internal class Component : IConfigComponent, IConfigProduct
    {
        private readonly XElement _el;
        private readonly Key _settings;

        public Component(XElement el)
        {
            _el = el;
            _settings = new Key(el.Element("Settings") ?? new XElement("Settings"));
        }

        private string PathOf(string attribute)
        {
            var value = (string)_el.Attribute(attribute);
            if (value == null) throw new InvalidOperationException("ConfigDB: " + attribute + " is not set");
            return HostSettings.ExpandPath(value);
        }

        public string LogPath => PathOf("LogPath");
        public string ConfigPath => PathOf("ConfigPath");
        public string ProgPath => PathOf("ProgPath");
        public string ProductName => (string)_el.Attribute("ProductName");
        public string ProductVersion => (string)_el.Attribute("ProductVersion");

        public IConfigDataCategory GetDataCategory(string category)
        {
            var el = _el.Elements("DataCategory").FirstOrDefault(e => string.Equals((string)e.Attribute("Name"), category, StringComparison.OrdinalIgnoreCase));
            if (el == null) throw new InvalidOperationException("ConfigDB: data category '" + category + "' is not set");
            return new DataCategory(HostSettings.ExpandPath((string)el.Attribute("Path")));
        }

        public IConfigKey GetAppSectionCurrentUser(ConfigKeySection section) => _settings;
        public IConfigKey GetAppSectionMachine(ConfigKeySection section) => _settings;
    }

    internal class DataCategory : IConfigDataCategory, IConfigAvailableDirectory
    {
        public DataCategory(string path) { PathDnc = path; }
        public string PathDnc { get; private set; }
        public IConfigAvailableDirectory GetActiveDirectory() => this;
    }

    internal class Key : IConfigKey
    {
        private readonly XElement _el;
        public Key(XElement el) { _el = el; }

        public IConfigKey GetKey(string name)
        {
            var el = _el.Elements("Key").FirstOrDefault(e => (string)e.Attribute("Name") == name);
            if (el == null) { el = new XElement("Key", new XAttribute("Name", name)); _el.Add(el); }
            return new Key(el);
        }

        public IConfigEntry GetEntry(string name)
        {
            var el = _el.Elements("Entry").FirstOrDefault(e => (string)e.Attribute("Name") == name);
            return el == null ? null : new Entry(el);
        }
    }

    internal class Entry : IConfigEntry
    {
        private readonly XElement _el;
        public Entry(XElement el) { _el = el; }

        public object Value
        {
            get { return (string)_el.Attribute("Value"); }
            set { _el.SetAttributeValue("Value", value == null ? null : Convert.ToString(value)); }
        }
    }
}
