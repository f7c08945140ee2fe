using System;
using System.Net;

namespace Crosstales.Common.Util
{
   /// <summary>WebClient with a time-out and a connection limit.</summary>
   public class CTWebClient : WebClient
   {
      #region Variables

      private readonly int timeout;
      private readonly int connectionLimit;

      #endregion


      #region Constructors

      /// <summary>Constructor.</summary>
      /// <param name="timeout">Time-out in milliseconds.</param>
      /// <param name="connectionLimit">Maximal number of connections per host.</param>
      public CTWebClient(int timeout, int connectionLimit)
      {
         this.timeout = timeout;
         this.connectionLimit = connectionLimit;
      }

      #endregion


      #region Public methods

      /// <summary>Returns the request for an URI with the time-out and connection limit of this client.</summary>
      /// <param name="uri">URI of the request.</param>
      /// <returns>Request for the URI.</returns>
      public WebRequest CTGetWebRequest(string uri)
      {
         WebRequest request = GetWebRequest(new Uri(uri));
         request.Timeout = timeout;

         if (request is HttpWebRequest http)
            http.ServicePoint.ConnectionLimit = connectionLimit;

         return request;
      }

      #endregion
   }
}
