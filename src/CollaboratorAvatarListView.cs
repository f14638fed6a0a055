/*
 * Lists the requester and every helper of a business request as avatar rows. Initialize sets the
 * title for self or friend, shows a loading icon and asks the request for its helpers. When the
 * helpers arrive, GenerateItems builds row 0 for the requester and rows 1 onward for helpers. It
 * keeps avatarModels in the same order. Tapping a row opens a shared detail view, given the avatar
 * list plus user ids and names built in that same order.
 */
using System.Collections.Generic;
using UnityEngine;

	/// <summary>
	/// 働きアバターリスト表示のロジック.
	/// </summary>
	public class CollaboratorAvatarListView : BaseUI
	{
		/// <summary>
		/// 一度に表示していい限界のリスト数
		/// </summary>
		const int OneTimeDisplayList = 6;

		/// <summary>
		/// ラベルターゲット
		/// </summary>
		[SerializeField]
		UILabel titleLabel;

		/// <summary>
		/// ローディングアイコンのポジション
		/// </summary>
		[SerializeField]
		GameObject loadingIconPos;

		/// <summary>
		/// アイテムプレハブ
		/// </summary>
		[SerializeField]
		Prefab itemPrefab;

		/// <summary>
		/// グリッドコンポーネント
		/// </summary>
		[SerializeField]
		UIGrid grid;

		/// <summary>
		/// スクロールビュー
		/// </summary>
		[SerializeField]
		UIScrollView scrollView;

		/// <summary>
		/// 詳細画面
		/// </summary>
		CollaboratorAvatarDetailView detailView;

		/// <summary>
		/// 自分のアバター.
		/// </summary>
		AvatarModel myAvatar;

		/// <summary>
		/// 依頼主.
		/// </summary>
		BusinessRequestModel requestModel;

		/// <summary>
		/// 依頼主以外のリクエストモデル.
		/// </summary>
		BusinessRequestModel helperRequestModel;

		/// <summary>
		/// アバターのモデルリスト.
		/// </summary>
		List<AvatarModel> avatarModels = new List<AvatarModel>();

		/// <summary>
		/// 依頼主以外のリクエストモデルリスト.
		/// </summary>
		List<BusinessRequestHelperModel> reqestHelperModels = new List<BusinessRequestHelperModel>();

		/// <summary>
		/// アバターのユーザーIDリスト.
		/// </summary>
		List<int> userIds = new List<int>();

		/// <summary>
		/// アバターのユーザー名リスト.
		/// </summary>
		List<string> userNames = new List<string>();



		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="rm">BusinessRequestModel</param>
		public void Initialize(BusinessRequestModel rm)
		{
			requestModel = rm;
			reqestHelperModels.Clear();

			// The title depends on whether the requester is the current player.
			if (requestModel.userId != SingletonBehaviour<GameController>.Instance.User.id.Value)
			{
				titleLabel.text = Localization.Get("CollaboratorAvatarListView.friend.title");	
			}
			else {
				titleLabel.text = Localization.Get("CollaboratorAvatarListView.self.title");
			}

			SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo(loadingIconPos, MainPanel.depth + 1);

            rm.Helpers(rm, delegate(BusinessRequestModel request, List<BusinessRequestHelperModel> helpers)
            {
				if (AlreadyDestroyed())
				{
					return;
				}

				// The request returned with the helpers is used for row 0, while requestModel
				// keeps the one passed to Initialize.
				helperRequestModel = request;
				reqestHelperModels = helpers;
                GenerateItems();
			});
		}

		/// <summary>
		/// リストアイテムを生成.
		/// </summary>
		private void GenerateItems()
		{
			// Removes the loading icon and any earlier rows before rebuilding.
			Util.DeleteAllChildren(loadingIconPos.transform);
			Util.DeleteAllChildren(grid.transform);

			avatarModels.Clear();

			List<GameObject> items = new List<GameObject>();

			int num = 0;
			// Row 0 is always the requester, so helper rows and avatarModels entries start at
			// index 1.
			InstantiateItem(num, helperRequestModel);
			avatarModels.Add(helperRequestModel.Avatar);
			num++;

			foreach (BusinessRequestHelperModel rhm in reqestHelperModels)
			{
				GameObject obj = InstantiateItem(num, rhm);

				if (num >= OneTimeDisplayList)
				{
					items.Add(obj);
				}

				avatarModels.Add(rhm.Avatar);
				num++;
			}

			grid.Reposition();
			scrollView.ResetPosition();
		}

		/// <summary>
		/// 依頼主
		/// </summary>
		/// <returns>The item.</returns>
		/// <param name="index">Index.</param>
		/// <param name="rm">Rm.</param>
		private GameObject InstantiateItem(int index, BusinessRequestModel rm)
		{
			GameObject obj = Util.InstantiateTo(grid.gameObject, itemPrefab);
			obj.name = string.Format("item{0:000}", index);
			CollaboratorAvatarListItem item = obj.GetComponent<CollaboratorAvatarListItem>();

			// Both overloads pass the requester's user id as the windowUserId argument.
			item.Initialize(requestModel.userId, index, rm, OnCollaboratorAvatarListItemClicked);

			return obj;
		}

		/// <summary>
		/// それ以外（依頼主ではない人）
		/// </summary>
		/// <returns>The item.</returns>
		/// <param name="index">Index.</param>
		/// <param name="rhm">Rhm.</param>
		private GameObject InstantiateItem(int index, BusinessRequestHelperModel rhm)
		{
			GameObject obj = Util.InstantiateTo(grid.gameObject, itemPrefab);
			obj.name = string.Format("item{0:000}", index);
			CollaboratorAvatarListItem item = obj.GetComponent<CollaboratorAvatarListItem>();

			item.Initialize(requestModel.userId, index, rhm, OnCollaboratorAvatarListItemClicked);

			return obj;
		}

		/// <summary>
		/// リストアイテムをタップされた直後の処理
		/// </summary>
		/// <param name="index">アバター情報の入っているのindex番号</param>
		private void OnCollaboratorAvatarListItemClicked(int index)
		{

			// The detail view is created once and reused for later taps.
			if (detailView == null)
			{
				detailView = SingletonBehaviour<UIManager>.Instance.GenerateUI<CollaboratorAvatarDetailView>("CollaboratorAvatarDetailView");
			}

			// 画面を重ねる
			navigation.BaseUI.AddChild(detailView);
			navigation.PushUI(detailView, true);

			// Rebuilt on each tap in row order, requester first and then helpers, so each index
			// matches the same avatar in avatarModels.
			userIds.Clear();
			userNames.Clear();
			userIds.Add(requestModel.userId);
			userNames.Add(requestModel.userName);
			foreach (BusinessRequestHelperModel rhm in reqestHelperModels)
			{
				userIds.Add(rhm.userId);
				userNames.Add(rhm.userName);
			}
			// アバター詳細
			detailView.Initialize(avatarModels[index], avatarModels, requestModel.Avatar, requestModel.userId, userIds, userNames, index);
		}
	}
