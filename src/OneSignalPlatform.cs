/*
 * Per-platform contract for push registration, tags, log levels, pause handling and notification
 * events.
 */
using System.Collections.Generic;

public interface OneSignalPlatform {
    void SetLogLevel(OneSignal.LOG_LEVEL logLevel, OneSignal.LOG_LEVEL visualLevel);

    void RegisterForPushNotifications();

    void SendTag(string tagName, string tagValue);

    void SendTags(IDictionary<string, string> tags);

    /// <summary>
    /// Returns void, like IdsAvailable, so any results must arrive some other way than a return
    /// value.
    /// </summary>
    void GetTags();

    void DeleteTag(string key);

    void DeleteTags(IList<string> keys);

    void OnApplicationPause(bool paused);

    void IdsAvailable();

    void FireNotificationReceivedEvent(string jsonString, OneSignal.NotificationReceived notificationReceived);
}
