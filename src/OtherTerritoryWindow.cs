/*
 * Wraps the detail view in a window: the first access to View creates it and registers it as the
 * root UI, and later accesses return the same instance.
 */
using UnityEngine;

public class OtherTerritoryWindow : WindowUI {
	private OtherTerritoryDetailView listView;

	public OtherTerritoryDetailView View {
		get {
			if(listView == null) {
				listView = SingletonBehaviour<UIManager>.Instance.GenerateUI<OtherTerritoryDetailView>("OtherTerritoryDetailView");
				SetRootUI(listView);
			}
			return listView;
		}
	}
}
