/*
 * A serialized list of assets that can be looked up by object name; Dispose unloads each one
 * through AssetResources.
 */
using System;
using UnityEngine;
using System.Collections.Generic;


public class BindAsset : ScriptableObject, IDisposable
{
    public List<UnityEngine.Object> objects = new List<UnityEngine.Object>();
    
    public UnityEngine.Object Get(string name)
    {
        // Returns the first object with that name, or null when none matches.
        return objects.Find ((UnityEngine.Object o) => {
            return o.name == name;
        });
    }
    
    public void Dispose() {
        foreach (var o in objects)
        {
            AssetResources.Unload(o);
        }
    }
}
