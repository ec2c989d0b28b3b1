/*
 * Looks up fixed English texts by key; some carry {0}, {1} or {2} slots for string.Format.
 */
using System.Collections.Generic;

public static class Language
{
    private static readonly Dictionary<string, string> texts = new Dictionary<string, string>
    {
        { "TIME_LEFT", "Time left: {0}" },
        { "EVENT_ENDED", "The event has ended" },
        { "RANKING_NOT_LOADED", "The ranking couldn't be loaded" },
        { "RANKING_WIN", "You placed {0}! Reward: {1} {2}" },
        { "YOU", "You" }
    };

    /// <summary>
    /// The game's text for the key
    /// </summary>
    public static string Get(string key)
    {
        // An unknown key throws KeyNotFoundException instead of giving null.
        return texts[key];
    }
}
