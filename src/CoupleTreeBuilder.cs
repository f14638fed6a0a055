/*
 * Prepares a couple tree for drawing by giving each couple a generation, a blood-line priority and
 * a family-line column. Build must run on the root first. It sets generations by depth, then links
 * a BloodLine from each parent to its children. Next it resolves priorities, starting from each
 * head couple in ascending head-generation order. Finally it reorders children by priority and
 * numbers family lines in a depth-first walk. FamilyTreeLayout reads the Generation and FamilyLine
 * set here, so layout has to come after Build.
 */
using rallaren;
using System;
using System.Collections.Generic;

public class CoupleTreeBuilder {

  public void Build(PrimogenialCouple root) {
    AssignGeneration(root);
    BuildFamilyLine(root);
  }

  private void AssignGeneration(PrimogenialCouple couple) {
    // depth is whatever ApplyToEachDepth passes with each level's list; the layout later uses
    // Generation minus one as the row.
    couple.ApplyToEachDepth((List<Couple> couples, int depth) => {
      couples.Each((c) => c.SetGeneration(depth));
    });
  }

  private void BuildFamilyLine(PrimogenialCouple root) {
    BuildBloodLine(root);
    RefineChildOrderInTree(root);
    AssignFamilyLine(root);
  }

  private void BuildBloodLine(PrimogenialCouple root) {
    InitBloodLine(root);
    Dictionary<int, OffspringCouple> headCouples = CollectHeadCouples(root);
    ResolveBloodLine(headCouples);
  }

  // BloodLineの構造を作る. 直系の子を親と連結し、子の家系の優先度を継承する.
  private static void InitBloodLine(PrimogenialCouple root) {
    root.AssignBloodLine(new BloodLine());
    root.ApplyToDescendent((parent) => {
      parent.Children.Each((child) => child.AssignBloodLine(parent.BloodLine.CreateChild()));
    });
  }

  private Dictionary<int, OffspringCouple> CollectHeadCouples(PrimogenialCouple root) {
    Dictionary<int, OffspringCouple> result = new Dictionary<int, OffspringCouple>();
    // Only offspring couples are searched; the root itself is never a head candidate.
    foreach (OffspringCouple child in root.Children) {
      child.ApplyToDescendent((c) => {
        // Keys are head generations, so Dictionary.Add throws if two records share one, e.g. a
        // blood relative and a spouse both marked generation 2.
        if (c.IsBloodRelativeHead) result.Add(c.BloodRelativeHeadGeneration, c);
        // HasSpouse is tested first because IsSpouseHead reads data.spouse and would throw on a
        // null spouse.
        if (c.HasSpouse() && c.IsSpouseHead) result.Add(c.SpouseHeadGeneration, c);
      });
    }
    return result;
  }

  private void ResolveBloodLine(Dictionary<int, OffspringCouple> headCouples) {
    // Sorting the keys fixes the resolve order, e.g. keys 3, 1, 2 are resolved as heads 1, 2, 3.
    List<int> sortedByGenerationAsc = headCouples.Keys.ToList();
    sortedByGenerationAsc.Sort();
    IEnumerable<OffspringCouple> orderedByGenerationAsc = sortedByGenerationAsc.Map((i) => headCouples[i]);
    foreach (OffspringCouple head in orderedByGenerationAsc) {
      RunBackAndResolveBloodLine(head.BloodLine);
    }
  }

  // 役職就任した日付順に優先度を決定し、戻りながら作った家系全てを優先家系にする
  private void RunBackAndResolveBloodLine(BloodLine bloodLine) {
    BloodLine current = bloodLine;
    // Climbs from the head toward the root and stops at the first line already resolved, so a
    // later head only resolves the stretch an earlier head did not reach. At the root Parent is
    // null and current stays put, so ResolvePriority must leave it resolved.
    while (!current.IsPriorityResolved()) {
      current.ResolvePriority();
      if (current.Parent != null) {
        current = current.Parent;
      }
    }
  }

  // 子作り順と優先度の一致しない弟妹と子達の訂正を行い、描画順を訂正する.
  private void RefineChildOrderInTree(PrimogenialCouple root) {
    root.ApplyToEachDepth((couples, depth) => {
      couples.Each((c) => c.SortChildByBloodLinePriority());
    });
  }

  // unity左上が0行 右にいくほど1,2と増える列の木
  private void AssignFamilyLine(PrimogenialCouple root) {
    int familyLine = 0;
    root.ApplyDepthFirst((c) => {
      if (c.BloodLine.Priority == 0) {
        c.SetFamilyLine(familyLine);  // 優先系統であればその時点の系統のまま
      } else {
        familyLine++;  // 優先度が落ちると系統と列がインクリメントする
        c.SetFamilyLine(familyLine);
      }
    });
  }
}
