/*
 * At Start, assigns one render queue, 4000 by default, to this object's material and to each
 * direct child's material.
 */
using UnityEngine;

public class RenderFrontThanNGUI : MonoBehaviour
{
	[SerializeField] private int _RenderQueue = 4000;
	
	#region MonoBehaviour
	
	void Start()
	{
		renderer.material.renderQueue = _RenderQueue;
		
		Transform tr = transform;
		for ( int i = 0; i < tr.childCount; ++i )
		{
			tr.GetChild(i).gameObject.renderer.material.renderQueue = _RenderQueue;
		}
	}
	
	#endregion
}
