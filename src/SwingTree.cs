/*
 * Sets a random _Offset on the materials of swaying objects so their shader animation starts at
 * different points. The offset is chosen once in Start. Renderers added later through AddRenderers
 * get the current offset, which is zero if Start has not run yet.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class SwingTree : MonoBehaviour
{
    [SerializeField]
    private GameObject[] objects;
    
    public GameObject[] Objects
    {
        get
        {
            return objects;
        }
    }
    
    private float offset;
    
    private List<SpriteRenderer> additionalRenderers = new List<SpriteRenderer>();
    
    void Start()
    {
        // Random.value is in [0,1], so the offset is between 0 and 30; for example, 0.5 gives 15.
        offset = UnityEngine.Random.value * 30.0f;
        
        // shader切り替え
        foreach(var o in objects)
        {
            if(o == null || o.renderer == null)
                continue;
            
            InitShader(o.renderer.material);
        }
    }
    
    void InitShader(Material material)
    {
        material.SetFloat("_Offset", offset);   
    }
    
    /// <summary>
    /// _Offsetを利用して、揺れ木アニメーションの始点をオブジェクト間でずらす
    /// </summary>
    public void AddRenderers(SpriteRenderer[] renderers)
    {
        // The whole list is set again on every call, so earlier renderers get the offset again.
        additionalRenderers.AddRange(renderers);
        
        foreach(var r in additionalRenderers)
        {
            InitShader(r.material);
        }
    }
}
