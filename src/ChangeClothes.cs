using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 着せ替えシーンのルート
/// The ChangeClothes scene dresses the avatar chosen in the avatar detail
/// (AvatarManager.ChangeClothesAvatarId). Initialize puts the avatar on the stage and loads the
/// costumes of the inventory that fit its gender; the scene is ready once both are there. It shows
/// what the avatar wears; the arrows page through the costumes, and the change button puts the
/// one shown on the member picked in the avatar picker.
/// </summary>
public class ChangeClothes : SingletonBehaviour<ChangeClothes>
{
	[SerializeField]
	private GameObject avatarPos;

	[SerializeField]
	private UILabel wornCostumeLabel;

	[SerializeField]
	private UILabel costumeNameLabel;

	private AvatarModel avatarModel;

	private NGUIAvatarControl avatarControl;

	private List<CostumeModel> costumes;

	private int costumeIndex;

	public void Initialize()
	{
		int avatarId = SingletonBehaviour<AvatarManager>.Instance.ChangeClothesAvatarId;
		avatarModel = SingletonBehaviour<GameController>.Instance.Avatars.FindByID(avatarId);
		avatarControl = SingletonBehaviour<AvatarManager>.Instance.AcquireNGUIAvatar(avatarModel, avatarPos);
		LoadInventory();
	}

	public bool IsInitializeEnd()
	{
		return avatarControl.IsReady && costumes != null;
	}

	private void LoadInventory()
	{
		CostumeModel.Inventory((CostumeModel[] models) => {
			costumes = new List<CostumeModel>(models).FindAll(c => c.MstCostume.gender == avatarModel.gender);
			costumeIndex = 0;
			UpdateView();
		});
	}

	private void UpdateView()
	{
		wornCostumeLabel.text = avatarModel.costume.MstCostume.name;
		costumeNameLabel.text = costumes.Count > 0 ? costumes[costumeIndex].MstCostume.name : string.Empty;
	}

	public void OnNextCostumeButton()
	{
		if (costumes == null || costumes.Count == 0)
		{
			return;
		}
		costumeIndex = (costumeIndex + 1) % costumes.Count;
		UpdateView();
	}

	public void OnPrevCostumeButton()
	{
		if (costumes == null || costumes.Count == 0)
		{
			return;
		}
		costumeIndex = (costumeIndex + costumes.Count - 1) % costumes.Count;
		UpdateView();
	}

	/// <summary>
	/// The picker offers the members of the costume's gender, the one being dressed first.
	/// </summary>
	public void OnChangeButton()
	{
		if (costumes == null || costumes.Count == 0)
		{
			return;
		}
		CostumeModel costume = costumes[costumeIndex];
		List<AvatarModel> members = SingletonBehaviour<GameController>.Instance.Avatars.FindAll(a => a.gender == avatarModel.gender && a.IsBorn && !a.retired);
		members.Remove(avatarModel);
		members.Insert(0, avatarModel);
		var window = SingletonBehaviour<UIManager>.Instance.PresentUI<AvatarSelectWindow>("AvatarSelectWindow");
		window.ReceiveSettingsChangeClothes(costume.MstCostume.name, DisplayNumType.None, members);
		window.onDecide = (List<AvatarModel> selected) => Wear(costume, selected[0]);
	}

	private void Wear(CostumeModel costume, AvatarModel avatar)
	{
		SingletonBehaviour<UIManager>.Instance.Lock();
		costume.Change(avatar.id.Value, () => {
			SingletonBehaviour<UIManager>.Instance.Unlock();
			avatar.costume = new AvatarModel.Costume { mstCostumeId = costume.mstCostumeId, mstCostumeColorId = costume.mstCostumeColorId };
			// The stage shows the member dressed last.
			avatarModel = avatar;
			Destroy(avatarControl.gameObject);
			avatarControl = SingletonBehaviour<AvatarManager>.Instance.AcquireNGUIAvatar(avatarModel, avatarPos);
			LoadInventory();
		});
	}
}
