// Stand-in for the OneSignal push notification SDK: it keeps the app id, the in-focus display
// option and the handler, and hands an opened notification to that handler. No server is reached.
using System;

public class OneSignal
{
    public enum OSInFocusDisplayOption { None, InAppAlert, Notification }

    public static OSInFocusDisplayOption inFocusDisplayType = OSInFocusDisplayOption.InAppAlert;
    public static string appId;
    static Action<OSNotificationOpenedResult> notificationOpened;

    public static OneSignal StartInit(string appId)
    {
        OneSignal.appId = appId;
        return new OneSignal();
    }

    public OneSignal HandleNotificationOpened(Action<OSNotificationOpenedResult> handler)
    {
        notificationOpened = handler;
        return this;
    }

    public void EndInit() { }

    /// <summary>The player opens a notification.</summary>
    public static void OpenNotification(OSNotificationOpenedResult result) => notificationOpened(result);
}

public class OSNotificationOpenedResult { }
