using UnityEngine;
using System;

/// <summary>
/// General Utilities class.  This class includes extension methods of the Unity built-in classes.
/// The usage of these methods is same as built-in methods.
/// For example:
///
///  listItem.SearchTransformWithNameContaining("Test")
/// </summary>
public static class GeneralUtilities
{
	/// <summary>
	/// Returns the first direct child whose name contains targetString, or null. Grandchildren are
	/// not searched, and the match is case-sensitive.
	/// </summary>
	public static Transform SearchTransformWithNameContaining(this Transform searchParent, string targetString)
	{
		foreach (Transform child in searchParent)
		{
			if(child.name.Contains(targetString))
				return child;
		}
		
		return null;
	}
}
