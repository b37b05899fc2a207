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

    // The game's named layers, as its project settings hold them.
    public static void DefineLayers()
    {
        LayerMask.Define("Terrain", TerrainLayer);
        LayerMask.Define("Map", MapLayer);
        LayerMask.Define("Character", CharacterLayer);
    }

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
        RaycastHit hit;
        if (radius > 0f)
        {
            Vector3 delta = to - from;
            Physics.SphereCast(from, radius, delta.normalized, out hit, delta.magnitude, GetMask(layerType));
        }
        else
        {
            Physics.Linecast(from, to, out hit, GetMask(layerType), triggerInteraction);
        }
        return hit;
    }
}
