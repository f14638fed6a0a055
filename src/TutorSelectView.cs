/*
 * Builds the tutor selection list: it clears the grid, creates one item per master tutor entry,
 * lays the items out again and scrolls the view back to the top.
 */
using UnityEngine;

public class TutorSelectView : BaseUI
{
	private const int OneTimeDisplayList = 4;

	[SerializeField]
	private Prefab itemPrefab;
	[SerializeField]
	private UIScrollView scrollView;
	[SerializeField]
	private UIGrid grid;
	
	/// <summary>
	/// リストのビュー初期化
	/// </summary>
	public void InitializeView()
	{
		GenerateItems();
	}
	
	/// <summary>
	/// 生成
	/// </summary>
	private void GenerateItems()
	{
		// Clearing first means calling InitializeView again rebuilds the list instead of appending
		// to it.
		Util.DeleteAllChildren(grid.transform);
		
		foreach (MstTutor mst in Mst.Instance.mstTutor)
		{
			InstantiateItem(mst);
		}
		
		// Reposition runs after every item exists, so the grid lays them all out together.
		this.grid.Reposition();
		
		this.scrollView.contentPivot = UIWidget.Pivot.Top;
		this.scrollView.ResetPosition();
	}
	
	/// <summary>
	/// アイテムの生成
	/// </summary>
	/// <param name="mst"></param>
	private GameObject InstantiateItem(MstTutor mst)
	{
		GameObject item = Util.InstantiateTo(grid.gameObject, itemPrefab);
		item.name = string.Format("item{0:000}", mst.name);
		
		TutorSelectItem tutorSelectItem = item.GetComponent<TutorSelectItem>();
		tutorSelectItem.Initialize(mst);
        
		return item;
	}
}
