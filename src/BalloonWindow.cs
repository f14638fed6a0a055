/*
 * A window that creates and roots the balloon screens on demand: a BalloonView built either for
 * the player's own balloon or for a neighbor's, plus a BalloonRewardView. Each Initialize builds
 * its view only while none exists, so later calls are ignored along with the callbacks they pass.
 * The public helpers read the built BalloonView's current cargo list and return zero or null
 * before it exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 事象バルーン用 WindowUI。
/// </summary>
public class BalloonWindow : WindowUI
{
	BalloonView balloonView;
	BalloonRewardView rewardView;

	public BalloonWindow()
	{
	}
	
	/// <summary>
	/// Counts cargos a visitor can still pack: unpacked, with a required level no higher than the
	/// user's, and with any help request from a friend but only a global request otherwise. For
	/// example, for a non-friend a FriendHelp cargo is not counted.
	/// </summary>
	public int CurrentCargoPackable
	{
		get
		{
			int result = 0;
			if (balloonView != null && balloonView.CurrentCargos != null)
			{
				List<BalloonCargoModel> cargos = null;

				if (balloonView.CurrentPlayer.IsFriend)
				{
					cargos = balloonView.CurrentCargos.FindAll(
						c => !c.IsPacked 
						&& (c.helpType != BalloonCargoModel.HelpType.NoHelp) 
						&& (SingletonBehaviour<GameController>.Instance.User.Level >= c.RequiredLevel));
				}
				else
				{
					cargos = balloonView.CurrentCargos.FindAll(
						c => !c.IsPacked && c.helpType == BalloonCargoModel.HelpType.GlobalHelp 
						&& (SingletonBehaviour<GameController>.Instance.User.Level >= c.RequiredLevel));
				}

				if (cargos != null)
				{
					result = cargos.Count;
				}
			}

			return result;
		}
	}

	/// <summary>
	/// Maps an icon's cargo model to the entry with the same id in the view's current cargo list.
	/// Returns null when nothing matches or no view exists.
	/// </summary>
	public BalloonCargoModel GetCurrentIconCargoModel(BalloonCargoModel iconModel)
	{
		BalloonCargoModel model = null;
		if (balloonView != null && balloonView.CurrentCargos != null && balloonView.CurrentCargos != null)
		{
			model = balloonView.CurrentCargos.Find(m => m.id == iconModel.id);
		}
		return model;
	}
	
	/// <summary>
	/// バルーン情報の初期化をおこなう.
	/// </summary>
	public void Initialize(Action onFlight) 
	{
		if (this.balloonView == null) 
		{
			this.balloonView = SingletonBehaviour<UIManager>.Instance.GenerateUI<BalloonView>("BalloonView");
			this.balloonView.Initialize(onFlight);
			this.SetRootUI(balloonView);
		}
	}

	/// <summary>
	/// ご近所さんの時はこちらで初期化.
	/// </summary>
	public void Initialize(PlayerModel player, Action<BalloonCargoModel> onPack = null) 
	{
		if (this.balloonView == null) 
		{	
			this.balloonView = SingletonBehaviour<UIManager>.Instance.GenerateUI<BalloonView>("BalloonView");
			this.balloonView.InitializeNeighbor (player);
			this.balloonView.OnPack = onPack;
			this.SetRootUI(balloonView);
		}
	}

	public void InitializeRewards() 
	{
		if (this.rewardView == null) {
			rewardView = SingletonBehaviour<UIManager>.Instance.GenerateUI<BalloonRewardView> ("BalloonRewardView");
			this.SetRootUI(rewardView);
			rewardView.Initialize ();
		}
	}
}
