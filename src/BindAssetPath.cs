/*
 * Pairs a main asset path with named part paths; adding a key that is already present throws.
 */
using UnityEngine;
using System.Collections.Generic;

public class BindAssetPath
{
    public string assetPath;
    public Dictionary<string, string> partsPathList;
    
    public BindAssetPath() {
        partsPathList = new Dictionary<string, string>();
    }
    
    public void AddPartsPath(string key, string value) {
        partsPathList.Add(key, value);
    }
}
