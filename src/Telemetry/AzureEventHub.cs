using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZalraTix.FileAccessLayer.Interface;
using ZalraTix.Properties;
using ZalraTix.Telemetry.Interface;

namespace ZalraTix.Telemetry
{
    /// <summary>
    /// Posts events to the Azure Event Hub named by the application settings EventHubAddress,
    /// EventHubKeyName and EventHubKey, signed with a shared access signature. A failed send is
    /// logged and never thrown.
    /// </summary>
    public class AzureEventHub : ITelemetry
    {
        private readonly IRegistrationLog _log;

        public AzureEventHub(IRegistrationLog log)
        {
            _log = log;
        }

        /// <summary>
        /// The indented JSON of the last event, set before it is sent.
        /// </summary>
        public static string PrettyJson { get; private set; } = "";

        public void SendRegistration(ITelemetryEvent telemetryEvent)
        {
            Send(telemetryEvent, "Registration");
        }

        public void SendSchedulingStatus(ITelemetryEvent telemetryEvent)
        {
            Send(telemetryEvent, "SchedulingStatus");
        }

        /// <summary>
        /// The event's kind travels as the EventType header, which the hub keeps as a property of
        /// the event.
        /// </summary>
        private void Send(ITelemetryEvent telemetryEvent, string eventType)
        {
            try
            {
                var json = telemetryEvent.ToJson();
                PrettyJson = JToken.Parse(json).ToString(Formatting.Indented);

                var hubAddress = Settings.Default.EventHubAddress.TrimEnd('/');
                var request = WebRequest.Create(hubAddress + "/messages");
                request.Method = "POST";
                request.ContentType = "application/atom+xml;type=entry;charset=utf-8";
                request.Headers.Add("Authorization", GetSharedAccessSignature(hubAddress, Settings.Default.EventHubKeyName, Settings.Default.EventHubKey));
                request.Headers.Add("EventType", eventType);

                var body = Encoding.UTF8.GetBytes(json);
                using (var requestStream = request.GetRequestStream())
                {
                    requestStream.Write(body, 0, body.Length);
                }

                using (request.GetResponse())
                {
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
        }

        /// <summary>
        /// Signs the encoded hub address and an expiry one hour ahead with the key.
        /// </summary>
        private static string GetSharedAccessSignature(string resourceUri, string keyName, string key)
        {
            var encodedUri = WebUtility.UrlEncode(resourceUri);
            var expiry = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds().ToString();
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
            {
                var signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(encodedUri + "\n" + expiry)));
                return $"SharedAccessSignature sr={encodedUri}&sig={WebUtility.UrlEncode(signature)}&se={expiry}&skn={keyName}";
            }
        }
    }
}
