/*
 * Decodes an MP3 or OGG record into an in-memory AudioClip by playing it muted on a Turntable that
 * captures its PCM data stream. LoadClip sets the record, mutes the player and starts playback,
 * and the player's start event sets isRunning. Its audio-start event reads the whole stream,
 * builds LastAudioClip and raises OnLoadClipEnd, then stops and unmutes the player, whose end
 * event clears isRunning. Handlers are attached in OnEnable and detached in OnDisable, and
 * assigning Player moves them to the new player.
 */
using UnityEngine;

namespace Crosstales.DJ.Tool
{
   /// <summary>Load the AudioClip of a record.</summary>
   public class LoadAudioClip : MonoBehaviour
   {
      #region Delegates

      public delegate void LoadClipStart(Model.Record record);

      public delegate void LoadClipEnd(Model.Record record, AudioClip clip);
      #endregion


      #region Events

      /// <summary>An event triggered whenever the clip-loading is started.</summary>
      public event LoadClipStart OnLoadClipStart;

      /// <summary>An event triggered whenever the clip-loading is ended.</summary>
      public event LoadClipEnd OnLoadClipEnd;

      #endregion


      #region Variables

      [Tooltip("Origin Player.")] [SerializeField]
      private Turntable player;

      /// <summary>
      /// Guards LoadClip against a second load. The playback-start handler sets it and the
      /// playback-end handler clears it.
      /// </summary>
      private bool isRunning;

      #endregion


      #region Properties

      /// <summary>Origin Player.</summary>
      public Turntable Player
      {
         get
         {
            return player;
         }
         set
         {
            // Detaches from the old player before replacing it, so the old player no longer calls
            // into this component.
            unregister();
            player = value;
            register();

            if (player != null)
            {
               // Same settings as Awake: internal MP3 and OGG codecs, PCM capture into DataStream
               // and no streaming, which is the state onAudioStart reads from.
               player.CaptureDataStream = true;
               player.ForceInternalMP3Codec = true;
               player.ForceInternalOGGCodec = true;
               player.Streaming = false;
               player.InternalCodecsReadPCM = true;
            }
         }
      }

      /// <summary>Last loaded AudioClip.</summary>
      public AudioClip LastAudioClip { get; private set; }

      #endregion


      #region MonoBehaviour methods

      private void Awake()
      {
         if (Player == null)
         {
            Debug.LogWarning("No 'Player' added to the LoadAudioClip!", this);
            // Without a player the configuration is skipped and only the warning remains.
            return;
         }

         Player.CaptureDataStream = true;
         Player.ForceInternalMP3Codec = true;
         player.ForceInternalOGGCodec = true;
         Player.Streaming = false;
         Player.InternalCodecsReadPCM = true;
      }

      private void OnEnable()
      {
         register();
      }

      private void OnDisable()
      {
         unregister();
      }

      #endregion


      #region Public methods

      /// <summary>Loads the clip from the given record.</summary>
      /// <param name="record">Record for the AudioClip.</param>
      public void LoadClip(Model.Record record)
      {
         if (isRunning)
         {
            Debug.LogWarning("'LoadAudioClip' is already active - wait until it's finished!");
            return;
         }

         Player.Record = record;
         // Muted so the decoding playback isn't heard; onAudioStart unmutes it.
         Player.isMuted = true;
         Player.Play();
      }

      /// <summary>Loads the clip from the given file path.</summary>
      /// <param name="filePath">File path for the AudioClip.</param>
      public void LoadClip(string filePath)
      {
         LoadClip(new Model.Record(filePath, false, false));
      }

      #endregion


      #region Private methods

      private void register()
      {
         if (Player != null)
         {
            Player.OnPlaybackStart += onPlaybackStart;
            Player.OnPlaybackEnd += onPlaybackEnd;
            Player.OnAudioStart += onAudioStart;
         }
      }

      private void unregister()
      {
         if (Player != null)
         {
            Player.OnPlaybackStart -= onPlaybackStart;
            Player.OnPlaybackEnd -= onPlaybackEnd;
            Player.OnAudioStart -= onAudioStart;
         }
      }

      private void onAudioStart(Model.Record record)
      {
         if (record.Format == Model.Enum.AudioFormat.MP3 || record.Format == Model.Enum.AudioFormat.OGG)
         {
            float[] data = Player.DataStream.CTReadFully().CTToFloatArray();

            // The float count is divided by the channel count to get frames: 88200 stereo values
            // give 44100 frames, which is one second at 44100 Hz. The record's file path becomes
            // the clip name.
            LastAudioClip = AudioClip.Create(record.FilePath, data.Length / Player.Channels, Player.Channels, Player.SampleRate, false);
            LastAudioClip.SetData(data, 0);

            OnLoadClipEnd?.Invoke(record, LastAudioClip);
         }
         else
         {
            Debug.LogWarning("Only MP3 and OGG-records are supported: " + record, this);
         }

         // Stop and unmute run for every format, so an unsupported record also ends its muted
         // playback here.
         Player.Stop();
         Player.isMuted = false;
      }

      private void onPlaybackStart(Model.Record record)
      {
         isRunning = true;

         OnLoadClipStart?.Invoke(record);
      }

      private void onPlaybackEnd(Model.Record record)
      {
         isRunning = false;
      }

      #endregion
   }
}
