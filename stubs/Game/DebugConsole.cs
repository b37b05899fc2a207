/* Stand-in for the game library's command console: every public static method marked
   [ConsoleCommand] in the loaded assemblies is a command, run by typing its name (or
   Type.Method) followed by its arguments, separated by spaces. */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Zorro.Core.CLI
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ConsoleCommandAttribute : Attribute
    {
    }

    public static class DebugConsole
    {
        public static IEnumerable<MethodInfo> Commands()
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic) continue;
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types.Where(t => t != null).ToArray();
                }
                foreach (Type type in types)
                {
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
                    {
                        if (method.IsDefined(typeof(ConsoleCommandAttribute), false)) yield return method;
                    }
                }
            }
        }

        public static bool Run(string typed)
        {
            string[] words = (typed ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return false;

            string name = words[0];
            MethodInfo command = Commands().FirstOrDefault(m =>
                string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(m.DeclaringType.Name + "." + m.Name, name, StringComparison.OrdinalIgnoreCase));
            ParameterInfo[] parameters = command?.GetParameters();
            if (command == null || parameters.Length != words.Length - 1)
            {
                Debug.LogWarning($"Unknown console command: {typed}");
                return false;
            }

            object[] args = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                Type type = parameters[i].ParameterType;
                args[i] = type.IsEnum
                    ? Enum.Parse(type, words[i + 1], true)
                    : Convert.ChangeType(words[i + 1], type, CultureInfo.InvariantCulture);
            }
            command.Invoke(null, args);
            return true;
        }
    }
}
