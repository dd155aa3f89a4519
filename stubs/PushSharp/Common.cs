// Replacement for PushSharp 1.x (not served by the NuGet registry here): the common types that
// Program.cs uses, and no others.
using System;

namespace PushSharp.Common
{
    public enum PlatformType
    {
        Apple
    }

    public abstract class Notification
    {
        public PlatformType Platform { get; protected set; }
    }

    public class Events
    {
#pragma warning disable CS0067 // The stand-in has no connection to lose, no feedback service and no changed ids.
        /// <summary>
        /// Handlers added to these three are never called in this stub, unlike PushSharp, where
        /// channel errors and feedback-service expiries are reported through them.
        /// </summary>
        public event Action<Exception> OnChannelException;
        public event Action<PlatformType, string> OnDeviceSubscriptionExpired;
        public event Action<PlatformType, string, string, Notification> OnDeviceSubscriptionIdChanged;
#pragma warning restore CS0067
        public event Action<Notification> OnNotificationSent;
        public event Action<Notification, Exception> OnNotificationSendFailure;
        public event Action<PlatformType, int> OnChannelCreated;
        public event Action<PlatformType, int> OnChannelDestroyed;

        internal void RaiseNotificationSent(Notification notification) => OnNotificationSent?.Invoke(notification);

        internal void RaiseNotificationSendFailure(Notification notification, Exception exception) => OnNotificationSendFailure?.Invoke(notification, exception);

        internal void RaiseChannelCreated(PlatformType platform, int channelCount) => OnChannelCreated?.Invoke(platform, channelCount);

        internal void RaiseChannelDestroyed(PlatformType platform, int channelCount) => OnChannelDestroyed?.Invoke(platform, channelCount);
    }
}
