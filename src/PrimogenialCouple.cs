/*
 * Root of the couple tree built from a FamilyTreeModel; it holds only the top couples, created
 * once in the constructor.
 */
using rallaren;
using System.Collections.Generic;

public class PrimogenialCouple : Couple {
  private List<OffspringCouple> children;
  public override List<OffspringCouple> Children {
    get {
      return children;
    }
  }

  public PrimogenialCouple(FamilyTreeModel data) {
    children = data.children.BatchMap((CoupleData c) => new OffspringCouple(c));
  }
}
