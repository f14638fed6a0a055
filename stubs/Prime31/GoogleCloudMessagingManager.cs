// Stands in for the Prime31 Google Cloud Messaging plug-in: GoogleCloudMessagingManager, its events. The
// stand-in never raises them (see GoogleCloudMessaging).
using System;
using System.Collections.Generic;

public class GoogleCloudMessagingManager
{
	public static event Action<Dictionary<string, object>> notificationReceivedEvent;
	public static event Action<string> registrationSucceededEvent;
	public static event Action<string> registrationFailedEvent;
}
