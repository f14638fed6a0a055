/*
 * Shows a titled policy text in a scroll view, resizes the text's collider to the new text, then
 * resets the scroll position.
 */
using UnityEngine;

public class PolicyWindow : WindowUI
{
    [SerializeField] UILabel titleLabel;
    [SerializeField] UILabel contentsLabel;

    [SerializeField] UIScrollView scrollView;

    public void Initialize(string title, string policy)
    {
        titleLabel.text = title;
        contentsLabel.text = policy;

        //NGUIのやつ
        //UILabelが自動で(UICollider+BoxCollider)を自動でAddする
        //テキストの文字数でColliderのサイズが変わる
        NGUITools.UpdateWidgetCollider(contentsLabel.gameObject);
        scrollView.ResetPosition();
    }
}
