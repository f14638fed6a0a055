/*
 * Wraps one CoupleData node below the root. Child couples are created on the first read of
 * Children and then reused, so the BloodLine and cards set on them stay attached. The Instantiate
 * methods create and keep the cards the layout positions. ApplyToDescendent visits this couple and
 * all its descendants level by level.
 */
using rallaren;
using System;
using System.Collections.Generic;
using UnityEngine;

public class OffspringCouple : Couple {
  private FamilyRecord bloodRelative;
  public FamilyRecord BloodRelative {
    get {
      return bloodRelative;
    }
  }

  private FamilyRecord spouse;
  public FamilyRecord Spouse {
    get {
      return spouse;
    }
  }

  private List<OffspringCouple> children;
  public override List<OffspringCouple> Children {
    get {
      // Built once from data.children, which must be non-null, then cached so every later pass
      // sees the same objects.
      return children = children ?? data.children.Map((CoupleData c) => new OffspringCouple(c)).ToList();
    }
  }
  protected CoupleData data;

  public bool IsBloodRelativeHead {
    get {
      return data.bloodRelative.isHead;
    }
  }

  public int BloodRelativeHeadGeneration {
    get {
      return data.bloodRelative.headGeneration;
    }
  }

  public bool IsSpouseHead {
    get {
      // Reads data.spouse unchecked; call only when HasSpouse is true.
      return data.spouse.isHead;
    }
  }

  public int SpouseHeadGeneration {
    get {
      return data.spouse.headGeneration;
    }
  }

  public bool IsAdopted {
    get {
      return data.isAdopted;
    }
  }

  public OffspringCouple(CoupleData data) {
    this.data = data;
  }

  public bool HasSpouse() {
    return data.spouse != null;
  }

  public FamilyRecord InstantiateBloodRelative(GameObject panel, GameObject prefab) {
    // A blood relative is Head or Other; a spouse is Head or Spouse.
    var relation = data.bloodRelative.isHead ? FamilyTreeRelationEnum.Head : FamilyTreeRelationEnum.Other;
    bloodRelative = InstantiateFamilyRecord(panel, prefab, data.bloodRelative, relation); ;
    return bloodRelative;
  }

  public FamilyRecord InstantiateSpouse(GameObject panel, GameObject prefab) {
    var relation = data.spouse.isHead ? FamilyTreeRelationEnum.Head : FamilyTreeRelationEnum.Spouse;
    spouse = InstantiateFamilyRecord(panel, prefab, data.spouse, relation); ;
    return spouse;
  }

  private FamilyRecord InstantiateFamilyRecord(GameObject panel, GameObject prefab, FamilyRecordData recordData, FamilyTreeRelationEnum relation) {
    var record = NGUITools.AddChild(panel, prefab).GetComponent<FamilyRecord>();
    record.Setup(recordData, relation);
    return record;
  }

  public void ApplyToDescendent(Action<OffspringCouple> action) {
    List<OffspringCouple> nextTargets = new List<OffspringCouple>() { this };

    List<OffspringCouple> targets;
    while (nextTargets.Count > 0) {
      targets = nextTargets;
      // The next level is gathered before the action runs, so each level finishes before the next
      // begins.
      nextTargets = targets.Map((c) => c.Children).Flatten().ToList();

      targets.Each(action);
      targets.Clear();
    }
  }
}
