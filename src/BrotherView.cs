/*
 * Step after head confirmation. It lays out the avatars returned by creation into fixed slots,
 * each with its own loading icon, and opens the start view on OK. Initialize locks OK and runs
 * RefreshView, whose onReady handlers remove each slot's icon and count the ready avatars.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Shows the created avatars, one per slot. OK is enabled once every shown avatar reports ready.
/// </summary>
public class BrotherView : BaseUI {
	private AvatarCreateStartView startView;
	
	private AvatarModel[] avatarModels;
	
	[SerializeField] private UIButton okButton;
	
	[SerializeField] private GameObject[] loadingIcon;
	
	[SerializeField] private Prefab uiAvatarPrefab;
	[SerializeField] private GameObject[] uiAvatarPos;
	
	/// <summary>
	/// Number of avatars that have fired onReady. It only ever increases here.
	/// </summary>
	private int loadingCount;
	
	private List<LoadingIcon> loading = new List<LoadingIcon>();
	/// <summary>
	/// Maps each avatar control to its slot index. That index matches the position of its icon in
	/// loading, because both are filled in the same loop step starting from an empty list.
	/// </summary>
	private Dictionary<NGUIAvatarControl, int> loadPos = new Dictionary<NGUIAvatarControl, int>();
	
	public void Initialize(AvatarModel[] models)
    {
		okButton.isEnabled = false;
		
		avatarModels = models;
		
		RefreshView();
	}
	
	private void RefreshView()
	{
		int i = 0;
		
		foreach (AvatarModel avatarModel in avatarModels)
		{
			// Models beyond the slot count are not shown; for example, 4 models and 3 slots fill
			// slots 0 to 2.
			if(uiAvatarPos.Length <= i)
			{
				break;
			}
			
			Util.DeleteAllChildren(uiAvatarPos[i].transform);
			
			loading.Add(SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo(loadingIcon[i]));
			
			var uiAvatarObj = Util.InstantiateTo(uiAvatarPos[i], uiAvatarPrefab);
			var uiAvatar = uiAvatarObj.GetComponent<UIAvatar>();
            uiAvatar.ReceiveSetting(avatarModel, null, false, null, false);

			NGUIAvatarControl nguiAvatar = uiAvatar.Control;
			loadPos[nguiAvatar] = i;
			// The handler looks up its own slot through loadPos to destroy that slot's loading
			// icon.
			nguiAvatar.onReady = () => {
				Destroy(loading[loadPos[nguiAvatar]].gameObject);
				loadingCount++;
				
				// Compared with the number of shown avatars, so OK enables once every shown
				// avatar is ready.
				if(loadingCount >= Mathf.Min(avatarModels.Length, uiAvatarPos.Length))
				{
					okButton.isEnabled = true;
				}
			};
			
			i++;
		}
	}
	
	public void OnOkButton()
    {
		// Disabled first so a second tap cannot push another start view.
		okButton.isEnabled = false;
		
		startView = SingletonBehaviour<UIManager>.Instance.GenerateUI<AvatarCreateStartView>("AvatarCreate_05_Start");
		
        navigation.BaseUI.AddChild(startView);
		navigation.PushUI(startView, true);
    }
}
