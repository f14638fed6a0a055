/*
 * Runs a decoration facility that avatars can occupy and play on. Each seat is one entrance tile,
 * and the seats are tracked in playingAvatarIDs. LinkAvatar claims a free seat, and UnlinkAvatar
 * frees it and returns the avatar to the territory. The seat index picks the avatar's entrance
 * tile, its vertex property and its attach point. Awake starts loading the avatar animation
 * asynchronously, and IsStandBy stays false until it arrives. Restore tries to fill every seat,
 * but only once per instance.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class AmusementDecoFacility : DecorationFacility {
	AreaEntrance entrance;
	PathWithDirection vertexes;
	GameObject[] avatarPositions;
	/// <summary>
	/// Each element holds the id of the avatar in that seat, or null while free. It is only created
	/// when an AreaEntrance component exists.
	/// </summary>
	int?[] playingAvatarIDs;
	DynamicAvatarAnimation avatarAnimation;
	/// <summary>
	/// Set by the first Restore that passes IsPlayable, so later Restore calls do not add avatars
	/// again.
	/// </summary>
	bool restored;

	public bool IsPlayable {
		get {
			if (!MstData.playable) return false;
			if (entrance == null) return false;
			// Playable only while there are more entrance tiles than linked avatars. For example,
			// 3 tiles with 2 avatars still leaves a seat; 3 with 3 does not.
			if (entrance.LocalTiles.Length <= Avatars.Count) return false;
			return true;
		}
	}

	public bool IsAnimationWithAvatar {
		get {
			return avatarPositions != null;
		}
	}

	public override void Awake() {
		base.Awake();
		entrance = GetComponent<AreaEntrance>();
		vertexes = GetComponent<PathWithDirection>();
		var deco = GetComponent<DecoFacilityProperty>();
		// An empty array leaves avatarPositions null, which makes IsAnimationWithAvatar false and
		// makes SetPlayingAvatar skip reparenting.
		if (0 < deco.avatarPositions.Length) {
			avatarPositions = deco.avatarPositions;
		}

		if (entrance != null) {
			playingAvatarIDs = new int?[entrance.LocalTiles.Length];
		}

		avatarAnimation = null;

		var assetPath = deco.GetAvatarAnimationAssetPath();
		// The callback checks that the component still exists, since the object may be destroyed
		// before loading ends; until then avatarAnimation stays null.
		SingletonBehaviour<AssetManager>.Instance.Get<DynamicAvatarAnimation>(assetPath, (anim) => {
			if (this == null || gameObject == null)
				return;

			if (anim == null) {
				Debug.LogError("asset not found : " + name);
				return;
			}

			avatarAnimation = anim;
		});
	}

	public override bool IsStandBy() {
		return avatarAnimation != null;
	}

	public override void Restore() {
		base.Restore();
		if (!IsPlayable)
			return;

		if (restored) return;

		// One attempt per seat. When SelectEnjoyDecoAvatar returns null, that seat stays empty.
		for (var i = 0; i < playingAvatarIDs.Length; i++) {
			var vacantAvatar = SingletonBehaviour<AvatarManager>.Instance.SelectEnjoyDecoAvatar(true);
			if (vacantAvatar != null) {
				var control = LinkAvatar(vacantAvatar, true, 0);
				SetPlayingAvatar(control);
			}
		}
		restored = true;
	}

	public override AvatarControl LinkAvatar(AvatarModel avatarModel, bool restore, float delaySeconds) {
		if (avatarModel == null) {
			return null;
		}
		
		// Claims the first null seat. If all seats are taken, the avatar is still linked but has
		// no seat, and seat lookups for it return -1.
		var vacantIndex = Array.FindIndex(playingAvatarIDs, (id) => {
			return id == null;
		});
		if (0 <= vacantIndex) {
			playingAvatarIDs[vacantIndex] = avatarModel.id;
		}

		var control = GenerateAvatarControl(avatarModel, restore, delaySeconds);
		if(!avatars.Contains(control)){
			avatars.Add(control);
		}

		// アバター側がタイマーでアニメーションを止める時があるので、上書きしておく
		control.Facility = this;
		avatarModel.IsEnjoying = true;

		control.OverrideAnimation(avatarAnimation);
		
		return control;
	}

	public override void UnlinkAvatar(AvatarControl avatar, float delaySeconds) {
		if (!avatars.Contains(avatar))
			return;

		avatar.Facility = null;
		avatar.ModelData.IsEnjoying = false;
		avatars.Remove(avatar);
		
		var playingIndex = Array.FindIndex(playingAvatarIDs, (id) => {
			// Matches only a non-null seat equal to the avatar's id; the null check stops an
			// avatar with id 0 from matching an empty seat.
			return (id ?? 0) == avatar.Id && id != null;
		});

		if (0 <= playingIndex) {
			playingAvatarIDs[playingIndex] = null;
		}
		SingletonBehaviour<IngameTerritory>.Instance.PutAvatar(avatar);
		avatar.transform.localEulerAngles = Vector3.zero;
		avatar.transform.localScale = Vector3.one;
		
		// IngameTerritory.Restoreでは全てのアバターを削除しちゃうので、ここでアニメーションを削除
		if (Avatars.Count == 0)
			EndWorkingAnimation();

		avatar.ResetAnimator();
		avatar.ResetBoneScale();
	}

	public override void Unset() {
		// UnlinkAvatar removes entries from the avatar list, so the loop runs over a separate
		// copy.
		var unsetAvatars = new List<AvatarControl>();
		foreach (var avatar in Avatars) {
			unsetAvatars.Add(avatar);
		}
		foreach (var avatar in unsetAvatars) {
			LeaveAvatar(avatar, 0);
			UnlinkAvatar(avatar, 0);
		}
		base.Unset();
	}

	public override void OnTap(bool isHome) {
		base.OnTap(isHome);
		if (!isHome) return;
		if (!IsPlayable) return;

		var vacantAvatar = SingletonBehaviour<AvatarManager>.Instance.SelectEnjoyDecoAvatar(false);
		if (vacantAvatar != null) {
			LinkAvatar(vacantAvatar, false, 0);
		}
	}

	public override GridUV GetEntranceTile(AvatarControl avatar) {
		if (entrance == null) {
			return GetGridPoint();
		}

		var playingIndex = Array.FindIndex(playingAvatarIDs, (id) => {
			return (id ?? 0) == avatar.Id && id != null;
		});
		// An avatar without a seat (index -1) gets tile 0, and a seat past the last tile gets the
		// last tile.
		var entranceIndex = Mathf.Clamp(playingIndex, 0, entrance.LocalTiles.Length - 1);

		return GetGridPoint() + GetLocalUV(entrance.LocalTiles[entranceIndex]);
	}

	public VertexProperty GetVertexProperty(AvatarControl avatar) {
		var playingIndex = Array.FindIndex(playingAvatarIDs, (id) => {
			return (id ?? 0) == avatar.Id && id != null;
		});

		var property = vertexes.GetProperty(playingIndex);
		// Facing back mirrors the layout, so Left and Right swap; other horizon values are kept.
		if (Direction == FacilityModel.Direction.Back) {
			if (property.horizon == VertexProperty.Horizon.Left) {
				property.horizon = VertexProperty.Horizon.Right;
			}
			else if (property.horizon == VertexProperty.Horizon.Right) {
				property.horizon = VertexProperty.Horizon.Left;
			}
		}
		return property;
	}

	public void SetPlayingAvatar(AvatarControl avatar) {
		StartWorkingAnimation();

		if (avatarPositions == null)
			return;

		var playingIndex = Array.FindIndex(playingAvatarIDs, (id) => {
			return (id ?? 0) == avatar.Id && id != null;
		});
		// A seat index beyond the attach points uses the last one, and a missing seat uses the
		// first.
		playingIndex = Mathf.Clamp(playingIndex, 0, avatarPositions.Length - 1);

		var parent = avatarPositions[playingIndex];
		Util.Reparent(parent, avatar.gameObject);
	}
}
