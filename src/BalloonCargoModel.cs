/*
 * Models one cargo slot of a balloon and runs its server actions: packing, alchemy packing, asking
 * for help, redrawing and marking ready. Each action PATCHes a path built from the cargo id and
 * updates local fields before running the caller's callback. Conflict responses arrive as a JSON
 * string, which ParseConflict turns into a Conflict. Pack conflicts also overwrite helpType,
 * point, the packer name and packed through OnPackConflict. Reward and level figures come from the
 * MstProduct master row, which is looked up lazily by mstProductId and cached until Copy clears
 * it.
 */
using System;
using ZaldeTia;
using Newtonsoft.Json;

public class BalloonCargoModel : BaseModel {
	public enum HelpType {
		NoHelp     = 0,
		FriendHelp = 1,
		GlobalHelp = 2
	}

	/// <summary>
	/// Body of a conflict response, filled by Json.NET. The nullable fields stay null when the JSON
	/// leaves them out.
	/// </summary>
	public struct Conflict {
		public string conflictType;
		public string message;
		public HelpType? helpType;
		public string nickname;
		public int? point;

		/// <summary>
		/// Only a "common" conflict leaves the cargo's local state untouched in OnPackConflict.
		/// </summary>
		public bool IsCommon {
			get { return this.conflictType == "common"; }
		}
	}

	public int      balloonId;
	public int      mstProductId;
	public int      amount;
	public int      point;
	public bool     packed = false;
	public int?     packedUserId;
	public string   packedUserName;
	public HelpType helpType;
	public GameTime? enableAt;
	public GameTime? redrawAt;

	/// <summary>
	/// Lazily filled caches behind the MstProduct and MstItem properties.
	/// </summary>
	private MstProduct _mstProduct;
	private MstItem _mstItem;

	private static readonly string ApiPath = "/api/balloons/cargos";

	/// <summary>
	/// Replaces every server field and drops both master caches, so the next access looks up the
	/// product for the possibly new mstProductId.
	/// </summary>
	private void Copy(BalloonCargoModel model) {
		this.id              = model.id;
		this.balloonId       = model.balloonId;
		this.mstProductId    = model.mstProductId;
		this.amount          = model.amount;
		this.point           = model.point;
		this.packed          = model.packed;
		this.packedUserId    = model.packedUserId;
		this.packedUserName  = model.packedUserName;
		this.helpType        = model.helpType;
		this.enableAt        = model.enableAt;
		this.redrawAt        = model.redrawAt;

		this._mstProduct     = null;
		this._mstItem        = null;
	}

	/// <summary>
	/// Without help, the value is derived from the master row: balloonPoint 30 with amount 4 gives
	/// 120. With friend or global help, the server-sent point is returned as it is.
	/// </summary>
	public int RewardPoint {
		get {
			if (helpType == HelpType.NoHelp) {
				return this.MstProduct.balloonPoint * amount;
			}
			return this.point;
		}
	}

	public int RewardRankPoint {
		get { return this.MstProduct.balloonRankPoint * amount; }
	}

	public int RewardExp {
		get { return this.MstProduct.balloonExpPoint * amount; }
	}

	public int RewardMoney {
		get { return this.MstProduct.balloonMoney * amount; }
	}

	public int RequiredLevel {
		get { return this.MstProduct.balloonRequiredLevel; }
	}

	/// <summary>
	/// The getter appends the localized nickname suffix to the raw name. The setter, Copy and the
	/// conflict handlers store the name without it.
	/// </summary>
	public string PackedUserName {
		get { return this.packedUserName + Localization.Get("User.NickName"); }
		set { this.packedUserName = value; }
	}

	public bool IsPacked { get { return this.packed; } }

	public MstProduct MstProduct {
		get {
			if (this._mstProduct == null) {
				this._mstProduct = MstProduct.FindById(this.mstProductId);
			}
			return this._mstProduct;
		}
	}

	/// <summary>
	/// Also triggers the product lookup, because the item is found by the product's productId, not
	/// by mstProductId.
	/// </summary>
	public MstItem MstItem {
		get {
			if (this._mstItem == null) {
				this._mstItem = MstItem.FindByID(this.MstProduct.productId);
			}
			return this._mstItem;
		}
	}

	/// <summary>
	/// A null time means the cargo is enabled at once. Otherwise the time must be strictly in the
	/// past.
	/// </summary>
	public bool IsEnable {
		get { return this.enableAt == null || this.enableAt < GameTime.Now; }
	}

	private static Conflict ParseConflict(string str) {
		return JsonConvert.DeserializeObject<Conflict>(str);
	}

	/// <summary>
	/// Sends pool=true only when not packing at home. On success the cargo is marked packed before
	/// onSuccess receives the reward Point. On a conflict, OnPackConflict updates local state
	/// before onConflict runs.
	/// </summary>
	public void Pack(bool isHome, Action<BalloonModel.Point> onSuccess, Action<Conflict> onConflict) {
		var form = new UnityEngine.WWWForm();
		form.AddField("help_type", (int)this.helpType);
		form.AddField("balloon_id", this.balloonId);
		if (!isHome) {
			form.AddField("pool", "true");
		}

		Net.HTTP.PatchAndParse<BalloonModel.Point>(
			string.Format("{0}/{1}/pack", ApiPath, this.id.Value),
			form,
			delegate(BalloonModel.Point point) {
				packed = true;
				onSuccess(point);
			}, delegate(string str) {
				var conflict = ParseConflict(str);
				OnPackConflict(conflict);
				onConflict(conflict);
			});
	}

	/// <summary>
	/// Follows the same request and callback flow as Pack, but targets the alchemize_pack action.
	/// </summary>
	public void AlchemizePack(bool isHome, Action<BalloonModel.Point> onSuccess, Action<Conflict> onConflict) {
		var form = new UnityEngine.WWWForm();
		form.AddField("help_type", (int)this.helpType);
		form.AddField("balloon_id", this.balloonId);
		if (!isHome) {
			form.AddField("pool", "true");
		}

		Net.HTTP.PatchAndParse<BalloonModel.Point>(
			string.Format("{0}/{1}/alchemize_pack", ApiPath, this.id.Value),
			form,
			delegate(BalloonModel.Point point) {
				packed = true;
				onSuccess(point);
			}, delegate(string str) {
				var conflict = ParseConflict(str);
				OnPackConflict(conflict);
				onConflict(conflict);
			});
	}

	/// <summary>
	/// helpType changes locally only after the server accepts the request. Any conflict, whatever
	/// its type, marks the cargo packed and stores the conflict's nickname as the packer.
	/// </summary>
	public void Help(HelpType help, Action onSuccess, Action<Conflict> onConflict) {
		var form = new UnityEngine.WWWForm();
		form.AddField("help_type", (int)help);

		Net.HTTP.Patch(
			string.Format("{0}/{1}/help", ApiPath, this.id.Value),
			form,
			delegate(HTTP http) {
				this.helpType = help;
				onSuccess();
			}, delegate(string str) {
				var conflict = ParseConflict(str);
				this.packed = true;
				this.packedUserName = conflict.nickname;
				onConflict(conflict);
			});
	}

	/// <summary>
	/// On success, Copy replaces this cargo's fields with the server's cargo. On a conflict, only
	/// the message is passed on.
	/// </summary>
	public void Redraw(Action onSuccess, Action<string> onConflict) {
		Action<BalloonCargoModel> success = delegate(BalloonCargoModel model) {
			Copy(model);
			onSuccess();
		};
		Net.HTTP.PatchAndParse<BalloonCargoModel>(
			string.Format("{0}/{1}/redraw", ApiPath, this.id),
			null,
			success,
			delegate(string str) {
				var conflict = ParseConflict(str);
				onConflict(conflict.message);
			});
	}

	public void Ready(Action onSuccess, Action<string> onConflict) {
    // enableAt is set to now before the request is sent, and it stays set if the server answers
    // with a conflict.
    this.enableAt = GameTime.Now;
    Action<ZaldeTia.HTTP> success = delegate(ZaldeTia.HTTP http) {
			if (onSuccess != null) {
        onSuccess();
			}
		};
		Net.HTTP.PatchAndParse<ZaldeTia.HTTP>(
			string.Format("{0}/{1}/ready", ApiPath, this.id),
			null,
			success,
			delegate(string str) {
				var conflict = ParseConflict(str);
				onConflict(conflict.message);
			});
	}
 
	/// <summary>
	/// Non-common conflicts must carry helpType and point, because .Value throws on null. packed
	/// ends up true for any nickname other than string.Empty, including null.
	/// </summary>
	private void OnPackConflict(Conflict conflict) {
		if (conflict.IsCommon) {
			return;
		}

		this.helpType = conflict.helpType.Value;
		this.packedUserName = conflict.nickname;
		this.point = conflict.point.Value;

		this.packed = conflict.nickname != string.Empty;
	}
}
