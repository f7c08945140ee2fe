/*
 * Gives each test class a common base and a local HTTP server, with test parallelization turned
 * off for the assembly because the tests share static state. The base constructor resets the
 * singleton quitting flag, the global cache, the engine, BasePlayer's static playback counters and
 * the Context statistics, and deletes saved .djdb files, so each test starts from the same state.
 * Dispose runs the engine briefly, resets it and deletes the test's temporary folder. Helpers add
 * components, wait on engine conditions with an assertion, and capture what is written to
 * Console.Error. TestServer picks a free loopback port, serves added texts first and data files
 * otherwise, and keeps the headers of each request it answers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using Crosstales.Common.Util;
using Crosstales.DJ.Util;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Crosstales.DJ.Tests
{
   /// <summary>Base of the tests: a fresh scene on the engine stand-in, empty caches and a temporary folder.</summary>
   public abstract class SceneTest : IDisposable
   {
      /// <summary>
      /// Each test instance gets its own new folder under the system temp directory, named with the
      /// given prefix; Dispose deletes it with all its contents.
      /// </summary>
      protected readonly string Temp = Directory.CreateTempSubdirectory("dj-test").FullName;

      protected SceneTest()
      {
         // This flag is static and outlives any one test instance, so it is set back before the
         // test creates objects.
         SingletonHelper.isQuitting = false;
         GlobalCache.Instance.ClearCache();
         Engine.Reset();
         // The playback counters of a player destroyed while playing stay up, as after a stop of the engine.
         typeof(BasePlayer).GetField("playCount", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
         typeof(BasePlayer).GetField("audioCount", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
         // These Context totals are static, so without clearing them the counts asserted in one
         // test would include playback from earlier tests.
         Context.TotalRecordsPlayed = 0;
         Context.TotalPlayTime = 0;
         Context.AllPlayedRecords.Clear();
         Context.NumberOfCachedData = Context.NumberOfNonCachedData = Context.NumberOfCachedClips = Context.NumberOfNonCachedClips = 0;

         // Files with the .djdb extension in the persistent data path survive between tests, so
         // each one is deleted before the test runs.
         foreach (string file in Directory.GetFiles(Application.persistentDataPath, "*.djdb"))
            File.Delete(file);
      }

      public virtual void Dispose()
      {
         // Gives the turntables' play-time threads the time to see the end of playback.
         Engine.RunFor(0.15f);
         Engine.Reset();
         // The delete is recursive, so it also removes files written by Write or saved by tools
         // into Temp during the test.
         Directory.Delete(Temp, true);
      }

      /// <summary>
      /// Test data is read from a data folder next to the test assembly; TestServer serves files
      /// from the same folder.
      /// </summary>
      protected static string Data(string name) => Path.Combine(AppContext.BaseDirectory, "data", name);

      /// <summary>Writes a text file into the temporary folder.</summary>
      protected string Write(string name, string text)
      {
         // An existing file with the same name is overwritten.
         string path = Path.Combine(Temp, name);
         File.WriteAllText(path, text);
         return path;
      }

      /// <summary>
      /// Each call creates a new GameObject, so two components added this way never share an
      /// object.
      /// </summary>
      protected static T Add<T>(string name = "GameObject") where T : Component => new GameObject(name).AddComponent<T>();

      /// <summary>
      /// Runs the engine until the condition holds and fails the test with "Timed out" if RunUntil
      /// returns false within the timeout, which is 10 by default.
      /// </summary>
      protected static void Wait(Func<bool> condition, float timeout = 10f) => Assert.True(Engine.RunUntil(condition, timeout), "Timed out");

      /// <summary>Runs the action and returns the errors and exceptions that it logged.</summary>
      protected static string Errors(Action action)
      {
         // Console.Error is replaced by a StringWriter only while the action runs. The finally
         // block restores the original writer even if the action throws; the exception then
         // propagates and no log is returned.
         TextWriter error = Console.Error;
         StringWriter log = new StringWriter();
         Console.SetError(log);

         try
         {
            action();
         }
         finally
         {
            Console.SetError(error);
         }

         return log.ToString();
      }
   }

   /// <summary>HTTP server on 127.0.0.1 serving the test data and given texts; it keeps the request headers.</summary>
   public sealed class TestServer : IDisposable
   {
      private readonly HttpListener listener = new HttpListener();
      /// <summary>
      /// Texts given by Add take precedence over data files with the same name, and a later Add
      /// with the same name replaces the earlier text.
      /// </summary>
      private readonly Dictionary<string, string> texts = new Dictionary<string, string>();

      /// <summary>
      /// Holds the header collection of each served request in arrival order; the serving thread
      /// adds to it under a lock on this list.
      /// </summary>
      public readonly List<System.Collections.Specialized.NameValueCollection> Requests = new List<System.Collections.Specialized.NameValueCollection>();
      public readonly string Url;

      public TestServer()
      {
         // Binding to port 0 lets the OS choose a free loopback port, which is read back and
         // released before HttpListener claims it.
         TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);
         tcp.Start();
         Url = $"http://127.0.0.1:{((IPEndPoint)tcp.LocalEndpoint).Port}/";
         tcp.Stop();

         listener.Prefixes.Add(Url);
         listener.Start();
         // A background thread does not keep the process alive, and it loops until the listener
         // stops listening.
         new Thread(serve) { IsBackground = true }.Start();
      }

      public void Add(string name, string text) => texts[name] = text;

      private void serve()
      {
         while (listener.IsListening)
         {
            HttpListenerContext context;

            try
            {
               context = listener.GetContext();
            }
            catch (HttpListenerException)
            {
               // Closing the listener in Dispose makes GetContext throw, which ends the thread.
               return;
            }

            // The path without its leading slash is the lookup key, so /tagged.mp3 looks up
            // tagged.mp3 in both the texts and the data folder.
            string name = context.Request.Url.AbsolutePath.TrimStart('/');
            string path = Path.Combine(AppContext.BaseDirectory, "data", name);
            // An added text wins, then a data file; if neither exists the body is null and the
            // response below is a 404.
            byte[] body = texts.TryGetValue(name, out string text) ? Encoding.UTF8.GetBytes(text) : File.Exists(path) ? File.ReadAllBytes(path) : null;

            lock (Requests)
               Requests.Add(context.Request.Headers);

            context.Response.StatusCode = body == null ? 404 : 200;
            // The length is set for HEAD requests too, so a HEAD request reports the size but gets
            // no body.
            context.Response.ContentLength64 = body?.Length ?? 0;

            if (body != null && context.Request.HttpMethod != "HEAD")
               context.Response.OutputStream.Write(body, 0, body.Length);

            context.Response.Close();
         }
      }

      public void Dispose() => listener.Close();
   }
}
