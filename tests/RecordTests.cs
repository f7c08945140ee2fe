/*
 * Checks Record: album, artist and title taken from file names; tags, cover and file size read
 * from MP3 and OGG files; the duration estimate when no tag is read; the derived info strings and
 * URLs; hash codes; AIFF files; and a WAV file served over HTTP. Files written by Helper as M3U
 * and PLS must read back as equal records, and its XSPF output must escape text. Helper's format
 * and bitrate lookups are checked too, and GlobalCache on clips, on data kept under a size limit,
 * and on reset.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Crosstales.DJ.Model;
using Crosstales.DJ.Model.Enum;
using Crosstales.DJ.Provider;
using Crosstales.DJ.Util;
using Xunit;
using Record = Crosstales.DJ.Model.Record;

namespace Crosstales.DJ.Tests
{
   public class RecordTests : SceneTest
   {
      /// <summary>
      /// Underscores become spaces and words are capitalised. A single dash splits artist from
      /// title, and a leading track number is dropped. The album-number-artist-x-title form also
      /// gives the album, and the "x" part is not kept.
      /// </summary>
      [Theory]
      [InlineData("/music/my_song.mp3", "", "", "My Song")]
      [InlineData("/music/the_artist-a_title.mp3", "", "The Artist", "A Title")]
      [InlineData("/music/01-the_artist-a_title.mp3", "", "The Artist", "A Title")]
      [InlineData("/music/album-01-the_artist-x-a_title.mp3", "Album", "The Artist", "A Title")]
      public void ReadsInfoFromFileName(string path, string album, string artist, string title)
      {
         Record record = new Record(path);

         Assert.Equal((album, artist, title), (record.Album, record.Artist, record.Title));
      }

      [Fact]
      public void ReadsTagsAndFileInfo()
      {
         // With true the tag is read at once. The record built later without it reads its tag only
         // when Tag is used.
         Record mp3 = new Record(Data("tagged.mp3"), true);
         Record ogg = new Record(Data("tagged.ogg"), true);

         Assert.Equal(("Test Title", "Test Artist", "Test Album", 2020, "Rock"), (mp3.Title, mp3.Artist, mp3.Album, mp3.Year, mp3.Genre));
         Assert.Equal(("Ogg Title", "Ogg Artist", "Ogg Album", 2019, "Jazz"), (ogg.Title, ogg.Artist, ogg.Album, ogg.Year, ogg.Genre));
         // The MP3 tag carries an 8 by 4 cover, which the sprite keeps; the OGG file has no cover,
         // so its texture is null.
         Assert.Equal((8, 4), (mp3.CoverAsTexture.width, mp3.CoverAsTexture.height));
         Assert.Equal(4f, mp3.CoverAsSprite.rect.height);
         Assert.Null(ogg.CoverAsTexture);

         Assert.Equal(new FileInfo(Data("tagged.mp3")).Length, mp3.FileSize);
         Assert.Contains("Title:\t\tTest Title", mp3.MusicInfo());
         Assert.Contains("Year:\t\t2020", mp3.MusicInfo());
         Assert.Equal(mp3.MusicInfo().Split('\n').Length, mp3.MusicInfoLabels().Split('\n').Length);
         Assert.StartsWith("Title='Test Title', Artist='Test Artist'", mp3.ToShortString());
         // Spotify search joins artist and title with '+'. The lyrics URL uses them lower-cased,
         // with spaces removed.
         Assert.Equal("spotify:search:Test+Artist+Test+Title", mp3.SpotifyUrl);
         Assert.Equal("https://azlyrics.com/lyrics/testartist/testtitle.html", mp3.LyricsUrl);
         Assert.Equal("file://" + Data("tagged.mp3").Replace('\\', '/'), mp3.Url);

         // Without the tag the duration is estimated from the size, at 128 kbit/s.
         Record plain = new Record(Data("tagged.mp3"));
         // 128 kbit/s is 16000 bytes a second, so a 160000-byte file would give 10 s.
         Assert.Equal(mp3.FileSize / 16000f, plain.Duration);
         // A playlist's unknown length of -1 leaves the estimate.
         Assert.Equal(plain.Duration, new Record(new M3UEntry { FilePath = Data("tagged.mp3"), Length = -1 }, false, false).Duration);

         // Equal records hash alike, whatever their rating and before or after their tag loads.
         Record lazy = new Record(Data("tagged.mp3"));
         int hash = lazy.GetHashCode();
         Assert.Equal("Test Title", lazy.Tag.Title);
         // The hash does not change when the tag loads, nor with Rating, so equal records hash
         // alike.
         Assert.Equal((hash, hash), (lazy.GetHashCode(), new Record(Data("tagged.mp3"), true) { Rating = 4f }.GetHashCode()));
         Assert.Equal(128, plain.Bitrate);

         Record aiff = new Record(Data("tone.aif"), true);
         Assert.Equal((AudioFormat.AIFF, 1f), (aiff.Format, aiff.Duration));

         using (TestServer server = new TestServer())
         {
            // The file size comes from the server and matches the local tone.wav.
            Record remote = new Record(server.Url + "tone.wav", false, true);

            Assert.Equal(new FileInfo(Data("tone.wav")).Length, remote.FileSize);
            Assert.Equal(1412, remote.Bitrate);
            Assert.Equal(server.Url + "tone.wav", remote.Url);
         }
      }

      [Fact]
      public void HelperExportsPlaylistsAndChecksBitrates()
      {
         List<Record> records = new List<Record> { new Record(Data("tagged.mp3"), true), new Record(Data("tone.wav")) };

         // The M3U and PLS are written before the artist change, so only the XSPF holds "Rock &
         // <Roll>".
         Helper.SaveAsM3U(Path.Combine(Temp, "out.m3u"), records);
         Helper.SaveAsPLS(Path.Combine(Temp, "out.pls"), records);
         records[1].Artist = "Rock & <Roll>";
         Helper.SaveAsXSPF(Path.Combine(Temp, "out.xspf"), records);

         foreach (string name in new[] { "out.m3u", "out.pls" })
         {
            RecordProviderPlaylist provider = Add<RecordProviderPlaylist>(name);
            provider.UseDatabase = false;
            provider.URL = Path.Combine(Temp, name);
            Wait(() => provider.isReady);

            // Read back, both files give equal records with the tagged title and a 1 s duration.
            Assert.Equal(records, provider.Records);
            Assert.Equal(("Test Title", 1f), (provider.Records[0].Title, provider.Records[0].Duration));
         }

         string xspf = File.ReadAllText(Path.Combine(Temp, "out.xspf"));
         Assert.Contains("<location>" + records[0].Url + "</location>", xspf);
         Assert.Contains("<creator>Test Artist</creator>", xspf);
         // XSPF durations are in milliseconds, so 1 s is written as 1000.
         Assert.Contains("<duration>1000</duration>", xspf);
         // XDocument.Parse succeeds only if & and < were escaped, and the parsed value gives the
         // original text back.
         Assert.Equal("Rock & <Roll>", System.Xml.Linq.XDocument.Parse(xspf).Descendants("{http://xspf.org/ns/0/}creator").Last().Value);

         Assert.Equal((AudioFormat.OGG, AudioFormat.MP3), (Helper.AudioFormatFromString("Ogg"), Helper.AudioFormatFromString("wav")));
         // 36 rounds to 40 for MP3, 100 to 96 for OGG, and 100 to 128 for WAV.
         Assert.Equal((40, 96, 128), (Helper.NearestBitrate(36, AudioFormat.MP3), Helper.NearestBitrate(100, AudioFormat.OGG), Helper.NearestBitrate(100, AudioFormat.WAV)));
         Assert.Equal((true, false, false), (Helper.isValidBitrate(45, AudioFormat.OGG), Helper.isValidBitrate(45, AudioFormat.MP3), Helper.isValidBitrate(128, AudioFormat.WAV)));
      }

      [Fact]
      public void GlobalCacheDropsOldestData()
      {
         GlobalCache cache = GlobalCache.Instance;
         AudioClip clip = AudioClip.Create("clip", 10, 1, 44100, false);
         cache.AddClip("clip", clip);
         Assert.Same(clip, cache.GetClip("clip"));
         cache.RemoveClip("clip");
         Assert.Null(cache.GetClip("clip"));
         Engine.Frame();
         // RemoveClip destroys the clip, and the destroy takes effect after a frame, when it
         // compares equal to null.
         Assert.True(clip == null);

         cache.DataCacheSize = 16 * 1048576;
         byte[] part = new byte[6 * 1048576];

         // Four 6 MiB parts make 24 MiB against a 16 MiB limit. Only the oldest, data0, is
         // dropped, so three remain.
         for (int ii = 0; ii < 4; ii++)
            cache.AddData("data" + ii, part);

         Assert.Equal(new[] { "data1", "data2", "data3" }, GlobalCache.AudioDatas.Keys.OrderBy(k => k));
         Assert.Same(part, cache.GetData("data3"));

         // ClearCache empties the data and resets this counter, set to 3 just before, to 0.
         Context.NumberOfCachedData = 3;
         cache.ClearCache();
         Assert.Empty(GlobalCache.AudioDatas);
         Assert.Equal(0, Context.NumberOfCachedData);

         GlobalCache.ResetObject();
         // ResetObject destroys the singleton, which shows as null after a frame, and Instance
         // then makes a new one.
         Engine.Frame();
         Assert.True(cache == null);
         Assert.NotSame(cache, GlobalCache.Instance);
      }
   }
}
