/*
 * Demo UI that pings the host typed into an input field through the PingCheck singleton and shows
 * the round-trip time. Start subscribes to OnPingCompleted, fills the field from Host, and replays
 * PingCheck's last result if one exists. Ping checks platform support and input before starting a
 * ping, results arrive through onPingCompleted, and OnDestroy unsubscribes.
 */
using UnityEngine;
using UnityEngine.UI;
using Crosstales.OnlineCheck.Tool;

namespace Crosstales.OnlineCheck.Demo
{
    /// <summary>GUI for pings.</summary>
    public class GUIPing : MonoBehaviour
    {
        #region Variables

        //Input
        /// <summary>The URL for the ping.</summary>
        public string Host = "google.com";

        //UI
        /// <summary>Hostname as input-field (Unity UI).</summary>
        public InputField Hostname;
        /// <summary>Result as UI-Text (Unity UI).</summary>
        public Text Result;

        public Button CheckButton;
        #endregion

        #region MonoBehaviour methods

        private void Start()
        {
            // Pairs with the unsubscribe in OnDestroy so the singleton does not keep calling a
            // destroyed component.
            PingCheck.Instance.OnPingCompleted += onPingCompleted;

            Hostname.text = Host;

            // A non-empty LastIP is taken as a prior completed ping, so its host, IP and time are
            // shown at once without pinging again.
            if (!string.IsNullOrEmpty(PingCheck.Instance.LastIP))
            {
                onPingCompleted(PingCheck.Instance.LastHost, PingCheck.Instance.LastIP, PingCheck.Instance.LastPingTime);
            }
        }

        private void OnDestroy()
        {
            // Instance can be null here, in which case there is no subscription left to remove.
            if (PingCheck.Instance != null)
            {
                PingCheck.Instance.OnPingCompleted -= onPingCompleted;
            }
        }

        #endregion

        #region Public methods

        /// <summary>Ping the current host.</summary>
        public void Ping()
        {
            if (PingCheck.Instance.isPlatformSupported)
            {
                // Only an empty field is rejected; whitespace or malformed names are passed on to
                // PingCheck.
                if (string.IsNullOrEmpty(Hostname.text))
                {
                    Result.text = "<color=red>Please enter a valid hostname like <i>google.com</i></color>";
                }
                else
                {
                    // This placeholder stays until onPingCompleted overwrites it.
                    Result.text = "<i>Please wait...</i>";

                    PingCheck.Instance.Ping(Hostname.text);
                }

            }
            else
            {
                Result.text = "<color=red>Not supported under WebGL!</color>";
            }
        }

        #endregion

        #region Private methods

        private void onPingCompleted(string host, string ip, float time)
        {
            // time is in seconds and is shown as whole milliseconds with group separators, e.g.
            // 0.0234 becomes 23 ms.
            Result.text = $"{host} ({ip}){System.Environment.NewLine}Round-trip-time: <b>{time * 1000f:N0} ms</b>";
        }

        #endregion
    }
}
