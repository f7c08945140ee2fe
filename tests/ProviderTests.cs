/*
 * Checks RecordProviderPlaylist reading M3U and PLS files, whether local, relative or served over
 * HTTP. It also checks the provider's error event for a missing file and its record database:
 * save, load, persistence across Application.Quit and Engine.Reset, and deletion.
 * RecordProviderClip has to turn clips into records. RecordSet and DJSet have to unite their
 * providers' or sets' records into one sorted list without duplicates. RecordSet queries are
 * checked with a small M3U whose ratings, years, bitrates and sizes are set by the test: filters,
 * counts, totals, sorting, index and hash lookup, Next and Previous, random order, and filter
 * change events.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Crosstales.DJ.Model;
using Crosstales.DJ.Provider;
using Crosstales.DJ.Set;
using Xunit;
using Record = Crosstales.DJ.Model.Record;

namespace Crosstales.DJ.Tests
{
   public class ProviderTests : SceneTest
   {
      /// <summary>
      /// With the database off, each provider reads its playlist file alone and ignores records
      /// saved by another test.
      /// </summary>
      private static RecordProviderPlaylist provider(string url)
      {
         RecordProviderPlaylist result = Add<RecordProviderPlaylist>("Provider");
         result.UseDatabase = false;
         result.URL = url;

         return result;
      }

      /// <summary>
      /// The set goes on the first provider's GameObject, so at least one provider is needed, or
      /// providers[0] throws. The helper returns only once the set and every provider are ready.
      /// </summary>
      private static RecordSet set(params BaseRecordProvider[] providers)
      {
         RecordSet result = providers[0].gameObject.AddComponent<RecordSet>();
         result.RecordProviders = providers;
         Wait(() => result.isReady && providers.All(p => p.isReady));

         return result;
      }

      [Fact]
      public void ReadsPlaylists()
      {
         // A path relative to Temp, where Write puts the playlist, checks that M3U entries resolve
         // against the playlist's folder. The assertion below expects Path.Combine(Temp,
         // relative).
         string relative = Path.GetRelativePath(Temp, Data("tagged.mp3"));
         // Each #EXTINF line gives the duration in seconds and the title of the entry that follows
         // it, and the blank line between entries yields no record.
         RecordProviderPlaylist m3u = provider(Write("list.m3u", $"#EXTM3U\n#EXTINF:215,Artist - Title\n{relative}\n\n#EXTINF:3,Other\n{Data("tone.wav")}\n"));
         RecordProviderPlaylist pls = provider(Write("list.pls", $"[playlist]\nFile1={Data("tagged.ogg")}\nLength1=7\nTitle1=Ogg\nFile2={Data("tone.wav")}\nNumberOfEntries=2\n"));
         // Without the "[playlist]" header this .pls gives no records, even though it has a File1
         // line.
         RecordProviderPlaylist notPls = provider(Write("not.pls", $"File1={Data("tone.wav")}\n"));
         List<string> errors = new List<string>();
         // No file exists at this path, so the provider raises OnErrorProvider. The message start
         // is checked at the end.
         RecordProviderPlaylist missing = provider(Path.Combine(Temp, "missing.m3u"));
         missing.OnErrorProvider += errors.Add;

         using (TestServer server = new TestServer())
         {
            // The server serves this playlist text under web.m3u, and the playlist's single entry
            // points back at the server.
            server.Add("web.m3u", server.Url + "tagged.mp3\n");
            RecordProviderPlaylist web = provider(server.Url + "web.m3u");

            // The wait stays inside the using block so the server is still up while the web
            // playlist loads.
            Wait(() => m3u.isReady && pls.isReady && notPls.isReady && web.isReady && errors.Count > 0);

            // A remote entry stays a URL and is not combined with a local folder.
            Assert.Equal(server.Url + "tagged.mp3", web.Records.Single().FilePath);
         }

         Assert.Equal(new[] { Path.Combine(Temp, relative), Data("tone.wav") }, m3u.Records.Select(r => r.FilePath));
         Assert.Equal(new[] { "Artist - Title", "Other" }, m3u.Records.Select(r => r.Title));
         Assert.Equal(new[] { 215f, 3f }, m3u.Records.Select(r => r.Duration));

         Assert.Equal(new[] { Data("tagged.ogg"), Data("tone.wav") }, pls.Records.Select(r => r.FilePath));
         // Title1 and Length1 belong to the first record; the second has only File2.
         Assert.Equal(("Ogg", 7f), (pls.Records[0].Title, pls.Records[0].Duration));

         Assert.Empty(notPls.Records);
         Assert.StartsWith("Could not load playlist file: '" + Path.Combine(Temp, "missing.m3u"), errors.Single());
      }

      [Fact]
      public void KeepsRecordsAndUrlInDatabase()
      {
         string playlist = Write("list.m3u", Data("tagged.mp3") + "\n" + Data("tone.wav"));
         RecordProviderPlaylist first = provider(playlist);
         Wait(() => first.isReady);

         List<Record> saved = first.Records.ToList();
         string file = Path.Combine(Temp, "records.djdb");
         // Saving and loading again must give equal records, but as new instances with their
         // titles kept.
         first.SaveDB(file);
         first.LoadDB(file);
         Assert.Equal(saved, first.Records);
         Assert.NotSame(saved[0], first.Records[0]);
         Assert.Equal(saved[0].Title, first.Records[0].Title);

         // Records saved on quit, and the URL kept, are what the next start reads.
         first.UseDatabase = true;
         Application.Quit();
         // Engine.Reset clears the scene, so the provider added next is new. It still gets the
         // playlist URL, which the test never sets on it.
         Engine.Reset();

         RecordProviderPlaylist next = Add<RecordProviderPlaylist>();
         Assert.Equal(playlist, next.URL);
         Wait(() => next.isReady);
         Assert.Equal(saved, next.Records);
         // The database saved on quit exists and is where next takes its records from.
         Assert.True(next.hasDBFile);

         // Without the database the records come from the playlist again.
         next.DeleteDB();
         Assert.False(next.hasDBFile);
         // DeleteDB clears the records at once, and the wait shows them reloading from the
         // playlist.
         Assert.Empty(next.Records);
         Wait(() => next.isReady);
         Assert.Equal(saved, next.Records);
      }

      [Fact]
      public void ClipProviderMakesRecords()
      {
         RecordProviderClip clips = Add<RecordProviderClip>("Clips");
         // The null entry is skipped, so two records come out. The index of the "two" clip
         // therefore shifts from 2 in Clips to 1 in Records.
         clips.Clips = new List<AudioClip> { AudioClip.Create("one", 100, 1, 44100, false), null, AudioClip.Create("two", 100, 1, 44100, false) };
         Wait(() => clips.isReady);

         Assert.Equal(new[] { "one", "two" }, clips.Records.Select(r => r.Name));
         Assert.Equal(clips.Clips[2], clips.Records[1].Clip);
      }

      [Fact]
      public void SetsUniteRecords()
      {
         // tagged.mp3 is in both playlists, yet the set holds it once, sorted by name, so four
         // entries give three records. The DJSet adds tone.aif from the second set, giving four.
         RecordSet one = set(provider(Write("b.m3u", Data("tone.wav") + "\n" + Data("tagged.mp3"))), provider(Write("a.m3u", Data("tagged.mp3") + "\n" + Data("tagged.ogg"))));
         RecordSet two = set(provider(Write("c.m3u", Data("tone.aif"))));
         DJSet dj = one.gameObject.AddComponent<DJSet>();
         dj.Sets = new BaseSet[] { one, two };

         Assert.Equal(new[] { "tagged.mp3", "tagged.ogg", "tone.wav" }, one.Records.Select(r => r.Name));
         Assert.Equal(new[] { "tagged.mp3", "tagged.ogg", "tone.aif", "tone.wav" }, dj.Records.Select(r => r.Name));
         Assert.True(dj.isReady);
      }

      [Fact]
      public void SetAnswersQueries()
      {
         RecordSet records = set(provider(Write("list.m3u", "#EXTM3U\n#EXTINF:10,Delta\n/music/a-delta.mp3\n#EXTINF:20,Alpha\n/music/b-alpha.ogg\n#EXTINF:30,Charlie\n/other/c-charlie.mp3\n#EXTINF:40,Bravo\n/other/d-bravo.wav\n")));
         List<Record> all = records.Records;

         for (int ii = 0; ii < all.Count; ii++)
         {
            // In playlist order (Delta, Alpha, Charlie, Bravo) this gives ratings 1 to 4, years
            // 2000 to 2003, bitrates 100 to 400 and sizes 1000 to 4000. Name order matches
            // playlist order here, since the file names start a to d.
            all[ii].Rating = ii + 1;
            all[ii].Year = 2000 + ii;
            all[ii].Bitrate = 100 * (ii + 1);
            all[ii].FileSize = 1000 * (ii + 1);
         }

         string[] titles(IEnumerable<Record> list) => list.Select(r => r.Title).ToArray();

         Assert.Equal(new[] { "Charlie" }, titles(records.GetRecords(false, new RecordFilter { Title = "arl" })));
         // Charlie has rating 3 and Bravo has 4; Delta (1) and Alpha (2) are left out.
         Assert.Equal(new[] { "Charlie", "Bravo" }, titles(records.GetRecords(false, new RecordFilter { RatingMin = 3 })));
         Assert.Equal(new[] { "Delta", "Alpha" }, titles(records.GetRecords(false, new RecordFilter { YearMax = 2001 })));
         // Only Bravo, at 400, reaches a bitrate of 350.
         Assert.Equal(new[] { "Bravo" }, titles(records.GetRecords(false, new RecordFilter { BitrateMin = 350 })));
         Assert.Equal(new[] { "Alpha" }, titles(records.GetRecords(false, new RecordFilter { Format = "ogg" })));
         // The limit keeps the first two records in set order.
         Assert.Equal(new[] { "Delta", "Alpha" }, titles(records.GetRecords(false, new RecordFilter { Limit = 2 })));

         RecordFilter mp3 = new RecordFilter { Format = "mp3" };
         // The mp3 records are Delta and Charlie: 10 + 30 = 40 s and 1000 + 3000 = 4000 bytes.
         Assert.Equal((2, 40.0, 4000L), (records.CountRecords(mp3), records.PlaytimeRecords(mp3), records.SizeRecords(mp3)));
         // All four give 10 + 20 + 30 + 40 = 100 s and 1000 + 2000 + 3000 + 4000 = 10000 bytes.
         Assert.Equal((100.0, 10000L), (records.TotalPlaytime, records.TotalSize));

         Assert.Equal(new[] { "Alpha", "Bravo", "Charlie", "Delta" }, titles(records.RecordsByTitle()));
         Assert.Equal(new[] { "Delta", "Charlie", "Bravo", "Alpha" }, titles(records.RecordsByTitle(true)));
         // Descending by rating: Bravo 4, Charlie 3, Alpha 2, Delta 1.
         Assert.Equal(new[] { "Bravo", "Charlie", "Alpha", "Delta" }, titles(records.RecordsByRating(true)));
         Assert.Equal(new[] { "Charlie", "Delta" }, titles(records.RecordsByDuration(true, mp3)));
         // The mp3 records come first, then ogg, then wav, and the mp3 records keep set order
         // (Delta before Charlie).
         Assert.Equal(new[] { "Delta", "Charlie", "Alpha", "Bravo" }, titles(records.RecordsByFormat()));

         Assert.Equal("Charlie", records.RecordFromIndex(false, 2).Title);
         Assert.Equal("Charlie", records.RecordFromHashCode(all[2].GetHashCode()).Title);
         // The asserted sequence steps on from Charlie at index 2: Bravo at 3, then Delta,
         // wrapping to 0. Previous then wraps back to Bravo.
         Assert.Equal("Bravo", records.Next().Title);
         Assert.Equal("Delta", records.Next().Title);
         Assert.Equal("Bravo", records.Previous().Title);
         // From Bravo, the next record that passes the mp3 filter wraps round to Delta.
         Assert.Equal("Delta", records.Next(false, mp3).Title);

         records.RandomizeRecords();
         // Shuffling keeps the same four records in any order and resets the random index to 0.
         Assert.Equal(all.OrderBy(r => r.Title), records.RandomRecords.OrderBy(r => r.Title));
         Assert.Equal(0, records.CurrentRandomRecordIndex);

         // A filter change is announced, and a change of the FilePath alone gives new results.
         int changes = 0;
         records.OnFilterChange += () => changes++;
         records.Filter = new RecordFilter { FilePath = "music" };
         Assert.Equal(new[] { "Delta", "Alpha" }, titles(records.GetRecords()));
         // The filter object is changed in place, without a new assignment. After a short run that
         // change counts as the second one, and the results follow it.
         records.Filter.FilePath = "other";
         Engine.RunFor(0.05f);
         Assert.Equal(new[] { "Charlie", "Bravo" }, titles(records.GetRecords()));
         Assert.Equal(2, changes);

         // A removed filter filters nothing.
         records.Filter = null;
         Assert.Equal(4, records.CountRecords());
      }
   }
}
