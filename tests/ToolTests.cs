/*
 * Exercises tool components that work with a Turntable added in the constructor: tempo analysis of
 * generated clicks, loop and event points on a playing record, decoding a file into a clip, moving
 * sound onto a Loudspeaker, saving playback as a WAV file, and setting the Windows MP3 codec. Most
 * tests play data files and wait on turntable or tool state through the engine. addInactive sets a
 * component's fields while its object is inactive, so the fields are in place by the time the
 * object is activated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Crosstales.DJ.Model;
using Crosstales.DJ.Model.Enum;
using Crosstales.DJ.Tool;
using Crosstales.DJ.Util;
using Xunit;
using Record = Crosstales.DJ.Model.Record;

namespace Crosstales.DJ.Tests
{
   public class ToolTests : SceneTest
   {
      private readonly Turntable turntable;

      public ToolTests()
      {
         turntable = Add<Turntable>("Turntable");
      }

      /// <summary>Adds a component to an inactive object, so its fields are set before Awake, as in a scene.</summary>
      private T addInactive<T>(Action<T> setup) where T : Component
      {
         GameObject go = new GameObject(typeof(T).Name);
         go.SetActive(false);
         T component = go.AddComponent<T>();
         setup(component);
         // The component's startup runs here, on activation, with the fields already set by setup.
         go.SetActive(true);

         return component;
      }

      /// <summary>
      /// Waits first for playback to begin and then for it to end; waiting only for the end could
      /// pass at once, before playback has started.
      /// </summary>
      private void playToEnd(string file)
      {
         turntable.Play(new Record(Data(file)));
         Wait(() => turntable.isPlayback);
         Wait(() => !turntable.isPlayback);
      }

      [Fact]
      public void BpmAnalyzerFindsTempo()
      {
         // Clicks of 20 ms every 0.5 s: 120 BPM.
         float[] data = new float[44100 * 4];
         // At 44100 Hz, 22050 samples is 0.5 s, and the first 882 samples of each period (20 ms)
         // carry a sine while the rest is silence, giving eight clicks in four seconds.
         for (int ii = 0; ii < data.Length; ii++)
            data[ii] = ii % 22050 < 882 ? Mathf.Sin(ii * 0.14f) : 0f;

         Assert.Equal(120, BPMAnalyzer.AnalyzeBPM(data, 44100, 1));

         // The same clicks every 0.6 s in stereo: 100 BPM.
         float[] stereo = Enumerable.Range(0, 44100 * 8).Select(ii => ii / 2 % 26460 < 882 ? Mathf.Sin(ii / 2 * 0.14f) : 0f).ToArray();
         Assert.Equal(100, BPMAnalyzer.AnalyzeBPM(stereo, 44100, 2));

         // The same mono clicks, put into a non-streamed clip, must give the same tempo as the raw
         // array.
         AudioClip clip = AudioClip.Create("clicks", data.Length, 1, 44100, false);
         clip.SetData(data, 0);
         Assert.Equal(120, BPMAnalyzer.AnalyzeBPM(clip));
         // A clip created as a stream yields -1.
         Assert.Equal(-1, BPMAnalyzer.AnalyzeBPM(AudioClip.Create("stream", 100, 1, 44100, true)));
         // A source without a clip has nothing to analyze.
         Assert.Equal(-1, Add<AudioSource>("Empty").gameObject.AddComponent<BPMAnalyzer>().AnalyzeBPM());

         BPMAnalyzer analyzer = addInactive<BPMAnalyzer>(a =>
         {
            a.AutoAnalyze = true;
            a.Player = turntable;
            a.Source = turntable.Source;
         });
         turntable.Play(new Record(Data("click.wav")));
         // LastBPM stays 0 until an analysis has finished.
         Wait(() => analyzer.LastBPM != 0);

         Assert.Equal(120, analyzer.LastBPM);
      }

      [Theory]
      [InlineData(PointMode.SECONDS, "tagged.mp3")]
      [InlineData(PointMode.SAMPLES, "tagged.mp3")]
      [InlineData(PointMode.PERCENTAGE, "tagged.ogg")]
      public void LooperLoopsRecord(PointMode mode, string file)
      {
         Looper looper = turntable.gameObject.AddComponent<Looper>();
         looper.Player = turntable;
         // Sets the same loop in all three units: 0.4 to 0.6 s, 17640 to 26460 samples at 44100 Hz
         // (0.4 × 44100 = 17640), or 40 to 60 percent of the record.
         looper.Loop = new LoopPoint { Mode = mode, StartTimePosition = 0.4f, EndTimePosition = 0.6f, StartSamplePosition = 17640, EndSamplePosition = 26460, StartPosition = 0.4f, EndPosition = 0.6f };
         looper.EnableStartPosition = true;
         List<float> loops = new List<float>();
         int unityEvents = 0;
         looper.OnLoopPositionReached += (r, lp) => loops.Add(turntable.Elapsed);
         looper.OnLoopPosition.AddListener(() => unityEvents++);
         turntable.Play(new Record(Data(file)));
         Wait(() => turntable.isAudioPlaying);
         // A first reading near 0.4 s shows that EnableStartPosition started playback at the loop
         // start.
         float first = turntable.Elapsed;
         // Six loops outlast the record, so the seeks must move the clip too.
         Wait(() => loops.Count >= 6);

         Assert.InRange(first, 0.35f, 0.45f);
         // Each loop is reported near the 0.6 s end, before playback jumps back.
         Assert.All(loops, elapsed => Assert.InRange(elapsed, 0.55f, 0.7f));
         // The C# event and the UnityEvent must fire the same number of times.
         Assert.Equal(loops.Count, unityEvents);
         Assert.True(turntable.isAudioPlaying);
      }

      [Fact]
      public void EventerFiresOncePerPlayback()
      {
         Eventer eventer = turntable.gameObject.AddComponent<Eventer>();
         eventer.Player = turntable;
         eventer.Event = new EventPoint { Mode = PointMode.PERCENTAGE, EventPosition = 0.5f };
         List<float> positions = new List<float>();
         eventer.OnEventPositionReached += (r, ep) => positions.Add(turntable.Position);

         playToEnd("tagged.mp3");
         Engine.RunFor(0.2f);
         playToEnd("tagged.mp3");

         // Two plays of the record give exactly two positions, so the event fires once per
         // playback.
         Assert.Equal(2, positions.Count);
         // Positions are fractions of the record read when the event fires, so they fall at or
         // just past 0.5.
         Assert.All(positions, position => Assert.InRange(position, 0.499f, 0.6f));
      }

      [Theory]
      [InlineData("long.mp3")]
      [InlineData("long.ogg")]
      public void LoadAudioClipDecodesRecord(string file)
      {
         LoadAudioClip loader = turntable.gameObject.AddComponent<LoadAudioClip>();
         loader.Player = turntable;
         List<string> events = new List<string>();
         loader.OnLoadClipStart += r => events.Add("Start");
         loader.OnLoadClipEnd += (r, c) => events.Add("End");

         // The clip is loaded from a path, separately from anything the turntable plays.
         loader.LoadClip(Data(file));
         Wait(() => events.Contains("End"));

         AudioClip clip = loader.LastAudioClip;
         float[] samples = new float[clip.samples * clip.channels];
         clip.GetData(samples, 0);

         Assert.Equal(new[] { "Start", "End" }, events);
         // Both formats are expected to decode to two channels at 44100 Hz.
         Assert.Equal((2, 44100), (clip.channels, clip.frequency));
         // 3.5 s; an MP3 adds up to one frame of encoder padding.
         Assert.InRange(clip.samples, 154350 - 128, 154350 + 1200);
         Assert.InRange(samples.Max(), 0.4f, 0.6f);
         // Loading a clip must not leave the turntable muted.
         Assert.False(turntable.isMuted);
      }

      [Fact]
      public void LoudspeakerTakesOverOrigin()
      {
         Loudspeaker speaker = Add<Loudspeaker>("Speaker");
         speaker.Player = turntable;
         AudioSource source = speaker.GetComponent<AudioSource>();

         turntable.Play(new Record(Data("tagged.mp3")));
         Wait(() => source.isPlaying);
         Engine.RunFor(0.2f);

         Assert.Equal("tagged.mp3", source.clip.name);
         // The speaker's position is past the start but not ahead of the turntable's, since the
         // speaker takes over the clip while the origin is muted.
         Assert.InRange(source.timeSamples, 1, turntable.SamplePosition);
         Assert.True(turntable.isMuted);

         // A disabled speaker gives the sound back to the origin.
         speaker.enabled = false;
         Assert.False(turntable.isMuted);
         speaker.enabled = true;
         Wait(() => source.isPlaying);
         Assert.True(turntable.isMuted);

         // When playback ends, the speaker's clip is cleared and the origin is no longer muted.
         Wait(() => source.clip == null);
         Assert.False(source.isPlaying);
         Assert.False(turntable.isMuted);

         // A player given after the start plays its own clip on the speaker.
         Loudspeaker late = Add<Loudspeaker>("Late");
         // A frame passes before the player is assigned, so Player is set after the speaker has
         // already started.
         Engine.Frame();
         Turntable other = Add<Turntable>("Other");
         late.Player = other;
         other.Play(new Record(Data("tone.wav")));
         Wait(() => late.GetComponent<AudioSource>().isPlaying);
         Assert.Same(other.Source.clip, late.GetComponent<AudioSource>().clip);
      }

      [Fact]
      public void RecordSaverWritesWav()
      {
         // Without a player the saver idles.
         Add<RecordSaver>("Idle");
         // Any exception logged during these idle frames would appear in the captured error
         // output.
         Assert.DoesNotContain("Exception", Errors(() => Engine.RunFor(0.1f)));

         RecordSaver saver = Add<RecordSaver>("Saver");
         saver.Player = turntable;
         saver.OutputPath = Temp;

         playToEnd("Artist_Name-Song_Title.mp3");

         // The output name comes from the record: underscores become spaces and the dash becomes "
         // - " between artist and title.
         byte[] wav = File.ReadAllBytes(Path.Combine(Temp, "Artist Name - Song Title.wav"));
         Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(wav, 0, 4));
         // Reads the 44-byte WAV header: the channel count is at byte 22, the sample rate at 24,
         // and the data size at 40, which must equal the bytes after the header.
         Assert.Equal((1, 44100, wav.Length - 44), (BitConverter.ToInt16(wav, 22), BitConverter.ToInt32(wav, 24), BitConverter.ToInt32(wav, 40)));
         // At 16-bit mono and 44100 Hz there are 88200 bytes per second, so this range is about
         // 0.8 to 1.1 s of sound.
         Assert.InRange(wav.Length - 44, 70000, 95000);
         // At least one 16-bit sample above 10000 shows that the data is not silent.
         Assert.Contains(Enumerable.Range(0, (wav.Length - 44) / 2), ii => BitConverter.ToInt16(wav, 44 + ii * 2) > 10000);

         saver.SaveFile(new byte[] { 1, 2, 3, 4 }, "named");
         // Four data bytes plus the 44-byte header give 48 bytes.
         Assert.Equal(48, new FileInfo(Path.Combine(Temp, "named.wav")).Length);
      }

      [Fact]
      public void ChangeAudioCodecSetsWindowsCodec()
      {
         ChangeAudioCodec change = Add<ChangeAudioCodec>();
         change.Codec = AudioCodec.MP3_CTNLayer;
         // One frame lets the component apply its Codec.
         Engine.Frame();

         Assert.Equal(AudioCodec.MP3_CTNLayer, Constants.DEFAULT_CODEC_MP3_WINDOWS);

         // The static value is set back to MP3_NAudio because it outlives this test.
         Constants.DEFAULT_CODEC_MP3_WINDOWS = AudioCodec.MP3_NAudio;
      }
   }
}
