/*
 * Singleton component that passes push registration, token access and enable and disable calls to
 * an Android binding created in Awake. It clears notifications at start and each time the app
 * resumes, but only once registered. The null checks cover use before Awake has created the
 * binding.
 */
using System;

public class PushNotification : SingletonBehaviour<PushNotification>
{
    PushNotificationBinding binding;

    void Awake()
    {
        binding = new PushNotificationAndroid();
    }
    public bool IsRegistered
    {
        get
        {
            if( binding == null )   return false;

            return binding.IsRegistered;
        }
    }

    public void RegisterPushToken()
    {
        if( binding != null )   binding.RegisterPushToken();
    }

    public string Token
    {
        get
        {
            if( binding == null )   return String.Empty;

            return binding.Token;
        }
    }

    void OnEnable()
    {
        if( binding != null ) binding.OnEnable();
    }

    void OnDisable()
    {
        if( binding != null ) binding.OnDisable();
    }

    void Start()
    {
        if( IsRegistered ) {
            binding.ClearNotification();
        }
    }
    
    void OnApplicationPause( bool pause )
    {
        // pause is false when the app comes back to the foreground.
        if( !pause ) {
            if( IsRegistered ) {
                binding.ClearNotification();
            }
        }
    }
}
