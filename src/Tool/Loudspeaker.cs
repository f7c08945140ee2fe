/*
 * Replays the audio of an origin player through this object's own AudioSource and can mute the
 * origin while doing so. Update watches the player and acts when it switches from stopped to
 * playing. For MP3 and OGG records it builds a streaming clip that readPCMData fills from the
 * player's DataStream; for other records it reuses the origin source's clip and loop setting. The
 * stopped flag and dataPosition are shared by these steps, and OnDisable resets them when playback
 * ends.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System;
using Crosstales.DJ.Model.Enum;

namespace Crosstales.DJ.Tool
{
   /// <summary>Simulates a loudspeaker from an origin source.</summary>
   [RequireComponent(typeof(AudioSource))]
   [HelpURL("https://docs.example/dj/api/loudspeaker.html")]
   public class Loudspeaker : MonoBehaviour
   {
      #region Variables

      [FormerlySerializedAs("Player")]
      [Tooltip("Origin Player.")]
      [SerializeField] private BasePlayer player;

      [FormerlySerializedAs("SilenceSource")]
      [Tooltip("Silence the origin (default: true).")]
      [SerializeField] private bool silenceSource = true;

      /// <summary>
      /// Stays true until Update starts the copy for the current playback, so the start code in
      /// Update runs once per playback.
      /// </summary>
      private bool stopped = true;

      private AudioSource audioSource;

      /// <summary>
      /// Byte offset in the player's DataStream where the next PCM callback reads, kept separate
      /// from the stream's own position.
      /// </summary>
      private long dataPosition;

      private AudioClip clip;

      private AudioSource source;

      #endregion


      #region Properties

      /// <summary>Origin Player.</summary>
      /// <returns>The origin Player.</returns>
      public BasePlayer Player
      {
         get => player;
         set
         {
            // Makes Update start a fresh copy for the new player on its next playing frame.
            stopped = true;
            player = value;

            if (Player != null)
            {
               Player.CaptureDataStream = true;
               Player.ForceInternalMP3Codec = true;
               Player.ForceInternalOGGCodec = true;

               source = Player.Source;
            }
         }
      }

      /// <summary>Silence the origin (default: true).</summary>
      public bool SilenceSource
      {
         get => silenceSource;
         // Also applies the mute to the player right away.
         set => Player.isMuted = silenceSource = value;
      }

      #endregion


      #region MonoBehaviour methods

      private void Awake()
      {
         audioSource = GetComponent<AudioSource>();
         audioSource.playOnAwake = false;
         audioSource.Stop();
      }

      private void OnDisable()
      {
         audioSource.Stop();
         
         audioSource.clip = null;

         // Update makes the streamed clip with AudioClip.Create, so this component destroys it.
         if (clip != null)
            Destroy(clip);

         // Gives the sound back to the origin that this speaker silenced.
         if (!stopped && silenceSource && Player != null)
            Player.isMuted = false;

         this.stopped = true;
      }

      private void Start()
      {
         if (Player == null)
         {
            Debug.LogWarning("No 'Player' added to the Loudspeaker!", this);
            return;
         }

         this.source = Player.Source;

         Player.CaptureDataStream = true;
         Player.ForceInternalMP3Codec = true;
         Player.ForceInternalOGGCodec = true;
      }

      private void Update()
      {
         // While this speaker's own source is muted, Update neither starts nor stops the copy.
         if (!audioSource.mute)
         {
            if (Player != null && Player.isAudioPlaying)
            {
               if (stopped)
               {
                  stopped = false;

                  if (Player.Record.Format == AudioFormat.MP3 || Player.Record.Format == AudioFormat.OGG)
                  {
                     // Reading starts where the player's stream already is.
                     if (Player.DataStream != null)
                        dataPosition = Player.DataStream.Position;

                     clip = AudioClip.Create(Player.Record.Name, Player.Samples, Player.Channels, Player.SampleRate, true, readPCMData);
                     audioSource.clip = clip;
                  }
                  else
                  {
                     this.audioSource.loop = this.source.loop;
                     this.audioSource.clip = this.source.clip;
                  }

                  audioSource.Play();

                  Player.isMuted = silenceSource;
               }
            }
            else
            {
               // When the origin stops, OnDisable is reused to stop the copy, free the clip and
               // unmute the origin.
               if (!stopped)
                  this.OnDisable();
            }
         }
      }

      #endregion


      #region Private methods

      private void readPCMData(float[] data)
      {
         if (data != null)
         {
            if (Player.isAudioPlaying && Player.DataStream != null)
            {
               // Two bytes are read for each float sample requested; for example, 4096 samples
               // need 8192 bytes, and dataPosition then moves by the bytes actually read.
               byte[] buffer = new byte[data.Length * 2];

               int read;

               // The player's own stream position is saved and restored around the read so that
               // its playback is not moved.
               long currentPos = Player.DataStream.Position;
               Player.DataStream.Position = dataPosition;

               if ((read = Player.DataStream.Read(buffer, 0, buffer.Length)) > 0)
               {
                  float[] samplesData = buffer.CTToFloatArray(read);

                  System.Array.Copy(samplesData, 0, data, 0, samplesData.Length);

                  dataPosition += read;
               }

               Player.DataStream.Position = currentPos;
            }
            else
            {
               // With no playing player or no stream, the buffer is filled with zeros, which is
               // silence.
               Array.Copy(new float[data.Length], 0, data, 0, data.Length);
            }
         }
      }

      #endregion
   }
}
