/*
 * Base class of the server-backed models. A nullable id marks whether the record exists on the
 * server, and helpers build resource paths from it and serialize the model to indented JSON.
 * GameYear is a static value shared by every model.
 */
using UnityEngine;
using Newtonsoft.Json;

public abstract class BaseModel {
		
	/// <summary>
	/// Null until the server assigns one. IsNew checks it, and the instance EntryPoint reads
	/// id.Value, which throws when it is null.
	/// </summary>
	public int? id;
	
  protected BaseModel() {}

  protected static int gameYear = 600;
  public static int GameYear {
    get { return gameYear; }
    set { gameYear = value; }
  }

	public virtual string Serialize() {
		return JsonConvert.SerializeObject(this, Formatting.Indented);
	}
	
	public virtual string EntryPoint() {
		return "/";
	}
	
	public string EntryPoint(string resourcePath, string action) {
		return EntryPoint(resourcePath, this.id.Value, action);
	}
	
	public static string EntryPoint(string resourcePath, int resourceID) {
		return string.Format("{0}/{1}", resourcePath, resourceID);
	}
	
	/// <summary>
	/// For example, ("/api/balloons", 7, "shipping") gives "/api/balloons/7/shipping".
	/// </summary>
	public static string EntryPoint(string resourcePath, int resourceID, string action) {
		return string.Format("{0}/{1}/{2}", resourcePath, resourceID, action);
	}
	
	public virtual bool IsNew() {
		return this.id == null;
	}
	
	public class Error {}
	public class Result {
		public bool result;
	}
}
