// Stand-in for the game engine (not the engine itself): application, time, logging and math.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace UnityEngine
{
   public enum RuntimePlatform
   {
      OSXEditor,
      OSXPlayer,
      WindowsPlayer,
      WindowsEditor,
      IPhonePlayer,
      Android,
      LinuxPlayer,
      LinuxEditor,
      WebGLPlayer,
      WSAPlayerX86,
      WSAPlayerX64,
      WSAPlayerARM
   }

   public enum NetworkReachability
   {
      NotReachable,
      ReachableViaCarrierDataNetwork,
      ReachableViaLocalAreaNetwork
   }

   /// <summary>The running application.</summary>
   public static class Application
   {
      /// <summary>
      /// Always true in this stub, whereas Unity gives false in the editor outside Play mode.
      /// </summary>
      public static bool isPlaying => true;

      public static bool isEditor => false;

      public static RuntimePlatform platform =>
         RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer :
         RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

      /// <summary>A folder of its own beside the program, made on first use.</summary>
      public static string persistentDataPath => Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "PersistentData")).FullName;

      public static bool runInBackground { get; set; }

      /// <summary>
      /// Any available network counts as a local area network here, so
      /// ReachableViaCarrierDataNetwork never comes back; Unity reports carrier data for mobile
      /// connections.
      /// </summary>
      public static NetworkReachability internetReachability => NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;

      /// <summary>Sends OnApplicationQuit to every script, then destroys the scene.</summary>
      public static void Quit() => Engine.quit();
   }

   /// <summary>Frame time.</summary>
   public static class Time
   {
      private static readonly Stopwatch sinceStartup = Stopwatch.StartNew();

      public static float deltaTime { get; internal set; }

      public static float time { get; internal set; }

      public static int frameCount { get; internal set; }

      /// <summary>
      /// Fixed and read-only in this stub, whereas in Unity this value can be set (0.3333333 is
      /// only its default).
      /// </summary>
      public static float maximumDeltaTime => 0.3333333f;

      public static float realtimeSinceStartup => (float)sinceStartup.Elapsed.TotalSeconds;
   }

   /// <summary>Logs to the console.</summary>
   public static class Debug
   {
      public static void Log(object message, Object context = null) => Console.WriteLine(message);

      public static void LogWarning(object message, Object context = null) => Console.WriteLine("Warning: " + message);

      public static void LogError(object message, Object context = null) => Console.Error.WriteLine("Error: " + message);

      public static void LogException(Exception exception, Object context = null) => Console.Error.WriteLine("Exception: " + exception);
   }

   /// <summary>Assets of the project: the stand-in has none.</summary>
   public static class Resources
   {
      public static T Load<T>(string path) where T : Object => null;
   }

   public static class Mathf
   {
      public const float PI = MathF.PI;

      public static float Abs(float f) => Math.Abs(f);

      public static int Abs(int value) => Math.Abs(value);

      public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;

      public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;

      public static float Clamp01(float value) => Clamp(value, 0f, 1f);

      public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

      public static float Max(float a, float b) => Math.Max(a, b);

      public static float Sqrt(float f) => MathF.Sqrt(f);

      public static float Sin(float f) => MathF.Sin(f);

      public static float Cos(float f) => MathF.Cos(f);

      public static int FloorToInt(float f) => (int)Math.Floor(f);

      public static int CeilToInt(float f) => (int)Math.Ceiling(f);
   }

   public static class Random
   {
      private static readonly System.Random random = new System.Random();

      /// <summary>Integer from min (included) to max (excluded).</summary>
      public static int Range(int min, int max) => max > min ? random.Next(min, max) : min;

      /// <summary>
      /// Never gives max here, since NextDouble stays below 1; Unity's float overload can return
      /// max itself.
      /// </summary>
      public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
   }
}
