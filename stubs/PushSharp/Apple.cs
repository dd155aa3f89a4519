// Replacement for PushSharp 1.x (not served by the NuGet registry here): the Apple notification,
// channel settings and channel, with the members Program.cs calls. The channel hands what it sends
// to ApnsStandIn instead of Apple's server.
using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using PushSharp.Common;

namespace PushSharp.Apple
{
    public class AppleNotification : Notification
    {
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private readonly JsonObject aps = new JsonObject();
        private readonly JsonObject payload;

        public AppleNotification()
        {
            Platform = PlatformType.Apple;
            payload = new JsonObject { ["aps"] = aps };
        }

        public string DeviceToken { get; private set; }

        public AppleNotification ForDeviceToken(string deviceToken)
        {
            DeviceToken = deviceToken;
            return this;
        }

        public AppleNotification WithAlert(string alert)
        {
            aps["alert"] = alert;
            return this;
        }

        public AppleNotification WithSound(string sound)
        {
            aps["sound"] = sound;
            return this;
        }

        public AppleNotification WithBadge(int badge)
        {
            aps["badge"] = badge;
            return this;
        }

        public AppleNotification WithCustomItem(string key, params object[] values)
        {
            payload[key] = JsonSerializer.SerializeToNode(values.Length == 1 ? values[0] : values);
            return this;
        }

        /// <summary>The APNs JSON payload.</summary>
        public override string ToString()
        {
            return payload.ToJsonString(JsonOptions);
        }
    }

    public class ApplePushChannelSettings
    {
        public ApplePushChannelSettings(bool production, byte[] certificateData, string certificatePassword, bool disableCertificateCheck)
        {
            var certificate = X509CertificateLoader.LoadPkcs12(certificateData, certificatePassword);
            var environment = production ? "Apple Production IOS Push Services" : "Apple Development IOS Push Services";
            if (!disableCertificateCheck && !certificate.Subject.Contains(environment))
                throw new ArgumentException("The certificate's subject does not name " + environment + ": " + certificate.Subject);
            Host = production ? "gateway.push.apple.com" : "gateway.sandbox.push.apple.com";
        }

        public string Host { get; }

        public int Port { get; } = 2195;
    }

    /// <summary>Sends queued notifications one after another, off the caller's thread.</summary>
    internal class ApplePushChannel
    {
        private readonly ApplePushChannelSettings settings;
        private readonly Events events;
        private Task queue = Task.CompletedTask;

        public ApplePushChannel(ApplePushChannelSettings settings, Events events)
        {
            this.settings = settings;
            this.events = events;
        }

        public void Queue(AppleNotification notification)
        {
            queue = queue.ContinueWith(_ => Send(notification));
        }

        public void WaitForQueue()
        {
            queue.Wait();
        }

        private void Send(AppleNotification notification)
        {
            var payload = notification.ToString();
            var payloadBytes = Encoding.UTF8.GetByteCount(payload);
            if (!Regex.IsMatch(notification.DeviceToken ?? "", "^[0-9A-Fa-f]{64}$"))
                events.RaiseNotificationSendFailure(notification, new ArgumentException("The device token is not 64 hex digits: " + notification.DeviceToken));
            else if (payloadBytes > 256)
                events.RaiseNotificationSendFailure(notification, new ArgumentException("The payload is over 256 bytes: " + payloadBytes));
            else
            {
                // The PushSharp channel opens a TLS connection to Host on Port and writes the
                // notification to Apple's gateway; here nothing goes over the network, and
                // ApnsStandIn only prints the host, port, token and payload before success is
                // raised.
                ApnsStandIn.Receive(settings.Host, settings.Port, notification.DeviceToken, payload);
                events.RaiseNotificationSent(notification);
            }
        }
    }
}
