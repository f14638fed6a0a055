/*
 * Rents a cart through a list of courses. Initialize builds the list once, and courseIndex pages
 * through it: UpdateView reads the index and the arrow buttons move it with wrap-around. A free
 * course is rented straight away under a UI lock; a paid one is rented only after
 * UseDiamondWindow's confirmation. Both paths end in OnRented.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Rents a shopping cart. The courses are shown one at a time: the free course while the free cart
/// may be rented for nothing, then the paid courses of the master setting, paid in crystals.
/// OnRentalSuccess runs once the server has taken the rental.
/// </summary>
public class RentalCartWindow : WindowUI
{
	[SerializeField]
	private UILabel spanLabel;

	[SerializeField]
	private UILabel priceLabel;

	[SerializeField]
	private GameObject priceObj;

	[SerializeField]
	private GameObject freeObj;

	[SerializeField]
	private UILabel pageLabel;

	[SerializeField]
	private UIButton leftButton;

	[SerializeField]
	private UIButton rightButton;

	[SerializeField]
	private UIButton rentalButton;

	public Action OnRentalSuccess;

	private ShoppingCartModel model;

	private List<RentalCartCourse> courses = new List<RentalCartCourse>();

	private int courseIndex;

	public void Initialize(ShoppingCartModel model)
	{
		this.model = model;
		courses.Clear();
		// While a free rental is possible, the free course is the only one offered and the paid
		// courses are left out.
		if (model.IsRentableFree)
		{
			courses.Add(RentalCartCourse.Free(model));
		}
		else
		{
			// A missing setting array yields no courses, and UpdateView then shows an empty page
			// with the rental button disabled.
			MstShoppingCart.Setting[] settings = Mst.Instance.mstShoppingCart.setting ?? new MstShoppingCart.Setting[0];
			foreach (MstShoppingCart.Setting setting in settings)
			{
				courses.Add(new RentalCartCourse(setting));
			}
		}
		courseIndex = 0;
		UpdateView();
	}

	private void UpdateView()
	{
		// The paging arrows show only when there are two or more courses.
		bool paging = courses.Count > 1;
		leftButton.gameObject.SetActive(paging);
		rightButton.gameObject.SetActive(paging);
		if (courses.Count == 0)
		{
			spanLabel.text = string.Empty;
			pageLabel.text = string.Empty;
			priceObj.SetActive(false);
			freeObj.SetActive(false);
			rentalButton.isEnabled = false;
			return;
		}
		RentalCartCourse course = courses[courseIndex];
		spanLabel.text = GameTimeHelper.GetTimeText(course.Span);
		// Example: the second of three courses shows 2/3.
		pageLabel.text = string.Format("{0}/{1}", courseIndex + 1, courses.Count);
		freeObj.SetActive(course.IsFree);
		priceObj.SetActive(!course.IsFree);
		// The price label is filled even for a free course; priceObj is hidden in that case.
		priceLabel.text = course.Price.ToString();
		rentalButton.isEnabled = true;
	}

	public void OnLeftButton()
	{
		if (courses.Count <= 1)
		{
			return;
		}
		courseIndex = courseIndex <= 0 ? courses.Count - 1 : courseIndex - 1;
		UpdateView();
	}

	public void OnRightButton()
	{
		if (courses.Count <= 1)
		{
			return;
		}
		courseIndex = courseIndex >= courses.Count - 1 ? 0 : courseIndex + 1;
		UpdateView();
	}

	public void OnRentalButton()
	{
		if (courses.Count == 0)
		{
			return;
		}
		RentalCartCourse course = courses[courseIndex];
		if (course.IsFree)
		{
			// Disabled at once so that a second tap cannot send another free rental.
			rentalButton.isEnabled = false;
			SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Normal);
			model.FreeRental(course, () =>
			{
				SingletonBehaviour<UIManager>.Instance.Unlock();
				OnRented();
			});
			return;
		}

		UseDiamondWindow window = UseDiamondWindow.Generate(
			Localization.Format("RentalCartWindow.UseDiamondWindow.Message", GameTimeHelper.GetTimeText(course.Span)),
			course.Price,
			Localization.Get("RentalCartWindow.UseDiamondWindow.OK"),
			Localization.Get("RentalCartWindow.UseDiamondWindow.Cancel"));
		window.onUseCrystal = (Action<int, Vector3> applyMethod) =>
		{
			model.Rental(course, () =>
			{
				// Crystals are deducted locally only after the server accepts the paid rental.
				applyMethod(course.Price, Vector3.zero);
				OnRented();
			});
		};
	}

	/// <summary>
	/// The window closes after the listeners have been told, so OnDisappeared sees the cart rented.
	/// </summary>
	private void OnRented()
	{
		if (OnRentalSuccess != null)
		{
			OnRentalSuccess();
		}
		if (!AlreadyDestroyed())
		{
			Close();
		}
	}
}
