// Replacement for PushSharp 1.x (not served by the NuGet registry here): the push service and the
// notification factory, with the members Program.cs calls.
using PushSharp.Apple;
using PushSharp.Common;

namespace PushSharp
{
    public class PushService
    {
        private ApplePushChannel appleChannel;

        public Events Events { get; } = new Events();

        public void StartApplePushService(ApplePushChannelSettings settings)
        {
            appleChannel = new ApplePushChannel(settings, Events);
            Events.RaiseChannelCreated(PlatformType.Apple, 1);
        }

        public void QueueNotification(Notification notification)
        {
            appleChannel.Queue((AppleNotification)notification);
        }

        public void StopAllServices(bool waitForQueuesToFinish)
        {
            if (waitForQueuesToFinish)
                appleChannel.WaitForQueue();
            appleChannel = null;
            Events.RaiseChannelDestroyed(PlatformType.Apple, 0);
        }
    }

    public static class NotificationFactory
    {
        public static AppleNotification Apple()
        {
            return new AppleNotification();
        }
    }
}
