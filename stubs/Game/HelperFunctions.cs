/* Stand-in for the game's physics helpers: named layer groups and a line check against them.
   The level puts its terrain, map and character colliders on the layers below. */
using UnityEngine;

public static class HelperFunctions
{
    public enum LayerType
    {
        AllPhysical,
        TerrainMap,
        Terrain,
        Map,
        Character
    }

    public const int DefaultLayer = 0;
    public const int TerrainLayer = 9;
    public const int MapLayer = 10;
    public const int CharacterLayer = 11;

    public static int GetMask(LayerType layerType)
    {
        switch (layerType)
        {
            case LayerType.TerrainMap: return (1 << TerrainLayer) | (1 << MapLayer);
            case LayerType.Terrain: return 1 << TerrainLayer;
            case LayerType.Map: return 1 << MapLayer;
            case LayerType.Character: return 1 << CharacterLayer;
            default: return (1 << DefaultLayer) | (1 << TerrainLayer) | (1 << MapLayer) | (1 << CharacterLayer);
        }
    }

    public static RaycastHit LineCheck(Vector3 from, Vector3 to, LayerType layerType, float radius = 0f, QueryTriggerInteraction triggerInteraction = QueryTriggerInteraction.Ignore)
    {
        Physics.Linecast(from, to, out RaycastHit hit, GetMask(layerType), triggerInteraction);
        return hit;
    }
}
