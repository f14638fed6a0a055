// The game server stand-in's answers for the family: avatars, proposals and marriage, fiancés and
// NPC spouses, children and adoption, the nursery, the tutor, the school and the family tree.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public static class FamilyHandlers
	{
		static Store S { get { return Server.Store; } }

		/// <summary>
		/// The player's proposals as the client reads them: a sent one carries toAvatar, a received
		/// one fromAvatar.
		/// </summary>
		public static JArray Proposals()
		{
			var list = new JArray();
			foreach (JObject proposal in S.List("proposals"))
			{
				var copy = (JObject)proposal.DeepClone();
				bool sent = S.Avatar((int)proposal["fromAvatarId"]) != null;
				var other = OtherAvatar(sent ? (int)proposal["toAvatarId"] : (int)proposal["fromAvatarId"]);
				copy["toAvatar"] = sent && other != null ? S.AvatarOut(other) : null;
				copy["fromAvatar"] = !sent && other != null ? S.AvatarOut(other) : null;
				list.Add(copy);
			}
			return list;
		}

		static JObject OtherAvatar(int id)
		{
			var owner = S.OwnerOfAvatar(id);
			return owner == null ? null : Store.Find(owner["avatars"], id);
		}

		/// <summary>
		/// Brings a new avatar into a family (the player's or another's) as the spouse of its member.
		/// </summary>
		public static JObject JoinFamily(JObject newcomer, JObject partner)
		{
			var avatar = (JObject)newcomer.DeepClone();
			foreach (string key in new[] { "hashCode", "forAvatarId", "relationship", "rankLevel", "expiresAt", "user" }) avatar.Remove(key);
			avatar["spouseId"] = partner["id"];
			avatar["isHead"] = false;
			avatar["fatherId"] = null;
			avatar["motherId"] = null;
			avatar["marriageActivity"] = false;
			if ((string)avatar["origin"] == "Local") avatar["origin"] = "Foreign";
			partner["spouseId"] = avatar["id"];
			partner["marriageActivity"] = false;
			((JArray)partner.Parent).Add(avatar);
			return avatar;
		}

		static JObject NewChild(JObject mother, JObject father)
		{
			var babies = S.Templates["npcs"].Where(t => (string)t["relationship"] == "newComer").ToList();
			var template = babies[S.NewId() % babies.Count];
			var child = S.FromTemplate(template);
			foreach (string key in new[] { "relationship", "rankLevel", "hashCode", "forAvatarId", "expiresAt" }) child.Remove(key);
			child["birthday"] = Store.Now;
			child["origin"] = "Local";
			child["motherId"] = mother == null ? null : mother["id"];
			child["fatherId"] = father == null ? null : father["id"];
			child["familyId"] = 1;
			child["marriageActivity"] = false;
			S.List("avatars").Add(child);
			return child;
		}

		static JObject Npc(JToken template, int forAvatarId, string prefix)
		{
			var npc = S.FromTemplate(template);
			npc["hashCode"] = prefix + npc["id"];
			npc["forAvatarId"] = forAvatarId;
			npc["expiresAt"] = Store.After(86400);
			return npc;
		}

		static IEnumerable<JToken> AdultNpcs(string gender)
		{
			return S.Templates["npcs"].Where(t => (string)t["gender"] == gender && (string)t["relationship"] != "newComer");
		}

		static string Opposite(JObject avatar)
		{
			return (string)avatar["gender"] == "Male" ? "Female" : "Male";
		}

		static int Age(JObject avatar)
		{
			if (avatar["fixedAge"] != null && avatar["fixedAge"].Type != JTokenType.Null) return (int)avatar["fixedAge"];
			return (int)((DateTimeOffset.Now - Store.Time(avatar["birthday"]).Value).TotalSeconds / S.GameYear);
		}

		static int RetirePoint(JObject avatar)
		{
			var ability = avatar["ability"];
			return ((int)ability["vitality"] + (int)ability["intelligence"] + (int)ability["charm"] + (int)ability["personality"]) / 10;
		}

		// As EventProposeSuccess.InitializeNpc (AvatarModel.GetRankPointCaseMarriage): an NPC married brings its rank's
		// avatar modifier, at most twice the player's.
		static int MarriagePoint(JToken npc)
		{
			int partner = (int)S.MstRow("mstRank", (int)npc["rankLevel"])["avatarModifier"];
			return Math.Min(partner, 2 * (int)S.MstRow("mstRank", (int)S.Status["mstRankId"])["avatarModifier"]);
		}

		/// <summary>
		/// Avatars of the other players that are single and of the asked gender.
		/// </summary>
		static List<JObject> Singles(int? gender, Func<JObject, bool> also = null)
		{
			var list = new List<JObject>();
			foreach (JObject other in S.Others)
			{
				foreach (JObject avatar in other["avatars"])
				{
					if ((bool)avatar["retired"] || avatar["spouseId"].Type != JTokenType.Null) continue;
					if (gender != null && (string)avatar["gender"] != (gender == 0 ? "Male" : "Female")) continue;
					if (Age(avatar) < 18) continue;
					if (also != null && !also(avatar)) continue;
					list.Add(avatar);
				}
			}
			return list;
		}

		static JObject Record(JObject avatar, JObject owner)
		{
			return new JObject
			{
				["avatarId"] = avatar["id"],
				["isHead"] = avatar["isHead"],
				["headGeneration"] = (bool)avatar["isHead"] ? 1 : 0,
				["male"] = (string)avatar["gender"] == "Male",
				["avatarName"] = avatar["name"],
				["playerName"] = owner["user"]["nickname"],
			};
		}

		/// <summary>
		/// The family tree of a player: couples of blood relatives with their spouses and children.
		/// </summary>
		static JArray Couples(JObject owner, IEnumerable<JObject> members)
		{
			var avatars = owner["avatars"].Cast<JObject>().ToList();
			var list = new JArray();
			foreach (var avatar in members)
			{
				var spouse = avatar["spouseId"].Type == JTokenType.Null ? null : avatars.FirstOrDefault(a => (int)a["id"] == (int)avatar["spouseId"]);
				var children = avatars.Where(a => JToken.DeepEquals(a["fatherId"], avatar["id"]) || JToken.DeepEquals(a["motherId"], avatar["id"]));
				list.Add(new JObject
				{
					["bloodRelative"] = Record(avatar, owner),
					["spouse"] = spouse == null ? null : Record(spouse, owner),
					["isAdopted"] = (string)avatar["origin"] == "Adopted",
					["children"] = Couples(owner, children),
				});
			}
			return list;
		}

		static JObject Student(string key, int avatarId)
		{
			return Store.FindBy(S.Player[key], "avatarId", avatarId);
		}

		public static void Register()
		{
			//======================================================================
			// Avatars
			//======================================================================
			Server.Add("GET", "/api/avatars", r => S.List("avatars"));
			Server.Add("GET", "/api/avatars/proposals", r => Proposals());
			Server.Add("GET", "/api/avatars/unique_traits", r => {
				var traits = S.List("avatars").SelectMany(a => a["trait"].Take(7).Select(t => (int)t)).Distinct();
				var colors = S.List("avatars").SelectMany(a => a["trait"].Skip(7).Select(t => (int)t)).Distinct();
				return new JObject { ["mstAvatarTraitIds"] = new JArray(traits), ["mstAvatarTraitColorIds"] = new JArray(colors) };
			});
			Server.Add("GET", "/api/avatars/family_tree", r => {
				var owner = S.OwnerOfUser(r.Int("user_id", S.UserId)) ?? S.Player;
				var avatars = owner["avatars"].Cast<JObject>().ToList();
				// The roots are the family's own line: no parent in the family and not married in.
				var roots = avatars.Where(a => (string)a["origin"] != "Foreign" && (string)a["origin"] != "Npc"
					&& !avatars.Any(p => JToken.DeepEquals(p["id"], a["fatherId"]) || JToken.DeepEquals(p["id"], a["motherId"])));
				return new JObject { ["children"] = Couples(owner, roots) };
			});
			Server.Add("GET", "/api/avatars/search", r => {
				int min = r.Int("age_min", 0), max = r.Int("age_max", 999);
				bool active = r.Bool("marriage_activity");
				return S.AvatarsOut(Singles(r.IntOrNull("gender"), a => Age(a) >= min && Age(a) <= max && (!active || (bool)a["marriageActivity"])));
			});
			Server.Add("GET", "/api/avatars/search/suggest", r => S.AvatarsOut(Singles(r.IntOrNull("gender"))));
			Server.Add("GET", "/api/avatars/search/clarified_singles", r => {
				var singles = Singles(r.IntOrNull("gender"), a => (bool)a["clarified"]);
				return new JObject { ["page"] = new JObject { ["total"] = 1 }, ["avatars"] = S.AvatarsOut(singles) };
			});
			Server.Add("GET", "/api/avatars/unbestoweds", r => S.List("unbestoweds"));
			Server.Add("DELETE", "/api/avatars/unbestoweds/{id}", r => {
				// As DonationSelectView.RarityPointCalculation: each costume given brings rank points by its rarity.
				int[] rarityPoints = { 0, 3, 5, 10, 15, 6, 10, 20, 30, 40 };
				foreach (string id in r.All("costume_ids[]"))
				{
					var costume = Store.Find(S.Player["costumes"], int.Parse(id));
					if (costume == null) continue;
					S.RankPoint(rarityPoints[(int)S.MstRow("mstCostume", (int)costume["mstCostumeId"])["rarity"]]);
					costume.Remove();
				}
				var unbestowed = Store.Find(S.Player["unbestoweds"], r.Id);
				if (unbestowed != null) unbestowed.Remove();
				return null;
			});
			// Candidates are kept until one is taken, so the chosen hash code names the avatar.
			Server.Add("GET", "/api/avatars/adoptables/candidates", r => {
				S.Player["adoptCandidates"] = new JArray(S.Templates["npcs"].Where(t => (string)t["relationship"] == "newComer").Select(t => Npc(t, 0, "adopt")));
				return S.Player["adoptCandidates"];
			});
			Func<Req, bool, object> adopt = (r, crystal) => {
				var candidate = Store.FindBy(S.Player["adoptCandidates"], "hashCode", r.Get("id"));
				if (candidate == null) return Server.Conflict("The child has gone.");
				// Adopting before the interval has passed costs what skipping the rest of it costs.
				if (crystal)
				{
					double wait = Store.Remaining(S.User["timer"]["lastAdoptedAt"]) + (int)S.Env["adoptionInterval"];
					S.Crystal(-Store.ReduceTime(wait));
				}
				var child = (JObject)candidate.DeepClone();
				foreach (string key in new[] { "relationship", "rankLevel", "hashCode", "forAvatarId", "expiresAt" }) child.Remove(key);
				child["origin"] = "Adopted";
				child["familyId"] = 1;
				S.List("avatars").Add(child);
				candidate.Remove();
				S.User["timer"]["lastAdoptedAt"] = Store.Now;
				return child;
			};
			Server.Add("POST", "/api/avatars/adoptables", r => adopt(r, false));
			Server.Add("POST", "/api/avatars/adoptables/force_create", r => adopt(r, true));
			Server.Add("GET", "/api/avatars/inheritables/candidates", r => {
				S.Player["inheritCandidates"] = new JArray(AdultNpcs("Male").Concat(AdultNpcs("Female")).Select(t => Npc(t, 0, "inherit")));
				return S.Player["inheritCandidates"];
			});
			Server.Add("POST", "/api/avatars/inheritables", r => {
				var candidate = Store.FindBy(S.Player["inheritCandidates"], "hashCode", r.Get("id"));
				if (candidate == null) return Server.Conflict("The heir has gone.");
				var heir = (JObject)candidate.DeepClone();
				foreach (string key in new[] { "relationship", "rankLevel", "hashCode", "forAvatarId", "expiresAt" }) heir.Remove(key);
				heir["origin"] = "Adopted";
				heir["familyId"] = 1;
				// The heir joins the family here; PUT inherit then makes it head and retires the old head.
				heir["isHead"] = false;
				S.List("avatars").Add(heir);
				candidate.Remove();
				return heir;
			});
			Server.Add("GET", "/api/avatars/{id}", r => {
				var avatar = OtherAvatar(r.Id);
				return avatar == null ? Reply.Error(404, "no such avatar") : S.AvatarOut(avatar);
			});
			Server.Add("PATCH", "/api/avatars/{id}", r => {
				Store.Must(S.Avatar(r.Id), "avatar")["name"] = r.Get("name");
				return null;
			});
			Server.Add("PATCH", "/api/avatars/{id}/clarify", r => {
				Store.Must(S.Avatar(r.Id), "avatar")["clarified"] = true;
				S.Crystal(-(int)S.Mst["mstConfig"]["prices"]["avatarClarify"]);
				return null;
			});
			Server.Add("PATCH", "/api/avatars/{id}/marriage_activation", r => {
				Store.Must(S.Avatar(r.Id), "avatar")["marriageActivity"] = !r.Bool("deactivation");
				return null;
			});
			Server.Add("PATCH", "/api/avatars/{id}/retire", r => {
				var avatar = Store.Must(S.Avatar(r.Id), "avatar");
				avatar["retired"] = true;
				int point = RetirePoint(avatar);
				S.RankPoint(point);
				return new JObject { ["increaseRankPoint"] = point };
			});
			Server.Add("PUT", "/api/avatars/{id}/inherit", r => {
				int point = 0;
				foreach (JObject avatar in S.List("avatars"))
				{
					if (!(bool)avatar["isHead"] || (int)avatar["id"] == r.Id) continue;
					avatar["isHead"] = false;
					avatar["retired"] = true;
					point += RetirePoint(avatar);
				}
				Store.Must(S.Avatar(r.Id), "avatar")["isHead"] = true;
				S.RankPoint(point);
				return new JObject { ["increaseRankPoint"] = point };
			});
			Server.Add("PATCH", "/api/avatars/{id}/traits/manipulate", r => {
				var avatar = Store.Must(S.Avatar(r.Id), "avatar");
				var before = avatar["trait"].Select(t => (int)t).ToList();
				var after = r.All("trait[]").Select(int.Parse).ToList();
				int changes = Enumerable.Range(0, Math.Min(before.Count, after.Count)).Count(i => i != 8 && i != 9 && before[i] != after[i]);
				if (after.Count > 9 && after[8] == after[9] && (before[8] != after[8] || before[9] != after[9])) changes++;
				else if (after.Count > 9) changes += (before[8] != after[8] ? 1 : 0) + (before[9] != after[9] ? 1 : 0);
				avatar["trait"] = new JArray(after);
				S.Crystal(-changes * (int)S.Mst["mstConfig"]["prices"]["manipulateTrait"]);
				return null;
			});
			Server.Add("PATCH", "/api/avatars/{id}/power_up", r => {
				var avatar = Store.Must(S.Avatar(r.Id), "avatar");
				var item = S.MstRow("mstItem", r.Int("mst_item_id"));
				if (item == null || (int)S.Item((int)item["id"])["amount"] <= 0) return Server.Conflict("You have no such item.");
				S.AddItem((int)item["id"], -1);
				int power = (int)item["power"];
				string category = (string)item["category"];
				foreach (var stat in new[] { "vitality", "intelligence", "charm", "personality" })
				{
					if (category.StartsWith(stat, StringComparison.OrdinalIgnoreCase)) avatar["ability"][stat] = (int)avatar["ability"][stat] + power;
				}
				foreach (var skill in new[] { "farming", "fishing", "hunting", "mining", "smithing", "cooking", "tailoring" })
				{
					if (category.StartsWith(skill, StringComparison.OrdinalIgnoreCase)) avatar["skill"][skill + "Point"] = (int)avatar["skill"][skill + "Point"] + power;
				}
				return new JObject { ["upperValue"] = power };
			});
			// A child for crystals: each child of the mother costs 10 more than the one before.
			Server.Add("GET", "/api/avatars/{id}/children", r => new JObject {
				["nextCrystal"] = 10 * (1 + S.List("avatars").Count(a => JToken.DeepEquals(a["motherId"], r.Id) || JToken.DeepEquals(a["fatherId"], r.Id))) });
			Server.Add("POST", "/api/avatars/{id}/children", r => {
				var parent = Store.Must(S.Avatar(r.Id), "avatar");
				var spouse = parent["spouseId"].Type == JTokenType.Null ? null : S.Avatar((int)parent["spouseId"]);
				bool female = (string)parent["gender"] == "Female";
				S.Crystal(-r.Int("crystal"));
				return NewChild(female ? parent : spouse, female ? spouse : parent);
			});

			//======================================================================
			// Proposals
			//======================================================================
			Server.Add("POST", "/api/avatars/{id}/sent_proposal", r => {
				var from = Store.Must(S.Avatar(r.Id), "avatar");
				var to = OtherAvatar(r.Int("to_avatar_id"));
				if (from == null || to == null) return Server.Conflict("The avatar cannot be proposed to.");
				var proposal = new JObject
				{
					["id"] = S.NewId(),
					["approach"] = r.Get("approach") == "arranged" ? "Arranged" : "Direct",
					["fromAvatarId"] = r.Id,
					["toAvatarId"] = to["id"],
					["compatibility"] = 50,
					["fromRewardRankPoint"] = 0,
					["toRewardRankPoint"] = 0,
					["state"] = "Pending",
					["invalidateAt"] = Store.After(86400),
					["isRealFriend"] = false,
					["isGameFriend"] = S.List("friends").Any(f => JToken.DeepEquals(f["toUserId"], S.OwnerOfAvatar((int)to["id"])["user"]["id"])),
					["mstProposalRejectMessageId"] = null,
				};
				S.List("proposals").Add(proposal);
				S.Achieve(r.Get("approach") == "arranged" ? "ArrangeMarriage" : "SendProposal");
				return Proposals().First(p => JToken.DeepEquals(p["id"], proposal["id"]));
			});
			Func<Req, JObject> sent = r => S.List("proposals").Cast<JObject>().FirstOrDefault(p => (int)p["fromAvatarId"] == r.Id);
			Server.Add("DELETE", "/api/avatars/{id}/sent_proposal/cancel", r => {
				var proposal = sent(r);
				if (proposal == null) return Server.Conflict("There is no proposal to cancel.");
				proposal.Remove();
				if (r.Bool("use_crystal")) S.Crystal(-(int)S.Mst["mstConfig"]["prices"]["proposalCancel"]);
				// As the church's and the neighbour's field's free cancel: 3 charm, floored at 1; a hesitation given up
				// costs none.
				else if ((string)proposal["state"] != "Hesitant")
				{
					var ability = S.Avatar(r.Id)["ability"];
					ability["charm"] = Math.Max((int)ability["charm"] - 3, 1);
				}
				return null;
			});
			Server.Add("DELETE", "/api/avatars/{id}/sent_proposal/cheer_up", r => {
				var proposal = sent(r);
				if (proposal != null) proposal.Remove();
				// ChurchView adds the rank points answered (the experience answered is none).
				int point = proposal == null ? 0 : (int)proposal["fromRewardRankPoint"];
				S.RankPoint(point);
				return new JObject { ["exp"] = 0, ["rankPoint"] = point };
			});
			Server.Add("DELETE", "/api/avatars/{id}/sent_proposal/wedded", r => {
				var proposal = sent(r);
				if (proposal != null) proposal.Remove();
				return null;
			});
			Server.Add("PATCH", "/api/avatars/{id}/sent_proposal/retry", r => {
				var proposal = sent(r);
				if (proposal == null) return Server.Conflict("There is no proposal to retry.");
				int compatibility = (int)proposal["compatibility"];
				// The dear ring wins the hesitating partner over; the plain one only where they get on, as an offer is taken
				// (MarriageOfferView: a negative compatibility stays hesitant). Refused, it is Rejected (ChurchView.RetryFailed).
				if (!r.Bool("use_crystal") && compatibility < 0)
				{
					proposal["state"] = "Rejected";
					return new JObject { ["result"] = false };
				}
				if (r.Bool("use_crystal"))
				{
					// As CrystalCalculator.ProposalRetry: the worse the compatibility, the dearer.
					S.Crystal(-(compatibility < -40 ? 30 : compatibility < -30 ? 20 : compatibility < -20 ? 15 : compatibility < -10 ? 10 : compatibility < 0 ? 5 : 0));
				}
				// Won, the partner marries into the family (ChurchView.RetrySuccess plays EventProposeSuccess's wedding).
				var to = OtherAvatar((int)proposal["toAvatarId"]);
				if (to != null)
				{
					to.Remove();
					JoinFamily(to, S.Avatar(r.Id));
				}
				proposal.Remove();
				return new JObject { ["result"] = true };
			});
			Server.Add("PATCH", "/api/avatars/{id}/received_proposals/accept", r => {
				var proposal = S.List("proposals").Cast<JObject>().FirstOrDefault(p => (int)p["toAvatarId"] == r.Id && (int)p["fromAvatarId"] == r.Int("from_avatar_id"));
				var to = Store.Must(S.Avatar(r.Id), "avatar");
				if (proposal == null || to == null) return Server.Conflict("The proposal is no longer there.");
				if (to["spouseId"].Type != JTokenType.Null) return Server.Conflict("The avatar is already married.");
				var from = OtherAvatar((int)proposal["fromAvatarId"]);
				var answer = Proposals().First(p => JToken.DeepEquals(p["id"], proposal["id"]));
				// The member marries into the proposer's family (EventMarry, AvatarManager.MarryInto) and leaves this one.
				to.Remove();
				if (from != null) JoinFamily(to, from);
				proposal.Remove();
				answer["state"] = "Accepted";
				answer["toRewardRankPoint"] = 10;
				S.RankPoint(10);
				return answer;
			});
			Server.Add("PATCH", "/api/avatars/{id}/received_proposals/reject", r => {
				var from = r.All("from_avatar_ids[]").Select(int.Parse).ToList();
				if (r.Get("from_avatar_id") != null) from.Add(r.Int("from_avatar_id"));
				foreach (var proposal in S.List("proposals").Cast<JObject>().Where(p => (int)p["toAvatarId"] == r.Id && from.Contains((int)p["fromAvatarId"])).ToList())
				{
					proposal.Remove();
				}
				return new JObject { ["exp"] = 0, ["rankPoint"] = 0 };
			});
			Server.Add("DELETE", "/api/avatars/{id}/received_proposals/wedded", r => {
				foreach (var proposal in S.List("proposals").Cast<JObject>().Where(p => (int)p["toAvatarId"] == r.Id).ToList()) proposal.Remove();
				return null;
			});

			//======================================================================
			// Fiancés (the butler's) and NPC spouses (bring a friend)
			//======================================================================
			Server.Add("GET", "/api/fiance", r => S.List("fiance"));
			Server.Add("PATCH", "/api/fiance/candidates", r => {
				var avatar = Store.Must(S.Avatar(r.Int("avatar_id")), "avatar");
				if (avatar == null) return Server.Conflict("No such avatar.");
				foreach (var old in S.List("fiance").Where(f => (int)f["forAvatarId"] == (int)avatar["id"]).ToList()) old.Remove();
				var candidates = new JArray(AdultNpcs(Opposite(avatar)).Select(t => Npc(t, (int)avatar["id"], "fiance")));
				foreach (var candidate in candidates) S.List("fiance").Add(candidate);
				S.Crystal(-(int)S.Mst["mstConfig"]["prices"]["fianceCandidates"]);
				return candidates;
			});
			Server.Add("POST", "/api/fiance/propose", r => {
				var fiance = (JObject)Store.FindBy(S.Player["fiance"], "hashCode", r.Get("hash_code"));
				var avatar = Store.Must(S.Avatar(r.Int("avatar_id")), "avatar");
				if (fiance == null || avatar == null) return Server.Conflict("The fiancé has gone.");
				if (avatar["spouseId"].Type != JTokenType.Null) return Server.Conflict("The avatar is already married.");
				foreach (var old in S.List("fiance").Where(f => (int)f["forAvatarId"] == (int)avatar["id"]).ToList()) old.Remove();
				JoinFamily(fiance, avatar);
				S.RankPoint(MarriagePoint(fiance));
				return fiance;
			});
			Server.Add("DELETE", "/api/fiance/pass", r => {
				foreach (var old in S.List("fiance").Where(f => (int)f["forAvatarId"] == r.Int("avatar_id")).ToList()) old.Remove();
				return null;
			});
			Server.Add("GET", "/api/avatars/npc_spouse/candidates", r => S.List("npcSpouses"));
			Server.Add("DELETE", "/api/avatars/npc_spouse/pass", r => {
				foreach (var old in S.List("npcSpouses").Where(f => (int)f["forAvatarId"] == r.Int("avatar_id")).ToList()) old.Remove();
				return null;
			});
			Func<Req, string, object> proposeNpc = (r, ring) => {
				var npc = Store.FindBy(S.Player["npcSpouses"], "hashCode", r.Args["hash"]);
				if (npc == null) return Server.Conflict("The candidate has gone.");
				var avatar = S.Avatar((int)npc["forAvatarId"]);
				if (avatar == null || avatar["spouseId"].Type != JTokenType.Null) return Server.Conflict("The avatar cannot marry now.");
				if (ring != null)
				{
					var mstRing = S.Mst["mstItem"].FirstOrDefault(i => (string)i["category"] == ring);
					if (mstRing == null || (int)S.Item((int)mstRing["id"])["amount"] <= 0) return Server.Conflict("You have no ring.");
					S.AddItem((int)mstRing["id"], -1);
				}
				foreach (var old in S.List("npcSpouses").Where(f => (int)f["forAvatarId"] == (int)avatar["id"]).ToList()) old.Remove();
				JoinFamily(npc, avatar);
				S.RankPoint(MarriagePoint(npc));
				return npc;
			};
			Server.Add("POST", "/api/avatars/npc_spouse/{hash}/propose", r => {
				var npc = Store.FindBy(S.Player["npcSpouses"], "hashCode", r.Args["hash"]);
				var answer = proposeNpc(r, null);
				if (npc != null && r.Bool("use_crystal") && !(answer is Reply))
				{
					// As CrystalCalculator.ProposalNpc prices each relationship.
					var prices = new Dictionary<string, int> { ["dreamboat"] = 150, ["weirdo"] = 100, ["attractive"] = 100, ["pleasing"] = 30, ["unsavory"] = 10, ["newComer"] = 100 };
					S.Crystal(-prices[(string)npc["relationship"]]);
				}
				return answer;
			});
			Server.Add("POST", "/api/avatars/npc_spouse/{hash}/propose_with_item", r => {
				var npc = Store.FindBy(S.Player["npcSpouses"], "hashCode", r.Args["hash"]);
				string relationship = npc == null ? "dreamboat" : (string)npc["relationship"];
				return proposeNpc(r, char.ToUpper(relationship[0]) + relationship.Substring(1) + "Ring");
			});
			Server.Add("GET", "/api/proposal_block_users", r => new JObject {
				["page"] = new JObject { ["total"] = 1 },
				["user"] = new JArray(S.List("blocks").Select(b => new JObject {
					["id"] = b["id"], ["category"] = "Game", ["fromUserId"] = S.UserId, ["toUserId"] = b["userId"],
					["toUser"] = S.OwnerOfUser((int)b["userId"]) == null ? null : S.PlayerOf(S.OwnerOfUser((int)b["userId"])) })),
			});
			Server.Add("POST", "/api/proposal_block_users", r => {
				S.List("blocks").Add(new JObject { ["id"] = S.NewId(), ["userId"] = r.Int("user_id") });
				return null;
			});
			Server.Add("DELETE", "/api/proposal_block_users", r => {
				foreach (var block in Store.FindAll(S.Player["blocks"], "userId", r.Int("user_id"))) block.Remove();
				return null;
			});

			//======================================================================
			// Nursery and tutor
			//======================================================================
			Server.Add("GET", "/api/nursery", r => S.List("nurseryStudents"));
			Server.Add("PATCH", "/api/nursery/play", r => {
				var nursery = S.FacilityOf("Nursery");
				var student = new JObject
				{
					["id"] = S.NewId(),
					["facilityId"] = nursery == null ? null : nursery["id"],
					["avatarId"] = r.Int("avatar_id"),
					["praiseCount"] = 0,
					["state"] = "Pleasure",
					["startAt"] = Store.Now,
					["returnAt"] = Store.After(3600),
					["pleasureRecoverAt"] = null,
					["increasedStatus"] = "None",
				};
				S.List("nurseryStudents").Add(student);
				return student;
			});
			Server.Add("PATCH", "/api/nursery/praise", r => {
				var student = Student("nurseryStudents", r.Int("avatar_id"));
				if (student == null) return Server.Conflict("The child is not in the nursery.");
				string[] raised = { "ExpPoint", "Intelligence", "Vitality", "Charm" };
				string status = raised[(int)student["praiseCount"] % raised.Length];
				student["praiseCount"] = (int)student["praiseCount"] + 1;
				student["increasedStatus"] = status;
				var avatar = Store.Must(S.Avatar(r.Int("avatar_id")), "avatar");
				if (status == "ExpPoint") S.Exp(1);
				else avatar["ability"][status.ToLowerInvariant()] = (int)avatar["ability"][status.ToLowerInvariant()] + 1;
				return student;
			});
			Server.Add("PATCH", "/api/nursery/force_return", r => {
				var student = Student("nurseryStudents", r.Int("avatar_id"));
				if (student == null) return Server.Conflict("The child is not in the nursery.");
				if (!r.Bool("without_crystal")) S.Crystal(-Store.ReduceTime(Store.Remaining(student["returnAt"])));
				student["returnAt"] = Store.Now;
				student.Remove();
				int praised = (int)student["praiseCount"];
				var report = new JObject
				{
					["id"] = S.NewId(), ["nurseryFacilityStudentId"] = student["id"], ["avatarId"] = student["avatarId"],
					["intelligence"] = 1, ["vitality"] = 1, ["charm"] = 1, ["expPoint"] = 1, ["behavior"] = 0,
					["bonusIntelligence"] = praised / 4, ["bonusVitality"] = praised / 4, ["bonusCharm"] = praised / 4, ["bonusExpPoint"] = praised / 4,
					["rankPointFromIntelligence"] = 1, ["rankPointFromVitality"] = 1, ["rankPointFromCharm"] = 1, ["praiseCount"] = praised,
				};
				S.List("nurseryReports").Add(report);
				return new JObject { ["nurseryFacilityStudent"] = student, ["nurseryReport"] = report };
			});
			Server.Add("PATCH", "/api/nursery/reports/receive", r => {
				foreach (string id in r.All("nursery_facility_student_ids[]"))
				{
					var report = Store.FindBy(S.Player["nurseryReports"], "nurseryFacilityStudentId", int.Parse(id));
					if (report == null) continue;
					var avatar = S.Avatar((int)report["avatarId"]);
					if (avatar != null)
					{
						foreach (var stat in new[] { "intelligence", "vitality", "charm" })
						{
							string bonus = "bonus" + char.ToUpper(stat[0]) + stat.Substring(1);
							avatar["ability"][stat] = (int)avatar["ability"][stat] + (int)report[stat] + (int)report[bonus];
						}
					}
					S.Exp((int)report["expPoint"] + (int)report["bonusExpPoint"]);
					S.RankPoint((int)report["rankPointFromIntelligence"] + (int)report["rankPointFromVitality"] + (int)report["rankPointFromCharm"]);
					report.Remove();
				}
				return null;
			});
			Server.Add("GET", "/api/tutor", r => new JObject {
				["freeFlg"] = S.Player["tutorFree"],
				["tutor"] = S.Player["tutor"],
				["nurseryReports"] = S.List("nurseryReports"),
			});
			Server.Add("POST", "/api/tutor", r => {
				int hour = r.Int("hour");
				var prices = S.Mst["mstConfig"]["tutorPrices"];
				if ((bool)S.Player["tutorFree"]) S.Player["tutorFree"] = false;
				else S.Crystal(-(hour <= (int)prices["lowerHour"] ? (int)prices["lowerPrice"] : hour <= (int)prices["middleHour"] ? (int)prices["middlePrice"] : (int)prices["highPrice"]));
				var tutor = new JObject
				{
					["id"] = S.NewId(),
					["category"] = r.Int("category"),
					["createdAt"] = Store.Now,
					["completeAt"] = Store.After(hour * 3600),
				};
				S.Player["tutor"] = tutor;
				return tutor;
			});
			Server.Add("PATCH", "/api/tutor/leave", r => {
				S.Player["tutor"] = null;
				return new JArray();
			});

			//======================================================================
			// School
			//======================================================================
			Server.Add("GET", "/api/school", r => {
				var students = (JArray)S.List("schoolStudents").DeepClone();
				// Students whose course has ended graduate now: their skill points are added once.
				foreach (var student in S.List("schoolStudents").Where(s => Store.Passed(s["returnAt"])).ToList()) Graduate((JObject)student);
				return students;
			});
			Func<Req, bool, object> attend = (r, crystal) => {
				var curriculum = S.MstRow("mstSkillCurriculum", r.Int("mst_skill_curriculum_id"));
				var school = S.FacilityOf("School");
				if (curriculum == null) return Server.Conflict("No such course.");
				if (crystal) S.Crystal(-(int)curriculum["requiredCrystal"]);
				else S.Money(-(int)curriculum["requiredMoney"]);
				var student = new JObject
				{
					["id"] = S.NewId(),
					["facilityId"] = school == null ? null : school["id"],
					["avatarId"] = r.Int("avatar_id"),
					["startAt"] = Store.Now,
					["returnAt"] = Store.After((int)curriculum["requiredDuration"]),
					["mstSkillCurriculumId"] = curriculum["id"],
				};
				S.List("schoolStudents").Add(student);
				return student;
			};
			Server.Add("POST", "/api/school/attend", r => attend(r, false));
			Server.Add("POST", "/api/school/force_attend", r => attend(r, true));
			Server.Add("DELETE", "/api/school/graduate", r => {
				var student = Student("schoolStudents", r.Int("avatar_id"));
				if (student != null) Graduate(student);
				return null;
			});
			Server.Add("DELETE", "/api/school/force_graduate", r => {
				var student = Student("schoolStudents", r.Int("avatar_id"));
				if (student == null) return Server.Conflict("The avatar is not at school.");
				S.Crystal(-Store.ReduceTime(Store.Remaining(student["returnAt"])));
				Graduate(student);
				return null;
			});
		}

		static void Graduate(JObject student)
		{
			var curriculum = S.MstRow("mstSkillCurriculum", (int)student["mstSkillCurriculumId"]);
			var avatar = S.Avatar((int)student["avatarId"]);
			if (avatar != null && curriculum != null)
			{
				string key = ((string)curriculum["skillType"]).ToLowerInvariant() + "Point";
				// The points the client's SchoolSelectView foresees (Skill.GainedSkillPoint): more for a cleverer avatar.
				int gained = (int)((1 + (int)avatar["ability"]["intelligence"] / 25.0) * (int)curriculum["gainedSkillPoint"]);
				avatar["skill"][key] = (int)avatar["skill"][key] + gained;
			}
			student.Remove();
		}
	}
}
