// Stand-in for Shelly Cloud, a server that commands other machines: not a rebuild of it. It serves the two
// calls of its device API that ShellyConnector makes, over HTTPS as eu.shelly.cloud.localhost, and commands
// only the stand-in device beside it.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace ShellyStandIn
{
    internal static class ShellyCloud
    {
        public const string HostName = "eu.shelly.cloud.localhost";

        /// <summary>
        /// The real Shelly Cloud presents a certificate from a public authority. This stub instead
        /// makes a 30-day self-signed one for its .localhost name and adds it to the current user's
        /// root store so HTTPS clients accept it. Untrust removes it again when the device is
        /// disposed.
        /// </summary>
        public static X509Certificate2 CreateTrustedCertificate()
        {
            var request = new CertificateRequest($"CN={HostName}", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName(HostName);
            request.CertificateExtensions.Add(names.Build());
            var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(30));
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(X509CertificateLoader.LoadCertificate(certificate.RawData));
            }
            return certificate;
        }

        public static void Untrust(X509Certificate2 certificate)
        {
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Remove(certificate);
            }
        }

        public static async Task Handle(HttpContext context, ShellyDevice device, string authKey)
        {
            if (context.Request.Query["auth_key"].ToString() != authKey)
            {
                await ShellyDevice.Answer(context, 401, new { isok = false, error = "chave inválida" }, "auth_key errada ou em falta");
                return;
            }
            using var body = await JsonDocument.ParseAsync(context.Request.Body);
            var json = body.RootElement;
            switch (context.Request.Path.Value)
            {
                case "/v2/devices/api/get":
                    var found = json.GetProperty("ids").EnumerateArray().Where(id => id.GetString() == device.DeviceId)
                        .Select(id => new { id = device.DeviceId, online = true, relays = device.Relays }).ToList();
                    await ShellyDevice.Answer(context, 200, found, $"{found.Count} dispositivo(s) encontrado(s)");
                    return;
                case "/v2/devices/api/set/switch":
                    var channel = json.GetProperty("channel").GetInt32();
                    if (json.GetProperty("id").GetString() != device.DeviceId || channel < 0 || channel >= device.Relays.Length)
                    {
                        await ShellyDevice.Answer(context, 404, new { isok = false, error = "dispositivo ou canal desconhecido" }, "id ou canal desconhecido");
                        return;
                    }
                    var toggleAfter = json.TryGetProperty("toggle_after", out var value) ? value.GetInt32() : 0;
                    device.Relays[channel].Set(json.GetProperty("on").GetBoolean(), toggleAfter);
                    await ShellyDevice.Answer(context, 200, new { isok = true }, $"relé {channel} ligado={device.Relays[channel].IsOn}, toggle_after={toggleAfter}s");
                    return;
                default:
                    await ShellyDevice.Answer(context, 404, new { isok = false, error = "não encontrado" }, "caminho desconhecido");
                    return;
            }
        }
    }
}
