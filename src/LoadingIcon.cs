/*
 * Places a loading icon's panel above other UI by setting its depth and a fixed starting render
 * queue.
 */
using UnityEngine;

public class LoadingIcon : MonoBehaviour
{
    [SerializeField]
    private UIPanel panel;

    int depth{
        set{
            panel.depth = value;
        }
    }

    public void Initialize(int depth)
	{
		this.depth = depth;
	}

	public int RenderQueue{
		set{
			panel.renderQueue         = UIPanel.RenderQueue.StartAt;
			panel.startingRenderQueue = value;
		}
	}

	public void Adjust()
	{
		// Takes the next free depth and render queue so the icon draws above what is shown.
		this.depth = UIPanel.nextUnusedDepth;
        this.RenderQueue = WindowUI.NextUnusedRenderQueue();
	}
}
