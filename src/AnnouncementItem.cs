/*
 * Lays out one announcement entry as two vertical stacks: a left column holding an optional banner
 * image and a right column holding the message label and optional link buttons. Initialize resets
 * both running offsets and then runs the setup steps in a fixed order. Each step places its
 * element at its column's current offset and then advances that offset. Height reports the taller
 * column so the list can stack items, and the click handlers open the announcement's link or its
 * event link.
 */
using UnityEngine;

public class AnnouncementItem : MonoBehaviour {
    /// <summary>
    /// Pixels that both columns move down when the separator line above a non-first item is shown.
    /// </summary>
    private const int LineHeight = 20;
    private const int ButtonHeight = 50;
    private const int BannerHeight = 390;

    protected AnnouncementModel model;
    [SerializeField]
    private GameObject lineTop;
    [SerializeField]
    private UILabel labelFor1Column;
    [SerializeField]
    private UILabel labelFor2Column;
    [SerializeField]
    private GameObject bannerPos;
    [SerializeField]
    private BannerLoader banner;
    [SerializeField]
    private GameObject buttonPos;
    [SerializeField]
    private GameObject linkButton;
    [SerializeField]
    private GameObject eventButton;

    /// <summary>
    /// Picks the two-column label when an image takes the left side, so model must be assigned
    /// before this is read.
    /// </summary>
    private UILabel Label {
        get { return (model.IsAttachedImage) ? labelFor2Column : labelFor1Column; }
    }

    private int height;
    /// <summary>
    /// left and right are the downward offsets of the banner column and the text column; elements
    /// are placed at their negated value as y.
    /// </summary>
    private int left;
    private int right;

    private void SetTop(bool isTop) {
        if (!isTop) {
            lineTop.SetActive(true);
            // Only non-first items show the separator, and both columns start below it.
            right += LineHeight;
            left += LineHeight;
        } else {
            lineTop.SetActive(false);
        }
    }

    private void SetColumn() {
        if (model.IsAttachedImage) {
            labelFor1Column.gameObject.SetActive(false);
            labelFor2Column.gameObject.SetActive(true);
            bannerPos.gameObject.SetActive(true);
        } else {
            labelFor1Column.gameObject.SetActive(true);
            labelFor2Column.gameObject.SetActive(false);
            bannerPos.gameObject.SetActive(false);
        }
    }

    private void SetImage() {
        if (!model.IsAttachedImage) {
            return;
        }

        banner.LoadImage(model.imagePath);
        Vector3 bannerLocalPosition = bannerPos.transform.localPosition;
        // Negated because positions go downward; with the separator shown the banner sits at y =
        // -20 and left becomes 410.
        bannerLocalPosition.y = -left;
        bannerPos.transform.localPosition = bannerLocalPosition;
        left += BannerHeight;
    }

    private void SetLabel() {
        Label.text = model.message;
        Vector3 labelLocalPosition = Label.transform.localPosition;
        labelLocalPosition.y = -right;
        Label.transform.localPosition = labelLocalPosition;
        // Reads the label height after the text is set, so a longer message pushes the buttons
        // further down.
        right += Label.height;
    }

    private void SetLink() {
        if (!model.IsAttachedLink && !model.IsAttachedEventLink) {
            buttonPos.gameObject.SetActive(false);
        } else {
            buttonPos.gameObject.SetActive(true);
            Vector3 buttonLocalPosition = buttonPos.transform.localPosition;
            // Buttons follow the label in the right column; right 20 plus a 60-high label puts
            // them at y = -80.
            buttonLocalPosition.y = - right;
            buttonPos.transform.localPosition = buttonLocalPosition;
            right += ButtonHeight;
            // Both buttons can show at once when the model has both a link and an event link.
            linkButton.SetActive(model.IsAttachedLink);
            eventButton.SetActive(model.IsAttachedEventLink);
        }
    }

    public virtual void Initialize(AnnouncementModel model, bool isTop) {
        this.model = model;
        height = 0;
        left = 0;
        right = 0;
        SetTop(isTop);
        SetColumn();
        SetImage();
        SetLabel();
        SetLink();
        // Top item with an image: left is 390; a 100-high label plus buttons makes right 150, so
        // Height is 390.
        height = Mathf.Max(left, right);
    }

    public int Height {
        get { return height; }
    }

    public void OnLinkClick() {
        Application.OpenURL(model.htmlLink);
    }

    public void OnEventLinkClick() {
        Application.OpenURL(model.eventUrl + SettingView.URLParamsUserCode());
    }
}
