// The game server stand-in's answers for the start: version check, environment, sign-in, master,
// event and operation data, assets, the user, the tutorial and polling.
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	/// <summary>
	/// Register adds each route to Server as a method, a path pattern and a handler, and the
	/// handlers read or change the one shared Store through S, so what one request writes is what
	/// later requests see for the rest of the run. Some routes depend on call order:
	/// head_avatar_candidates and spouse_avatar_candidates save their lists in S.Player, and
	/// create_avatars and create_spouse_avatars answer with a conflict until those lists exist,
	/// then take the requested index clamped to the list and remove the list. next_state moves
	/// TutorialStates one step on and leaves the state as it is at Done or when the state is not in
	/// the array. A bundle request is answered only for a path the manifest lists, with a JSON body
	/// from Bundle, whose extra fields come from the longest bundles.json rule that starts the
	/// path.
	/// </summary>
	public static class StartHandlers
	{
		static Store S { get { return Server.Store; } }

		/// <summary>
		/// UserTutorialStatus in order; next_state moves to the following one.
		/// </summary>
		static readonly string[] TutorialStates = {
			"Prologue", "AvatarCreate", "Seed1", "Seed2", "Seed3", "Seed4", "Collect1", "Collect2", "Collect3", "Collect4",
			"BuyChicken", "FeedChicken", "CollectEgg", "BuyBakery", "BuildBakery", "ActivateBakery", "CookBread", "CollectBread",
			"CompleteOrder", "ReceiveOrder", "BuyFeedMill", "BuildFeedMill", "Marriage", "Proposal", "Church", "Done" };

		/// <summary>
		/// A 1x1 PNG for the title banner.
		/// </summary>
		static readonly byte[] BannerPng = Convert.FromBase64String(
			"iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==");

		/// <summary>
		/// A bundle's body, as the engine stand-in reads one: {"name": ..., "type": ...}. The type
		/// comes from bundles.json by the longest matching start of the path; the name is the path's
		/// last part, for a rank facility without its rank suffix ("Prefabs/RankFacility/0/
		/// MyHouseFacility_0" holds a "MyHouseFacility"), unless the rule names it.
		/// </summary>
		static JObject Bundle(string path)
		{
			string name = path.Split('/').Last();
			// A ranked facility's bundle holds the facility's prefab under its folder: "Barn/InventoryFacility".
			if (path.StartsWith("Prefabs/RankFacility/")) name = Regex.Replace(Regex.Replace(path, @"^Prefabs/RankFacility/\d+/", ""), @"_\d+$", "");
			var bundle = new JObject { ["name"] = name };
			string best = null;
			foreach (var rule in S.Bundles.Properties())
			{
				if (path.StartsWith(rule.Name) && (best == null || rule.Name.Length > best.Length)) best = rule.Name;
			}
			if (best != null) foreach (var field in ((JObject)S.Bundles[best]).Properties()) bundle[field.Name] = field.Value;
			return bundle;
		}

		public static void Register()
		{
			Server.Add("HEAD", "/api/game/client_version", r => {
				var reply = new Reply();
				reply.Headers["x-client-state"] = (string)S.Env["clientState"];
				return reply;
			});
			Server.Add("GET", "/api/game/environment", r => new JObject {
				["gameYear"] = S.Env["gameYear"],
				["serverTime"] = Store.Now,
				["sessionInterval"] = S.Env["sessionInterval"],
				["adoptionInterval"] = S.Env["adoptionInterval"],
				["pollingInterval"] = S.Env["pollingInterval"],
				["enableSNS"] = S.Env["enableSNS"],
			});
			Server.Add("GET", "/api/game/ping", r => null);
			Server.Add("POST", "/api/game/client_error_report", r => {
				Console.WriteLine("client error report: " + r.Get("message") + "\n" + r.Get("trace"));
				return null;
			});
			Server.Add("POST", "/api/authentication", Server.Authenticate);

			Server.Add("GET", "/api/master_data", r => S.Mst);
			Server.Add("GET", "/api/event_data", r => S.Evt);
			Server.Add("GET", "/api/operation_data", r => S.Opr);
			Server.Add("GET", "/api/operation_data/discounts", r => new JObject {
				["discounts"] = S.Opr["discounts"],
				["discountReceipts"] = S.Opr["discountReceipts"],
				["increaseCrystals"] = S.Opr["increaseCrystals"],
			});

			// Assets: the manifest, the bundles it lists, the banners (each the same image) and the terms of service.
			Server.Add("GET", "/assets/android/manifest.json", r => S.Manifest);
			Server.Add("GET", "/assets/images/.+\\.png", r => new Reply { ContentType = "image/png", Bytes = BannerPng });
			Server.Add("GET", "/policies/TermsOfService.txt", r => new Reply {
				ContentType = "text/plain; charset=utf-8", Bytes = Encoding.UTF8.GetBytes(S.TermsOfService) });
			Server.Add("GET", "/assets/android/.+\\.unity3d", r => {
				string path = r.Path.Substring("/assets/android/".Length);
				path = path.Substring(0, path.Length - ".unity3d".Length);
				if (S.Manifest[path] == null)
				{
					Console.WriteLine("404 GET " + r.Path + " (not in the manifest)");
					return Reply.Error(404, "no such bundle");
				}
				return new Reply { ContentType = "application/octet-stream", Bytes = Encoding.UTF8.GetBytes(Bundle(path).ToString(Formatting.None)) };
			});

			Server.Add("POST", "/api/user/modernize", r => new JObject {
				["user"] = S.User,
				// A retired member is kept for the family tree, but the client files every avatar sent here as a worker.
				["avatars"] = new JArray(S.List("avatars").Where(a => !(bool)a["retired"])),
				["facilities"] = S.List("facilities"),
				["items"] = S.List("items"),
				["costumes"] = S.List("costumes"),
				["proposals"] = FamilyHandlers.Proposals(),
			});
			Server.Add("GET", "/api/user", r => S.User);
			Server.Add("PATCH", "/api/user", r => {
				S.User["nickname"] = r.Get("nickname");
				return null;
			});
			Server.Add("PATCH", "/api/user/aid", r => new JArray());
			// This month's purchases: nothing was ever paid.
			Server.Add("GET", "/api/user/receipt", r => new JObject { ["amount"] = 0 });
			// Points pooled while away visiting: the player's rates per whole minute since the visit began, credited now.
			Server.Add("POST", "/api/user/flush_pooling_point", r => {
				var rates = S.Player["poolingPointsPerMinuteAway"];
				var since = Store.Time(S.Player["awaySince"]);
				S.Player["awaySince"] = null;
				int minutes = rates == null || since == null ? 0 : (int)(DateTimeOffset.Now - since.Value).TotalMinutes;
				int exp = minutes * (rates == null ? 0 : (int)rates["exp"]), rank = minutes * (rates == null ? 0 : (int)rates["rank"]);
				var status = S.User["status"];
				status["expPoint"] = (int)status["expPoint"] + exp;
				status["rankPoint"] = (int)status["rankPoint"] + rank;
				return new JObject { ["poolingExpPoint"] = exp, ["poolingRankPoint"] = rank };
			});
			Server.Add("POST", "/api/user/register_push_token", r => {
				S.Player["pushToken"] = r.Get("token");
				return null;
			});
			Server.Add("POST", "/api/supplemental_tutorials", r => {
				var done = (JArray)S.User["supplementalTutorials"];
				done.Add(new JObject { ["id"] = S.NewId(), ["category"] = r.Int("category") });
				return null;
			});
			Server.Add("POST", "/api/achievement_rewards/receive", r => {
				int mstId = r.Int("mst_achievement_id");
				var tracker = Store.FindBy(S.User["achievementTrackers"], "mstAchievementId", mstId);
				var mst = S.MstRow("mstAchievement", mstId);
				if (mst == null) return Server.Conflict("No such achievement.");
				// Progress is counted by the routes of the actions (S.Achieve); a grade not reached is refused.
				var grade = tracker == null ? null : Store.FindBy(mst["grades"], "number", (int)tracker["grade"]);
				if (tracker == null || grade != null && (int)tracker["amount"] < (int)grade["requiredAmount"]) return Server.Conflict("The achievement is not reached.");
				if (grade != null)
				{
					S.Crystal((int)grade["rewardCrystal"]);
					S.RankPoint((int)grade["rewardRankPoint"]);
				}
				tracker["grade"] = (int)tracker["grade"] + 1;
				return null;
			});

			//======================================================================
			// Tutorial
			//======================================================================
			Server.Add("POST", "/api/tutorials/next_state", r => {
				int index = Array.IndexOf(TutorialStates, (string)S.User["tutorialState"]);
				if (index >= 0 && index < TutorialStates.Length - 1) S.User["tutorialState"] = TutorialStates[index + 1];
				return null;
			});
			Server.Add("POST", "/api/tutorials/done", r => {
				S.User["tutorialState"] = "Done";
				return null;
			});
			Server.Add("GET", "/api/tutorials/check_nickname", r => {
				if (string.IsNullOrWhiteSpace(r.Get("nickname"))) return Server.Conflict("Please enter a name.");
				return null;
			});
			Server.Add("POST", "/api/tutorials/head_avatar_candidates", r => {
				string gender = r.Get("gender") == "male" ? "Male" : "Female";
				var candidates = new JArray(S.Templates["headCandidates"][gender].Select(t => S.FromTemplate(t)));
				S.Player["headCandidates"] = candidates;
				return candidates;
			});
			Server.Add("POST", "/api/tutorials/create_avatars", r => {
				var candidates = (JArray)S.Player["headCandidates"];
				if (candidates == null) return Server.Conflict("No head candidates.");
				var head = (JObject)candidates[Math.Clamp(r.Int("head_avatar_num"), 0, candidates.Count - 1)].DeepClone();
				S.User["nickname"] = r.Get("user_name");
				var family = new JArray { head };
				foreach (var sibling in S.Templates["siblings"]) family.Add(S.FromTemplate(sibling));
				foreach (JObject avatar in family) S.List("avatars").Add(avatar);
				S.Player.Remove("headCandidates");
				// The family made, the AvatarCreate state is over (its scene sends no next_state).
				if ((string)S.User["tutorialState"] == "AvatarCreate") S.User["tutorialState"] = TutorialStates[Array.IndexOf(TutorialStates, "AvatarCreate") + 1];
				return family;
			});
			Server.Add("POST", "/api/tutorials/spouse_avatar_candidates", r => {
				var head = S.List("avatars").FirstOrDefault(a => (bool)a["isHead"]);
				string gender = head != null && (string)head["gender"] == "Male" ? "Female" : "Male";
				var candidates = new JArray(S.Templates["npcs"]
					.Where(t => (string)t["gender"] == gender && (string)t["relationship"] != "newComer")
					.Select(t => {
						var npc = S.FromTemplate(t);
						npc["hashCode"] = "spouse" + npc["id"];
						npc["forAvatarId"] = head == null ? 0 : head["id"];
						npc["expiresAt"] = null;
						return npc;
					}));
				S.Player["spouseCandidates"] = candidates;
				return candidates;
			});
			Server.Add("POST", "/api/tutorials/create_spouse_avatars", r => {
				var candidates = (JArray)S.Player["spouseCandidates"];
				var head = S.List("avatars").FirstOrDefault(a => (bool)a["isHead"]);
				if (candidates == null || candidates.Count == 0 || head == null) return Server.Conflict("No spouse candidates.");
				var spouse = FamilyHandlers.JoinFamily((JObject)candidates[Math.Clamp(r.Int("spouse_avatar_num"), 0, candidates.Count - 1)], (JObject)head);
				S.RankPoint(11);
				S.Player.Remove("spouseCandidates");
				return spouse;
			});
			Server.Add("POST", "/api/tutorials/aunt_marriage", r => {
				var aunt = S.Avatar(r.Int("avatar_id"));
				if (aunt == null) return Server.Conflict("No such avatar.");
				// She marries out, as EventMarry plays it (AvatarManager.MarryInto): she leaves the family.
				aunt.Remove();
				S.RankPoint(20);
				return null;
			});

			//======================================================================
			// Polling
			//======================================================================
			Server.Add("GET", "/api/polling", r => {
				var popularity = S.User["popularity"];
				return new JObject {
					["proposal"] = FamilyHandlers.Proposals().Any(p => p["fromAvatar"].Type != JTokenType.Null && (string)p["state"] == "Pending"),
					["popularity"] = new JObject {
						["friendCount"] = popularity["friendCount"],
						["bookmarkedCount"] = popularity["bookmarkedCount"],
						["visitorCount"] = popularity["visitorCount"],
						["receivedGameFriendRequestCount"] = popularity["receivedGameFriendRequestCount"],
						["receivedRealFriendRequestCount"] = popularity["receivedRealFriendRequestCount"],
					},
					["soldoutKioskProductExist"] = S.List("kiosks").Any(k => (bool)k["purchased"]),
					["choppedTreeExist"] = S.List("choppers").Count > 0,
					["balloonCargoExists"] = false,
					["purchasedShoppingCartNumbers"] = new JArray(),
				};
			});
		}
	}
}
