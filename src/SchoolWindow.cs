/*
 * Window that hosts the school list view, creating it lazily on Start or on the first read of View
 * and setting it as root; ListView returns the field as is, so it can be null before either runs.
 */
using UnityEngine;

public class SchoolWindow : WindowUI {
    private SchoolView listView;

    public SchoolView ListView {
        get { return listView; }
    }

    private void Start() {
        if (listView == null) {
            listView = SingletonBehaviour<UIManager>.Instance.GenerateUI<SchoolView>("SchoolView");
            SetRootUI(listView);
        }
    }

    public SchoolView View {
        get {
            if(listView == null) {
                listView = SingletonBehaviour<UIManager>.Instance.GenerateUI<SchoolView>("SchoolView");
                SetRootUI(listView);
            }
            return listView; }
    }
}
