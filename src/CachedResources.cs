/*
 * Wraps Resources.Load in a static cache that lasts the whole session; both public overloads go
 * through the private one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Resources.Load that remembers what it loaded, by type and path. Missing assets give null.
/// </summary>
public static class CachedResources
{
    static Dictionary<string, Object> cache = new Dictionary<string, Object>();

    public static Object Load(string path)
    {
        return Load(path, typeof(Object));
    }

    public static T Load<T>(string path) where T : Object
    {
        return Load(path, typeof(T)) as T;
    }

    static Object Load(string path, Type type)
    {
        // Type and path together form the key, so one path loaded as two types is cached twice.
        string key = type.FullName + ":" + path;
        Object asset;
        // The check for null uses Unity's equality, so a destroyed asset is loaded again.
        if (!cache.TryGetValue(key, out asset) || asset == null)
        {
            asset = Resources.Load(path, type);
            if (asset != null)
            {
                cache[key] = asset;
            }
        }
        return asset;
    }
}
