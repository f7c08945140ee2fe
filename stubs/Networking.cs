// Stand-in for the game engine (not the engine itself): web requests, and the engine's own audio decoders
// for downloaded files (WAV and AIFF read directly, MPEG through NLayer, OGGVORBIS through NVorbis; the tracker
// formats XM, IT, MOD and S3M give no clip, since those decoders of the engine are not rebuilt here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
   /// <summary>An operation that a coroutine can wait for.</summary>
   public class AsyncOperation
   {
      /// <summary>
      /// Only completion is tracked in this stub, whereas Unity's AsyncOperation also reports
      /// progress and raises a completed event.
      /// </summary>
      private volatile bool done;

      public bool isDone
      {
         get => done;
         internal set => done = value;
      }
   }
}

namespace UnityEngine.Networking
{
   public class UnityWebRequestAsyncOperation : AsyncOperation
   {
   }

   /// <summary>A request for an http(s) URL, a file:// URL or a plain file path, sent off the main thread.</summary>
   public class UnityWebRequest : IDisposable
   {
      #region Variables

      public enum Result
      {
         InProgress,
         Success,
         ConnectionError,
         ProtocolError,
         DataProcessingError
      }

      private static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
      private readonly string url;
      private readonly HttpMethod method;
      private readonly Dictionary<string, string> responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

      #endregion


      #region Properties

      /// <summary>Time-out in seconds (0: none).</summary>
      public int timeout { get; set; }

      public DownloadHandler downloadHandler { get; set; }

      public Result result { get; private set; } = Result.InProgress;

      public string error { get; private set; }

      #endregion


      #region Constructors

      private UnityWebRequest(string url, HttpMethod method)
      {
         this.url = url;
         this.method = method;
      }

      #endregion


      #region Public methods

      public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, HttpMethod.Get) { downloadHandler = new DownloadHandlerBuffer() };

      public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, HttpMethod.Head);

      public UnityWebRequestAsyncOperation SendWebRequest()
      {
         UnityWebRequestAsyncOperation operation = new UnityWebRequestAsyncOperation();

         Task.Run(() =>
         {
            try
            {
               send();
            }
            catch (Exception ex)
            {
               error = ex.Message;
               result = Result.ConnectionError;
            }
            finally
            {
               operation.isDone = true;
            }
         });

         return operation;
      }

      public string GetResponseHeader(string name) => responseHeaders.TryGetValue(name, out string value) ? value : null;

      /// <summary>
      /// Does nothing in this stub, whereas Unity frees the request's native resources and by
      /// default disposes its download handler.
      /// </summary>
      public void Dispose()
      {
      }

      #endregion


      #region Private methods

      private void send()
      {
         byte[] data = null;

         if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
         {
            using (CancellationTokenSource cts = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource())
            using (HttpResponseMessage response = client.Send(new HttpRequestMessage(method, url), cts.Token))
            {
               foreach (var header in response.Headers.Concat(response.Content.Headers))
                  responseHeaders[header.Key] = string.Join(",", header.Value);

               if (!response.IsSuccessStatusCode)
               {
                  error = $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}";
                  result = Result.ProtocolError;
                  return;
               }

               data = response.Content.ReadAsByteArrayAsync(cts.Token).Result;
            }
         }
         else
         {
            string path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? new Uri(url).LocalPath : url;

            if (!File.Exists(path))
            {
               error = "Cannot connect to destination host";
               result = Result.ConnectionError;
               return;
            }

            data = File.ReadAllBytes(path);
            responseHeaders["Content-Length"] = data.Length.ToString();
         }

         if (method != HttpMethod.Head)
            downloadHandler?.receive(data);

         result = Result.Success;
      }

      #endregion
   }

   /// <summary>Holds the downloaded data.</summary>
   public class DownloadHandler
   {
      public byte[] data { get; private set; }

      public string text => data == null ? null : Encoding.UTF8.GetString(data);

      internal virtual void receive(byte[] bytes)
      {
         data = bytes;
      }
   }

   public class DownloadHandlerBuffer : DownloadHandler
   {
   }

   public static class UnityWebRequestMultimedia
   {
      public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
      {
         UnityWebRequest www = UnityWebRequest.Get(uri);
         www.downloadHandler = new DownloadHandlerAudioClip(audioType);

         return www;
      }
   }

   /// <summary>Decodes the downloaded file into a clip held in memory.</summary>
   public class DownloadHandlerAudioClip : DownloadHandler
   {
      private readonly AudioType type;
      private AudioClip clip;

      public DownloadHandlerAudioClip(AudioType audioType)
      {
         type = audioType;
      }

      public static AudioClip GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAudioClip)?.clip;

      internal override void receive(byte[] bytes)
      {
         base.receive(bytes);

         try
         {
            clip = AudioDecoder.Decode(bytes, type);
         }
         catch (Exception ex)
         {
            Debug.LogWarning("Could not decode audio: " + ex.Message);
         }
      }
   }
}
