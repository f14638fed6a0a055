/*
 * Positions and sizes a horizontal connector sprite between a start point and an end x, raised by
 * a vertical offset.
 */
using UnityEngine;

public class ChildLine : MonoBehaviour {
    [SerializeField] private int lineWidth;
    [SerializeField] private int verticalOffset;
    [SerializeField] private UISprite sprite;

    public void Layout(Vector2 start, float endX)
    {
        var half = lineWidth / 2;

        if (endX <= start.x)
        {
            transform.localPosition = new Vector2(endX - half, start.y + verticalOffset);
            sprite.width = Mathf.RoundToInt(start.x - endX + lineWidth);
        }
        else
        {
            // Going right, the sprite is mirrored. Example: start.x 0, endX 100, lineWidth 4 gives
            // scale x -1, position x 102 and width 104.
            transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
            transform.localPosition = new Vector2(endX + lineWidth - half, start.y + verticalOffset);
            sprite.width = Mathf.RoundToInt(endX - start.x + lineWidth);
        }
    }
}
