using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Android implementation backed by Prime31 Google Cloud Messaging.
/// </summary>
public class PushNotificationAndroid : PushNotificationBinding {

	public override void ClearNotification()
	{
		GoogleCloudMessaging.cancelAll();
	}

	/// <summary>
	/// Clearing the token first keeps IsRegistered false until the success callback delivers a new
	/// one, so an old token is not sent again.
	/// </summary>
	public override void RegisterPushToken()
	{
		// トークンを破棄しておく
		token = null;
		// プッシュトークンを要求
		GoogleCloudMessaging.register(NativeConfig.GooglePlay.senderId);
	}

	public override void OnEnable()
	{
		// Each add needs its matching remove in OnDisable, or a second OnEnable doubles the
		// handlers and one success sends the token twice.
		GoogleCloudMessagingManager.notificationReceivedEvent += NotificationReceivedEvent;
		GoogleCloudMessagingManager.registrationSucceededEvent += RegistrationSucceededEvent;
		GoogleCloudMessagingManager.registrationFailedEvent += RegistrationFailedEvent;
	}

	public override void OnDisable()
	{
		GoogleCloudMessagingManager.notificationReceivedEvent -= NotificationReceivedEvent;
		GoogleCloudMessagingManager.registrationSucceededEvent -= RegistrationSucceededEvent;
		GoogleCloudMessagingManager.registrationFailedEvent -= RegistrationFailedEvent;
	}

	private void RegistrationSucceededEvent(string registrationId)
	{
		Debug.Log( "registrationSucceededEvent: " + registrationId );
		OnRegistered ( registrationId );
	}
	
	/// <summary>
	/// Only logs; the token stays null and nothing is sent until a later registration succeeds.
	/// </summary>
	private void RegistrationFailedEvent(string error)
	{
		Debug.Log( "registrationFailedEvent: " + error );
	}


	private void NotificationReceivedEvent( Dictionary<string,object> dict )
	{
		Debug.Log( "notificationReceivedEvent" );
	}
}
