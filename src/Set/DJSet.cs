/*
 * A set that merges the records of several child sets into one list. Child events are forwarded to
 * the base handlers: it subscribes in OnEnable and after Sets is assigned, and unsubscribes in
 * OnDisable and before reassignment. Records and RandomRecords build the merged list while
 * allRecords is empty. They drop duplicates, sort by FilePath, append the result to randomRecords
 * and call RandomizeRecords(true). Load is passed to each active child, and isReady holds only
 * when every non-null child is ready.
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
using Crosstales.DJ.Model.Event;

namespace Crosstales.DJ.Set
{
   /// <summary>Unites multiple music sets.</summary>
   [ExecuteInEditMode]
   [HelpURL("https://docs.example/dj/api/class_dj_set.html")]
   public class DJSet : BaseSet
   {
      #region Variables

      /// <summary>All sets for this DJSet.</summary>
      [Header("Specific Settings")]
      [Tooltip("All sets for this DJSet.")]
      [SerializeField][FormerlySerializedAs("Sets")] public BaseSet[] sets;

      #endregion


      #region Events

      /// <summary>
      /// Serialized Unity events that the base class raises through the overridden accessors below.
      /// </summary>
      [Header("Events")]
      public RecordsChangeEvent OnRecordsChanged;
      public FilterChangeEvent OnFilterChanged;
      public ErrorProviderEvent OnErrorProviderInfo;

      #endregion

      #region Properties

      /// <summary>
      /// Unsubscribing before the swap removes the handlers from the old children, which would
      /// otherwise keep raising events into this set.
      /// </summary>
      public BaseSet[] Sets
      {
         get => sets;
         set
         {
            unregister();

            sets = value;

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
      /// Rebuilt only while allRecords is empty. The Contains check runs lazily, so it sees records
      /// already added. Example: A=[x,y] and B=[y,z] give [x,y,z], sorted by FilePath.
      /// </summary>
      public override List<Record> Records
      {
         get
         {
            if (allRecords.Count < 1)
            {
               List<Record> result = new List<Record>();

               foreach (Record record in sets.Where(rs => rs != null) //only valid ones
                  .SelectMany(rs => rs.Records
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
      /// Uses the same build as Records, so whichever getter runs first fills both allRecords and
      /// randomRecords.
      /// </summary>
      public override List<Record> RandomRecords
      {
         get
         {
            if (allRecords.Count < 1)
            {
               List<Record> result = new List<Record>();

               foreach (Record record in sets.Where(rs => rs != null) //only valid ones
                  .SelectMany(rs => rs.Records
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
      /// A null array counts as ready, and null children are ignored. Example: [ready, null,
      /// loading] gives false.
      /// </summary>
      public override bool isReady
      {
         get
         {
            return sets?.All(provider => provider == null || provider.isReady) ?? true;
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
      /// Skips null children and those not active and enabled. The merged list is not rebuilt here.
      /// </summary>
      public override void Load()
      {
         if (sets != null)
         {
            foreach (BaseSet set in sets.Where(rs => rs != null && rs.isActiveAndEnabled))
            {
               set.Load();
            }
         }
      }

      /// <summary>
      /// Builds a one-line description from the type name, the dumped child sets and the current
      /// Filter.
      /// </summary>
      public override string ToString()
      {
         StringBuilder result = new StringBuilder();

         result.Append(GetType().Name);
         result.Append(BaseConstants.TEXT_TOSTRING_START);
         result.Append("Sets='");
         result.Append(sets.CTDump());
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
      /// Subscribes to filter, record and error events on every non-null child. Calling it twice
      /// without unregister would subscribe the handlers twice.
      /// </summary>
      private void register()
      {
         foreach (BaseSet set in Sets?.Where(rs => rs != null) ?? Enumerable.Empty<BaseSet>())
         {
            set.OnFilterChange += onFilterChange;
            set.OnRecordsChange += onRecordsChange;
            set.OnErrorProvider += onErrorProvider;
         }
      }

      /// <summary>
      /// Must run against the same array that register used, which is why the Sets setter calls it
      /// before assigning.
      /// </summary>
      private void unregister()
      {
         foreach (BaseSet set in Sets?.Where(rs => rs != null) ?? Enumerable.Empty<BaseSet>())
         {
            set.OnFilterChange -= onFilterChange;
            set.OnRecordsChange -= onRecordsChange;
            set.OnErrorProvider -= onErrorProvider;
         }
      }

      #endregion
   }
}
