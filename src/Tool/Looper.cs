using UnityEngine;
using UnityEngine.Serialization;
using Crosstales.Common.Util;
using Crosstales.DJ.Model;
using Crosstales.DJ.Model.Enum;
using Crosstales.DJ.Model.Event;
using Crosstales.DJ.Util;

namespace Crosstales.DJ.Tool
{
   /// <summary>Makes simple loops with records.</summary>
   [HelpURL("https://docs.example/dj/api/looper.html")]
   public class Looper : MonoBehaviour
   {
      #region Variables

      [FormerlySerializedAs("Player")]
      [Tooltip("Player to apply the loop.")]
      [SerializeField] private BasePlayer player;

      [FormerlySerializedAs("Loop")]
      [Tooltip("Loop point definition.")]
      [SerializeField] private LoopPoint loop;

      [FormerlySerializedAs("EnableStartPosition")]
      [Tooltip("Automatically set the record to the start position of the loop (default: false).")]
      [SerializeField] private bool enableStartPosition = false;

      [Header("Events")]
      public LoopPositionReachedEvent OnLoopPosition;

      #endregion


      #region Properties

      /// <summary>The Player attached to the player.</summary>
      /// <returns>The Player.</returns>
      public BasePlayer Player
      {
         get => player;

         set
         {
            // Unhooks the old player before swapping so a replaced player no longer drives this
            // looper.
            if (Player != null)
               Player.OnAudioStart -= onAudioStart;

            player = value;

            if (Player != null)
               Player.OnAudioStart += onAudioStart;
         }
      }

      /// <summary>Loop point definition.</summary>
      public LoopPoint Loop
      {
         get => loop;

         set => loop = value;
      }

      /// <summary>Automatically set the record to the start position of the loop (default: false).</summary>
      public bool EnableStartPosition
      {
         get => enableStartPosition;
         set => enableStartPosition = value;
      }


      /// <summary>Unit mode for the record loop (default: SECONDS).</summary>
      /// <returns>The unit mode.</returns>
      public PointMode Mode
      {
         // Without a loop definition the mode reads as SECONDS and writes are ignored.
         get => loop != null ? Loop.Mode : PointMode.SECONDS;
         set
         {
            if (loop != null)
               Loop.Mode = value;
         }
      }

      /// <summary>Start point in the loop in seconds.</summary>
      /// <returns>The start point in seconds.</returns>
      public float StartTimePosition
      {
         get => loop?.StartTimePosition ?? 0f;

         set
         {
            if (loop != null)
               Loop.StartTimePosition = Mathf.Abs(value);
         }
      }

      /// <summary>End point in the loop in seconds.</summary>
      /// <returns>The end point in seconds.</returns>
      public float EndTimePosition
      {
         // The fallback end values of 1 (seconds or percentage) and 1 (samples) keep a missing
         // loop describing a non-empty range.
         get => loop?.EndTimePosition ?? 1f;

         set
         {
            if (loop != null)
               Loop.EndTimePosition = Mathf.Abs(value);
         }
      }


      /// <summary>Start point in the loop in percentages.</summary>
      /// <returns>The start point in percentages.</returns>
      public float StartPosition
      {
         get => loop?.StartPosition ?? 0f;

         set
         {
            // Percent positions are clamped to the range 0 to 1, while the time and sample setters
            // only drop the sign.
            if (loop != null)
               Loop.StartPosition = Mathf.Clamp01(value);
         }
      }

      /// <summary>End point in the loop in percentages.</summary>
      /// <returns>The end point in percentages.</returns>
      public float EndPosition
      {
         get => loop?.EndPosition ?? 1f;

         set
         {
            if (loop != null)
               Loop.EndPosition = Mathf.Clamp01(value);
         }
      }


      /// <summary>Start point in the loop in PCM samples.</summary>
      /// <returns>The start point in PCM samples.</returns>
      public int StartSamplePosition
      {
         get => loop?.StartSamplePosition ?? 0;

         set
         {
            if (loop != null)
               Loop.StartSamplePosition = Mathf.Abs(value);
         }
      }

      /// <summary>End point in the loop in PCM samples.</summary>
      /// <returns>The end point in PCM samples.</returns>
      public int EndSamplePosition {
         get => loop?.EndSamplePosition ?? 1;

         set
         {
            if (loop != null)
               Loop.EndSamplePosition = Mathf.Abs(value);
         }
      }

      #endregion


      #region Events

      /// <summary>An event triggered when the loop point is reached.</summary>
      public event LoopPositionReached OnLoopPositionReached;

      #endregion


      #region MonoBehaviour methods

      private void Start()
      {
         if (Player != null)
         {
            // Removed first, so a player already given through the property is subscribed once.
            Player.OnAudioStart -= onAudioStart;
            Player.OnAudioStart += onAudioStart;
         }
      }

      private void OnDestroy()
      {
         if (Player != null)
            Player.OnAudioStart -= onAudioStart;
      }

      private void FixedUpdate()
      {
         // Runs only while a player is in playback and a loop is assigned.
         if (loop != null && player != null && player.isPlayback)
         {
            switch (Mode)
            {
               case PointMode.SECONDS:
                  if (player.Elapsed >= loop.EndTimePosition)
                  {
                     onLoopPositionReached(player.Record, loop);
                     // Jumping back after raising the event means handlers still see the position
                     // at or past the end point.
                     player.Elapsed = loop.StartTimePosition;
                  }

                  break;

               case PointMode.SAMPLES:
                  if (player.SamplePosition >= loop.EndSamplePosition)
                  {
                     onLoopPositionReached(player.Record, loop);
                     player.SamplePosition = loop.StartSamplePosition;
                  }

                  break;

               default:
                  // The 0.001 margin lets the loop fire even when Position never quite reaches the
                  // end value, for example an end of 1.0 on a track whose last frame reports
                  // 0.9995.
                  if (player.Position >= loop.EndPosition - 0.001f)
                  {
                     onLoopPositionReached(player.Record, loop);
                     player.Position = loop.StartPosition;
                  }

                  break;
            }
         }
      }

      private void OnValidate()
      {
         if (loop != null)
         {
            //Time
            if (loop.StartTimePosition < 0)
               loop.StartTimePosition = 0f;

            // Keeps the loop at least one second long so the end check cannot fire at the same
            // instant playback is reset to the start.
            if (loop.StartTimePosition >= loop.EndTimePosition)
               loop.EndTimePosition = loop.StartTimePosition + 1f;

            //Sample
            if (loop.StartSamplePosition < 0)
               loop.StartSamplePosition = 0;

            // Same rule in samples: the end is always at least one sample past the start.
            if (loop.StartSamplePosition >= loop.EndSamplePosition)
               loop.EndSamplePosition = loop.StartSamplePosition + 1;

            //Position
            if (loop.StartPosition < 0)
               loop.StartPosition = 0f;

            // Caps the start below 1 so there is room for an end point above it; for example a
            // start of 0.999 forces an end of 1.0.
            if (loop.StartPosition >= 1f)
               loop.StartPosition = 0.999f;

            if (loop.EndPosition < 0.001f)
               loop.EndPosition = 0.001f;

            if (loop.EndPosition > 1f)
               loop.EndPosition = 1f;

            // Runs after the range clamps, so the minimum gap of 0.001 still applies to a start
            // clamped to 0.999.
            if (loop.StartPosition >= loop.EndPosition)
               loop.EndPosition = loop.StartPosition + 0.001f;
         }
      }

      #endregion


      #region Private methods

      /// <summary>
      /// Jumps a freshly started record straight to the loop start, in the unit of the current
      /// Mode, only when enableStartPosition is set.
      /// </summary>
      private void onAudioStart(Record record)
      {
         if (loop != null && enableStartPosition)
         {
            switch (Mode)
            {
               case PointMode.SECONDS:
                  player.Elapsed = loop.StartTimePosition;
                  break;

               case PointMode.SAMPLES:
                  player.SamplePosition = loop.StartSamplePosition;
                  break;

               default:
                  player.Position = loop.StartPosition;

                  break;
            }
         }
      }

      private void onLoopPositionReached(Record record, LoopPoint lp)
      {
         if (Config.DEBUG)
            Debug.Log("onLoopPositionReached: " + record + " - " + lp, this);

         // The UnityEvent is skipped in editor mode, while the C# event below is always raised.
         if (!BaseHelper.isEditorMode)
            OnLoopPosition.Invoke();
         
         OnLoopPositionReached?.Invoke(record, lp);
      }

      #endregion
   }
}
