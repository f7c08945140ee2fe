using System;
using System.Collections;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using Crosstales.Common.Util;

namespace Crosstales.OnlineCheck.Tool
{
   /// <summary>Pings a host.</summary>
   public class PingCheck : Singleton<PingCheck>
   {
      #region Variables

      /// <summary>Time-out of a ping in milliseconds.</summary>
      private const int timeout = 4000;

      #endregion


      #region Properties

      /// <summary>Host of the last ping.</summary>
      public string LastHost { get; private set; }

      /// <summary>IP of the last ping.</summary>
      public string LastIP { get; private set; }

      /// <summary>Round-trip time of the last ping in seconds.</summary>
      public float LastPingTime { get; private set; }

      /// <summary>Checks if pinging is supported on the current platform.</summary>
      public bool isPlatformSupported => !BaseHelper.isWebGLPlatform;

      #endregion


      #region Events

      public delegate void PingCompleted(string host, string ip, float time);

      /// <summary>An event triggered when a ping is completed.</summary>
      public event PingCompleted OnPingCompleted;

      #endregion


      #region Public methods

      /// <summary>Pings a host.</summary>
      /// <param name="hostname">Host to ping.</param>
      public void Ping(string hostname)
      {
         StartCoroutine(ping(hostname));
      }

      #endregion


      #region Private methods

      private IEnumerator ping(string hostname)
      {
         // Resolving and pinging run off the main thread; the result is handed on here.
         Task<PingReply> task = Task.Run(() =>
         {
            IPAddress[] addresses = Dns.GetHostAddresses(hostname);
            IPAddress address = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses.First();

            using (System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping())
            {
               return ping.Send(address, timeout);
            }
         });

         do
         {
            yield return null;
         }
         while (!task.IsCompleted);

         if (task.IsFaulted || task.Result.Status != IPStatus.Success)
         {
            Debug.LogWarning($"Ping to '{hostname}' failed: {(task.IsFaulted ? task.Exception?.GetBaseException().Message : task.Result.Status.ToString())}", this);
         }
         else
         {
            LastHost = hostname;
            LastIP = task.Result.Address.ToString();
            LastPingTime = task.Result.RoundtripTime / 1000f;

            OnPingCompleted?.Invoke(LastHost, LastIP, LastPingTime);
         }
      }

      #endregion
   }
}
