/*
 * Singleton factory that instantiates homing, pop and fall icon prefabs and forwards to their
 * initializers. Each public helper fixes a mode. Homing creators skip icons with a non-positive
 * amount, and experience and rank helpers skip when the user is level-restricted or at max rank; a
 * skipped icon comes back as null, so callers must check the result before using it. Pop and fall
 * icons get their onFinish callback assigned right after initialization.
 */
using System.Collections;
using UnityEngine;

public class IconLauncher : SingletonBehaviour<IconLauncher>
{
	public enum IconType
	{
		Homing,
		Popup,
		Fall
	}

	[SerializeField]
	private Prefab homingIcon;

	[SerializeField]
	private Prefab popIcon;

	[SerializeField]
	private Prefab fallIcon;

	/// <summary>
	/// Returns null for an amount of 0 or less, so no icon flies for an empty reward;
	/// CreateHomingMoneyIcon(pos, 0), for example, creates nothing.
	/// </summary>
	private HomingIcon CreateHomingIcon(HomingIcon.Mode mode, Vector3 startPos, int amount, MstItem mstItem = null)
	{
		if (amount <= 0)
		{
			return null;
		}
		GameObject iconObject = UnityEngine.Object.Instantiate(homingIcon.gameObject);
		HomingIcon icon = iconObject.GetComponent<HomingIcon>();
		icon.Initialize(mode, startPos, amount, mstItem);
		return icon;
	}

	private HomingIcon CreateHomingIcon(HomingIcon.Mode mode, Vector3 startPos, int amount, string imagePath)
	{
		if (amount <= 0)
		{
			return null;
		}
		GameObject iconObject = UnityEngine.Object.Instantiate(homingIcon.gameObject);
		HomingIcon icon = iconObject.GetComponent<HomingIcon>();
		icon.Initialize(mode, startPos, amount, imagePath);
		return icon;
	}

	private HomingIcon CreateHomingApparelIcon(HomingIcon.Mode mode, Vector3 startPos, int amount, MstItem mstItem = null)
	{
		if (amount <= 0)
		{
			return null;
		}
		GameObject iconObject = UnityEngine.Object.Instantiate(homingIcon.gameObject);
		HomingIcon icon = iconObject.GetComponent<HomingIcon>();
		icon.InitializeAsApparel(mode, startPos, amount, mstItem);
		return icon;
	}

	/// <summary>
	/// Unlike the other homing overloads, this costume overload has no amount check, so it creates
	/// an icon even for an amount of 0.
	/// </summary>
	private HomingIcon CreateHomingIcon(HomingIcon.Mode mode, Vector3 startPos, int mstCostumeID, int mstCostumeColorID, int amount)
	{
		GameObject iconObject = UnityEngine.Object.Instantiate(homingIcon.gameObject);
		HomingIcon icon = iconObject.GetComponent<HomingIcon>();
		icon.InitializeAsCostume(mode, startPos, mstCostumeID, mstCostumeColorID, amount);
		return icon;
	}

	/// <summary>
	/// Projects a world transform to the screen with the main camera, then back out with the UI
	/// camera. This gives a point in the UI-camera space that HomingIcon positions itself in. The
	/// screen z from the main camera is reused as the UI camera's depth.
	/// </summary>
	public Vector3 WorldToUIPoint(Transform transform)
	{
		Vector3 position = Camera.main.WorldToScreenPoint(transform.position);
		Camera mainCamera = UICamera.mainCamera;
		position = mainCamera.ScreenToWorldPoint(position);
		return position;
	}

	public HomingIcon CreateHomingMoneyIcon(Vector3 startPos, int amount)
	{
		return CreateHomingIcon(HomingIcon.Mode.Money, startPos, amount);
	}

	public HomingIcon CreateHomingCrystalIcon(Vector3 startPos, int amount)
	{
		return CreateHomingIcon(HomingIcon.Mode.Crystal, startPos, amount);
	}

	/// <summary>
	/// While the user is level-restricted, returns null without creating anything; the amount check
	/// comes after this.
	/// </summary>
	public HomingIcon CreateHomingExpIcon(Vector3 startPos, int amount)
	{
		if (SingletonBehaviour<GameController>.Instance.User.IsLevelRestricted)
		{
			return null;
		}
		return CreateHomingIcon(HomingIcon.Mode.ExpPoint, startPos, amount);
	}

	/// <summary>
	/// Returns null without creating anything once the user is at max rank.
	/// </summary>
	public HomingIcon CreateHomingRankIcon(Vector3 startPos, int amount)
	{
		if (SingletonBehaviour<GameController>.Instance.User.IsRankMax)
		{
			return null;
		}
		return CreateHomingIcon(HomingIcon.Mode.RankPoint, startPos, amount);
	}

	public HomingIcon CreateHomingProductIcon(Vector3 startPos, MstItem mstItem, int amount)
	{
		return CreateHomingIcon(HomingIcon.Mode.Product, startPos, amount, mstItem);
	}

	public HomingIcon CreateHomingCostumeIcon(Vector3 startPos, int mstCostumeID, int mstCostumeColorID, int amount)
	{
		return CreateHomingIcon(HomingIcon.Mode.Costume, startPos, mstCostumeID, mstCostumeColorID, amount);
	}

	public HomingIcon CreateHomingDecorationIcon(Vector3 startPos, string imagePath, int amount)
	{
		return CreateHomingIcon(HomingIcon.Mode.Decoration, startPos, amount, imagePath);
	}

	/// <summary>
	/// Same level restriction as the homing experience icon, but the icon flies to the home button
	/// and credits nothing on arrival.
	/// </summary>
	public HomingIcon CreatePoolingExpIcon(Vector3 startPos, int amount)
	{
		if (SingletonBehaviour<GameController>.Instance.User.IsLevelRestricted)
		{
			return null;
		}
		return CreateHomingIcon(HomingIcon.Mode.PoolingExpPoint, startPos, amount);
	}

	public HomingIcon CreatePoolingRankIcon(Vector3 startPos, int amount)
	{
		if (SingletonBehaviour<GameController>.Instance.User.IsRankMax)
		{
			return null;
		}
		return CreateHomingIcon(HomingIcon.Mode.PoolingRankPoint, startPos, amount);
	}

	public HomingIcon CreateHomingBalloonPointIcon(Vector3 startPos, int amount)
	{
		return CreateHomingIcon(HomingIcon.Mode.BalloonPoint, startPos, amount);
	}

	public HomingIcon CreateHomingNeighborBalloonPointIcon(Vector3 startPos, int amount)
	{
		return CreateHomingIcon(HomingIcon.Mode.NeighborBalloonPoint, startPos, amount);
	}

	public HomingIcon CreateHomingBusinessPointIcon(Vector3 startPos, int amount)
	{
		return CreateHomingIcon(HomingIcon.Mode.BusinessPoint, startPos, amount);
	}

	public HomingIcon CreateHomingBestFriendPointIcon(Vector3 startPos, int amount)
	{
		return CreateHomingIcon(HomingIcon.Mode.BestFriendPoint, startPos, amount);
	}

	/// <summary>
	/// The crystal icon is created after delay seconds by a coroutine running on this launcher, so
	/// no reference is returned and no onArrived can be attached. Deactivating or destroying the
	/// launcher's GameObject stops the coroutine before the icon appears.
	/// </summary>
	public void CreateHomingCrystalIconDelay(Vector3 startPos, int amount, float delay)
	{
		StartCoroutine(DelayCreate(startPos, amount, delay));
	}

	/// <summary>
	/// Apparel items use Product mode, so they credit the reap UI on arrival, but they go through
	/// InitializeAsApparel for the workshop panel and gender badge.
	/// </summary>
	public HomingIcon CreateHomingApparelIcon(Vector3 startPos, MstItem mstItem, int amount)
	{
		return CreateHomingApparelIcon(HomingIcon.Mode.Product, startPos, amount, mstItem);
	}

	private IEnumerator DelayCreate(Vector3 startPos, int amount, float delay)
	{
		yield return new WaitForSeconds(delay);
		CreateHomingIcon(HomingIcon.Mode.Crystal, startPos, amount);
	}

	/// <summary>
	/// onFinish is assigned only after PopIcon.Initialize returns; no amount check is made here.
	/// </summary>
	private PopIcon CreatePopIcon(PopIcon.Mode mode, Vector3 startPos, int amount, System.Action onFinish, MstItem mstItem = null)
	{
		GameObject iconObject = UnityEngine.Object.Instantiate(popIcon.gameObject);
		PopIcon icon = iconObject.GetComponent<PopIcon>();
		icon.Initialize(mode, startPos, amount, mstItem);
		icon.onFinish = onFinish;
		return icon;
	}

	public PopIcon CreatePopMoneyIcon(Vector3 startPos, int amount, System.Action onFinish = null)
	{
		return CreatePopIcon(PopIcon.Mode.Money, startPos, amount, onFinish);
	}

	public PopIcon CreatePopExpIcon(Vector3 startPos, int amount, System.Action onFinish = null)
	{
		if (SingletonBehaviour<GameController>.Instance.User.IsLevelRestricted)
		{
			return null;
		}
		return CreatePopIcon(PopIcon.Mode.ExpPoint, startPos, amount, onFinish);
	}

	public PopIcon CreatePopRankIcon(Vector3 startPos, int amount, System.Action onFinish = null)
	{
		if (SingletonBehaviour<GameController>.Instance.User.IsRankMax)
		{
			return null;
		}
		return CreatePopIcon(PopIcon.Mode.RankPoint, startPos, amount, onFinish);
	}

	public PopIcon CreatePopProductIcon(Vector3 startPos, MstItem mstItem, int amount, System.Action onFinish = null)
	{
		return CreatePopIcon(PopIcon.Mode.Product, startPos, amount, onFinish, mstItem);
	}

	/// <summary>
	/// Text variant: bypasses the mode-based Initialize and sets fixed tween durations after setup.
	/// </summary>
	public PopIcon CreatePopTextIcon(Vector3 startPos, string title, int amount, System.Action onFinish = null)
	{
		GameObject iconObject = Object.Instantiate(popIcon.gameObject);
		PopIcon icon = iconObject.GetComponent<PopIcon>();
		icon.InitializeWithText(title, startPos, amount);
		icon.onFinish = onFinish;
		icon.SetupTweenDuration(1.2f, 1.8f);
		return icon;
	}

	/// <summary>
	/// Only the product helper passes an imagePath; money and crystal leave it null.
	/// </summary>
	private FallIcon CreateFallIcon(FallIcon.Mode mode, Vector3 startPos, int amount, System.Action onFinish, string imagePath = null)
	{
		GameObject iconObject = UnityEngine.Object.Instantiate(fallIcon.gameObject);
		FallIcon icon = iconObject.GetComponent<FallIcon>();
		icon.Initialize(mode, startPos, amount, imagePath);
		icon.onFinish = onFinish;
		return icon;
	}

	public FallIcon CreateFallMoneyIcon(Vector3 startPos, int amount, System.Action onFinish = null)
	{
		return CreateFallIcon(FallIcon.Mode.Money, startPos, amount, onFinish);
	}

	public FallIcon CreateFallCrystalIcon(Vector3 startPos, int amount, System.Action onFinish = null)
	{
		return CreateFallIcon(FallIcon.Mode.Crystal, startPos, amount, onFinish);
	}

	public FallIcon CreateFallProductIcon(Vector3 startPos, int amount, string imagePath = null, System.Action onFinish = null)
	{
		return CreateFallIcon(FallIcon.Mode.Product, startPos, amount, onFinish, imagePath);
	}
}
