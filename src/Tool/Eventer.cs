/*
 * Watches a player during playback and fires one notification when it passes a configured point.
 * The point is measured in seconds, samples or a 0 to 1 fraction, depending on Event.Mode.
 * FixedUpdate polls the player and latches isEventFired on the first hit. It clears the latch
 * whenever playback stops or Player or Event is missing, which re-arms the point for the next run.
 * The properties forward to the EventPoint with fallback values when it is null, and OnValidate
 * keeps Inspector edits in range.
 */
using Crosstales.DJ.Util;
using UnityEngine;
using UnityEngine.Events;

namespace Crosstales.DJ.Tool
{
   /// <summary>
   /// Serializable so the parameterless callback can be wired up in the Inspector.
   /// </summary>
   [System.Serializable]
   public class EventPositionReachedEvent : UnityEvent {}

   /// <summary>Eventer for predefined points in a record.</summary>
   [HelpURL("https://docs.example/media/data/assets/DJ/api/class_crosstales_1_1_d_j_1_1_tool_1_1_eventer.html")]
   public class Eventer : MonoBehaviour
   {
      #region Delegates

      public delegate void EventPositionReached(Model.Record record, Model.EventPoint eventPoint);

      #endregion


      #region Events

      [Header("Events")] public EventPositionReachedEvent OnEventPosition;

      /// <summary>
      /// Latch that stops the point from firing on every physics step after it has been passed;
      /// only the else branch in FixedUpdate clears it.
      /// </summary>
      private bool isEventFired;

      /// <summary>An event triggered whenever the Event-position has been reached.</summary>
      public event EventPositionReached OnEventPositionReached;

      #endregion


      #region Variables

      /// <summary>Player to apply the loop.</summary>
      [Tooltip("Player to apply the loop.")]
      public BasePlayer Player;

      /// <summary>Event point definition.</summary>
      [Tooltip("Event point definition.")]
      public Model.EventPoint Event;

      #endregion


      #region Properties

      public Model.Enum.PointMode Mode
      {
         // Without an Event the getters return SECONDS, 0 or 0f, and the setters ignore the value.
         get => Event?.Mode ?? Model.Enum.PointMode.SECONDS;
         set
         {
            if (Event != null)
            {
               Event.Mode = value;
            }
         }
      }

      public float StartTimePosition
      {
         get => Event?.EventTimePosition ?? 0f;
         set
         {
            if (Event != null)
            {
               // Negative input is mirrored rather than zeroed: -3 stores 3.
               Event.EventTimePosition = Mathf.Abs(value);
            }
         }
      }

      public float EventPosition
      {
         get => Event?.EventPosition ?? 0f;
         set
         {
            if (Event != null)
            {
               // Fractions outside 0 to 1 are clamped: 1.2 stores 1.
               Event.EventPosition = Mathf.Clamp01(value);
            }
         }
      }

      public int EventSamplePosition
      {
         get => Event?.EventSamplePosition ?? 0;
         set
         {
            if (Event != null)
            {
               Event.EventSamplePosition = Mathf.Abs(value);
            }
         }
      }

      #endregion


      #region MonoBehaviour methods

      private void Start()
      {
         if (Player == null)
         {
            Debug.LogWarning("No 'Player' added to the Eventer!", this);
         }
      }

      private void FixedUpdate()
      {
         // The latch is only checked while playing. A backward seek during playback doesn't re-arm
         // it, but a stop does.
         if (Event != null && Player != null && Player.isPlayback) // only check in playback
         {
            switch (Mode)
            {
               case Model.Enum.PointMode.SECONDS:
                  if (!isEventFired && Player.Elapsed >= Event.EventTimePosition)
                  {
                     onEventPositionReached(Player.Record, Event);
                  }

                  break;
               case Model.Enum.PointMode.SAMPLES:
                  if (!isEventFired && Player.SamplePosition >= Event.EventSamplePosition)
                  {
                     onEventPositionReached(Player.Record, Event);
                  }

                  break;
               case Model.Enum.PointMode.PERCENTAGE:
               default:
                  // The 0.001 tolerance lets a point at 1.0 fire once Position reaches 0.999. Any
                  // mode other than SECONDS or SAMPLES is handled as a fraction.
                  if (!isEventFired && Player.Position >= Event.EventPosition - 0.001f)
                  {
                     onEventPositionReached(Player.Record, Event);
                  }
                  break;
            }
         }
         else
         {
            isEventFired = false;
         }
      }

      private void OnValidate()
      {
         // With a null Event the lifted comparison yields false, so the assignment never runs.
         if (Event?.EventTimePosition < 0)
         {
            Event.EventTimePosition = 0f;
         }

         if (Event?.EventSamplePosition < 0)
         {
            Event.EventSamplePosition = 0;
         }

         if (Event?.EventPosition < 0)
         {
            Event.EventPosition = 0f;
         }

         if (Event?.EventPosition > 1)
         {
            Event.EventPosition = 1f;
         }
      }

      #endregion


      #region Private methods

      private void onEventPositionReached(Model.Record record, Model.EventPoint ep)
      {
         // The latch is set before any listener runs. The Inspector UnityEvent is raised only
         // outside editor mode, while the C# event is raised in both cases.
         isEventFired = true;

         if (Config.DEBUG)
            Debug.Log("onEventPositionReached: " + record + " - " + ep, this);

         if (!Common.Util.BaseHelper.isEditorMode)
         {
            OnEventPosition?.Invoke();
         }

         OnEventPositionReached?.Invoke(record, ep);
      }

      #endregion
   }
}
