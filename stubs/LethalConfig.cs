// Stand-in for LethalConfig, the in-game settings menu for mods: it keeps the items that mods add,
// and an item sets its config entry's value as the menu's slider or check box would.
using System;
using System.Collections.Generic;
using System.Globalization;
using BepInEx.Configuration;
using LethalConfig.ConfigItems;
using LethalConfig.ConfigItems.Options;

namespace LethalConfig
{
    public static class LethalConfigManager
    {
        public static readonly List<BaseConfigItem> Items = new List<BaseConfigItem>();

        public static void AddConfigItem(BaseConfigItem configItem) => Items.Add(configItem);
    }
}

namespace LethalConfig.ConfigItems
{
    public abstract class BaseConfigItem
    {
        protected BaseConfigItem(ConfigEntryBase entry, bool requiresRestart)
        {
            Entry = entry;
            RequiresRestart = requiresRestart;
        }

        public ConfigEntryBase Entry { get; }

        public bool RequiresRestart { get; }

        // What the menu does when the player changes the item: the entry takes the new value.
        public virtual void SetValue(string text)
        {
            Entry.BoxedValue = Convert.ChangeType(text, Entry.SettingType, CultureInfo.InvariantCulture);
        }
    }

    public class BoolCheckBoxConfigItem : BaseConfigItem
    {
        public BoolCheckBoxConfigItem(ConfigEntry<bool> entry, bool requiresRestart) : base(entry, requiresRestart) { }
    }

    public class FloatSliderConfigItem : BaseConfigItem
    {
        public FloatSliderConfigItem(ConfigEntry<float> entry, FloatSliderOptions options) : base(entry, options.RequiresRestart)
        {
            Options = options;
        }

        public FloatSliderOptions Options { get; }

        // A slider cannot leave its range.
        public override void SetValue(string text)
        {
            Entry.BoxedValue = Math.Clamp(float.Parse(text, CultureInfo.InvariantCulture), Options.Min, Options.Max);
        }
    }
}

namespace LethalConfig.ConfigItems.Options
{
    public class FloatSliderOptions
    {
        public float Min { get; set; }
        public float Max { get; set; }
        public bool RequiresRestart { get; set; }
    }
}
