/*
 * Builds a scrollable list of announcements, either all of them or only event ones. Initialize
 * sets the filter and the refresh flag and must run before the Start coroutine reads them. When
 * refresh is set, Start shows a loading icon, asks the ingame controller to update its
 * announcements, and polls each frame until the update is done. It then copies the matching models
 * into a list, instantiates one item per model, and stacks the items by their reported heights, or
 * shows the empty-state label when nothing matches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnnouncementView : BaseUI {
	/// <summary>
	/// Vertical gap in pixels that Reposition adds after each item.
	/// </summary>
	private const int ItemInterval = 10;
    public enum DisplayFilter {
        Event,
        None,
    }

    private DisplayFilter filter;
    private bool refresh;

    private List<AnnouncementItem> announceItems = new List<AnnouncementItem>();
    private List<AnnouncementModel> announcements;
    [SerializeField]
    private GameObject itemPrefab;
    [SerializeField]
    private UILabel titlLabel;
    [SerializeField]
    private UIButton backButton;
    [SerializeField]
    private UIScrollView scrollView;
    [SerializeField]
    private GameObject itemPosition;
    [SerializeField]
    private GameObject loadIconPos;
    [SerializeField]
    private UILabel nothingLabel;

    public void Initialize(DisplayFilter filter = DisplayFilter.None, bool refresh = false) {
        // Hidden here and shown by Start only when no announcement matches.
        nothingLabel.gameObject.SetActive(false);
        this.filter = filter;
        this.refresh = refresh;
        // With None, the title and empty-state labels keep their existing text.
        if (filter == DisplayFilter.Event) {
            titlLabel.text = Localization.Get("EventBoard.Title");
            nothingLabel.text = Localization.Get("EventBoard.NoEvent");
        }
    }

    private void InitializeAnnounceModel() {
        AnnouncementModel[] models;
        if (filter == DisplayFilter.Event) {
            // Keeps only models whose eventFlg is true; an empty result leads to the nothing
            // label.
            models = Array.FindAll(IngameController.Instance.Announcements, m => m.eventFlg == true);
        } else {
            models = IngameController.Instance.Announcements;
        }
        announcements = new List<AnnouncementModel>(models);
    }

    private IEnumerator Start() {
        // The back button is hidden when this view is the navigation's root UI.
        if (navigation.RootUI == this) {
            backButton.gameObject.SetActive(false);
        }

        if (refresh) {
            SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo(loadIconPos, 100);
            IngameController.Instance.UpdateAnnouncementModel();
            // Polls once per frame with no timeout until the controller reports the update
            // finished.
            while (!IngameController.Instance.IsUpdateAnnouncementModel) {
                yield return null;
            }
            Util.DeleteAllChildren(loadIconPos.transform);
        }

        InitializeAnnounceModel();
        if (announcements.Count > 0) {
            BuildItems();
        } else {
            nothingLabel.gameObject.SetActive(true);
        }
    }

    private void BuildItems() {
        int i = 0;
        foreach (AnnouncementModel model in announcements) {
            GameObject itemObject = Util.InstantiateTo(itemPosition, itemPrefab);
            AnnouncementItem item = itemObject.GetComponent<AnnouncementItem>();
            // Only the first item is told it is on top, so only it skips the separator line.
            item.Initialize(model, i == 0);
            announceItems.Add(item);
            i++;
        }

        Reposition();
    }

    private void Reposition() {
        int height = 0;
        foreach(AnnouncementItem item in announceItems) {
            // With item heights 390 and 150, the second item lands at y = -400 and a third at y =
            // -560.
            item.transform.localPosition = new Vector3(0, -height, 0);
            height += item.Height + ItemInterval;
        }
        
        // Runs after every item has moved, so the scroll view is reset against the final layout.
        scrollView.ResetPosition();
    }

    public void OnBackButtonClicked() {
        if (navigation != null) {
            navigation.Back(true);
        }
    }
}
