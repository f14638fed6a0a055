/*
 * Generic per-type record store: each storage subclass gets one lazily created instance holding an
 * Entity, a versioned list of records indexed by id, which is loaded from and saved to a file
 * through ES2. The public static methods forward to that instance, and each read or write first
 * loads the file if nothing is in memory yet. Changes stay in memory until Save is called. On
 * load, records written under a different version are passed one by one to Migrate.
 */
using UnityEngine;
using System;
using System.IO;
using Newtonsoft.Json;
using System.Collections.Generic;
using ZaldeTia;

public class StorageRecord { public int id; }

// ST = Real type of inheriting class
//      (Needed to be a singleton inheriting only one base class)
// RT = Type of record
public class BaseStorage<ST, RT> where ST : BaseStorage<ST, RT>, new() where RT : StorageRecord, new()
{
	private const int RETRY_MAX = 3;
	private class Entity {
		public int version;
		public List<RT> records;
		/// <summary>
		/// Private, so Json.NET leaves it out of the file; MakeDictionary rebuilds it after
		/// loading.
		/// </summary>
		private Dictionary<int, StorageRecord> dictionary = new Dictionary<int, StorageRecord>();

		public Entity(int version) {
			this.version = version;
			this.records = new List<RT>();
		}

		public RT Find(int id) {
			if (dictionary.ContainsKey(id))
				return (RT)dictionary[id];
			return null;
		}

		public RT Create(int id) {
			var newRecord = new RT();
			newRecord.id = id;
			// Dictionary.Add throws on a duplicate id, so callers check Find first, as
			// _GetOrCreate does.
			dictionary.Add(id, (StorageRecord)newRecord);
			records.Add(newRecord);
			return newRecord;
		}
		
		public void Delete(int id)
		{
			if (dictionary.ContainsKey(id)) {
				RT r = (RT)dictionary[id];
				dictionary.Remove(id);
				records.Remove(r);
			}
		}
		
		public void MakeDictionary() {
			dictionary = new Dictionary<int, StorageRecord>();
			foreach (var record in records)
				dictionary.Add(record.id, (StorageRecord)record);
		}
	}

	private int retry = 0;
	private Entity entity;
	private static ST instance;
	/// <summary>
	/// A static field of a generic class exists once per closed type, so each subclass has its own
	/// instance.
	/// </summary>
	public static ST Instance {
		get {
			if (instance == null) {
				instance = new ST();
			}

			return instance;
		}
	}

	public static string StorageFile() {
		// For AvatarRecord this gives LocalStorage/AvatarRecords.dat.
		return string.Format("LocalStorage/{0}s.dat", typeof(RT).FullName);
	}
	
	private RT _GetOrCreate(int id) {
		if (entity == null) { _Load(); }

		var record = entity.Find(id);
		if (record == null) {
			record = entity.Create(id);
		}

		return record;
	}
	
	private void _Delete(int id) {
		if (entity == null) { _Load(); }
		
		entity.Delete(id);
	}
	
	private bool _Exist(int id) {
		if (entity == null) { _Load(); }

		return entity.Find(id) != null;
	}

	private void _Save() {
		// If nothing was loaded, nothing changed, so no file is written.
		if (entity == null) { return; }

		try {
			var json = JsonConvert.SerializeObject(entity);
			ES2.Save(AESEncryption.Encrypt(json), StorageFile());
			retry = 0;
		} catch {
			// Each failure retries by recursion. With RETRY_MAX at 3, the third failed attempt
			// resets the counter and throws.
			retry++;
			if (retry < RETRY_MAX) {
				_Save();
			} else {
				retry = 0;
				throw new Exception(StorageFile() + " : save failed");
			}
		}
	}

	private void _Load() {
		if (ES2.Exists(StorageFile())) {
			try {
				var json = ES2.Load<string>(StorageFile());
				entity = JsonConvert.DeserializeObject<Entity>(AESEncryption.Decrypt(json));
				// Rebuilds the id index, which is still empty after deserialization.
				entity.MakeDictionary();

				if (entity.version != GetVersion()) {
					_Migrate();
				}
				retry = 0;
			} catch (JsonReaderException e) {
				_Clear(true);
				throw new Exception(StorageFile() + " : " + e);
			} catch {
				retry++;
				if (retry < RETRY_MAX) {
					_Load();
				} else {
					retry = 0;
					_Clear(true);
					throw new Exception(StorageFile() + " : load failed");
				}
			}
		} else {
			// A missing file starts an empty store at the current version without touching the
			// disk.
			_Clear(false);
			retry = 0;
		}
	}

	private void _Clear(bool fully = false) {
		entity = new Entity(GetVersion());

		if (fully) {
			ES2.Delete(StorageFile());
		}
	}
	
	private void _Cleanup(int[] exclusion_ids) {
		if (entity == null) { _Load(); }

		// Walks backwards because _Delete removes items from this same list.
		for (var i = entity.records.Count - 1; i >= 0; i--) {
			var r = entity.records[i];
			if (!Array.Exists(exclusion_ids, (id) => id == r.id)) {
				_Delete(r.id);
			}
		}
	}

	/// <summary>
	/// Each record is passed the version it was written with. The entity is then stamped with the
	/// current version, so the next save writes that version.
	/// </summary>
	private void _Migrate() {
		foreach (var r in entity.records) {
			Migrate(entity.version, r);
		}

		entity.version = GetVersion();
	}

	public static RT GetOrCreate (int id) {
		var instance = BaseStorage<ST, RT>.Instance;
		return instance._GetOrCreate(id);
	}
	
	public static void Delete (int id) {
		var instance = BaseStorage<ST, RT>.Instance;
		instance._Delete(id);
	}

	public static void Save () {
		var instance = BaseStorage<ST, RT>.Instance;
		instance._Save();
	}

	public static void Load () {
		var instance = BaseStorage<ST, RT>.Instance;
		instance._Load();
	}

	public static void Clear (bool fully = false) {
		var instance = BaseStorage<ST, RT>.Instance;
		instance._Clear(fully);
	}
	
	public static void Cleanup (int[] exclusion_ids) {
		var instance = BaseStorage<ST, RT>.Instance;
		instance._Cleanup(exclusion_ids);
	}
	
	public static bool Exist (int id) {
		var instance = BaseStorage<ST, RT>.Instance;
		return instance._Exist(id);
	}
	
	public virtual int GetVersion() { return 1; }
	protected virtual void Migrate(int oldVersion, RT record) { }
}
