/*
 * Stored record holding one created flag per id, format version 1.
 */
using UnityEngine;

public class RecipeRecord : StorageRecord
{
	public const int VERSION = 1;

	public bool created;
}
