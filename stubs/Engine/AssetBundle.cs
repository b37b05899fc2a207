/*
 * Stand-in for the engine's asset bundles, reading a plain text placeholder format of its own:
 * "material NAME shader=SHADER" makes a material, "object NAME" a GameObject (indented two spaces
 * under its parent), and "component TYPE member=value ..." a component on the object above it.
 * Values may name materials (comma-separated for arrays). Objects loaded from a bundle are assets:
 * they are not in the scene and run no messages until instantiated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private readonly List<Object> _assets = new List<Object>();

        /// <summary>
        /// Each call parses the file again and returns a separate bundle, even if the same file is
        /// already loaded. Unity instead refuses a bundle whose files are already loaded: it logs
        /// an error and returns null.
        /// </summary>
        public static AssetBundle LoadFromFile(string path)
        {
            try
            {
                return Parse(File.ReadAllLines(path), Path.GetFileName(path));
            }
            catch (Exception ex)
            {
                Debug.LogError($"Failed to read data for the AssetBundle '{path}': {ex.Message}");
                return null;
            }
        }

        private static AssetBundle Parse(string[] lines, string bundleName)
        {
            var bundle = new AssetBundle { name = bundleName };
            var materials = new Dictionary<string, Material>();
            var stack = new List<GameObject>();
            foreach (string raw in lines)
            {
                string line = raw.Split('#')[0].TrimEnd();
                if (line.Trim().Length == 0) continue;
                int depth = (line.Length - line.TrimStart().Length) / 2;
                string[] parts = line.Trim().Split(' ', 2);
                string rest = parts.Length > 1 ? parts[1] : "";
                switch (parts[0])
                {
                    case "material":
                        string[] m = rest.Split(' ');
                        string shader = m.Skip(1).Select(Pair).FirstOrDefault(p => p.key == "shader").value ?? "Hidden/Blank";
                        var mat = new Material(Shader.FromBundle(shader)) { name = m[0] };
                        materials[mat.name] = mat;
                        bundle._assets.Add(mat);
                        break;
                    case "object":
                        var go = new GameObject(rest) { isAsset = true };
                        stack.RemoveRange(depth, stack.Count - depth);
                        if (depth > 0) go.transform.SetParent(stack[depth - 1].transform, false);
                        else bundle._assets.Add(go);
                        stack.Add(go);
                        break;
                    case "component":
                        string[] c = rest.Split(' ');
                        Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(c[0])).FirstOrDefault(t => t != null)
                            ?? throw new InvalidDataException("Unknown component type " + c[0]);
                        Component comp = stack[depth - 1].AddComponent(type);
                        foreach (var (key, value) in c.Skip(1).Select(Pair)) Set(comp, key, value, materials);
                        break;
                    default:
                        throw new InvalidDataException("Unknown bundle line: " + line);
                }
            }
            return bundle;
        }

        private static (string key, string value) Pair(string token)
        {
            string[] kv = token.Split('=', 2);
            return (kv[0], kv.Length > 1 ? kv[1] : "");
        }

        private static void Set(Component comp, string key, string value, Dictionary<string, Material> materials)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = comp.GetType(); t != null; t = t.BaseType)
            {
                if (t.GetField(key, flags | BindingFlags.DeclaredOnly) is FieldInfo f)
                {
                    f.SetValue(comp, Convert(f.FieldType, value, materials));
                    return;
                }
                if (t.GetProperty(key, flags | BindingFlags.DeclaredOnly) is PropertyInfo p && p.CanWrite)
                {
                    p.SetValue(comp, Convert(p.PropertyType, value, materials));
                    return;
                }
            }
            throw new InvalidDataException($"{comp.GetType().Name} has no member {key}");
        }

        private static object Convert(Type type, string value, Dictionary<string, Material> materials)
        {
            if (type == typeof(Material)) return materials[value];
            if (type == typeof(Material[])) return value.Split(',').Select(v => materials[v]).ToArray();
            if (type.IsEnum) return Enum.Parse(type, value);
            return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        public Object[] LoadAllAssets() => _assets.ToArray();
    }
}
