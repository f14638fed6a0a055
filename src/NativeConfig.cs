using UnityEngine;
using com.adjust.sdk;

/// <summary>
/// Settings read by the native bindings; RegisterPushToken passes GooglePlay.senderId to GCM.
/// </summary>
public class NativeConfig
{
	public class GooglePlay
	{
		// Google Cloud Messaging 送信者ID
		public static string senderId		= "YOUR_GCM_SENDER_ID";
		// アプリ内課金公開鍵
		public static string publicKey		= "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
	}

	public class Adjust
	{
		public const string APPTOKEN = "YOUR_ADJUST_APP_TOKEN";
		/// <summary>
		/// Production environment with Warn logging; events tracked with these settings count as
		/// live Adjust data.
		/// </summary>
		public const AdjustEnvironment ENVIRONMENT = AdjustEnvironment.Production;
		public const AdjustLogLevel LOGLEVEL = AdjustLogLevel.Warn;

		/// <summary>
		/// One Adjust event token per conversion point, named by tutorial or level.
		/// </summary>
		public static string CVPOINT_ID_TUTORIAL= "EVENT_TOKEN_TUTORIAL";
		public static string CVPOINT_ID_LV5		= "EVENT_TOKEN_LV5";
		public static string CVPOINT_ID_LV9		= "EVENT_TOKEN_LV9";
		public static string CVPOINT_ID_LV10	= "EVENT_TOKEN_LV10";
		public static string CVPOINT_ID_LV20	= "EVENT_TOKEN_LV20";
		public static string CVPOINT_ID_LV30	= "EVENT_TOKEN_LV30";
		public static string CVPOINT_ID_LV40	= "EVENT_TOKEN_LV40";
		public static string CVPOINT_ID_LV50	= "EVENT_TOKEN_LV50";
	}
}
