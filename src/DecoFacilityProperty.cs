/*
 * Inspector data for a decoration facility: background sprites, objects grouped by draw depth,
 * tile and crossing UVs, fence pieces, a swing type and avatar slots. SetVertexPropertyPosition
 * runs from the component's context menu. It copies each avatar slot's local position into the
 * vertexProperty entry at the same index, so the two arrays line up. GetAvatarAnimationAssetPath
 * builds the resource path for the working animation.
 */
using System;
using UniRx;
using UnityEngine;


public class DecoFacilityProperty : MonoBehaviour
{
    public SpriteRenderer[] bgSprites;
    public GameObject[] shallowObjects;//表示が近くなるオブジェクト
    public GameObject[] deepObjects;//表示が遠くになるオブジェクト
    public GameObject[] middleObjects;//表示が遠くならないオブジェクト
    public string avatarAnimation;//施設で働いている時のアニメーションパス
    public SwingType swingType = SwingType.None;
    public UV[] warkableUV;//施設横断用UV施設クリック判定用
    public Fence fence;
    public UV[] localTile;
    public GameObject[] avatarPositions;
    public VertexProperty[] vertexProperty;
    
    public enum SwingType {
        None,
        Tree,
        Farm,
        CherryTree,
    }
    
    [Serializable]
    public struct UV
    {
        public int u;
        public int v;

    }
    
    [Serializable]
    public struct Fence
    {
        public GameObject[] props;
        public GameObject[] leftCrossPieces;//柵を横断するのに使う衝突判定
        public GameObject[] RightCrossPieces;
    }
    
    ///<summary>
    ///avatarPositionsのローカル座標をvertexPropertyに反映する
    /// </summary>
    [ContextMenu("SetAvatarPositions")]
    public void SetVertexPropertyPosition()
    {
        int avatarCount = avatarPositions.Length;
        
        if(avatarCount == 0) {
            return;
        }
        
        // Grows the array to one entry per avatar slot. Array.Resize keeps the existing entries,
        // and the array is never shrunk here.
        if(vertexProperty.Length < avatarCount)
        {
            Array.Resize(ref vertexProperty, avatarCount);
        }
        
        for(int i = 0; i < avatarCount; ++i)
        {
            var position = avatarPositions[i];
            // An empty slot leaves its entry unchanged; only x and y are copied, never z.
            if(position == null)
                continue;
            
            var localPosition = position.transform.localPosition;
            vertexProperty[i].vertex.x = localPosition.x;
            vertexProperty[i].vertex.y = localPosition.y;
        }
    }
    
    public string GetAvatarAnimationAssetPath()
    {
        // For example, avatarAnimation "tree01" gives "AvatarAnimations/tree01".
        return "AvatarAnimations/" + avatarAnimation;
    }
}
