/*
 * Holds one event position in three parallel forms (seconds, a 0..1 fraction and a sample count)
 * plus a PointMode value, all serialized side by side with none derived from another. The fraction
 * is clamped to 0..1 when written through EventPosition, and equality compares every field,
 * allowing a small tolerance on the floats.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Serialization;
using Crosstales.DJ.Model.Enum;
using Crosstales.Common.Util;

namespace Crosstales.DJ.Model
{
    /// <summary>Event point.</summary>
    [Serializable]
    public class EventPoint
    {
        #region Variables

        [Tooltip("Mode for the loop (default: SECONDS).")]
        public PointMode Mode = PointMode.SECONDS;

        [Header("Seconds")]
        [Tooltip("The position of the event in seconds.")]
        public float EventTimePosition = 5f;

        /// <summary>
        /// FormerlySerializedAs maps data saved under 'EventPosition' onto this private field, and
        /// the inspector Range matches the clamp in the property below.
        /// </summary>
        [FormerlySerializedAs("EventPosition"), Header("Percent"), Tooltip("The position of the event in percent."), SerializeField, Range(0, 1f)]
        private float eventPosition = 0.1f;

        [Header("Samples")]
        [Tooltip("The position of the event in samples.")]
        public int EventSamplePosition = 100_000;

        #endregion


        #region Properties

        public float EventPosition
        {
            get
            {
                return eventPosition;
            }
            // Writes are clamped to 0..1, so setting 1.5 stores 1 and setting -0.2 stores 0.
            set
            {
                eventPosition = Mathf.Clamp01(value);
            }
        }
        #endregion


        #region Overridden methods

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();

            result.Append(GetType().Name);
            result.Append(BaseConstants.TEXT_TOSTRING_START);

            result.Append("Mode='");
            result.Append(Mode);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("EventTimePosition='");
            result.Append(EventTimePosition);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("EventPosition='");
            result.Append(eventPosition);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("EventSamplePosition='");
            result.Append(EventSamplePosition);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER_END);

            result.Append(BaseConstants.TEXT_TOSTRING_END);

            return result.ToString();
        }

        /// <summary>
        /// The runtime types must match exactly, so a subclass instance never equals a base one.
        /// The floats count as equal within 0.0001 (5.00005 matches 5), while Mode and the sample
        /// count must be identical.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            EventPoint o = (EventPoint)obj;

            return Mode == o.Mode && Math.Abs(EventTimePosition - o.EventTimePosition) < 0.0001f && Math.Abs(EventPosition - o.EventPosition) < 0.0001f && EventSamplePosition == o.EventSamplePosition;
        }

        public override int GetHashCode()
        {
            // Each field is truncated to an int and multiplied by 17, and the products are summed:
            // EventTimePosition 5.9 adds 85, EventPosition 0.1 becomes 10 and adds 170, and 100000
            // samples add 1700000.
            return (int)Mode * 17 + (int)EventTimePosition * 17 + (int)(EventPosition * 100) * 17 + EventSamplePosition * 17;
        }

        #endregion
    }
}
