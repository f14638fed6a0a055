/*
 * Animates a reward icon from a start point toward a HUD element, then credits the reward and
 * removes itself. A caller uses one of the Initialize variants. These record the mode and amount,
 * parent the icon under the UI camera, place it through SetParameter, choose the visible sprite
 * and may spawn a particle trail in main-camera space. Variants that must wait for an asset clear
 * the loaded flag, so Update holds the icon still until the asset callback sets it again. Update
 * pulls the icon toward its target each frame along an AnimationCurve and calls OnArrived once the
 * curve value reaches 0.6; OnArrived plays the mode's sound, updates the matching counter for some
 * modes, fires onArrived and destroys the GameObject.
 */
using System;
using UnityEngine;

public class HomingIcon : MonoBehaviour
{
	/// <summary>
	/// Selects the sprite shown, the HUD transform the icon flies to, and what OnArrived credits
	/// and plays. Product, Costume and Decoration share productIcon; the Pooling modes and
	/// NeighborBalloonPoint fly to the home button.
	/// </summary>
	public enum Mode
	{
		Money,
		ExpPoint,
		RankPoint,
		Crystal,
		Product,
		Costume,
		Decoration,
		PoolingExpPoint,
		PoolingRankPoint,
		BalloonPoint,
		NeighborBalloonPoint,
		BusinessPoint,
		BestFriendPoint
	}

	[SerializeField]
	private UISprite moneyIcon;

	[SerializeField]
	private UISprite expIcon;

	[SerializeField]
	private UISprite rankIcon;

	[SerializeField]
	private UISprite diamondIcon;

	[SerializeField]
	private UI2DSprite productIcon;

	/// <summary>
	/// Only InitializeAsApparel shows this and fills it with a gender icon; SwitchSprite never
	/// touches it.
	/// </summary>
	[SerializeField]
	private UI2DSprite genderSprite;

	[SerializeField]
	private UISprite balloonPointIcon;

	[SerializeField]
	private UISprite businessPointIcon;

	[SerializeField]
	private UISprite bestFriendPointIcon;

	[SerializeField]
	private UILabel amountLabel;

	/// <summary>
	/// Maps elapsed seconds to the interpolation factor used each frame in Update; arrival fires
	/// once it yields 0.6 or more, so its shape sets both the speed and the length of the flight.
	/// </summary>
	[SerializeField]
	private AnimationCurve curve;

	/// <summary>
	/// Holds the copied loading indicator while a costume-cabin item image loads; its children are
	/// deleted when the image arrives.
	/// </summary>
	[SerializeField]
	private GameObject loadingPos;

	/// <summary>
	/// Seconds of movement so far; it only advances while loaded is true, so time spent waiting for
	/// an asset does not use up curve time.
	/// </summary>
	private float cachedTime;

	/// <summary>
	/// Particle trail placed in main-camera world space rather than under this icon; OnArrived
	/// stops its ParticleSystem but does not destroy it.
	/// </summary>
	private GameObject followAnime;

	private Vector3 startPos;

	private Transform targetObj;

	/// <summary>
	/// Target position captured once in SetParameter; Update chases the target's live position,
	/// while OnArrived snaps to this cached one.
	/// </summary>
	private Vector3 targetPos;

	[SerializeField]
	private string moneyGetSe = "se_common_coin get";

	[SerializeField]
	private string expGetSe = "se_common_exp get";

	[SerializeField]
	private string rankGetSe = "se_common_family_point";

	[SerializeField]
	private string productGetSe = "se_common_item_receip";

	[SerializeField]
	private string costumeGetSe = "se_common_item_receip";

	[SerializeField]
	private string decorationGetSe = "se_common_exp get";

	[SerializeField]
	private string diamondGetSe = "se_common_pay_get";

	[SerializeField]
	private string balloonPointSe = "se_common_pay_get";

	[SerializeField]
	private string businessPointSe = "se_common_pay_get";

	[SerializeField]
	private string bestFriendPointSe = "se_common_pay_get";

	/// <summary>
	/// When set, overrides productGetSe for Product arrivals; only InitializeAsApparel assigns it.
	/// </summary>
	private string getSE;

	private Camera targetCamera;

	private UIPanel facilityReapUIPanel;

	/// <summary>
	/// Gate for Update. It starts true so icons with no pending asset move at once, and only the
	/// variants that must wait for a sprite clear it.
	/// </summary>
	private bool loaded = true;

	/// <summary>
	/// Invoked in OnArrived before counters change and the icon is destroyed; assigning it right
	/// after creation is early enough because movement only happens in later Update calls.
	/// </summary>
	public Action onArrived;

	private Mode mode;

	private int amount;

	private FacilityReapUI reapUI;

	public MstItem mstItem { get; private set; }

	public UIPanel FacilityPanel => facilityReapUIPanel;

	/// <summary>
	/// Hides all eight icon sprites, then shows the one for the current mode, so mode must be set
	/// first; the amount label is always made visible.
	/// </summary>
	private void SwitchSprite()
	{
		moneyIcon.gameObject.SetActive(value: false);
		expIcon.gameObject.SetActive(value: false);
		rankIcon.gameObject.SetActive(value: false);
		diamondIcon.gameObject.SetActive(value: false);
		productIcon.gameObject.SetActive(value: false);
		balloonPointIcon.gameObject.SetActive(value: false);
		businessPointIcon.gameObject.SetActive(value: false);
		bestFriendPointIcon.gameObject.SetActive(value: false);
		switch (mode)
		{
		case Mode.Money:
			moneyIcon.gameObject.SetActive(value: true);
			break;
		case Mode.ExpPoint:
			expIcon.gameObject.SetActive(value: true);
			break;
		case Mode.RankPoint:
			rankIcon.gameObject.SetActive(value: true);
			break;
		case Mode.Crystal:
			diamondIcon.gameObject.SetActive(value: true);
			break;
		case Mode.Product:
			productIcon.gameObject.SetActive(value: true);
			break;
		case Mode.Costume:
			productIcon.gameObject.SetActive(value: true);
			break;
		case Mode.Decoration:
			productIcon.gameObject.SetActive(value: true);
			break;
		case Mode.PoolingExpPoint:
			expIcon.gameObject.SetActive(value: true);
			break;
		case Mode.PoolingRankPoint:
			rankIcon.gameObject.SetActive(value: true);
			break;
		case Mode.BalloonPoint:
			balloonPointIcon.gameObject.SetActive(value: true);
			break;
		case Mode.NeighborBalloonPoint:
			balloonPointIcon.gameObject.SetActive(value: true);
			break;
		case Mode.BusinessPoint:
			businessPointIcon.gameObject.SetActive(value: true);
			break;
		case Mode.BestFriendPoint:
			bestFriendPointIcon.gameObject.SetActive(value: true);
			break;
		}
		amountLabel.gameObject.SetActive(value: true);
	}

	/// <summary>
	/// Main entry for most modes: picks the HUD target for the mode and hands off to _Initialize.
	/// Items stored in the costume cabin take a deferred path instead: loaded is cleared, a loading
	/// indicator is copied into loadingPos, and setup finishes in CostumeCabinLoadInitialize once
	/// the image arrives. Product mode reads mstItem.stored, so it needs a non-null mstItem.
	/// </summary>
	public void Initialize(Mode mode, Vector3 startPosition, int amount, MstItem mstItem = null)
	{
		this.mode = mode;
		reapUI = IngameController.Instance.FacilityReapUI;
		facilityReapUIPanel = reapUI.UIMainPanel;
		if (mstItem != null && mstItem.stored == ItemStoreType.InCostumeCabin)
		{
			loaded = false;
			SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo(loadingPos, 100);
			CostumeCabinLoadInitialize(startPosition, amount, mstItem);
			return;
		}
		IngameUIRoot ingameUIRoot = IngameController.Instance.IngameUIRoot;
		Transform target = null;
		switch (this.mode)
		{
		case Mode.Money:
			target = ingameUIRoot.moneyIconTransform;
			break;
		case Mode.ExpPoint:
			target = ingameUIRoot.expSliderTransform;
			break;
		case Mode.RankPoint:
			target = ingameUIRoot.rankSliderTransform;
			break;
		case Mode.Crystal:
			target = ingameUIRoot.crystalIconTransform;
			break;
		case Mode.Product:
			target = reapUI.ProductionIcon;
			break;
		case Mode.Decoration:
			target = ingameUIRoot.shopButtonTransform;
			break;
		case Mode.PoolingExpPoint:
			target = ingameUIRoot.homeButtonTransform;
			break;
		case Mode.PoolingRankPoint:
			target = ingameUIRoot.homeButtonTransform;
			break;
		case Mode.BalloonPoint:
			target = ingameUIRoot.rankIconTransform;
			break;
		case Mode.NeighborBalloonPoint:
			target = ingameUIRoot.homeButtonTransform;
			break;
		case Mode.BusinessPoint:
			target = ingameUIRoot.rankIconTransform;
			break;
		case Mode.BestFriendPoint:
			target = ingameUIRoot.rankIconTransform;
			break;
		}
		// Opens the reap UI for the item's storage type; Product icons fly to that UI's
		// ProductionIcon.
		if (this.mode == Mode.Product)
		{
			reapUI.Open(mstItem.stored);
		}
		_Initialize(target, startPosition, mstItem, amount);
	}

	/// <summary>
	/// Apparel variant that uses the same target selection as Initialize. It always opens the reap
	/// UI for the apparel workshop, sets a fixed item-get sound for Product arrivals and shows a
	/// gender badge. mstItem is dereferenced for its image path, so it must not be null despite the
	/// default.
	/// </summary>
	public void InitializeAsApparel(Mode mode, Vector3 startPosition, int amount, MstItem mstItem = null)
	{
		this.mode = mode;
		this.amount = amount;
		reapUI = IngameController.Instance.FacilityReapUI;
		facilityReapUIPanel = reapUI.UIMainPanel;
		IngameUIRoot ingameUIRoot = IngameController.Instance.IngameUIRoot;
		Transform target = null;
		switch (this.mode)
		{
		case Mode.Money:
			target = ingameUIRoot.moneyIconTransform;
			break;
		case Mode.ExpPoint:
			target = ingameUIRoot.expSliderTransform;
			break;
		case Mode.RankPoint:
			target = ingameUIRoot.rankSliderTransform;
			break;
		case Mode.Crystal:
			target = ingameUIRoot.crystalIconTransform;
			break;
		case Mode.Product:
			target = reapUI.ProductionIcon;
			break;
		case Mode.Decoration:
			target = ingameUIRoot.shopButtonTransform;
			break;
		case Mode.PoolingExpPoint:
			target = ingameUIRoot.homeButtonTransform;
			break;
		case Mode.PoolingRankPoint:
			target = ingameUIRoot.homeButtonTransform;
			break;
		case Mode.BalloonPoint:
			target = ingameUIRoot.rankIconTransform;
			break;
		case Mode.NeighborBalloonPoint:
			target = ingameUIRoot.homeButtonTransform;
			break;
		case Mode.BusinessPoint:
			target = ingameUIRoot.rankIconTransform;
			break;
		case Mode.BestFriendPoint:
			target = ingameUIRoot.rankIconTransform;
			break;
		}
		reapUI.Open(ItemStoreType.InApparelWorkshop);
		_Initialize(target, startPosition, mstItem, amount);
		getSE = "se_common_item_get";
		genderSprite.gameObject.SetActive(value: true);
		// When no gender can be derived from the image path, the badge stays visible with the
		// prefab's sprite and only a log line is written.
		AvatarModel.Gender? gender = CostumeModel.GenderExtractionJudgment(mstItem.imagePath);
		if (!gender.HasValue)
		{
			Debug.Log("HomingIcon#InitializeAsApparel : gender error");
		}
		else
		{
			SingletonBehaviour<AssetManager>.Instance.Get(CostumeModel.CostumeGenderIconPath(gender.Value), delegate(Sprite sprite)
			{
				genderSprite.sprite2D = sprite;
			});
		}
	}

	/// <summary>
	/// Costume variant: it always flies to the reap UI's ProductionIcon and always spawns the
	/// EffFollow trail. loaded is not cleared, so the icon moves while the thumbnail is still
	/// loading.
	/// </summary>
	public void InitializeAsCostume(Mode mode, Vector3 startPosition, int mstCostumeID, int mstCostumeColorID, int amount)
	{
		this.mode = mode;
		this.amount = amount;
		reapUI = IngameController.Instance.FacilityReapUI;
		facilityReapUIPanel = reapUI.UIMainPanel;
		reapUI.Open(ItemStoreType.InCostumeCabin);
		base.transform.parent = SingletonBehaviour<UIManager>.Instance.Camera.transform;
		Util.Normalize(base.transform);
		SetParameter(startPosition, reapUI.ProductionIcon);
		Vector3 position = UIPositionToWorldPosition(base.transform.position);
		followAnime = UnityEngine.Object.Instantiate(SingletonBehaviour<SharedPrefab>.Instance.Find("EffFollow"), position, Quaternion.identity);
		SwitchSprite();
		amountLabel.text = "+" + amount;
		SingletonBehaviour<AssetManager>.Instance.Get(CostumeModel.ThumbnailPath(mstCostumeID, mstCostumeColorID), delegate(Sprite sprite)
		{
			// The icon may already be destroyed when the thumbnail arrives; Unity's overloaded
			// equality makes a destroyed component compare equal to null.
			if (this != null && sprite != null && productIcon != null)
			{
				productIcon.sprite2D = sprite;
			}
		});
	}

	/// <summary>
	/// Image-path variant: the target is always the shop button, whatever the mode.
	/// </summary>
	public void Initialize(Mode mode, Vector3 startPosition, int amount, string imagePath)
	{
		this.mode = mode;
		reapUI = IngameController.Instance.FacilityReapUI;
		facilityReapUIPanel = reapUI.UIMainPanel;
		IngameUIRoot ingameUIRoot = IngameController.Instance.IngameUIRoot;
		Transform target = ingameUIRoot.shopButtonTransform;
		_Initialize(target, startPosition, imagePath, amount);
	}

	/// <summary>
	/// Shared setup for the item-based variants: the icon is parented under the UI camera's
	/// transform before being positioned. Only Product spawns the EffFollow trail, and the sprite
	/// request does not hold back movement.
	/// </summary>
	private void _Initialize(Transform target, Vector3 startPosition, MstItem mstItem, int amount)
	{
		this.mstItem = mstItem;
		this.amount = amount;
		base.transform.parent = SingletonBehaviour<UIManager>.Instance.Camera.transform;
		Util.Normalize(base.transform);
		SetParameter(startPosition, target);
		if (mode == Mode.Product)
		{
			Vector3 position = UIPositionToWorldPosition(base.transform.position);
			followAnime = UnityEngine.Object.Instantiate(SingletonBehaviour<SharedPrefab>.Instance.Find("EffFollow"), position, Quaternion.identity);
		}
		SwitchSprite();
		amountLabel.text = "+" + amount;
		if (mstItem != null)
		{
			SingletonBehaviour<AssetManager>.Instance.Get(mstItem.imagePath, delegate(Sprite sprite)
			{
				productIcon.sprite2D = sprite;
			});
		}
	}

	/// <summary>
	/// Path-based setup. Decoration gets the EffectHoming trail, and the icon stays frozen with its
	/// sprites unswitched until the image arrives; the callback then applies SwitchSprite, the
	/// label and the sprite together.
	/// </summary>
	private void _Initialize(Transform target, Vector3 startPosition, string path, int amount)
	{
		mstItem = mstItem;
		this.amount = amount;
		base.transform.parent = SingletonBehaviour<UIManager>.Instance.Camera.transform;
		Util.Normalize(base.transform);
		SetParameter(startPosition, target);
		if (mode == Mode.Decoration)
		{
			Vector3 position = UIPositionToWorldPosition(base.transform.position);
			followAnime = UnityEngine.Object.Instantiate(SingletonBehaviour<SharedPrefab>.Instance.Find("EffectHoming"), position, Quaternion.identity);
		}
		loaded = false;
		SingletonBehaviour<AssetManager>.Instance.Get(path, delegate(Sprite sprite)
		{
			// Skips all setup if the icon was destroyed while the asset loaded.
			if (!(this == null))
			{
				SwitchSprite();
				amountLabel.text = "+" + amount;
				productIcon.sprite2D = sprite;
				loaded = true;
			}
		});
	}

	/// <summary>
	/// Deferred setup for costume-cabin items: every step that Initialize and _Initialize would do
	/// runs inside the image callback. Then loaded is set, so Update starts moving the icon. The
	/// EffFollow trail is spawned here for any mode.
	/// </summary>
	private void CostumeCabinLoadInitialize(Vector3 startPosition, int amount, MstItem mstItem)
	{
		SingletonBehaviour<AssetManager>.Instance.Get(mstItem.imagePath, delegate(Sprite sprite)
		{
			if (!(this == null))
			{
				// A missing sprite keeps the prefab's image, but setup still completes and the
				// icon starts moving.
				if (sprite != null)
				{
					productIcon.sprite2D = sprite;
				}
				// Removes the loading indicator copied in Initialize.
				Util.DeleteAllChildren(loadingPos.transform);
				IngameUIRoot ingameUIRoot = IngameController.Instance.IngameUIRoot;
				Transform target = null;
				switch (mode)
				{
				case Mode.Money:
					target = ingameUIRoot.moneyIconTransform;
					break;
				case Mode.ExpPoint:
					target = ingameUIRoot.expSliderTransform;
					break;
				case Mode.RankPoint:
					target = ingameUIRoot.rankSliderTransform;
					break;
				case Mode.Crystal:
					target = ingameUIRoot.crystalIconTransform;
					break;
				case Mode.Product:
					target = reapUI.ProductionIcon;
					break;
				case Mode.Decoration:
					target = ingameUIRoot.shopButtonTransform;
					break;
				}
				if (mode == Mode.Product)
				{
					reapUI.Open(mstItem.stored);
				}
				this.mstItem = mstItem;
				this.amount = amount;
				base.transform.parent = SingletonBehaviour<UIManager>.Instance.Camera.transform;
				Util.Normalize(base.transform);
				SetParameter(startPosition, target);
				Vector3 position = UIPositionToWorldPosition(base.transform.position);
				followAnime = UnityEngine.Object.Instantiate(SingletonBehaviour<SharedPrefab>.Instance.Find("EffFollow"), position, Quaternion.identity);
				SwitchSprite();
				amountLabel.text = "+" + amount;
				loaded = true;
			}
		});
	}

	/// <summary>
	/// Vector3 arguments convert implicitly to Vector2, dropping z, so the icon's initial position
	/// always has z = 0; for example a start of (1.2, 0.5, 3) places it at (1.2, 0.5, 0). The
	/// target must be non-null.
	/// </summary>
	protected void SetParameter(Vector2 start, Transform target)
	{
		startPos = start;
		targetObj = target;
		Vector3 position = targetObj.position;
		targetPos = position;
		base.transform.position = startPos;
	}

	/// <summary>
	/// Each frame moves the icon by the curve value t of the remaining gap; with t = 0.25 it covers
	/// a quarter of the current distance to the live target. t is read before cachedTime advances,
	/// so the first moving frame uses curve(0).
	/// </summary>
	protected void Update()
	{
		if (loaded)
		{
			Vector3 position = base.transform.position;
			float t = curve.Evaluate(cachedTime);
			cachedTime += Time.deltaTime;
			base.transform.position = Vector3.Slerp(base.transform.position, targetObj.transform.position, t);
			// Both points are mapped from UI-camera to main-camera world space; the trail sits at
			// the new position and looks back at the position from before this frame's step.
			if (followAnime != null)
			{
				Camera camera = SingletonBehaviour<UIManager>.Instance.Camera;
				Vector3 messengerPosition = base.transform.position;
				messengerPosition = camera.WorldToScreenPoint(messengerPosition);
				messengerPosition = Camera.main.ScreenToWorldPoint(messengerPosition);
				followAnime.transform.position = messengerPosition;
				messengerPosition = position;
				messengerPosition = camera.WorldToScreenPoint(messengerPosition);
				messengerPosition = Camera.main.ScreenToWorldPoint(messengerPosition);
				followAnime.transform.LookAt(messengerPosition);
			}
			// Arrival depends only on the curve value, not on distance, so a curve that never
			// reaches 0.6 keeps the icon flying.
			if (t >= 0.6f)
			{
				OnArrived();
			}
		}
	}

	/// <summary>
	/// Snaps to the cached target position, stops the trail and fires the callback. It then credits
	/// the amount to the HUD for Money, ExpPoint, RankPoint and Crystal, and to the reap UI for
	/// Product and Costume; the other modes only play their sound before the icon is destroyed.
	/// </summary>
	private void OnArrived()
	{
		base.transform.position = targetPos;
		if (followAnime != null)
		{
			ParticleSystem component = followAnime.GetComponent<ParticleSystem>();
			component.Stop();
		}
		onArrived?.Invoke();
		switch (mode)
		{
		case Mode.Money:
			IngameController.Instance.IngameUIRoot.IncreaseMoney(amount);
			SingletonBehaviour<SoundManager>.Instance.PlaySound(moneyGetSe, 0);
			break;
		case Mode.ExpPoint:
			IngameController.Instance.IngameUIRoot.IncreaseExpPoint(amount);
			SingletonBehaviour<SoundManager>.Instance.PlaySound(expGetSe, 0);
			break;
		case Mode.RankPoint:
			IngameController.Instance.IngameUIRoot.IncreaseRankPoint(amount);
			SingletonBehaviour<SoundManager>.Instance.PlaySound(rankGetSe, 0);
			break;
		case Mode.Product:
			IngameController.Instance.FacilityReapUI.PlusItems(amount);
			// getSE is set only for apparel icons; others fall back to productGetSe.
			SingletonBehaviour<SoundManager>.Instance.PlaySound(getSE ?? productGetSe, 0);
			break;
		case Mode.Costume:
			IngameController.Instance.FacilityReapUI.PlusItems(amount);
			SingletonBehaviour<SoundManager>.Instance.PlaySound(costumeGetSe, 0);
			break;
		case Mode.Crystal:
			IngameController.Instance.IngameUIRoot.IncreaseCrystal(amount);
			SingletonBehaviour<SoundManager>.Instance.PlaySound(diamondGetSe, 0);
			break;
		case Mode.Decoration:
			SingletonBehaviour<SoundManager>.Instance.PlaySound(decorationGetSe, 0);
			break;
		case Mode.PoolingExpPoint:
			SingletonBehaviour<SoundManager>.Instance.PlaySound(expGetSe, 0);
			break;
		case Mode.PoolingRankPoint:
			SingletonBehaviour<SoundManager>.Instance.PlaySound(rankGetSe, 0);
			break;
		case Mode.BalloonPoint:
			SingletonBehaviour<SoundManager>.Instance.PlaySound(balloonPointSe, 0);
			break;
		case Mode.NeighborBalloonPoint:
			SingletonBehaviour<SoundManager>.Instance.PlaySound(balloonPointSe, 0);
			break;
		case Mode.BusinessPoint:
			SingletonBehaviour<SoundManager>.Instance.PlaySound(businessPointSe, 0);
			break;
		case Mode.BestFriendPoint:
			SingletonBehaviour<SoundManager>.Instance.PlaySound(bestFriendPointSe, 0);
			break;
		}
		UnityEngine.Object.Destroy(base.gameObject);
	}

	/// <summary>
	/// Takes a point in UI-camera world space and returns the main-camera world point at the same
	/// screen position, reusing the screen z, the depth from the UI camera, as depth.
	/// </summary>
	private Vector3 UIPositionToWorldPosition(Vector3 worldPos)
	{
		Camera camera = SingletonBehaviour<UIManager>.Instance.Camera;
		return Camera.main.ScreenToWorldPoint(camera.WorldToScreenPoint(worldPos));
	}
}
