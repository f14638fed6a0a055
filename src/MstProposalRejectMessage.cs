/*
 * Proposal rejection messages with a personality value and a Selectable or Marry category.
 * FindByID returns the first row with the id or null.
 */
using System;

public class MstProposalRejectMessage {
  public enum Category {
    Selectable  = 0,
    Marry       = 1,
  }

  public int id;
  public int personality;
  public string message;
  public Category category;

  public static MstProposalRejectMessage FindByID(int id) {
    return Array.Find(Mst.Instance.mstProposalRejectMessage, rejectMessage => {
      return rejectMessage.id == id;
    });
  }
}
