// Stand-in for the host program's DeviceConnections library: not the real one, only what ShellyConnector uses.
using System;

namespace DeviceConnections
{
    public class DeviceConnErrorEventArgs : EventArgs
    {
        public DeviceConnErrorEventArgs(string idDevice, string name, string ip, DateTime date, string errorText)
        {
            IdDevice = idDevice;
            Name = name;
            Ip = ip;
            Date = date;
            ErrorText = errorText;
        }

        public string IdDevice { get; }
        public string Name { get; }
        public string Ip { get; }
        public DateTime Date { get; }
        public string ErrorText { get; }
    }
}
