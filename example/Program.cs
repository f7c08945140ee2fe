// The engine's part for the components: builds the scene a user would build and runs its frames on the
// engine stand-in (stubs/).
//   play <playlist> [seconds]: plays an .m3u/.m3u8 or .pls playlist (file path or http(s) URL) once through
//   ping <host>: the ping screen
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Crosstales.DJ;
using Crosstales.DJ.Model;
using Crosstales.DJ.Provider;
using Crosstales.DJ.Set;
using Crosstales.DJ.Util;
using Crosstales.OnlineCheck.Demo;

namespace Crosstales.DJ.Example
{
   public static class Program
   {
      public static int Main(string[] args)
      {
         if (args.Length >= 2 && args[0] == "play")
            return play(args[1], args.Length > 2 ? float.Parse(args[2], CultureInfo.InvariantCulture) : float.MaxValue);

         if (args.Length >= 1 && args[0] == "ping")
            return ping(args.Length > 1 ? args[1] : string.Empty);

         Console.WriteLine("Usage: play <playlist> [seconds] | ping <host>");
         return 1;
      }

      /// <summary>One GameObject with a Turntable, a playlist provider, a RecordSet and a SimplePlayer that plays on start.</summary>
      private static int play(string url, float seconds)
      {
         // A user types a full path into the provider's field.
         if (!url.StartsWith("http://") && !url.StartsWith("https://"))
            url = Path.GetFullPath(url);

         GameObject go = new GameObject("DJ");
         Turntable turntable = go.AddComponent<Turntable>();

         RecordProviderPlaylist provider = go.AddComponent<RecordProviderPlaylist>();
         provider.UseDatabase = false;
         provider.LoadTag = true;
         provider.URL = url;

         RecordSet set = go.AddComponent<RecordSet>();
         set.RecordProviders = new BaseRecordProvider[] { provider };

         SimplePlayer player = go.AddComponent<SimplePlayer>();
         player.Turntable = turntable;
         player.Set = set;
         player.PlayOnStart = true;

         HashSet<Record> started = new HashSet<Record>();
         HashSet<Record> done = new HashSet<Record>();
         bool failed = false;

         player.OnRecordsChange += () => Console.WriteLine($"Records loaded: {player.Records.Count}");
         player.OnErrorProvider += info => failed = true;
         player.OnErrorInfo += (record, info) =>
         {
            Console.WriteLine($"Error: {info}");
            done.Add(record);
         };
         player.OnAudioStart += record =>
         {
            Console.WriteLine($"Start: {record.Artist} - {record.Title}");
            started.Add(record);

            // The last record not yet played ends the endless play.
            if (started.Count >= player.Records.Count)
               player.PlayEndless = false;
         };
         player.OnAudioEnd += record =>
         {
            Console.WriteLine($"End: {record.Artist} - {record.Title}");
            done.Add(record);
         };

         Engine.RunUntil(() => failed || (provider.isReady && done.Count >= player.Records.Count), seconds);

         // Gives the turntable's play-time thread the time to see the end.
         player.Stop();
         Engine.RunFor(0.2f);

         Console.WriteLine($"Records played: {Context.TotalRecordsPlayed}, play time: {Context.TotalPlayTime:N1} s");

         Application.Quit();

         return failed ? 1 : 0;
      }

      /// <summary>The ping screen: a GUIPing with its InputField, Text and Button.</summary>
      private static int ping(string host)
      {
         GameObject go = new GameObject("Ping");
         InputField field = go.AddComponent<InputField>();
         Text result = go.AddComponent<Text>();
         Button button = go.AddComponent<Button>();

         GUIPing gui = go.AddComponent<GUIPing>();
         gui.Hostname = field;
         gui.Result = result;
         gui.CheckButton = button;
         button.onClick.AddListener(gui.Ping);

         Engine.Frame();

         field.text = host;
         button.onClick.Invoke();

         Engine.RunUntil(() => result.text != "<i>Please wait...</i>");

         Console.WriteLine(result.text);

         Application.Quit();

         return 0;
      }
   }
}
