// Stand-in for the game engine (not the engine itself): audio clips and sources, the device's part.
using System;

namespace UnityEngine
{
   public enum AudioType
   {
      UNKNOWN,
      AIFF,
      IT,
      MOD,
      MPEG,
      OGGVORBIS,
      S3M,
      WAV,
      XM
   }

   public enum AudioDataLoadState
   {
      Unloaded,
      Loading,
      Loaded,
      Failed
   }

   public enum AudioClipLoadType
   {
      DecompressOnLoad,
      CompressedInMemory,
      Streaming
   }

   /// <summary>Audio data: interleaved samples in memory, or pulled from a callback when streamed.</summary>
   public sealed class AudioClip : Object
   {
      #region Variables

      public delegate void PCMReaderCallback(float[] data);

      private float[] data;
      internal PCMReaderCallback reader;

      #endregion


      #region Properties

      /// <summary>Length in sample frames.</summary>
      public int samples { get; private set; }

      public int channels { get; private set; }

      public int frequency { get; private set; }

      public float length => frequency > 0 ? (float)samples / frequency : 0f;

      /// <summary>
      /// Always Loaded in this stub, whereas Unity clips can also be Unloaded, Loading or Failed.
      /// </summary>
      public AudioDataLoadState loadState => AudioDataLoadState.Loaded;

      public AudioClipLoadType loadType { get; private set; }

      #endregion


      #region Public methods

      public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback = null)
      {
         return new AudioClip
         {
            name = name,
            samples = Math.Max(lengthSamples, 0),
            channels = channels,
            frequency = frequency,
            loadType = stream ? AudioClipLoadType.Streaming : AudioClipLoadType.DecompressOnLoad,
            reader = pcmreadercallback,
            data = stream ? null : new float[Math.Max(lengthSamples, 0) * channels]
         };
      }

      /// <summary>Copies interleaved samples into the clip, from a frame offset.</summary>
      public bool SetData(float[] values, int offsetSamples)
      {
         if (data == null)
            return false;

         Array.Copy(values, 0, data, offsetSamples * channels, Math.Min(values.Length, data.Length - offsetSamples * channels));
         return true;
      }

      /// <summary>Copies interleaved samples out of the clip, from a frame offset.</summary>
      public bool GetData(float[] values, int offsetSamples)
      {
         if (data == null)
            return false;

         Array.Copy(data, offsetSamples * channels, values, 0, Math.Min(values.Length, data.Length - offsetSamples * channels));
         return true;
      }

      #endregion
   }

   /// <summary>Plays a clip: each frame it consumes the frames that the elapsed time holds.</summary>
   public sealed class AudioSource : Behaviour
   {
      #region Variables

      private bool playing;
      private bool paused;
      private double pendingFrames;
      private AudioClip currentClip;

      #endregion


      #region Properties

      public AudioClip clip
      {
         get => currentClip;
         set
         {
            currentClip = value;
            timeSamples = 0;
         }
      }

      public bool isPlaying => playing && !paused && clip != null;

      public bool loop { get; set; }

      /// <summary>
      /// Mute, volume and panStereo are only stored here; advance never reads them, whereas Unity
      /// applies them to the sound.
      /// </summary>
      public bool mute { get; set; }

      public float volume { get; set; } = 1f;

      public float pitch { get; set; } = 1f;

      public float panStereo { get; set; }

      /// <summary>
      /// Only stored in this stub, since nothing here starts playback on awake, whereas Unity plays
      /// the clip when the source awakes with this set.
      /// </summary>
      public bool playOnAwake { get; set; } = true;

      /// <summary>Playback position in sample frames.</summary>
      public int timeSamples { get; set; }

      #endregion


      #region Public methods

      public void Play()
      {
         playing = true;
         paused = false;
      }

      public void Stop()
      {
         playing = false;
         paused = false;
         timeSamples = 0;
      }

      public void Pause()
      {
         paused = true;
      }

      public void UnPause()
      {
         paused = false;
      }

      #endregion


      #region Internal methods

      /// <summary>Consumes the frames of the elapsed time; a streamed clip is asked for their samples.</summary>
      internal void advance(float deltaTime)
      {
         if (!isPlaying || !enabled)
            return;

         pendingFrames += clip.frequency * Math.Max(pitch, 0f) * deltaTime;
         int frames = (int)pendingFrames;
         pendingFrames -= frames;

         if (!loop)
            frames = Math.Min(frames, clip.samples - timeSamples);

         if (frames > 0 && clip.reader != null)
         {
            try
            {
               // The samples the reader writes are discarded, so no sound is made here, whereas
               // Unity sends them to the audio output.
               clip.reader(new float[frames * clip.channels]);
            }
            catch (Exception ex)
            {
               Debug.LogException(ex, this);
            }
         }

         timeSamples += Math.Max(frames, 0);

         if (timeSamples >= clip.samples)
         {
            if (loop && clip.samples > 0)
               timeSamples %= clip.samples;
            else
               Stop();
         }
      }

      #endregion
   }
}
