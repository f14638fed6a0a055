// The game server stand-in's answers for other players: friends and friend requests, bookmarks,
// neighbours and visits, rankings, announcements, settings, contact and social links. The other
// players are the ones of neighbors.json.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public static class SocialHandlers
	{
		static Store S { get { return Server.Store; } }

		static JObject Friend(JObject friend)
		{
			var copy = (JObject)friend.DeepClone();
			var owner = S.OwnerOfUser((int)friend["toUserId"]);
			copy["toUser"] = owner == null ? null : S.PlayerOf(owner);
			return copy;
		}

		static JArray Friends(string category)
		{
			return new JArray(S.List("friends").Where(f => category == null || (string)f["category"] == category).Select(f => Friend((JObject)f)));
		}

		static JObject Request(JObject request)
		{
			var copy = (JObject)request.DeepClone();
			var from = S.OwnerOfUser((int)request["fromUserId"]);
			var to = S.OwnerOfUser((int)request["toUserId"]);
			copy["fromUser"] = from == null ? null : S.PlayerOf(from);
			copy["toUser"] = to == null ? null : S.PlayerOf(to);
			return copy;
		}

		static JObject Page(string key, JArray list)
		{
			return new JObject { ["page"] = new JObject { ["total"] = 1 }, [key] = list };
		}

		static void Befriend(int userId, string category)
		{
			if (S.List("friends").Any(f => (int)f["toUserId"] == userId && (string)f["category"] != "Bookmark")) return;
			S.List("friends").Add(new JObject { ["id"] = S.NewId(), ["category"] = category, ["fromUserId"] = S.UserId, ["toUserId"] = userId });
			S.User["popularity"]["friendCount"] = (int)S.User["popularity"]["friendCount"] + 1;
		}

		/// <summary>
		/// Another player's user as the visitor sees it, with how the two are related.
		/// </summary>
		static JObject UserSeen(JObject owner)
		{
			var user = (JObject)owner["user"].DeepClone();
			int id = (int)user["id"];
			user["relationship"] = new JObject
			{
				["isRealFriend"] = S.List("friends").Any(f => (int)f["toUserId"] == id && (string)f["category"] == "Real"),
				["isGameFriend"] = S.List("friends").Any(f => (int)f["toUserId"] == id && (string)f["category"] == "Game"),
				["isRelation"] = false,
				["isBookmark"] = S.List("friends").Any(f => (int)f["toUserId"] == id && (string)f["category"] == "Bookmark"),
				["bookmarkCount"] = S.List("friends").Count(f => (string)f["category"] == "Bookmark"),
			};
			return user;
		}

		static JObject VisitPoints()
		{
			var points = S.Player["visitPoints"] as JObject;
			if (points == null)
			{
				points = new JObject { ["current"] = 5, ["max"] = 5 };
				S.Player["visitPoints"] = points;
			}
			return points;
		}

		static JArray Rankings(Req r)
		{
			string category = r.Get("category") ?? "level";
			var players = new List<JObject> { S.Player };
			foreach (JObject other in S.Others)
			{
				if (r.Get("genre") != "friend" || S.List("friends").Any(f => (int)f["toUserId"] == (int)other["user"]["id"] && (string)f["category"] != "Bookmark")) players.Add(other);
			}
			Func<JObject, int> score = p => category == "rankpoint" ? (int)p["user"]["status"]["rankPoint"]
				: category == "popularity" ? (int)p["user"]["popularity"]["friendCount"] + (int)p["user"]["popularity"]["bookmarkedCount"] + (int)p["user"]["popularity"]["visitorCount"]
				: (int)p["user"]["status"]["level"];
			// A page holds ten places (the client's RankingView); with no page asked, every place.
			int page = r.Int("page");
			var list = new JArray();
			int index = 0;
			foreach (var p in players.OrderByDescending(score))
			{
				index++;
				if (page > 0 && (index - 1) / 10 + 1 != page) continue;
				var popularity = p["user"]["popularity"];
				list.Add(new JObject
				{
					["id"] = p["user"]["id"],
					["player"] = S.PlayerOf(p),
					["playerLevel"] = p["user"]["status"]["level"],
					["playerRankPoint"] = p["user"]["status"]["rankPoint"],
					["playerPopularity"] = (int)popularity["friendCount"] + (int)popularity["bookmarkedCount"] + (int)popularity["visitorCount"],
					["situation"] = "None",
					["rankingNumber"] = index,
					["rankingIndex"] = index,
				});
			}
			return list;
		}

		public static void Register()
		{
			Server.Add("GET", "/api/announcements", r => S.Announcements);
			Server.Add("GET", "/api/choppers", r => r.Int("user_id", S.UserId) == S.UserId ? S.List("choppers") : new JArray());

			//======================================================================
			// Friends, bookmarks and friend requests
			//======================================================================
			Server.Add("GET", "/api/friends", r => Friends(null));
			Server.Add("GET", "/api/friends/real_users", r => Page("user", Friends("Real")));
			Server.Add("GET", "/api/friends/game_users", r => Page("user", Friends("Game")));
			Server.Add("GET", "/api/friends/bookmark_users", r => Friends("Bookmark"));
			Server.Add("GET", "/api/friends/relation_users", r => Page("user", new JArray()));
			Server.Add("POST", "/api/friends/create_bookmark", r => {
				var bookmark = new JObject { ["id"] = S.NewId(), ["category"] = "Bookmark", ["fromUserId"] = S.UserId, ["toUserId"] = r.Int("to_user_id") };
				S.List("friends").Add(bookmark);
				return Friend(bookmark);
			});
			Server.Add("DELETE", "/api/friends/remove_bookmark", r => {
				foreach (var f in S.List("friends").Where(f => (int)f["toUserId"] == r.Int("to_user_id") && (string)f["category"] == "Bookmark").ToList()) f.Remove();
				return null;
			});
			Server.Add("DELETE", "/api/friends/{id}", r => {
				var friend = Store.Find(S.Player["friends"], r.Id);
				if (friend != null)
				{
					friend.Remove();
					S.User["popularity"]["friendCount"] = Math.Max(0, (int)S.User["popularity"]["friendCount"] - 1);
				}
				return null;
			});
			Server.Add("GET", "/api/friend_requests", r => new JArray(S.List("friendRequests").Select(q => Request((JObject)q))));
			Server.Add("GET", "/api/friend_requests/sent", r => Page("request",
				new JArray(S.List("friendRequests").Where(q => (int)q["fromUserId"] == S.UserId).Select(q => Request((JObject)q)))));
			Server.Add("GET", "/api/friend_requests/received", r => Page("request",
				new JArray(S.List("friendRequests").Where(q => (int)q["toUserId"] == S.UserId).Select(q => Request((JObject)q)))));
			// 201 when sent, 208 when already sent, 200 when it answers the other's request.
			Server.Add("POST", "/api/friend_requests", r => {
				int to = r.Int("to_user_id");
				var received = S.List("friendRequests").FirstOrDefault(q => (int)q["fromUserId"] == to);
				if (received != null)
				{
					Befriend(to, (string)received["category"]);
					received.Remove();
					return Reply.Json(200, new JObject());
				}
				if (S.List("friendRequests").Any(q => (int)q["toUserId"] == to)) return Reply.Json(208, new JObject());
				string[] categories = { "Real", "Game", "Bookmark", "Facebook" };
				S.List("friendRequests").Add(new JObject {
					["id"] = S.NewId(), ["fromUserId"] = S.UserId, ["toUserId"] = to, ["category"] = categories[Math.Clamp(r.Int("category"), 0, 3)], ["status"] = "sent" });
				return Reply.Json(201, new JObject());
			});
			Server.Add("DELETE", "/api/friend_requests/{id}/cancel", r => {
				var request = Store.Find(S.Player["friendRequests"], r.Id);
				if (request == null) return Reply.Error(400, "The request is gone.");
				request.Remove();
				return null;
			});
			Server.Add("POST", "/api/friend_requests/{id}/accept", r => {
				var request = Store.Find(S.Player["friendRequests"], r.Id);
				if (request == null) return Reply.Error(400, "The request is gone.");
				Befriend((int)request["fromUserId"], (string)request["category"]);
				request.Remove();
				var popularity = S.User["popularity"];
				string key = (string)request["category"] == "Real" ? "receivedRealFriendRequestCount" : "receivedGameFriendRequestCount";
				popularity[key] = Math.Max(0, (int)popularity[key] - 1);
				return Friend((JObject)S.List("friends").Last());
			});
			Server.Add("DELETE", "/api/friend_requests/{id}/deny", r => {
				var request = Store.Find(S.Player["friendRequests"], r.Id);
				if (request == null) return Reply.Error(400, "The request is gone.");
				request.Remove();
				return null;
			});

			//======================================================================
			// Neighbours
			//======================================================================
			Server.Add("GET", "/api/neighbor/history", r => new JObject {
				["visitedNeighbor"] = new JArray(S.List("visitHistory").Select(h => {
					var owner = S.Other((int)h["userId"]);
					var avatar = owner == null ? null : Store.Find(owner["avatars"], (int)h["avatarId"]);
					return new JObject {
						["id"] = h["id"],
						["user"] = new JObject { ["userId"] = h["userId"], ["nickname"] = owner == null ? "" : owner["user"]["nickname"],
							["generationNumber"] = 1, ["mstRankId"] = owner == null ? 1 : owner["user"]["status"]["mstRankId"] },
						["avatar"] = avatar == null ? null : S.AvatarOut(avatar),
					};
				})),
				["shoppingCart"] = S.List("shoppers"),
			});
			Server.Add("GET", "/api/neighbor/visit", r => {
				var owner = S.Other(r.Int("user_id"));
				if (owner == null) return Server.Conflict("The player cannot be visited.");
				if (r.Get("preview") == null && r.Get("without_point") == null)
				{
					var points = VisitPoints();
					points["current"] = Math.Max(0, (int)points["current"] - 1);
					if (Store.Time(S.Player["awaySince"]) == null) S.Player["awaySince"] = Store.Now;
					S.Achieve("VisitNeighbor");
				}
				return new JObject
				{
					["user"] = UserSeen(owner),
					["facilities"] = owner["facilities"],
					["avatars"] = S.AvatarsOut(owner["avatars"]),
					["removedObstacles"] = new JArray(),
					["receivedProposals"] = new JArray(FamilyHandlers.Proposals().Where(p => p["toAvatar"].Type != JTokenType.Null
						&& Store.Find(owner["avatars"], (int)p["toAvatarId"]) != null)),
					["sentProposals"] = new JArray(),
					["tappedLands"] = new JArray(),
					["nurseryFacilityStudents"] = new JArray(),
					["kioskProductExist"] = owner["kiosks"] != null && owner["kiosks"].Any(k => !(bool)k["purchased"]),
					["tutor"] = null,
				};
			});
			Server.Add("GET", "/api/neighbor/matching", r => {
				var candidates = S.Others.Where(o => (int)o["user"]["id"] != r.Int("previous_user_id")).ToList();
				var points = VisitPoints();
				return new JObject
				{
					["id"] = S.NewId(),
					["neighborId"] = candidates.Count == 0 ? S.Others[0]["user"]["id"] : candidates[S.NewId() % candidates.Count]["user"]["id"],
					["maxVisitPoint"] = points["max"],
					["currentVisitPoint"] = points["current"],
					["recoverSecond"] = 3600,
				};
			});
			Server.Add("GET", "/api/neighbor/recover", r => {
				var points = VisitPoints();
				points["current"] = points["max"];
				S.Crystal(-(int)S.Mst["mstConfig"]["prices"]["recoverVisitPoint"]);
				return null;
			});
			Server.Add("PATCH", "/api/neighbor/clarify_avatar", r => {
				var owner = S.Other(r.Int("user_id"));
				var avatar = owner == null ? null : Store.Find(owner["avatars"], r.Int("avatar_id"));
				if (avatar == null) return Server.Conflict("No such avatar.");
				avatar["clarified"] = true;
				S.Crystal(-(int)S.Mst["mstConfig"]["prices"]["avatarClarify"]);
				return null;
			});
			Server.Add("GET", "/api/neighbor/search", r => {
				var owner = S.Others.Prepend(S.Player).FirstOrDefault(o => (string)o["user"]["userCode"] == r.Get("user_code"));
				return owner == null ? Server.Conflict("No player has that code.") : S.PlayerOf((JObject)owner);
			});
			Server.Add("GET", "/api/neighbor/{id}", r => {
				var owner = S.OwnerOfUser(r.Id);
				return owner == null ? Reply.Error(404, "no such player") : S.PlayerOf(owner);
			});

			//======================================================================
			// Rankings, settings, contact and social links
			//======================================================================
			Server.Add("GET", "/api/rankings", r => Rankings(r));
			Server.Add("GET", "/api/rankings/own", r => Rankings(r).First(e => (int)e["id"] == S.UserId));
			Server.Add("GET", "/api/setting/linking_code", r => new JObject { ["linkingCode"] = S.Player["linkingCode"] });
			Server.Add("GET", "/api/setting/invitation_code", r => new JObject { ["invitationCode"] = S.Player["invitationCode"] });
			Server.Add("POST", "/api/setting/validate_linking_code", r =>
				r.Get("linking_code") == (string)S.Player["linkingCode"] ? null : Server.Conflict("The code does not match any player."));
			Server.Add("GET", "/api/contacts", r => new JObject { ["id"] = S.UserId, ["code"] = S.User["userCode"] });
			// The player's social link: the account's access token as the client sends it; 208 when one is held.
			Server.Add("POST", "/api/social_links", r => {
				if (S.Player["socialLink"] != null && S.Player["socialLink"].Type != JTokenType.Null) return Reply.Json(208, new JObject());
				S.Player["socialLink"] = new JObject { ["type"] = "facebook", ["accessToken"] = r.Get("facebook[access_token]") };
				return null;
			});
			Server.Add("GET", "/api/social_links/check", r => {
				var link = S.Player["socialLink"] as JObject;
				return link != null && (string)link["accessToken"] == r.Http.Headers["X-facebook-ACCESS-TOKEN"] ? Reply.Json(208, new JObject()) : null;
			});
			Server.Add("DELETE", "/api/social_links/unlink", r => {
				S.Player["socialLink"] = null;
				return null;
			});
			// The account's friends, as their social ids, page by page.
			Server.Add("POST", "/api/social_links/friends", r => {
				var friends = S.Player["socialFriends"] as JArray;
				if (friends == null) S.Player["socialFriends"] = friends = new JArray();
				foreach (string id in r.All("facebook[social_ids][]")) if (!friends.Any(f => (string)f == id)) friends.Add(id);
				return null;
			});
		}
	}
}
