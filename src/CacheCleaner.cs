/*
 * Removes old cache files with a given extension under one directory, at most once every few days,
 * or deletes the whole directory on a background thread. Ninja's StartCoroutineAsync runs the
 * clear off the main thread and then returns to Unity.
 */
using System;
using System.IO;

using System.Collections;
using UnityEngine;
using CielaSpike;

public class CacheCleaner
{
    public int expiredDays = 14;

    private DateTime? lastCacheCleanup;
    private string targetDirectory;
    private string targetExt;
    
    public CacheCleaner(string targetDirectory, string targetExt)
    {
        this.targetDirectory = targetDirectory;
        this.targetExt = targetExt;
    }

    public void TryCleanup()
    {
        // TimeSpan.Days counts whole days only, so after the first run another cleanup needs at
        // least 48 hours to pass.
        if (lastCacheCleanup == null || (DateTime.Now - lastCacheCleanup.Value).Days > 1)
        {
            Cleanup();
            lastCacheCleanup = DateTime.Now;
        }
    }

    public void Cleanup()
    {
        if(!Directory.Exists(targetDirectory))
            return;

        Debug.Log("Cleanup local cache : " + targetDirectory);

        // The search includes subdirectories.
        string[] files = Directory.GetFiles(targetDirectory, "*." + targetExt, SearchOption.AllDirectories);
        foreach(string file in files)
        {
            DateTime lastWriteTime = File.GetLastAccessTime(file);
            // Example: with the default 14, a file last accessed 15 whole days ago is deleted.
            if((DateTime.Now - lastWriteTime).Days > expiredDays)
            {
                try
                {
                    File.Delete(file);
                }
                catch
                {
                    // A failed delete is only logged, and the loop moves on.
                    Debug.LogWarning("Cache Cleaner delete failed : " + file);
                }
            }
        }
    }

    public void CacheAllClear()
    {
        if(Directory.Exists(targetDirectory))
            Directory.Delete(targetDirectory, true);
        else
            Debug.Log("Not exist cache directory : " + targetDirectory);
    }
    
    public Coroutine CacheAllClearAsync(MonoBehaviour runner)
    {
        return runner.StartCoroutineAsync(RunClear());
    }

    private IEnumerator RunClear()
    {
        CacheAllClear();
        
        // Switches back to the Unity main thread before the coroutine ends.
        yield return Ninja.JumpToUnity;
    }
}
