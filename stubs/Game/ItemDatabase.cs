/* Stand-in for the game's item database asset: every item prefab by item ID. The level sets it
   as SingletonAsset<ItemDatabase>.Instance when it loads. */
using System.Collections.Generic;
using Zorro.Core;

public class ItemDatabase : SingletonAsset<ItemDatabase>
{
    public Dictionary<ushort, Item> itemLookup = new Dictionary<ushort, Item>();
}
