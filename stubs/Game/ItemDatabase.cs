/* Stand-in for the game's item database asset: every item prefab by item ID. The game loads it
   once as SingletonAsset<ItemDatabase>.Instance; each level puts its item prefabs in. */
using System.Collections.Generic;
using Zorro.Core;

public class ItemDatabase : SingletonAsset<ItemDatabase>
{
    public Dictionary<ushort, Item> itemLookup = new Dictionary<ushort, Item>();
}
