/*
 * Drives SimplePlayer components over one RecordSet, which is fed by a playlist provider, and logs
 * every audio start as "player:record". From that log the tests check play order, Previous and
 * Next, filters, random and endless play, and that a failing record is skipped. They also check
 * that Stop within the start delay holds, and that RecordFader hands play back and forth between
 * two players. xUnit builds a new instance for each test, so the constructor gives each test a
 * fresh set.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Crosstales.DJ.Model;
using Crosstales.DJ.Provider;
using Crosstales.DJ.Set;
using Crosstales.DJ.Tool;
using Xunit;
using Record = Crosstales.DJ.Model.Record;

namespace Crosstales.DJ.Tests
{
   public class PlayerTests : SceneTest
   {
      /// <summary>
      /// Shared by every player that one test creates. The test gives the set its records through
      /// the provider built in the constructor.
      /// </summary>
      private readonly RecordSet set;
      /// <summary>
      /// Entries look like "P:tagged.mp3". The handler added in player() appends them in start
      /// order.
      /// </summary>
      private readonly List<string> started = new List<string>();

      /// <summary>A RecordSet over a playlist of three records.</summary>
      public PlayerTests()
      {
         string playlist = Write("list.m3u", string.Join("\n", Data("tagged.mp3"), Data("Artist_Name-Song_Title.mp3"), Data("tagged.ogg")));

         GameObject go = new GameObject("Set");
         RecordProviderPlaylist provider = go.AddComponent<RecordProviderPlaylist>();
         // With the database off, the records come only from the playlist file. A database saved
         // earlier would otherwise feed the set.
         provider.UseDatabase = false;
         provider.URL = playlist;

         set = go.AddComponent<RecordSet>();
         set.RecordProviders = new BaseRecordProvider[] { provider };
      }

      /// <summary>
      /// Adds a SimplePlayer with a Turntable on the same GameObject and points it at the shared
      /// set. The name prefix lets the fader test tell two players apart in the log.
      /// </summary>
      private SimplePlayer player(string name)
      {
         SimplePlayer result = Add<SimplePlayer>(name);
         result.Turntable = result.gameObject.AddComponent<Turntable>();
         result.Set = set;
         result.OnAudioStart += r => started.Add(name + ":" + r.Name);

         return result;
      }

      [Fact]
      public void PlaysSetEndlesslyInOrderAndFiltered()
      {
         SimplePlayer sp = player("P");
         List<Record> changes = new List<Record>();
         sp.OnRecordChange += changes.Add;
         sp.PlayOnStart = true;

         // PlayOnStart starts the first record once the records are loaded, then endless play goes on.
         Wait(() => started.Count == 2);
         // The set plays in name order, so the capital-A file comes before tagged.mp3. The test
         // waits for two starts only, so tagged.ogg is not reached yet.
         Assert.Equal(new[] { "P:Artist_Name-Song_Title.mp3", "P:tagged.mp3" }, started);
         // Substring(2) strips the "P:" prefix, so OnRecordChange must name the same records in
         // the same order as the starts.
         Assert.Equal(started.Select(s => s.Substring(2)), changes.Select(r => r.Name));

         Engine.RunFor(0.1f);
         sp.Previous();
         Wait(() => started.Count == 3);
         Assert.Equal("P:Artist_Name-Song_Title.mp3", started[2]);

         // Only tagged.ogg passes this filter, so Next lands on it whatever is current.
         sp.Filter = new RecordFilter { Format = "ogg" };
         Engine.RunFor(0.4f);
         sp.Next();
         Wait(() => started.Count == 4);
         Assert.Equal("P:tagged.ogg", started[3]);

         sp.Filter = new RecordFilter();
         sp.PlayRandom = true;
         Engine.RunFor(0.4f);
         // The expected record is the one after the current random index, wrapping over three
         // records. For example, index 2 gives (2 + 1) % 3 = 0.
         Record next = sp.RandomRecords[(sp.CurrentRandomRecordIndex + 1) % 3];
         sp.Next();
         Wait(() => started.Count == 5);
         Assert.Equal("P:" + next.Name, started[4]);

         // With endless play off, playback ends after the current record. The further 0.5 s then
         // shows that no fifth record starts, so the count stays at 5.
         sp.PlayEndless = false;
         Wait(() => !sp.isPlayback);
         Engine.RunFor(0.5f);
         Assert.Equal(5, started.Count);
      }

      [Fact]
      public void EndlessPlaySkipsRecordThatFails()
      {
         // The missing record sorts last, so it comes up after a record ends.
         Write("list.m3u", string.Join("\n", Data("tagged.mp3"), Data("unknown.mp3")));
         // The rewritten list.m3u is the file that the constructor's provider points at, so the
         // set loads these two records instead of the three.
         SimplePlayer sp = player("P");
         sp.PlayOnStart = true;

         Wait(() => started.Count == 2);
         // unknown.mp3 fails and is skipped, so play wraps round to tagged.mp3 and it starts
         // twice.
         Assert.Equal(new[] { "P:tagged.mp3", "P:tagged.mp3" }, started);
      }

      [Fact]
      public void StopDuringTheStartDelayKeepsPlayerStopped()
      {
         SimplePlayer sp = player("P");
         Wait(() => set.isReady);

         // Play starts the turntable only after Constants.INVOKE_DELAY; a Stop within it holds.
         sp.Play();
         sp.Stop();
         Engine.RunFor(0.5f);
         // No start may appear, even after the delay has long passed.
         Assert.Empty(started);
      }

      [Fact]
      public void FaderCrossfadesToTheOtherPlayer()
      {
         // Three records of 3.5 s, longer than a fade.
         string[] files = new[] { "a.ogg", "b.ogg", "c.ogg" }.Select(name => Path.Combine(Temp, name)).ToArray();
         foreach (string file in files)
            File.Copy(Data("long.ogg"), file);
         Write("list.m3u", string.Join("\n", files));

         SimplePlayer a = player("A");
         SimplePlayer b = player("B");
         // The fader sits on A's GameObject and links both players with a 2 s fade.
         RecordFader fader = a.gameObject.AddComponent<RecordFader>();
         fader.PlayerA = a;
         fader.PlayerB = b;
         fader.FadeTime = 2f;
         Engine.RunUntil(() => set.isReady);

         a.Play();
         Wait(() => b.isAudioPlaying);
         Engine.RunFor(0.3f);

         Assert.True(fader.isFading);
         Assert.InRange(a.Source.volume, 0.01f, 0.99f);
         Assert.InRange(b.Source.volume, 0.01f, 0.99f);
         // A starts a.ogg and B takes the next record, b.ogg, while both volumes are part way
         // through the fade.
         Assert.Equal(new[] { "A:a.ogg", "B:b.ogg" }, started);

         Wait(() => !fader.isFading);
         // Once the fade ends, both volumes are back at 1.
         Assert.Equal((1f, 1f), (a.Source.volume, b.Source.volume));

         // Each fade hands over to the other player, which plays on to the next fade.
         Wait(() => started.Count == 4);
         // The players alternate, each taking the set's next record, and after c.ogg the order
         // wraps to a.ogg.
         Assert.Equal(new[] { "A:a.ogg", "B:b.ogg", "A:c.ogg", "B:a.ogg" }, started);

         // A fade started during the other one takes over from it, and the fades go on.
         fader.FadeA();
         Wait(() => started.Count == 6);
         // The sixth start must come from B, so the forced FadeA left the alternation going.
         Assert.StartsWith("B:", started[5]);
      }
   }
}
