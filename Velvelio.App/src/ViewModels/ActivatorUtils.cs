/*
 * Creates an object from a type name with its parameterless constructor, first through
 * Type.GetType and then by scanning every assembly loaded in the current app domain, throwing
 * ArgumentException when no assembly defines the name.
 */
using System;

namespace Velvelio.App.ViewModels
{
    public static class ActivatorUtils
    {
        public static T MakeInstance<T>(string fullyQualifiedName)
        {
            return (T) MakeInstance(fullyQualifiedName);
        }

        public static object? MakeInstance(string fullyQualifiedName)
        {
            var type = Type.GetType(fullyQualifiedName);
            if (type != null)
            {
                return Activator.CreateInstance(type);
            }

            // The first loaded assembly that defines the name wins.
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in assemblies)
            {
                type = assembly.GetType(fullyQualifiedName);
                if (type != null)
                    return Activator.CreateInstance(type);
            }

            throw new ArgumentException("Type " + fullyQualifiedName + " not found");
        }
    }
}
