/*
 * Holds the start and end of a loop in three parallel forms (seconds, fractions of the track and
 * sample counts) plus a PointMode value, all serialized side by side. The fractional bounds are
 * clamped by their properties, start to 0..0.999 and end to 0.001..1, each independently of the
 * other. ToString, Equals and GetHashCode cover every field.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Serialization;
using Crosstales.DJ.Model.Enum;
using Crosstales.Common.Util;

namespace Crosstales.DJ.Model
{
    /// <summary>Loop point.</summary>
    [Serializable]
    public class LoopPoint
    {
        #region Variables

        [Tooltip("Mode for the loop (default: SECONDS).")]
        public PointMode Mode = PointMode.SECONDS;

        [Header("Seconds")]
        [Tooltip("The start position of the loop in seconds.")]
        public float StartTimePosition = 1f;

        [Tooltip("The end position of the loop in seconds.")]
        public float EndTimePosition = 2f;

        /// <summary>
        /// The inspector Range and the StartPosition clamp both use 0..0.999, and
        /// FormerlySerializedAs loads data saved under the old name 'StartPosition' into this
        /// field.
        /// </summary>
        [FormerlySerializedAs("StartPosition"), Header("Percent"), Tooltip("The start position of the loop in percent."), SerializeField, Range(0f, 0.999f)]
        private float startPosition = 0.1f;

        /// <summary>
        /// The lower bound of 0.001 is mirrored by the EndPosition clamp, and data saved as
        /// 'EndPosition' loads here.
        /// </summary>
        [FormerlySerializedAs("EndPosition"), Tooltip("The end position of the loop in percent."), SerializeField, Range(0.001f, 1f)]
        private float endPosition = 0.2f;

        [Header("Samples")]
        [Tooltip("The start position of the loop in samples.")]
        public int StartSamplePosition = 10_000;

        [Tooltip("The end position of the loop in samples.")]
        public int EndSamplePosition = 200_000;

        #endregion


        #region Properties

        public float StartPosition
        {
            get
            {
                return startPosition;
            }
            set
            {
                // Setting 1 stores 0.999 and setting -0.5 stores 0. The value is not compared with
                // endPosition, so a start above the end is accepted.
                startPosition = Mathf.Clamp(value, 0f, 0.999f);
            }
        }

        public float EndPosition
        {
            get
            {
                return endPosition;
            }
            set
            {
                // Setting 0 stores 0.001 and setting 2 stores 1, regardless of startPosition.
                endPosition = Mathf.Clamp(value, 0.001f, 1f);
            }
        }

        #endregion


        #region Overridden methods

        /// <summary>
        /// Produces the type name followed by every field as name='value', framed and separated by
        /// the shared BaseConstants markers, with the last field closed by the end delimiter.
        /// </summary>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();

            result.Append(GetType().Name);
            result.Append(BaseConstants.TEXT_TOSTRING_START);

            result.Append("Mode='");
            result.Append(Mode);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("StartTimePosition='");
            result.Append(StartTimePosition);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("EndTimePosition='");
            result.Append(EndTimePosition);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("StartPosition='");
            result.Append(startPosition);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("EndPosition='");
            result.Append(endPosition);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("StartSamplePosition='");
            result.Append(StartSamplePosition);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("EndSamplePosition='");
            result.Append(EndSamplePosition);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER_END);

            result.Append(BaseConstants.TEXT_TOSTRING_END);

            return result.ToString();
        }

        /// <summary>
        /// Requires the same runtime type. The four float positions must each match within 0.0001,
        /// while Mode and both sample counts must be identical.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            LoopPoint o = (LoopPoint)obj;

            return Mode == o.Mode && Math.Abs(StartTimePosition - o.StartTimePosition) < 0.0001f && Math.Abs(EndTimePosition - o.EndTimePosition) < 0.0001f &&
                   Math.Abs(StartPosition - o.StartPosition) < 0.0001f && Math.Abs(EndPosition - o.EndPosition) < 0.0001f &&
                   StartSamplePosition == o.StartSamplePosition && EndSamplePosition == o.EndSamplePosition;
        }

        public override int GetHashCode()
        {
            // Sums 17 times each field's truncated integer value, with the fractions scaled by 100
            // first: a start of 0.1 and an end of 0.2 add 170 and 340, and the default sample
            // bounds add 170000 and 3400000.
            return (int)Mode * 17 + (int)StartTimePosition * 17 + (int)EndTimePosition * 17 + (int)(StartPosition * 100) * 17 + (int)(EndPosition * 100) * 17 + StartSamplePosition * 17 + EndSamplePosition * 17;
        }

        #endregion
    }
}
