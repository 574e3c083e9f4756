// Stand-in for one relay of a Shelly device: not a rebuild of the device, only the state ShellyConnector drives.
using System.Text.Json.Serialization;
using System.Threading;

namespace ShellyStandIn
{
    public class Relay
    {
        private Timer _timer;

        [JsonPropertyName("ison")]
        public bool IsOn { get; private set; }

        [JsonPropertyName("timer_duration")]
        public int TimerDuration { get; private set; }

        internal void Set(bool on, int timerSeconds)
        {
            lock (this)
            {
                _timer?.Dispose();
                _timer = null;
                IsOn = on;
                TimerDuration = timerSeconds;
                if (timerSeconds > 0)
                {
                    _timer = new Timer(_ => Set(!on, 0), null, timerSeconds * 1000, Timeout.Infinite);
                }
            }
        }
    }
}
