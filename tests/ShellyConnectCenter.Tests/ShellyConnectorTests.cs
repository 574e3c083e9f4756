using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using DeviceConnections;
using ShellyStandIn;
using Xunit;

namespace ShellyConnectCenter.Tests
{
    internal static class Connectors
    {
        /// <summary>
        /// Only id "7", name "Porta principal", ip, port, login and password carry values; every
        /// other flag is false or zero and the location is empty. The id and name are what the
        /// error-event assertions expect back.
        /// </summary>
        public static ShellyConnector.ShellyConnector Create(string ip, int port, string login, string password)
        {
            return new ShellyConnector.ShellyConnector("7", "Porta principal", "", ip, port, true, login, password,
                                                       false, false, false, false, false, false, 0, false, 0, 0, 0, false, false, 0, false);
        }
    }

    public class LocalShellyTests : IDisposable
    {
        private readonly ShellyDevice _device = new ShellyDevice("shellyplus1-test", "admin", "secret");

        public LocalShellyTests()
        {
            // Port 0 lets Kestrel choose a free port, and Start reads the bound port back into
            // _device.Port for Connected to use. No auth key is given, so no HTTPS listener is
            // opened despite the default cloud port of 443.
            _device.Start(0);
        }

        public void Dispose()
        {
            _device.Dispose();
        }

        /// <summary>
        /// The wrong-password test passes "wrong" through here, so it relies on ConnectEthernet
        /// still returning true and the rejection showing up only on UnlockDoor.
        /// </summary>
        private ShellyConnector.ShellyConnector Connected(string password = "secret")
        {
            var connector = Connectors.Create("127.0.0.1", _device.Port, "admin", password);
            Assert.True(connector.ConnectEthernet());
            return connector;
        }

        [Fact]
        public void ConnectEthernet_ThenDisconnect()
        {
            var connector = Connected();
            Assert.True(connector.Connected);

            Assert.True(connector.Disconnect());
            Assert.False(connector.Connected);
        }

        [Fact]
        public void ConnectEthernet_WhereNothingListens_IsFalse()
        {
            // Binding port 0 and stopping the listener straight away gives a port that was free a
            // moment before, so nothing should answer there.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var connector = Connectors.Create("127.0.0.1", port, "admin", "secret");

            Assert.False(connector.ConnectEthernet());
            Assert.False(connector.Connected);
        }

        [Fact]
        public void UnlockDoor_Timed_TurnsRelayOnWithTimer()
        {
            Assert.True(Connected().UnlockDoor(5, 2));

            Assert.True(_device.Relays[1].IsOn);
            Assert.Equal(5, _device.Relays[1].TimerDuration);
        }

        [Fact]
        public void UnlockDoor_ManualClosing_HoldsRelayWithoutTimer()
        {
            // With manualClosing true the 5-second delay is not used: relay 0 (door 1) stays on
            // and its TimerDuration stays 0.
            Assert.True(Connected().UnlockDoor("7", 5, 1, true));

            Assert.True(_device.Relays[0].IsOn);
            Assert.Equal(0, _device.Relays[0].TimerDuration);
        }

        [Fact]
        public void UnlockDoor_WrongPassword_IsFalse()
        {
            Assert.False(Connected("wrong").UnlockDoor(5, 2));

            Assert.False(_device.Relays[1].IsOn);
        }

        [Fact]
        public void UnlockDoor_AfterDeviceForgotNonce_ReconnectsAndRetries()
        {
            var connector = Connected();
            Assert.True(connector.Restart());

            Assert.True(connector.UnlockDoor(5, 2));
            Assert.True(_device.Relays[1].IsOn);
        }

        [Fact]
        public void Restart_RebootsAndDisconnects()
        {
            var connector = Connected();

            Assert.True(connector.Restart());

            Assert.Equal(1, _device.Reboots);
            Assert.False(connector.Connected);
        }

        [Fact]
        public void Restart_WhenDeviceDoesNotAnswer_ReportsSocketError()
        {
            var connector = Connected();
            DeviceConnErrorEventArgs reported = null;
            connector.ErrorConnectingDevice += (sender, e) => reported = e;
            // Stopping the host here leaves nothing answering at the connector's address. The
            // class Dispose then calls Dispose a second time.
            _device.Dispose();

            Assert.False(connector.Restart());

            Assert.Equal("7", reported.IdDevice);
            // The event carries the connector's id and a text beginning with the socket-error
            // message from GetStringFromLastError.
            Assert.StartsWith("Erro de comunicação (socket)", reported.ErrorText);
        }

        [Fact]
        public void CheckConnection_TrueWhileDeviceAnswers_ThenFalseAndDisconnected()
        {
            var connector = Connected();
            Assert.True(connector.CheckConnection());

            _device.Dispose();

            // Once the device is gone, the check fails and also clears Connected.
            Assert.False(connector.CheckConnection());
            Assert.False(connector.Connected);
        }
    }

    public class CloudFixture : IDisposable
    {
        public CloudFixture()
        {
            // The property initializer below runs before this body, so Device already exists here.
            // Both ports are 0, so Kestrel picks them. The auth key makes Start open the HTTPS
            // cloud listener and trust its certificate.
            Device.Start(0, 0);
        }

        /// <summary>
        /// Only "cloud-key" matters on the cloud path. The Digest user and password apply to the
        /// local HTTP API only.
        /// </summary>
        public ShellyDevice Device { get; } = new ShellyDevice("shellyplus1-cloud", "admin", "secret", "cloud-key");

        public void Dispose()
        {
            Device.Dispose();
        }
    }

    public class CloudShellyTests : IClassFixture<CloudFixture>
    {
        private readonly ShellyDevice _device;

        public CloudShellyTests(CloudFixture fixture)
        {
            _device = fixture.Device;
        }

        private ShellyConnector.ShellyConnector Connector(string authKey = "cloud-key")
        {
            // The cloud port is picked at run time, so it travels inside the ip string and the
            // port argument is 0. The device id goes in as the login and the auth key as the
            // password.
            return Connectors.Create($"eu.shelly.cloud.localhost:{_device.CloudPort}", 0, _device.DeviceId, authKey);
        }

        [Fact]
        public void ConnectEthernet_ThroughCloud()
        {
            var connector = Connector();

            Assert.True(connector.ConnectEthernet());
            Assert.True(connector.Connected);
        }

        [Fact]
        public void ConnectEthernet_ThroughCloud_WrongKey_IsFalse()
        {
            var connector = Connector("wrong-key");

            Assert.False(connector.ConnectEthernet());
            Assert.False(connector.Connected);
        }

        [Fact]
        public void UnlockDoor_ThroughCloud_Timed_SetsToggleAfter()
        {
            Assert.True(Connector().UnlockDoor(5, 2));

            Assert.True(_device.Relays[1].IsOn);
            Assert.Equal(5, _device.Relays[1].TimerDuration);
        }

        [Fact]
        public void UnlockDoor_ThroughCloud_ManualClosing_LeavesOutToggleAfter()
        {
            // With manual closing, toggle_after is left out of the request. The cloud handler then
            // uses 0, so relay 0 stays on with no timer.
            Assert.True(Connector().UnlockDoor("7", 5, 1, true));

            Assert.True(_device.Relays[0].IsOn);
            Assert.Equal(0, _device.Relays[0].TimerDuration);
        }
    }

    public class UnsupportedOperationTests
    {
        [Fact]
        public void GetAllUserInfo_ReportsErrorToHost_AndReturnsEmptyUserTable()
        {
            var connector = Connectors.Create("127.0.0.1", 80, "admin", "secret");
            DeviceConnErrorEventArgs reported = null;
            connector.ErrorConnectingDevice += (sender, e) => reported = e;

            var users = connector.GetAllUserInfo(false, false, false);

            // The result has no rows but still has the user-information columns, such as
            // EnrollNumber.
            Assert.Empty(users.Rows);
            Assert.Contains("EnrollNumber", users.Columns.Cast<System.Data.DataColumn>().Select(column => column.ColumnName));
            Assert.Equal("7", reported.IdDevice);
            Assert.Equal("Porta principal", reported.Name);
            Assert.Equal("127.0.0.1", reported.Ip);
            // The event text matches the connector's last error as read after the call.
            Assert.Equal(connector.GetStringFromLastError(), reported.ErrorText);
        }
    }
}
