/*
 * Holds two integer amounts, exp and rankPoint, with no behavior.
 */
using UnityEngine;

public class ProposalResultPoint
{
    public int exp;
    public int rankPoint;
}
