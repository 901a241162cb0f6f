using BepInEx.Configuration;
using UnityEngine;

namespace LostInTransitLegacy.Content {
  public abstract class ContentBase {
    public abstract string Name { get; }
    public abstract string ConfigSection { get; }

    public abstract void Init();

    public virtual bool EnabledByDefault => true;

    /// <summary>
    /// Reads the value once; later edits to the config file do not reach the returned copy.
    /// </summary>
    protected T Bind<T>(string key, T defaultValue, string description) {
      return LostInTransitLegacy.Main.Instance.Config.Bind(ConfigSection, key, defaultValue, description).Value;
    }

    /// <summary>
    /// Returns the live entry so callers can read the current value at use time.
    /// </summary>
    protected ConfigEntry<T> BindEntry<T>(string key, T defaultValue, string description) {
      return LostInTransitLegacy.Main.Instance.Config.Bind(ConfigSection, key, defaultValue, description);
    }
  }
}
