// STAND-IN for the Adyen .NET library: serialisation and the local Terminal API service, no encryption (see Client.cs).
using System.Text;
using Adyen.Model.TerminalApi.Message;
using Adyen.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Adyen.ApiSerialization
{
    /// <summary>nexo JSON: {"SaleToPOIRequest":{"MessageHeader":{..},"PaymentRequest":{..}}}</summary>
    public class SaleToPoiMessageSerializer
    {
        internal static readonly JsonSerializer Json = JsonSerializer.Create(new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new StringEnumConverter(), new MessageConverter() }
        });

        public string Serialize(SaleToPOIRequest request)
            => new JObject { ["SaleToPOIRequest"] = JObject.FromObject(request, Json) }.ToString(Formatting.None);

        public SaleToPOIResponse Deserialize(string json)
            => JObject.Parse(json)["SaleToPOIResponse"]?.ToObject<SaleToPOIResponse>(Json);
    }

    /// <summary>Accepted for the call shape only: the stand-in does not encrypt.</summary>
    public class SaleToPoiMessageSecuredSerializer { }

    /// <summary>Writes MessagePayload under its type name and reads it back by that name.</summary>
    internal class MessageConverter : JsonConverter
    {
        public override bool CanConvert(Type t) => t.GetProperty("MessagePayload") != null;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var o = new JObject();
            var header = value.GetType().GetProperty("MessageHeader")?.GetValue(value);
            if (header != null) o["MessageHeader"] = JToken.FromObject(header, serializer);
            var payload = value.GetType().GetProperty("MessagePayload")!.GetValue(value);
            if (payload != null) o[payload.GetType().Name] = JToken.FromObject(payload, serializer);
            o.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type t, object existing, JsonSerializer serializer)
        {
            var result = Activator.CreateInstance(t)!;
            foreach (var p in JObject.Load(reader).Properties())
            {
                var prop = t.GetProperty(p.Name);
                var payloadType = typeof(Model.TerminalApi.Response).Assembly.GetType("Adyen.Model.TerminalApi." + p.Name);
                if (prop != null) prop.SetValue(result, p.Value.ToObject(prop.PropertyType, serializer));
                else if (payloadType != null) t.GetProperty("MessagePayload")!.SetValue(result, p.Value.ToObject(payloadType, serializer));
            }
            return result;
        }
    }
}

namespace Adyen.Service
{
    using Adyen.ApiSerialization;

    public class TerminalApiLocalService
    {
        private readonly Client client;
        private readonly SaleToPoiMessageSerializer serializer;

        /// <summary>
        /// The encryptor and secured serializer are accepted but dropped here, whereas the Adyen
        /// library uses them to encrypt the request and decrypt the reply.
        /// </summary>
        public TerminalApiLocalService(Client client, SaleToPoiMessageSerializer serializer, SaleToPoiMessageSecuredEncryptor encryptor, SaleToPoiMessageSecuredSerializer securedSerializer)
        {
            this.client = client;
            this.serializer = serializer;
        }

        /// <summary>Sends the request to Config.LocalTerminalApiEndpoint and reads the reply (stand-in: not encrypted).</summary>
        public async Task<SaleToPOIResponse> RequestEncryptedAsync(SaleToPOIRequest saleToPoiRequest, EncryptionCredentialDetails encryptionCredentialDetails, CancellationToken cancellationToken = default)
        {
            // The encryptionCredentialDetails argument is ignored in this stub, while the library
            // uses its key identifier, version and passphrase to encrypt the message.
            using var content = new StringContent(serializer.Serialize(saleToPoiRequest), Encoding.UTF8, "application/json");
            using var reply = await client.HttpClient.PostAsync(client.Config.LocalTerminalApiEndpoint, content, cancellationToken);
            reply.EnsureSuccessStatusCode();
            var body = await reply.Content.ReadAsStringAsync(cancellationToken);
            return string.IsNullOrWhiteSpace(body) ? null : serializer.Deserialize(body);
        }
    }
}
