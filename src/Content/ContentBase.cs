using BepInEx.Configuration;
using R2API;
using RoR2;
using System;
using UnityEngine;

namespace LostInTransitLegacy.Content
{
    /// <summary>
    /// Base for every content type. Subclasses give a Name and config section, and build themselves
    /// in Init.
    /// </summary>
    public abstract class ContentBase
    {
        public abstract string Name { get; }
        public abstract string ConfigSection { get; }

        /// <summary>
        /// Values read with Bind are fixed when Init runs. Later edits to the config file only
        /// reach code that uses BindEntry.
        /// </summary>
        public abstract void Init();

        /// <summary>Name without any characters the config file can't hold.</summary>
        protected string ConfigName
        {
            get
            {
                var ret = Name;
                // Strips =, newline, tab, backslash, both quote marks and square brackets.
                // Example: "A [B]" becomes "A B".
                var invalid = "=\n\t\\\"'[]";
                for (var i = 0; i < invalid.Length; i++) ret = ret.Replace("" + invalid[i], "");
                return ret;
            }
        }

        /// <summary>Whether this content is enabled by default.</summary>
        public virtual bool EnabledByDefault => true;

        /// <summary>Registers a config value.</summary>
        protected T Bind<T>(string key, T defaultValue, string description) => Main.Instance.Config.Bind(ConfigSection, key, defaultValue, description).Value;
        /// <summary>Registers a configuration entry and returns it, to follow its value's changes.</summary>
        protected ConfigEntry<T> BindEntry<T>(string key, T defaultValue, string description) => Main.Instance.Config.Bind(ConfigSection, key, defaultValue, description);

        /// <summary>Creates a new BuffDef using LIT's default naming format.</summary>
        protected static BuffDef CreateBuff(string name, Sprite icon, Color color, bool canStack, bool isDebuff = false, bool isCooldown = false)
        {
            // The name gets the "bdLITLegacy" prefix, and the buff is registered before it is
            // returned.
            var buff = ScriptableObject.CreateInstance<BuffDef>();
            buff.name = "bdLITLegacy" + name;
            buff.iconSprite = icon;
            buff.buffColor = color;
            buff.canStack = canStack;
            buff.isDebuff = isDebuff;
            buff.isCooldown = isCooldown;

            ContentAddition.AddBuffDef(buff);
            return buff;
        }
    }
}
