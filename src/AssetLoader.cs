/*
 * Loads a bundle file that sits beside the plugin assembly, caches every asset in it under its
 * name and under a "0_Items/"-prefixed name, and hands them out through TryGetAsset, which the
 * Photon pool and the level spawner patch both use. Loading also rebinds the guidebook prefab's
 * materials to shaders found in the running game. Registration is a separate, later step:
 * EnsureGuidebookRegistered needs the cached prefab and a populated item database, puts the item
 * into the lookup under a free ID and adds its name and description to the localization table.
 * Each step is guarded by its own flag, so repeated calls do nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

namespace coopPlus;

/// <summary>
/// Loads the guidebook asset bundle, caches its assets, rebinds material shaders and
/// registers the coop guidebook item with the item database and localization table.
/// </summary>
public static class AssetLoader
{
    /// <summary>
    /// File name of the bundle, looked up in the same directory as the executing assembly.
    /// </summary>
    public const string BUNDLE_NAME = "guidebook";

    // ----- Guidebook_coop registration -----
    public const string GUIDEBOOK_COOP_KEY     = "Guidebook_coop";
    /// <summary>
    /// Fallback ID, used when the prefab's own itemID is 0 or already taken in the lookup.
    /// </summary>
    public const ushort GUIDEBOOK_COOP_ID      = 300;
    /// <summary>
    /// Serves both as the displayed name text and as the suffix of the NAME_ and DESC_ localization
    /// keys.
    /// </summary>
    public const string GUIDEBOOK_COOP_NAME_KEY = "COOP GUIDEBOOK";

    private static AssetBundle _bundle;
    /// <summary>
    /// Set before the load is attempted, so a missing or failed bundle is not tried again on later
    /// calls.
    /// </summary>
    private static bool _loaded;
    /// <summary>
    /// Set once both registration steps have run, even when RegisterGuidebookItem logged an error
    /// and returned early, so those steps run at most once.
    /// </summary>
    private static bool _registered;
    /// <summary>
    /// Holds the same object under the bare asset name and under "0_Items/" plus that name; a later
    /// asset with the same name overwrites the earlier entry.
    /// </summary>
    private static readonly Dictionary<string, UnityEngine.Object> _assets = new();

    /// <summary>
    /// True as soon as LoadGuidebook has been entered, even if the bundle then failed to load.
    /// </summary>
    public static bool IsLoaded => _loaded;

    public static void LoadGuidebook()
    {
        if (_loaded) return;
        _loaded = true;

        // The assembly's folder is the plugin folder; a null directory falls back to an empty
        // string, so the bundle name is then resolved relative to the current working directory.
        string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        string path = Path.Combine(dir ?? "", BUNDLE_NAME);
        if (!File.Exists(path))
        {
            coopPlusPlugin.Logger?.LogError($"[coopPlus/Guidebook] AssetBundle not found at: {path}");
            return;
        }

        // LoadFromFile returns null instead of throwing when the file cannot be loaded as a
        // bundle, hence the check below.
        _bundle = AssetBundle.LoadFromFile(path);
        if (_bundle == null)
        {
            coopPlusPlugin.Logger?.LogError($"[coopPlus/Guidebook] Failed to load AssetBundle: {path}");
            return;
        }

        // Each asset is cached under its own name and under the "0_Items/" prefab path.
        var all = _bundle.LoadAllAssets();
        foreach (var a in all)
        {
            // Null entries from LoadAllAssets are skipped so that a.name is never read on them.
            if (a == null) continue;
            _assets[a.name] = a;
            _assets["0_Items/" + a.name] = a; // some loaders request the network prefab path
        }

        coopPlusPlugin.Logger?.LogInfo($"[coopPlus/Guidebook] Bundle assets: " +
            string.Join(", ", _assets.Keys));

        // Rebinding here edits the cached prefab once at load; the spawner patch repeats it on
        // each level entry.
        if (TryGetAsset<GameObject>(GUIDEBOOK_COOP_KEY, out var prefab))
            RebindGuidebookMaterials(prefab);

        // Bundle is kept loaded for the plugin lifetime (_bundle field is intentionally not unloaded).
        coopPlusPlugin.Logger?.LogInfo($"[coopPlus/Guidebook] Bundle loaded, {_assets.Count} asset(s) cached (bundle held)");
    }

    /// <summary>
    /// Register <see cref="GUIDEBOOK_COOP_KEY"/> in ItemDatabase + emit item name / description
    /// localizations. Must run AFTER the bundle is loaded (LoadGuidebook) and AFTER ItemDatabase
    /// has populated itemLookup. Idempotent.
    /// </summary>
    public static void EnsureGuidebookRegistered()
    {
        if (_registered) return;
        // Returns without setting _registered when the prefab is not cached, so the next call
        // tries again.
        if (!TryGetAsset<GameObject>(GUIDEBOOK_COOP_KEY, out var prefab)) return;

        RegisterGuidebookItem(prefab);
        RegisterGuidebookLocalization();
        _registered = true;
    }

    private static void RegisterGuidebookItem(GameObject prefab)
    {
        var db = Zorro.Core.SingletonAsset<ItemDatabase>.Instance;
        if (db == null || db.itemLookup == null)
        {
            coopPlusPlugin.Logger?.LogError("[coopPlus/Guidebook] ItemDatabase not available — cannot register Guidebook_coop");
            return;
        }

        var item = prefab.GetComponent<Item>();
        if (item == null)
        {
            coopPlusPlugin.Logger?.LogError("[coopPlus/Guidebook] Guidebook_coop prefab has no Item component");
            return;
        }

        // The prefab's own ID is kept unless it is 0 or already used; e.g. an ID of 0 becomes 300,
        // and if 300 is also in the lookup, the lowest free ID from 1 upward is used.
        ushort id = item.itemID;
        if (id == 0 || db.itemLookup.ContainsKey(id))
        {
            id = GUIDEBOOK_COOP_ID;
            if (db.itemLookup.ContainsKey(id))
            {
                // Fall back to FindAvailableID only if 300 is also taken
                // (e.g. another mod registered the same ID).
                id = FindAvailableID(db.itemLookup);
            }
            coopPlusPlugin.Logger?.LogWarning($"[coopPlus/Guidebook] Reassigning Guidebook_coop itemID " +
                $"{item.itemID} → {id}");
        }

        item.itemID = id;
        // Indexer assignment rather than Add, so writing an ID that is already present overwrites
        // the entry instead of throwing.
        db.itemLookup[id] = item;
        coopPlusPlugin.Logger?.LogInfo($"[coopPlus/Guidebook] Registered Guidebook_coop as item ID {id}");
    }

    private static ushort FindAvailableID(Dictionary<ushort, Item> lookup)
    {
        // Linear scan starting at 1; 0 is returned only when every ID from 1 to 65534 is already
        // taken.
        for (ushort i = 1; i < ushort.MaxValue; i++)
            if (!lookup.ContainsKey(i)) return i;
        return 0;
    }

    private static void RegisterGuidebookLocalization()
    {
        string nameText = GUIDEBOOK_COOP_NAME_KEY;
        string descText = "A guidebook shared between friends.";

        // All 14 entries of each list hold the same text, so every position in the table row
        // returns it.
        var nameLangs = Enumerable.Repeat(nameText, 14).ToList();
        var descLangs = Enumerable.Repeat(descText, 14).ToList();

        // Table access and insertion are wrapped, so a failure here only logs, and the item
        // registration already made stays in effect.
        try
        {
            var main = LocalizedText.mainTable;
            // Existing keys are left untouched, so text already in the table wins over these
            // defaults.
            if (!main.ContainsKey("NAME_" + GUIDEBOOK_COOP_NAME_KEY))
            {
                main["NAME_" + GUIDEBOOK_COOP_NAME_KEY] = nameLangs;
                coopPlusPlugin.Logger?.LogInfo($"[coopPlus/Guidebook] Inserted localization NAME_{GUIDEBOOK_COOP_NAME_KEY}");
            }
            if (!main.ContainsKey("DESC_" + GUIDEBOOK_COOP_NAME_KEY))
            {
                main["DESC_" + GUIDEBOOK_COOP_NAME_KEY] = descLangs;
                coopPlusPlugin.Logger?.LogInfo($"[coopPlus/Guidebook] Inserted localization DESC_{GUIDEBOOK_COOP_NAME_KEY}");
            }
        }
        catch (Exception ex)
        {
            coopPlusPlugin.Logger?.LogError($"[coopPlus/Guidebook] Failed to register localization: {ex}");
        }
    }

    /// <summary>
    /// Returns false both for an unknown name and for an asset of another type; e.g. asking for a
    /// GameObject under a texture's name yields false with asset set to null.
    /// </summary>
    public static bool TryGetAsset<T>(string name, out T asset) where T : UnityEngine.Object
    {
        asset = null;
        if (!_assets.TryGetValue(name, out var obj)) return false;
        asset = obj as T;
        return asset != null;
    }

    // ===== Shader rebind =====
    // Materials in the bundle are rebound by name to the shaders loaded in the running game.
    // Each entry maps a prefab child path to the target shader; missing paths or components
    // are reported through Warn. Diagnostic logging is gated behind FatigueConsts.DebugMode.
    public static void RebindGuidebookMaterials(GameObject prefab)
    {
        // Shader.Find returns null for shaders the game has not loaded; a null target makes every
        // entry that uses it be skipped.
        var peakStandard = Shader.Find("W/Peak_Standard");
        var character    = Shader.Find("W/Character");
        var guidebook    = Shader.Find("W/Peak_Guidebook");
        var proceduralUI = Shader.Find("UI/Procedural UI Image");
        var smoke        = Shader.Find("SmokeParticle");

        if (smoke == null) coopPlusPlugin.Logger?.LogError("[coopPlus/Guidebook] No candidate smoke shader found — smoke VFX will render with fallback");
        else coopPlusPlugin.Logger?.LogInfo($"[coopPlus/Guidebook] Smoke shader resolved: '{smoke.name}'");

        if (proceduralUI == null) coopPlusPlugin.Logger?.LogWarning("[coopPlus/Guidebook] 'UI/Procedural UI Image' not loaded — border/seam rebind skipped");

        // Rebind list per item path. Order matters only for diagnostic clarity — paths are independent.
        var stockRebinds = new (string path, Shader target)[]
        {
            ("Book/Guidebook/Covers", peakStandard),
            ("Hand_L/Hand", character),
            ("Hand_R/Hand", character),
            ("Book/Guidebook/Rings", peakStandard),
            ("Book/Guidebook/Armature/Left/Previous/Pivot/Page0", guidebook),
            ("Book/Guidebook/Armature/Left/Pivot/Page1", guidebook),
            ("Book/Guidebook/Armature/Left/Pivot/Page2", guidebook),
            ("Book/Guidebook/Armature/Right/Pivot/Page3", guidebook),
            ("Book/Guidebook/Armature/Right/Pivot/Page4", guidebook),
            ("Book/Guidebook/Armature/Right/Next/Pivot/Page5", guidebook),
        };

        // Particle renderer rebind list — try ParticleSystemRenderer first, fall back to Renderer.
        var particleRebinds = new (string path, Shader target)[]
        {
            ("Particles/VFX_Smoke", smoke),
        };

        // UI Graphic rebind list — the shader is assigned to Graphic.material.
        var graphicRebinds = new (string path, Shader target)[]
        {
            ("Book/Canvas/Pages/Border", proceduralUI),
            ("Book/Canvas/Pages/Seam", proceduralUI),
        };

        // Rebinds particle children: it uses ParticleSystemRenderer.material and, only when that
        // component is missing, falls back to setting the shader on every non-null entry of
        // Renderer.sharedMaterials.
        void RebindParticleInPath(string path, Shader sh)
        {
            if (sh == null) return;
            var t = prefab.transform.Find(path);
            if (t == null) { Warn("Path not found", path); return; }
            var psr = t.GetComponent<ParticleSystemRenderer>();
            if (psr == null)
            {
                // No ParticleSystemRenderer: fall back to standard Renderer.sharedMaterials rebind.
                var r2 = t.GetComponent<Renderer>();
                if (r2 != null)
                {
                    foreach (var m in r2.sharedMaterials)
                    {
                        if (m == null) continue;
                        var oldShaderName = m.shader?.name ?? "NULL";
                        m.shader = sh;
                        if (FatigueConsts.DebugMode) coopPlusPlugin.Logger?.LogInfo($"[coopPlus/Guidebook] {path} (Renderer): material '{m.name}' shader '{oldShaderName}' → '{sh.name}'");
                    }
                }
                else Warn("No ParticleSystemRenderer or Renderer", path);
                return;
            }
            if (psr.material == null) { Warn("ParticleSystemRenderer has null material", path); return; }
            var origShaderName = psr.material.shader?.name ?? "NULL";
            psr.material.shader = sh;
            if (FatigueConsts.DebugMode) coopPlusPlugin.Logger?.LogInfo($"[coopPlus/Guidebook] {path} (ParticleSystemRenderer): material '{psr.material.name}' shader '{origShaderName}' → '{sh.name}'");
        }

        // Rebinds UI children by setting the shader on the material that the Graphic component
        // returns.
        void RebindGraphicAtPath(string path, Shader sh)
        {
            if (sh == null) return;
            var t = prefab.transform.Find(path);
            if (t == null) { Warn("Path not found", path); return; }
            var g = t.GetComponent<Graphic>();
            if (g == null) { Warn("No Graphic (UI component)", path); return; }
            var origShaderName = g.material?.shader?.name ?? "NULL";
            g.material.shader = sh;
            if (FatigueConsts.DebugMode) coopPlusPlugin.Logger?.LogInfo($"[coopPlus/Guidebook] {path}: Graphic material '{g.material.name}' shader '{origShaderName}' → '{sh.name}'");
        }

        // For stock entries, every non-null material in the renderer's sharedMaterials gets the
        // target shader, so a renderer with several material slots is fully rebound.
        foreach (var (path, target) in stockRebinds)
        {
            // A shader that was not found skips the entry without a warning, unlike a missing path
            // or renderer.
            if (target == null) { continue; }
            var t = prefab.transform.Find(path);
            if (t == null) { Warn("Path not found", path); continue; }

            var r = t.GetComponent<Renderer>();
            if (r == null) { Warn("No Renderer", path); continue; }

            foreach (var m in r.sharedMaterials)
            {
                if (m == null) continue;
                var oldShaderName = m.shader?.name ?? "NULL";
                m.shader = target;
                if (FatigueConsts.DebugMode) coopPlusPlugin.Logger?.LogInfo($"[coopPlus/Guidebook] {path}: material '{m.name}' shader '{oldShaderName}' → '{target.name}'");
            }
        }

        // Particle-then-Renderer rebind for particle children.
        foreach (var (path, sh) in particleRebinds) RebindParticleInPath(path, sh);

        // UI Image (Graphic) rebinds.
        foreach (var (path, sh) in graphicRebinds) RebindGraphicAtPath(path, sh);
    }

    /// <summary>
    /// Shared warning format for rebind problems; the child path comes first, then the reason.
    /// </summary>
    private static void Warn(string msg, string path)
    {
        coopPlusPlugin.Logger?.LogWarning($"[coopPlus/Guidebook] Path '{path}' {msg}");
    }
}
