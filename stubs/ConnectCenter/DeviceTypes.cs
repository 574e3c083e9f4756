// Stand-in for the host program's DeviceConnections library: not the real one, only the members ShellyConnector uses.
namespace DeviceConnections
{
    public enum DevicesType
    {
        SHELLY
    }

    public enum TimeTrackDevicesType
    {
        SHELLY
    }

    public enum LastError
    {
        ERR_UNKNOWN,
        ERR_DEVICE_CONNECTION,
        ERR_SOCKET_ERROR,
        ERR_UNKNOWN_COMMAND_BLOCK
    }
}
