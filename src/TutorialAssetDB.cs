/*
 * Holds named lists of slide page prefabs and a set of animation prefabs, both looked up by name.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// チュートリアルのスライド式アセットを保持するだけ
/// </summary>
public class TutorialAssetDB: ScriptableObject
{
  [Serializable]
  public class Slide
  {
    public string name;
    public List<Prefab> list = new List<Prefab>();
  }
  public Slide[] slides;
  public Prefab[] animations;
  
  public List<Prefab> FindSlide(string name)
  {
    // The first slide with a matching name is used. A miss logs an error and returns null.
    var slide = Array.Find(slides, c => c.name == name);
    if (slide == null)
    {
      Debug.LogError("Not found Pages - " + name);
      return null;
    }
    return slide.list;
  }

  public Prefab FindAnimation(string name)
  {
    // Matches on the prefab's GameObject name and returns null on a miss, without logging.
    return Array.Find(animations, c => c.gameObject.name == name);
  }

  public void ClearDB()
  {
    slides = null;
    animations = null;
  }
}
