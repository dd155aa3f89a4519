/*
 * Sends one Apple push notification described by an XML file, then exits. Main takes the file path
 * from the first argument, or push_apple.xml if there is none, and reads the message, device
 * token, production flag, badge, sound and an optional custom data pair from /pushservice/apple.
 * It picks a certificate file from the program directory, starts a PushService with
 * console-logging handlers attached to its events, and queues the notification. It then stops the
 * service and deletes the input file unless that file is the default one.
 */
using System;
using System.IO;
using System.Xml;
using PushSharp.Apple;
using PushSharp.Common;
namespace PushSharp
{
    class Program
    {


        static void Main(string[] args)
        {
            var doc = new XmlDocument();
            // With no resolver, the document loader does not fetch external DTDs or entities
            // referenced by the XML.
            doc.XmlResolver = null;

            var xmlPath = "push_apple.xml";
            // Only the first argument is used; any others are ignored.
            if (args.Length > 0)
            {
                xmlPath = args[0];
            }
            Console.WriteLine("{0}", xmlPath);

            // A missing input file ends the program quietly, after the path has been printed.
            if (!File.Exists(xmlPath))
                return;

            doc.Load(xmlPath);

            // These defaults apply for each element that is absent. The two data values stay null
            // so the branch below can tell that no custom item was given.
            var msg = "";
            var token = "";
            var cert = "brarolio_dev.p12";
            string datatyp = null;
            string datacontent = null;
            var sound = "default";
            var production = false;
            var badge = 0;

            var msgNode = doc.SelectSingleNode("/pushservice/apple/msg");
            if (msgNode != null)
            {
                msg = msgNode.InnerText;
            }

            var tokenNode = doc.SelectSingleNode("/pushservice/apple/token");
            if (tokenNode != null)
            {
                token = tokenNode.InnerText;
            }

            var certNode = doc.SelectSingleNode("/pushservice/apple/cert");
            if (certNode != null)
            {
                cert = certNode.InnerText;
            }

            var productionNode = doc.SelectSingleNode("/pushservice/apple/production");
            if (productionNode != null)
            {
                // Convert.ToBoolean accepts only "true" or "false", case-insensitively; any other
                // text throws a FormatException and stops the run.
                production = Convert.ToBoolean(productionNode.InnerText);
            }

            // The production flag alone decides the certificate file name, so whatever the cert
            // element held is replaced here.
            if (!production)
            {
                cert = "brarolio_dev.p12";
            }

            if (production)
            {
                cert = "brarolio_pro.p12";
            }

            var badgeNode = doc.SelectSingleNode("/pushservice/apple/badge");
            if (badgeNode != null)
            {
                // Convert.ToInt16 throws for text that is not a number or is outside -32768 to
                // 32767. For example, "5" gives a badge of 5, while "40000" throws an
                // OverflowException.
                badge = Convert.ToInt16(badgeNode.InnerText);
            }

            var dataTypeNode = doc.SelectSingleNode("/pushservice/apple/data/datatyp");
            if (dataTypeNode != null)
            {
                datatyp = dataTypeNode.InnerText;
            }

            var dataContentNode = doc.SelectSingleNode("/pushservice/apple/data/datacontent");
            if (dataContentNode != null)
            {
                datacontent = dataContentNode.InnerText;
            }

            var soundNode = doc.SelectSingleNode("/pushservice/apple/sound");
            if (soundNode != null)
            {
                sound = soundNode.InnerText;
            }

            // The certificate is looked up next to the executable, not in the working directory.
            // If it is missing, nothing is sent and the input file is kept.
            if (!File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, cert)))
                return;

            var push = new PushService();
            // The handlers are attached before the service starts, so channel creation and send
            // results are logged to the console.
            push.Events.OnNotificationSendFailure += Events_OnNotificationSendFailure;
            push.Events.OnNotificationSent += Events_OnNotificationSent;
            push.Events.OnChannelCreated += Events_OnChannelCreated;
            push.Events.OnChannelDestroyed += Events_OnChannelDestroyed;
            push.Events.OnDeviceSubscriptionIdChanged += Events_OnDeviceSubscriptionIdChanged;
            push.Events.OnChannelException += Events_OnChannelException;
            push.Events.OnDeviceSubscriptionExpired += Events_OnDeviceSubscriptionExpired;



            var appleCert = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, cert));
            push.StartApplePushService(new ApplePushChannelSettings(production, appleCert, "CERT_PASSWORD",false));



            // The custom item is added only when both datatyp and datacontent are present. If just
            // one is given, it is dropped and the plain notification is sent.
            if (datacontent != null && datatyp != null)
            {
                push.QueueNotification(NotificationFactory.Apple()
                                           .ForDeviceToken(token)
                                           .WithAlert(msg)
                                           .WithSound(sound)
                                           .WithCustomItem(datatyp, datacontent)
                                           .WithBadge(badge)
                    );
            }
            else
            {
                push.QueueNotification(NotificationFactory.Apple()
                                            .ForDeviceToken(token)
                                            .WithAlert(msg)
                                            .WithSound(sound)
                                            .WithBadge(badge));
            }
            // The service is stopped after the single notification has been queued. The input file
            // is removed only after this call returns.
            push.StopAllServices(true);
            // The default file is kept so it can be reused; any other input file is treated as
            // single-use and deleted.
            if (xmlPath!= "push_apple.xml")
                File.Delete(xmlPath);
        }




        static void Events_OnNotificationSent(Notification notification)
        {
            Console.WriteLine("Sent: " + notification.Platform.ToString() + " -> " + notification);
        }

        /// <summary>
        /// Logs the platform, the exception message and the notification itself on one line.
        /// </summary>
        static void Events_OnNotificationSendFailure(Notification notification, Exception notificationFailureException)
        {
            Console.WriteLine("Failure: " + notification.Platform.ToString() + " -> " + notificationFailureException.Message + " -> " + notification);
        }

        static void Events_OnChannelException(Exception exception)
        {
            Console.WriteLine("Channel Exception: " + exception.ToString());
        }

        static void Events_OnDeviceSubscriptionExpired(PlatformType platform, string deviceInfo)
        {
            Console.WriteLine("Device Subscription Expired: " + platform.ToString() + " -> " + deviceInfo);
        }

        private static void Events_OnChannelDestroyed(PlatformType platformType, int newChannelCount)
        {
            Console.WriteLine("Channel Destroyed for: " + platformType.ToString() + " Channel Count: " + newChannelCount);
        }

        private static void Events_OnChannelCreated(PlatformType platformType, int newChannelCount)
        {
            Console.WriteLine("Channel Created for: " + platformType.ToString() + " Channel Count: " + newChannelCount);
        }

        /// <summary>
        /// Logs only the old and new device identifiers; the platform and notification arguments
        /// are not used.
        /// </summary>
        private static void Events_OnDeviceSubscriptionIdChanged(PlatformType platform, string oldDeviceInfo, string newDeviceInfo, Notification notification)
        {
            Console.WriteLine("Device Registration Changed: Old-> " + oldDeviceInfo + " New-> " + newDeviceInfo);
        }


    }


}
