/*
 * Copies the Inspector-selected Codec into the static Constants.DEFAULT_CODEC_MP3_WINDOWS on every
 * frame, so while this component is enabled it overrides any other assignment of that setting.
 */
using Crosstales.DJ.Util;
using UnityEngine;

namespace Crosstales.DJ.Tool
{
   /// <summary>Simple change of the Windows codec.</summary>
   [HelpURL("https://docs.example/media/data/assets/DJ/api/class_crosstales_1_1_d_j_1_1_tool_1_1_change_audio_codec.html")]
   public class ChangeAudioCodec : MonoBehaviour
   {
      #region Variables

      /// <summary>Codec-type for Windows.</summary>
      public Model.Enum.AudioCodec Codec;

      #endregion


      #region MonoBehaviour methods

      private void Update()
      {
         Constants.DEFAULT_CODEC_MP3_WINDOWS = Codec;
      }

      #endregion
   }
}
