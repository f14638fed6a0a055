/*
 * Picks a random point inside a rectangular walking area laid out along the territory's U and V
 * axes, keeping it away from given avatar positions. The area is split into four half-size
 * quadrants. When more than one position is given, the quadrant holding the fewest of them is
 * chosen; otherwise the quadrant is random. Up to three random points in that quadrant are tried,
 * and the first one more than 24 units from every position is returned, or the last try if none
 * qualifies.
 */
using UnityEngine;
using System.Collections.Generic;

public class FreeWalkArea : GuideTerrainBase
{
    enum AreaDir
    {
        Top = 0, Left, Right, Bottom
    }

    [SerializeField] Vector2 localAreaBase;
    [SerializeField] Vector2 localAreaSize;

    public Vector2 LocalAreaBase { get { return localAreaBase; } }
    public Vector2 LocalAreaSize { get { return localAreaSize; } }

    int CountInArea(List<Vector2> positions, Vector2 areaBase, Vector2 areaSize)
    {
        int result = 0;
        foreach (var pos in positions) {
            if (InsideArea(pos, areaBase, areaSize)) { result++; }
        }

        return result;
    }

    bool InsideArea(Vector2 pos, Vector2 areaBase, Vector2 areaSize)
    {
        // Converts the world point into this object's local space, shifts it by the grid origin
        // and the quadrant base, then maps it to UV. The bounds are inclusive, so a point on a
        // shared edge counts for both neighbouring quadrants.
        var relative = (Vector2)transform.InverseTransformPoint(pos);
        relative += (Vector2)TerritorySettings.gridBase;
        relative -= areaBase;
        var uv = (Vector2)TerritorySettings.transformToUV(relative);

        if (uv.x < 0 || uv.y < 0) { return false; }
        if (uv.x > areaSize.x || uv.y > areaSize.y) { return false; }

        return true;
    }

    public Vector2 GetRandomTargetPos(List<GameObject> objs, Transform baseTransform = null)
    {
        var poss = new List<Vector2>();
        foreach (var obj in objs) {
            poss.Add((Vector2)obj.transform.position);
        }

        return GetRandomTargetPos(poss, baseTransform);
    }

    public Vector2 GetRandomTargetPos(List<Vector2> worldPositions, Transform baseTransform = null)
    {
        var areaBase = localAreaBase;
        var areaSize = localAreaSize;

        // Each quadrant spans half the area along U and along V; diffU and diffV are those
        // half-lengths as XY offsets.
        var halfSize = 0.5f * areaSize;
        var diffU = (Vector2)(halfSize.x * TerritorySettings.axisU);
        var diffV = (Vector2)(halfSize.y * TerritorySettings.axisV);

        // The order matters: AreaDir values 0 to 3 are used as indexes into this array.
        var bases = new Vector2[] {
            areaBase,
            areaBase + diffU,
            areaBase + diffV,
            areaBase + diffU + diffV
        };

        int determineSuccessIndex = 0;

        if (worldPositions.Count > 1) {
            var sort = new List<Pair>();
            sort.Add(new Pair(AreaDir.Top, CountInArea(worldPositions, bases[0], halfSize)));
            sort.Add(new Pair(AreaDir.Left, CountInArea(worldPositions, bases[1], halfSize)));
            sort.Add(new Pair(AreaDir.Right, CountInArea(worldPositions, bases[2], halfSize)));
            sort.Add(new Pair(AreaDir.Bottom, CountInArea(worldPositions, bases[3], halfSize)));

            // Sorted by ascending count. For example, counts of Top 3, Left 0, Right 2 and Bottom
            // 1 pick Left, which is bases[1], areaBase + diffU. List.Sort is not stable, so ties
            // fall to whatever order it leaves.
            sort.Sort((l, r) => l.count - r.count);
            determineSuccessIndex = (int)sort[0].dir;

        } else {
            // Zero or one position; the int overload of Random.Range excludes its max, so this
            // gives 0 to 3.
            determineSuccessIndex = Random.Range(0, bases.Length);
        }



        var localBase = bases[determineSuccessIndex];

        var result = localBase;
        int trial = 3;
        float minDist = 24f; // minimum dist between nearest avatars.

        for (int i = 0; i < trial; ++i) {

            var samplePosInWorld = SamplingWorldUVPos(halfSize);
            // Removing gridBase turns the sample into an offset from the quadrant base, the
            // reverse of the shift made in InsideArea.
            var sample = (Vector2)(samplePosInWorld - TerritorySettings.gridBase);
            result = localBase + sample;

            // if relative result on localBase not crushed with positions in minDist,
            // result has ok. usually return first one.
            var worldResult = (baseTransform == null) ? result :
                (Vector2)baseTransform.TransformPoint(result);
            // When baseTransform is given, it maps the local result to world space for this
            // distance test only; the local result is what gets returned.
            if (!worldPositions.Exists((p) => Vector3.Distance(p, worldResult) <= minDist)) {
                break;
            }
        }

        return result;
    }

    Vector3 SamplingWorldUVPos(Vector2 size)
    {
        float us = Random.Range(0f, size.x);
        float vs = Random.Range(0f, size.y);
        return TerritorySettings.transformToXY(us, vs);
    }

    class Pair
    {
        public AreaDir dir; public int count;
        public Pair(AreaDir dir, int count) {
            this.dir = dir; this.count = count;
        }
    }
}
