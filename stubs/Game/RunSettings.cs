/* Stand-in for the game's per-run settings: plain values by setting type, 0 when unset. */
using System.Collections.Generic;

public static class RunSettings
{
    public enum SETTINGTYPE
    {
        Difficulty
    }

    public static readonly Dictionary<SETTINGTYPE, int> values = new Dictionary<SETTINGTYPE, int>();

    public static int GetValue(SETTINGTYPE type, bool useDefault)
    {
        if (useDefault) return 0;
        return values.TryGetValue(type, out int value) ? value : 0;
    }
}
