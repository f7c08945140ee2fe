/*
 * Plays records on one Turntable and checks the order of its events, the chosen codec, the decoded
 * length, the cache and the Context statistics. The constructor logs each event as a string in a
 * shared list, with errors written as "Error: " plus the message, so tests can compare the list
 * with an expected sequence. The cases cover MP3, OGG, WAV and AIFF files, a record built from an
 * AudioClip, and streaming from a local TestServer with custom headers. Others cover playback
 * controls and focus, and failures from missing, unloadable or unplayable files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLayer;
using NVorbis;
using UnityEngine;
using Crosstales.DJ.Model;
using Crosstales.DJ.Model.Enum;
using Crosstales.DJ.Util;
using Xunit;
using Record = Crosstales.DJ.Model.Record;

namespace Crosstales.DJ.Tests
{
   public class TurntableTests : SceneTest
   {
      private readonly Turntable turntable;
      /// <summary>
      /// Filled from the turntable callbacks; tests clear it between plays so that each comparison
      /// covers a single sequence.
      /// </summary>
      private readonly List<string> events = new List<string>();

      public TurntableTests()
      {
         turntable = Add<Turntable>("Turntable");
         turntable.OnPlaybackStart += r => events.Add("PlaybackStart");
         turntable.OnAudioStart += r => events.Add("AudioStart");
         turntable.OnAudioEnd += r => events.Add("AudioEnd");
         turntable.OnPlaybackEnd += r => events.Add("PlaybackEnd");
         turntable.OnBufferingStart += r => events.Add("BufferingStart");
         turntable.OnBufferingEnd += r => events.Add("BufferingEnd");
         turntable.OnErrorInfo += (r, info) => events.Add("Error: " + info);
         turntable.OnCached += r => events.Add("Cached");
      }

      private void playToEnd(Record record)
      {
         // Counting earlier ends first means a PlaybackEnd left from a previous play cannot
         // satisfy the wait.
         int ends = events.Count(e => e == "PlaybackEnd");
         turntable.Play(record);
         Wait(() => events.Count(e => e == "PlaybackEnd") > ends);
      }

      [Fact]
      public void PlaysMp3WithInternalDecoderAndCachesIt()
      {
         string path = Data("Artist_Name-Song_Title.mp3");
         Record record = new Record(path);
         int maxPosition = 0;

         turntable.Play(record);
         // Tracks the highest sample position seen while waiting, which is checked against the
         // decoded length below.
         Wait(() =>
         {
            maxPosition = Math.Max(maxPosition, turntable.SamplePosition);
            return events.Contains("PlaybackEnd");
         });

         // For this MP3, Cached comes after AudioStart; the WAV test below expects it before.
         Assert.Equal(new[] { "PlaybackStart", "BufferingStart", "BufferingEnd", "AudioStart", "Cached", "AudioEnd", "PlaybackEnd" }, events);
         Assert.Equal(AudioCodec.MP3_CTNLayer, turntable.Codec);

         using (MpegFile mpeg = new MpegFile(path))
         {
            // The record's duration must match the one NLayer computes for the same file.
            Assert.Equal((float)mpeg.Duration.TotalSeconds, record.Duration);
            Assert.Equal(1, record.Channels);
            // The highest position may fall short by up to 256 samples or pass the end by up to
            // one 1152-sample MP3 frame. For example, 2 s gives 88200, so the allowed range is
            // 87944 to 89352.
            Assert.InRange(maxPosition, (int)(record.Duration * 44100) - 256, (int)(record.Duration * 44100) + 1152);
         }

         // The cache holds the raw file bytes under the file's path.
         Assert.Equal(File.ReadAllBytes(path), GlobalCache.AudioDatas[path]);

         Engine.RunFor(0.2f);
         playToEnd(new Record(path));

         // Context: both plays counted, the record once, the second play from the cache.
         Assert.Equal(2, Context.TotalRecordsPlayed);
         Assert.Equal(new[] { record }, Context.AllPlayedRecords);
         Assert.Equal(1, Context.NumberOfCachedData);
         // Efficiency is expected to be 1 after the single cached load.
         Assert.Equal(1f, Context.CacheEfficiencyData);
         // The two plays together total between 1.5 and 3 s.
         Assert.InRange(Context.TotalPlayTime, 1.5, 3);
      }

      [Fact]
      public void PlaysOggWithoutStreaming()
      {
         string path = Data("tagged.ogg");
         Record record = new Record(path);
         turntable.Streaming = false;

         playToEnd(record);

         Assert.Equal(new[] { "PlaybackStart", "BufferingStart", "BufferingEnd", "AudioStart", "Cached", "AudioEnd", "PlaybackEnd" }, events);
         // OGG is handled by NVorbis, while the MP3 test above uses CTNLayer.
         Assert.Equal(AudioCodec.OGG_NVorbis, turntable.Codec);

         using (VorbisReader vorbis = new VorbisReader(path))
            Assert.Equal((float)vorbis.TotalTime.TotalSeconds, record.Duration);
      }

      [Fact]
      public void PlaysWavThroughEngineDecoderAndPreCaches()
      {
         string path = Data("tone.wav");

         playToEnd(new Record(path));

         // Here Cached precedes AudioStart, unlike the order for MP3 and OGG.
         Assert.Equal(new[] { "PlaybackStart", "BufferingStart", "BufferingEnd", "Cached", "AudioStart", "AudioEnd", "PlaybackEnd" }, events);
         Assert.Equal(AudioCodec.FMOD, turntable.Codec);
         Assert.Equal(44100, GlobalCache.Clips[path].samples);

         events.Clear();
         string aiff = Data("tone.aif");
         Engine.RunFor(0.1f);
         // Cache loads a record without playing it, so only the buffering and caching events
         // appear.
         turntable.Cache(new Record(aiff));
         Wait(() => events.Contains("Cached"));
         Engine.RunFor(0.1f);

         Assert.Equal(new[] { "BufferingStart", "BufferingEnd", "Cached" }, events);
         Assert.Equal(1f, GlobalCache.Clips[aiff].length);
      }

      [Fact]
      public void PlaysRecordOfClip()
      {
         // 22050 samples at 44100 Hz make a silent clip of 0.5 s.
         AudioClip clip = AudioClip.Create("clip", 22050, 1, 44100, false);

         playToEnd(new Record(clip));

         // A clip record raises no buffering or caching events.
         Assert.Equal(new[] { "PlaybackStart", "AudioStart", "AudioEnd", "PlaybackEnd" }, events);
         Assert.Equal(AudioCodec.FMOD, turntable.Codec);
         // Position is a fraction of the record, so it is close to 1 at the end.
         Assert.True(turntable.Position > 0.99f);
      }

      [Fact]
      public void StreamsFromServerWithHeaders()
      {
         using (TestServer server = new TestServer())
         {
            List<float> progress = new List<float>();
            turntable.OnBufferingProgressUpdate += (r, p) => progress.Add(p);
            // The check below passes if at least one request to the server carried this header.
            turntable.RequestHeaders["X-Token"] = "secret";
            Record record = new Record(server.Url + "tagged.mp3");

            playToEnd(record);

            Assert.Equal(new[] { "PlaybackStart", "BufferingStart", "BufferingEnd", "AudioStart", "Cached", "AudioEnd", "PlaybackEnd" }, events);
            // The last buffering progress reported is 1, meaning the whole file arrived.
            Assert.Equal(1f, progress.Last());
            // FileSize must equal the byte length of the served file.
            Assert.Equal(new FileInfo(Data("tagged.mp3")).Length, record.FileSize);
            Assert.Contains(server.Requests, headers => headers["X-Token"] == "secret");

            // A buffer larger than the file starts playback once the download ends.
            events.Clear();
            turntable.UseAutomaticBufferSize = false;
            Engine.RunFor(0.2f);
            playToEnd(new Record(server.Url + "Artist_Name-Song_Title.mp3"));
            Assert.Equal(new[] { "PlaybackStart", "BufferingStart", "BufferingEnd", "AudioStart", "Cached", "AudioEnd", "PlaybackEnd" }, events);
         }
      }

      [Fact]
      public void ControlsDuringPlayback()
      {
         List<LoopPoint> loops = new List<LoopPoint>();
         turntable.OnLoopPositionReached += (r, lp) => loops.Add(lp);
         // Turned on so that DataStream has data to check below.
         turntable.CaptureDataStream = true;
         // With HandleFocus on, losing focus pauses the turntable and regaining focus resumes it.
         turntable.HandleFocus = true;

         turntable.Play(new Record(Data("tagged.mp3")));
         Wait(() => turntable.isAudioPlaying);

         turntable.PauseOrUnPause();
         int paused = turntable.SamplePosition;
         Engine.RunFor(0.1f);
         Assert.True(turntable.isPaused);
         // While paused, the sample position must not change over 0.1 s of engine time.
         Assert.Equal(paused, turntable.SamplePosition);
         turntable.PauseOrUnPause();
         Assert.True(turntable.Source.isPlaying);

         turntable.MuteOrUnMute();
         Assert.True(turntable.Source.mute);
         turntable.MuteOrUnMute();
         Assert.False(turntable.Source.mute);

         turntable.Volume = 0.5f;
         turntable.Pitch = 0.5f;
         turntable.StereoPan = -1f;
         Assert.Equal((0.5f, 0.5f, -1f), (turntable.Source.volume, turntable.Source.pitch, turntable.Source.panStereo));

         turntable.Position = 0.5f;
         // Setting Position to 0.5 seeks to half of the duration, within 0.05 s.
         Assert.InRange(turntable.Elapsed, 0.5f * turntable.Duration - 0.05f, 0.5f * turntable.Duration + 0.05f);
         turntable.Elapsed = 0.2f;
         Assert.InRange(turntable.Elapsed, 0.15f, 0.25f);
         turntable.SamplePosition = 22050;
         // A sample seek may land up to one 1152-sample MP3 frame away from the requested sample.
         Assert.InRange(turntable.SamplePosition, 22050 - 1152, 22050 + 1152);

         Engine.RunFor(0.1f);
         Assert.True(turntable.DataStream.Length > 0);

         Engine.Focus(false);
         Assert.True(turntable.isPaused);
         Engine.Focus(true);
         Assert.False(turntable.isPaused);

         turntable.isLoop = true;
         // Double pitch reaches the end sooner, where looping is expected to report a loop.
         turntable.Pitch = 2f;
         Wait(() => loops.Count > 0);
         // A loop caused by isLoop carries no LoopPoint, so the handler receives null.
         Assert.Null(loops[0]);
         Assert.True(turntable.isPlayback);

         // Restart counts as a new playback, which produces the second PlaybackStart.
         turntable.Restart();
         Wait(() => events.Count(e => e == "PlaybackStart") == 2);

         // Calling PlayOrStop during playback stops it, which produces the second PlaybackEnd.
         turntable.PlayOrStop();
         Wait(() => !turntable.isPlayback && events.Count(e => e == "PlaybackEnd") == 2);
      }

      [Fact]
      public void ReportsErrorsAndEndsPlayback()
      {
         playToEnd(new Record(Path.Combine(Temp, "missing.mp3")));
         // The error is the second-to-last event, just before PlaybackEnd.
         Assert.StartsWith("Error: File has an invalid size", events[^2]);

         // Without streaming, a failed download is reported too.
         events.Clear();
         turntable.Streaming = false;
         Engine.RunFor(0.2f);
         playToEnd(new Record(Path.Combine(Temp, "missing.mp3")));
         Assert.Contains("Could not download the file", events[^2]);

         // A download that gives no clip is an error, with no end of audio that never started.
         events.Clear();
         // 64 zero bytes saved under an .xm name cannot be loaded into a clip.
         File.WriteAllBytes(Path.Combine(Temp, "song.xm"), new byte[64]);
         Engine.RunFor(0.2f);
         playToEnd(new Record(Path.Combine(Temp, "song.xm")));
         // With the load error filtered out, only start, buffering and end remain, with neither
         // AudioStart nor AudioEnd.
         Assert.Equal(new[] { "PlaybackStart", "BufferingStart", "PlaybackEnd" }, events.Where(e => !e.StartsWith("Error: Could not load the record")));
         Assert.Single(events, e => e.StartsWith("Error: "));

         events.Clear();
         turntable.Streaming = true;
         // A record with neither a path nor a clip is rejected at once with one error and no
         // playback events.
         turntable.Play(new Record());
         Assert.Equal(new[] { "Error: 'Record', 'FilePath' or 'Clip' is null! Please add a valid record before calling 'Play()'!" }, events);

         events.Clear();
         Engine.RunFor(0.2f);
         // This file fails when played, so AudioStart never fires.
         playToEnd(new Record(Data("low_rate.mp3")));
         Assert.EndsWith("Could not play the file -> Please try another one!", events[^2]);
         Assert.DoesNotContain("AudioStart", events);

         // After all these failures, the static state reports no playback and no audio playing.
         Assert.False(BasePlayer.isAnyPlayback);
         Assert.False(BasePlayer.isAnyAudioPlaying);
      }
   }
}
