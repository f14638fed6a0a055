/*
 * Drives a carousel of category icons: a current icon between left and right neighbors, plus a
 * spare icon that slides in from an outer anchor on each move. Initialize must run first to store
 * the category and callback, clone the spare and set the sprites. Each button press steps the
 * category with wraparound, tweens every icon one slot over, then rotates the sprite references so
 * each field again names the icon in that role.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DecoCategorySelector : MonoBehaviour
{
	/// <summary>
	/// All and CategoryMin share 0, and Present and CategoryMax share 8, so the carousel cycles
	/// through nine values, 0 to 8.
	/// </summary>
	public enum Category
	{
		CategoryMin = 0,
		All         = 0,
		Flower      = 1,
		Fence       = 2,
		Road        = 3,
		Having      = 4,
		Crystal     = 5,
		Money       = 6,
		Action      = 7,
		Present     = 8,	// 贈答品カテゴリ（DLC最低限実装用）
		CategoryMax = 8,
	}

	[Serializable]
	struct CategorySprite
	{
		public Category category;
		public string spriteName;
	}

	static readonly string NextIconName    = "NextSprite";
	static readonly string CurrentIconName = "CurrentSprite";
	static readonly string LeftIconName    = "LeftSprite";
	static readonly string RightIconName   = "RightSprite";

	[SerializeField]
	UISprite leftIcon;

	[SerializeField]
	UISprite rightIcon;

	[SerializeField]
	UISprite currentIcon;

	[SerializeField]
	Transform leftPosition;

	[SerializeField]
	Transform rightPosition;

	[SerializeField]
	UIPanel panel;

	[SerializeField]
	List<CategorySprite> categorySprites;

	[SerializeField]
	float tweenDuration = 0.2f;

	Action<Category> onSelect;

	Category currentCategory;

	UISprite nextIcon;

	/// <summary>
	/// Cleared only when the spare's tween finishes; both buttons ignore presses while it is set.
	/// </summary>
	bool isMoving;
	
	public void Initialize(Category category, Action<Category> onSelect)
	{
		this.currentCategory = category;
		this.onSelect = onSelect;

		CreateNextIcon();

		SetIcons();
	}

	void SetIcons()
	{
		this.currentIcon.spriteName = FindCategoryIconName(this.currentCategory);

		// Wraps around; for Flower (1) the left neighbor is All (0) and the right is Fence (2).
		var leftCategory  = GetNextCategory(this.currentCategory,true);
		var rightCategory = GetNextCategory(this.currentCategory,false);
		
		this.leftIcon.spriteName  = FindCategoryIconName(leftCategory);
		this.rightIcon.spriteName = FindCategoryIconName(rightCategory);
	}

	void MoveIcons(bool isLeft)
	{
		this.isMoving = true;

		// The tweens start before the references are rotated because each tween takes its target
		// from the icon now in the neighboring role; swapping first would send icons to the wrong
		// slots.
		TweenCurrentIcon(isLeft);
		TweenLeftIcon(isLeft);
		TweenRightIcon(isLeft);
		TweenNextIcon(isLeft);

		SetNextIconSprite(isLeft);

		//--------------------------------------------
		// 入れ替え
		UISprite tmpIcon = nextIcon;

		// When icons slide left, the old left icon becomes the spare at the outer left anchor, and
		// the spare, tweening in from the right anchor, becomes the new right icon.
		if (isLeft)
		{
			nextIcon = leftIcon;
			leftIcon = currentIcon;
			currentIcon = rightIcon;
			rightIcon = tmpIcon;
		}
		else
		{
			nextIcon = rightIcon;
			rightIcon = currentIcon;
			currentIcon = leftIcon;
			leftIcon = tmpIcon;
		}
		
		nextIcon.name = NextIconName;
		leftIcon.name = LeftIconName;
		currentIcon.name = CurrentIconName;
		rightIcon.name = RightIconName;
	}
	
	void TweenCurrentIcon(bool isLeft)
	{
		if (isLeft)
		{
			TweenPosition.Begin( currentIcon.gameObject, tweenDuration, leftIcon.transform.localPosition );
			TweenColor.Begin( currentIcon.gameObject, tweenDuration, leftIcon.color );
			TweenScale.Begin( currentIcon.gameObject, tweenDuration, leftIcon.transform.localScale );
		}
		else
		{
			TweenPosition.Begin( currentIcon.gameObject, tweenDuration, rightIcon.transform.localPosition );
			TweenColor.Begin( currentIcon.gameObject, tweenDuration, rightIcon.color );
			TweenScale.Begin( currentIcon.gameObject, tweenDuration, rightIcon.transform.localScale );
		}
	}

	void TweenLeftIcon(bool isLeft)
	{
		if (isLeft)
		{
			TweenPosition.Begin( leftIcon.gameObject, tweenDuration, leftPosition.localPosition );
		}
		else
		{
			TweenPosition.Begin( leftIcon.gameObject, tweenDuration, currentIcon.transform.localPosition );
			TweenColor.Begin( leftIcon.gameObject, tweenDuration, currentIcon.color );
			TweenScale.Begin( leftIcon.gameObject, tweenDuration, currentIcon.transform.localScale );
		}
	}

	void TweenRightIcon(bool isLeft)
	{
		if (isLeft)
		{
			TweenPosition.Begin( rightIcon.gameObject, tweenDuration, currentIcon.transform.localPosition );
			TweenColor.Begin( rightIcon.gameObject, tweenDuration, currentIcon.color );
			TweenScale.Begin( rightIcon.gameObject, tweenDuration, currentIcon.transform.localScale );
		}
		else
		{
			TweenPosition.Begin( rightIcon.gameObject, tweenDuration, rightPosition.localPosition );
		}
	}
	
	void TweenNextIcon(bool isLeft)
	{
		if (nextIcon == null)
		{
			return;
		}

		TweenPosition tween;

		if (isLeft)
		{
			nextIcon.transform.localPosition = rightPosition.localPosition;
			nextIcon.transform.localScale = rightPosition.localScale;
			tween = TweenPosition.Begin( nextIcon.gameObject, tweenDuration, rightIcon.transform.localPosition );
		}
		else
		{
			nextIcon.transform.localPosition = leftPosition.localPosition;
			nextIcon.transform.localScale = leftPosition.localScale;
			tween = TweenPosition.Begin( nextIcon.gameObject, tweenDuration, leftIcon.transform.localPosition );
		}

		// Only this tween reports completion, so it alone clears the move flag; the delegate finds
		// the method by name, so renaming OnMoveFinished breaks it.
		tween.SetOnFinished( new EventDelegate(this, "OnMoveFinished") );
	}

	void OnMoveFinished()
	{
		isMoving = false;
	}

	void CreateNextIcon()
	{
		if (nextIcon != null)
		{
			return;
		}

		// 半端な位置に動いた時用に、次に来ることが確実な方向にもともと置いておく
		var go = Util.InstantiateTo( panel.gameObject, leftIcon.gameObject );
		go.name = NextIconName;

		nextIcon = go.GetComponent<UISprite>();
		nextIcon.spriteName = string.Empty;
	}

	// 横移動した際、 次に表示される方のアイコンをセット
	void SetNextIconSprite(bool nextMoveLeft)
	{
		if (nextIcon == null)
		{
			return;
		}

		// Inverted because icons sliding left expose a new right neighbor; currentCategory already
		// holds the new value, so after stepping right from Flower to Fence the spare shows Road.
		var category = GetNextCategory( this.currentCategory, !nextMoveLeft );
		nextIcon.spriteName = FindCategoryIconName( category );
	}

	string FindCategoryIconName(Category category)
	{
		// List.Find returns a default struct when nothing matches, so a category missing from
		// categorySprites yields a null sprite name; with duplicate entries the first one wins.
		var icon = categorySprites.Find( c => c.category == category );
		return icon.spriteName;
	}

	Category GetNextCategory( Category category, bool isLeft )
	{
		if ( isLeft )
		{
			// Wraps at both ends: stepping left from All gives Present, and stepping right from
			// Present gives CategoryMin, which is All.
			if ( category == Category.All )
			{
				category = Category.Present;
			}
			else
			{
				category -= 1;
			}
		}
		else
		{
			if ( category == Category.Present )
			{
				category = Category.CategoryMin;
			}
			else
			{
				category += 1;
			}
		}
		return category;
	}

	public void OnLeftButton()
	{
		if (isMoving)
		{
			return;
		}


		// The category is stepped before MoveIcons because the spare's sprite is chosen from the
		// new value; icons slide right when the selection moves left.
		currentCategory = GetNextCategory(currentCategory, true);
		MoveIcons(false);
		
		if (onSelect != null)
		{
			onSelect(currentCategory);
		}
	}

	public void OnRightButton()
	{
		if (isMoving)
		{
			return;
		}

		currentCategory = GetNextCategory(currentCategory, false);
		MoveIcons(true);

		if (onSelect != null)
		{
			onSelect(currentCategory);
		}
	}
}
