// Stand-in for a Shelly relay device: not a rebuild of it. It serves the local HTTP API that ShellyConnector
// calls (/relay/N, /reboot, /) with HTTP Digest SHA-256 auth, and the stand-in Shelly Cloud beside it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ShellyStandIn
{
    public class ShellyDevice : IDisposable
    {
        private readonly string _user;
        private readonly string _password;
        private readonly string _authKey;
        private readonly ConcurrentDictionary<string, bool> _nonces = new ConcurrentDictionary<string, bool>();
        private WebApplication _app;
        private X509Certificate2 _cloudCertificate;

        public ShellyDevice(string deviceId, string user, string password, string authKey = null)
        {
            DeviceId = deviceId;
            _user = user;
            _password = password;
            _authKey = authKey;
        }

        public string DeviceId { get; }
        /// <summary>
        /// Four relays exist for every device id, while a real Shelly Plus 1, the model the default
        /// and test ids name, has a single relay.
        /// </summary>
        public Relay[] Relays { get; } = { new Relay(), new Relay(), new Relay(), new Relay() };
        public int Reboots { get; private set; }
        public int Port { get; private set; }
        public int CloudPort { get; private set; }

        public void Start(int port, int cloudPort = 443)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(kestrel =>
            {
                kestrel.Listen(IPAddress.Loopback, port);
                if (_authKey != null)
                {
                    _cloudCertificate = ShellyCloud.CreateTrustedCertificate();
                    kestrel.Listen(IPAddress.Loopback, cloudPort, listen => listen.UseHttps(_cloudCertificate));
                }
            });
            _app = builder.Build();
            _app.Run(context => context.Request.IsHttps ? ShellyCloud.Handle(context, this, _authKey) : Handle(context));
            _app.Start();
            var addresses = _app.Urls.Select(url => new Uri(url)).ToList();
            Port = addresses.First(address => address.Scheme == "http").Port;
            CloudPort = addresses.FirstOrDefault(address => address.Scheme == "https")?.Port ?? 0;
        }

        public void WaitForShutdown()
        {
            _app.WaitForShutdown();
        }

        public void Dispose()
        {
            _app.StopAsync().Wait();
            if (_cloudCertificate != null)
            {
                ShellyCloud.Untrust(_cloudCertificate);
                _cloudCertificate = null;
            }
        }

        private Task Handle(HttpContext context)
        {
            var request = context.Request;
            var path = request.Path.Value;
            if (!Authorized(context))
            {
                var nonce = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
                _nonces[nonce] = true;
                context.Response.Headers.WWWAuthenticate = $"Digest qop=\"auth\", realm=\"{DeviceId}\", nonce=\"{nonce}\", algorithm=SHA-256";
                return Answer(context, 401, new { error = "não autorizado" }, "pedido sem autenticação Digest válida");
            }
            if (path == "/")
            {
                return Answer(context, 200, new { device = DeviceId }, "página do dispositivo");
            }
            if (path == "/reboot")
            {
                Reboots++;
                _nonces.Clear();
                foreach (var relay in Relays)
                {
                    relay.Set(false, 0);
                }
                return Answer(context, 200, new { ok = true }, $"reinicialização #{Reboots}, relés desligados");
            }
            if (path.StartsWith("/relay/") && int.TryParse(path.Substring(7), out var index) && index >= 0 && index < Relays.Length)
            {
                var turn = request.Query["turn"].ToString();
                int.TryParse(request.Query["timer"], out var timer);
                if (turn == "on" || turn == "off")
                {
                    Relays[index].Set(turn == "on", timer);
                }
                return Answer(context, 200, Relays[index], $"relé {index} ligado={Relays[index].IsOn}, temporizador={Relays[index].TimerDuration}s");
            }
            return Answer(context, 404, new { error = "não encontrado" }, "caminho desconhecido");
        }

        private bool Authorized(HttpContext context)
        {
            if (string.IsNullOrEmpty(_password))
            {
                return true;
            }
            var header = context.Request.Headers.Authorization.ToString();
            if (!header.StartsWith("Digest "))
            {
                return false;
            }
            var fields = new Dictionary<string, string>();
            foreach (Match match in Regex.Matches(header, "(\\w+)=(?:\"([^\"]*)\"|([^\\s,]*))"))
            {
                fields[match.Groups[1].Value] = match.Groups[2].Success ? match.Groups[2].Value : match.Groups[3].Value;
            }
            var target = context.Features.Get<IHttpRequestFeature>().RawTarget;
            var nonce = fields.GetValueOrDefault("nonce") ?? "";
            if (fields.GetValueOrDefault("username") != _user || fields.GetValueOrDefault("realm") != DeviceId
                || !_nonces.ContainsKey(nonce) || fields.GetValueOrDefault("uri") != target)
            {
                return false;
            }
            var ha1 = Sha256($"{_user}:{DeviceId}:{_password}");
            var ha2 = Sha256($"{context.Request.Method}:{target}");
            var expected = Sha256($"{ha1}:{nonce}:{fields.GetValueOrDefault("nc")}:{fields.GetValueOrDefault("cnonce")}:{fields.GetValueOrDefault("qop")}:{ha2}");
            return fields.GetValueOrDefault("response") == expected;
        }

        private static string Sha256(string text)
        {
            return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
        }

        internal static Task Answer(HttpContext context, int status, object body, string what)
        {
            Console.WriteLine($"{context.Request.Method} {context.Features.Get<IHttpRequestFeature>().RawTarget} -> {status}: {what}");
            context.Response.StatusCode = status;
            return context.Response.WriteAsJsonAsync(body);
        }
    }
}
