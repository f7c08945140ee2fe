/*
 * Plays a Record through the GameObject's AudioSource along one of two paths. With the internal
 * codecs forced, MP3 and OGG are decoded by NLayer, NAudio or NVorbis in the ctPlayAudio
 * coroutine, from bytes in memory, a full download, or a stream that a worker thread fills while a
 * timer thread counts play time, and Unity pulls samples through readPCMData. Everything else goes
 * to unityPlayAudio, which plays the record's clip or one from Unity's loader. The coroutines,
 * threads and position properties share the playback, stopped, bufferAvailable and error fields.
 * Play, Cache, Next and Previous reach playOrCache, which picks the path.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using Crosstales.Common.Util;
using Crosstales.NVorbis;
using NVorbis;
using NLayer;
using NAudio.Wave;
using Crosstales.DJ.Util;
using Crosstales.DJ.Model;
using Crosstales.DJ.Model.Enum;
using Crosstales.DJ.Model.Event;

namespace Crosstales.DJ
{
   /// <summary>DJ for music playback.</summary>
   [ExecuteInEditMode]
   [RequireComponent(typeof(AudioSource))]
   [HelpURL("https://docs.vendor.example/dj/api/turntable.html")]
   public class Turntable : BasePlayer
   {
      #region Variables

      /// <summary>
      /// UnityEvents assigned in the Inspector; the protected onPlaybackStarted, onPlaybackEnded,
      /// onAudioStarted, onAudioEnded and onError overrides further down hand exactly these to the
      /// base class.
      /// </summary>
      [Header("Events")] public PlaybackStartEvent OnPlaybackStarted;
      public PlaybackEndEvent OnPlaybackEnded;
      public AudioStartEvent OnAudioStarted;
      public AudioEndEvent OnAudioEnded;
      public ErrorEvent OnError;

      /// <summary>
      /// Backing field of Record. playOrCache may swap it for an equal Record already held in
      /// Context.AllPlayedRecords, and in editor mode Update rebuilds it whenever its clip or path
      /// changes while nothing plays.
      /// </summary>
      [FormerlySerializedAs("Record")]
      [Tooltip("Record for this Turntable.")]
      [SerializeField] private Record record;

      /// <summary>
      /// Seconds passed to Invoke by Start when PlayOnStart is set. The Delay setter stores the
      /// absolute value, and OnValidate lifts a negative Inspector value to 0.
      /// </summary>
      [FormerlySerializedAs("Delay")]
      [Tooltip("Delay in seconds until the Turntable starts playing (default: 0.1).")]
      [SerializeField] private float delay = 0.1f;

      [FormerlySerializedAs("PlayOnStart")]
      [Header("Behaviour Settings")]
      [Tooltip("Play the Turntable on start on/off (default: false).")]
      [SerializeField] private bool playOnStart = false;

      /// <summary>
      /// Read by OnApplicationFocus, which pauses and resumes only on mobile platforms or when the
      /// application does not run in the background.
      /// </summary>
      [FormerlySerializedAs("HandleFocus")]
      [Tooltip("Starts and stops the Turntable depending on the focus and running state (default: false).")]
      [SerializeField] private bool handleFocus = false;

      /// <summary>
      /// When set, a track that ended without error is copied into the global cache: the encoded
      /// bytes for the internal decoders, the AudioClip for Unity playback. Cache() switches it on
      /// for good.
      /// </summary>
      [FormerlySerializedAs("Caching")]
      [Header("Memory Settings")]
      [Tooltip("Caches the tracks if possible on/off (default: true).")]
      [SerializeField] private bool caching = true;

      /// <summary>
      /// Read through Streaming, which reports false on web and WSA platforms and when
      /// InternalCodecsReadPCM is set, so ctPlayAudio then downloads the whole file before
      /// decoding.
      /// </summary>
      [Tooltip("Enable or disable the streaming of audio files (default: true).")]
      [SerializeField] private bool streaming = true;

      /// <summary>
      /// Stored in KB; ChunkSize reports bytes, and readStream uses that many bytes as its read
      /// buffer for each network read.
      /// </summary>
      [FormerlySerializedAs("ChunkSize")]
      [Tooltip("Size of the streaming-chunk in KB (default: 4096, CT-decoder only).")]
      [SerializeField] private int chunkSize = Config.DEFAULT_CHUNKSIZE;

      /// <summary>
      /// When set, ctPlayAudio sets CacheStreamSize from the record's file size just before
      /// streaming starts.
      /// </summary>
      [FormerlySerializedAs("UseAutomaticCacheStreamSize")]
      [Tooltip("Automatically set the size of the cache stream (default: true, CT-decoder only).")]
      [SerializeField] private bool useAutomaticCacheStreamSize = true;

      /// <summary>
      /// Stored in KB. It is the size ctPlayAudio passes when it creates the stream that holds the
      /// download, and a buffering threshold larger than it is refused with an error before any
      /// download.
      /// </summary>
      [FormerlySerializedAs("CacheStreamSize")]
      [Tooltip("Size of the cache stream in KB (default: 32768, CT-decoder only).")]
      [SerializeField] private int cacheStreamSize = Config.DEFAULT_CACHESTREAMSIZE;

      /// <summary>
      /// When set, the whole file is the buffering threshold, so streamed playback waits until all
      /// bytes have arrived or the download has ended, and the duration is read from the complete
      /// data. When off, BufferSize is the threshold and the NLayer duration is re-read while the
      /// download grows.
      /// </summary>
      [Tooltip("Automatically set the size of the buffer (default: true, CT-decoder only).")]
      [SerializeField] private bool useAutomaticBufferSize = true;

      /// <summary>
      /// Stored in KB; the number of downloaded bytes after which streamed playback may begin when
      /// UseAutomaticBufferSize is off.
      /// </summary>
      [Tooltip("Size of the cache stream in KB (default: 64, CT-decoder only).")]
      [SerializeField] private int bufferSize = Config.DEFAULT_BUFFERSIZE;

      /// <summary>
      /// When set, the decoded samples are written as bytes to DataStream, block by block in
      /// readPCMData or in one piece by writeDataStream.
      /// </summary>
      [FormerlySerializedAs("CaptureDataStream")]
      [Tooltip("Capture the encoded PCM-stream from this Turntable (default: false).")]
      [SerializeField] private bool captureDataStream = false;

      [Header("Advanced Settings")]
      [Tooltip("Force internal MP3 codec instead of FMOD (Unity) (default: true)")]
      [SerializeField] private bool forceInternalMP3Codec = true;

      [Tooltip("Force internal OGG codec instead of FMOD (Unity) (default: true)")]
      [SerializeField] private bool forceInternalOGGCodec = true;

      /// <summary>
      /// Decodes a whole track into memory up front and plays it from a non-streamed clip, on a
      /// background thread outside the web platform. Awake turns it off on WSA players.
      /// </summary>
      [Tooltip("Read PCM data directly with the internal codecs (default: false). This is the standard behaviour for WebGL.")]
      [SerializeField] private bool internalCodecsReadPCM = false;

      /// <summary>
      /// True while the internal decoders drive playback, false for Unity playback. The position
      /// and length properties read the decoder readers only when it is set, the platform is not
      /// web and InternalCodecsReadPCM is off; otherwise they read the clip.
      /// </summary>
      private bool ctdecoder = false;
      /// <summary>
      /// Set by Stop and at the end of each playback coroutine. The wait loops end when they see
      /// it, and readPCMData outputs silence while it is set.
      /// </summary>
      private bool stopped = true;
      /// <summary>
      /// error and errorMessage are passed by ref to the worker thread, so a download failure there
      /// ends the buffering loop and is reported by the finally block of ctPlayAudio.
      /// </summary>
      private bool error = false;
      private string errorMessage;

      /// <summary>
      /// Only the reader matching Codec is created and used at a time; the finally block of
      /// ctPlayAudio disposes it and sets it back to null.
      /// </summary>
      private Mp3FileReader nAudioReader;
      private VorbisReader nVorbisReader;
      private MpegFile nLayerReader;

      /// <summary>
      /// Frame interval between clears of the NVorbis setup cache, drawn anew for each internal
      /// playback.
      /// </summary>
      private int oggCacheCleanFrameCount = 0;
      /// <summary>
      /// worker fills ms from the network in readStream, and timer adds play time in timerTask;
      /// killWorker aborts both.
      /// </summary>
      private Thread worker;
      private Thread timer;
      /// <summary>
      /// False while buffering. isBuffering is its inverse, readPCMData outputs silence while it is
      /// false, and timerTask counts no time then.
      /// </summary>
      private bool bufferAvailable;
      /// <summary>
      /// Passed by ref to both threads: the worker sets it true once the response stream is open,
      /// and clearing it ends the worker's read loop, the timer loop and the coroutine's wait
      /// loops.
      /// </summary>
      private bool playback;
      /// <summary>
      /// Holds the encoded bytes the decoders read. The coroutine assigns it in its using
      /// statements, the worker thread appends to it while streaming, and updateDuration opens a
      /// second reader over it.
      /// </summary>
      private Stream ms;

      /// <summary>
      /// Last position set, as a fraction from 0 to 1; Position returns it while nothing plays
      /// back.
      /// </summary>
      private float ctPosition;

      private bool paused = false;
      /// <summary>
      /// lastClip and lastPath are used only in editor mode, by Update, to notice that the record's
      /// clip or path changed.
      /// </summary>
      private AudioClip lastClip;
      private string lastPath;
      private AudioSource source;
      private bool existsSource;
      /// <summary>
      /// Copy of the AudioSource pitch taken each frame in Update, for timerTask, which scales its
      /// elapsed time by it.
      /// </summary>
      private float pitch;

      /// <summary>
      /// Per-instance history, each Record added once; playOrCache also adds every new record to
      /// Context.AllPlayedRecords.
      /// </summary>
      private List<Record> playedRecords = new List<Record>();
      private static Turntable instance;

      /// <summary>
      /// Extra samples added to the decode buffers of the readPCM methods. Half of it, 128 samples,
      /// is the distance from the end at which waitController treats a track as finished.
      /// </summary>
      private const int sampleReserve = 256;

      #endregion


      #region Properties

      /// <summary>Singleton instance for the Turntable.</summary>
      public static Turntable Instance
      {
         // Returns the current instance or one found in the scene, then tries to instantiate the
         // prefab from Resources, and only outside editor mode creates a new GameObject with the
         // component. While the application quits in editor mode the current value is returned
         // without any search, so nothing new is made then.
         get
         {
            if (SingletonHelper.isQuitting && BaseHelper.isEditorMode)
               return instance;

            if (instance == null)
            {
               instance = (Turntable)FindObjectOfType(typeof(Turntable));

               if (instance == null)
               {
                  if (!string.IsNullOrEmpty("Prefabs/Turntable"))
                  {
                     Turntable prefab = Resources.Load<Turntable>("Prefabs/Turntable");

                     if (prefab == null)
                     {
                        Debug.LogWarning("Prefab missing: Prefabs/Turntable");
                     }
                     else
                     {
                        instance = Instantiate(prefab);
                     }
                  }

                  if (instance == null && !BaseHelper.isEditorMode)
                  {
                     GameObject go = new GameObject("Turntable (Singleton)");
                     instance = go.AddComponent<Turntable>();
                  }
               }
            }

            return instance;
         }

         // Awake sets this to the newest Turntable, and OnDestroy clears it only if it still
         // refers to the one being destroyed.
         private set { instance = value; }
      }

      /// <summary>Record for this Turntable.</summary>
      public override Record Record
      {
         get => record;
         set => record = value;
      }

      /// <summary>Play the Turntable on start on/off (default: false).</summary>
      public bool PlayOnStart
      {
         get => playOnStart;
         set => playOnStart = value;
      }

      /// <summary>Delay in seconds until the Turntable starts playing (default: 0.1, only for Editor).</summary>
      public float Delay
      {
         get => delay;
         set => delay = Mathf.Abs(value);
      }

      /// <summary>AudioData for the player.</summary>
      public byte[] AudioData { get; set; }

      /// <summary>Starts and stops the Turntable depending on the focus and running state (default: false).</summary>
      public override bool HandleFocus
      {
         get => handleFocus;
         set => handleFocus = value;
      }

      /// <summary>Caches the tracks if possible on/off (default: true, CT-decoder only).</summary>
      public override bool Caching
      {
         get => caching;
         set => caching = value;
      }

      /// <summary>Enable or disable the streaming of audio files (default: true).</summary>
      public override bool Streaming
      {
         // Forced off on web and WSA platforms and when PCM is read up front, so those cases take
         // the full-download path in ctPlayAudio.
         get => (BaseHelper.isWebPlatform || BaseHelper.isWSABasedPlatform || InternalCodecsReadPCM) ? false : streaming;
         set => streaming = value;
      }

      /// <summary>Size of the streaming-chunk in KB (default: 4096, CT-decoder only).</summary>
      public override int ChunkSize
      {
         // Converts the stored KB to bytes. The setter takes bytes: 8,388,608 is stored as 8192
         // KB; zero or less resets to the default, and anything above the maximum in bytes is
         // capped to the maximum in KB.
         get => chunkSize * 1024;
         set
         {
            if (value <= 0)
            {
               chunkSize = Config.DEFAULT_CHUNKSIZE;
            }
            else if (value > Config.MAX_CACHESTREAMSIZE * 1024)
            {
               chunkSize = Config.MAX_CACHESTREAMSIZE;
            }
            else
            {
               chunkSize = value / 1024;
            }
         }
      }

      /// <summary>Automatically set the size of the cache stream (default: true, CT-decoder only).</summary>
      public bool UseAutomaticCacheStreamSize
      {
         get => useAutomaticCacheStreamSize;
         set => useAutomaticCacheStreamSize = value;
      }

      /// <summary>Size of the cache stream in KB (default: 32768, CT-decoder only).</summary>
      public override int CacheStreamSize
      {
         // The setter takes bytes and stores whole KB, with a floor of 64 KB and a cap at the
         // maximum. With the automatic size, ctPlayAudio passes the file size plus 1024: for
         // 5,000,000 bytes that is 5,001,024, stored as 4883 KB and read back as 5,000,192, which
         // still covers the file although the division truncates.
         get => cacheStreamSize * 1024;
         set
         {
            if (value <= 64 * 1024)
            {
               cacheStreamSize = 64;
            }
            else if (value > Config.MAX_CACHESTREAMSIZE * 1024)
            {
               cacheStreamSize = Config.MAX_CACHESTREAMSIZE;
            }
            else
            {
               cacheStreamSize = value / 1024;
            }
         }
      }

      /// <summary>Automatically set the size of the buffer (default: true, CT-decoder only).</summary>
      public bool UseAutomaticBufferSize
      {
         get => useAutomaticBufferSize;
         set => useAutomaticBufferSize = value;
      }

      /// <summary>Size of the buffer in KB (default: 64, CT-decoder only).</summary>
      public override int BufferSize
      {
         // Same conversion as CacheStreamSize but with a floor of 16 KB; for example 65,536 bytes
         // is stored as 64 KB and read back as 65,536.
         get => bufferSize * 1024;
         set
         {
            if (value <= 16 * 1024)
            {
               bufferSize = 16;
            }
            else if (value > Config.MAX_CACHESTREAMSIZE * 1024)
            {
               bufferSize = Config.MAX_CACHESTREAMSIZE;
            }
            else
            {
               bufferSize = value / 1024;
            }
         }
      }

      /// <summary>Capture the encoded PCM-stream from this Turntable (default: false, CT-decoder only).</summary>
      public override bool CaptureDataStream
      {
         get => captureDataStream;
         set => captureDataStream = value;
      }

      /// <summary>Force internal MP3 codec instead of FMOD (Unity) (default: true)</summary>
      public override bool ForceInternalMP3Codec
      {
         // Reports false on web and WSA platforms, so MP3 records there go to Unity playback in
         // playOrCache.
         get => (BaseHelper.isWebPlatform || BaseHelper.isWSABasedPlatform) ? false : forceInternalMP3Codec;
         set => forceInternalMP3Codec = value;
      }

      /// <summary>Force internal OGG codec instead of FMOD (Unity) (default: true)</summary>
      public override bool ForceInternalOGGCodec
      {
         // Forced on when InternalCodecsReadPCM is set, even on web or WSA; otherwise off on those
         // platforms and the stored value elsewhere.
         get => InternalCodecsReadPCM ? true : ((BaseHelper.isWebPlatform || BaseHelper.isWSABasedPlatform) ? false : forceInternalOGGCodec);
         set => forceInternalOGGCodec = value;
      }

      /// <summary>Read PCM data directly with the internal codecs (default: false). This is the standard behaviour for WebGL.</summary>
      public bool InternalCodecsReadPCM
      {
         get => internalCodecsReadPCM;
         set => internalCodecsReadPCM = value;
      }

      /// <summary>Returns true if this Turntable is in loop-mode.</summary>
      public override bool isLoop
      {
         // Loop mode lives on the AudioSource and is ignored in editor mode; waitController and
         // unityPlayAudio read it near the end of a track to loop instead of stopping.
         get => !BaseHelper.isEditorMode && existsSource && Source.loop;
         set
         {
            if (!BaseHelper.isEditorMode && existsSource) Source.loop = value;
         }
      }

      /// <summary>Returns the AudioSource of this Turntable.</summary>
      public override AudioSource Source
      {
         get => source;
         protected set
         {
            // Every guard on the AudioSource in this class reads existsSource, and this setter is
            // the only place that assigns it.
            existsSource = (value != null);

            source = value;
         }
      }

      /// <summary>Playback position in the current Record (in seconds). Not working in the Editor!</summary>
      public override float Position
      {
         // Returns a fraction of the record, not seconds. For the streamed internal decoders it
         // divides the decoder's sample position by Samples, for example 3,980,025 of 7,960,050
         // gives 0.5; for a clip it divides timeSamples by the clip length. When playback is off
         // the last set value is returned, and 0 when playing without a clip.
         get
         {
            if (ctdecoder && !BaseHelper.isWebPlatform && !InternalCodecsReadPCM)
            {
               if (playback)
               {
                  return (float)SamplePosition / Samples;
               }
               else
               {
                  return ctPosition;
               }
            }
            else if (playback)
            {
               if (existsSource && Source.clip != null)
               {
                  return (float)Source.timeSamples / Source.clip.samples;
               }
            }
            else
            {
               return ctPosition;
            }

            return 0;
         }
         set
         {
            // Clamped to 0..1 and kept for reads while stopped. For a 200-second record, 0.25
            // seeks the decoder to 50 s and, with a 44100 Hz clip, sets timeSamples to 200 × 44100
            // × 0.25 = 2,205,000; a clip frequency of 0 is treated as 44100.
            ctPosition = Mathf.Clamp01(value);

            if (ctdecoder && !BaseHelper.isWebPlatform && !InternalCodecsReadPCM)
            {
               if (playback)
               {
                  TimeSpan ts = TimeSpan.FromSeconds(Duration * ctPosition);

                  if (Codec == AudioCodec.MP3_CTNLayer && nLayerReader != null)
                  {
                     nLayerReader.Time = ts;
                  }
                  else if (Codec == AudioCodec.MP3_NAudio && nAudioReader != null)
                  {
                     nAudioReader.CurrentTime = ts;
                  }
                  else if (Codec == AudioCodec.OGG_NVorbis && nVorbisReader != null)
                  {
                     nVorbisReader.DecodedTime = ts;
                  }
               }
            }
            // The clip follows too, so a streamed clip plays on to the record's end after a seek.
            {
               if (existsSource && Source.clip != null)
               {
                  AudioClip clip = Source.clip;
                  Source.timeSamples = (int)(Duration * (clip.frequency > 0 ? clip.frequency : 44100) * ctPosition);
               }
            }
         }
      }

      /// <summary>Playback position in the current Record (in samples). Not working for FMOD (Editor only)!</summary>
      public override int SamplePosition
      {
         // Converts decoder positions to samples per channel. NLayer counts bytes of 4-byte
         // floats, so a stereo position of 1,411,200 bytes is 176,400 samples, 4 s at 44100 Hz;
         // NAudio counts bytes of 16-bit samples, two per channel; NVorbis reports samples
         // directly. Returns 0 when nothing plays back.
         get
         {
            if (ctdecoder && !BaseHelper.isWebPlatform && !InternalCodecsReadPCM)
            {
               if (playback)
               {
                  if (Codec == AudioCodec.MP3_CTNLayer && nLayerReader != null)
                  {
                     return (int)(nLayerReader.Position / (4 * Channels));
                  }
                  else if (Codec == AudioCodec.MP3_NAudio && nAudioReader != null)
                  {
                     return (int)(nAudioReader.Position / (2 * Channels));
                  }
                  else if (Codec == AudioCodec.OGG_NVorbis && nVorbisReader != null)
                  {
                     return (int)nVorbisReader.DecodedPosition;
                  }
               }
            }
            else
            {
               if (playback)
               {
                  if (existsSource && Source.clip != null)
                  {
                     return Source.timeSamples;
                  }
               }
            }

            return 0;
         }
         // Inverse of the getter: samples per channel are multiplied back into each reader's own
         // unit before seeking, and the clip is moved to the same sample.
         set
         {
            if (ctdecoder && !BaseHelper.isWebPlatform && !InternalCodecsReadPCM)
            {
               if (playback)
               {
                  if (Codec == AudioCodec.MP3_CTNLayer && nLayerReader != null)
                  {
                     nLayerReader.Position = value * 4 * Channels;
                  }
                  else if (Codec == AudioCodec.MP3_NAudio && nAudioReader != null)
                  {
                     nAudioReader.Position = value * 2 * Channels;
                  }
                  else if (Codec == AudioCodec.OGG_NVorbis && nVorbisReader != null)
                  {
                     nVorbisReader.DecodedPosition = value;
                  }
               }
            }
            // The clip follows too, so a streamed clip plays on to the record's end after a seek.
            {
               if (existsSource && Source.clip != null)
               {
                  Source.timeSamples = value;
               }
            }
         }
      }

      /// <summary>Elapsed time in the playback in seconds.</summary>
      public override float Elapsed
      {
         // elapsedDuration gives seconds from the active decoder or the clip; 0.01 s is added
         // while playback runs.
         get => elapsedDuration() + (isPlayback ? 0.01f : 0f);
         // Seeks by seconds: the decoder receives a TimeSpan, and the clip receives seconds times
         // its frequency, for example 10 s at 48000 Hz is 480,000 samples.
         set
         {
            if (ctdecoder && !BaseHelper.isWebPlatform && !InternalCodecsReadPCM)
            {
               if (playback)
               {
                  TimeSpan ts = TimeSpan.FromSeconds(value);

                  if (Codec == AudioCodec.MP3_CTNLayer && nLayerReader != null)
                  {
                     nLayerReader.Time = ts;
                  }
                  else if (Codec == AudioCodec.MP3_NAudio && nAudioReader != null)
                  {
                     nAudioReader.CurrentTime = ts;
                  }
                  else if (Codec == AudioCodec.OGG_NVorbis && nVorbisReader != null)
                  {
                     nVorbisReader.DecodedTime = ts;
                  }
               }
            }
            // The clip follows too, so a streamed clip plays on to the record's end after a seek.
            {
               if (existsSource && Source.clip != null)
               {
                  AudioClip clip = Source.clip;
                  Source.timeSamples = (int)(value * (clip.frequency > 0 ? clip.frequency : 44100));
               }
            }
         }
      }

      /// <summary>Length of the Record in seconds.</summary>
      public override float Duration
      {
         // Duration, Channels and SampleRate are read from the Record, which the decoders fill in
         // when they open a file; each is 0 without a Record.
         get => Record?.Duration ?? 0f;
      }

      /// <summary>Length of the Record in samples.</summary>
      public override int Samples
      {
         // For the streamed internal decoders this is Duration times SampleRate, for example 180.5
         // s at 44100 Hz gives 7,960,050; otherwise it is the clip's sample count. It is 0
         // whenever playback is off.
         get
         {
            if (ctdecoder && !BaseHelper.isWebPlatform && !InternalCodecsReadPCM)
            {
               if (playback)
               {
                  return (int)(Duration * SampleRate);
               }
            }
            else
            {
               if (playback)
               {
                  if (existsSource && Source.clip != null)
                  {
                     return Source.clip.samples;
                  }
               }
            }

            return 0;
         }
      }

      /// <summary>Channels in the Record.</summary>
      public override int Channels
      {
         get => Record?.Channels ?? 0;
      }

      /// <summary>SampleRate of the Record.</summary>
      public override int SampleRate
      {
         get => Record?.SampleRate ?? 0;
      }

      /// <summary>Codec of the Record.</summary>
      public override AudioCodec Codec { get; protected set; }

      /// <summary>Current progress of buffering the Record (CT-decoder only).</summary>
      public override float BufferProgress { get; protected set; }

      /// <summary>Is the Turntable playing back.</summary>
      public override bool isPlayback
      {
         get => playback;
      }

      /// <summary>Is the audio for this Turntable playing back.</summary>
      public override bool isAudioPlaying { get; protected set; }

      /// <summary>Is the the stream of the Record still buffering.</summary>
      public override bool isBuffering
      {
         get => !bufferAvailable;
      }

      /// <summary>Is the Turntable paused.</summary>
      public override bool isPaused
      {
         get => paused;
         // Pauses or resumes the AudioSource; the flag is stored even when there is none.
         set
         {
            if (existsSource)
            {
               if (value)
               {
                  Source.Pause();
               }
               else
               {
                  Source.UnPause();
               }
            }

            paused = value;
         }
      }

      /// <summary>Gets the encoded PCM-stream from this Turntable.</summary>
      public override Stream DataStream { get; protected set; } = null;

      /// <summary>Volume of the player.</summary>
      public override float Volume
      {
         // Volume, Pitch, StereoPan and isMuted report fixed defaults without an AudioSource, and
         // their setters then do nothing.
         get =>
            existsSource ? Source.volume : 1f;
         set
         {
            if (existsSource) Source.volume = value;
         }
      }

      /// <summary>Pitch of the player.</summary>
      public override float Pitch
      {
         get =>
            existsSource ? Source.pitch : 1f;
         set
         {
            if (existsSource)
            {
               Source.pitch = value;
            }
         }
      }

      /// <summary>StereoPan of the player.</summary>
      public override float StereoPan
      {
         get =>
            existsSource ? Source.panStereo : 1f;
         set
         {
            if (existsSource) Source.panStereo = value;
         }
      }

      /// <summary>Is the player muted.</summary>
      public override bool isMuted
      {
         get =>
            existsSource ? Source.mute : false;
         set
         {
            if (existsSource) Source.mute = value;
         }
      }

      /// <summary>Request-Headers for the streaming, e.g. access-token.</summary>
      public Dictionary<string, string> RequestHeaders { get; } = new Dictionary<string, string>();

      /// <summary>All played Records by this Turntable.</summary>
      public override List<Record> PlayedRecords => playedRecords;

      #endregion


      #region Events

      /// <summary>An event triggered whenever a Record was cached.</summary>
      public event Cached OnCached;

      #endregion

      /// <summary>
      /// Hand the Inspector events to the base class, which raises them through its on... methods.
      /// </summary>
      protected override PlaybackStartEvent onPlaybackStarted => OnPlaybackStarted;
      protected override PlaybackEndEvent onPlaybackEnded => OnPlaybackEnded;
      protected override AudioStartEvent onAudioStarted => OnAudioStarted;
      protected override AudioEndEvent onAudioEnded => OnAudioEnded;
      protected override ErrorEvent onError => OnError;


      #region MonoBehaviour methods

      /// <summary>
      /// Sets the play-mode flag first, then registers this component as the singleton, so the last
      /// Turntable to wake becomes Instance. The AudioSource is stopped and play-on-awake cleared,
      /// so audio only starts through Play.
      /// </summary>
      private void Awake()
      {
         BaseHelper.ApplicationIsPlaying = Application.isPlaying;

         Instance = this;

         Source = GetComponent<AudioSource>();

         if (existsSource)
         {
            Source.playOnAwake = false;
            Source.Stop();
         }
         else
         {
            Debug.LogError("No 'AudioSource' found on the gameobject! Please attach one.", this);
         }

         // Reading PCM up front is turned off on WSA players, overriding the Inspector value.
         if (BaseHelper.isWSABasedPlatform && !BaseHelper.isEditorMode)
         {
            InternalCodecsReadPCM = false;
         }
      }

      /// <summary>
      /// Starts playback after Delay seconds through Invoke, and only outside editor mode.
      /// </summary>
      private void Start()
      {
         if (PlayOnStart && !BaseHelper.isEditorMode)
         {
            Invoke(nameof(Play), Delay);
         }
      }

      /// <summary>
      /// In editor mode, while no audio plays, the Record is rebuilt whenever its clip or path
      /// changes, a non-empty path taking precedence over the clip.
      /// </summary>
      private void Update()
      {
         if (BaseHelper.isEditorMode)
         {
            if (!isAudioPlaying && Record != null)
            {
               if (Record.Clip != lastClip || Record.FilePath != lastPath)
               {
                  lastPath = Record.FilePath;
                  lastClip = Record.Clip;

                  Record = string.IsNullOrEmpty(Record.FilePath) ? new Record(lastClip) : new Record(lastPath);
               }
            }
         }

         if (isAudioPlaying)
         {
            // The pitch copy is what timerTask multiplies by. Update counts play time itself only
            // while the timer thread is not alive, which covers Unity playback and decoding from
            // memory, so no second is counted twice; time is scaled by pitch, so one frame of 0.02
            // s at pitch 2 adds 0.04 s.
            pitch = Pitch;

            if (timer?.IsAlive != true)
            {
               Context.TotalPlayTime += Time.deltaTime * Source.pitch;
            }

            onAudioPlayTimeUpdate(Record, Elapsed);
         }
      }

      private void OnDisable()
      {
         Stop();
      }

      /// <summary>
      /// Keeps the Inspector sizes, all in KB, consistent in a fixed order: chunk size first, then
      /// the buffer raised to the minimum OGG buffer and to one chunk, then the cache stream raised
      /// to the buffer, each capped at the maximum. Each step compares against a value already
      /// corrected by the step before it.
      /// </summary>
      private void OnValidate()
      {
         if (Delay < 0f)
            Delay = 0f;

         if (chunkSize <= 0)
         {
            chunkSize = Config.DEFAULT_CHUNKSIZE;
         }
         else if (chunkSize > Config.MAX_CACHESTREAMSIZE)
         {
            chunkSize = Config.MAX_CACHESTREAMSIZE;
         }

         if (bufferSize <= 0)
         {
            bufferSize = Config.DEFAULT_BUFFERSIZE;
         }
         else
         {
            if (bufferSize < Constants.MIN_OGG_BUFFERSIZE)
               bufferSize = Constants.MIN_OGG_BUFFERSIZE;

            if (bufferSize < chunkSize)
            {
               bufferSize = chunkSize;
            }
            else if (bufferSize > Config.MAX_CACHESTREAMSIZE)
            {
               bufferSize = Config.MAX_CACHESTREAMSIZE;
            }
         }

         if (cacheStreamSize <= 0)
         {
            cacheStreamSize = Config.DEFAULT_CACHESTREAMSIZE;
         }
         else if (cacheStreamSize <= bufferSize)
         {
            cacheStreamSize = bufferSize;
         }
         else if (cacheStreamSize > Config.MAX_CACHESTREAMSIZE)
         {
            cacheStreamSize = Config.MAX_CACHESTREAMSIZE;
         }
      }

      /// <summary>Called when the focus of the window changes (desktop platforms).</summary>
      /// <param name="hasFocus">Flag, which is true if the window has the focus and otherwise false.</param>
      private void OnApplicationFocus(bool hasFocus)
      {
         // Focus pausing applies only on mobile or when the application pauses in the background,
         // and only when HandleFocus is set.
         if (BaseHelper.isMobilePlatform || !Application.runInBackground)
         {
            if (HandleFocus)
            {
               if (hasFocus)
               {
                  UnPause();
               }
               else
               {
                  Pause();
               }
            }
         }
      }

      /// <summary>Called when the Turntable will be destroyed.</summary>
      private void OnDestroy()
      {
         // Threads are aborted first, then coroutines stopped, so no playback loop keeps running
         // for this component; the singleton is cleared only if it still refers to this one.
         killWorker();

         StopAllCoroutines();

         if (instance == this)
            Instance = null;
      }

      #endregion

      #region Public methods

      /// <summary>
      /// Plays the record with the Turntable.
      /// </summary>
      /// <param name="_record">Play this Record on the Turntable.</param>
      public void Play(Record _record)
      {
         // Returns without effect when the component is inactive or disabled; the same guard opens
         // each public control method below.
         if (this != null && !isActiveAndEnabled)
            return;

         Record = _record;

         Play();
      }

      /// <summary>Plays the record with the Turntable.</summary>
      public override void Play()
      {
         if (this != null && !isActiveAndEnabled)
            return;

         playOrCache();
      }

      /// <summary>Pre-cache a record without playing it.</summary>
      /// <param name="_record">Cache this Record with the Turntable.</param>
      public void Cache(Record _record)
      {
         if (this != null && !isActiveAndEnabled)
            return;

         Record = _record;

         Cache();
      }

      /// <summary>Pre-cache the current record without playing it.</summary>
      public void Cache()
      {
         if (this != null && !isActiveAndEnabled)
            return;

         // Caching stays on after this call, so later playbacks also fill the cache.
         Caching = true;

         playOrCache(true);
      }

      /// <summary>Jump to the next record.</summary>
      public override void Next()
      {
         // Replays the current Record, as Previous does; while audio is playing, playOrCache turns
         // the call into a Restart.
         Play();
      }

      /// <summary>Jump to the previous record.</summary>
      public override void Previous()
      {
         Play();
      }

      /// <summary>Pauses playing the record.</summary>
      public override void Pause()
      {
         if (this != null && !isActiveAndEnabled)
            return;

         isPaused = true;
      }

      /// <summary>Resumes playing the record.</summary>
      public override void UnPause()
      {
         if (this != null && !isActiveAndEnabled)
            return;

         isPaused = false;
      }

      /// <summary>Stops playing the record.</summary>
      public override void Stop()
      {
         if (this != null && !isActiveAndEnabled)
            return;

         // Clearing playback and setting stopped ends the wait loops of both coroutines on their
         // next frame and makes readPCMData output silence; the clip is detached from the
         // AudioSource.
         playback = false;

         if (existsSource)
         {
            Source.Stop();
            Source.clip = null;
         }

         stopped = true;
      }

      /// <summary>Restarts the record.</summary>
      public override void Restart()
      {
         if (this != null && !isActiveAndEnabled)
            return;

         Stop();

         // The new playback is started after a short Invoke delay, and only outside editor mode;
         // in the editor the record is only stopped.
         if (!BaseHelper.isEditorMode)
            Invoke(nameof(Play), Constants.INVOKE_DELAY);
      }

      /// <summary>Mute the audio of the player.</summary>
      public override void Mute()
      {
         if (this != null && !isActiveAndEnabled)
            return;

         isMuted = true;
      }

      /// <summary>Mute the audio of the player.</summary>
      public override void UnMute()
      {
         if (this != null && !isActiveAndEnabled)
            return;

         isMuted = false;
      }

      #endregion

      #region Private methods

      /// <summary>Selects the correct playback method and codec.</summary>
      /// <param name="cache">Cache the Record (default: false, optional).</param>
      private void playOrCache(bool cache = false)
      {
         // Runs only on supported platforms and when the AudioSource is idle; a call during
         // playback restarts the record instead, unless only caching was asked for.
         if (Helper.isSupportedPlatform)
         {
            if (existsSource && !Source.isPlaying)
            {
               // A Record needs either a file path or a clip; without both the error is raised and
               // logged and nothing starts.
               if (Record == null || (string.IsNullOrEmpty(Record.FilePath) && Record.Clip == null))
               {
                  errorMessage = "'Record', 'FilePath' or 'Clip' is null! Please add a valid record before calling 'Play()'!";
                  onErrorInfo(Record, errorMessage);
                  Debug.LogError(errorMessage, this);

                  return;
               }

               // A record is added to the history only once. List.Contains compares with
               // Record.Equals, which uses the path and the clip.
               if (!PlayedRecords.Contains(Record))
                  PlayedRecords.Add(Record);

               // When an equal Record is already in Context.AllPlayedRecords, that stored instance
               // is used, so the sample rate, channels and duration filled in by its earlier
               // decoding carry over.
               if (!Context.AllPlayedRecords.Contains(Record))
               {
                  Context.AllPlayedRecords.Add(Record);
               }
               else
               {
                  Record = Context.AllPlayedRecords[Context.AllPlayedRecords.IndexOf(Record)]; //reuse the already prepared record
               }

               // Clears the source position and pause state left from an earlier track before any
               // path starts.
               Source.timeSamples = 0;
               isPaused = false;

               Context.TotalRecordsPlayed++;

               // Without a clip, MP3 and OGG go to the internal decoders when forced: bytes from
               // AudioData or the global cache are decoded from memory, otherwise ctPlay fetches
               // the file.
               if (Record.Clip == null) // no clip is available
               {
                  if (Record.Format == AudioFormat.MP3)
                  {
                     if (ForceInternalMP3Codec)
                     {
                        // AudioData wins over the global cache whenever it is set, for every MP3
                        // or OGG record played while it stays set.
                        byte[] data = AudioData ?? Singleton<GlobalCache>.Instance.GetData(Record.FilePath);

                        if (data != null) // audio data is cached
                        {
                           if (Config.DEBUG)
                              Debug.Log(AudioData != null ? "Data from AudioData" : ("Data CACHED: " + Record.FilePath), this);

                           Context.NumberOfCachedData++;

                           // Bytes already in memory need no further caching, so a cache-only
                           // request ends here with nothing started.
                           if (!cache)
                              ctPlayWithData(data);
                        }
                        else // audio data NOT cached
                        {
                           if (Config.DEBUG)
                              Debug.Log("Data NOT cached: " + Record.FilePath, this);

                           Context.NumberOfNonCachedData++;

                           // The cache flag is passed on, so a cache-only request fetches and
                           // decodes without starting audio.
                           ctPlay(cache);
                        }

                        return; //Don't use FMOD
                     }
                  }
                  else if (Record.Format == AudioFormat.OGG)
                  {
                     if (ForceInternalOGGCodec)
                     {
                        byte[] data = AudioData ?? Singleton<GlobalCache>.Instance.GetData(Record.FilePath);

                        if (data != null) // audio data is cached
                        {
                           if (Config.DEBUG)
                              Debug.Log(AudioData != null ? "Data from AudioData" : ("Data CACHED: " + Record.FilePath), this);

                           Context.NumberOfCachedData++;

                           if (!cache)
                              ctPlayWithData(data);
                        }
                        else // audio data NOT cached
                        {
                           if (Config.DEBUG)
                              Debug.Log("Data NOT cached: " + Record.FilePath, this);

                           Context.NumberOfNonCachedData++;

                           ctPlay(cache);
                        }

                        return; //Don't use FMOD
                     }
                  }
               }

               // Unity playback: a clip from the global cache, otherwise a download in
               // unityPlayAudio; a record that carries its own clip goes straight to playback.
               if (Record.Clip == null)
               {
                  AudioClip clip = Singleton<GlobalCache>.Instance.GetClip(Record.FilePath);

                  if (clip != null)
                  {
                     if (Config.DEBUG)
                        Debug.Log("Clip CACHED: " + Record.FilePath, this);

                     Context.NumberOfCachedClips++;

                     if (!cache)
                        unityPlayWithClip(clip);
                  }
                  else
                  {
                     if (Config.DEBUG)
                        Debug.Log("Clip NOT cached: " + Record.FilePath, this);

                     Context.NumberOfNonCachedClips++;

                     unityPlay(cache);
                  }
               }
               else
               {
                  if (Config.DEBUG)
                     Debug.Log("Clip: " + Record.Clip, this);

                  unityPlayWithClip(Record.Clip);
               }
            }
            else
            {
               // The source is already playing, so the record is restarted rather than started a
               // second time.
               if (Config.DEBUG)
                  Debug.Log("Restart: " + Record, this);

               if (!cache)
                  Restart();
            }
         }
         else
         {
            logUnsupportedPlatform();
         }
      }

      private void logUnsupportedPlatform()
      {
         errorMessage = "'DJ' is not supported on the current platform!";

         Debug.LogWarning(errorMessage, this);

         onErrorInfo(Record, errorMessage);
      }

      /// <summary>Log a data-exception.</summary>
      /// <param name="ex">Exception to log.</param>
      private void logDataError(Exception ex)
      {
         // Called from readPCMData when a decoder throws. Clearing playback ends the coroutine's
         // wait loop, and the coroutine's finally block reports errorMessage through onErrorInfo.
         error = true;
         errorMessage = $"{Record}{Environment.NewLine}Could not read audio after {BaseHelper.FormatSecondsToHourMinSec(Elapsed)}! This is typically a sign of a buffer underun:{Environment.NewLine}{ex}";
         Debug.LogError(errorMessage, this);

         playback = false;
      }

      /// <summary>The elapsed time of the record in seconds.</summary>
      /// <returns>The elapsed time of the record in seconds.</returns>
      private float elapsedDuration()
      {
         // Asks the reader matching Codec for its time when the streamed internal decoders are in
         // use, otherwise divides the clip's timeSamples by its frequency, for example 2,646,000
         // at 44100 Hz is 60 s. Returns 0 without a reader or clip.
         float result = 0f;

         if (ctdecoder && !BaseHelper.isWebPlatform && !InternalCodecsReadPCM)
         {
            if (Codec == AudioCodec.MP3_CTNLayer)
            {
               if (nLayerReader != null)
               {
                  result = (float)nLayerReader.Time.TotalSeconds;
               }
            }
            else if (Codec == AudioCodec.MP3_NAudio)
            {
               if (nAudioReader != null)
               {
                  result = (float)nAudioReader.CurrentTime.TotalSeconds;
               }
            }
            else if (Codec == AudioCodec.OGG_NVorbis)
            {
               if (nVorbisReader != null)
               {
                  result = (float)nVorbisReader.DecodedTime.TotalSeconds;
               }
            }
         }
         else
         {
            if (existsSource && Source.clip != null)
            {
               AudioClip clip = Source.clip;
               result = (float)Source.timeSamples / (clip.frequency > 0 ? clip.frequency : 44100);
            }
         }

         return result;
      }

      /// <summary>
      /// Rewinds both the active decoder and the clip to the start; waitController calls it to loop
      /// a track in loop mode.
      /// </summary>
      private void resetReaderPosition()
      {
         if (ctdecoder && !BaseHelper.isWebPlatform && !InternalCodecsReadPCM)
         {
            if (Codec == AudioCodec.MP3_CTNLayer)
            {
               if (nLayerReader != null)
               {
                  nLayerReader.Position = 0;
               }
            }
            else if (Codec == AudioCodec.MP3_NAudio)
            {
               if (nAudioReader != null)
               {
                  nAudioReader.Position = 0;
               }
            }
            else if (Codec == AudioCodec.OGG_NVorbis)
            {
               if (nVorbisReader != null)
               {
                  nVorbisReader.DecodedPosition = 0;
               }
            }
         }

         if (existsSource && Source.clip != null)
         {
            Source.timeSamples = 0;
         }
      }

      /// <summary>
      /// PCM reader callback of the streamed clips made in ctPlayAudio: Unity calls it whenever it
      /// needs the next block of interleaved samples. It decodes straight into data while playback
      /// runs and the buffer is available, and writes zeros otherwise.
      /// </summary>
      private void readPCMData(float[] data)
      {
         if (data != null)
         {
            if (playback && !stopped && bufferAvailable)
            {
               // Cleared first, so a short read leaves silence and not the samples of the last block.
               Array.Clear(data, 0, data.Length);

               if (Codec == AudioCodec.MP3_CTNLayer)
               {
                  if (nLayerReader != null)
                  {
                     try
                     {
                        nLayerReader.ReadSamples(data, 0, data.Length);
                     }
                     catch (Exception ex)
                     {
                        logDataError(ex);
                     }
                  }
               }
               else if (Codec == AudioCodec.MP3_NAudio)
               {
                  if (nAudioReader != null)
                  {
                     // NAudio yields 16-bit PCM bytes, two per sample, so the byte buffer is twice
                     // the float count: 4096 floats need 8192 bytes.
                     byte[] bData = new byte[data.Length * 2];

                     try
                     {
                        int read = nAudioReader.Read(bData, 0, bData.Length);

                        // On a short read only the converted part is copied. The rest of data
                        // stays silent.
                        if (read > 0)
                        {
                           float[] fData = bData.CTToFloatArray(read);
                           Array.Copy(fData, 0, data, 0, fData.Length);
                        }
                     }
                     catch (Exception ex)
                     {
                        logDataError(ex);
                     }
                  }
               }
               else if (Codec == AudioCodec.OGG_NVorbis)
               {
                  if (nVorbisReader != null)
                  {
                     try
                     {
                        nVorbisReader.ReadSamples(data, 0, data.Length);
                     }
                     catch (Exception ex)
                     {
                        logDataError(ex);
                     }
                  }
               }
            }
            else
            {
               // Not playing, stopped or still buffering: the block is filled with silence.
               Array.Copy(new float[data.Length], 0, data, 0, data.Length);
            }

            // The block, decoded or silent, is appended to the captured stream as bytes.
            if (CaptureDataStream && DataStream != null)
            {
               byte[] bytes = data.CTToByteArray();

               DataStream.Write(bytes, 0, bytes.Length);
            }
         }
      }

      /// <summary>Task with the playback timer.</summary>
      /// <param name="_playback">Flag that is true while playback is ongoing.</param>
      private void timerTask(ref bool _playback)
      {
         // Runs on the timer thread every 100 ms until the flag passed by ref, the playback field,
         // turns false; the do-while runs at least one pass. Each pass adds the wall time since
         // the previous pass, scaled by pitch, to the total play time, but not while buffering;
         // 0.1 s at pitch 1.5 adds 0.15 s.
         int sleep = 100;
         DateTime dtBefore = DateTime.Now;
         DateTime dtAfter;

         float elapsed = 0f;

         do
         {
            dtAfter = DateTime.Now;

            if (!isBuffering)
            {
               elapsed = (float)(dtAfter - dtBefore).TotalSeconds * pitch;

               Context.TotalPlayTime += elapsed;
            }

            // dtBefore advances even while buffering, so buffering time is dropped rather than
            // added later.
            dtBefore = dtAfter;

            Thread.Sleep(sleep);
         }
         while (_playback);
      }

      /// <summary>Task reading a stream.</summary>
      /// <param name="_record">Current Record.</param>
      /// <param name="_playback">Flag that is true while playback is ongoing.</param>
      /// <param name="_ms">Memory stream.</param>
      /// <param name="_error">Flag that is true if an error has occurred.</param>
      /// <param name="_errorMessage">Error message (if there is any).</param>
      /// <param name="_buffered">Flag that is true if the stream should be buffered.</param>
      private void readStream(ref Record _record, ref bool _playback, ref Stream _ms, ref bool _error, ref string _errorMessage, ref bool _buffered)
      {
         // Runs on the worker thread. The ref parameters are the coroutine's record, the playback
         // and error fields, ms and the captured buffered flag, so its writes are seen by the
         // coroutine's loops.
         if (_record != null)
         {
            try
            {
               // Sets the process-wide certificate validation callback of ServicePointManager
               // before the request is made.
               ServicePointManager.ServerCertificateValidationCallback = NetworkHelper.RemoteCertificateValidationCallback;

               // No time-out, and at most 20 connections per host.
               using (CTWebClient client = new CTWebClient(int.MaxValue, 20))
               {
                  var request = client.CTGetWebRequest(_record.Url.Trim());

                  // Custom headers replace all default request headers; pairs with an empty key or
                  // value are skipped.
                  if (RequestHeaders.Count > 0)
                  {
                     request.Headers.Clear();

                     foreach (var data in RequestHeaders)
                     {
                        if (!string.IsNullOrEmpty(data.Key) && !string.IsNullOrEmpty(data.Value))
                        {
                           request.Headers.Add(data.Key, data.Value);
                        }
                     }
                  }

                  using (WebResponse response = request.GetResponse())
                  {
                     using (Stream stream = response.GetResponseStream())
                     {
                        if (stream != null)
                        {
                           byte[] buffer = new byte[ChunkSize];
                           // Opening the stream sets playback, which releases the coroutine's
                           // first wait loop, also for a cache-only request.
                           _playback = true;

                           do
                           {
                              // Reads up to one chunk at a time and appends it to ms until the
                              // server ends the stream or playback is cleared; a chunk read after
                              // playback was cleared is dropped.
                              int rd = stream.Read(buffer, 0, buffer.Length);

                              if (rd <= 0)
                                 break;

                              if (_playback)
                                 _ms.Write(buffer, 0, rd);

                           } while (_playback);
                        }
                     }
                  }
               }
            }
            catch (ThreadAbortException)
            {
               // killWorker aborts this thread; playback is cleared so the timer and the coroutine
               // stop as well.
               _playback = false;
            }
            catch (Exception ex)
            {
               _error = true;
               _errorMessage = $"{_record}{Environment.NewLine}Could not read file after {BaseHelper.FormatSecondsToHourMinSec(Elapsed)}!{Environment.NewLine}{ex}";
               Debug.LogError(_errorMessage, this);

               _playback = false;
            }
         }

         // Set on every way out, even after a failure or with a null record, so the buffering loop
         // in ctPlayAudio always ends.
         _buffered = true;
      }

      /// <summary>
      /// Maps a Record format to the type Unity's loader expects; any unmapped format gives
      /// UNKNOWN, which unityPlayAudio reports as having no decoder.
      /// </summary>
      private static AudioType determineAudioType(AudioFormat audioFormat)
      {
         AudioType result = AudioType.UNKNOWN;

         switch (audioFormat)
         {
            case AudioFormat.MP3:
               result = AudioType.MPEG;
               break;
            case AudioFormat.OGG:
               result = AudioType.OGGVORBIS;
               break;
            case AudioFormat.XM:
               result = AudioType.XM;
               break;
            case AudioFormat.IT:
               result = AudioType.IT;
               break;
            case AudioFormat.MOD:
               result = AudioType.MOD;
               break;
            case AudioFormat.S3M:
               result = AudioType.S3M;
               break;
            case AudioFormat.WAV:
               result = AudioType.WAV;
               break;
            case AudioFormat.AIFF:
               result = AudioType.AIFF;
               break;
            default:
               Debug.LogWarning("Could not determine audio type from format: " + audioFormat);
               break;
         }

         return result;
      }

      /// <summary>Plays back the current record.</summary>
      /// <param name="cache">Cache the Record.</param>
      private void ctPlay(bool cache)
      {
         // No data means ctPlayAudio fetches the file itself, by full download or by streaming.
         ctPlayWithData(null, cache);
      }

      /// <summary>Plays back the current record.</summary>
      /// <param name="data">PCM data to play (optional).</param>
      /// <param name="cache">Cache the Record (default: false, optional).</param>
      private void ctPlayWithData(byte[] data, bool cache = false)
      {
         // Picks the decoder from the format: MP3 uses the Windows default codec on the Windows
         // platform, except in the macOS or Linux editor, and NLayer elsewhere; OGG uses NVorbis.
         // Any other format is reported and nothing starts.
         ctdecoder = true;

         if (Record.Format == AudioFormat.MP3)
         {
            Codec = BaseHelper.isWindowsPlatform && !BaseHelper.isMacOSEditor && !BaseHelper.isLinuxEditor ? Constants.DEFAULT_CODEC_MP3_WINDOWS : AudioCodec.MP3_CTNLayer;
         }
         else if (Record.Format == AudioFormat.OGG)
         {
            Codec = AudioCodec.OGG_NVorbis;
         }
         else
         {
            errorMessage = $"{Record}{Environment.NewLine}Audio format not supported: {Record.Format}";
            Debug.LogError(errorMessage, this);
            onErrorInfo(Record, errorMessage);

            return;
         }

         StartCoroutine(ctPlayAudio(data, cache));
      }

      /// <summary>
      /// Handles three internal-decoder cases in one coroutine: bytes given in data, a complete
      /// download when streaming is off, and a download streamed by a worker thread. Each opens a
      /// reader over ms, copies sample rate, channels and duration into the Record, starts a clip,
      /// waits each frame through waitController until playback ends, and the download cases may
      /// add the bytes to the global cache. The finally block stops, frees the clip and reader, and
      /// raises the error and end events.
      /// </summary>
      private IEnumerator ctPlayAudio(byte[] data, bool cache)
      {
         // The Record is taken into a local, so later changes to the Record property do not affect
         // this playback.
         Record _record = Record;
         AudioClip ac = null;

         // Random.Range with integers excludes the upper bound, so the interval is 1000 to 2999
         // frames.
         oggCacheCleanFrameCount = UnityEngine.Random.Range(1000, 3000);

         // playback starts false and onPlaybackStart sets it when playing; for a cache-only
         // request onPlaybackStart is skipped, so it stays false unless the streaming worker sets
         // it.
         playback = false;
         error = false;
         errorMessage = string.Empty;
         Position = 0f;
         int totalSamples = 0;
         stopped = false;

         if (!cache)
            onPlaybackStart(_record);

         try
         {
            if (data == null)
            {
               // Local files play without a network; remote files need an internet connection.
               if (_record.isLocalFile || NetworkHelper.isInternetAvailable)
               {
                  if (!Streaming)
                  {
                     BufferProgress = 0f;
                     bufferAvailable = false;
                     float[] pcmData = null;

                     onBufferingStart(_record);

                     // Streaming off: the whole file is downloaded with UnityWebRequest and
                     // wrapped in a MemoryStream before any decoding.
                     using (UnityWebRequest www = UnityWebRequest.Get(Record.Url))
                     {
                        yield return www.SendWebRequest();

                        if (www.result != UnityWebRequest.Result.ConnectionError && www.result != UnityWebRequest.Result.ProtocolError)
                        {
                           using (ms = new MemoryStream(www.downloadHandler.data))
                           {
                              BufferProgress = 1f;
                              onBufferingProgressUpdate(_record, BufferProgress);

                              bufferAvailable = true;

                              onBufferingEnd(_record);

                              // Decoding continues only while playback is on and Stop was not
                              // called during the download.
                              if (playback && !stopped)
                              {
                                 bool success = true;

                                 if (Codec == AudioCodec.MP3_CTNLayer)
                                 {
                                    try
                                    {
                                       nLayerReader = new MpegFile(ms);

                                       _record.SampleRate = nLayerReader.SampleRate;
                                       _record.Channels = nLayerReader.Channels;
                                       _record.Duration = (float)nLayerReader.Duration.TotalSeconds;
                                    }
                                    catch (Exception ex)
                                    {
                                       Debug.LogError($"{_record}{Environment.NewLine}Could not read data from file with NLayer!{Environment.NewLine}{Environment.NewLine}{ex}", this);
                                       success = false;
                                    }

                                    // Sample rates outside 32000 to 48000 Hz are rejected before
                                    // any decoding.
                                    if (SampleRate < 32000 || SampleRate > 48000)
                                    {
                                       error = true;
                                       playback = false;
                                       success = false;

                                       errorMessage = $"Only MP3 with layer 3 specs is supported! MPEG-1 (Audio Layer III) allows the following sample rates: 32kHz, 44.1kHz and 48kHz! Data has a sample rate of {SampleRate}kHz";
                                       Debug.LogError(errorMessage, this);
                                    }
                                    else if (BaseHelper.isWebPlatform) //NLayer only for WebGL
                                    {
                                       // On web the whole track is decoded on the main thread;
                                       // with InternalCodecsReadPCM elsewhere it is decoded on a
                                       // thread while the coroutine yields each frame until the
                                       // thread ends.
                                       readPCMNLayer(out pcmData, (int)_record.Duration);
                                    }
                                    else if (InternalCodecsReadPCM)
                                    {
                                       int duration = (int)_record.Duration;
                                       // The duration is copied to a local before the thread
                                       // starts; the thread writes pcmData, a captured local,
                                       // through the out parameter.
                                       Thread reader = new Thread(() => readPCMNLayer(out pcmData, duration));
                                       reader.Start();

                                       do
                                       {
                                          yield return null;
                                       }
                                       while (reader.IsAlive);
                                    }
                                 }
                                 else if (Codec == AudioCodec.MP3_NAudio)
                                 {
                                    try
                                    {
                                       nAudioReader = new Mp3FileReader(ms);

                                       _record.SampleRate = nAudioReader.WaveFormat.SampleRate;
                                       _record.Channels = nAudioReader.WaveFormat.Channels;
                                       _record.Duration = (float)nAudioReader.TotalTime.TotalSeconds;
                                    }
                                    catch (Exception ex)
                                    {
                                       Debug.LogError($"{_record}{Environment.NewLine}Could not read data from file with NAudio!{Environment.NewLine}{Environment.NewLine}{ex}", this);
                                       success = false;
                                    }

                                    if (BaseHelper.isWebPlatform)
                                    {
                                       readPCMNAudio(out pcmData, (int)_record.Duration);
                                    }
                                    else if (InternalCodecsReadPCM)
                                    {
                                       int duration = (int)_record.Duration;
                                       Thread reader = new Thread(() => readPCMNAudio(out pcmData, duration));
                                       reader.Start();

                                       do
                                       {
                                          yield return null;
                                       }
                                       while (reader.IsAlive);
                                    }
                                 }
                                 else if (Codec == AudioCodec.OGG_NVorbis)
                                 {
                                    try
                                    {
                                       nVorbisReader = new VorbisReader(ms, false);

                                       _record.SampleRate = nVorbisReader.SampleRate;
                                       _record.Channels = nVorbisReader.Channels;
                                       _record.Duration = (float)nVorbisReader.TotalTime.TotalSeconds;
                                    }
                                    catch (Exception ex)
                                    {
                                       Debug.LogError($"{_record}{Environment.NewLine}Could not read data from file with NVorbis!{Environment.NewLine}{Environment.NewLine}{ex}", this);
                                       success = false;
                                    }

                                    if (BaseHelper.isWebPlatform)
                                    {
                                       readPCMNVorbis(out pcmData, (int)_record.Duration);
                                    }
                                    else if (InternalCodecsReadPCM)
                                    {
                                       int duration = (int)_record.Duration;
                                       Thread reader = new Thread(() => readPCMNVorbis(out pcmData, duration));
                                       reader.Start();

                                       do
                                       {
                                          yield return null;
                                       }
                                       while (reader.IsAlive);
                                    }
                                 }
                                 else
                                 {
                                    success = false;
                                    errorMessage = $"{_record}{Environment.NewLine}Unsupported codec: {Codec}";
                                    Debug.LogError(errorMessage, this);
                                 }

                                 // Length of the streamed clip in samples per channel, for example
                                 // 180.5 s at 44100 Hz is 7,960,050.
                                 totalSamples = (int)(_record.Duration * SampleRate);

                                 if (!success)
                                 {
                                    error = true;
                                    errorMessage = _record + Environment.NewLine + "Could not play the file -> Please try another one!";
                                    Debug.LogError(errorMessage, this);
                                    playback = false;
                                 }
                                 else
                                 {
                                    //needs reset after loading the duration
                                    if (Codec == AudioCodec.OGG_NVorbis)
                                    {
                                       ms.Position = 0;
                                    }

                                    if (!cache)
                                    {
                                       if (BaseHelper.isWebPlatform || InternalCodecsReadPCM)
                                       {
                                          // A fully decoded track is one interleaved array, so its
                                          // length in samples per channel is the array length over
                                          // Channels: 15,900,000 stereo floats give 7,950,000.
                                          ac = AudioClip.Create(_record.FilePath, pcmData.Length / Channels, Channels, SampleRate, false);
                                          ac.SetData(pcmData, 0);

                                          yield return null;
                                       }
                                       else
                                       {
                                          if (CaptureDataStream)
                                          {
                                             // The capture stream exists before the clip starts,
                                             // since readPCMData writes to it from the first
                                             // block.
                                             DataStream = new MemoryCacheStream(131072, 524288);
                                          }

                                          // A streamed clip: Unity pulls its samples through
                                          // readPCMData from the reader opened over ms.
                                          ac = AudioClip.Create(_record.FilePath, totalSamples, Channels, SampleRate, true, readPCMData);
                                       }

                                       Source.clip = ac;
                                       Source.Play();

                                       onAudioStart(_record);
                                    }
                                    else
                                    {
                                       // Cache-only: no clip starts, and clearing playback lets
                                       // the wait loop below end at once.
                                       playback = false;
                                    }
                                 }

                                 // Waits frame by frame until Stop, an error or the end of the
                                 // clip; waitController handles end-of-track and looping.
                                 do
                                 {
                                    yield return null;
                                    waitController(_record);
                                 }
                                 while (playback && !stopped && Source.CTHasActiveClip());

                                 if (success && !error)
                                 {
                                    // Copies all bytes of ms into the global cache after the wait
                                    // loop, once per file path, and only when the decoder opened
                                    // and no error was set.
                                    if (Caching && !GlobalCache.AudioDatas.ContainsKey(_record.FilePath))
                                    {
                                       if (Config.DEBUG)
                                          Debug.Log("Adding record to data-cache: " + _record, this);

                                       ms.Position = 0;
                                       byte[] bytes = new byte[ms.Length];
                                       ms.Read(bytes, 0, (int)ms.Length);
                                       Singleton<GlobalCache>.Instance.AddData(_record.FilePath, bytes);
                                       onCached(_record);
                                    }

                                    if (!cache)
                                       onAudioEnd(_record);
                                 }
                              }
                           }
                        }
                        else
                        {
                           error = true;
                           errorMessage = $"{_record}{Environment.NewLine}Could not download the file: {www.error}";
                           Debug.LogError(errorMessage, this);
                        }
                     }
                  }
                  else
                  {
                     BufferProgress = 0f;
                     bufferAvailable = false;
                     float bufferCurrentProgress = 0f;
                     bool buffered = false;
                     // Streaming on: the download runs on a worker thread into ms, and playback
                     // may start once enough bytes have arrived.
                     int totalSize = (int)_record.FileSize;

                     // Reading FileSize starts its load. The size is read again once it is loaded,
                     // so totalSize and the thresholds below come from the real size.
                     do
                     {
                        yield return null;
                     }
                     while (!_record.isFileSizeLoaded);

                     totalSize = (int)_record.FileSize;

                     // The buffering threshold in bytes: BufferSize, or the whole file when
                     // UseAutomaticBufferSize is set.
                     int sizeForBufferStart = BufferSize;

                     if (UseAutomaticBufferSize)
                        sizeForBufferStart = totalSize;

                     // Only a known, positive size changes the cache stream size; the 1024 extra
                     // bytes keep the size, truncated to whole KB, at or above the file size.
                     if (UseAutomaticCacheStreamSize)
                        if (totalSize > 0)
                           CacheStreamSize = totalSize + 1024;

                     using (ms = new MemoryCacheStream(CacheStreamSize, Config.MAX_CACHESTREAMSIZE * 1024))
                     {
                        // A threshold of zero or less, or one above the cache stream size, fails
                        // here before any download.
                        if (sizeForBufferStart <= 0)
                        {
                           errorMessage = "File has an invalid size: " + _record;
                           Debug.LogError(errorMessage, this);
                           error = true;
                           playback = false;
                        }
                        else if (sizeForBufferStart > this.CacheStreamSize)
                        {
                           errorMessage = "File is larger than the 'Cache Stream Size'! Please increase the 'Cache Stream Size' or choose another file: " + _record;
                           Debug.LogError(errorMessage, this);
                           error = true;
                           playback = false;
                        }
                        else
                        {
                           onBufferingStart(_record);
                           onBufferingProgressUpdate(_record, BufferProgress);

                           // Any earlier worker and timer are aborted before a new worker starts
                           // sharing the fields.
                           killWorker();

                           worker = new Thread(() => readStream(ref _record, ref playback, ref ms, ref error, ref errorMessage, ref buffered));
                           worker.Start();

                           // Waits until the worker has opened the response, or until Stop or an
                           // error.
                           do
                           {
                              yield return null;
                           }
                           while (!playback && !stopped && !error);

                           // Reports progress as bytes so far over the threshold, for example
                           // 1,250,000 of 5,000,000 is 0.25, raising the event only on a change
                           // above 0.0001. Ends when enough bytes arrived, the worker finished, or
                           // playback stopped.
                           do
                           {
                              BufferProgress = (float)ms.Length / sizeForBufferStart;

                              if (Mathf.Abs(BufferProgress - bufferCurrentProgress) > 0.0001f)
                              {
                                 onBufferingProgressUpdate(_record, BufferProgress);
                                 bufferCurrentProgress = BufferProgress;
                              }

                              yield return null;
                           }
                           while (playback && !stopped && !buffered && ms.Length < sizeForBufferStart);

                           // Progress is reported as 1 even when the loop ended early through a
                           // stop or an error.
                           BufferProgress = 1f;
                           onBufferingProgressUpdate(_record, BufferProgress);

                           bufferAvailable = true;

                           onBufferingEnd(_record);

                           if (playback && !stopped)
                           {
                              bool success = true;

                              // The timer counts play time while this playback runs; while it is
                              // alive Update does not count time itself.
                              timer = new Thread(() => timerTask(ref playback));
                              timer.Start();

                              try
                              {
                                 if (Codec == AudioCodec.MP3_CTNLayer)
                                 {
                                    // The reader is opened over ms while the worker may still be
                                    // appending to it.
                                    nLayerReader = new MpegFile(ms);

                                    _record.SampleRate = nLayerReader.SampleRate;

                                    if (SampleRate < 32000 || SampleRate > 48000)
                                    {
                                       error = true;
                                       playback = false;
                                       success = false;

                                       errorMessage = $"Only MP3 with layer 3 specs is supported! MPEG-1 (Audio Layer III) allows the following sample rates: 32kHz, 44.1kHz and 48kHz! Data has a sample rate of {SampleRate}kHz";
                                       Debug.LogError(errorMessage, this);
                                    }
                                    else
                                    {
                                       _record.Channels = nLayerReader.Channels;

                                       // The duration is read from the reader only when the whole
                                       // file was buffered; otherwise the Record keeps its earlier
                                       // duration, which updateDuration refreshes during playback.
                                       if (UseAutomaticBufferSize)
                                          _record.Duration = (float)nLayerReader.Duration.TotalSeconds;
                                    }
                                 }
                                 else if (Codec == AudioCodec.MP3_NAudio)
                                 {
                                    nAudioReader = new Mp3FileReader(ms);

                                    _record.SampleRate = nAudioReader.WaveFormat.SampleRate;
                                    _record.Channels = nAudioReader.WaveFormat.Channels;

                                    if (UseAutomaticBufferSize)
                                       _record.Duration = (float)nAudioReader.TotalTime.TotalSeconds;
                                    else
                                       _record.Bitrate = nAudioReader.Mp3WaveFormat.AverageBytesPerSecond / 125;
                                 }
                                 else if (Codec == AudioCodec.OGG_NVorbis)
                                 {
                                    nVorbisReader = new VorbisReader(ms, false);

                                    _record.SampleRate = nVorbisReader.SampleRate;
                                    _record.Channels = nVorbisReader.Channels;

                                    if (UseAutomaticBufferSize)
                                       _record.Duration = (float)nVorbisReader.TotalTime.TotalSeconds;
                                    else
                                       _record.Bitrate = nVorbisReader.NominalBitrate / 1000; //can't trust the bitrate for OGGs (bad quality)
                                 }
                                 else
                                 {
                                    success = false;
                                    errorMessage = $"{_record}{Environment.NewLine}Unsupported codec: {Codec}";
                                    Debug.LogError(errorMessage, this);
                                 }

                                 totalSamples = (int)(_record.Duration * SampleRate);
                              }
                              catch (Exception ex)
                              {
                                 Debug.LogError($"{_record}{Environment.NewLine}Could not read data from file!{Environment.NewLine}{ex}", this);
                                 success = false;
                              }

                              if (!success)
                              {
                                 error = true;
                                 errorMessage = _record + Environment.NewLine + "Could not play the file -> Please try another one!";
                                 Debug.LogError(errorMessage, this);
                                 playback = false;
                              }
                              else
                              {
                                 //needs reset after loading the duration
                                 if (Codec == AudioCodec.OGG_NVorbis)
                                 {
                                    ms.Position = 0;
                                 }

                                 if (!cache)
                                 {
                                    if (CaptureDataStream)
                                    {
                                       DataStream = new MemoryCacheStream(131072, 524288);
                                    }

                                    ac = AudioClip.Create(_record.FilePath, totalSamples, Channels, SampleRate, true, readPCMData);

                                    Source.clip = ac;
                                    Source.Play();

                                    onAudioStart(_record);
                                 }
                                 else
                                 {
                                    playback = false;
                                 }
                              }

                              // The duration is re-read only after at least 0.5 s and only if ms
                              // grew since the last check; elapsed then starts again from 0.
                              float elapsed = 0f;
                              long currentSize = 0;

                              do
                              {
                                 yield return null;
                                 waitController(_record);

                                 elapsed += Time.deltaTime;

                                 //updates the duration to avoid the finishing of the playback
                                 if (!UseAutomaticBufferSize && playback && elapsed >= 0.5f && currentSize < ms.Length)
                                 {
                                    currentSize = ms.Length;
                                    updateDuration();

                                    elapsed = 0f;
                                 }
                              }
                              while (playback && !stopped && Source.CTHasActiveClip());

                              if (success && !error)
                              {
                                 if (Caching && !GlobalCache.AudioDatas.ContainsKey(_record.FilePath))
                                 {
                                    if (Config.DEBUG)
                                       Debug.Log("Adding record to data-cache: " + _record, this);

                                    ms.Position = 0;
                                    byte[] bytes = new byte[ms.Length];
                                    ms.Read(bytes, 0, (int)ms.Length);
                                    Singleton<GlobalCache>.Instance.AddData(_record.FilePath, bytes);
                                    onCached(_record);
                                 }

                                 if (!cache)
                                    onAudioEnd(_record);
                              }
                           }
                        }
                     }
                  }
               }
               else
               {
                  errorMessage = "No internet connection available! Can't play (stream) the record!";
                  Debug.LogError(errorMessage, this);
                  onErrorInfo(_record, errorMessage);
               }
            }
            else
            {
               // Bytes already in memory count as fully buffered, so readPCMData decodes from the
               // first block.
               bufferAvailable = true;
               float[] pcmData = null;

               using (ms = new MemoryStream(data))
               {
                  if (playback && !stopped)
                  {
                     bool success = true;

                     if (Codec == AudioCodec.MP3_CTNLayer)
                     {
                        try
                        {
                           nLayerReader = new MpegFile(ms);

                           _record.SampleRate = nLayerReader.SampleRate;
                           _record.Channels = nLayerReader.Channels;
                           _record.Duration = (float)nLayerReader.Duration.TotalSeconds;
                        }
                        catch (Exception ex)
                        {
                           Debug.LogError($"{_record}{Environment.NewLine}Could not read data from file with NLayer!{Environment.NewLine}{Environment.NewLine}{ex}", this);
                           success = false;
                        }

                        if (SampleRate < 32000 || SampleRate > 48000)
                        {
                           error = true;
                           playback = false;
                           success = false;

                           errorMessage = $"Only MP3 with layer 3 specs is supported! MPEG-1 (Audio Layer III) allows the following sample rates: 32kHz, 44.1kHz and 48kHz! Data has a sample rate of {SampleRate}kHz";
                           Debug.LogError(errorMessage, this);
                        }
                        else if (BaseHelper.isWebPlatform) //NLayer only for WebGL
                        {
                           readPCMNLayer(out pcmData, (int)_record.Duration);
                        }
                        else if (InternalCodecsReadPCM)
                        {
                           int duration = (int)_record.Duration;
                           Thread reader = new Thread(() => readPCMNLayer(out pcmData, duration));
                           reader.Start();

                           do
                           {
                              yield return null;
                           }
                           while (reader.IsAlive);
                        }
                     }
                     else if (Codec == AudioCodec.MP3_NAudio)
                     {
                        try
                        {
                           nAudioReader = new Mp3FileReader(ms);

                           _record.SampleRate = nAudioReader.WaveFormat.SampleRate;
                           _record.Channels = nAudioReader.WaveFormat.Channels;
                           _record.Duration = (float)nAudioReader.TotalTime.TotalSeconds;
                        }
                        catch (Exception ex)
                        {
                           Debug.LogError($"{_record}{Environment.NewLine}Could not read data from file with NAudio!{Environment.NewLine}{Environment.NewLine}{ex}", this);
                           success = false;
                        }

                        if (BaseHelper.isWebPlatform) //NAudio only for WebGL
                        {
                           readPCMNAudio(out pcmData, (int)_record.Duration);
                        }
                        else if (InternalCodecsReadPCM)
                        {
                           int duration = (int)_record.Duration;
                           Thread reader = new Thread(() => readPCMNAudio(out pcmData, duration));
                           reader.Start();

                           do
                           {
                              yield return null;
                           }
                           while (reader.IsAlive);
                        }
                     }
                     else if (Codec == AudioCodec.OGG_NVorbis)
                     {
                        try
                        {
                           nVorbisReader = new VorbisReader(ms, false);

                           _record.SampleRate = nVorbisReader.SampleRate;
                           _record.Channels = nVorbisReader.Channels;
                           _record.Duration = (float)nVorbisReader.TotalTime.TotalSeconds;
                        }
                        catch (Exception ex)
                        {
                           Debug.LogError($"{_record}{Environment.NewLine}Could not read data from file with NVorbis!{Environment.NewLine}{Environment.NewLine}{ex}", this);
                           success = false;
                        }

                        if (BaseHelper.isWebPlatform) //NVorbis only for WebGL
                        {
                           readPCMNVorbis(out pcmData, (int)_record.Duration);
                        }
                        else if (InternalCodecsReadPCM)
                        {
                           int duration = (int)_record.Duration;
                           Thread reader = new Thread(() => readPCMNVorbis(out pcmData, duration));
                           reader.Start();

                           do
                           {
                              yield return null;
                           }
                           while (reader.IsAlive);
                        }
                     }
                     else
                     {
                        success = false;
                        errorMessage = $"{_record}{Environment.NewLine}Unsupported codec: {Codec}";
                        Debug.LogError(errorMessage, this);
                     }

                     totalSamples = (int)(_record.Duration * SampleRate);

                     if (!success)
                     {
                        error = true;
                        errorMessage = _record + Environment.NewLine + "Could not play the file -> Please try another one!";
                        Debug.LogError(errorMessage, this);
                        playback = false;
                     }
                     else
                     {
                        //needs reset after loading the duration
                        if (Codec == AudioCodec.OGG_NVorbis)
                        {
                           ms.Position = 0;
                        }

                        if (BaseHelper.isWebPlatform || InternalCodecsReadPCM)
                        {
                           ac = AudioClip.Create(_record.FilePath, pcmData.Length / Channels, Channels, SampleRate, false);
                           ac.SetData(pcmData, 0);

                           yield return null;
                        }
                        else
                        {
                           if (CaptureDataStream)
                           {
                              DataStream = new MemoryCacheStream(131072, 524288);
                           }

                           ac = AudioClip.Create(_record.FilePath, totalSamples, Channels, SampleRate, true, readPCMData);
                        }

                        Source.clip = ac;
                        Source.Play();

                        onAudioStart(_record);
                     }

                     do
                     {
                        yield return null;
                        waitController(_record);
                     }
                     while (playback && !stopped && Source.CTHasActiveClip());

                     // The bytes came from memory, so nothing is added to the cache on this path.
                     if (success && !error)
                        onAudioEnd(_record);
                  }
               }
            }
         }
         finally
         {
            // Cleanup for every path through the try: stops the source, destroys the clip made
            // here, disposes the reader matching Codec, and for NVorbis also clears its setup
            // cache.
            Stop();

            if (ac != null)
                  Destroy(ac);

            if (Codec == AudioCodec.MP3_CTNLayer)
            {
               if (nLayerReader != null)
               {
                  nLayerReader.Dispose();
                  nLayerReader = null;
               }
            }
            else if (Codec == AudioCodec.MP3_NAudio)
            {
               if (nAudioReader != null)
               {
                  nAudioReader.Dispose();
                  nAudioReader = null;
               }
            }
            else if (Codec == AudioCodec.OGG_NVorbis)
            {
               if (nVorbisReader != null)
               {
                  nVorbisReader.Dispose();
                  nVorbisReader = null;

                  Mdct.ClearSetupCache();
               }
            }

            DataStream?.Dispose();

            // A stored error is reported before the end event, and the end event is skipped for
            // cache-only requests.
            if (error)
               onErrorInfo(_record, errorMessage);

            if (!cache)
               onPlaybackEnd(_record);

            // Both flags are set again after the end event, so the next playback starts from a
            // stopped state.
            playback = false;
            stopped = true;
         }
      }

      /// <summary>
      /// Only NLayer is handled; a failure to read the partial data is ignored and the last
      /// duration stays.
      /// </summary>
      private void updateDuration()
      {
         if (Codec == AudioCodec.MP3_CTNLayer)
         {
            try
            {
               // A second reader over ms gives the length of the data buffered so far. Disposing
               // it leaves ms open.
               using (MpegFile reader = new MpegFile(ms))
               {
                  Record.Duration = (float)reader.Duration.TotalSeconds;
               }
            }
            catch (Exception)
            {
               //ignored
            }
         }
      }

      /// <summary>
      /// Called each frame by the ctPlayAudio wait loops. For OGG it clears the NVorbis setup cache
      /// every oggCacheCleanFrameCount frames. While playback runs it treats the track as ended 128
      /// samples before Samples: with 7,960,050 samples that is at 7,959,922.
      /// </summary>
      private void waitController(Record _record)
      {
         if (Codec == AudioCodec.OGG_NVorbis && Time.frameCount % oggCacheCleanFrameCount == 0) //cache cleaning for OGG
         {
            if (Config.DEBUG)
               Debug.Log("Clean cache: " + oggCacheCleanFrameCount + " - " + Elapsed, this);

            Mdct.ClearSetupCache();
         }

         if (isPlayback)
         {
            if (SamplePosition >= (Samples - sampleReserve / 2)) // manual loop after the end reached
            {
               // In loop mode the loop event fires and both decoder and clip rewind; otherwise
               // Stop runs and Position is set to 1 so it reads as the end.
               if (isLoop)
               {
                  onLoopPositionReached(_record);
                  resetReaderPosition();
               }
               else
               {
                  Stop();
                  Position = 1f;
               }
            }
         }
      }

      /// <summary>
      /// Decodes the whole track into one array of interleaved floats, trimmed to the number of
      /// samples read; pcmData stays null without a reader.
      /// </summary>
      private void readPCMNLayer(out float[] pcmData, int duration)
      {
         pcmData = null;

         if (nLayerReader != null)
         {
            // A buffer for the whole track with room to spare. For example, 180 s, 44100 Hz and 2
            // channels give 15,876,000 samples, plus 256 reserve. Duration was truncated to whole
            // seconds, so one second is added for the part-second at the end.
            int samples = (int)((duration + 1) * SampleRate * Channels + sampleReserve);
            float[] data = new float[samples];
            int read = nLayerReader.ReadSamples(data, 0, samples);

            pcmData = new float[read];
            Array.Copy(data, 0, pcmData, 0, read);

            writeDataStream(pcmData);
         }
      }

      /// <summary>
      /// NAudio delivers 16-bit bytes, so the buffer holds two bytes per sample: 15,876,256 samples
      /// need 31,752,512 bytes. pcmData stays null when nothing is read.
      /// </summary>
      private void readPCMNAudio(out float[] pcmData, int duration)
      {
         pcmData = null;

         if (nAudioReader != null)
         {
            int read;

            int samples = (int)((duration + 1) * SampleRate * Channels + sampleReserve);

            byte[] data = new byte[samples * 2];

            if ((read = nAudioReader.Read(data, 0, data.Length)) > 0)
            {
               pcmData = data.CTToFloatArray(read);
            }

            writeDataStream(pcmData);
         }
      }

      /// <summary>
      /// Same as readPCMNLayer with the NVorbis reader: one buffer for the whole track, trimmed to
      /// the number of samples read.
      /// </summary>
      private void readPCMNVorbis(out float[] pcmData, int duration)
      {
         pcmData = null;

         if (nVorbisReader != null)
         {
            int samples = (int)((duration + 1) * SampleRate * Channels + sampleReserve);
            float[] data = new float[samples];
            int read = nVorbisReader.ReadSamples(data, 0, samples);
            pcmData = new float[read];
            Array.Copy(data, 0, pcmData, 0, read);

            writeDataStream(pcmData);
         }
      }

      /// <summary>
      /// Replaces DataStream with a stream holding the whole decoded track as bytes, but only when
      /// capturing.
      /// </summary>
      private void writeDataStream(float[] pcmData)
      {
         if (CaptureDataStream)
         {
            DataStream = new MemoryStream(pcmData.CTToByteArray());
         }
      }

      /// <summary>Plays back the current record.</summary>
      private void unityPlay(bool cache)
      {
         // No clip means unityPlayAudio downloads one for the record's format.
         unityPlayWithClip(null, cache);
      }

      /// <summary>Plays back the current record.</summary>
      /// <param name="clip">Play an audio clip (optional).</param>
      /// <param name="cache">Cache the Record (default: false, optional).</param>
      private void unityPlayWithClip(AudioClip clip, bool cache = false)
      {
         // Clearing ctdecoder makes the position and length properties read the clip instead of a
         // decoder.
         ctdecoder = false;

         StartCoroutine(unityPlayAudio(clip, cache));
      }

      /// <summary>
      /// Plays the given clip, or downloads one with UnityWebRequestMultimedia for the record's
      /// format, then waits each frame until playback ends. Unlike ctPlayAudio, playback is set
      /// before the start event, and a track that ends without Stop leaves Position at 0.999999.
      /// </summary>
      private IEnumerator unityPlayAudio(AudioClip clip, bool cache)
      {
         Record _record = Record;

         Codec = AudioCodec.FMOD;
         Position = 0f;
         stopped = false;
         playback = true;

         if (!cache)
            onPlaybackStart(_record);

         Source.clip = clip;

         if (Source.clip == null)
         {
            bufferAvailable = false;

            onBufferingStart(_record);

            AudioType type = determineAudioType(_record.Format);

            if (type != AudioType.UNKNOWN)
            {
               using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(_record.Url, type))
               {
                  yield return www.SendWebRequest();

                  if (www.result != UnityWebRequest.Result.ConnectionError && www.result != UnityWebRequest.Result.ProtocolError)
                  {
                     AudioClip ac = DownloadHandlerAudioClip.GetContent(www);

                     // Yields until Unity has finished loading the clip; on WebGL a clip not
                     // reported as loaded is still accepted.
                     do
                     {
                        yield return ac;
                     }
                     while (ac != null && ac.loadState == AudioDataLoadState.Loading);

                     BufferProgress = 1f;
                     onBufferingProgressUpdate(_record, BufferProgress);

                     if (ac != null && (ac.loadState == AudioDataLoadState.Loaded || BaseHelper.isWebGLPlatform))
                     {
                        ac.name = _record.Name;
                        Source.clip = ac;
                        yield return null;

                        bufferAvailable = true;

                        // The duration comes from the loaded clip's length, since no decoder reads
                        // the file on this path.
                        _record.Duration = Source.clip.length;
                        onBufferingEnd(_record);

                        if (Caching && !GlobalCache.Clips.ContainsKey(_record.FilePath))
                        {
                           if (Config.DEBUG)
                              Debug.Log("Adding record to clips-cache: " + _record, this);

                           Singleton<GlobalCache>.Instance.AddClip(_record.FilePath, ac);
                           onCached(_record);
                        }

                        if (!cache)
                        {
                           Source.Play();

                           onAudioStart(_record);
                        }
                        else
                        {
                           playback = false;
                        }

                        yield return null;

                        do
                        {
                           yield return null;

                           // Within the last 1024 samples in loop mode the loop event is raised on
                           // each frame spent there.
                           if (playback && Source.clip != null && Source.timeSamples > Source.clip.samples - 1024 && isLoop)
                           {
                              onLoopPositionReached(_record);
                           }
                        }
                        while (playback && !stopped && Source.CTHasActiveClip());

                        // Only an end without Stop sets this; once Stop clears playback, Position
                        // returns the stored 0.999999.
                        if (!stopped)
                        {
                           Position = 0.999999f;
                        }

                        Stop();

                        // A downloaded clip that was not cached is destroyed; a cached one stays
                        // in the global cache.
                        if (!Caching && ac != null)
                        {
                           Destroy(ac);
                        }

                        if (!cache)
                           onAudioEnd(_record);
                     }
                     else
                     {
                        errorMessage = $"Could not load the record: {_record} ({(ac == null ? "fail" : ac.loadState.ToString())})";
                        Debug.LogError(errorMessage, this);
                        onErrorInfo(_record, errorMessage);
                     }
                  }
                  else
                  {
                     errorMessage = $"Could not play the record: {_record} ({www.error})";
                     Debug.LogError(errorMessage, this);
                     onErrorInfo(_record, errorMessage);
                  }
               }
            }
            else
            {
               errorMessage = $"Could not play record because there is no valid decoder available: {_record}";
               Debug.LogError(errorMessage, this);
               onErrorInfo(_record, errorMessage);
            }
         }
         else
         {
            // The clip was given, so there is nothing to buffer and it plays at once.
            bufferAvailable = true;

            Source.Play();

            onAudioStart(_record);

            yield return null;

            do
            {
               yield return null;
            }
            while (playback && !stopped && Source.CTHasActiveClip());

            if (!stopped)
            {
               Position = 0.999999f;
            }

            Stop();

            onAudioEnd(_record);
         }

         if (!cache)
            onPlaybackEnd(_record);

         playback = false;
         stopped = true;
      }

      /// <summary>Kill the worker thread without waiting for it to completely stop.</summary>
      protected void killWorker()
      {
         // Aborts the worker and timer threads if alive, without waiting for them; readStream
         // turns the abort into a cleared playback flag.
         if (worker?.IsAlive == true)
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("Killing worker", this);

            worker.Abort();
         }

         if (timer?.IsAlive == true)
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("Killing timer", this);

            timer.Abort();
         }
      }

      #endregion


      #region Overridden methods

      /// <summary>
      /// Lists the main settings between the base constants' start and end markers, followed by a
      /// closing brace.
      /// </summary>
      public override string ToString()
      {
         StringBuilder result = new StringBuilder();

         result.Append(GetType().Name);
         result.Append(BaseConstants.TEXT_TOSTRING_START);

         result.Append("Record='");
         result.Append(Record);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("PlayOnStart='");
         result.Append(PlayOnStart);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("Delay='");
         result.Append(Delay);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("HandleFocus='");
         result.Append(HandleFocus);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("Caching='");
         result.Append(Caching);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("ChunkSize='");
         result.Append(ChunkSize);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("CacheStreamSize='");
         result.Append(CacheStreamSize);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("CaptureDataStream='");
         result.Append(CaptureDataStream);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("ForceInternalMP3Codec='");
         result.Append(ForceInternalMP3Codec);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("ForceInternalOGGCodec='");
         result.Append(ForceInternalOGGCodec);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("InternalCodecsReadPCM='");
         result.Append(InternalCodecsReadPCM);

         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER_END);
         result.Append(BaseConstants.TEXT_TOSTRING_END);

         result.Append("}");

         return result.ToString();
      }

      /// <summary>Called when playback starts.</summary>
      /// <param name="_record">Current Record.</param>
      protected override void onPlaybackStart(Record _record)
      {
         // Sets playback and clears stopped before the base event; this is what lets ctPlayAudio
         // pass its playback checks. playCounter rises here and falls in onPlaybackEnd.
         playback = true;
         stopped = false;
         playCounter++;

         base.onPlaybackStart(_record);
      }

      /// <summary>Called when playback ends.</summary>
      /// <param name="_record">Current Record.</param>
      protected override void onPlaybackEnd(Record _record)
      {
         playback = false;
         stopped = true;
         playCounter--;

         base.onPlaybackEnd(_record);
      }

      /// <summary>Called when audio starts.</summary>
      /// <param name="_record">Current Record.</param>
      protected override void onAudioStart(Record _record)
      {
         // isAudioPlaying is what Update checks before counting play time and reporting the
         // elapsed time.
         isAudioPlaying = true;
         audioCounter++;

         base.onAudioStart(_record);
      }

      /// <summary>Called when audio ends.</summary>
      /// <param name="_record">Current Record.</param>
      protected override void onAudioEnd(Record _record)
      {
         isAudioPlaying = false;
         audioCounter--;

         base.onAudioEnd(_record);
      }

      #endregion


      #region Event-trigger methods

      /// <summary>Called after a record was cached.</summary>
      /// <param name="_record">Current Record.</param>
      protected virtual void onCached(Record _record)
      {
         // Raises OnCached only when a handler is subscribed.
         if (Config.DEBUG)
            Debug.Log("onCached: " + _record, this);

         if (OnCached != null)
            OnCached(_record);
      }

      #endregion
   }
}
