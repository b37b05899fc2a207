/* Stand-in for the game's localisation table: key -> text per language. */
using System.Collections.Generic;

public static class LocalizedText
{
    public static Dictionary<string, List<string>> mainTable = new Dictionary<string, List<string>>();
}
