using System;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;

namespace Crosstales.Common.Util
{
   /// <summary>Helper for networking.</summary>
   public static class NetworkHelper
   {
      #region Properties

      /// <summary>Checks if an Internet connection is available.</summary>
      public static bool isInternetAvailable => Application.internetReachability != NetworkReachability.NotReachable;

      #endregion


      #region Public methods

      /// <summary>Returns the URL of a file path; an http, https or file URL stays as it is.</summary>
      /// <param name="path">File path or URL.</param>
      /// <returns>URL of the file.</returns>
      public static string ValidURLFromFilePath(string path)
      {
         if (string.IsNullOrEmpty(path) || path.CTStartsWith("http://") || path.CTStartsWith("https://") || path.CTStartsWith("file://"))
            return path;

         string fullPath = Path.GetFullPath(path).Replace('\\', '/');

         return (fullPath.StartsWith("/") ? "file://" : "file:///") + fullPath;
      }

      /// <summary>Accepts a certificate without policy errors and refuses any other.</summary>
      public static bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
      {
         if (sslPolicyErrors == SslPolicyErrors.None)
            return true;

         Debug.LogError("Certificate refused (" + sslPolicyErrors + "): " + certificate?.Subject);

         return false;
      }

      #endregion
   }
}
