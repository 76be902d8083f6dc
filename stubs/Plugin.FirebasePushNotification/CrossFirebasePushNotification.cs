// Stand-in for the Plugin.FirebasePushNotification package (not served here): a messaging service
// that issues tokens (new Guid strings) on registration or when the host/tests call RefreshToken;
// it never delivers notifications.
using System;
using System.Collections.Generic;

namespace Plugin.FirebasePushNotification
{
    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public FirebasePushNotificationTokenEventArgs(string token) { Token = token; }

        public string Token { get; }
    }

    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public FirebasePushNotificationDataEventArgs(IDictionary<string, object> data) { Data = data; }

        public IDictionary<string, object> Data { get; }
    }

    public delegate void FirebasePushNotificationTokenEventHandler(object source, FirebasePushNotificationTokenEventArgs e);

    public delegate void FirebasePushNotificationDataEventHandler(object source, FirebasePushNotificationDataEventArgs e);

    public interface IFirebasePushNotification
    {
        /// <summary>The current token; null until registration issues one.</summary>
        string Token { get; }

        event FirebasePushNotificationTokenEventHandler OnTokenRefresh;

        event FirebasePushNotificationDataEventHandler OnNotificationReceived;

        /// <summary>Issues a token if there is none yet.</summary>
        void RegisterForPushNotifications();

        /// <summary>Stand-in knob: the service issues a new token and raises OnTokenRefresh.</summary>
        void RefreshToken();
    }

    public static class CrossFirebasePushNotification
    {
        public static IFirebasePushNotification Current { get; } = new FakeFirebasePushNotification();
    }

    public class FakeFirebasePushNotification : IFirebasePushNotification
    {
        private readonly object gate = new object();
        private string token;

        public string Token
        {
            get { lock (gate) return token; }
        }

        public event FirebasePushNotificationTokenEventHandler OnTokenRefresh;

        // No notifications arrive in this stand-in, so handlers are accepted and never called.
        public event FirebasePushNotificationDataEventHandler OnNotificationReceived
        {
            add { }
            remove { }
        }

        public void RegisterForPushNotifications()
        {
            lock (gate)
            {
                if (token == null)
                    token = Guid.NewGuid().ToString();
            }
        }

        public void RefreshToken()
        {
            string issued = Guid.NewGuid().ToString();
            lock (gate) token = issued;
            OnTokenRefresh?.Invoke(this, new FirebasePushNotificationTokenEventArgs(issued));
        }
    }
}
