/*
 * Name label placed for a target object at an offset, with its own render queue.
 */
using UnityEngine;

/// <summary>
/// 他者のアバター
/// </summary>
public class AvatarNamePlate : ToolTipUI
{
	/// <summary>
	/// ラベル
	/// </summary>
	[SerializeField]
	private UILabel label = null;
	
	public GameObject Target
	{
		get
		{
			// Returns null instead of throwing when no target is held.
			if (target == null)
			{
				return null;
			}
			
			return target.gameObject;
		}
	}
	
	/// <summary>
	/// レンダーキューの設定
	/// </summary>
	public override void SetRenderQueue()
    {
		if (mainPanel != null)
		{
			// Left unchanged when there is no main panel.
			BaseRenderQueue = 2999;
		}
	}
	
	public void Initialize(GameObject target, Vector3 offset, string name)
    {
		// The target's transform and offset go to the base Initialize before the text is set.
		base.Initialize(target.transform, offset);
		label.text = name;
    }
}
