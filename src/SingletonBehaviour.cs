using UnityEngine;

/// <summary>
/// Base of the managers that exist once. Instance is the live one: the first that woke, else one
/// found in the scene, else a new object named after the class. A second instance destroys its
/// object when it wakes, so a scene loaded again (Title with its GameController) keeps the one
/// already running. dontDestroyOnLoad, set on the object that starts the game, keeps it and its
/// children across scene loads; the managers of one scene go with that scene.
/// </summary>
public class SingletonBehaviour<T> : MonoBehaviour where T : SingletonBehaviour<T>
{
	//======================================================================
	// Field
	//======================================================================
	private static T instance;

	[SerializeField]
	private bool dontDestroyOnLoad = false;

	private bool singleAwaked = false;

	//======================================================================
	// Property
	//======================================================================
	public static T Instance
	{
		get
		{
			// A destroyed instance compares equal to null, so a manager of an unloaded scene is
			// replaced by the next scene's one.
			if (instance == null)
			{
				instance = Find();
			}
			if (instance == null)
			{
				GameObject go = new GameObject(typeof(T).Name);
				instance = go.AddComponent<T>();
			}
			return instance;
		}
	}

	/// <summary>
	/// True while an instance is alive. Unlike Instance it never creates one.
	/// </summary>
	public static bool Exist
	{
		get
		{
			if (instance == null)
			{
				instance = Find();
			}
			return instance != null;
		}
	}

	/// <summary>
	/// The instance in the scene: an active one, else the one that an object named after the class
	/// carries (a manager prefab instantiated as "Name(Clone)"), asked for by GetComponent.
	/// </summary>
	private static T Find()
	{
		T found = FindObjectOfType<T>();
		if (found != null) return found;

		string name = typeof(T).Name;
		GameObject go = GameObject.Find(name + "(Clone)");
		if (go == null) go = GameObject.Find(name);
		return (go != null) ? go.GetComponent<T>() : null;
	}

	//======================================================================
	// Unity Event Handler
	//======================================================================
	protected virtual void Awake()
	{
		if (instance == null)
		{
			instance = (T)this;
		}

		if (instance != this)
		{
			Destroy(gameObject);
			return;
		}

		if (!singleAwaked)
		{
			singleAwaked = true;
			if (dontDestroyOnLoad)
			{
				DontDestroyOnLoad(gameObject);
			}
			SingleAwake();
		}
	}

	/// <summary>
	/// Runs once, from Awake of the instance that is kept.
	/// </summary>
	public virtual void SingleAwake()
	{
	}
}
