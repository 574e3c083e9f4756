/*
 * Connects the program's generic device interface to a relay device that is reached either
 * directly over HTTP on the local network or through a cloud JSON API, so that door-unlock
 * requests become relay switch commands. ConnectEthernet picks the path by testing whether _ip
 * contains the cloud domain. For a cloud host it posts a status query that uses the password as
 * auth key and the login as device id. For a local host it probes /relay/0 and keeps any digest
 * challenge (realm, nonce, algorithm, qop), resetting the nonce counter. Both UnlockDoor overloads
 * apply the same host test and route to OpenRelay (a digest-signed GET with one
 * reconnect-and-retry) or OpenRelayCloud (a JSON POST), and these rely on the challenge fields and
 * _nc that ConnectEthernet fills. Most other overrides record an error code, raise
 * ErrorConnectingDevice and return a fixed fallback, while some return success or empty values
 * without doing anything.
 */
using System;
using System.Data;
using System.Net.Http;
using System.Collections;
using System.IO;
using System.Net;
using System.Threading;
using DeviceConnections;
using AccessUtils;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Linq;

namespace ShellyConnector
{
    /// <summary>
    /// One instance per configured device; host, port and credentials come from inherited fields
    /// such as _ip, _port, _communicationLogin and _communicationPassword, which the request
    /// methods read on every call.
    /// </summary>
    public class ShellyConnector : DeviceConnection
    {
        /// <summary>
        /// URL of the most recent request; every method that sends a request rebuilds it first, so
        /// between calls it only shows the last URL used and must not be relied on as input.
        /// </summary>
        private string HTTP_Req = null;
        /// <summary>
        /// Digest challenge values copied as text from the device's WWW-Authenticate header; they
        /// stay null until a 401 challenge has been parsed, and OpenRelay signs requests with
        /// whatever they hold at the time.
        /// </summary>
        private string _realm;
        private string _nonce;
        private string _algorithm;
        private string _qop;
        /// <summary>
        /// Digest nonce count; reset to 1 whenever a new challenge is stored and incremented after
        /// each signed request, so the device sees a rising count for the same nonce.
        /// </summary>
        private int _nc;

        /// <summary>
        /// Forwards all settings to the base class, inserting two fixed false values after the
        /// password, then tags the instance with its device type and starts the nonce count at 1 so
        /// the first signed request sends nc=00000001.
        /// </summary>
        public ShellyConnector(string idDevice, string name, string location, string ip, int port, bool enable,
                                string communicationLogin, string communicationPassword,
                                bool timeDevice, bool accessDevice, bool deleteMovimentsAfterImport,
                                bool isIntegrated, bool needCardConversion, bool needSentTwoCards,
                                int numberToAddTwoCards, bool useGroups,
                                int addHoursInDaylightSavings, int deviceTimeZone, int valueAddInSummerTime,
                                bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice,
                                int secondsToIgnoreMovementsFromIntegrationDevice, bool realTimeMovs) :
            base(idDevice, name, location, ip, port, enable, communicationLogin, communicationPassword, false, false, timeDevice, accessDevice,
                  deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards,
                  numberToAddTwoCards, useGroups, addHoursInDaylightSavings, deviceTimeZone, valueAddInSummerTime,
                  timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice, secondsToIgnoreMovementsFromIntegrationDevice,realTimeMovs)
        {
            _deviceType = DevicesType.SHELLY;
            _timeTrackDeviceType = TimeTrackDevicesType.SHELLY;
            _nc = 1;
        }

        /// <summary>
        /// Performs the same unauthenticated probe as the local branch of ConnectEthernet and
        /// stores the four challenge values, but leaves _nc and the log untouched; returns true
        /// only when the device answers 401 with a WWW-Authenticate header containing all four
        /// keys.
        /// </summary>
        private bool GetAuthParameters()
        {
            try
            {
                // The probe always targets relay 0; that relay is only used to provoke the auth
                // challenge, and its state is not changed by a bare GET.
                HTTP_Req = string.Format("http://{0}:{1}/relay/0", _ip, _port);
                using (var httpClient = new HttpClient())
                {
                    // .Result blocks the calling thread; no timeout is set here, so HttpClient's
                    // default timeout applies.
                    var response = httpClient.GetAsync(HTTP_Req).Result;
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        var authHeader = response.Headers.WwwAuthenticate.FirstOrDefault();
                        if (authHeader != null)
                        {
                            // Splits the header parameter on commas, trims each part and splits it
                            // on '=' into key and unquoted value, e.g. realm="dev", nonce="abc"
                            // becomes {realm: dev, nonce: abc}; a part without '=' or a repeated
                            // key throws, and the catch below turns that into false.
                            var authParams = authHeader.Parameter.Split(',').Select(p => p.Trim())
                                .ToDictionary(p => p.Split('=')[0], p => p.Split('=')[1].Trim('"'));

                            // Indexing a key the device did not send throws KeyNotFoundException,
                            // which also ends in the catch and a false result.
                            _realm = authParams["realm"];
                            _nonce = authParams["nonce"];
                            _algorithm = authParams["algorithm"];
                            _qop = authParams["qop"];

                            return true;
                        }
                    }
                }
                // Reached for any status other than 401, such as 200 from a device with
                // authentication turned off, and for a 401 without a WWW-Authenticate header.
                return false;
            }
            catch (Exception ex)
            {
                LogMessage($"Erro ao obter parâmetros de autenticação: {ex.Message}", ex);
                return false;
            }
        }

        /// <summary>
        /// Returns true when the device or cloud API answered as described below; on an exception
        /// it records ERR_DEVICE_CONNECTION with the message and source and returns _connected,
        /// which only the success paths set to true.
        /// </summary>
        public override bool ConnectEthernet()
        {
            // Cleared first so that an exception or the early cloud failure leaves the public flag
            // reporting disconnected.
            Connected = false;
            try
            {

                LogMessage("Tentando conectar ao dispositivo Shelly com IP: " + _ip);

                // Verificar se é um endereço de servidor Shelly Cloud
                bool isCloudServer = _ip.Contains(".shelly.cloud");

                // The same substring test appears in both UnlockDoor overloads; changing how a
                // cloud host is recognised here without changing it there would connect one way
                // and switch relays the other way.
                if (isCloudServer)
                {
                    // Para servidores Shelly Cloud, usamos a API de comando
                    // com o formato específico do Shelly Cloud
                    HTTP_Req = $"https://{_ip}/v2/devices/api/get?auth_key={_communicationPassword}";

                    // A new HttpClient per call; nothing is kept between requests except the
                    // fields of this class.
                    using (var httpClient = new HttpClient())
                    {
                        // Definir timeout para evitar espera infinita
                        httpClient.Timeout = TimeSpan.FromSeconds(10);

                        // Verbatim interpolated JSON in which doubled braces and doubled quotes
                        // produce literal ones; it asks for the status and settings of the single
                        // device id held in _communicationLogin, narrowed by the "pick" section.
                        var cloudRequestBody = $@"{{
                            ""ids"": [""{_communicationLogin}""],
                            ""select"": [""status"",""settings""],
                            ""pick"": {{
                                ""status"": [""sys""],
                                ""settings"": [""ble""]
                            }}
                        }}";

                        var content = new StringContent(cloudRequestBody, System.Text.Encoding.UTF8, "application/json");
                        // With the 10 second timeout, a slow server ends in a cancellation
                        // exception wrapped by .Result, which the outer catch records as a
                        // connection error.
                        var response = httpClient.PostAsync(HTTP_Req, content).Result;
                        var resultContent = response.Content.ReadAsStringAsync().Result;

                        // Only a 2xx status counts as connected; the response body is logged but
                        // not parsed, so a 2xx reply with an error body still connects.
                        if (response.IsSuccessStatusCode)
                        {
                            Connected = true;
                            _connected = true;
                            LogMessage($"Conexão com Shelly Cloud estabelecida: {_ip}, Resposta: {resultContent}");
                        }
                        else
                        {
                            LogMessage($"Erro na conexão com Shelly Cloud: {response.StatusCode}, Resposta: {resultContent}");
                            // Returns early without setting _lastError or _lastErrorString, so
                            // those keep whatever an earlier failure left in them.
                            return false;
                        }
                    }
                }
                else
                {
                    // Para Shelly direto, primeiro obtemos os parâmetros de autenticação
                    HTTP_Req = $"http://{_ip}:{_port}/relay/0";

                    using (var httpClient = new HttpClient())
                    {
                        // Sent without credentials on purpose so that a protected device replies
                        // 401 and reveals its current challenge.
                        var response = httpClient.GetAsync(HTTP_Req).Result;
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            var authHeader = response.Headers.WwwAuthenticate.FirstOrDefault();
                            if (authHeader != null)
                            {
                                // Same parsing as in GetAuthParameters, with the same behaviour: a
                                // malformed part or missing key throws, and here that ends in the
                                // outer catch as a failed connection.
                                var authParams = authHeader.Parameter.Split(',').Select(p => p.Trim())
                                    .ToDictionary(p => p.Split('=')[0], p => p.Split('=')[1].Trim('"'));

                                _realm = authParams["realm"];
                                _nonce = authParams["nonce"];
                                _algorithm = authParams["algorithm"];
                                _qop = authParams["qop"];
                                // A new nonce restarts the count; OpenRelay's retry relies on this
                                // reset after it calls ConnectEthernet again.
                                _nc = 1;
                                LogMessage($"Parâmetros de autenticação obtidos: realm={_realm}, nonce={_nonce}, algorithm={_algorithm}, qop={_qop}");
                            }
                        }

                        // Set for any response that did not throw, including 200 and error
                        // statuses such as 404; only a network failure or a parse error reaches
                        // the catch.
                        Connected = true;
                        _connected = true;
                        LogMessage("Conexão com Shelly estabelecida: " + _ip);
                    }
                }
            }
            catch (Exception e)
            {
                // ERR_DEVICE_CONNECTION is chosen for both branches, so the stored text does not
                // say whether the cloud or the local request failed.
                _lastError = LastError.ERR_DEVICE_CONNECTION;
                _lastErrorString = GetStringFromLastError() + "\n" + e.Message + "\nSource : " + e.Source;
                LogMessage("Erro ao conectar ao dispositivo Shelly: " + _ip, e);
            }
            // On success both branches have set _connected true before reaching here; the cloud
            // failure path has already returned false.
            return _connected;
        }

        /// <summary>
        /// Only clears the two flags; no request is sent and the stored challenge and _nc stay as
        /// they are until the next ConnectEthernet.
        /// </summary>
        public override bool Disconnect()
        {
            Connected = false;
            _connected = false;
            
            return true;
        }

        /// <summary>
        /// Sends /reboot to the local device and returns true once any successful response has been
        /// read; idDevices is not used, and an error status or network failure returns false after
        /// raising ErrorConnectingDevice.
        /// </summary>
        public override bool Restart(string idDevices)
        {
            try
            {
                LogMessage("Reiniciando dispositivo Shelly: " + _ip);

                // Always local plain HTTP with _port, whatever host form _ip holds.
                HTTP_Req = "http://" + _ip + ":" + _port + "/reboot";

                WebRequest request = WebRequest.Create(HTTP_Req);
                // Credentials are handed to WebRequest, which answers the server's challenge
                // itself; this differs from OpenRelay, which builds the Digest header by hand from
                // the stored challenge.
                if (!string.IsNullOrEmpty(_communicationLogin) && !string.IsNullOrEmpty(_communicationPassword))
                {
                    request.Credentials = new NetworkCredential(_communicationLogin, _communicationPassword);
                }

                request.Method = "GET";
                // GetResponse throws a WebException for error statuses, so a rejected reboot lands
                // in the catch rather than returning true.
                using (WebResponse response = request.GetResponse())
                {
                    using (Stream srm = response.GetResponseStream())
                    {
                        using (StreamReader sr = new StreamReader(srm, Encoding.UTF8))
                        {
                            string result = sr.ReadToEnd();
                            LogMessage("Comando de reinicialização enviado, Resposta: " + result);
                        }
                    }
                }

                // Desconectar após o comando de reinicialização
                Connected = false;
                // Marked disconnected because the device is rebooting; a later ConnectEthernet is
                // needed both to set the flags again and to fetch the fresh nonce the rebooted
                // device will issue.
                _connected = false;

                return true;
            }
            catch (Exception e)
            {
                // Recorded as a socket error and also raised as ErrorConnectingDevice so
                // subscribers hear about failed reboots.
                _lastError = LastError.ERR_SOCKET_ERROR;
                _lastErrorString = GetStringFromLastError() + "\n" + e.Message;
                LogMessage("Erro ao reiniciar dispositivo Shelly: " + _ip, e);
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Uses the instance's own id; the overload it calls does not use that argument.
        /// </summary>
        public override bool Restart()
        {
            return Restart(_idDevice);
        }
        
        
        /// <summary>
        /// idDevices is not used; delay becomes the relay timer in seconds, and manualClosing is
        /// passed as manualOpen, so true leaves the relay on with no automatic switch-off.
        /// </summary>
        public override bool UnlockDoor(string idDevices, int delay, int doorNumber, bool manualClosing)
        {
            try
            {
                LogMessage($"Acionando porta/relé {doorNumber} no dispositivo Shelly: {_ip}");

                // Verificar se é um endereço de servidor Shelly Cloud
                bool isCloudServer = _ip.Contains(".shelly.cloud");
                
                if (isCloudServer)
                {
                    // Usar a API Cloud para controlar o relé
                    return OpenRelayCloud(doorNumber, true, manualClosing, delay);
                }
                else
                {
                    // Usar a API local para controlar o relé
                    return OpenRelay(doorNumber, true, manualClosing, delay);
                }
            }
            catch (Exception e)
            {
                // _lastError is not changed here, so the text is built from whatever code an
                // earlier failure left; the relay helpers catch their own exceptions, so this
                // catch is reached mainly through failures in LogMessage or the host test.
                _lastErrorString = GetStringFromLastError() + "\n" + e.Message;
                LogMessage("Erro ao acionar porta/relé no dispositivo Shelly: " + _ip, e);
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Switches one local relay with a GET; when credentials are configured the request carries
        /// a Digest header computed from the stored challenge, and on a non-success status it
        /// reconnects once to refresh the challenge and retries before returning the final status.
        /// </summary>
        private bool OpenRelay(int relayIndex, bool openOrClose, bool manualOpen, int time)
        {
            try
            {
                // Converts the 1-based door number to the device's 0-based relay index: door 2
                // becomes relay 1, while door 1, 0 or any negative number becomes relay 0.
                relayIndex = (relayIndex > 0) ? relayIndex - 1 : 0;

                var onOffState = openOrClose ? "on" : "off";
                // A timed request adds the timer in seconds, e.g. time 5 gives "&timer=5"; a
                // manual request adds nothing, so the relay stays in the new state.
                var timerParam = manualOpen ? string.Empty : $"&timer={time}";

                HTTP_Req = $"http://{_ip}:{_port}/relay/{relayIndex}?turn={onOffState}{timerParam}";

                LogMessage(HTTP_Req);
                using (var httpClient = new HttpClient())
                {
                    
                    // Signing only happens when both login and password are non-empty; otherwise
                    // the first request goes out without an Authorization header.
                    if (!string.IsNullOrEmpty(_communicationLogin) && !string.IsNullOrEmpty(_communicationPassword))
                    {
                        // Zero-padded to eight decimal digits, e.g. _nc 1 gives "00000001" and _nc
                        // 12 gives "00000012".
                        var ncHex = _nc.ToString("D8");
                        // Client nonce: the first 8 hex characters of a new GUID, different on
                        // every request.
                        var cnonce = Guid.NewGuid().ToString("N").Substring(0, 8);
                        // HA1 is SHA-256 over login:realm:password; if no challenge has been
                        // stored yet, the null realm and nonce interpolate as empty text.
                        var ha1 = CalculateSHA256Hash($"{_communicationLogin}:{_realm}:{_communicationPassword}");
                        // HA2 covers the method and the exact path plus query; it must match both
                        // the uri field of the header and the URL actually requested, otherwise
                        // the device computes a different digest and rejects the request.
                        var ha2 = CalculateSHA256Hash($"GET:/relay/{relayIndex}?turn={onOffState}{timerParam}");
                        // Final digest SHA-256(HA1:nonce:nc:cnonce:qop:HA2) in lowercase hex, the
                        // form the device compares against.
                        var response = CalculateSHA256Hash($"{ha1}:{_nonce}:{ncHex}:{cnonce}:{_qop}:{ha2}");
                        var authHeader = $"Digest username=\"{_communicationLogin}\", realm=\"{_realm}\", nonce=\"{_nonce}\", uri=\"/relay/{relayIndex}?turn={onOffState}{timerParam}\", algorithm={_algorithm}, qop={_qop}, nc={ncHex}, cnonce=\"{cnonce}\", response=\"{response}\"";
                        // Added to this per-call client's default headers, so it goes with every
                        // request this client sends until cleared.
                        httpClient.DefaultRequestHeaders.Add("Authorization", authHeader);
                        // Incremented after signing so the next request, here or in a later call,
                        // uses the next count with the same nonce.
                        _nc++;
                    }
                    
                    // Set before the first request because HttpClient rejects timeout changes once
                    // it has sent one; the retry below reuses the same client and so the same 5
                    // second limit.
                    httpClient.Timeout = TimeSpan.FromSeconds(5);
                    // A non-success status does not throw; it is checked below, while timeouts and
                    // network errors go to the catch.
                    var response1 = httpClient.GetAsync(HTTP_Req).Result;
                    var resultContent = response1.Content.ReadAsStringAsync().Result;
                    LogMessage($"Comando enviado para relé {relayIndex}: {onOffState}, Resposta: {resultContent}");

                    // Typically a 401 after the device has issued a new nonce, for example after a
                    // reboot, which the stored challenge no longer matches.
                    if (!response1.IsSuccessStatusCode)
                    {
                        LogMessage("Primeira tentativa falhou. Tentando reconectar e tentar novamente...");
                        // Disconnect plus ConnectEthernet fetches a fresh challenge and resets _nc
                        // to 1 before signing again.
                        Disconnect();

                        if (ConnectEthernet())
                        {
                            LogMessage("Reconexão bem-sucedida. Tentando acionar o relé novamente...");
                            // The retry header is built even when credentials are empty, using
                            // empty login and password text.
                            var ncHex2 = _nc.ToString("D8");
                            var cnonce2 = Guid.NewGuid().ToString("N").Substring(0, 8);
                            var ha12 = CalculateSHA256Hash($"{_communicationLogin}:{_realm}:{_communicationPassword}");
                            var ha22 = CalculateSHA256Hash($"GET:/relay/{relayIndex}?turn={onOffState}{timerParam}");
                            var response2 = CalculateSHA256Hash($"{ha12}:{_nonce}:{ncHex2}:{cnonce2}:{_qop}:{ha22}");
                            var authHeader2 = $"Digest username=\"{_communicationLogin}\", realm=\"{_realm}\", nonce=\"{_nonce}\", uri=\"/relay/{relayIndex}?turn={onOffState}{timerParam}\", algorithm={_algorithm}, qop={_qop}, nc={ncHex2}, cnonce=\"{cnonce2}\", response=\"{response2}\"";
                            // Cleared so the stale Authorization header is not sent alongside the
                            // new one.
                            httpClient.DefaultRequestHeaders.Clear();
                            httpClient.DefaultRequestHeaders.Add("Authorization", authHeader2);
                            
                            // Rebuilt because ConnectEthernet overwrote HTTP_Req with the /relay/0
                            // probe URL.
                            HTTP_Req = $"http://{_ip}:{_port}/relay/{relayIndex}?turn={onOffState}{timerParam}";
                            response1 = httpClient.GetAsync(HTTP_Req).Result;
                            resultContent = response1.Content.ReadAsStringAsync().Result;
                            LogMessage($"Segunda tentativa para relé {relayIndex}: {onOffState}, Resposta: {resultContent}");
                            
                            // Incremented after the retry so a later call does not reuse the count
                            // just sent.
                            _nc++;
                        }
                        else
                        {
                            LogMessage("Falha na reconexão. Não foi possível tentar novamente.");
                        }
                    }
                    
                    // Reflects the last attempt: the first response if it succeeded or
                    // reconnection failed, otherwise the retry's response.
                    return response1.IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                // Returns false without setting _lastError or raising ErrorConnectingDevice; the
                // caller's catch is not reached for errors caught here.
                LogMessage($"Erro ao acionar relé {relayIndex}: {ex.Message}", ex);
                return false;
            }
        }

        /// <summary>
        /// Switches one relay through the cloud API with a JSON POST; returns true on a 2xx status
        /// and false on any other status or exception, with the same door-to-channel mapping as
        /// OpenRelay.
        /// </summary>
        private bool OpenRelayCloud(int relayIndex, bool openOrClose, bool manualOpen, int time)
        {
            try
            {
                // Same 1-based to 0-based mapping: door 1 becomes channel 0, and 0 or negative
                // also becomes 0.
                relayIndex = (relayIndex > 0) ? relayIndex - 1 : 0;
                
                // A timed request with time 0 or less also yields 0, which leaves out toggle_after
                // just as a manual request does.
                int toggleAfterSeconds = manualOpen ? 0 : time; // Se manualOpen for true, o relé permanece aberto indefinidamente
                
                // The password is sent as the auth_key query value and the login as the device id
                // in the body.
                HTTP_Req = $"https://{_ip}/v2/devices/api/set/switch?auth_key={_communicationPassword}";
                
                using (var httpClient = new HttpClient())
                {
                    // Definir timeout para evitar espera infinita
                    httpClient.Timeout = TimeSpan.FromSeconds(10);
                    
                    // For door 1, on, time 5 the body is {"id": "<login>", "channel": 0, "on":
                    // true, "toggle_after": 5}; bool.ToString gives "True", hence the ToLower to
                    // produce a JSON literal.
                    var cloudRequestBody = $@"{{
                        ""id"": ""{_communicationLogin}"",
                        ""channel"": {relayIndex},
                        ""on"": {openOrClose.ToString().ToLower()}{(toggleAfterSeconds > 0 ? $@",
                ""toggle_after"": {toggleAfterSeconds}" : "")}
                    }}";
                    
                    var content = new StringContent(cloudRequestBody, System.Text.Encoding.UTF8, "application/json");
                    var response = httpClient.PostAsync(HTTP_Req, content).Result;
                    var resultContent = response.Content.ReadAsStringAsync().Result;
                    
                    LogMessage($"Comando enviado para relé {relayIndex} via Cloud: on={openOrClose}, toggle_after={toggleAfterSeconds}, Resposta: {resultContent}");
                    
                    // The body is only logged, so a 2xx reply that reports an error inside its
                    // JSON still counts as success.
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                // Like OpenRelay, failures are logged only; no error code or event is produced
                // here.
                LogMessage($"Erro ao acionar relé {relayIndex} via Cloud: {ex.Message}", ex);
                return false;
            }
        }

        /// <summary>
        /// Returns the MD5 digest of the UTF-8 bytes as 32 lowercase hex characters, the same
        /// format as the SHA-256 helper below.
        /// </summary>
        private string CalculateMD5Hash(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] inputBytes = Encoding.UTF8.GetBytes(input);
                byte[] hashBytes = md5.ComputeHash(inputBytes);
                // BitConverter gives "AB-CD-..."; removing dashes and lowercasing yields plain
                // lowercase hex.
                return BitConverter.ToString(hashBytes).Replace("-", "").ToLower();
            }
        }

        /// <summary>
        /// Returns 64 lowercase hex characters; the digest computation in OpenRelay chains these
        /// strings, so all three hashes must use this same format for the device to match them.
        /// </summary>
        private string CalculateSHA256Hash(string input)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] inputBytes = Encoding.UTF8.GetBytes(input);
                byte[] hashBytes = sha256.ComputeHash(inputBytes);
                return BitConverter.ToString(hashBytes).Replace("-", "").ToLower();
            }
        }
        
        /// <summary>
        /// Fingerprint reading is not done for this device: the exception is thrown and caught at
        /// once so the catch records ERR_DEVICE_CONNECTION, raises ErrorConnectingDevice and
        /// returns an empty string.
        /// </summary>
        public override string ReadFingerPrint()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_DEVICE_CONNECTION;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return string.Empty;
            }
        }

        /// <summary>
        /// Same throw-and-catch pattern: records ERR_DEVICE_CONNECTION, raises the error event, and
        /// returns an empty DataTable rather than null.
        /// </summary>
        public override DataTable ReadFingerPrintZKUSBv10()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_DEVICE_CONNECTION;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return new DataTable();
            }
        }

        /// <summary>
        /// Does not touch any relay, despite the name; relays are only switched through UnlockDoor.
        /// Records ERR_DEVICE_CONNECTION, raises the error event and returns false.
        /// </summary>
        public override bool SwitchRelay(string idDevice, int doorNumber, bool activate)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_DEVICE_CONNECTION;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// There is no SDK to load; records ERR_UNKNOWN, raises the error event and returns false.
        /// </summary>
        public override bool InitSDK()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Records ERR_UNKNOWN_COMMAND_BLOCK and raises the error event, yet returns true, so a
        /// caller that checks only the result sees success.
        /// </summary>
        public override bool SetAccessPeriodOfTime(DateTime startTime1, DateTime stopTime1, DateTime startTime2, DateTime stopTime2, DateTime startTime3, DateTime stopTime3)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN_COMMAND_BLOCK;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Records ERR_UNKNOWN, raises the error event and returns false without touching any
        /// table.
        /// </summary>
        public override bool RemoveIDFromHashTable(string key)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception)
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// No firmware query is made; callers get an empty string and no error is recorded.
        /// </summary>
        public override string FirmwareVersion()
        {
            return string.Empty;
        }

        public override string ProductCode()
        {
            return string.Empty;
        }

        /// <summary>
        /// No time is sent to the device; returns true without recording anything.
        /// </summary>
        public override bool SetDeviceTime(int timeZoneGMT)
        {
            return true;
        }

        /// <summary>
        /// Real-time reads start and stop as no-ops that report success, so callers switching them
        /// on or off see true with nothing happening.
        /// </summary>
        public override bool StartRealTimeReads()
        {
            return true;
        }

        public override bool StopRealTimeReads()
        {
            return true;
        }

        /// <summary>
        /// Serial connection is not done; records ERR_UNKNOWN, raises the error event and returns
        /// false.
        /// </summary>
        public override bool ConnectCOM()
        {
            try
            {
                throw new Exception();
            }
            catch (Exception)
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Records ERR_UNKNOWN, raises the error event and returns false; no operation is running
        /// to cancel.
        /// </summary>
        public override bool CancelOperation()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Identify mode is not done; records ERR_UNKNOWN, raises the error event and returns
        /// false.
        /// </summary>
        public override bool StartIdentifyMode()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Enrollment is not done; records ERR_UNKNOWN, raises the error event and returns false.
        /// </summary>
        public override bool StartEnroll(int userId, int fingerID)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Records ERR_UNKNOWN, raises the error event and returns false; the enroll data is
        /// discarded.
        /// </summary>
        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Same as the overload above with template bytes, which are also discarded.
        /// </summary>
        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Face data is discarded; records ERR_UNKNOWN, raises the error event and returns false.
        /// </summary>
        public override bool SetFace(int machineNumber, int dwEnrollNumber, int faceIndex, string strFaceData, int length)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Records ERR_UNKNOWN and raises the error event but returns true, so a user sync loop
        /// that checks only the result carries on as if the user had been stored.
        /// </summary>
        public override bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, string startTime, string endTime)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Same as the shorter overload: error recorded and event raised, result true.
        /// </summary>
        public override bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, bool hasAccess, string group, string startTime, string endTime)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Records ERR_UNKNOWN, raises the error event and returns null, so callers must check for
        /// null before reading rows.
        /// </summary>
        public override DataTable GetUserInfo(int dwEnrollNumber)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Returns null after recording the error, unlike the overload below, which returns an
        /// empty table.
        /// </summary>
        public override DataTable GetAllUserInfo()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Returns the table built by AccessUtils.GenerateUserInformationTable instead of null,
        /// after recording ERR_UNKNOWN and raising the error event.
        /// </summary>
        public override DataTable GetAllUserInfo(bool getFingerPrints, bool getFaces, bool getPalm)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return AccessUtils.AccessUtils.GenerateUserInformationTable();
            }
        }

        /// <summary>
        /// Returns -1 as the failure value after recording ERR_UNKNOWN and raising the error event.
        /// </summary>
        public override int GetDeviceInfo(int dwInfo)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return -1;
            }
        }

        /// <summary>
        /// Records ERR_UNKNOWN, raises the error event and returns false.
        /// </summary>
        public override bool Beep(int delayMS)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// The try body only returns true, so the catch cannot run and no error is ever recorded.
        /// </summary>
        public override bool PlaySound(int index)
        {
            try
            {
                return true;
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Same as PlaySound: always true, with the catch never reached.
        /// </summary>
        public override bool ClearLCD()
        {
            try
            {
                return true;
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Text and position are ignored; returns true.
        /// </summary>
        public override bool WriteToLCD(int row, int col, string text)
        {
            try
            {
                return true;
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Returns -1 after recording ERR_UNKNOWN and raising the error event, like GetDeviceInfo.
        /// </summary>
        public override int GetDeviceStatus(int dwInfo)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return -1;
            }
        }

        /// <summary>
        /// No log is read; records ERR_UNKNOWN, raises the error event and returns null.
        /// GetNewRecords also ends here.
        /// </summary>
        public override DataTable GetGeneralLogData(bool byPeriod, DateTime startDate, DateTime endDate)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        public override bool DeleteEnrollData(int dwEnrollnumber, int dwBackupNumber)
        {
            // Shelly devices don't support fingerprint deletion
            // Return true to indicate success even though no action is taken
            return true;
        }

        /// <summary>
        /// Records ERR_UNKNOWN, raises the error event and returns null.
        /// </summary>
        public override DataTable GetEnrollDataStr(int dwEnrollNumber, int dwEMachineNumber, int dwBackupNumber)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Records ERR_UNKNOWN, raises the error event and returns false.
        /// </summary>
        public override bool ClearAdministrators()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// The period arguments are ignored; records ERR_UNKNOWN, raises the error event and
        /// returns false.
        /// </summary>
        public override bool ClearLog(bool byPeriod, DateTime startDate, DateTime endDate)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Records ERR_UNKNOWN, raises the error event and returns false; nothing on the device is
        /// cleared.
        /// </summary>
        public override bool ClearAllData()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Returns true whether enable is true or false; the device is not contacted.
        /// </summary>
        public override bool EnableDevice(bool enable)
        {
            
            return true;
        }

        /// <summary>
        /// Returns nothing, so the error event and _lastError are the only signs the card number
        /// was not stored.
        /// </summary>
        public override void SetCardNumber(int index, uint cardNumber)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
            }
        }
        
        /// <summary>
        /// Records ERR_UNKNOWN, raises the error event and returns false.
        /// </summary>
        public override bool RefreshData()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Records ERR_UNKNOWN, raises the error event and returns false.
        /// </summary>
        public override bool ReleaseMovimentsOnBuffer()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Error recorded and event raised, but returns true.
        /// </summary>
        public override bool SetUserTZ(int enrollNumber, ArrayList timeZoneIds)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Error recorded and event raised, but returns true, so the user's enabled state appears
        /// applied.
        /// </summary>
        public override bool EnableUser(int enrollNumber, bool enable)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Error recorded and event raised, but returns true.
        /// </summary>
        public override bool SetUserGroup(int enrollNumber, string idGroup, int userGroup)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Error recorded and event raised, but returns true.
        /// </summary>
        public override bool SetGroupTZ(int groupId, ArrayList timeZoneIds)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Error recorded and event raised, but returns true.
        /// </summary>
        public override bool SetTZInfo(int timeZoneNumber, Hashtable weekTimeZone)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Error recorded and event raised, but returns true; the templates and face data are
        /// discarded.
        /// </summary>
        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege,
                                                 uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID,
                                                  byte[] faceTemplates)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Same as the overload above, with scheduleGroup also ignored.
        /// </summary>
        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege,
                                                 uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID, int scheduleGroup,
                                                  byte[] faceTemplates)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, string RFIDCardnumber,
                                                    int numberOfFingers, byte[] templates, int cardCustomID, int scheduleGroup, DataTable dtFaces)
        {
            // Shelly devices don't support fingerprint enrollment or face recognition
            // Return true to indicate success even though no action is taken
            return true;
        }

        /// <summary>
        /// Trace: the catch raises the error event once, then calls GetGeneralLogData, which
        /// records ERR_UNKNOWN again, raises a second event and returns null, so callers get null
        /// after two events.
        /// </summary>
        public override DataTable GetNewRecords()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return GetGeneralLogData(false, DateTime.Now, DateTime.Now);
            }
        }

        /// <summary>
        /// Same routing as the other UnlockDoor overload, but manual opening is fixed to false, so
        /// the relay is always sent with a timer of delay seconds (for cloud, only when delay is
        /// above 0).
        /// </summary>
        public override bool UnlockDoor(int delay, int doorNumber)
        {
            try
            {
                LogMessage($"Acionando porta/relé {doorNumber} no dispositivo Shelly: {_ip}");

                // Verificar se é um endereço de servidor Shelly Cloud
                bool isCloudServer = _ip.Contains(".shelly.cloud");
                
                if (isCloudServer)
                {
                    // Usar a API Cloud para controlar o relé
                    return OpenRelayCloud(doorNumber, true, false, delay);
                }
                else
                {
                    // Usar a API local para controlar o relé
                    return OpenRelay(doorNumber, true, false, delay);
                }
            }
            catch (Exception e)
            {
                // As in the other overload, _lastError is left unchanged, so the text reflects an
                // earlier code.
                _lastErrorString = GetStringFromLastError() + "\n" + e.Message;
                LogMessage("Erro ao acionar porta/relé no dispositivo Shelly: " + _ip, e);
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Records ERR_UNKNOWN, raises the error event and returns false.
        /// </summary>
        public override bool ReadCard()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// All schedule values are ignored; error recorded and event raised, but returns true.
        /// </summary>
        public override bool SetTimeZone(string idTimeZone, int Sun1, int Sun2, int Sun3, int Mon1, int Mon2, int Mon3, int Tue1, int Tue2, int Tue3, int Wed1, int Wed2, int Wed3, int Thu1, int Thu2, int Thu3, int Fri1, int Fri2, int Fri3, int Sat1, int Sat2, int Sat3, int Hol1Time1, int Hol1Time2, int Hol1Time3, int Hol2Time1, int Hol2Time2, int Hol2Time3, int Hol3Time1, int Hol3Time2, int Hol3Time3)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception)
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }


        /// <summary>
        /// Error recorded and event raised, but returns true.
        /// </summary>
        public override bool SetUserAuthorize(string idEmployee, string idTimeZone, int AuthorizeDoorId)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception)
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Unlike the other SetEnrollData overloads this one records ERR_DEVICE_CONNECTION; it
        /// raises the error event and returns false.
        /// </summary>
        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege,
                                            string dwEnrollData, int dwPassword, byte[] templateBytes, int versionFingerPrint)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_DEVICE_CONNECTION;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Reports false at once when not marked connected; otherwise sends one GET to the device
        /// root and returns true on any successful response, clearing both flags when the request
        /// fails.
        /// </summary>
        public override bool CheckConnection()
        {
            try
            {
                if (!Connected)
                {
                    return false;
                }
                // Builds a plain-HTTP root URL from _ip and _port for both local and cloud hosts.
                HTTP_Req = $"http://{_ip}:{_port}";

                WebRequest request = WebRequest.Create(HTTP_Req);
                // As in Restart, WebRequest answers any auth challenge itself from the
                // credentials, so a protected device still counts as reachable.
                if (!string.IsNullOrEmpty(_communicationLogin) && !string.IsNullOrEmpty(_communicationPassword))
                {
                    request.Credentials = new NetworkCredential(_communicationLogin, _communicationPassword);
                }            
                // 3000 ms, shorter than the relay and cloud timeouts, so a health check gives up
                // first.
                request.Timeout = 3000;
                request.Method = "GET";
                // Only whether GetResponse succeeds matters; error statuses throw a WebException,
                // and the body is disposed unread.
                using (WebResponse response = request.GetResponse())
                {
                    using (Stream srm = response.GetResponseStream())
                    {

                    }
                }
                return true;

            }
            catch (Exception ex)
            {

                // Any failure, including a timeout or a 401 the credentials could not satisfy,
                // marks the device disconnected, so the next CheckConnection returns false until
                // ConnectEthernet succeeds.
                LogMessage("Erro ao verificar conexão com dispositivo Shelly: " + _ip, ex);
                // O dispositivo não está respondendo, marcar como desconectado
                Connected = false;
                _connected = false;
                return false;
            }
        }

        /// <summary>
        /// Records ERR_UNKNOWN, raises the error event and returns an empty string.
        /// </summary>
        public override string ReadTag()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return "";
            }
        }

        /// <summary>
        /// Records ERR_UNKNOWN, raises the error event and returns false.
        /// </summary>
        public override bool WriteTag(string tagNumber)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Returns null after recording ERR_UNKNOWN and raising the error event, so callers must
        /// check before using the bytes.
        /// </summary>
        public override byte[] StartEnrollWithReturn(int userId, int fingerID)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Records ERR_UNKNOWN, raises the error event and returns an empty string.
        /// </summary>
        public override string ReadCardWithReturn()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ERR_UNKNOWN;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return "";
            }
        }

        /// <summary>
        /// No system information is read; empty string without any error.
        /// </summary>
        public override string ReadSystemInfo()
        {
            return "";
        }

        public override string ReadConfig()
        {
            return "";
        }


        /// <summary>
        /// Network settings are not sent; returns true without contacting the device.
        /// </summary>
        public override bool SetConfigurations(bool dhcp, bool useServer, bool syncTime, string ipAddress, string gateway, string subnetMask, string serverIP, string port)
        {
            return true;
        }

        /// <summary>
        /// The multi-card settings here and in the next two methods are ignored and success is
        /// reported.
        /// </summary>
        public override bool setInbioMultiCard(string index, string doorId, string group1, string group2, string group3, string group4, string group5)
        {
            return true;
        }

        public override bool deleteInbioMultiCard(string index, string group)
        {
            return true;
        }

        public override bool SetPalm(int machineNumber, int dwEnrollNumber, int index, string template)
        {
            return true;
        }

        /// <summary>
        /// strResult is assigned empty because an out parameter must be set before returning true.
        /// </summary>
        public override bool InbioData(int type, string tableName, string data, string filter, string options, out string strResult)
        {
            strResult = "";
            return true;
        }

        public override bool SendInbioInformation()
        {
            return true;
        }

        /// <summary>
        /// No image is taken or written to path; returns an empty string.
        /// </summary>
        public override string ScreenShot(string path)
        {
            return "";
        }

        /// <summary>
        /// The LED panel calls here and below ignore their text, picture and layout arguments and
        /// return true.
        /// </summary>
        public override bool SendTextLedPanel(int window, string text, string color, int font)
        {
            return true;
        }

        public override bool SendStaticTextLedPanel(int window, string text, string color, int font, int width, int height)
        {
            return true;
        }


        public override bool SendPictureLedPanel(int window, int width, int height, string picture)
        {
            return true;
        }

        /// <summary>
        /// The door, auth and system configuration calls here and below change nothing and report
        /// success.
        /// </summary>
        public override bool SupremaRemoveDoor()
        {
            return true;
        }

        public override bool SupremaAddDoor(string doorName, int timeout, int relay, int doorPort, int doorSwitchType)
        {
            return true;
        }

        public override bool SupremaAuthConfig(string authMode, bool useServerMatching, bool useFullAccess, int authTimeout)
        {
            return true;
        }

        public override bool SupremSystemConfig(int timezone, bool syncTime, bool useInterphone, bool keyEncrypted, bool useJobCode, bool useAlphanumericID, int cameraFrequency, bool secureTamper)
        {
            return true;
        }

        /// <summary>
        /// No counter exists to clear; returns true.
        /// </summary>
        public override bool ClearCountPeople()
        {
            return true;
        }
    }
}
