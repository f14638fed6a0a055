/*
 * Event for the household head retiring: it plays the retire sequence, shows two supplemental
 * tutorials, lets the player choose an heir and then plays the inheritance sequence. The heir
 * comes from AvatarManager's inheritable avatars when any exist, otherwise from an adopted child
 * chosen in a separate window. Each step starts a manager or window call and polls a local flag
 * set by its callback, so the steps run strictly in order. retireWorking carries the retire result
 * to Inherit, and inheritConflict makes the event queue another one of its kind for the new heir.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 戸主が死亡し、新たに戸主を決めるイベント
/// </summary>
public class EventForceRetireHead : EventBase
{
	AvatarModel retireAvatar;
	/// <summary>
	/// Working flag reported by AvatarManager.Retire, passed unchanged to both
	/// AvatarManager.Inherit calls.
	/// </summary>
	bool retireWorking;
	/// <summary>
	/// Set only when inheritAvatar.Inherit calls its failure callback.
	/// </summary>
	bool inheritConflict;
	AvatarModel inheritAvatar;
	/// <summary>
	/// Whichever select window was opened, kept so it can be closed after the inherit sequence has
	/// played.
	/// </summary>
	WindowUI selectWindow;
	
	public void SetParameters(AvatarModel avatar)
	{
		this.retireAvatar = avatar;
	}
	
	protected override IEnumerator Flow()
	{
		yield return this.PlayForceRetireCutin();
		yield return this.SupplementTutorialForceRetire();
		yield return this.SupplementTutorialInheritance();
		
		List<AvatarModel> inheritables = SingletonBehaviour<AvatarManager>.Instance.InheritableAvatarModels;
		// Reset so the close step below only acts on a window opened in this run.
		this.selectWindow = null;
		
		if(inheritables.Count > 0)
		{
			yield return this.SelectInherit(inheritables);
		}
		else
		{
			yield return this.SelectAdopted();
		}
		
		// Both select paths can end without a choice, through a closed window or a failed
		// adopted-child creation; the event then stops without inheriting.
		if(this.inheritAvatar == null)
		{
			UnityEngine.Debug.LogError("Error: 相続者が選ばれていません.");
			yield break;
		}
		
		yield return this.PlayInheritCutin();
		
		// The select window stays open behind the inherit sequence and is closed only afterwards.
		if(this.selectWindow != null)
		{
			this.selectWindow.Close();
		}
		
		if(this.inheritConflict)
		{
			// 同日に近く人が養子を出しているため、戸主がいなくなったので誰か新しく戸主になってください.
			EventForceRetireHead eve = SingletonBehaviour<EventManager>.Instance.Generate<EventForceRetireHead>(false, false);
			eve.SetParameters(this.inheritAvatar);
		}
		
		yield break;
	}
	
	IEnumerator PlayForceRetireCutin()
	{
		bool finish = false;
		// Only the working flag is recorded here; no rank points are granted for the retiring
		// head.
		SingletonBehaviour<AvatarManager>.Instance.Retire(this.retireAvatar, true, (bool working) => 
		{
			this.retireWorking = working;
			finish = true;
		});
		
		while(!finish)
		{
			yield return null;
		}
	}
	
	IEnumerator SupplementTutorialForceRetire()
	{
		bool finish = false;
		SingletonBehaviour<TutorialManager>.Instance.InsertSupplementTutorialBeforeTask(SupplementalTutorialModel.Categories.AvatarRetire, () => 
		{
			finish = true;
		}, true);

		while(!finish)
		{
			yield return null;
		}
	}
	
	IEnumerator SupplementTutorialInheritance()
	{
		bool finish = false;
		SingletonBehaviour<TutorialManager>.Instance.InsertSupplementTutorialBeforeTask(SupplementalTutorialModel.Categories.InheritanceFamiliy, () => 
		{
			finish = true;
		}, true);

		while(!finish)
		{
			yield return null;
		}
	}

	IEnumerator SelectInherit(List<AvatarModel> inheritables)
	{
		bool finish = false;

		//アバターの提示状況確認
		ProposalCollection pc = SingletonBehaviour<GameController>.Instance.Proposals;

		InheritSelectWindow window = SingletonBehaviour<UIManager>
			.Instance.PresentUI<InheritSelectWindow>("InheritSelectWindow");
		// Passes the proposals received, from GameController, so the window can show each
		// candidate's proposal status.
		window.View.ReceiveSettings(this.retireAvatar, inheritables, pc.Received, true);
		window.View.onInherit = (AvatarModel avatar) =>
		{
			this.inheritAvatar = avatar;
			finish = true;
		};
		// Closing the window also ends the wait, leaving inheritAvatar null, which Flow treats as
		// an error.
		window.OnDisappeared = () =>
		{
			finish = true;
		};
		this.selectWindow = window;
		
		while(!finish)
		{
			yield return null;
		}
		
		yield break;
	}

	IEnumerator SelectAdopted()
	{
		bool finish = false;
		
		AdoptedChildSelectWindow window = SingletonBehaviour<UIManager>
			.Instance.PresentUI<AdoptedChildSelectWindow>("AdoptedChildSelectWindow");
		AdoptedChildSelectView view = window.View;
		view.ReceiveSettings(true, true);
		view.onDecide = (AvatarModel adoptedChild) => 
		{
			this.inheritAvatar = adoptedChild;
			finish = true;
		};
		// A creation conflict ends the wait with inheritAvatar still null.
		view.onCreateConflicted = () => 
		{
			UnityEngine.Debug.LogError("Error: 相続する養子を作成できませんでした.");
			finish = true;
		};
		window.OnDisappeared = () => 
		{
			finish = true;
		};
		this.selectWindow = window;

		while(!finish)
		{
			yield return null;
		}
	}
	
	/// <summary>
	/// On success it records the family-inheritance achievement and grants the result's rank points
	/// once AvatarManager.Inherit finishes. On failure it still runs AvatarManager.Inherit but
	/// grants nothing and sets inheritConflict.
	/// </summary>
	IEnumerator PlayInheritCutin()
	{
		bool finish = false;
		this.inheritAvatar.Inherit((CalculatedModel model) => 
		{
			IngameController.Instance.Achieve(MstAchievement.Category.InheritFamily, 1);
			SingletonBehaviour<AvatarManager>.Instance.Inherit(this.retireAvatar, this.inheritAvatar, this.retireWorking, () => {
				IngameController.Instance.IncreaseRankPoint(model.increaseRankPoint, UnityEngine.Vector3.zero, IconLauncher.IconType.Homing);
				finish = true;
			});
		}, (string msg) => 
		{
			this.inheritConflict = true;
			SingletonBehaviour<AvatarManager>.Instance.Inherit(this.retireAvatar, this.inheritAvatar, this.retireWorking, () => {
				finish = true;
			});
		});
		
		while(!finish)
		{
			yield return null;
		}
	}
}
