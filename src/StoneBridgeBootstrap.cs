/*
 * Installs bridges at startup. On Awake it scans every loaded assembly for concrete classes that
 * carry StoneBridgeAttribute and implement IStoneBridge. Each is created with its public
 * parameterless constructor, and Install is called on them in order of full type name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public sealed class StoneBridgeAttribute : Attribute
{
}

public sealed class StoneBridgeBootstrap : MonoBehaviour
{
    private void Awake()
    {
        foreach (IStoneBridge bridge in DiscoverBridges())
            bridge.Install();
    }

    private static IEnumerable<IStoneBridge> DiscoverBridges()
    {
        // Sorting by FullName makes the install order deterministic, so PointClickBridge installs
        // before TutorialBridge.
        return AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(GetTypes)
            .Where(type => type.IsClass
                && !type.IsAbstract
                && type.IsDefined(typeof(StoneBridgeAttribute), false)
                && typeof(IStoneBridge).IsAssignableFrom(type))
            .OrderBy(type => type.FullName)
            .Select(type => (IStoneBridge)Activator.CreateInstance(type));
    }

    private static IEnumerable<Type> GetTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException exception)
        {
            // When an assembly loads only in part, its types that did load are still scanned.
            return exception.Types.Where(type => type != null);
        }
    }
}
