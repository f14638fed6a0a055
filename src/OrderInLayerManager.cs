/*
 * Converts a position inside the IngameTerritory collider's bounds into a SpriteRenderer sorting
 * order, so objects lower on screen, and further right within the same row, get higher orders. It
 * also finds the highest sorting order among a GameObject's sprites.
 */
using UnityEngine;

/// <summary>
/// FacilityとDecorationのオブジェクトが画面上手前に表示されるために、
/// SpriteRendererのOrderInLayerを場所に基づいて制御する。
/// </summary>
public class OrderInLayerManager
{
    /// <summary>
    /// OrderInLayerが設定できるレイヤ名
    /// </summary>
    public const string FacilityGroundLayerName = "FacilityGround";
    public const string ProjToGroundLayerName = "ProjectionToGround";
    public const string DefaultLayerName = "Default";
    public const string FacilityProductLayerName = "FacilityProduct";
    public const string ParticleLayerName = "Particle";

    /// <summary>
    /// The grid is row-major with 244 columns and 245 rows; each full row adds 244, so minOrderNum
    /// plus almost every cell fits under maxOrderNum, and the range stays within Unity's 16-bit
    /// sortingOrder limits.
    /// </summary>
    public const int minOrderNum = -28000;
    public const int maxOrderNum =  32000;

    /// <summary>
    /// IngameTerritory.Colliderのboundsを ySplitで(bounds.size.y / ySplit)、xSplitで(bounds.size.x / xSplit)に分ける。
    /// </summary>
    const int ySplit = 245;
    const int xSplit = 244;

    const float pixcelWidth = 1.0f;
    const float pixcelHeight = 1.0f;

    /// <summary>
    /// 配置位置からOrderInLayerからの値を取得する。
    /// </summary>
    /// <param name="pos">配置位置</param>
    /// <returns>OrderInLayerの値</returns>
    public static int CalculateOrderInLayer( Vector3 pos )
    {
        Collider feildCol = IngameTerritory.Instance.GetComponent<Collider>();
        Bounds bounds = feildCol.bounds;
        Vector2 leftTopOrigin = new Vector2( bounds.center.x - bounds.extents.x, bounds.center.y + bounds.extents.y );
        float width  = bounds.size.x;
        float height = bounds.size.y;

        // Bounds smaller than one unit in either direction are rejected and put the object at the
        // back with minOrderNum.
        if( width < pixcelWidth || height < pixcelHeight)
        {
            Debug.LogError( "Error: IngameTerritory.Collider.bounds is invalid." );
            return minOrderNum;
        }

        Vector2 posOffset = (Vector2)pos - leftTopOrigin;
        // Offsets are measured from the top-left corner; Abs mirrors points above or left of it
        // instead of making them negative. With width 100, height 100 and offset (50, -25): xPoint
        // = 122 and yPoint = 61, giving 122 + 61 × 244 − 28000 = −12994.
        int xPoint = (int)( xSplit * (Mathf.Abs( posOffset.x ) / width ) );
        int yPoint = (int)( ySplit * (Mathf.Abs( posOffset.y ) / height ) );
        // The clamp matters at the bottom edge, where yPoint = 245 gives 59780 − 28000 plus
        // xPoint, which can pass 32000.
        return Mathf.Clamp( xPoint + yPoint * xSplit + minOrderNum, minOrderNum, maxOrderNum );
    }

    /// <summary>
    /// gameObjが持つ子コンポーネントからOrderInLayerの最大値を取得する。
    /// </summary>
    /// <param name="gameObj">検索を行うGameObject</param>
    /// <returns>OrderInLayerの値</returns>
    public static int GetMaxOrderInLayer( GameObject gameObj )
    {
        // Starting from 0 means the result is 0 when there are no sprites or all sorting orders
        // are negative.
        int maxOrder = 0;
        SpriteRenderer[] allSpriteRenderers = gameObj.GetComponentsInChildren<SpriteRenderer>();
        foreach( var sr in allSpriteRenderers )
        {
            if( maxOrder < sr.sortingOrder )
            {
                maxOrder = sr.sortingOrder;
            }
        }
        return maxOrder;
    }
}
