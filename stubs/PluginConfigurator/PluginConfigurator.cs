// Stand-in for PluginConfigurator (PluginConfigurator.dll), the in-game settings menu, which
// can't be had here. It holds only the members that the plug-in calls, and keeps each panel's
// fields so that the host's menu can find one by its id and set it as a player does.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PluginConfig.API
{
    public class PluginConfigurator
    {
        /// <summary>
        /// Every configurator that the menu lists, by id.
        /// </summary>
        public static readonly Dictionary<string, PluginConfigurator> All = new Dictionary<string, PluginConfigurator>();

        private PluginConfigurator(string displayName, string guid)
        {
            rootPanel = new ConfigPanel(null, displayName, guid);
        }

        public ConfigPanel rootPanel { get; }

        public static PluginConfigurator Create(string displayName, string guid)
        {
            PluginConfigurator configurator = new PluginConfigurator(displayName, guid);
            All[guid] = configurator;
            return configurator;
        }
    }

    public abstract class ConfigField
    {
        protected ConfigField(ConfigPanel parentPanel, string guid)
        {
            this.guid = guid;
            parentPanel?.fields.Add(this);
        }

        public string guid { get; }
    }

    public class ConfigPanel : ConfigField
    {
        internal readonly List<ConfigField> fields = new List<ConfigField>();

        public ConfigPanel(ConfigPanel parentPanel, string displayName, string guid)
            : base(parentPanel, guid)
        {
        }

        /// <summary>
        /// The field or sub-panel of this panel that has the id.
        /// </summary>
        public T Find<T>(string guid) where T : ConfigField => fields.OfType<T>().First(field => field.guid == guid);
    }
}

namespace PluginConfig.API.Decorators
{
    public class ConfigHeader : ConfigField
    {
        public ConfigHeader(ConfigPanel parentPanel, string text, int textSize)
            : base(parentPanel, null)
        {
        }
    }
}

namespace PluginConfig.API.Fields
{
    public class BoolField : ConfigField
    {
        public BoolField(ConfigPanel parentPanel, string displayName, string guid, bool defaultValue)
            : base(parentPanel, guid)
        {
            value = defaultValue;
        }

        public bool value { get; set; }
    }

    public class IntField : ConfigField
    {
        private readonly int _minimumValue;
        private readonly int _maximumValue;
        private int _value;

        public IntField(ConfigPanel parentPanel, string displayName, string guid, int defaultValue, int minimumValue, int maximumValue, bool saveToConfig)
            : base(parentPanel, guid)
        {
            _minimumValue = minimumValue;
            _maximumValue = maximumValue;
            value = defaultValue;
        }

        /// <summary>
        /// Kept within the field's minimum and maximum.
        /// </summary>
        public int value
        {
            get => _value;
            set => _value = Math.Min(_maximumValue, Math.Max(_minimumValue, value));
        }
    }
}
