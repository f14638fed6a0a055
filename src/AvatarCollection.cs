/*
 * Holds a household's avatars in a List subclass and answers family, proposal, retirement and
 * work-order questions over them. The hiding Add and Remove key entries by their nullable id, so
 * each id appears only once when models go through those two methods. The search methods all
 * filter this list through predicates, and FindAll is hidden so that filtered results come back as
 * AvatarCollection. The static sort helpers reorder whatever list they are given in place, except
 * SortAvatarListToWork, which returns a new bucketed list.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

/// <summary>
/// Add, Remove and FindAll hide the List members rather than override them, so calls made through a
/// List&lt;AvatarModel&gt; reference, and AddRange, skip the id rule.
/// </summary>
public class AvatarCollection : List<AvatarModel> {
	#region constructor

	public AvatarCollection() : base() {}

	public AvatarCollection (IEnumerable<AvatarModel> models) : base(models) {
	}

	#endregion

	#region property

	public AvatarModel FamilyHead {
		get {
			// Returns the first avatar with IsHead set, or null when none has it.
			return Find (m => m.IsHead);
		}
	}

	#endregion

	#region access

	/// <summary>
	/// サーバ通信時に、配列全ての情報を初期化するために使う
	/// </summary>
	public void Initialize (AvatarModel[] models) {
		// Replaces the whole contents. AddRange does not pass through the hiding Add, so duplicate
		// ids or nulls in models are kept.
		Clear ();
		AddRange (models);
	}

	/// <summary>
	/// すでに同じIDがある場合、削除し、追加する。
	/// </summary>
	/// <param name="model">AvatarModel</param>
	public new void Add(AvatarModel model) {
		// A null model is ignored rather than stored.
		if (model == null) {
			return ;
		}
		// Removing before appending means an update moves the avatar to the end of the list.
		Remove (model);
		base.Add (model);
	}

	public new void Remove(AvatarModel model) {
		if (model == null) {
			return ;
		}

		// When the model has an id, every entry with the same id goes, whatever the instance. An
		// id-less model is removed by equality, first match only.
		if (model.id != null) {
			RemoveAll (m => 
				m.id == model.id
			);
		} else {
			base.Remove (model);
		}

	}

    public new AvatarCollection FindAll(Predicate<AvatarModel> match) {
        return new AvatarCollection(base.FindAll(match));
    }
	#endregion

	#region search

	/// <summary>
	/// 引数のavatarIDのAvatarModelを見つける
	/// </summary>
	public AvatarModel FindByID(int avatarID) {
		// Entries with a null id never equal an int, so they are never found here.
		return Find (m =>
			m.id == avatarID
		);
	}

	/// <summary>
	/// 引数のアバター配偶者を見つける
	/// </summary>
	public AvatarModel FindSpouse(AvatarModel model) {
		if (model.spouseId == null) {
			return null;
		} else {
			return Find(m => m.id == model.spouseId );
		}
	}

	/// <summary>
	/// 引数のアバターのfather，母親を見つける
	/// </summary>
	public AvatarModel FindFather(AvatarModel model, bool adoptedIsChild = false) {
		if(model.fatherId == null) {
			return null;
		}

		// An adopted avatar has no father here unless adoptedIsChild is true. FindMother applies
		// the same rule.
		if(!adoptedIsChild && model.IsAdopted) {
			return null;
		}

		return Find(m => m.id == model.fatherId );
	}

	public AvatarModel FindMother(AvatarModel model, bool adoptedIsChild = false) {
		if(model.motherId == null) {
			return null;
		}

		if(!adoptedIsChild && model.IsAdopted) {
			return null;
		}

		return Find(m => m.id == model.motherId );
	}

	/// <summary>
	/// 子供を見つける
	/// still adopted children are not child !!
	/// </summary>
	public List<AvatarModel> FindChildren(AvatarModel model, bool containUnborn = false, bool adoptedIsChild = false) {
		return FindAll(m =>
			m.id != null
			&& (m.fatherId == model.id || m.motherId == model.id)
			&& (containUnborn || m.IsBorn)
			&& (adoptedIsChild || !m.IsAdopted)
		);
	}

	/// <summary>
	/// 兄弟姉妹を見つける
	/// </summary>
	public List<AvatarModel> FindSiblings(AvatarModel model, bool containUnborn = false, bool adoptedIsChild = false) {
		// An avatar counts as a sibling if it shares at least one non-null parent id and has a
		// different id. The last clause drops the pair when either side is adopted, unless
		// adoptedIsChild is set.
		return FindAll(m => 
			m.id != null				// nullじゃない
			&& (m.id != model.id 	// 本人だったらダメ
				&& ((m.fatherId  != null && m.fatherId  == model.fatherId )   // 同じ親であること
				 || (m.motherId  != null && m.motherId  == model.motherId )
			    ) )
			&& (containUnborn || m.IsBorn) // 誕生しているか？
			
			// 養子の場合は、当人が実子であるか養子でもfalse
			&& (adoptedIsChild || (!model.IsAdopted && !m.IsAdopted))
		);
	}

	/// <summary>
	/// 夫婦を見つける
	/// </summary>
	public List<AvatarCouple> FindCouples() {
		List<AvatarCouple> ret = new List<AvatarCouple>();

		// Each couple is found once, from the married male side. A husband whose spouseId points
		// to nobody in the list yields no couple.
		List<AvatarModel> husbands = FindAll(m => m.IsMale && m.IsMarried);
		
		foreach(AvatarModel husband in husbands) {
			AvatarModel wife = FindSpouse(husband);
			if(wife != null) {
				ret.Add(new AvatarCouple {
					husband = husband,
					wife = wife
				});
			} 
		}
		
		return ret;
	}

	/// <summary>
	/// 隠居できるアバターを見つける。
	/// </summary>
	public AvatarCollection FindCanRetire() {
		return FindAll(a => a.CanRetire);
	}

	/// <summary>
	/// 保留中の受信プロポーズの相手になっていないアバターを見つける
	/// </summary>
	public AvatarCollection FindNotHesitant(List<ProposalModel> received) {
		// Keeps the avatars that are not the target of any hesitant proposal in received.
		return FindAll(a =>
			!received.Exists(p => 
				p.Hesitant
				&& p.toAvatarId == a.id
			)
		);
	}

	#endregion


	#region sort

	public static List<AvatarModel> SortAvatarListToWork(List<AvatarModel> originList, MstFacility facility) {

		// Sorts the caller's list in place, by most available workload first, then by highest
		// intelligence. The buckets below keep that order within each group.
		originList.Sort((a, b) => {
			int diff = (b.AvailableWorkload() - a.AvailableWorkload());
			if (diff != 0) {
				return diff;
			}
			return (b.ability.intelligence - a.ability.intelligence);
		});

		List<AvatarModel> going = new List<AvatarModel> ();
		List<AvatarModel> enable = new List<AvatarModel> ();
		List<AvatarModel> sleeping = new List<AvatarModel> ();
		List<AvatarModel> boring = new List<AvatarModel> ();
		foreach (AvatarModel model in originList) {
			// A null id is looked up as 0.
			AvatarControl ctrl = AvatarManager.Instance.FindControlByID (model.id.GetValueOrDefault());
			// 寝てる可能性が最も高いので
			if (model.AvailableWorkload() <= 0) {
				sleeping.Add (model);
			} else if (ctrl != null && ctrl.Facility != null && ctrl.Facility.MstData.category == FacilityCategory.Field) {
				going.Add (model);
			} else if (model.isBored (facility)) { // まだ暇する
				boring.Add (model);
			} else {
				enable.Add (model);
			}
		}

		List<AvatarModel> ret = new List<AvatarModel> ();
		ret.AddRange (going);
		ret.AddRange (enable);
		ret.AddRange (sleeping);
		ret.AddRange (boring);

		return ret;
	}
    /// <summary>
    /// work.Exploreしてるアバターの並び替え。
    /// カテゴリ分の適正が高い方を上位へ。
    /// カテゴリ分の適正が同じなら、workload枠が少ない方を上位へ。
    /// workload枠が同じなら、intelligenceが低い方を上位へ。
    /// </summary>
    /// <param name="originList"></param>
    /// <param name="category"></param>
    public static void SortAvatarListToExplore(List<AvatarModel> originList, FacilityCategory category) {
        // With Mine, Mountain or Sea, the higher skill level for that category goes first. Any
        // other category leaves A1 at 0. Ties then put lower available workload first, then lower
        // intelligence. For example, with Mine, levels 3 and 3, workloads 2 and 1 give the
        // workload-1 avatar first.
        originList.Sort((a, b) =>
        {
            int A1 = 0;
            switch (category)
            {
                case FacilityCategory.Mine:
                    A1 = b.skill.MiningLevel - a.skill.MiningLevel;
                    break;
                case FacilityCategory.Mountain:
                    A1 = b.skill.HuntingLevel - a.skill.HuntingLevel;
                    break;
                case FacilityCategory.Sea:
                    A1 = b.skill.FishingLevel - a.skill.FishingLevel;
                    break;
            }

            if (A1 != 0) {
                return A1;
            }

            int A2 = a.AvailableWorkload() - b.AvailableWorkload();

            if (A2 != 0) {
                return A2;
            }

            int ret = a.ability.intelligence - b.ability.intelligence;
            return ret;
        });
    }

    public static void SortAvatarListToCostumeChange(List<AvatarModel> originList) {
		// Avatars in the default costume sort before those in other costumes. Each group is
		// ordered by ascending age.
		originList.Sort ((a, b) => {
			if (a.costume.MstCostume.IsDefaultCostume && b.costume.MstCostume.IsDefaultCostume) {
				return a.Age.CompareTo(b.Age);
			} else if(b.costume.MstCostume.IsDefaultCostume) {
				return 1; // aの方が後
			} else if(a.costume.MstCostume.IsDefaultCostume) {
				return -1; // bの方が後
			} else {
				return a.Age.CompareTo(b.Age);
			}
		});
	}

	public static void HeadToFirst(List<AvatarModel> avatarList) {
		// Moves the first head avatar to index 0 and keeps the others in their relative order.
		AvatarModel headAvatar = avatarList.Find(model => model.IsHead);
		if (headAvatar == null) {
			return;
		}
		avatarList.Remove (headAvatar);
		avatarList.Insert (0, headAvatar);
	}

	public static void SortBirthday(List<AvatarModel> avatarList, bool isUpper = true) {
		if (isUpper) {
			avatarList.Sort ((a, b) => 
				b.birthday.CompareTo(a.birthday)
			);
		} else {
			// The swapped parameter names make this first.CompareTo(second), so isUpper false
			// sorts birthdays ascending, while true sorts them descending.
			avatarList.Sort ((b, a) => 
				b.birthday.CompareTo(a.birthday)
			);
		}
	}
	#endregion

}

public class AvatarCouple {
	public AvatarModel husband;
	public AvatarModel wife;
	public int MaxAge { get {
			// The older of the two ages. Both members must be set.
			return Mathf.Max (husband.Age, wife.Age);
		}
	}
}
