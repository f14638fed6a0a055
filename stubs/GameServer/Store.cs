// The game server stand-in's memory: the data files it starts from and the one player's state that
// the client's requests change for the rest of the run.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	/// <summary>
	/// A record that a request names is not there; the request is answered 409 with the message.
	/// </summary>
	public class Missing : Exception
	{
		public Missing(string message) : base(message) { }
	}

	public class Store
	{
		public readonly string DataDir;
		public readonly string PlayerName;
		public readonly JObject Env;
		public readonly JObject Mst;
		public readonly JObject Evt;
		public readonly JObject Opr;
		public readonly JObject Player;
		public readonly JObject Templates;
		public readonly JArray Others;
		public readonly JArray Announcements;
		public readonly JObject Manifest;
		public readonly JObject Bundles;
		int nextId = 100000;

		/// <summary>
		/// Data comes from GAME_SERVER_DATA or the folder copied beside the program; the player file
		/// is player_&lt;GAME_SERVER_PLAYER&gt;.json ("new" unless set, "veteran" starts past the tutorial, "noble" is the veteran at rank 13).
		/// </summary>
		public Store()
		{
			DataDir = Environment.GetEnvironmentVariable("GAME_SERVER_DATA")
				?? Path.Combine(Path.GetDirectoryName(typeof(Store).Assembly.Location), "GameServerData");
			PlayerName = Environment.GetEnvironmentVariable("GAME_SERVER_PLAYER") ?? "new";
			Env = (JObject)Load("environment.json");
			Mst = (JObject)Load("master_data.json");
			Evt = (JObject)Load("event_data.json");
			Opr = (JObject)Load("operation_data.json");
			Player = (JObject)Load("player_" + PlayerName + ".json");
			Templates = (JObject)Load("templates.json");
			Others = (JArray)Load("neighbors.json");
			Announcements = (JArray)Load("announcements.json");
			Manifest = (JObject)Load("manifest.json");
			Bundles = (JObject)Load("bundles.json");
		}

		public string TermsOfService { get { return File.ReadAllText(Path.Combine(DataDir, "TermsOfService.txt")); } }

		JToken Load(string name)
		{
			using (var reader = new JsonTextReader(new StreamReader(Path.Combine(DataDir, name))))
			{
				reader.DateParseHandling = DateParseHandling.None;
				var token = JToken.ReadFrom(reader);
				ResolveTimes(token);
				return token;
			}
		}

		//======================================================================
		// Time
		//======================================================================
		public int GameYear { get { return Env == null ? 3600 : (int)Env["gameYear"]; } }

		public static string Format(DateTimeOffset time)
		{
			return time.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);
		}

		public static string Now { get { return Format(DateTimeOffset.Now); } }

		public static string After(double seconds)
		{
			return Format(DateTimeOffset.Now.AddSeconds(seconds));
		}

		public static DateTimeOffset? Time(JToken token)
		{
			if (token == null || token.Type == JTokenType.Null) return null;
			return DateTimeOffset.Parse((string)token, CultureInfo.InvariantCulture);
		}

		public static bool Passed(JToken token)
		{
			var time = Time(token);
			return time != null && time <= DateTimeOffset.Now;
		}

		/// <summary>
		/// Data files write times relative to the start, as "now", "now+30d" or "now-25y" (s, m, h,
		/// d, and y for a game year); they become real times on loading.
		/// </summary>
		void ResolveTimes(JToken token)
		{
			if (token is JContainer)
			{
				foreach (var child in ((JContainer)token).Children().ToList()) ResolveTimes(child);
				return;
			}
			var value = token as JValue;
			if (value == null || value.Type != JTokenType.String) return;
			var match = Regex.Match((string)value, @"^now(?:([+-]\d+)([smhdy]))?$");
			if (!match.Success) return;
			double seconds = 0;
			if (match.Groups[1].Success)
			{
				var units = new Dictionary<string, double> { ["s"] = 1, ["m"] = 60, ["h"] = 3600, ["d"] = 86400, ["y"] = GameYear };
				seconds = int.Parse(match.Groups[1].Value) * units[match.Groups[2].Value];
			}
			value.Value = After(seconds);
		}

		public static double Remaining(JToken time)
		{
			var at = Time(time);
			return at == null ? 0 : (at.Value - DateTimeOffset.Now).TotalSeconds;
		}

		/// <summary>
		/// Crystals to skip the rest of a wait, as the client's CrystalCalculator.ReduceTime prices it.
		/// </summary>
		public static int ReduceTime(double seconds)
		{
			if (seconds < 0) return 0;
			return (int)Math.Ceiling(Math.Sqrt(Math.Ceiling(seconds / 60) / 2));
		}

		//======================================================================
		// Lookups
		//======================================================================
		public int NewId()
		{
			return ++nextId;
		}

		public static JObject Find(JToken array, int id)
		{
			return FindBy(array, "id", id);
		}

		public static JObject FindBy(JToken array, string key, JToken value)
		{
			if (array == null || array.Type != JTokenType.Array) return null;
			foreach (JObject row in array)
			{
				if (JToken.DeepEquals(row[key], value)) return row;
			}
			return null;
		}

		public static List<JObject> FindAll(JToken array, string key, JToken value)
		{
			var rows = new List<JObject>();
			if (array == null || array.Type != JTokenType.Array) return rows;
			foreach (JObject row in array)
			{
				if (JToken.DeepEquals(row[key], value)) rows.Add(row);
			}
			return rows;
		}

		public static JObject Must(JObject row, string what)
		{
			if (row == null) throw new Missing("There is no such " + what + ".");
			return row;
		}

		public JObject MstRow(string table, int id)
		{
			return Find(Mst[table], id);
		}

		public JArray List(string key)
		{
			return (JArray)Player[key];
		}

		public JObject User { get { return (JObject)Player["user"]; } }
		public JObject Status { get { return (JObject)User["status"]; } }
		public int UserId { get { return (int)User["id"]; } }

		public JObject Avatar(int id)
		{
			return Find(Player["avatars"], id);
		}

		public JObject Facility(int id)
		{
			return Find(Player["facilities"], id);
		}

		public JObject FacilityOf(string category)
		{
			foreach (JObject facility in List("facilities"))
			{
				if ((string)MstRow("mstFacility", (int)facility["mstFacilityId"])["category"] == category) return facility;
			}
			return null;
		}

		public JObject Slot(int id)
		{
			foreach (JObject facility in List("facilities"))
			{
				var slot = Find(facility["slots"], id);
				if (slot != null) return slot;
			}
			return null;
		}

		/// <summary>
		/// The other players: the entries of neighbors.json, each with user, avatars and facilities.
		/// </summary>
		public JObject Other(int userId)
		{
			foreach (JObject other in Others)
			{
				if ((int)other["user"]["id"] == userId) return other;
			}
			return null;
		}

		/// <summary>
		/// The player holding an avatar: the own player or one of the others.
		/// </summary>
		public JObject OwnerOfAvatar(int avatarId)
		{
			if (Avatar(avatarId) != null) return Player;
			foreach (JObject other in Others)
			{
				if (Find(other["avatars"], avatarId) != null) return other;
			}
			return null;
		}

		public JObject OwnerOfUser(int userId)
		{
			return userId == UserId ? Player : Other(userId);
		}

		/// <summary>
		/// A PlayerModel: id, nickname, status (rank and level), head avatar and its thumbnail.
		/// </summary>
		public JObject PlayerOf(JObject owner, bool thumbnail = true)
		{
			var user = (JObject)owner["user"];
			JObject head = null;
			foreach (JObject avatar in owner["avatars"])
			{
				if ((bool)avatar["isHead"] && !(bool)avatar["retired"]) head = avatar;
			}
			return new JObject
			{
				["id"] = user["id"],
				["nickname"] = user["nickname"],
				["lastAccessedAt"] = Now,
				["status"] = new JObject { ["mstRankId"] = user["status"]["mstRankId"], ["level"] = user["status"]["level"] },
				["headAvatarId"] = head == null ? 0 : head["id"],
				["thumbnail"] = thumbnail && head != null ? head.DeepClone() : null,
				["friendRequest"] = null,
			};
		}

		/// <summary>
		/// An avatar as the client reads one from another place: with its owner's PlayerModel.
		/// </summary>
		public JObject AvatarOut(JObject avatar)
		{
			var copy = (JObject)avatar.DeepClone();
			var owner = OwnerOfAvatar((int)avatar["id"]);
			copy["user"] = owner == null ? null : PlayerOf(owner, false);
			return copy;
		}

		public JArray AvatarsOut(IEnumerable<JToken> avatars)
		{
			return new JArray(avatars.Select(a => AvatarOut((JObject)a)));
		}

		//======================================================================
		// The player's money, crystals, points, items, costumes and decorations
		//======================================================================
		public void Money(int delta)
		{
			Status["money"] = Math.Clamp((int)Status["money"] + delta, 0, 999999999);
		}

		public void Crystal(int delta)
		{
			Status["crystal"] = Math.Clamp((int)Status["crystal"] + delta, 0, 999999999);
			Status["freeCrystal"] = Math.Max(0, (int)Status["crystal"] - (int)Status["paidCrystal"]);
		}

		int LevelUpSum(int level)
		{
			var row = FindBy(Mst["mstLevel"], "level", level - 1);
			return row == null ? int.MaxValue : (int)row["expPoint"] + 1;
		}

		/// <summary>
		/// Adds experience the way the client's UserModel does: capped at the rank's level limit,
		/// raising the level for each threshold passed.
		/// </summary>
		public void Exp(int delta)
		{
			var rank = MstRow("mstRank", (int)Status["mstRankId"]);
			int max = Math.Min(LevelUpSum((int)rank["userLevelLimit"]), 2080591079);
			Status["expPoint"] = Math.Clamp((int)Status["expPoint"] + delta, 0, max);
			while ((int)Status["expPoint"] >= LevelUpSum((int)Status["level"] + 1)) Status["level"] = (int)Status["level"] + 1;
		}

		public void RankPoint(int delta)
		{
			Status["rankPoint"] = Math.Clamp((int)Status["rankPoint"] + delta, 0, 999999999);
			while (true)
			{
				var next = FindBy(Mst["mstRank"], "level", (int)Status["rankLevel"] + 1);
				if (next == null || (int)Status["rankPoint"] < (int)next["rangeMin"]) break;
				Status["rankLevel"] = next["level"];
				Status["mstRankId"] = next["id"];
			}
		}

		/// <summary>
		/// Counts one action towards the achievement of its category (and target), as the client's
		/// AchievementTrackerCollection.Achieve does; a category the master has no row for counts nothing.
		/// </summary>
		public void Achieve(string category, int? targetMstId = null)
		{
			var mst = Mst["mstAchievement"].FirstOrDefault(a => (string)a["category"] == category && (int?)a["targetMstId"] == targetMstId);
			if (mst == null) return;
			var tracker = FindBy(User["achievementTrackers"], "mstAchievementId", mst["id"]);
			if (tracker == null)
			{
				tracker = new JObject { ["id"] = NewId(), ["mstAchievementId"] = mst["id"], ["grade"] = 1, ["amount"] = 0 };
				((JArray)User["achievementTrackers"]).Add(tracker);
			}
			tracker["amount"] = (int)tracker["amount"] + 1;
		}

		public JObject Item(int mstItemId)
		{
			var item = FindBy(Player["items"], "mstItemId", mstItemId);
			if (item == null)
			{
				item = new JObject { ["id"] = NewId(), ["mstItemId"] = mstItemId, ["amount"] = 0 };
				List("items").Add(item);
			}
			return item;
		}

		/// <summary>
		/// Adds (or with a negative amount uses) items; the crystal item goes to the crystal balance.
		/// </summary>
		public void AddItem(int mstItemId, int amount)
		{
			if (mstItemId == 10000)
			{
				Crystal(amount);
				return;
			}
			var item = Item(mstItemId);
			item["amount"] = Math.Max(0, (int)item["amount"] + amount);
		}

		public void UseIngredients(JObject recipe, int times = 1)
		{
			foreach (JObject ingredient in recipe["ingredients"]) AddItem((int)ingredient["mstItemId"], -(int)ingredient["amount"] * times);
		}

		public JObject AddCostume(int mstCostumeId, int mstCostumeColorId, int? avatarId = null)
		{
			var costume = new JObject
			{
				["id"] = NewId(),
				["userId"] = UserId,
				["avatarId"] = avatarId,
				["mstCostumeId"] = mstCostumeId,
				["mstCostumeColorId"] = mstCostumeColorId,
			};
			List("costumes").Add(costume);
			return costume;
		}

		public void RemoveCostumes(int mstCostumeId, int mstCostumeColorId, int amount)
		{
			for (int i = 0; i < amount; i++)
			{
				var costume = List("costumes").FirstOrDefault(c => (int)c["mstCostumeId"] == mstCostumeId
					&& (int)c["mstCostumeColorId"] == mstCostumeColorId && c["avatarId"].Type == JTokenType.Null);
				if (costume != null) costume.Remove();
			}
		}

		/// <summary>
		/// A new facility model, not yet placed (u and v null), with the master's initial slots.
		/// </summary>
		public JObject NewFacility(int mstFacilityId, int? u = null, int? v = null, int direction = 0)
		{
			var mst = MstRow("mstFacility", mstFacilityId);
			int id = NewId();
			var facility = new JObject
			{
				["id"] = id,
				["mstFacilityId"] = mstFacilityId,
				["assignedAvatarId"] = null,
				["mstFacilityExpansionId"] = null,
				["capacity"] = null,
				["direction"] = direction,
				["u"] = u,
				["v"] = v,
				["totalCollected"] = 0,
				["mstFacilityDropId"] = null,
				["operationalAt"] = (bool)mst["preactivated"] ? Now : null,
				["slots"] = new JArray(),
				["builders"] = new JArray(),
				["explorers"] = new JArray(),
				["activated"] = (bool)mst["preactivated"],
			};
			var slotConfig = mst["slotConfig"] as JObject;
			int slots = slotConfig == null ? 0 : (int)slotConfig["initial"];
			for (int i = 0; i < slots; i++) ((JArray)facility["slots"]).Add(NewSlot(id));
			if (IsTree(facility))
			{
				// A tree bears its fruit from the start, as TreeFacility grows it once created.
				var recipe = FindBy(Mst["mstItemRecipe"], "mstFacilityId", mstFacilityId);
				foreach (JObject slot in facility["slots"]) Grow(slot, recipe);
			}
			List("facilities").Add(facility);
			return facility;
		}

		public bool IsTree(JObject facility)
		{
			return (string)MstRow("mstFacility", (int)facility["mstFacilityId"])["type"] == "Mst::TreeFacility";
		}

		/// <summary>
		/// Starts a slot on the recipe from now, for its plain duration (no worker).
		/// </summary>
		public void Grow(JObject slot, JObject recipe)
		{
			slot["mstItemRecipeId"] = recipe["id"];
			slot["startAt"] = Now;
			slot["endAt"] = After((int)recipe["requiredDuration"]);
			slot["completed"] = false;
		}

		public JObject NewSlot(int facilityId)
		{
			return new JObject
			{
				["id"] = NewId(),
				["facilityId"] = facilityId,
				["mstItemRecipeId"] = null,
				["startAt"] = null,
				["endAt"] = null,
				["completed"] = false,
				["supplement"] = null,
			};
		}

		/// <summary>
		/// Grants one reward row (login bonus, event reward) to the player; new facilities and
		/// costumes are added to the given lists for the answer.
		/// </summary>
		public void Grant(string category, int? id, int? subId, int amount, JArray facilities = null, JArray costumes = null)
		{
			switch (category)
			{
				case "Money": Money(amount); break;
				case "Crystal": Crystal(amount); break;
				case "Item": AddItem(id.Value, amount); break;
				case "Facility":
					for (int i = 0; i < amount; i++)
					{
						var facility = NewFacility(id.Value);
						if (facilities != null) facilities.Add(facility.DeepClone());
					}
					break;
				case "Costume":
					for (int i = 0; i < amount; i++)
					{
						var costume = AddCostume(id.Value, subId ?? 1);
						if (costumes != null) costumes.Add(costume.DeepClone());
					}
					break;
			}
		}

		/// <summary>
		/// An avatar drawn from a template of templates.json, with a new id and its age kept.
		/// </summary>
		public JObject FromTemplate(JToken template)
		{
			var avatar = (JObject)template.DeepClone();
			avatar["id"] = NewId();
			return avatar;
		}
	}
}
