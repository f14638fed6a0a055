/*
 * Holds an ordered VertexProperty array for a path, set in the inspector or replaced in code, and
 * read by index.
 */
using UnityEngine;

public class PathWithDirection : GuideTerrainBase
{
    [SerializeField] VertexProperty[] vertexes;

    // override after load routines
    public VertexProperty[] Vertexes { set { vertexes = value; } }

    public int Count { get { return vertexes.Length; } }

    public VertexProperty GetProperty(int index)
    {
        return vertexes[index];
    }
}
