/*
 * Holds neighbor visit history entries and Index, which fetches the history list under
 * NeighborModel.ApiPath.
 */
using System;
using UnityEngine;
using UniRx;

public class NeighborVisitHistoryModel : BaseModel
{
	public User user;

	public AvatarModel avatar;


	public struct User
	{
		public int userId;
		
		public string nickname;
		
		public int generationNumber;
		
		public int mstRankId;


		public string Nickname
		{
			get {
				// Appends a localized suffix to the raw nickname for display.
				return nickname + Localization.Get("User.NickName");
			}
		}


		public MstRank MstRank
		{
			get {
				return MstRank.FindByID(mstRankId);
			}
		}
	}


	public static UniRx.IObservable<Neghbors> Index()
	{
		// Each subscription sends its own request, emits the parsed Neghbors once and completes.
		// Disposing returns Disposable.Empty and does not cancel the request.
		return Observable.Create<Neghbors>(
			observer => {
				Net.HTTP.GetAndParse<Neghbors>(
					NeighborModel.ApiPath + "/history",
					null,
					(Neghbors model) => {
						observer.OnNext(model);
						observer.OnCompleted();
					}
				);
				return Disposable.Empty;
			}
		);
	}

	public struct Neghbors {
		public NeighborVisitHistoryModel[] visitedNeighbor;

		public ShoppingCartNeighborModel[] shoppingCart;
	}
}
