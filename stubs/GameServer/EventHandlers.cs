// The game server stand-in's answers for orders, the princess's orders, the login bonus, the events
// (roulette, balloon, business, slot machine) and billing, which answers as when nothing was paid.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public static class EventHandlers
	{
		static Store S { get { return Server.Store; } }

		static DateTimeOffset BeginningOfDay { get { return new DateTimeOffset(DateTimeOffset.Now.Date, DateTimeOffset.Now.Offset); } }

		//======================================================================
		// Orders
		//======================================================================
		static JObject NewOrder(int number, double wait)
		{
			int level = (int)S.Status["level"];
			string category = number == 0 ? "King" : "Normal";
			var templates = S.Templates["orders"].Where(t => (string)t["category"] == category
				&& (int)t["lowerLevel"] <= level && level <= (int)t["upperLevel"]).ToList();
			var order = new JObject
			{
				["id"] = S.NewId(),
				["state"] = "Incomplete",
				["number"] = number,
				["createdAt"] = Store.Now,
				["enabledAt"] = Store.After(wait),
				["mstOrder"] = templates.Count == 0 ? null : templates[S.NewId() % templates.Count].DeepClone(),
			};
			S.List("orders").Add(order);
			return order;
		}

		/// <summary>
		/// Every open slot (the king's 0, then 1 to orderLimit) holds an open order.
		/// </summary>
		static void FillOrders()
		{
			for (int number = 0; number <= (int)S.Status["orderLimit"]; number++)
			{
				if (!S.List("orders").Any(o => (int)o["number"] == number && (string)o["state"] == "Incomplete")) NewOrder(number, -1);
			}
		}

		static JObject Order(Req r)
		{
			return Store.Find(S.Player["orders"], r.Id);
		}

		static object CompleteOrder(Req r, bool crystal)
		{
			var order = Order(r);
			if (order == null || (string)order["state"] != "Incomplete") return Server.Conflict("The order is gone.");
			var required = order["mstOrder"]["requiredItems"];
			if (crystal) FarmAlchemize(required);
			else foreach (var item in required) S.AddItem((int)item["mstItemId"], -(int)item["amount"]);
			order["state"] = "Complete";
			S.Achieve((int)order["number"] == 0 ? "CompleteKingOrder" : "CompleteOrder");
			return NewOrder((int)order["number"], (int)order["mstOrder"]["inactiveUntilSec"]);
		}

		static void FarmAlchemize(IEnumerable<JToken> ingredients)
		{
			foreach (var ingredient in ingredients)
			{
				int mstItemId = (int)ingredient["mstItemId"], amount = (int)ingredient["amount"];
				int used = Math.Min((int)S.Item(mstItemId)["amount"], amount);
				S.AddItem(mstItemId, -used);
				S.Crystal(-(amount - used) * (int)S.MstRow("mstItem", mstItemId)["crystal"]);
			}
		}

		//======================================================================
		// The princess's orders
		//======================================================================
		static JObject Princess()
		{
			return S.List("princessOrders").Cast<JObject>().LastOrDefault(p => (string)p["princessOrderState"] != "Delivered");
		}

		static JObject NewPrincessOrder(int enjoyment)
		{
			var templates = S.Templates["princessOrders"];
			var template = templates[S.NewId() % templates.Count()];
			var products = new JArray(template["products"].Select(p => { var copy = (JObject)p.DeepClone(); copy["id"] = S.NewId(); return copy; }));
			var last = S.List("princessOrders").LastOrDefault();
			var order = new JObject
			{
				["id"] = S.NewId(),
				["state"] = "Incomplete",
				["number"] = 1,
				["createdAt"] = Store.Now,
				["enabledAt"] = Store.Now,
				["mstOrder"] = new JObject { ["id"] = 0, ["category"] = "Normal", ["title"] = template["title"], ["requiredItems"] = new JArray() },
				["title"] = template["title"],
				["products"] = products,
				["activatedAt"] = null,
				["enjoyment"] = enjoyment,
				["princessOrderState"] = "Ready",
				["todayDeliveredCount"] = last == null ? 0 : last["todayDeliveredCount"],
			};
			S.List("princessOrders").Add(order);
			return order;
		}

		static object Deliver(bool crystal)
		{
			var order = Princess();
			if (order == null) return Server.Conflict("There is no order to deliver.");
			foreach (var product in order["products"])
			{
				var mst = S.MstRow("mstProduct", (int)product["mstProductId"]);
				int amount = (int)product["amount"];
				int held = S.List("costumes").Count(c => JToken.DeepEquals(c["mstCostumeId"], mst["productId"])
					&& JToken.DeepEquals(c["mstCostumeColorId"], product["mstCostumeColorId"]) && c["avatarId"].Type == JTokenType.Null);
				S.RemoveCostumes((int)mst["productId"], (int)product["mstCostumeColorId"], amount);
				if (crystal) S.Crystal(-Math.Max(0, amount - held) * (int)S.MstRow("mstCostume", (int)mst["productId"])["crystal"]);
			}
			order["princessOrderState"] = "Delivered";
			order["state"] = "Complete";
			order["todayDeliveredCount"] = (int)order["todayDeliveredCount"] + 1;
			return NewPrincessOrder((int)order["enjoyment"]);
		}

		//======================================================================
		// Balloon
		//======================================================================
		static JObject NewCargo(int balloonId)
		{
			var products = S.Mst["mstProduct"].Where(p => (string)p["productType"] == "Mst::Item" && (int)p["balloonPoint"] > 0).ToList();
			var product = products[S.NewId() % products.Count];
			int amount = 1 + S.NewId() % 3;
			return new JObject
			{
				["id"] = S.NewId(), ["balloonId"] = balloonId, ["mstProductId"] = product["id"], ["amount"] = amount,
				["point"] = (int)product["balloonPoint"] * amount, ["packed"] = false, ["packedUserId"] = null, ["packedUserName"] = null,
				["helpType"] = 0, ["enableAt"] = null, ["redrawAt"] = null,
			};
		}

		static JObject CargoPoint(JObject cargo)
		{
			var product = S.MstRow("mstProduct", (int)cargo["mstProductId"]);
			int amount = (int)cargo["amount"];
			return new JObject
			{
				["money"] = (int)product["balloonMoney"] * amount,
				["rankPoint"] = (int)product["balloonRankPoint"] * amount,
				["expPoint"] = (int)product["balloonExpPoint"] * amount,
				["balloonPoint"] = (int)product["balloonPoint"] * amount,
			};
		}

		static void GrantPoint(JToken point, string eventPoint)
		{
			S.Money((int)point["money"]);
			S.RankPoint((int)point["rankPoint"]);
			S.Exp((int)point["expPoint"]);
		}

		/// <summary>
		/// A cargo of the player's balloon, or of another player's that the player helps with.
		/// </summary>
		static JObject Cargo(Req r)
		{
			return new[] { S.Player }.Concat(S.Others.Cast<JObject>()).Select(p => p["balloon"] as JObject).Where(b => b != null)
				.Select(b => Store.Find(b["cargos"], r.Id)).FirstOrDefault(c => c != null);
		}

		static object Pack(Req r, bool crystal)
		{
			var cargo = Cargo(r);
			if (cargo == null || (bool)cargo["packed"])
				return Server.Conflict(new JObject { ["conflictType"] = "common", ["message"] = "The cargo is already packed." }.ToString(Newtonsoft.Json.Formatting.None));
			var product = S.MstRow("mstProduct", (int)cargo["mstProductId"]);
			var ingredient = new JObject { ["mstItemId"] = product["productId"], ["amount"] = cargo["amount"] };
			if (crystal) FarmAlchemize(new[] { ingredient });
			else S.AddItem((int)product["productId"], -(int)cargo["amount"]);
			cargo["packed"] = true;
			cargo["packedUserId"] = S.UserId;
			cargo["packedUserName"] = S.User["nickname"];
			var point = CargoPoint(cargo);
			GrantPoint(point, "balloonPoint");
			S.Player["balloonState"]["balloonPoint"] = (int)S.Player["balloonState"]["balloonPoint"] + (int)point["balloonPoint"];
			return point;
		}

		static JObject Rewarded(string stateKey, string rewardsKey, string evtKey, int rewardId)
		{
			var reward = Store.Find(S.Evt[evtKey][rewardsKey], rewardId);
			var facilities = new JArray();
			if (reward != null && !S.Player[stateKey]["receivedRewardIds"].Any(i => (int)i == rewardId))
			{
				int amount = reward["amount"].Type == JTokenType.Null ? 1 : (int)reward["amount"];
				if (reward["mstItemId"].Type != JTokenType.Null) S.AddItem((int)reward["mstItemId"], amount);
				if (reward["money"].Type != JTokenType.Null) S.Money((int)reward["money"]);
				if (reward["crystal"].Type != JTokenType.Null) S.Crystal((int)reward["crystal"]);
				if (reward["mstDecorationFacilityId"].Type != JTokenType.Null)
					S.Grant("Facility", (int)reward["mstDecorationFacilityId"], null, amount, facilities);
				((JArray)S.Player[stateKey]["receivedRewardIds"]).Add(rewardId);
			}
			return new JObject { ["id"] = S.NewId(), [evtKey + "RewardId"] = rewardId, ["decorationFacilities"] = facilities };
		}

		/// <summary>
		/// The player and the other players by their points (none in the data is 0), the player first among equals.
		/// </summary>
		static JObject RankingPage(string stateKey, string pointKey)
		{
			var rankings = new JArray();
			Func<JObject, int> point = p => (int?)p.SelectToken(stateKey + "." + pointKey) ?? 0;
			foreach (var p in new[] { S.Player }.Concat(S.Others.Cast<JObject>()).OrderByDescending(point))
			{
				rankings.Add(new JObject { ["id"] = p["user"]["id"], ["point"] = point(p), ["rankNum"] = rankings.Count + 1, ["player"] = S.PlayerOf(p) });
			}
			return new JObject { ["max"] = 1, ["current"] = 1, ["rankings"] = rankings };
		}

		/// <summary>
		/// The other players' cargos that ask for this help (a friend's help only of a friend), as help requests.
		/// </summary>
		static JArray Helps(Req r)
		{
			var helps = new JArray();
			foreach (JObject other in S.Others)
			{
				int id = (int)other["user"]["id"];
				var balloon = other["balloon"] as JObject;
				if (balloon == null || r.Int("help_type") == 1 && !S.List("friends").Any(f => (int)f["toUserId"] == id && (string)f["category"] != "Bookmark")) continue;
				foreach (var cargo in balloon["cargos"].Where(c => (int)c["helpType"] == r.Int("help_type")))
				{
					helps.Add(new JObject { ["id"] = cargo["id"], ["player"] = S.PlayerOf(other), ["cargo"] = cargo, ["packableCount"] = null });
				}
			}
			return helps;
		}

		//======================================================================
		// Business
		//======================================================================
		static JObject NewRequest(int businessId, int displayNumber)
		{
			var requests = S.Evt["evtBusiness"]["mstBusinessRequests"];
			var mst = requests[S.NewId() % requests.Count()];
			return new JObject
			{
				["id"] = S.NewId(), ["userId"] = S.UserId, ["userName"] = S.User["nickname"], ["star"] = 1, ["enableAt"] = Store.Now,
				["avatar"] = null, ["obFlg"] = false, ["helperCount"] = 0, ["mstBusinessRequestId"] = mst["id"], ["endAt"] = null,
				["displayNumber"] = displayNumber, ["redrawAt"] = null, ["businessId"] = businessId,
			};
		}

		static JObject NewBusiness()
		{
			var old = S.Player["business"] as JObject;
			bool today = old != null && Store.Time(old["createdAt"]) >= BeginningOfDay;
			int id = S.NewId();
			var business = new JObject
			{
				["id"] = id, ["userId"] = S.UserId, ["state"] = "Ready", ["startCount"] = today ? old["startCount"] : 0,
				["startAt"] = null, ["endAt"] = null, ["createdAt"] = today ? old["createdAt"] : Store.Now,
				["avgReward"] = new JObject { ["avgMoney"] = 50, ["avgRankPoint"] = 2, ["avgExpPoint"] = 5, ["avgBusinessPoint"] = 10 },
				["maxObCount"] = 1,
				["businessRequests"] = new JArray(Enumerable.Range(0, 3).Select(n => NewRequest(id, n))),
				["friendBusinessRequests"] = new JArray(), ["myHelpers"] = new JArray(), ["manneriAvatarIds"] = new JArray(),
			};
			S.Player["business"] = business;
			return business;
		}

		static JObject Business()
		{
			return S.Player["business"] as JObject;
		}

		static JObject EmptyBusiness(int userId)
		{
			return new JObject
			{
				["id"] = null, ["userId"] = userId, ["state"] = "Ready", ["startCount"] = 0, ["startAt"] = null, ["endAt"] = null,
				["createdAt"] = Store.Now,
				["avgReward"] = new JObject { ["avgMoney"] = 0, ["avgRankPoint"] = 0, ["avgExpPoint"] = 0, ["avgBusinessPoint"] = 0 },
				["maxObCount"] = 0, ["businessRequests"] = new JArray(), ["friendBusinessRequests"] = new JArray(),
				["myHelpers"] = new JArray(), ["manneriAvatarIds"] = new JArray(),
			};
		}

		static JObject MyRequest(Req r)
		{
			var business = Business();
			return business == null ? null : Store.Find(business["businessRequests"], r.Id);
		}

		public static void Register()
		{
			Server.Add("GET", "/api/orders", r => {
				FillOrders();
				// Completed orders stay until their truck is received; delivered princess orders until rewarded.
				return new JObject { ["orders"] = S.List("orders"), ["princessOrders"] = S.List("princessOrders") };
			});
			Server.Add("PATCH", "/api/orders/receive", r => {
				foreach (var order in S.List("orders").Where(o => (string)o["state"] == "Complete").ToList())
				{
					S.Money((int)order["mstOrder"]["money"]);
					S.Exp((int)order["mstOrder"]["expPoint"]);
					S.RankPoint((int)order["mstOrder"]["rankPoint"]);
					order.Remove();
				}
				return null;
			});
			// A crystal-locked slot opens for the order board's next expansion, priced by its first ingredient.
			Server.Add("PATCH", "/api/orders/expand", r => {
				var board = S.FacilityOf("Board");
				var expansion = board == null || board["mstFacilityExpansionId"].Type == JTokenType.Null ? null
					: S.MstRow("mstFacilityExpansion", (int)board["mstFacilityExpansionId"]);
				if (expansion != null)
				{
					int crystal = (int)expansion["mstFacilityExpansionIngredient"][0]["amount"];
					if ((int)S.Status["crystal"] < crystal) return Server.Conflict("You have too few crystals.");
					S.Crystal(-crystal);
					var next = S.MstRow("mstFacilityExpansion", (int)expansion["id"] + 1);
					board["mstFacilityExpansionId"] = next != null && JToken.DeepEquals(next["mstFacilityId"], board["mstFacilityId"]) ? next["id"] : null;
				}
				S.Status["orderLimit"] = Math.Max((int)S.Status["orderLimit"], r.Int("number"));
				return NewOrder(r.Int("number"), -1);
			});
			Server.Add("PATCH", "/api/orders/{id}/complete", r => CompleteOrder(r, false));
			Server.Add("POST", "/api/orders/{id}/vend", r => CompleteOrder(r, true));
			Server.Add("POST", "/api/orders/{id}/reduce", r => {
				var order = Order(r);
				if (order == null) return Server.Conflict("The order is gone.");
				S.Crystal(-Store.ReduceTime(Store.Remaining(order["enabledAt"])));
				order["enabledAt"] = Store.Now;
				return order;
			});
			Server.Add("DELETE", "/api/orders/{id}", r => {
				var order = Order(r);
				if (order == null) return Server.Conflict("The order is gone.");
				order.Remove();
				return NewOrder((int)order["number"], order["mstOrder"].Type == JTokenType.Null ? 0 : (int)order["mstOrder"]["inactiveUntilSec"]);
			});

			Server.Add("POST", "/api/princess_order", r => Princess() ?? NewPrincessOrder(50));
			Server.Add("PATCH", "/api/princess_order/activate", r => {
				var order = Princess();
				if (order == null) return Server.Conflict("There is no order.");
				order["activatedAt"] = Store.Now;
				order["princessOrderState"] = "Activated";
				return null;
			});
			Server.Add("PATCH", "/api/princess_order/recover", r => {
				var order = Princess();
				if (order == null) return Server.Conflict("There is no order.");
				order["activatedAt"] = Store.Now;
				S.Crystal(-(int)S.Mst["mstConfig"]["prices"]["princessOrderRecoverPrice"]);
				return order;
			});
			Server.Add("PATCH", "/api/princess_order/deliver", r => Deliver(false));
			Server.Add("PATCH", "/api/princess_order/alchemize", r => Deliver(true));
			Server.Add("PATCH", "/api/princess_order/reward", r => {
				var delivered = S.List("princessOrders").LastOrDefault(p => (string)p["princessOrderState"] == "Delivered");
				int enjoyment = delivered == null ? 0 : (int)delivered["enjoyment"];
				var setting = S.Mst["princessOrderSetting"];
				int baseline = (int)Math.Floor((decimal)(int)S.Status["rankLevel"] * (decimal)(double)setting["rewardRankPointCoef"]);
				int rankPoint = (int)Math.Ceiling(baseline * enjoyment / 100.0m);
				S.RankPoint(rankPoint);
				if (delivered != null) delivered.Remove();
				return new JObject { ["rankPoint"] = rankPoint, ["enjoyment"] = enjoyment };
			});

			//======================================================================
			// Login bonus: one reward a day, day 1 to the last day of the table, then round again
			//======================================================================
			Server.Add("GET", "/api/login_bonus", r => S.List("loginBonuses"));
			Server.Add("POST", "/api/login_bonus/receive", r => {
				var bonus = Store.FindBy(S.Player["loginBonuses"], "loginBonusType", "NormalLoginBonus");
				if (bonus == null)
				{
					bonus = new JObject { ["id"] = S.NewId(), ["currentDay"] = 0, ["loginBonusType"] = "NormalLoginBonus", ["loginBonusId"] = null,
						["receivedAt"] = Store.Format(DateTimeOffset.Now.AddDays(-1)) };
					S.List("loginBonuses").Add(bonus);
				}
				var reward = new JObject { ["facilities"] = new JArray(), ["costumes"] = new JArray() };
				S.Achieve("TotalLoginDay");
				if (Store.Time(bonus["receivedAt"]) < BeginningOfDay)
				{
					var table = S.Mst["mstLoginBonusReward"];
					int last = table.Max(t => (int)t["dayNumber"]);
					int day = (int)bonus["currentDay"] % last + 1;
					bonus["currentDay"] = day;
					bonus["receivedAt"] = Store.Now;
					foreach (var row in table.Where(t => (int)t["dayNumber"] == day))
					{
						S.Grant((string)row["rewardCategory"], (int?)row["rewardId"], (int?)row["rewardSubId"], (int)row["amount"],
							(JArray)reward["facilities"], (JArray)reward["costumes"]);
					}
				}
				foreach (var key in new[] { "currentDay", "loginBonusType", "loginBonusId", "receivedAt" }) reward[key] = bonus[key];
				return reward;
			});

			//======================================================================
			// Roulette
			//======================================================================
			Server.Add("POST", "/api/roulette/play", r => {
				var roulette = S.Opr["roulette"];
				if (roulette == null || roulette.Type == JTokenType.Null) return Server.Conflict("The roulette is closed.");
				var plays = S.User["roulette"];
				bool discounted = (int)plays["roulettePlayCount"] < (int)roulette["discountPlayCount"];
				S.Crystal(-(discounted ? (int)roulette["discountedPrice"] : (int)roulette["price"]));
				plays["roulettePlayCount"] = (int)plays["roulettePlayCount"] + 1;
				var prizes = roulette["roulettePrizes"];
				var prize = prizes[S.NewId() % prizes.Count()];
				var shop = S.MstRow("mstShop", (int)prize["mstShopId"]);
				return new JObject { ["prize"] = prize, ["decorationFacility"] = S.NewFacility((int)shop["purchasableId"]) };
			});

			//======================================================================
			// Balloon event
			//======================================================================
			Server.Add("GET", "/api/balloons", r => new JObject {
				["balloon"] = S.OwnerOfUser(r.Int("user_id", S.UserId))?["balloon"] });
			Server.Add("POST", "/api/balloons", r => {
				var old = S.Player["balloon"] as JObject;
				bool today = old != null && Store.Time(old["createdAt"]) >= BeginningOfDay;
				int id = S.NewId();
				var cargos = new JArray(Enumerable.Range(0, 3).Select(_ => NewCargo(id)));
				var balloon = new JObject
				{
					["id"] = id, ["userId"] = S.UserId, ["evtBalloonId"] = 1,
					["shippingCount"] = today ? (int)old["shippingCount"] + ((bool)old["shipping"] ? 1 : 0) : 0,
					["cargos"] = cargos,
					["reward"] = new JObject { ["money"] = 30, ["rankPoint"] = 3, ["expPoint"] = 5, ["balloonPoint"] = cargos.Sum(c => (int)c["point"]) },
					["shipping"] = false, ["createdAt"] = today ? old["createdAt"] : Store.Now,
				};
				S.Player["balloon"] = balloon;
				return new JObject { ["balloon"] = balloon };
			});
			Server.Add("PATCH", "/api/balloons/cargos/{id}/pack", r => Pack(r, false));
			Server.Add("PATCH", "/api/balloons/cargos/{id}/alchemize_pack", r => Pack(r, true));
			Server.Add("PATCH", "/api/balloons/cargos/{id}/help", r => {
				var cargo = Cargo(r);
				if (cargo == null) return Server.Conflict(new JObject { ["conflictType"] = "common", ["message"] = "No such cargo." }.ToString(Newtonsoft.Json.Formatting.None));
				cargo["helpType"] = r.Int("help_type");
				return null;
			});
			Server.Add("PATCH", "/api/balloons/cargos/{id}/redraw", r => {
				var cargo = Cargo(r);
				if (cargo == null) return Server.Conflict(new JObject { ["conflictType"] = "common", ["message"] = "No such cargo." }.ToString(Newtonsoft.Json.Formatting.None));
				var fresh = NewCargo((int)cargo["balloonId"]);
				fresh["id"] = cargo["id"];
				fresh["redrawAt"] = Store.Now;
				cargo.Replace(fresh);
				return fresh;
			});
			Server.Add("PATCH", "/api/balloons/cargos/{id}/ready", r => {
				var cargo = Cargo(r);
				if (cargo != null) cargo["enableAt"] = Store.Now;
				return null;
			});
			Server.Add("GET", "/api/balloons/helps", Helps);
			Server.Add("POST", "/api/balloons/helps/shuffle", Helps);
			Server.Add("GET", "/api/balloons/ranking", r => RankingPage("balloonState", "balloonPoint"));
			Server.Add("GET", "/api/balloons/rewards", r => new JObject {
				["sumShippingCount"] = S.Player["balloonState"]["sumShippingCount"],
				["balloonPoint"] = S.Player["balloonState"]["balloonPoint"],
				["currentRanking"] = RankingPage("balloonState", "balloonPoint")["rankings"].First(x => (int)x["id"] == S.UserId)["rankNum"],
				["receivedRewardIds"] = S.Player["balloonState"]["receivedRewardIds"],
			});
			Server.Add("POST", "/api/balloons/rewards/receive", r => Rewarded("balloonState", "evtBalloonRewards", "evtBalloon", r.Int("evt_balloon_reward_id")));
			Server.Add("PATCH", "/api/balloons/{id}/shipping", r => {
				var balloon = S.Player["balloon"] as JObject;
				if (balloon == null || (int)balloon["id"] != r.Id) return Server.Conflict("No such balloon.");
				balloon["shipping"] = true;
				var state = S.Player["balloonState"];
				state["sumShippingCount"] = (int)state["sumShippingCount"] + 1;
				state["balloonPoint"] = (int)state["balloonPoint"] + (int)balloon["reward"]["balloonPoint"];
				GrantPoint(balloon["reward"], "balloonPoint");
				return balloon["reward"];
			});
			Server.Add("DELETE", "/api/balloons/{id}", r => {
				var balloon = S.Player["balloon"] as JObject;
				if (balloon != null && (int)balloon["id"] == r.Id)
				{
					// The day's count is kept on the next balloon through createdAt and shippingCount.
					balloon["cargos"] = new JArray();
				}
				return null;
			});

			//======================================================================
			// Business event
			//======================================================================
			Server.Add("GET", "/api/businesses", r => {
				int userId = r.Int("user_id", S.UserId);
				return userId == S.UserId && Business() != null ? Business() : EmptyBusiness(userId);
			});
			Server.Add("POST", "/api/businesses", r => NewBusiness());
			Func<Req, bool, object> activate = (r, crystal) => {
				var setting = S.Evt["evtBusiness"]["setting"];
				if (crystal) S.Crystal(-(int)setting["crystalForActivate"]);
				else S.Money(-(int)setting["moneyForActivate"]);
				NewBusiness();
				return null;
			};
			Server.Add("POST", "/api/businesses/create_with_money", r => activate(r, false));
			Server.Add("POST", "/api/businesses/create_with_crystal", r => activate(r, true));
			Server.Add("GET", "/api/businesses/polling", r => new JObject {
				["endAt"] = Business() == null || Business()["endAt"].Type == JTokenType.Null ? Store.Now : Business()["endAt"] });
			Server.Add("GET", "/api/businesses/friend_requests", r => Business() ?? EmptyBusiness(S.UserId));
			Server.Add("GET", "/api/businesses/friend_dispatchers", r => new JArray());
			Server.Add("POST", "/api/businesses/friend_dispatchers/shuffle", r => new JArray());
			Server.Add("GET", "/api/businesses/my_helpers", r => new JObject { ["max"] = 1, ["current"] = 1, ["helpers"] = new JArray() });
			Server.Add("GET", "/api/businesses/friend_helpers", r => new JObject { ["max"] = 1, ["current"] = 1, ["helpers"] = new JArray() });
			Server.Add("GET", "/api/businesses/ranking", r => RankingPage("businessState", "businessPoint"));
			Server.Add("GET", "/api/businesses/friend_support_ranking", r => RankingPage("businessState", "friendSupportPoint"));
			Server.Add("GET", "/api/businesses/rewards", r => new JObject {
				["sumStartedCount"] = S.Player["businessState"]["sumStartedCount"],
				["businessPoint"] = S.Player["businessState"]["businessPoint"],
				["friendSupportPoint"] = S.Player["businessState"]["friendSupportPoint"],
				["currentFriendSupportRanking"] = 1,
				["currentRanking"] = 1,
				["receivedRewardIds"] = S.Player["businessState"]["receivedRewardIds"],
			});
			Server.Add("POST", "/api/businesses/rewards/receive", r => Rewarded("businessState", "evtBusinessRewards", "evtBusiness", r.Int("evt_business_reward_id")));
			// A trophy brings the trip's average rank and business points, twice over for gold; MvpTrophy takes only the
			// rank points, so no money or experience.
			Server.Add("PATCH", "/api/businesses/mvps/{id}/receive", r => {
				var business = Business();
				var helper = business == null ? null : Store.Find(business["myHelpers"], r.Id);
				if (helper == null || (bool)helper["received"]) return Server.Conflict("There is no trophy to receive.");
				helper["received"] = true;
				int times = (string)helper["trophy"] == "Gold" ? 2 : 1;
				var reward = business["avgReward"];
				var point = new JObject { ["rankPoint"] = times * (int)reward["avgRankPoint"], ["businessPoint"] = times * (int)reward["avgBusinessPoint"],
					["gainedFriendSupportPoint"] = 0, ["resultFriendSupportPoint"] = S.Player["businessState"]["friendSupportPoint"] };
				S.RankPoint((int)point["rankPoint"]);
				S.Player["businessState"]["businessPoint"] = (int)S.Player["businessState"]["businessPoint"] + (int)point["businessPoint"];
				return point;
			});
			Server.Add("PATCH", "/api/businesses/my_requests/{id}/assign", r => {
				var request = MyRequest(r);
				var avatar = Store.Must(S.Avatar(r.Int("avatar_id")), "avatar");
				if (request == null || avatar == null) return Server.Conflict("The request is gone.");
				request["avatar"] = avatar.DeepClone();
				request["obFlg"] = false;
				request["displayNumber"] = r.Int("display_number");
				return null;
			});
			Server.Add("PATCH", "/api/businesses/my_requests/{id}/ob_assign", r => {
				var request = MyRequest(r);
				var retired = S.List("avatars").FirstOrDefault(a => (bool)a["retired"]);
				if (request == null || retired == null) return Server.Conflict("There is no old member to send.");
				S.Crystal(-(int)S.Evt["evtBusiness"]["setting"]["crystalForOb"]);
				request["avatar"] = retired.DeepClone();
				request["obFlg"] = true;
				request["displayNumber"] = r.Int("display_number");
				return new JObject { ["avatar"] = retired };
			});
			Server.Add("PATCH", "/api/businesses/my_requests/{id}/unassign", r => {
				var request = MyRequest(r);
				if (request == null) return Server.Conflict("The request is gone.");
				request["avatar"] = null;
				request["obFlg"] = false;
				return null;
			});
			Server.Add("PATCH", "/api/businesses/my_requests/{id}/ready", r => {
				var request = MyRequest(r);
				if (request != null) request["enableAt"] = Store.Now;
				return null;
			});
			Server.Add("PATCH", "/api/businesses/my_requests/{id}/finish", r => {
				var request = MyRequest(r);
				if (request == null) return Server.Conflict("The request is gone.");
				// As CrystalCalculator.ReduceBusinessTime, for ending before the time.
				double remaining = Store.Remaining(request["endAt"]);
				if (remaining > 0) S.Crystal(-(int)Math.Ceiling(Math.Sqrt(Math.Ceiling(remaining / 60))));
				request["endAt"] = Store.Now;
				var business = Business();
				business["endAt"] = business["businessRequests"].Select(q => Store.Time(q["endAt"])).Max().HasValue
					? Store.Format(business["businessRequests"].Select(q => Store.Time(q["endAt"])).Max().Value) : Store.Now;
				return null;
			});
			Server.Add("DELETE", "/api/businesses/my_requests/{id}", r => {
				var request = MyRequest(r);
				if (request == null) return Server.Conflict("The request is gone.");
				var fresh = NewRequest((int)request["businessId"], (int)request["displayNumber"]);
				fresh["id"] = request["id"];
				fresh["redrawAt"] = Store.Now;
				request.Replace(fresh);
				return fresh;
			});
			Server.Add("GET", "/api/businesses/my_requests/{id}/helpers", r => new JObject {
				["businessRequest"] = MyRequest(r), ["businessRequestHelpers"] = new JArray() });
			foreach (var action in new[] { "assign", "ob_assign", "unassign", "finish" })
			{
				Server.Add("PATCH", "/api/businesses/friend_requests/{id}/" + action, r => Server.Conflict("The friend's request is gone."));
			}
			Server.Add("GET", "/api/businesses/friend_requests/{id}/helpers", r => Server.Conflict("The friend's request is gone."));
			Server.Add("PATCH", "/api/businesses/{id}/start", r => {
				var business = Business();
				if (business == null || (int)business["id"] != r.Id) return Server.Conflict("No such business.");
				business["state"] = "Dispatched";
				business["startAt"] = Store.Now;
				business["endAt"] = Store.After(3600);
				business["startCount"] = (int)business["startCount"] + 1;
				foreach (var request in business["businessRequests"]) if (request["avatar"].Type != JTokenType.Null) request["endAt"] = Store.After(3600);
				// The train pays its rewards as it starts, as the client's BusinessView gains them then.
				int workers = business["businessRequests"].Count(q => q["avatar"].Type != JTokenType.Null);
				var reward = business["avgReward"];
				S.Money((int)reward["avgMoney"] * workers);
				S.RankPoint((int)reward["avgRankPoint"] * workers);
				S.Exp((int)reward["avgExpPoint"] * workers);
				var state = S.Player["businessState"];
				state["sumStartedCount"] = (int)state["sumStartedCount"] + 1;
				state["businessPoint"] = (int)state["businessPoint"] + (int)reward["avgBusinessPoint"] * workers;
				return business;
			});
			Server.Add("PATCH", "/api/businesses/{id}/complete", r => {
				var business = Business();
				if (business == null || (int)business["id"] != r.Id) return Server.Conflict("No such business.");
				business["state"] = "Finished";
				// The members back from the trip are its helpers: the first sent earns the gold trophy, the others silver.
				business["myHelpers"] = new JArray(business["businessRequests"].Where(q => q["avatar"].Type != JTokenType.Null).Select((q, n) => new JObject {
					["id"] = S.NewId(), ["friendBusinessRequestId"] = q["id"], ["userId"] = S.UserId, ["userName"] = S.User["nickname"],
					["trophy"] = n == 0 ? "Gold" : "Silver", ["avatar"] = q["avatar"], ["received"] = false, ["obFlg"] = q["obFlg"] ?? false,
				}));
				return business;
			});

			//======================================================================
			// Slot machine: only while the event data holds one
			//======================================================================
			Func<JObject> machine = () => {
				var evt = S.Evt["evtSlotMachine"] as JObject;
				if (evt == null) return null;
				var model = S.Player["slotMachine"] as JObject;
				if (model == null || (int)model["evtSlotMachineId"] != (int)evt["id"])
				{
					model = new JObject { ["id"] = S.NewId(), ["evtSlotMachineId"] = evt["id"], ["chargeCount"] = 0, ["lastChargedAt"] = null,
						["remainPrizeIds"] = new JArray(evt["evtSlotMachinePrizes"].Select(p => p["id"])) };
					S.Player["slotMachine"] = model;
				}
				return model;
			};
			Func<Req, bool, object> play = (r, free) => {
				var model = machine();
				if (model == null) return Server.Conflict("The slot machine is closed.");
				var remain = (JArray)model["remainPrizeIds"];
				if (remain.Count == 0) return Server.Conflict("No prize is left.");
				if (free) model["chargeCount"] = 0;
				else S.Crystal(-(int)S.Evt["evtSlotMachine"]["price"]);
				var prizeId = remain[S.NewId() % remain.Count];
				prizeId.Remove();
				var prize = Store.Find(S.Evt["evtSlotMachine"]["evtSlotMachinePrizes"], (int)prizeId);
				S.AddItem((int)prize["mstCostumePatternId"], 1);
				return new JObject { ["evtSlotMachinePrizeId"] = prizeId };
			};
			Server.Add("GET", "/api/slot_machine", r => (object)machine() ?? Server.Conflict("The slot machine is closed."));
			Server.Add("POST", "/api/slot_machine/play", r => play(r, false));
			Server.Add("POST", "/api/slot_machine/free_play", r => play(r, true));
			Server.Add("PATCH", "/api/slot_machine/charge", r => {
				var model = machine();
				if (model == null) return Server.Conflict("The slot machine is closed.");
				model["chargeCount"] = (int)model["chargeCount"] + 1;
				model["lastChargedAt"] = Store.Now;
				return null;
			});

			//======================================================================
			// Billing: the product list; a receipt never verifies, as nothing was paid
			//======================================================================
			Server.Add("GET", "/in_app_purchase", r => new JArray(
				S.Mst["mstInAppProduct"].Where(p => (bool)p["enabled"]).Select(p => p["productId"])));
			Server.Add("POST", "/in_app_purchase/dispense.json", r => Reply.Error(422, "The receipt could not be verified."));
		}
	}
}
