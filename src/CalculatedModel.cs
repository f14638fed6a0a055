/*
 * Holds one calculated value: the increase in rank points.
 */
using ZaldeTia;

public class CalculatedModel {
	public int increaseRankPoint;
}
