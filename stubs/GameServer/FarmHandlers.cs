// The game server stand-in's answers for the town: facilities and their slots, construction,
// exploration, trees, obstacles, weeds, land, items, costumes, letters, the kiosk, the shopping
// carts and the harbor.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public static class FarmHandlers
	{
		static Store S { get { return Server.Store; } }

		static JObject Recipe(int id)
		{
			return S.MstRow("mstItemRecipe", id);
		}

		/// <summary>
		/// Seconds a recipe takes for an avatar, as MstItemRecipe.CompleteSeconds works it out.
		/// </summary>
		static double Seconds(JObject recipe, JObject avatar)
		{
			double seconds = (int)recipe["requiredDuration"];
			if (avatar != null) seconds /= (100 + (int)avatar["ability"]["intelligence"]) / 10 / 10.0f;
			return Math.Floor(seconds);
		}

		/// <summary>
		/// Uses the ingredients that are held and pays the rest with crystals at the items' price.
		/// </summary>
		static void Alchemize(IEnumerable<JToken> ingredients)
		{
			foreach (var ingredient in ingredients)
			{
				int mstItemId = (int)ingredient["mstItemId"], amount = (int)ingredient["amount"];
				int held = mstItemId == 10000 ? (int)S.Status["crystal"] : (int)S.Item(mstItemId)["amount"];
				int used = Math.Min(held, amount);
				S.AddItem(mstItemId, -used);
				S.Crystal(-(amount - used) * (int)S.MstRow("mstItem", mstItemId)["crystal"]);
			}
		}

		static void Utilize(JObject slot, JObject avatar, int recipeId, int? colorId, bool alchemize)
		{
			var recipe = Recipe(recipeId);
			slot["mstItemRecipeId"] = recipeId;
			slot["startAt"] = Store.Now;
			slot["endAt"] = Store.After(Seconds(recipe, avatar));
			slot["completed"] = false;
			slot["supplement"] = colorId == null ? null : new JObject { ["mstCostumeColorId"] = colorId };
			if (alchemize) Alchemize(recipe["ingredients"]);
			else S.UseIngredients(recipe);
		}

		static void Collect(JObject slot)
		{
			if (slot["mstItemRecipeId"].Type == JTokenType.Null) return;
			var recipe = Recipe((int)slot["mstItemRecipeId"]);
			int amount = (int)recipe["producedAmount"];
			if ((string)recipe["productType"] == "Mst::Costume")
			{
				int color = slot["supplement"] is JObject ? (int)slot["supplement"]["mstCostumeColorId"] : 1;
				for (int i = 0; i < amount; i++) S.AddCostume((int)recipe["productId"], color);
			}
			else
			{
				S.AddItem((int)recipe["productId"], amount);
			}
			S.Exp((int)recipe["gainedExpPoint"]);
			var facility = S.Facility((int)slot["facilityId"]);
			if (facility != null) facility["totalCollected"] = (int)facility["totalCollected"] + 1;
			if (facility != null) S.Achieve("CollectRecipe", (int)facility["mstFacilityId"]);
			if (facility != null && S.IsTree(facility))
			{
				// A tree's fruit grows again at once; the client restarts it without asking.
				S.Grow(slot, recipe);
				return;
			}
			slot["mstItemRecipeId"] = null;
			slot["startAt"] = null;
			slot["endAt"] = null;
			slot["completed"] = false;
			slot["supplement"] = null;
		}

		/// <summary>
		/// What felling a tree gives, as TreeFacility's rewards show it: one experience point and the
		/// tree's drop.
		/// </summary>
		static void Fell(JObject tree)
		{
			S.Exp(1);
			if (tree["mstFacilityDropId"].Type != JTokenType.Null) Drop(S.MstRow("mstFacilityDrop", (int)tree["mstFacilityDropId"]));
		}

		/// <summary>
		/// The shop's price for the next one of a facility (or an animal slot): money, else crystals.
		/// </summary>
		static void Pay(int mstFacilityId, int having, bool crystal)
		{
			var shop = Store.FindBy(S.Mst["mstShop"], "purchasableId", mstFacilityId);
			if (shop == null) return;
			JToken config = null;
			foreach (var c in shop["configs"])
			{
				config = c;
				if (having < (int)c["allowedAmount"]) break;
			}
			if (config == null) return;
			if (crystal && config["crystal"].Type != JTokenType.Null) S.Crystal(-(int)config["crystal"]);
			else if (config["money"].Type != JTokenType.Null) S.Money(-(int)config["money"]);
			else if (config["crystal"].Type != JTokenType.Null) S.Crystal(-(int)config["crystal"]);
		}

		static void Drop(JObject drop)
		{
			if (drop == null) return;
			if (drop["mstItemId"].Type != JTokenType.Null) S.AddItem((int)drop["mstItemId"], 1);
			if (drop["money"].Type != JTokenType.Null) S.Money((int)drop["money"]);
			if (drop["crystal"].Type != JTokenType.Null) S.Crystal((int)drop["crystal"]);
		}

		static JObject ObstacleDrop(int category)
		{
			var drops = Store.FindAll(S.Mst["mstObstacleDrop"], "category", category);
			return drops.Count == 0 ? null : drops[S.NewId() % drops.Count];
		}

		static void Place(JObject facility, Req r)
		{
			facility["u"] = r.Int("u");
			facility["v"] = r.Int("v");
			facility["direction"] = r.Int("direction");
		}

		/// <summary>
		/// Form arrays such as "weeds[][id]": the values of each key, in order.
		/// </summary>
		static List<Dictionary<string, string>> Rows(Req r, string prefix)
		{
			var rows = new List<Dictionary<string, string>>();
			foreach (var pair in r.Form)
			{
				if (!pair.Key.StartsWith(prefix + "[][")) continue;
				string key = pair.Key.Substring(prefix.Length + 3).TrimEnd(']');
				if (rows.Count == 0 || rows[rows.Count - 1].ContainsKey(key)) rows.Add(new Dictionary<string, string>());
				rows[rows.Count - 1][key] = pair.Value;
			}
			return rows;
		}

		public static void Register()
		{
			//======================================================================
			// Facilities
			//======================================================================
			Server.Add("GET", "/api/facilities", r => S.List("facilities"));
			Server.Add("POST", "/api/facilities", r => {
				int mstId = r.Int("mst_facility_id");
				if (S.MstRow("mstFacility", mstId) == null) return Server.Conflict("No such facility.");
				int having = S.List("facilities").Count(f => (int)f["mstFacilityId"] == mstId);
				Pay(mstId, having, r.Get("pay_with") == "crystal");
				return S.NewFacility(mstId, r.Int("u"), r.Int("v"), r.Int("direction"));
			});
			Server.Add("PATCH", "/api/facilities/{id}/move", r => { Place(Store.Must(S.Facility(r.Id), "facility"), r); return null; });
			Server.Add("PATCH", "/api/facilities/{id}/set", r => { Place(Store.Must(S.Facility(r.Id), "facility"), r); return null; });
			Server.Add("PATCH", "/api/facilities/{id}/unset", r => {
				var facility = Store.Must(S.Facility(r.Id), "facility");
				facility["u"] = null;
				facility["v"] = null;
				return null;
			});
			Server.Add("PATCH", "/api/facilities/{id}/activate", r => {
				var facility = Store.Must(S.Facility(r.Id), "facility");
				facility["activated"] = true;
				if (facility["operationalAt"].Type == JTokenType.Null) facility["operationalAt"] = Store.Now;
				facility["builders"] = new JArray();
				// As ConstructionFacility.Activate: the opening brings its activateRankPoint.
				S.RankPoint(10);
				return null;
			});
			Func<Req, bool, object> expand = (r, crystal) => {
				var facility = Store.Must(S.Facility(r.Id), "facility");
				if (facility["mstFacilityExpansionId"].Type == JTokenType.Null) return Server.Conflict("The facility cannot grow any more.");
				var expansion = S.MstRow("mstFacilityExpansion", (int)facility["mstFacilityExpansionId"]);
				if (crystal) Alchemize(expansion["mstFacilityExpansionIngredient"]);
				else foreach (var ingredient in expansion["mstFacilityExpansionIngredient"]) S.AddItem((int)ingredient["mstItemId"], -(int)ingredient["amount"]);
				facility["capacity"] = (int?)facility["capacity"] + (int)expansion["sizeIncrease"];
				var next = S.MstRow("mstFacilityExpansion", (int)expansion["id"] + 1);
				facility["mstFacilityExpansionId"] = next != null && JToken.DeepEquals(next["mstFacilityId"], facility["mstFacilityId"]) ? next["id"] : null;
				return null;
			};
			Server.Add("PATCH", "/api/facilities/{id}/expand", r => expand(r, false));
			Server.Add("PATCH", "/api/facilities/{id}/alchemize_expand", r => expand(r, true));

			// Construction
			Server.Add("POST", "/api/facilities/{id}/builders", r => {
				var facility = Store.Must(S.Facility(r.Id), "facility");
				var construction = Store.FindBy(S.Mst["mstFacilityConstruction"], "mstFacilityId", facility["mstFacilityId"]);
				foreach (string id in r.All("avatar_ids[]"))
				{
					var avatar = S.Avatar(int.Parse(id));
					double velocity = construction == null ? 1 : (int)avatar["ability"]["vitality"] * (double)construction["vitalityMultiplier"]
						+ (int)avatar["ability"]["intelligence"] * (double)construction["intelligenceMultiplier"];
					((JArray)facility["builders"]).Add(new JObject {
						["avatarId"] = int.Parse(id), ["facilityId"] = r.Id, ["startAt"] = Store.Now,
						["endAt"] = Store.After(4 * S.GameYear), ["velocity"] = velocity });
				}
				return null;
			});
			Server.Add("POST", "/api/facilities/{id}/builders/reduce", r => {
				var facility = Store.Must(S.Facility(r.Id), "facility");
				var construction = Store.FindBy(S.Mst["mstFacilityConstruction"], "mstFacilityId", facility["mstFacilityId"]);
				if (construction != null)
				{
					// The share of the work load still to do, rounded up, times the multiplier; each
					// builder works for at most four game years.
					double done = 0;
					foreach (var builder in facility["builders"])
					{
						double seconds = Math.Min(-Store.Remaining(builder["startAt"]), 4 * S.GameYear);
						done += (double)builder["velocity"] * seconds;
					}
					int workLoad = (int)construction["workLoad"];
					S.Crystal(-Math.Max(0, (int)Math.Ceiling((workLoad - (int)done) / (double)workLoad * (int)construction["crystalMultiplier"])));
				}
				facility["operationalAt"] = Store.Now;
				return null;
			});
			Server.Add("PATCH", "/api/facilities/{id}/builders/complete", r => {
				var facility = Store.Must(S.Facility(r.Id), "facility");
				if (facility["operationalAt"].Type == JTokenType.Null) facility["operationalAt"] = Store.Now;
				return null;
			});

			// Exploration
			Server.Add("POST", "/api/facilities/{id}/explorers", r => {
				var facility = Store.Must(S.Facility(r.Id), "facility");
				var recipe = S.Mst["mstItemRecipe"].First(x => JToken.DeepEquals(x["mstFacilityId"], facility["mstFacilityId"]));
				var drops = Store.FindAll(S.Mst["mstFacilityDrop"], "mstFacilityId", facility["mstFacilityId"]);
				var list = new JArray();
				// A new party replaces the last one, whose finds have been collected.
				facility["explorers"] = new JArray();
				foreach (var row in Rows(r, "explorers"))
				{
					bool tool = row.ContainsKey("use_tool") && row["use_tool"] == "true";
					if (tool && r.Bool("use_crystal")) Alchemize(recipe["ingredients"]);
					else if (tool) S.UseIngredients((JObject)recipe);
					var explorer = new JObject {
						["id"] = S.NewId(), ["avatarId"] = int.Parse(row["avatar_id"]), ["facilityId"] = r.Id,
						["mstItemRecipeId"] = recipe["id"], ["mstFacilityDropId"] = tool && drops.Count > 0 ? drops[0]["id"] : null,
						["obtainReceipt"] = false, ["dropReceipt"] = false, ["useTool"] = tool,
						["returnAt"] = Store.After((int)recipe["requiredDuration"]) };
					((JArray)facility["explorers"]).Add(explorer);
					list.Add(explorer);
				}
				return list;
			});
			Server.Add("PATCH", "/api/facilities/{id}/explorers/force_return", r => {
				var explorers = Store.Must(S.Facility(r.Id), "facility")["explorers"];
				double remaining = explorers.Select(e => Store.Remaining(e["returnAt"])).DefaultIfEmpty(0).Max();
				double[] rates = { 1.0, 1.8, 2.5, 3.1, 3.6 };
				int members = explorers.Count();
				if (members > 0) S.Crystal(-(int)Math.Floor(Store.ReduceTime(remaining) * rates[Math.Min(members, 5) - 1]));
				foreach (var explorer in explorers) explorer["returnAt"] = Store.Now;
				return null;
			});
			// The explorers stay until their finds are collected.
			Server.Add("PATCH", "/api/facilities/{id}/explorers/complete", r => {
				Store.Must(S.Facility(r.Id), "facility");
				return null;
			});
			Server.Add("PATCH", "/api/facilities/{facility}/explorers/{id}/collect", r => {
				var explorer = Store.Find(Store.Must(S.Facility(r.Arg("facility")), "facility")["explorers"], r.Id);
				if (explorer == null) return Server.Conflict("The explorer has gone.");
				if (r.Get("target") == "drop")
				{
					if (!(bool)explorer["dropReceipt"] && explorer["mstFacilityDropId"].Type != JTokenType.Null)
						Drop(S.MstRow("mstFacilityDrop", (int)explorer["mstFacilityDropId"]));
					explorer["dropReceipt"] = true;
				}
				else
				{
					var recipe = Recipe((int)explorer["mstItemRecipeId"]);
					if (!(bool)explorer["obtainReceipt"])
					{
						S.AddItem((int)recipe["productId"], (int)recipe["producedAmount"]);
						S.Exp((int)recipe["gainedExpPoint"]);
					}
					explorer["obtainReceipt"] = true;
					S.Achieve("CollectRecipe", (int)S.Facility(r.Arg("facility"))["mstFacilityId"]);
				}
				return null;
			});

			//======================================================================
			// Slots
			//======================================================================
			Server.Add("POST", "/api/slots", r => {
				var facility = Store.Must(S.Facility(r.Int("facility_id")), "facility");
				Pay((int)facility["mstFacilityId"], facility["slots"].Count(), r.Get("pay_with") == "crystal");
				var slot = S.NewSlot((int)facility["id"]);
				((JArray)facility["slots"]).Add(slot);
				return slot;
			});
			Server.Add("PATCH", "/api/slots/utilize", r => {
				var ids = r.Form.Select(p => System.Text.RegularExpressions.Regex.Match(p.Key, @"^slots\[(\d+)\]")).Where(m => m.Success)
					.Select(m => int.Parse(m.Groups[1].Value)).Distinct().ToList();
				foreach (int id in ids)
				{
					var slot = S.Slot(id);
					if (slot == null) continue;
					Utilize(slot, S.Avatar(r.Int("slots[" + id + "][avatar_id]")), r.Int("slots[" + id + "][mst_item_recipe_id]"),
						r.IntOrNull("slots[" + id + "][mst_costume_color_id]"), false);
				}
				return null;
			});
			Server.Add("PATCH", "/api/slots/complete", r => {
				foreach (string id in r.All("slot_ids[]"))
				{
					var slot = S.Slot(int.Parse(id));
					if (slot != null) slot["completed"] = true;
				}
				return null;
			});
			Server.Add("PATCH", "/api/slots/collect", r => {
				foreach (string id in r.All("slot_ids[]"))
				{
					var slot = S.Slot(int.Parse(id));
					if (slot != null) Collect(slot);
				}
				return null;
			});
			Server.Add("PATCH", "/api/slots/{id}/alchemize", r => {
				var slot = Store.Must(S.Slot(r.Id), "slot");
				Utilize(slot, Store.Must(S.Avatar(r.Int("avatar_id")), "avatar"), r.Int("mst_item_recipe_id"), r.IntOrNull("mst_costume_color_id"), true);
				return null;
			});
			Server.Add("PATCH", "/api/slots/{id}/chop_time", r => {
				var slot = Store.Must(S.Slot(r.Id), "slot");
				S.Crystal(-Store.ReduceTime(Store.Remaining(slot["endAt"])));
				slot["completed"] = true;
				slot["endAt"] = Store.Now;
				return null;
			});

			//======================================================================
			// Trees
			//======================================================================
			// The whole tree ripens at once, priced by the time its fruit still needs.
			Server.Add("POST", "/api/trees/{id}/force_ripen", r => {
				var slots = Store.Must(S.Facility(r.Id), "facility")["slots"];
				S.Crystal(-Store.ReduceTime(slots.Select(slot => Store.Remaining(slot["endAt"])).DefaultIfEmpty(0).Max()));
				foreach (var slot in slots)
				{
					slot["endAt"] = Store.Now;
					slot["completed"] = true;
				}
				return null;
			});
			// A tree that a neighbour felled is cleared away, with the felling's rewards.
			Server.Add("DELETE", "/api/trees/{id}/collect", r => {
				var tree = Store.Must(S.Facility(r.Id), "facility");
				Fell(tree);
				tree.Remove();
				return null;
			});
			// A withered tree is felled with the tool its drop names, or with crystals.
			Func<Req, bool, object> chop = (r, crystal) => {
				var tree = S.Facility(r.Id);
				if (tree == null) return Server.Conflict(new JObject { ["message"] = "The tree is gone.", ["nickname"] = "" }.ToString(Newtonsoft.Json.Formatting.None));
				if (crystal) S.Crystal(-(int)S.Mst["mstConfig"]["prices"]["obstacleRemoveCost"]);
				else if (tree["mstFacilityDropId"].Type != JTokenType.Null)
					S.AddItem((int)S.MstRow("mstFacilityDrop", (int)tree["mstFacilityDropId"])["requiredMstItemId"], -1);
				Fell(tree);
				tree.Remove();
				return null;
			};
			Server.Add("DELETE", "/api/trees/{id}/chop_down", r => chop(r, false));
			Server.Add("DELETE", "/api/trees/{id}/alchemize_chop_down", r => chop(r, true));
			Func<Req, bool, object> neighborChop = (r, crystal) => {
				var owner = S.Other(r.Int("user_id"));
				var tree = owner == null ? null : Store.Find(owner["facilities"], r.Int("tree_id"));
				if (tree == null) return Server.Conflict(new JObject { ["message"] = "The tree is gone.", ["nickname"] = "" }.ToString(Newtonsoft.Json.Formatting.None));
				if (crystal) S.Crystal(-(int)S.Mst["mstConfig"]["prices"]["obstacleRemoveCost"]);
				else S.AddItem(31, -1);
				tree["activated"] = false;
				return null;
			};
			Server.Add("DELETE", "/api/neighbor/tree_chop_down", r => neighborChop(r, false));
			Server.Add("DELETE", "/api/neighbor/tree_alchemize_chop_down", r => neighborChop(r, true));

			//======================================================================
			// Obstacles, weeds and land
			//======================================================================
			Server.Add("GET", "/api/obstacles", r => S.List("removedObstacles"));
			Func<Req, bool, object> removeObstacle = (r, crystal) => {
				var obstacle = S.MstRow("mstObstacle", r.Int("mst_obstacle_id"));
				if (obstacle == null) return Server.Conflict("No such obstacle.");
				if (crystal) S.Crystal(-(int)S.Mst["mstConfig"]["prices"]["obstacleRemoveCost"]);
				else S.AddItem((int)obstacle["mstItemId"], -1);
				S.RankPoint(1);
				string[] categories = { "BroadleafTree", "ConiferousTree", "Stone", "Weed" };
				var drop = ObstacleDrop(Array.IndexOf(categories, (string)obstacle["category"]));
				Drop(drop);
				var removed = new JObject { ["id"] = S.NewId(), ["mstObstacleId"] = obstacle["id"], ["mstObstacleDropId"] = drop == null ? null : drop["id"] };
				S.List("removedObstacles").Add(removed);
				return removed;
			};
			Server.Add("DELETE", "/api/obstacles/remove", r => removeObstacle(r, false));
			Server.Add("DELETE", "/api/obstacles/alchemize_remove", r => removeObstacle(r, true));
			Server.Add("GET", "/api/weeds", r => S.List("weeds"));
			Func<Req, bool, object> removeWeed = (r, crystal) => {
				var weed = Store.Find(S.Player["weeds"], r.Id);
				if (weed == null) return Server.Conflict("No such weed.");
				int tool = (int)S.MstRow("mstObstacle", (int)weed["mstObstacleId"])["mstItemId"];
				if (crystal) S.Crystal(-(int)S.Mst["mstConfig"]["prices"]["obstacleRemoveCost"]);
				else if (tool != 0) S.AddItem(tool, -1);
				S.RankPoint(1);
				S.Achieve("RemoveWeed");
				Drop(S.MstRow("mstObstacleDrop", (int)weed["mstObstacleDropId"]));
				// The weed grows again somewhere later.
				var drop = ObstacleDrop(3);
				weed["growAt"] = Store.After(3600);
				weed["posU"] = null;
				weed["posV"] = null;
				if (drop != null) weed["mstObstacleDropId"] = drop["id"];
				return weed;
			};
			Server.Add("DELETE", "/api/weeds/{id}/remove", r => removeWeed(r, false));
			Server.Add("DELETE", "/api/weeds/{id}/alchemize_remove", r => removeWeed(r, true));
			Server.Add("PATCH", "/api/weeds/grow", r => {
				foreach (var row in Rows(r, "weeds"))
				{
					var weed = Store.Find(S.Player["weeds"], int.Parse(row["id"]));
					if (weed == null) continue;
					weed["posU"] = int.Parse(row["pos_u"]);
					weed["posV"] = int.Parse(row["pos_v"]);
				}
				return null;
			});
			Server.Add("GET", "/api/lands", r => S.List("lands"));
			Func<Req, bool, object> tapLand = (r, crystal) => {
				var required = S.Mst["mstUntappedLandSetting"]["requiredItems"];
				if (crystal) Alchemize(required);
				else foreach (var item in required) S.AddItem((int)item["mstItemId"], -(int)item["amount"]);
				S.RankPoint(10);
				var land = new JObject { ["id"] = S.NewId(), ["landId"] = r.Int("land_id") };
				S.List("lands").Add(land);
				return land;
			};
			Server.Add("POST", "/api/lands", r => tapLand(r, false));
			Server.Add("POST", "/api/lands/create_by_crystal", r => tapLand(r, true));

			//======================================================================
			// Items, costumes and letters
			//======================================================================
			Server.Add("GET", "/api/items", r => S.List("items"));
			Server.Add("POST", "/api/items/vend", r => {
				var item = S.MstRow("mstItem", r.Int("mst_item_id"));
				if (item == null) return Server.Conflict("No such item.");
				S.Crystal(-(int)item["crystal"] * r.Int("amount"));
				S.AddItem((int)item["id"], r.Int("amount"));
				return null;
			});
			Server.Add("GET", "/api/costumes", r => S.List("costumes"));
			Server.Add("GET", "/api/costumes/inventory", r => new JArray(S.List("costumes").Where(c => c["avatarId"].Type == JTokenType.Null)));
			Server.Add("PATCH", "/api/costumes/{id}/change", r => {
				var avatar = Store.Must(S.Avatar(r.Int("avatar_id")), "avatar");
				foreach (var worn in Store.FindAll(S.Player["costumes"], "avatarId", avatar["id"])) worn["avatarId"] = null;
				var costume = Store.Find(S.Player["costumes"], r.Id);
				if (costume == null)
				{
					// -1 is the avatar's own plain clothes.
					var plain = S.Mst["mstCostume"].First(c => (int)c["rarity"] == 0 && JToken.DeepEquals(c["gender"], avatar["gender"]));
					avatar["costume"] = new JObject { ["mstCostumeId"] = plain["id"], ["mstCostumeColorId"] = plain["colors"][0] };
					return null;
				}
				costume["avatarId"] = avatar["id"];
				avatar["costume"] = new JObject { ["mstCostumeId"] = costume["mstCostumeId"], ["mstCostumeColorId"] = costume["mstCostumeColorId"] };
				return null;
			});
			Server.Add("GET", "/api/letters", r => S.List("letters"));
			Server.Add("GET", "/api/letters/{id}/receive", r => {
				var letter = Store.Find(S.Player["letters"], r.Id);
				if (letter == null) return Server.Conflict("The letter is gone.");
				if (!(bool)letter["read"])
				{
					letter["read"] = true;
					if (letter["mstItemId"].Type != JTokenType.Null) S.AddItem((int)letter["mstItemId"], (int)letter["mstItemAmount"]);
					if (letter["money"].Type != JTokenType.Null) S.Money((int)letter["money"]);
					if (letter["crystal"].Type != JTokenType.Null) S.Crystal((int)letter["crystal"]);
					if (letter["mstDecorationFacilityId"].Type != JTokenType.Null)
					{
						var facilities = new JArray();
						S.Grant("Facility", (int)letter["mstDecorationFacilityId"], null, (int)letter["mstDecorationFacilityAmount"], facilities);
						letter["decorationFacilities"] = facilities;
					}
					var popularity = S.User["popularity"];
					popularity["unreadLetterCount"] = Math.Max(0, (int)popularity["unreadLetterCount"] - 1);
				}
				return letter;
			});
			Server.Add("DELETE", "/api/letters/{id}", r => {
				var letter = Store.Find(S.Player["letters"], r.Id);
				if (letter != null) letter.Remove();
				return null;
			});

			//======================================================================
			// Kiosk: goods put out sell to a passing buyer after a while
			//======================================================================
			// A neighbour's goods are the "kiosks" of that player in neighbors.json.
			Server.Add("GET", "/api/kiosks", r => {
				var owner = S.OwnerOfUser(r.Int("user_id", S.UserId));
				return owner == null || owner["kiosks"] == null ? new JArray() : owner["kiosks"];
			});
			Server.Add("POST", "/api/kiosks", r => {
				int item = r.Int("mst_item_id"), costume = r.Int("mst_costume_id"), color = r.Int("mst_costume_color_id"), amount = r.Int("amount");
				if (item != 0) S.AddItem(item, -amount);
				if (costume != 0) S.RemoveCostumes(costume, color, amount);
				var product = new JObject {
					["id"] = S.NewId(), ["basketNumber"] = r.Int("basket_number"), ["mstItemId"] = item, ["mstCostumeId"] = costume,
					["mstCostumeColorId"] = color, ["amount"] = amount, ["price"] = r.Int("price"), ["purchased"] = false,
					["purchasedUserName"] = null, ["npcPurchasedAt"] = Store.After(600) };
				S.List("kiosks").Add(product);
				return product;
			});
			Server.Add("PATCH", "/api/kiosks/{id}/collect", r => {
				var product = Store.Find(S.Player["kiosks"], r.Id);
				if (product == null) return Server.Conflict("Nothing to collect.");
				if ((bool)product["purchased"] || Store.Passed(product["npcPurchasedAt"])) S.Money((int)product["price"]);
				product.Remove();
				return null;
			});
			Server.Add("PATCH", "/api/kiosks/{id}/purchase", r => {
				var product = S.Others.Select(o => Store.Find(o["kiosks"], r.Id)).FirstOrDefault(k => k != null);
				if (product == null || (bool)product["purchased"] || Store.Passed(product["npcPurchasedAt"])) return Server.Conflict("The goods are already sold.");
				product["purchased"] = true;
				product["purchasedUserName"] = S.User["nickname"];
				product["npcPurchasedAt"] = null;
				S.Money(-(int)product["price"]);
				if ((int)product["mstItemId"] != 0) S.AddItem((int)product["mstItemId"], (int)product["amount"]);
				for (int i = 0; (int)product["mstCostumeId"] != 0 && i < (int)product["amount"]; i++)
					S.AddCostume((int)product["mstCostumeId"], (int)product["mstCostumeColorId"]);
				return null;
			});
			Server.Add("DELETE", "/api/kiosks/dispose", r => {
				var product = S.MstRow("mstProduct", r.Int("mst_product_id"));
				int amount = r.Int("amount");
				if ((string)product["productType"] == "Mst::Item") S.AddItem((int)product["productId"], -amount);
				else S.RemoveCostumes((int)product["productId"], r.Int("mst_costume_color_id"), amount);
				int money = (int)product["kioskMinMoney"] * amount;
				S.Money(money);
				return new JObject { ["money"] = money };
			});
			Server.Add("DELETE", "/api/kiosks/{id}", r => {
				var product = Store.Find(S.Player["kiosks"], r.Id);
				if (product == null) return Server.Conflict("Nothing to take back.");
				if ((int)product["mstItemId"] != 0) S.AddItem((int)product["mstItemId"], (int)product["amount"]);
				for (int i = 0; (int)product["mstCostumeId"] != 0 && i < (int)product["amount"]; i++)
					S.AddCostume((int)product["mstCostumeId"], (int)product["mstCostumeColorId"]);
				S.Crystal(-(int)S.Mst["mstConfig"]["prices"]["kioskDestroy"]);
				product.Remove();
				return null;
			});

			//======================================================================
			// Shopping carts: an avatar goes out with the money and comes back with the goods
			//======================================================================
			Server.Add("GET", "/api/shopping_carts", r => S.List("shoppingCarts"));
			Func<int, JObject> cart = number => {
				var found = Store.FindBy(S.Player["shoppingCarts"], "cartNumber", number);
				if (found != null) return found;
				found = new JObject {
					["id"] = S.NewId(), ["cartNumber"] = number, ["avatarId"] = null, ["mstProductId"] = null, ["mstCostumeColorId"] = null,
					["amount"] = 0, ["rentalStartAt"] = null, ["rentalEndAt"] = Store.After(-1), ["shoppingStartAt"] = null,
					["shoppingEndAt"] = null, ["completed"] = false, ["soldUserName"] = null, ["forceComplete"] = false };
				S.List("shoppingCarts").Add(found);
				return found;
			};
			Server.Add("POST", "/api/shopping_carts/rental", r => {
				var setting = S.Mst["mstShoppingCart"]["setting"].First(s => (int)s["id"] == r.Int("mst_shopping_cart_id"));
				var c = cart(r.Int("cart_number"));
				S.Crystal(-(int)setting["price"]);
				c["rentalStartAt"] = Store.Now;
				c["rentalEndAt"] = Store.After((int)setting["span"]);
				return null;
			});
			Server.Add("POST", "/api/shopping_carts/free_rental", r => {
				var c = cart(1);
				var config = S.Mst["mstShoppingCart"];
				c["rentalEndAt"] = Store.After(c["rentalStartAt"].Type == JTokenType.Null ? (int)config["firstFreeRentalSpan"] : (int)config["freeRentalSpan"]);
				c["rentalStartAt"] = Store.Now;
				return null;
			});
			Server.Add("POST", "/api/shopping_carts/go", r => {
				var c = cart(r.Int("cart_number"));
				var product = S.MstRow("mstProduct", r.Int("mst_product_id"));
				var avatar = Store.Must(S.Avatar(r.Int("avatar_id")), "avatar");
				int amount = r.Int("amount");
				S.Money(-(int)product["kioskDefaultMoney"] * amount);
				double velocity = (100 + (int)avatar["ability"]["intelligence"]) / 10 / 10.0f;
				c["avatarId"] = avatar["id"];
				c["mstProductId"] = product["id"];
				c["mstCostumeColorId"] = r.IntOrNull("mst_costume_color_id");
				c["amount"] = amount;
				c["shoppingStartAt"] = Store.Now;
				c["shoppingEndAt"] = Store.After((int)((int)S.Mst["mstShoppingCart"]["returningSpan"] / velocity));
				c["completed"] = false;
				return null;
			});
			Func<Req, bool, object> complete = (r, force) => {
				var c = cart(r.Int("cart_number"));
				// The speed-up costs the remaining time's price for each of the goods (ShoppingCartCounter).
				if (force) S.Crystal(-Store.ReduceTime(Store.Remaining(c["shoppingEndAt"])) * (int)c["amount"]);
				c["completed"] = true;
				c["avatarId"] = null;
				c["shoppingEndAt"] = Store.Now;
				c["forceComplete"] = force;
				return null;
			};
			Server.Add("POST", "/api/shopping_carts/complete", r => complete(r, false));
			Server.Add("POST", "/api/shopping_carts/force_complete", r => complete(r, true));
			Server.Add("POST", "/api/shopping_carts/collect", r => {
				var c = cart(r.Int("cart_number"));
				if (c["mstProductId"].Type != JTokenType.Null)
				{
					var product = S.MstRow("mstProduct", (int)c["mstProductId"]);
					int amount = (int)c["amount"];
					if ((string)product["productType"] == "Mst::Item") S.AddItem((int)product["productId"], amount);
					else for (int i = 0; i < amount; i++) S.AddCostume((int)product["productId"], (int?)c["mstCostumeColorId"] ?? 1);
					S.Exp(amount);
				}
				foreach (var key in new[] { "avatarId", "mstProductId", "mstCostumeColorId", "shoppingStartAt", "shoppingEndAt", "soldUserName" }) c[key] = null;
				c["amount"] = 0;
				c["completed"] = false;
				c["forceComplete"] = false;
				return null;
			});
			Server.Add("POST", "/api/shopping_carts/sell", r => {
				var shopper = Store.Find(S.Player["shoppers"], r.Int("id"));
				if (shopper == null) return Server.Conflict("The shopper has left.");
				var product = S.MstRow("mstProduct", r.Int("mst_product_id"));
				int amount = r.Int("amount");
				S.Money((int)product["shoppingCartMoney"] * amount);
				if ((string)product["productType"] == "Mst::Item") S.AddItem((int)product["productId"], -amount);
				else S.RemoveCostumes((int)product["productId"], r.Int("mst_costume_color_id"), amount);
				shopper.Remove();
				return null;
			});

			//======================================================================
			// Harbor: the ship trades costume patterns
			//======================================================================
			Func<JObject> harbor = () => new JObject {
				["facility"] = new JObject { ["operationalAt"] = S.Player["harbor"]["operationalAt"] },
				["costumePatternLineup"] = S.Player["harbor"]["lineup"],
				["costumePatternLineupForEvt"] = new JArray(),
				["evtCostumePatternLineup"] = S.Evt["evtCostumePatternLineup"],
			};
			Server.Add("GET", "/api/harbor", r => harbor());
			Func<Req, bool, object> trade = (r, crystal) => {
				var lineup = r.Get("costume_pattern_lineup_id") != null
					? Store.Find(S.Player["harbor"]["lineup"], r.Int("costume_pattern_lineup_id"))
					: Store.FindBy(S.Player["harbor"]["lineup"], "mstItemId", r.Int("mst_item_id"));
				if (lineup == null || (bool)lineup["soldout"]) return Server.Conflict("The pattern is sold out.");
				var recipe = S.Mst["mstItemRecipe"].First(x => (string)x["productType"] == "Mst::Item" && (int)x["productId"] == (int)lineup["mstItemId"]);
				if (crystal) Alchemize(recipe["ingredients"]);
				else S.UseIngredients((JObject)recipe);
				S.AddItem((int)lineup["mstItemId"], (int)recipe["producedAmount"]);
				lineup["soldout"] = true;
				return harbor();
			};
			Server.Add("POST", "/api/harbor/trade", r => trade(r, false));
			Server.Add("POST", "/api/harbor/trade_by_crystal", r => trade(r, true));
			// The ship stays 8 hours of every 12 from operationalAt.
			Server.Add("PATCH", "/api/harbor/ship/force_leave", r => {
				S.Player["harbor"]["operationalAt"] = Store.After(-8 * 3600);
				return harbor();
			});
			Server.Add("PATCH", "/api/harbor/ship/force_enter", r => {
				// Priced by the time until the ship would come in, as the harbor's counter shows it.
				double passed = -Store.Remaining(S.Player["harbor"]["operationalAt"]);
				S.Crystal(-Store.ReduceTime(passed < 0 ? -passed : 12 * 3600 - passed % (12 * 3600)));
				S.Player["harbor"]["operationalAt"] = Store.Now;
				foreach (var lineup in S.Player["harbor"]["lineup"]) lineup["soldout"] = false;
				return harbor();
			});
		}
	}
}
