/*
 * Static count that callers raise during a frame; every LateUpdate sets it back to zero.
 */
using UnityEngine;

public class NGUIAvatarCounter : MonoBehaviour
{
    private static int count = 0;

    public static int Count { get { return count; } }

    public static void Increase() { count++; }

    private static void Clear() { count = 0; }

    void LateUpdate()
    {
        Clear();
    }
}
