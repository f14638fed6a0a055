/*
 * At Start, places this object's particle renderer either above everything via a sorting layer, or
 * just above its enclosing NGUI panel tree via render queue.
 */
using UnityEngine;

public class ParticleSortingLayer : MonoBehaviour
{
	private enum SortingType { TopOfAll, TopOfThisUI };
	[SerializeField] private SortingType sortingType;
	
	#region MonoBehaviour
	
	void Start()
	{
		if ( sortingType == SortingType.TopOfThisUI )
		{
			SettingTopOfThisUI();
		}
		else
		{
			SettingTopOfAll();
		}
	}
	
	#endregion

	private void SettingTopOfAll()
	{
		particleSystem.renderer.sortingLayerName = "Particle";
		particleSystem.renderer.sortingOrder = 1;
	}

	private void SettingTopOfThisUI()
	{
		UIPanel mainPanel = FindMainPanelInParents();
		// If no panel is found, the renderer keeps its current settings.
		if ( mainPanel != null )
		{
			int drawCallInterval = 99;
			Renderer renderer = particleSystem.renderer;
			renderer.sortingLayerName = "Default";
			renderer.sortingOrder = 0;
			// Example: a panel starting at queue 3000 gives the particles queue 3099.
			renderer.material.renderQueue = mainPanel.startingRenderQueue + drawCallInterval;
		}
	}

	// NGUI UI 최상위 패널(MainPanel)을 찾아낸다.
	private UIPanel FindMainPanelInParents()
	{
		UIPanel mainPanel = NGUITools.FindInParents<UIPanel>(gameObject);
		while( mainPanel != null )
		{
			Transform parentTransform = mainPanel.transform.parent;
			// Stops at a panel named MainPanel or at one with no parent; otherwise climbs to the
			// next UIPanel above.
			if ( parentTransform == null || mainPanel.gameObject.name == "MainPanel" )
			{
				break;
			}
			mainPanel = NGUITools.FindInParents<UIPanel>(parentTransform.gameObject);
		}
		return mainPanel;
	}
}
