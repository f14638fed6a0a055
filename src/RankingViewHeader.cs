/*
 * Header of a ranking view with two genre buttons (friend, global) and three category buttons
 * (popularity, level, rank point). Taps are passed as enum values to the callbacks given to
 * Initialize. The owner calls UpdateView with the current genre and category to mark the
 * selection. The selected button gets the highlighted sprite and is disabled so it cannot be
 * tapped again, while the other buttons get the normal sprite and are enabled. DisableButtons
 * turns all five off until the next UpdateView.
 */
using UnityEngine;
using System;

public class RankingViewHeader : MonoBehaviour {

	// -------------------- Field --------------------
	[SerializeField] UIButton friendButton;
	[SerializeField] UIButton globalButton;
	[SerializeField] UIButton popularButton;
	[SerializeField] UIButton levelButton;
	[SerializeField] UIButton rankButton;
	/// <summary>
	/// Sprite names written into each button's normalSprite to mark it as selected or not.
	/// </summary>
	static readonly string SelectingButtonSprite = "AffirmationSmallButton";
	static readonly string NormalButtonSprite = "SubSmallButton";
	Action<RankingModel.Genre> onGenreButton;
	Action<RankingModel.Category> onCategoryButton;


	// -------------------- Initializer --------------------
	public void Initialize (Action<RankingModel.Genre> onGenreButton, Action<RankingModel.Category> onCategoryButton) {
		this.onGenreButton = onGenreButton;
		this.onCategoryButton = onCategoryButton;
		// Only the friend button is activated here; the other buttons are not touched.
		friendButton.gameObject.SetActive (true);
	}


	// -------------------- UpdateView --------------------
	public void UpdateView (RankingModel.Genre genre, RankingModel.Category category) {
		UpdateGenreButtonView (genre);
		UpdateCategoryButtonView (category);
	}
	public void DisableButtons () {
		friendButton.isEnabled = false;
		globalButton.isEnabled = false;
		popularButton.isEnabled = false;
		levelButton.isEnabled = false;
		rankButton.isEnabled = false;
	}

	/// <summary>
	/// Each button is set on its own, so a genre matching neither Friend nor Global leaves both
	/// buttons enabled with the normal sprite.
	/// </summary>
	void UpdateGenreButtonView (RankingModel.Genre genre) {
		if (genre == RankingModel.Genre.Friend) {
			friendButton.normalSprite = SelectingButtonSprite;
			friendButton.isEnabled = false;
		}
		else {
			friendButton.normalSprite = NormalButtonSprite;
			friendButton.isEnabled = true;
		}
		if (genre == RankingModel.Genre.Global) {
			globalButton.normalSprite = SelectingButtonSprite;
			globalButton.isEnabled = false;
		}
		else {
			globalButton.normalSprite = NormalButtonSprite;
			globalButton.isEnabled = true;
		}
	}
	/// <summary>
	/// A category other than these three leaves all three buttons enabled and unselected.
	/// </summary>
	void UpdateCategoryButtonView (RankingModel.Category category) {
		if (category == RankingModel.Category.Popularity) {
			popularButton.normalSprite = SelectingButtonSprite;
			popularButton.isEnabled = false;
		}
		else {
			popularButton.normalSprite = NormalButtonSprite;
			popularButton.isEnabled = true;
		}
		if (category == RankingModel.Category.Level) {
			levelButton.normalSprite = SelectingButtonSprite;
			levelButton.isEnabled = false;
		}
		else {
			levelButton.normalSprite = NormalButtonSprite;
			levelButton.isEnabled = true;
		}
		if (category == RankingModel.Category.RankPoint) {
			rankButton.normalSprite = SelectingButtonSprite;
			rankButton.isEnabled = false;
		}
		else {
			rankButton.normalSprite = NormalButtonSprite;
			rankButton.isEnabled = true;
		}
	}


	// -------------------- Event --------------------
	public void OnFriendButton () {
		// A tap before Initialize, or with a null callback, does nothing.
		if (onGenreButton != null) {
			onGenreButton (RankingModel.Genre.Friend);
		}
	}
	public void OnGlobalButton () {
		if (onGenreButton != null) {
			onGenreButton (RankingModel.Genre.Global);
		}
	}
	public void OnPopularButton () {
		if (onCategoryButton != null) {
			onCategoryButton (RankingModel.Category.Popularity);
		}
	}
	public void OnLevelButton () {
		if (onCategoryButton != null) {
			onCategoryButton (RankingModel.Category.Level);
		}
	}
	public void OnRankButton () {
		if (onCategoryButton != null) {
			onCategoryButton (RankingModel.Category.RankPoint);
		}
	}
}
