/*
 * A vertical NGUI scroll view that shows itemCountMax rows using only objectCount pooled row
 * objects. Update compares the panel's clip offset with the offset recorded at first setup. For
 * each whole cell scrolled, it moves the top row to the end or the bottom row to the front and
 * calls onUpdateItem with the data index that row now shows. Bounds are computed from the item
 * count rather than from the children.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIRollScrollView : UIScrollView
{
	int objectCount;
	int itemCountMax;

	[SerializeField]
	Transform itemsPos;

	[SerializeField]
	Bounds itemBounds;

	public Action<int, GameObject> onUpdateItem;

	int rollCount;

	float cellHeight;
	float itemOffset;

	float startOffsetY = -999999;
	List<GameObject> objects;
	Vector3 bufferPos = new Vector3();
	public List<GameObject> Initialize(int itemCountMax, GameObject obj, int objectCount = 6)
	{

		this.objectCount = objectCount;
		this.itemCountMax = itemCountMax;

		cellHeight = itemsPos.GetComponent<UIGrid>().cellHeight;

		objects = GenerateObjects(obj);

		FirstSetup();

		return objects;

	}

	public void ResetView(int itemCountMax)
	{
		this.itemCountMax = itemCountMax;
		FirstSetup();
		CalculateBounds(false);

		ResetPosition();
		for (int i = 0; i < objects.Count; i++)
		{
			objects[i].SetActive(i < itemCountMax);
		}
	}

	List<GameObject> GenerateObjects(GameObject obj)
	{
		List<GameObject> tempObjects = new List<GameObject>();

		for (int i = 0; i < objectCount; i++)
		{
			var addedItem = Util.InstantiateTo(itemsPos.gameObject, obj);
			addedItem.name = string.Format("item{0:000}", i);

			tempObjects.Add(addedItem);
		}

		return tempObjects;
	}


	void Update()
	{

		float offset = panel.clipOffset.y;

		float tempOffset = offset - startOffsetY;

		// Thresholds are measured from the start offset. With cellHeight 100 and rollCount 0,
		// falling below -200 moves the top row to the end, and rising above -100 brings the bottom
		// row back; each roll shifts both thresholds by one cell.
		float upOffset = cellHeight * (2 + rollCount) * -1;

		float downOffset = cellHeight * (1 + rollCount) * -1;


		if (tempOffset < upOffset)
		{
			if (objectCount + rollCount >= this.itemCountMax)
				return;

			CirculateTopItem();
			rollCount++;
			// Recursing handles a jump of several cells in one frame, moving one row per call
			// until the offset is back between the thresholds or a limit stops it.
			Update();
		}
		else if (downOffset < tempOffset)
		{
			if (rollCount <= 0)
				return;

			CirculateButtomItem();
			rollCount--;
			Update();
		}

	}

	void OnEnable()
	{

		FirstSetup();

	}

	void FirstSetup()
	{
		if (startOffsetY != -999999)
			return;


		if (!NGUITools.GetActive(this))
			return;

		if (itemCountMax == 0)
			return;

		this.CalculateBounds(true);
		this.ResetPosition();

		startOffsetY = panel.clipOffset.y;

		var grid = this.itemsPos.GetComponent<UIGrid>();

		grid.Reposition();

		// The UIGrid is destroyed after one Reposition so it cannot move rows that are later
		// placed by hand.
		Destroy(grid);

		for (int i = 0; i < objects.Count; i++)
		{
			if (i >= itemCountMax)
			{
				objects[i].SetActive(false);
			}
		}

		Debug.Log("-----startOffsetY:" + startOffsetY + "------");

	}

	/// <summary>
	/// 上から末尾へ。
	/// </summary>
	void CirculateTopItem()
	{
		Debug.Log("-----Circulate Top Item-------");

		var tempObj = itemsPos.GetChild(0).gameObject;

		tempObj.name = string.Format("item{0:000}", objectCount + rollCount);

		tempObj.transform.SetAsLastSibling();

		ClearBufferVector();

		// The row goes one cell below the last shown row. With 6 objects, rollCount 0 and
		// cellHeight 100, it becomes item006 at y = -600.
		bufferPos.y = cellHeight * (objectCount + rollCount) * -1;

		tempObj.transform.localPosition = bufferPos;

		if (this.onUpdateItem != null)
		{
			onUpdateItem(objectCount + rollCount, tempObj);
		}
	}

	/// <summary>
	/// 末尾から上へ。
	/// </summary>
	void CirculateButtomItem()
	{
		Debug.Log("-----Circulate Buttom Item-------");

		var tempObj = itemsPos.GetChild(objectCount - 1).gameObject;
		tempObj.name = string.Format("item{0:000}", rollCount - 1);

		tempObj.transform.SetAsFirstSibling();
		ClearBufferVector();
		bufferPos.y = cellHeight * (rollCount - 1) * -1;
		tempObj.transform.localPosition = bufferPos;

		if (this.onUpdateItem != null)
		{
			onUpdateItem(rollCount - 1, tempObj);
		}

	}

	void ClearBufferVector()
	{
		bufferPos.x = 0;
		bufferPos.y = 0;
		bufferPos.z = 0;
	}

	void CalculateBounds(bool isInitialize = true)
	{
		mCalculatedBounds = true;

		if (isInitialize)
		{
			itemOffset = cellHeight - itemBounds.size.y;
			Debug.Log("itemOffset:" + itemOffset);
		}

		Debug.Log("Min" + mBounds.min);
		Debug.Log("Max" + mBounds.max);
		Debug.Log("Size" + mBounds.size);

		var tempMin = itemBounds.min;
		// The bottom edge lies itemCountMax cells below the first item's top. With 20 items and
		// cellHeight 100, the height is 2000 minus itemOffset.
		tempMin.y = -cellHeight * itemCountMax + itemOffset + itemBounds.max.y;


		mBounds.min = tempMin;
		mBounds.max = itemBounds.max;

	}

	public override Bounds bounds
	{
		get
		{
			return mBounds;
		}
	}


}
