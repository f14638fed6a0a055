/*
 * Empty base component from which FreeWalkArea and PathWithDirection both derive.
 */
using UnityEngine;

public abstract class GuideTerrainBase : MonoBehaviour
{
}
