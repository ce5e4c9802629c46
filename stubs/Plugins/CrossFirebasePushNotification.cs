// Stand-in for Firebase push notifications (Plugin.FirebasePushNotification): the phone's
// registration token, handed to each token handler as it is added, and the set of topics the
// phone is subscribed to. No message is ever pushed: there is no Firebase here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.FirebasePushNotification
{
    public class CrossFirebasePushNotification
    {
        private readonly HashSet<string> topics = new HashSet<string>();
        private readonly string token = Guid.NewGuid().ToString("N");

        public static CrossFirebasePushNotification Current { get; } = new CrossFirebasePushNotification();

        public event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh
        {
            add { value(this, new FirebasePushNotificationTokenEventArgs(token)); }
            remove { }
        }

        public string[] SubscribedTopics
        {
            get
            {
                lock (topics)
                {
                    return topics.ToArray();
                }
            }
        }

        public void Subscribe(string topic)
        {
            Subscribe(new[] { topic });
        }

        public void Subscribe(string[] newTopics)
        {
            lock (topics)
            {
                topics.UnionWith(newTopics);
            }
        }

        public void Unsubscribe(string topic)
        {
            Unsubscribe(new[] { topic });
        }

        public void Unsubscribe(string[] oldTopics)
        {
            lock (topics)
            {
                topics.ExceptWith(oldTopics);
            }
        }

        public void UnsubscribeAll()
        {
            lock (topics)
            {
                topics.Clear();
            }
        }
    }
}
