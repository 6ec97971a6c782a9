/*
 * Provides Android-side services: support and feedback emails prefilled with player and device
 * details, a notification permission check, cloud-messaging registration, and simple popups.
 * Popups take two routes. ShowNativeOkBox and ShowNativeLinkDialog hand the popup to WinMgr and
 * also store its content in static fields that OnGUI draws as a window. ShowNativeAlert shows a
 * plugin alert and keeps its buttons and callbacks until a click or cancel event arrives. Only one
 * plugin alert is tracked at a time.
 */
using UnityEngine;
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using Prime31;

public static class NativeServices
{
	/// <summary>
	/// Button text, click action, title and message for the window that OnGUI draws; a non-null
	/// m_message is what turns that window on.
	/// </summary>
	private static string m_okText = null;
	private static System.Action m_okClick = null;
	private static string m_title = null;
	private static string m_message = null;
	private static int m_boxWidth = 0;
	private static int m_boxHeight = 0;
	
	private static float m_delayBeforeGCMRegister = 0.0f;
	private static System.Timers.Timer m_GCMDelayTimer = null;

	///////////////////////////
	//Android Alert Properties
	private static string m_alertButtonOne = null;
	/// <summary>
	/// Buttons and callbacks of the single tracked plugin alert; PromptClicked compares the clicked
	/// text with the two button strings to choose a callback.
	/// </summary>
	private static string m_alertButtonTwo = null;
	private static System.Action m_okCallback = null;
	private static System.Action m_noCallback = null;
	/// <summary>
	/// When false, the stored alert is not cleared after a click, so ShowNativeAlert keeps refusing
	/// new alerts until WipeNativePrompts is called.
	/// </summary>
	private static bool m_wipeNativePrompts;
	private static bool m_singleButton = false;
	
	public static void InitiateCSEmail()
	{
		Main main = Main.GetInstance ();

		string sendTo = GlobalVars.CSEmail;

		string subjectTo = string.Format( Main.GetInstance ().miscMessagesMgr.GetWithLoc ("popup_csemail_title"), GlobalVars.Gamename );
		// The body starts with an editable area and then a support block with UTC time, build,
		// player id, category, language, device, OS and the bundle variant's quality and
		// compression.
		string bodyTo = String.Format("<Please enter request here>\n\n\n -- SUPPORT INFORMATION, DO NOT DELETE BELOW THIS LINE --\ntime={0} \ngame={1} \nversion={2} \nplayerid={3} \ncategory={4} \nlanguage={5} \ndevice type={6} \nOS version={7} \nQuality={8}/{9}",
		                              DateTime.UtcNow,
		                              GlobalVars.Gamename,
		                              main.buildVersion.MasterVersionString,
		                              main.player.id.id,
		                              "Support Request",
										main.buildVersion.Language,
		                              SystemInfo.deviceModel,
		                              SystemInfo.operatingSystem,
		                              BundleMgr.GetDeviceVariant().Quality.ToString(),
		                              BundleMgr.GetDeviceVariant().Compression.ToString());
		string noEmailText = string.Format(main.miscMessagesMgr.GetWithLoc ("popup_csemail"), sendTo, main.player.id.id);

		InitiateEmail( sendTo, subjectTo, bodyTo, false, noEmailText);
	}
	
	public static void InitiateFeedbackEmail()
	{
		Main main = Main.GetInstance ();
		
		string sendTo = GlobalVars.FeedbackEmail;
		
		string subjectTo = string.Format( Main.GetInstance ().miscMessagesMgr.GetWithLoc ("popup_feedbackemail_title"), GlobalVars.Gamename );
		string bodyTo = String.Format("<Please enter request here>\n\n\n -- SUPPORT INFORMATION, DO NOT DELETE BELOW THIS LINE --\ntime={0} \ngame={1} \nversion={2} \nplayerid={3} \ncategory={4} \nlanguage={5} \ndevice type={6} \nOS version={7} \nQuality={8}/{9}",
		                              DateTime.UtcNow,
		                              GlobalVars.Gamename,
		                              main.buildVersion.MasterVersionString,
		                              main.player.id.id,
		                              "Feedback",
		                              main.buildVersion.Language,
		                              SystemInfo.deviceModel,
		                              SystemInfo.operatingSystem,
		                              BundleMgr.GetDeviceVariant().Quality.ToString(),
		                              BundleMgr.GetDeviceVariant().Compression.ToString());

		string noEmailText = string.Format(main.miscMessagesMgr.GetWithLoc ("popup_feedbackemail"), sendTo, main.player.id.id);
		
		InitiateEmail( sendTo, subjectTo, bodyTo, false, noEmailText);
	}

	public static void InitiateEmail(string addr, string subject, string body, bool isHTML, string noemail_text)
	{
		EtceteraAndroid.showEmailComposer (addr, subject, body, isHTML);
	}
	
	public static void RegisterLocalNotifications()
	{
	}
	
	/// <summary>
	/// Gets the current activity through Unity's player class, takes its application context, and
	/// asks the support library's NotificationManagerCompat whether notifications are enabled for
	/// the app.
	/// </summary>
	public static bool AllowedLocalNotifications()
	{   
		using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			var context = activity.Call<AndroidJavaObject>("getApplicationContext");
			
			var notifManagerCompatClass = new AndroidJavaClass("android.support.v4.app.NotificationManagerCompat");
			var compatManager = notifManagerCompatClass.CallStatic<AndroidJavaObject>("from", context);
			
			return compatManager.Call<bool>("areNotificationsEnabled");
		}
	}
	
	/// <summary>
	/// On success, the registration id is stored on Main and the server is told to approve
	/// notifications for the current player; on failure, a localized toast is shown.
	/// </summary>
	public static void RegisterRemoteNotifications()
	{
		DBG.Log("Starting GCM Registration and checking for notifications");

		m_delayBeforeGCMRegister = 1.0f;

		// register to GCM now!
		Prime31.GoogleCloudMessaging.checkForNotifications();
		var senderId = "YOUR_GCM_SENDER_ID";
		GoogleCloudMessaging.register(senderId);
		
		Prime31.GoogleCloudMessagingManager.registrationSucceededEvent += ( registrationId ) =>
		{
			DBG.Log( "Registration with GCM succeeded" );
			Main.GetInstance().notificationId = registrationId;
			Main.GetInstance().GetServer().ApproveNotifications(Main.GetInstance().player.id.id);
        };
		Prime31.GoogleCloudMessagingManager.registrationFailedEvent += ( failureMessage ) =>
		{	
			DBG.Log( "Registration failure " + failureMessage );
			string msg = Main.GetInstance ().miscMessagesMgr.GetWithLoc("google_registration_error");
			EtceteraAndroid.showToast ( msg, false);
		};
	}

	public static void StartTrackingNotifications() 
	{
		// Each received notification is logged as a notification click analytics event, with an
		// empty first argument and the payload as the second.
		EtceteraAndroidManager.notificationReceivedEvent += delegate(string s) 
		{
			Analytics.GetEvent<NotificationClickEvent>().ClickNotif(string.Empty, s);
		};
	}
	
	public static void CheckForNotifications()
	{
		EtceteraAndroid.checkForNotifications();
	}
	
	public static void RequestNotification()
	{
	}
	
	public static void ShowNativeOkBox( string title, string message, string button, System.Action onClick )
	{
		ComputeSize();
		
		m_okText = button;
		m_okClick = onClick;
		m_title = title;
		m_message = message;
		WinMgr.GetInstance().ShowConfirmPopup(title, message, onClick, button);
	}
	
	public static void ShowNativeLinkDialog( string title, string message, string button, string url )
	{	
		ComputeSize();
		
		// The button opens the url when one is given, clears three loading flags in GlobalVars and
		// then soft-resets the game.
		System.Action clickAction = delegate {
			if (url != null)
				Application.OpenURL(url);
			GlobalVars.isInSoftReset = false;
			GlobalVars.isInWorldInitialization = false;
			GlobalVars.isLoadingPlayer = false;
			Main.GetInstance().SoftReset();
		};
		m_okText = button;
		m_okClick = clickAction;
		m_title = title;
		m_message = message;
		WinMgr.GetInstance().ShowConfirmPopup(title, message, clickAction, button);
	}
	
	/// <summary>
	/// Example: on a 1920 by 1080 screen the box is 960 by 540, and OnGUI centers it at x 480, y
	/// 270.
	/// </summary>
	private static void ComputeSize()
	{	
		m_boxWidth = UnityEngine.Screen.width / 2;
		m_boxHeight = UnityEngine.Screen.height / 2;
	}
	
	public static void OnGUI()
	{
		if( m_message != null )
		{		
			GUI.Window( 0, new Rect( Screen.width/2 - (m_boxWidth/2), Screen.height/2 - (m_boxHeight/2), m_boxWidth, m_boxHeight), DoWindow, m_title);
		}
	}
    
	/// <summary>
	/// With a 960 by 540 box, the message label is 480 by 270 at x 240, y 67 (540/8 truncated), and
	/// the button is 240 by 67 at x 360, y 406.
	/// </summary>
	private static void DoWindow(int windowId)
	{			
		// Width and Height for things such as text or what not
		int w = m_boxWidth / 2;
		int h = m_boxHeight / 2;
		int titleW = m_boxWidth / 4;
		int titleH = m_boxHeight / 8;
		
		GUI.Label( new Rect( m_boxWidth/2 - w/2, titleH, w, h), m_message );
		
		///////////////////////////////////
		//  Title Button
		///////////////////////////////////
		if( GUI.Button( new Rect( m_boxWidth/2 - titleW/2, m_boxHeight - titleH * 2, titleW, titleH ), m_okText ) )
		{
			m_okClick();
		}
	}

#region OKCANCELPOPUP
	public static void ShowNativeAlert( string title, 
	                                   string message, 
	                                   string buttonOne, 
	                                   string buttonTwo, 
	                                   System.Action okCallback,
	                                   System.Action noCallback,
	                                   bool wipeNativePrompts = true)
	{	
		// Refused while an earlier alert's first button is still stored, which also keeps a single
		// set of event handlers attached.
		if( m_alertButtonOne != null)
		{
			DBG.Log( "Trying to show native alert while one is on screen", DBG.LogSeverity.ERROR );
			return;
		}

		m_alertButtonOne = buttonOne;
		m_alertButtonTwo = buttonTwo;
		m_okCallback = okCallback;
		m_noCallback = noCallback;
		m_wipeNativePrompts = wipeNativePrompts;
		m_singleButton = false;
		RegisterPromptCallbacks();
		EtceteraAndroid.showAlert(title, message, buttonOne, buttonTwo);
	}

	public static void ShowNativeAlert(string title, string message, string buttonOne, System.Action okCallback, bool wipeNativePrompts = true)
	{	
		if(m_alertButtonOne != null)
		{
			DBG.Log( "Trying to show native alert while one is on screen", DBG.LogSeverity.ERROR );
			return;
		}
		
		m_alertButtonOne = buttonOne;
		m_okCallback = okCallback;
		m_wipeNativePrompts = wipeNativePrompts;
		// The single-button form maps the cancel event to the OK callback through
		// PromptBackClicked.
		m_singleButton = true;
		RegisterPromptCallbacks();
		EtceteraAndroid.showAlert(title, message, buttonOne);
	}

	/// <summary>
	/// Handlers are detached first so this alert reacts to one event only. A null or empty string
	/// runs no callback; otherwise exact text decides, so if both buttons have the same text only
	/// the OK callback runs.
	/// </summary>
	private static void PromptClicked(string buttonString)
	{
		UnregisterPromptCallbacks();
		bool success = buttonString != null && buttonString.Length > 0;

		if(success)
		{
			UnregisterPromptCallbacks();
			
			if(buttonString == m_alertButtonOne)
				m_okCallback();
			else if (buttonString == m_alertButtonTwo)
				m_noCallback();
		}

		// The wipe comes after the callback, so a ShowNativeAlert call made inside the callback is
		// still refused.
		if(m_wipeNativePrompts)
			WipeNativePrompts();
	}

	/// <summary>
	/// On a single-button alert, back or cancel counts as a press: the OK callback runs and the
	/// prompt is wiped whatever m_wipeNativePrompts says.
	/// </summary>
	private static void PromptBackClicked()
	{
		UnregisterPromptCallbacks();
		m_okCallback();
		WipeNativePrompts();
	}

	public static void WipeNativePrompts()
	{
		m_alertButtonOne = null;
		m_alertButtonTwo = null;
		m_okCallback = null;
		m_noCallback = null;
	}

	/// <summary>
	/// On a two-button alert, cancel detaches the handlers and wipes the stored prompt, so no
	/// callback runs and later ShowNativeAlert calls are taken.
	/// </summary>
	private static void PromptCancelled()
	{
		UnregisterPromptCallbacks();
		WipeNativePrompts();
	}
	
#endregion

#region REGISTRATION

	private static void RegisterPromptCallbacks()
	{
		EtceteraAndroidManager.alertButtonClickedEvent += PromptClicked;

		if(m_singleButton)
			EtceteraAndroidManager.alertCancelledEvent += PromptBackClicked;
		else
			EtceteraAndroidManager.alertCancelledEvent += PromptCancelled;
	}
	
	/// <summary>
	/// Must run while m_singleButton has the value it had at registration, or the wrong cancel
	/// handler is removed and the attached one stays.
	/// </summary>
	private static void UnregisterPromptCallbacks()
	{
		EtceteraAndroidManager.alertButtonClickedEvent -= PromptClicked;

		if(m_singleButton)
			EtceteraAndroidManager.alertCancelledEvent -= PromptBackClicked;
		else
			EtceteraAndroidManager.alertCancelledEvent -= PromptCancelled;
	}

#endregion
}
