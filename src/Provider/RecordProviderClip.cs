/*
 * Record provider whose records come from AudioClip assets set in the Inspector or through Clips.
 * load runs synchronously: each non-null clip becomes one Record, and then onRecordsChange is
 * raised. Assigning Clips reloads under the same auto-update rules that Start uses.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using Crosstales.Common.Util;
using Crosstales.DJ.Model;
using Crosstales.DJ.Model.Event;

namespace Crosstales.DJ.Provider
{
   /// <summary>Record provider for AudioClips.</summary>
   [HelpURL("https://docs.example/dj/api/class_record_provider_clip.html")]
   public class RecordProviderClip : BaseRecordProvider
   {
      #region Variables

      [Header("Specific Settings")]
      [Tooltip("All clips for this provider.")]
      [SerializeField][FormerlySerializedAs("Clips")] private List<AudioClip> clips = new List<AudioClip>();

      #endregion


      #region Events

      [Header("Events")]
      public RecordsChangeEvent OnRecordsChanged;
      public ErrorProviderEvent OnErrorProviderInfo;

      #endregion


      #region Properties

      public List<AudioClip> Clips
      {
         get => clips;
         set
         {
            clips = value;

            // If a delayed load is already pending, this Load is ignored, but the pending load
            // reads the new clips when it runs.
            if ((AutoUpdate && !BaseHelper.isEditorMode) || (AutoUpdateInEditor && BaseHelper.isEditorMode))
            {
               Load();
            }
         }
      }

      /// <summary>
      /// Hands the serialized Unity events to the base class, which raises them outside editor
      /// mode.
      /// </summary>
      protected override RecordsChangeEvent onRecordsChanged
      {
         get => OnRecordsChanged;
      }

      protected override ErrorProviderEvent onErrorProviderInfo
      {
         get => OnErrorProviderInfo;
      }

      #endregion


      #region Private methods

      protected override void load()
      {
         // Null entries are skipped. The same clip listed twice yields two Records.
         foreach (AudioClip clip in clips.Where(clip => clip != null))
         {
            Records.Add(new Record(clip));
         }

         onRecordsChange();
      }

      #endregion
   }
}
