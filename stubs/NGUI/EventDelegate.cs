// Stand-in for NGUI's EventDelegate: a callback held in the lists of NGUI components (onClick, onChange,
// onSubmit, onFinished...), made either from a delegate or from a MonoBehaviour and a method name (the two
// fields a prefab keeps, as Assets/prefabs.json gives them).
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[System.Serializable]
public class EventDelegate
{
	public delegate void Callback();

	[SerializeField]
	MonoBehaviour mTarget;
	[SerializeField]
	string mMethodName;
	Callback mCachedCallback;

	public EventDelegate()
	{
	}

	public EventDelegate(Callback call)
	{
		mCachedCallback = call;
		if (call != null)
		{
			mTarget = call.Target as MonoBehaviour;
			mMethodName = call.Method.Name;
		}
	}

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		mTarget = target;
		mMethodName = methodName;
	}

	// A value passed to the named method, one for each of its parameters.
	[System.Serializable]
	public class Parameter
	{
		public string name;
		public System.Type expectedType = typeof(void);
		public object value;
	}

	MethodInfo mMethod;
	Parameter[] mParameters;

	public Parameter[] parameters
	{
		get
		{
			if (mParameters == null) Cache();
			return mParameters;
		}
	}

	// Finds the named method on the target (public or not, declared in its class or a base class) and
	// makes one parameter for each of its parameters.
	void Cache()
	{
		mParameters = new Parameter[0];
		if (mCachedCallback != null || mTarget == null || string.IsNullOrEmpty(mMethodName)) return;
		for (System.Type t = mTarget.GetType(); t != null && mMethod == null; t = t.BaseType)
		{
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (m.Name == mMethodName && !m.IsGenericMethodDefinition)
				{
					mMethod = m;
					break;
				}
			}
		}
		if (mMethod == null) return;
		ParameterInfo[] infos = mMethod.GetParameters();
		mParameters = new Parameter[infos.Length];
		for (int i = 0; i < infos.Length; ++i)
			mParameters[i] = new Parameter { name = infos[i].Name, expectedType = infos[i].ParameterType };
	}

	public bool Execute()
	{
		if (mCachedCallback != null)
		{
			mCachedCallback();
			return true;
		}
		// A named method of a destroyed target is not called.
		if (mTarget == null) return false;
		if (mParameters == null) Cache();
		if (mMethod == null)
		{
			if (!string.IsNullOrEmpty(mMethodName))
				Debug.LogError("EventDelegate: " + mTarget.GetType() + " has no method " + mMethodName);
			return false;
		}
		object[] args = null;
		if (mParameters.Length > 0)
		{
			args = new object[mParameters.Length];
			for (int i = 0; i < args.Length; ++i) args[i] = mParameters[i].value;
		}
		try
		{
			mMethod.Invoke(mTarget, args);
		}
		catch (TargetInvocationException e)
		{
			System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
		}
		return true;
	}

	bool Matches(Callback call)
	{
		if (call == null) return false;
		if (mCachedCallback != null) return mCachedCallback.Equals(call);
		return ReferenceEquals(mTarget, call.Target) && mMethodName == call.Method.Name;
	}

	//======================================================================
	// Lists of delegates
	//======================================================================
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		// A handler may change the list; those that were in it when it started are run.
		foreach (EventDelegate del in list.ToArray())
			if (del != null) del.Execute();
	}

	// Adds the callback unless the list has it already.
	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		foreach (EventDelegate d in list)
			if (d != null && d.Matches(callback)) return d;
		EventDelegate del = new EventDelegate(callback);
		list.Add(del);
		return del;
	}

	// Makes the delegate the only one of the list.
	public static void Set(List<EventDelegate> list, EventDelegate del)
	{
		if (list == null) return;
		list.Clear();
		if (del != null) list.Add(del);
	}

	// Removes the callback from the list.
	public static bool Remove(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; ++i)
		{
			if (list[i] != null && list[i].Matches(callback))
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}
}
