/*
 * A set that merges the records of several record providers into one list. It subscribes to the
 * providers' record and error events in OnEnable and after RecordProviders is assigned, and
 * unsubscribes in OnDisable and before reassignment. Records and RandomRecords build the merged
 * list while allRecords is empty. They skip null providers and null record lists, drop duplicates,
 * sort by FilePath, append the result to randomRecords and call RandomizeRecords(true). Load asks
 * each active provider to load, and isReady waits for every non-null provider.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Crosstales.DJ.Model;
using Crosstales.Common.Util;
using Crosstales.DJ.Model.Enum;
using Crosstales.DJ.Provider;
using Crosstales.DJ.Model.Event;

namespace Crosstales.DJ.Set
{
   /// <summary>Unites multiple record providers.</summary>
   [ExecuteInEditMode]
   [HelpURL("https://docs.example/dj/api/class_record_set.html")]
   public class RecordSet : BaseSet
   {
      #region Variables

      /// <summary>All record providers for this RecordSet.</summary>
      [Header("Specific Settings")]
      [Tooltip("All record providers for this RecordSet.")]
      [SerializeField][FormerlySerializedAs("RecordProviders")] private BaseRecordProvider[] recordProviders;

      #endregion


      #region Events

      /// <summary>
      /// Serialized Unity events raised by the base class through the overridden accessors below.
      /// </summary>
      [Header("Events")]
      public RecordsChangeEvent OnRecordsChanged;
      public FilterChangeEvent OnFilterChanged;
      public ErrorProviderEvent OnErrorProviderInfo;

      #endregion

      #region Properties

      public BaseRecordProvider[] RecordProviders
      {
         get => recordProviders;
         set
         {
            // Handlers are detached from the old providers before the array is replaced, and then
            // attached to the new ones.
            unregister();

            recordProviders = value;

            register();
         }
      }

      protected override RecordsChangeEvent onRecordsChanged
      {
         get => OnRecordsChanged;
      }

      protected override FilterChangeEvent onFilterChanged
      {
         get => OnFilterChanged;
      }

      protected override ErrorProviderEvent onErrorProviderInfo
      {
         get => OnErrorProviderInfo;
      }

      /// <summary>
      /// Rebuilt only while allRecords is empty. Providers with a null Records list are skipped.
      /// Duplicates are found with Contains against records already added. Example: [a,b] and [b,c]
      /// give [a,b,c].
      /// </summary>
      public override List<Record> Records
      {
         get
         {
            if (allRecords.Count < 1)
            {
               List<Record> result = new List<Record>();

               foreach (Record record in recordProviders
                  .Where(rp => rp != null && rp.Records != null) //only valid ones
                  .SelectMany(rp => rp.Records
                     .Where(record => !result.Contains(record)))
               )
               {
                  result.Add(record);
               }

               allRecords = result.OrderBy(s => s.FilePath).ToList();

               randomRecords.AddRange(allRecords);

               RandomizeRecords(true);
            }

            return allRecords;
         }
      }

      /// <summary>
      /// Uses the same build as Records, so either getter fills allRecords and randomRecords, and
      /// this one returns the second.
      /// </summary>
      public override List<Record> RandomRecords
      {
         get
         {
            if (allRecords.Count < 1)
            {
               List<Record> result = new List<Record>();

               foreach (Record record in recordProviders
                  .Where(rp => rp != null && rp.Records != null) //only valid ones
                  .SelectMany(rp => rp.Records
                     .Where(record => !result.Contains(record)))
               )
               {
                  result.Add(record);
               }

               allRecords = result.OrderBy(s => s.FilePath).ToList();

               randomRecords.AddRange(allRecords);

               RandomizeRecords(true);
            }

            return randomRecords;
         }
      }

      /// <summary>
      /// A null array counts as ready, and null providers are ignored. A provider is ready only
      /// after its onRecordsChange has run.
      /// </summary>
      public override bool isReady
      {
         get
         {
            return recordProviders?.All(provider => provider == null || provider.isReady) ?? true;
         }
      }

      #endregion


      #region MonoBehaviour methods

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

      /// <summary>
      /// Each provider's Load is called without forceReload, so providers whose load is still
      /// pending ignore the call.
      /// </summary>
      public override void Load()
      {
         if (recordProviders != null)
         {
            foreach (BaseRecordProvider rp in recordProviders.Where(rp => rp != null && rp.isActiveAndEnabled))
            {
               rp.Load();
            }
         }
      }

      /// <summary>
      /// Builds a one-line description from the type name, the dumped providers and the current
      /// Filter.
      /// </summary>
      public override string ToString()
      {
         StringBuilder result = new StringBuilder();

         result.Append(GetType().Name);
         result.Append(BaseConstants.TEXT_TOSTRING_START);
         result.Append("RecordProviders='");
         result.Append(recordProviders.CTDump());
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);
         result.Append("Filter='");
         result.Append(Filter);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER_END);
         result.Append(BaseConstants.TEXT_TOSTRING_END);

         return result.ToString();
      }

      #endregion


      #region Private methods

      /// <summary>
      /// Only record and error events are wired, since providers raise no filter event. Calling
      /// this twice without unregister doubles the subscriptions.
      /// </summary>
      private void register()
      {
         foreach (BaseRecordProvider rp in RecordProviders?.Where(rp => rp != null) ?? Enumerable.Empty<BaseRecordProvider>())
         {
            rp.OnRecordsChange += onRecordsChange;
            rp.OnErrorProvider += onErrorProvider;
         }
      }

      /// <summary>
      /// Must see the same array that register used, which is why the RecordProviders setter calls
      /// it before assigning.
      /// </summary>
      private void unregister()
      {
         foreach (BaseRecordProvider rp in recordProviders?.Where(rp => rp != null) ?? Enumerable.Empty<BaseRecordProvider>())
         {
            rp.OnRecordsChange -= onRecordsChange;
            rp.OnErrorProvider -= onErrorProvider;
         }
      }

      #endregion
   }
}
