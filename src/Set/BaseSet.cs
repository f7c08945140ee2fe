/*
 * Serves a collection of records, supplied by a subclass through Records and RandomRecords, as
 * filtered, sorted and step-by-step views, and caches each view so repeated queries with an equal
 * filter skip the work. Every public query first resolves its filter with getFilter. filterRecords
 * applies that filter and keeps one cached result per mode, normal or random. The RecordsBy
 * methods sort that result and keep one cached list per sort key and direction, while Next,
 * Previous and RecordFromIndex move a separate cursor per mode over the same view. Filter or
 * record changes clear these caches and raise events, and Update polls the serialized filter each
 * frame so edits made in the inspector are also caught.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Crosstales.DJ.Util;
using Crosstales.DJ.Model;
using Crosstales.DJ.Model.Event;
using Crosstales.Common.Util;

namespace Crosstales.DJ.Set
{
   /// <summary>Base implementation for all sets.</summary>
   [ExecuteInEditMode]
   public abstract class BaseSet : MonoBehaviour, ISet
   {

      #region Variables

      /// <summary>
      /// Global filter used whenever a call passes no filter or one whose isFiltering is false.
      /// FormerlySerializedAs lets Unity load values that were saved under the name "Filter".
      /// </summary>
      [Tooltip("Global RecordFilter (active if no explicit filter is given).")]
      [SerializeField]
      [FormerlySerializedAs("Filter")]
      private RecordFilter filter;

      /// <summary>
      /// Copy of the filter that produced lastFilteredRecords. filterRecords compares the incoming
      /// filter with it through Equals to decide whether the cached result can be returned. Because
      /// it is a copy, edits made later to the caller's filter object compare unequal and force a
      /// rebuild.
      /// </summary>
      private RecordFilter lastRecordFilter;

      /// <summary>
      /// Random-view counterpart of lastRecordFilter, paired with lastFilteredRandomRecords.
      /// </summary>
      private RecordFilter lastRandomRecordFilter;

      /// <summary>
      /// Result of the last filtered, non-random query after the Limit cut. It is null until the
      /// first filtered query and after clearFilters runs with clearLastFilter set.
      /// </summary>
      private List<Record> lastFilteredRecords;

      /// <summary>
      /// Random-view counterpart of lastFilteredRecords. It is cleared only when clearFilters runs
      /// with clearLastRandomFilter set.
      /// </summary>
      private List<Record> lastFilteredRandomRecords;

      /// <summary>
      /// Copy of the filter that built recordsByFilePathDesc, or null when that list was built
      /// without a filter or the caches were cleared. Every sort key and direction below pairs a
      /// filter field like this with a list field of the same name minus "Filter".
      /// </summary>
      private RecordFilter recordsByFilePathFilterDesc;

      private RecordFilter recordsByFilePathFilterAsc;

      private RecordFilter recordsByNameFilterDesc;

      private RecordFilter recordsByNameFilterAsc;

      private RecordFilter recordsByTitleFilterDesc;

      private RecordFilter recordsByTitleFilterAsc;

      private RecordFilter recordsByArtistFilterDesc;

      private RecordFilter recordsByArtistFilterAsc;

      private RecordFilter recordsByAlbumFilterDesc;

      private RecordFilter recordsByAlbumFilterAsc;

      private RecordFilter recordsByGenreFilterDesc;

      private RecordFilter recordsByGenreFilterAsc;

      private RecordFilter recordsByRatingFilterDesc;

      private RecordFilter recordsByRatingFilterAsc;

      private RecordFilter recordsByYearFilterDesc;

      private RecordFilter recordsByYearFilterAsc;

      private RecordFilter recordsByDurationFilterDesc;

      private RecordFilter recordsByDurationFilterAsc;

      private RecordFilter recordsByFileSizeFilterDesc;

      private RecordFilter recordsByFileSizeFilterAsc;

      private RecordFilter recordsByFormatFilterDesc;

      private RecordFilter recordsByFormatFilterAsc;

      /// <summary>
      /// Cursor into the filtered non-random view. -1 means nothing has been picked yet, so the
      /// first Next lands on index 0 and the first Previous on the last record.
      /// </summary>
      private int recordIndex = -1;

      /// <summary>
      /// Cursor for the random view, moved independently of recordIndex.
      /// </summary>
      private int randomRecordIndex = -1;

      /// <summary>
      /// Shuffled in place by RandomizeRecords and emptied on every filter or record change.
      /// </summary>
      protected List<Record> randomRecords = new List<Record>();

      /// <summary>
      /// Protected store emptied, together with randomRecords, on every filter or record change.
      /// </summary>
      protected List<Record> allRecords = new List<Record>();

      /// <summary>
      /// True while the caches are known to be cleared since the last unfiltered non-random access.
      /// A filtered query sets it to false, so the next unfiltered query clears every cache once
      /// and sets it back to true.
      /// </summary>
      private bool cleared = true;

      /// <summary>
      /// Random-view counterpart of cleared, driven by filtered and unfiltered random queries.
      /// </summary>
      private bool clearedRandom = true;

      /// <summary>
      /// Sorted lists cached per key and direction. resetFilterLists empties them in place, so a
      /// list handed out earlier by a RecordsBy method is emptied as well while it is still the one
      /// held here.
      /// </summary>
      private List<Record> recordsByFilePathDesc = new List<Record>();

      private List<Record> recordsByFilePathAsc = new List<Record>();

      private List<Record> recordsByNameDesc = new List<Record>();

      private List<Record> recordsByNameAsc = new List<Record>();

      private List<Record> recordsByTitleDesc = new List<Record>();

      private List<Record> recordsByTitleAsc = new List<Record>();

      private List<Record> recordsByArtistDesc = new List<Record>();

      private List<Record> recordsByArtistAsc = new List<Record>();

      private List<Record> recordsByAlbumDesc = new List<Record>();

      private List<Record> recordsByAlbumAsc = new List<Record>();

      private List<Record> recordsByGenreDesc = new List<Record>();

      private List<Record> recordsByGenreAsc = new List<Record>();

      private List<Record> recordsByRatingDesc = new List<Record>();

      private List<Record> recordsByRatingAsc = new List<Record>();

      private List<Record> recordsByYearDesc = new List<Record>();

      private List<Record> recordsByYearAsc = new List<Record>();

      private List<Record> recordsByDurationDesc = new List<Record>();

      private List<Record> recordsByDurationAsc = new List<Record>();

      private List<Record> recordsByFileSizeDesc = new List<Record>();

      private List<Record> recordsByFileSizeAsc = new List<Record>();

      private List<Record> recordsByFormatDesc = new List<Record>();

      private List<Record> recordsByFormatAsc = new List<Record>();

      #endregion


      #region Properties

      /// <summary>The current collection of records.</summary>
      /// <returns>Current collection of records.</returns>
      public abstract List<Record> Records { get; }

      /// <summary>The current collection of random records.</summary>
      /// <returns>Current collection of random records.</returns>
      public abstract List<Record> RandomRecords { get; }

      /// <summary>RecordFilter for the common records.</summary>
      /// <returns>RecordFilter for the common records.</returns>
      public RecordFilter Filter
      {
         // Returns the live serialized object. Edits made through this reference bypass the
         // setter, so only the polling in Update notices them.
         get => filter;
         set
         {
            filter = value;
            // The snapshot is refreshed here so that the next Update sees filter and currentFilter
            // as equal. Without it, Update would detect a difference and raise the change a second
            // time.
            currentFilter = new RecordFilter(filter);

            // Clears the sorted caches and empties allRecords and randomRecords before raising the
            // change events.
            onFilterChange();
         }
      }

      /// <summary>Indicates if the filtered sets are accessible.</summary>
      /// <returns>True if the filtered sets are accessible.</returns>
      public abstract bool isReady { get; }

      /// <summary>Loads the records of the set.</summary>
      public abstract void Load();

      #endregion
        
        
      #region Events

      /// <summary>
      /// Plain C# events raised after the caches are cleared. Unlike the subclass-supplied event
      /// objects below, they also fire in editor mode.
      /// </summary>
      public event FilterChange OnFilterChange;
      public event RecordsChange OnRecordsChange;
      public event ErrorProvider OnErrorProvider;

      /// <summary>
      /// Event objects supplied by each subclass. The callbacks invoke them only when
      /// BaseHelper.isEditorMode is false.
      /// </summary>
      protected abstract RecordsChangeEvent onRecordsChanged { get; }
      protected abstract FilterChangeEvent onFilterChanged { get; }
      protected abstract ErrorProviderEvent onErrorProviderInfo { get; }

      #endregion


      #region MonoBehaviour methods

      /// <summary>
      /// Takes the first snapshot before any Update runs, so a filter already assigned in the scene
      /// does not trigger onFilterChange on the first frame.
      /// </summary>
      private void Start()
      {
         if (filter != null)
            currentFilter = new RecordFilter(filter);
      }

        /// <summary>
        /// Copy of filter as last seen, or null when there is no global filter. Update compares it
        /// with filter each frame to detect edits made in place.
        /// </summary>
        private RecordFilter currentFilter;

        /// <summary>
        /// Runs every frame, and also in the editor because of ExecuteInEditMode, since edits to
        /// the serialized filter do not go through the Filter setter.
        /// </summary>
        private void Update()
        {
            // When the global filter is removed, the snapshot is dropped and the change is
            // reported once. After that both values are null and neither branch fires.
            if (filter == null && currentFilter != null)
            {
                currentFilter = null;

                onFilterChange();
            }
            else if ((filter != null && currentFilter == null) || currentFilter?.Equals(filter) == false)
            {
                // Reached when a filter appears or its contents no longer equal the snapshot. The
                // fresh copy becomes the new baseline, so each edit is reported once.
                currentFilter = new RecordFilter(filter);

                onFilterChange();
            }
        }
        
        #endregion


        #region Public methods

        /// <summary>Total playtime in seconds.</summary>
      /// <returns>Total playtime in seconds.</returns>
      public double TotalPlaytime => Records.Aggregate(0.0, (current, record) => current + record.Duration);

      /// <summary>Total size in bytes.</summary>
      /// <returns>Total size in bytes.</returns>
      public long TotalSize => Records.Sum(record => record.FileSize);

      /// <summary>Get global index for a current record in the set.</summary>
      /// <returns>Int index for the current record.</returns>
      public int CurrentRecordIndex
      {
         // Stays -1 until a record is picked through Next, Previous, RecordFromIndex or
         // RandomizeRecords.
         get => recordIndex;
         // Clamped against the unfiltered Records count. For example, with 10 records a value of
         // 12 becomes 9 and -4 becomes 0. The index is later used against the filtered view, where
         // Next and Previous wrap any value that is out of range.
         set => recordIndex = Mathf.Clamp(value, 0, Records.Count - 1);
      }

      /// <summary>Get global index for a current random record in the set.</summary>
      /// <returns>Int index for the current random record.</returns>
      public int CurrentRandomRecordIndex
      {
         get => randomRecordIndex;
         // Clamped with the same bounds as CurrentRecordIndex, taken from Records.Count.
         set => randomRecordIndex = Mathf.Clamp(value, 0, Records.Count - 1);
      }

      /// <summary>
      /// ToList copies the sequence, which may be a cached list, so the caller can change the
      /// returned list without altering any cache.
      /// </summary>
      public List<Record> GetRecords(bool random = false, RecordFilter _filter = null) { return filterRecords(random, getFilter(_filter)).ToList(); }
      
      /// <summary>
      /// Count, playtime and size all read the non-random view, and each reuses the filterRecords
      /// cache when called again with an equal filter.
      /// </summary>
      public int CountRecords(RecordFilter _filter = null) { return filterRecords(false, getFilter(_filter)).Count(); }

      /// <summary>
      /// Aggregate starts at 0.0, so an empty view yields 0.
      /// </summary>
      public double PlaytimeRecords(RecordFilter _filter = null) { return filterRecords(false, getFilter(_filter)).Aggregate(0.0, (current, record) => current + record.Duration); }

      /// <summary>
      /// LINQ Sum over long values is checked, so a total beyond long.MaxValue throws
      /// OverflowException instead of wrapping.
      /// </summary>
      public long SizeRecords(RecordFilter _filter = null) { return filterRecords(false, getFilter(_filter)).Sum(record => record.FileSize); }

      /// <summary>
      /// Returns the filtered non-random records sorted by FilePath, using one cache per direction.
      /// Each direction has three outcomes: with a filter, the cached list if its stored filter
      /// copy is equal, otherwise a rebuilt list. Without a filter, the held list if it is
      /// non-empty, otherwise a list rebuilt from all records.
      /// </summary>
      public List<Record> RecordsByFilePath(bool desc = false, RecordFilter _filter = null)
      {
         // A null result here means neither the passed filter nor the global filter is filtering,
         // so no filtering applies at all.
         RecordFilter localFilter = getFilter(_filter);

         if (desc)
         {
            if (localFilter != null)
            {
               // Compares the filter with the copy stored when this list was last built with a
               // filter.
               if (localFilter.Equals(recordsByFilePathFilterDesc))
               {
                  if (BaseConstants.DEV_DEBUG)
                     Debug.Log("RecordsByFilePath with filter DESC: CACHED!", this);
                    return recordsByFilePathDesc;
               }

               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByFilePath with filter DESC: NOT cached!", this);

                // filterRecords runs first and, when its own cache misses, clears every sorted
                // cache through clearFilters. The new list assigned here is created after that, so
                // it is not affected.
                recordsByFilePathDesc = new List<Record>(filterRecords(false, localFilter).OrderByDescending(entry => entry.FilePath));

               // Stores a copy so that later edits to the caller's filter make the next Equals
               // fail and force a rebuild.
               recordsByFilePathFilterDesc = new RecordFilter(localFilter);

                return recordsByFilePathDesc;
            }

            // Without a filter, any non-empty list held here is returned as is. An empty list,
            // including one from a set that has no records, is rebuilt on every call.
            if (recordsByFilePathDesc?.Count > 0)
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByFilePath without filter DESC: CACHED!", this);

                return recordsByFilePathDesc;
            }

            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByFilePath without filter DESC: NOT cached!", this);

            // With no filter, filterRecords returns Records itself. If a filtered query came since
            // the last unfiltered one, it first clears every cache once.
            recordsByFilePathDesc = new List<Record>(filterRecords(false).OrderByDescending(entry => entry.FilePath));

            // Null marks the list as built without a filter.
            recordsByFilePathFilterDesc = null;

            return recordsByFilePathDesc;
         }

         // The ascending path repeats the same three cases with OrderBy.
         if (localFilter != null)
         {
            if (localFilter.Equals(recordsByFilePathFilterAsc))
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByFilePath with filter ASC: CACHED!", this);

                return recordsByFilePathAsc;
            }

            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByFilePath with filter ASC: NOT cached!", this);

            // For string keys, OrderBy uses the default comparer, which is culture-sensitive.
            // OrderBy is stable, so records with equal paths keep their filterRecords order.
            recordsByFilePathAsc = new List<Record>(filterRecords(false, localFilter).OrderBy(entry => entry.FilePath));

            recordsByFilePathFilterAsc = new RecordFilter(localFilter);

            return recordsByFilePathAsc;
         }

            if (recordsByFilePathAsc?.Count > 0)
            {
                if (BaseConstants.DEV_DEBUG)
                    Debug.Log("RecordsByFilePath without filter ASC: CACHED!", this);

                return recordsByFilePathAsc;
            }

            if (BaseConstants.DEV_DEBUG)
                Debug.Log("RecordsByFilePath without filter ASC: NOT cached!", this);

            recordsByFilePathAsc = new List<Record>(filterRecords(false).OrderBy(entry => entry.FilePath));

            recordsByFilePathFilterAsc = null;

            return recordsByFilePathAsc;
      }

      /// <summary>
      /// Same caching scheme as RecordsByFilePath, keyed on Name with no secondary key.
      /// </summary>
      public List<Record> RecordsByName(bool desc = false, RecordFilter _filter = null)
      {
         RecordFilter localFilter = getFilter(_filter);

         if (desc)
         {
            if (localFilter != null)
            {
               if (localFilter.Equals(recordsByNameFilterDesc))
               {
                  if (BaseConstants.DEV_DEBUG)
                     Debug.Log("RecordsByName with filter DESC: CACHED!", this);

                  return recordsByNameDesc;
               }

               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByName with filter DESC: NOT cached!", this);

               recordsByNameDesc = new List<Record>(filterRecords(false, localFilter).OrderByDescending(entry => entry.Name));

               recordsByNameFilterDesc = new RecordFilter(localFilter);

               return recordsByNameDesc;
            }

            // The list field starts empty and is only ever replaced by new lists, so it is never
            // null here and Count is read directly.
            if (recordsByNameDesc.Count > 0)
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByName without filter DESC: CACHED!", this);

               return recordsByNameDesc;
            }

            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByName without filter DESC: NOT cached!", this);

            recordsByNameDesc = new List<Record>(filterRecords(false).OrderByDescending(entry => entry.Name));

            recordsByNameFilterDesc = null;

            return recordsByNameDesc;
         }

         if (localFilter != null)
         {
            if (localFilter.Equals(recordsByNameFilterAsc))
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByName with filter ASC: CACHED!", this);

               return recordsByNameAsc;
            }

            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByName with filter ASC: NOT cached!", this);

            recordsByNameAsc = new List<Record>(filterRecords(false, localFilter).OrderBy(entry => entry.Name));

            recordsByNameFilterAsc = new RecordFilter(localFilter);

            return recordsByNameAsc;
         }

         if (recordsByNameAsc.Count > 0)
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByName without filter ASC: CACHED!", this);

            return recordsByNameAsc;
         }

         if (BaseConstants.DEV_DEBUG)
            Debug.Log("RecordsByName without filter ASC: NOT cached!", this);

         recordsByNameAsc = new List<Record>(filterRecords(false).OrderBy(entry => entry.Name));

         recordsByNameFilterAsc = null;

         return recordsByNameAsc;
      }

      /// <summary>
      /// Same caching scheme, keyed on Title with no secondary key. Equal titles keep their
      /// filterRecords order.
      /// </summary>
      public List<Record> RecordsByTitle(bool desc = false, RecordFilter _filter = null)
      {
         RecordFilter localFilter = getFilter(_filter);

         if (desc)
         {
            if (localFilter != null)
            {
               if (localFilter.Equals(recordsByTitleFilterDesc))
               {
                  if (BaseConstants.DEV_DEBUG)
                     Debug.Log("RecordsByTitle with filter DESC: CACHED!", this);

                  return recordsByTitleDesc;
               }

               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByTitle with filter DESC: NOT cached!", this);

               recordsByTitleDesc = new List<Record>(filterRecords(false, localFilter).OrderByDescending(entry => entry.Title));

               recordsByTitleFilterDesc = new RecordFilter(localFilter);

               return recordsByTitleDesc;
            }

            if (recordsByTitleDesc.Count > 0)
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByTitle without filter DESC: CACHED!", this);

               return recordsByTitleDesc;
            }

            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByTitle without filter DESC: NOT cached!", this);

            recordsByTitleDesc = new List<Record>(filterRecords(false).OrderByDescending(entry => entry.Title));

            recordsByTitleFilterDesc = null;

            return recordsByTitleDesc;
         }

         if (localFilter != null)
         {
            if (localFilter.Equals(recordsByTitleFilterAsc))
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByTitle with filter ASC: CACHED!", this);

               return recordsByTitleAsc;
            }

            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByTitle with filter ASC: NOT cached!", this);

            recordsByTitleAsc = new List<Record>(filterRecords(false, localFilter).OrderBy(entry => entry.Title));

            recordsByTitleFilterAsc = new RecordFilter(localFilter);

            return recordsByTitleAsc;
         }

         if (recordsByTitleAsc.Count > 0)
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByTitle without filter ASC: CACHED!", this);

            return recordsByTitleAsc;
         }

         if (BaseConstants.DEV_DEBUG)
            Debug.Log("RecordsByTitle without filter ASC: NOT cached!", this);

         recordsByTitleAsc = new List<Record>(filterRecords(false).OrderBy(entry => entry.Title));

         recordsByTitleFilterAsc = null;

         return recordsByTitleAsc;
      }

      /// <summary>
      /// Same caching scheme, keyed on Artist with Name as tiebreaker in both directions.
      /// </summary>
      public List<Record> RecordsByArtist(bool desc = false, RecordFilter _filter = null)
      {
         RecordFilter localFilter = getFilter(_filter);

         if (desc)
         {
            if (localFilter != null)
            {
               if (localFilter.Equals(recordsByArtistFilterDesc))
               {
                  if (BaseConstants.DEV_DEBUG)
                     Debug.Log("RecordsByArtist with filter DESC: CACHED!", this);

                  return recordsByArtistDesc;
               }

               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByArtist with filter DESC: NOT cached!", this);

               // Only the artist is descending; ThenBy keeps names ascending. For example,
               // (B,"x"), (B,"a"), (A,"m") comes out as (B,"a"), (B,"x"), (A,"m").
               recordsByArtistDesc = new List<Record>(filterRecords(false, localFilter).OrderByDescending(entry => entry.Artist).ThenBy(entry => entry.Name));

               recordsByArtistFilterDesc = new RecordFilter(localFilter);

               return recordsByArtistDesc;
            }

            if (recordsByArtistDesc.Count > 0)
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByArtist without filter DESC: CACHED!", this);

               return recordsByArtistDesc;
            }

            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByArtist without filter DESC: NOT cached!", this);

            recordsByArtistDesc = new List<Record>(filterRecords(false).OrderByDescending(entry => entry.Artist).ThenBy(entry => entry.Name));

            recordsByArtistFilterDesc = null;

            return recordsByArtistDesc;
         }

         if (localFilter != null)
         {
            if (localFilter.Equals(recordsByArtistFilterAsc))
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByArtist with filter ASC: CACHED!", this);

               return recordsByArtistAsc;
            }

            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByArtist with filter ASC: NOT cached!", this);

            recordsByArtistAsc = new List<Record>(filterRecords(false, localFilter).OrderBy(entry => entry.Artist).ThenBy(entry => entry.Name));

            recordsByArtistFilterAsc = new RecordFilter(localFilter);

            return recordsByArtistAsc;
         }

         if (recordsByArtistAsc.Count > 0)
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByArtist without filter ASC: CACHED!", this);

            return recordsByArtistAsc;
         }

         if (BaseConstants.DEV_DEBUG)
            Debug.Log("RecordsByArtist without filter ASC: NOT cached!", this);

         recordsByArtistAsc = new List<Record>(filterRecords(false).OrderBy(entry => entry.Artist).ThenBy(entry => entry.Name));

         recordsByArtistFilterAsc = null;

         return recordsByArtistAsc;
      }

      /// <summary>
      /// Same caching scheme, keyed on Album with ascending Name as tiebreaker.
      /// </summary>
      public List<Record> RecordsByAlbum(bool desc = false, RecordFilter _filter = null)
      {
         RecordFilter localFilter = getFilter(_filter);

         if (desc)
         {
            if (localFilter != null)
            {
               if (localFilter.Equals(recordsByAlbumFilterDesc))
               {
                  if (BaseConstants.DEV_DEBUG)
                     Debug.Log("RecordsByAlbum with filter DESC: CACHED!", this);

                  return recordsByAlbumDesc;
               }

               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByAlbum with filter DESC: NOT cached!", this);

               recordsByAlbumDesc = new List<Record>(filterRecords(false, localFilter).OrderByDescending(entry => entry.Album).ThenBy(entry => entry.Name));

               recordsByAlbumFilterDesc = new RecordFilter(localFilter);

               return recordsByAlbumDesc;
            }

            if (recordsByAlbumDesc.Count > 0)
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByAlbum without filter DESC: CACHED!", this);

               return recordsByAlbumDesc;
            }

            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByAlbum without filter DESC: NOT cached!", this);

            recordsByAlbumDesc = new List<Record>(filterRecords(false).OrderByDescending(entry => entry.Album).ThenBy(entry => entry.Name));

            recordsByAlbumFilterDesc = null;

            return recordsByAlbumDesc;
         }

         if (localFilter != null)
         {
            if (localFilter.Equals(recordsByAlbumFilterAsc))
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByAlbum with filter ASC: CACHED!", this);

               return recordsByAlbumAsc;
            }

            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByAlbum with filter ASC: NOT cached!", this);

            recordsByAlbumAsc = new List<Record>(filterRecords(false, localFilter).OrderBy(entry => entry.Album).ThenBy(entry => entry.Name));

            recordsByAlbumFilterAsc = new RecordFilter(localFilter);

            return recordsByAlbumAsc;
         }

         if (recordsByAlbumAsc.Count > 0)
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByAlbum without filter ASC: CACHED!", this);

            return recordsByAlbumAsc;
         }

         if (BaseConstants.DEV_DEBUG)
            Debug.Log("RecordsByAlbum without filter ASC: NOT cached!", this);

         recordsByAlbumAsc = new List<Record>(filterRecords(false).OrderBy(entry => entry.Album).ThenBy(entry => entry.Name));

         recordsByAlbumFilterAsc = null;

         return recordsByAlbumAsc;
      }

      /// <summary>
      /// Same caching scheme, keyed on the record's Genre with ascending Name as tiebreaker.
      /// Filtering, by contrast, matches the Genre field against the filter's Genres.
      /// </summary>
      public List<Record> RecordsByGenre(bool desc = false, RecordFilter _filter = null)
      {
         RecordFilter localFilter = getFilter(_filter);

         if (desc)
         {
            if (localFilter != null)
            {
               if (localFilter.Equals(recordsByGenreFilterDesc))
               {
                  if (BaseConstants.DEV_DEBUG)
                     Debug.Log("RecordsByGenre with filter DESC: CACHED!", this);

                  return recordsByGenreDesc;
               }

               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByGenre with filter DESC: NOT cached!", this);

               recordsByGenreDesc = new List<Record>(filterRecords(false, localFilter).OrderByDescending(entry => entry.Genre).ThenBy(entry => entry.Name));

               recordsByGenreFilterDesc = new RecordFilter(localFilter);

               return recordsByGenreDesc;
            }

            if (recordsByGenreDesc.Count > 0)
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByGenre without filter DESC: CACHED!", this);

               return recordsByGenreDesc;
            }

            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByGenre without filter DESC: NOT cached!", this);

            recordsByGenreDesc = new List<Record>(filterRecords(false).OrderByDescending(entry => entry.Genre).ThenBy(entry => entry.Name));

            recordsByGenreFilterDesc = null;

            return recordsByGenreDesc;
         }

         if (localFilter != null)
         {
            if (localFilter.Equals(recordsByGenreFilterAsc))
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByGenre with filter ASC: CACHED!", this);

               return recordsByGenreAsc;
            }

            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByGenre with filter ASC: NOT cached!", this);

            recordsByGenreAsc = new List<Record>(filterRecords(false, localFilter).OrderBy(entry => entry.Genre).ThenBy(entry => entry.Name));

            recordsByGenreFilterAsc = new RecordFilter(localFilter);

            return recordsByGenreAsc;
         }

         if (recordsByGenreAsc.Count > 0)
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByGenre without filter ASC: CACHED!", this);

            return recordsByGenreAsc;
         }

         if (BaseConstants.DEV_DEBUG)
            Debug.Log("RecordsByGenre without filter ASC: NOT cached!", this);

         recordsByGenreAsc = new List<Record>(filterRecords(false).OrderBy(entry => entry.Genre).ThenBy(entry => entry.Name));

         recordsByGenreFilterAsc = null;

         return recordsByGenreAsc;
      }

      /// <summary>
      /// Same caching scheme, keyed on Rating with ascending Name as tiebreaker.
      /// </summary>
      public List<Record> RecordsByRating(bool desc = false, RecordFilter _filter = null)
      {
         RecordFilter localFilter = getFilter(_filter);

         if (desc)
         {
            if (localFilter != null)
            {
               if (localFilter.Equals(recordsByRatingFilterDesc))
               {
                  if (BaseConstants.DEV_DEBUG)
                     Debug.Log("RecordsByRating with filter DESC: CACHED!", this);

                  return recordsByRatingDesc;
               }

               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByRating with filter DESC: NOT cached!", this);

               // Records with equal ratings are ordered by Name. For example, two records rated 5
               // named "b" and "a" give "a" then "b", ahead of any record rated 4.
               recordsByRatingDesc = new List<Record>(filterRecords(false, localFilter).OrderByDescending(entry => entry.Rating).ThenBy(entry => entry.Name));

               recordsByRatingFilterDesc = new RecordFilter(localFilter);

               return recordsByRatingDesc;
            }

            if (recordsByRatingDesc.Count > 0)
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByRating without filter DESC: CACHED!", this);

               return recordsByRatingDesc;
            }

            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByRating without filter DESC: NOT cached!", this);

            recordsByRatingDesc = new List<Record>(filterRecords(false).OrderByDescending(entry => entry.Rating).ThenBy(entry => entry.Name));

            recordsByRatingFilterDesc = null;

            return recordsByRatingDesc;
         }

         if (localFilter != null)
         {
            if (localFilter.Equals(recordsByRatingFilterAsc))
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByRating with filter ASC: CACHED!", this);

               return recordsByRatingAsc;
            }

            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByRating with filter ASC: NOT cached!", this);

            recordsByRatingAsc = new List<Record>(filterRecords(false, localFilter).OrderBy(entry => entry.Rating).ThenBy(entry => entry.Name));

            recordsByRatingFilterAsc = new RecordFilter(localFilter);

            return recordsByRatingAsc;
         }

         if (recordsByRatingAsc.Count > 0)
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByRating without filter ASC: CACHED!", this);

            return recordsByRatingAsc;
         }

         if (BaseConstants.DEV_DEBUG)
            Debug.Log("RecordsByRating without filter ASC: NOT cached!", this);

         recordsByRatingAsc = new List<Record>(filterRecords(false).OrderBy(entry => entry.Rating).ThenBy(entry => entry.Name));

         recordsByRatingFilterAsc = null;

         return recordsByRatingAsc;
      }

      /// <summary>
      /// Same caching scheme, keyed on Year with ascending Name as tiebreaker.
      /// </summary>
      public List<Record> RecordsByYear(bool desc = false, RecordFilter _filter = null)
      {
         RecordFilter localFilter = getFilter(_filter);

         if (desc)
         {
            if (localFilter != null)
            {
               if (localFilter.Equals(recordsByYearFilterDesc))
               {
                  if (BaseConstants.DEV_DEBUG)
                     Debug.Log("RecordsByYear with filter DESC: CACHED!", this);

                  return recordsByYearDesc;
               }

               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByYear with filter DESC: NOT cached!", this);

               recordsByYearDesc = new List<Record>(filterRecords(false, localFilter).OrderByDescending(entry => entry.Year).ThenBy(entry => entry.Name));

               recordsByYearFilterDesc = new RecordFilter(localFilter);

               return recordsByYearDesc;
            }

            if (recordsByYearDesc.Count > 0)
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByYear without filter DESC: CACHED!", this);

               return recordsByYearDesc;
            }

            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByYear without filter DESC: NOT cached!", this);

            recordsByYearDesc = new List<Record>(filterRecords(false).OrderByDescending(entry => entry.Year).ThenBy(entry => entry.Name));

            recordsByYearFilterDesc = null;

            return recordsByYearDesc;
         }

         if (localFilter != null)
         {
            if (localFilter.Equals(recordsByYearFilterAsc))
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByYear with filter ASC: CACHED!", this);

               return recordsByYearAsc;
            }

            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByYear with filter ASC: NOT cached!", this);

            recordsByYearAsc = new List<Record>(filterRecords(false, localFilter).OrderBy(entry => entry.Year).ThenBy(entry => entry.Name));

            recordsByYearFilterAsc = new RecordFilter(localFilter);

            return recordsByYearAsc;
         }

         if (recordsByYearAsc.Count > 0)
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByYear without filter ASC: CACHED!", this);

            return recordsByYearAsc;
         }

         if (BaseConstants.DEV_DEBUG)
            Debug.Log("RecordsByYear without filter ASC: NOT cached!", this);

         recordsByYearAsc = new List<Record>(filterRecords(false).OrderBy(entry => entry.Year).ThenBy(entry => entry.Name));

         recordsByYearFilterAsc = null;

         return recordsByYearAsc;
      }

      /// <summary>
      /// Same caching scheme, keyed on Duration with ascending Name as tiebreaker.
      /// </summary>
      public List<Record> RecordsByDuration(bool desc = false, RecordFilter _filter = null)
      {
         RecordFilter localFilter = getFilter(_filter);

         if (desc)
         {
            if (localFilter != null)
            {
               if (localFilter.Equals(recordsByDurationFilterDesc))
               {
                  if (BaseConstants.DEV_DEBUG)
                     Debug.Log("RecordsByDuration with filter DESC: CACHED!", this);

                  return recordsByDurationDesc;
               }

               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByDuration with filter DESC: NOT cached!", this);

               recordsByDurationDesc = new List<Record>(filterRecords(false, localFilter).OrderByDescending(entry => entry.Duration).ThenBy(entry => entry.Name));

               recordsByDurationFilterDesc = new RecordFilter(localFilter);

               return recordsByDurationDesc;
            }

            if (recordsByDurationDesc.Count > 0)
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByDuration without filter DESC: CACHED!", this);

               return recordsByDurationDesc;
            }

            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByDuration without filter DESC: NOT cached!", this);

            recordsByDurationDesc = new List<Record>(filterRecords(false).OrderByDescending(entry => entry.Duration).ThenBy(entry => entry.Name));

            recordsByDurationFilterDesc = null;

            return recordsByDurationDesc;
         }

         if (localFilter != null)
         {
            if (localFilter.Equals(recordsByDurationFilterAsc))
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByDuration with filter ASC: CACHED!", this);

               return recordsByDurationAsc;
            }

            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByDuration with filter ASC: NOT cached!", this);

            recordsByDurationAsc = new List<Record>(filterRecords(false, localFilter).OrderBy(entry => entry.Duration).ThenBy(entry => entry.Name));

            recordsByDurationFilterAsc = new RecordFilter(localFilter);

            return recordsByDurationAsc;
         }

         if (recordsByDurationAsc.Count > 0)
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByDuration without filter ASC: CACHED!", this);

            return recordsByDurationAsc;
         }

         if (BaseConstants.DEV_DEBUG)
            Debug.Log("RecordsByDuration without filter ASC: NOT cached!", this);

         recordsByDurationAsc = new List<Record>(filterRecords(false).OrderBy(entry => entry.Duration).ThenBy(entry => entry.Name));

         recordsByDurationFilterAsc = null;

         return recordsByDurationAsc;
      }

      /// <summary>
      /// Same caching scheme, keyed on FileSize with ascending Name as tiebreaker.
      /// </summary>
      public List<Record> RecordsByFileSize(bool desc = false, RecordFilter _filter = null)
      {
         RecordFilter localFilter = getFilter(_filter);

         if (desc)
         {
            if (localFilter != null)
            {
               if (localFilter.Equals(recordsByFileSizeFilterDesc))
               {
                  if (BaseConstants.DEV_DEBUG)
                     Debug.Log("RecordsByFileSize with filter DESC: CACHED!", this);

                  return recordsByFileSizeDesc;
               }

               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByFileSize with filter DESC: NOT cached!", this);

               recordsByFileSizeDesc = new List<Record>(filterRecords(false, localFilter).OrderByDescending(entry => entry.FileSize).ThenBy(entry => entry.Name));

               recordsByFileSizeFilterDesc = new RecordFilter(localFilter);

               return recordsByFileSizeDesc;
            }

            if (recordsByFileSizeDesc.Count > 0)
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByFileSize without filter DESC: CACHED!", this);

               return recordsByFileSizeDesc;
            }

            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByFileSize without filter DESC: NOT cached!", this);

            recordsByFileSizeDesc = new List<Record>(filterRecords(false).OrderByDescending(entry => entry.FileSize).ThenBy(entry => entry.Name));

            recordsByFileSizeFilterDesc = null;

            return recordsByFileSizeDesc;
         }

         if (localFilter != null)
         {
            if (localFilter.Equals(recordsByFileSizeFilterAsc))
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByFileSize with filter ASC: CACHED!", this);

               return recordsByFileSizeAsc;
            }

            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByFileSize with filter ASC: NOT cached!", this);

            recordsByFileSizeAsc = new List<Record>(filterRecords(false, localFilter).OrderBy(entry => entry.FileSize).ThenBy(entry => entry.Name));

            recordsByFileSizeFilterAsc = new RecordFilter(localFilter);

            return recordsByFileSizeAsc;
         }

         if (recordsByFileSizeAsc.Count > 0)
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByFileSize without filter ASC: CACHED!", this);

            return recordsByFileSizeAsc;
         }

         if (BaseConstants.DEV_DEBUG)
            Debug.Log("RecordsByFileSize without filter ASC: NOT cached!", this);

         recordsByFileSizeAsc = new List<Record>(filterRecords(false).OrderBy(entry => entry.FileSize).ThenBy(entry => entry.Name));

         recordsByFileSizeFilterAsc = null;

         return recordsByFileSizeAsc;
      }

      /// <summary>
      /// Same caching scheme, keyed on Format with ascending Name as tiebreaker.
      /// </summary>
      public List<Record> RecordsByFormat(bool desc = false, RecordFilter _filter = null)
      {
         RecordFilter localFilter = getFilter(_filter);

         if (desc)
         {
            if (localFilter != null)
            {
               if (localFilter.Equals(recordsByFormatFilterDesc))
               {
                  if (BaseConstants.DEV_DEBUG)
                     Debug.Log("RecordsByFormat with filter DESC: CACHED!", this);

                  return recordsByFormatDesc;
               }

               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByFormat with filter DESC: NOT cached!", this);

               recordsByFormatDesc = new List<Record>(filterRecords(false, localFilter).OrderByDescending(entry => entry.Format).ThenBy(entry => entry.Name));

               recordsByFormatFilterDesc = new RecordFilter(localFilter);

               return recordsByFormatDesc;
            }

            if (recordsByFormatDesc.Count > 0)
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByFormat without filter DESC: CACHED!", this);

               return recordsByFormatDesc;
            }

            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByFormat without filter DESC: NOT cached!", this);

            recordsByFormatDesc = new List<Record>(filterRecords(false).OrderByDescending(entry => entry.Format).ThenBy(entry => entry.Name));

            recordsByFormatFilterDesc = null;

            return recordsByFormatDesc;
         }

         if (localFilter != null)
         {
            if (localFilter.Equals(recordsByFormatFilterAsc))
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByFormat with filter ASC: CACHED!", this);

               return recordsByFormatAsc;
            }

            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByFormat with filter ASC: NOT cached!", this);

            recordsByFormatAsc = new List<Record>(filterRecords(false, localFilter).OrderBy(entry => entry.Format).ThenBy(entry => entry.Name));

            recordsByFormatFilterAsc = new RecordFilter(localFilter);

            return recordsByFormatAsc;
         }

         if (recordsByFormatAsc.Count > 0)
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByFormat without filter ASC: CACHED!", this);

            return recordsByFormatAsc;
         }

         if (BaseConstants.DEV_DEBUG)
            Debug.Log("RecordsByFormat without filter ASC: NOT cached!", this);

         recordsByFormatAsc = new List<Record>(filterRecords(false).OrderBy(entry => entry.Format).ThenBy(entry => entry.Name));

         recordsByFormatFilterAsc = null;

         return recordsByFormatAsc;
      }

      /// <summary>
      /// Resolves the filter, then moves the cursor of the chosen mode to index and returns that
      /// record. An index outside the filtered view, including the default -1, selects the first
      /// record.
      /// </summary>
      public Record RecordFromIndex(bool random = false, int index = -1, RecordFilter _filter = null)
      {
         return recordFromIndex(random, index, getFilter(_filter));
      }

      /// <summary>
      /// Looks up a record by its GetHashCode value in the unfiltered Records and leaves both
      /// cursors unchanged.
      /// </summary>
      public Record RecordFromHashCode(int hashCode)
      {
         return recordFromHashCode(hashCode);
      }

      /// <summary>
      /// Advances the cursor of the chosen mode over the filtered view, wrapping from the last
      /// record to the first.
      /// </summary>
      public Record Next(bool random = false, RecordFilter _filter = null)
      {
         return next(random, getFilter(_filter));
      }

      /// <summary>
      /// Steps the cursor of the chosen mode back, wrapping from the first record to the last.
      /// </summary>
      public Record Previous(bool random = false, RecordFilter _filter = null)
      {
         return previous(random, getFilter(_filter));
      }

      /// <summary>
      /// Shuffles randomRecords in place. It leaves the filtered random cache as it is.
      /// </summary>
      public void RandomizeRecords(bool resetIndex = true)
      {
         // Random.Range with int arguments excludes the maximum, so the seed lies between 0 and
         // Int32.MaxValue - 1.
         int seed = UnityEngine.Random.Range(0, Int32.MaxValue);

         randomRecords.CTShuffle(seed);

         // With both cursors at 0, the following Next returns the record at index 1 when the view
         // holds at least two records.
         if (resetIndex)
         {
            randomRecordIndex = 0;
            recordIndex = 0;
         }
      }

      #endregion


      #region Private methods

      /// <summary>
      /// Works on the already resolved filter and stores the chosen index in the cursor of the
      /// requested mode.
      /// </summary>
      private Record recordFromIndex(bool random = false, int index = -1, RecordFilter _filter = null)
      {
            // Builds a separate list from the view so it can be indexed, whether the view is a
            // cached list or Records itself.
            List<Record> records = new List<Record>(filterRecords(random, _filter));

            if (records.Count > 0)
            {
                if (random)
                {
                    // For example, with 5 records an index of 3 selects records[3], while 5 or -1
                    // selects records[0] and sets the cursor to 0.
                    if (index > -1 && index < records.Count)
                        randomRecordIndex = index;

                    else
                        randomRecordIndex = 0;

                    return records[randomRecordIndex];
                }

                if (index > -1 && index < records.Count)
                    recordIndex = index;

                else
                    recordIndex = 0;

                return records[recordIndex];
            }

            // When the view is empty, null is returned and the cursor is left unchanged.
            return null;
      }

      private Record recordFromHashCode(int hashCode)
      {
            // An empty set returns null at once. FirstOrDefault also yields null when no record's
            // hash matches.
            if (Records.Count > 0)
                return Records.FirstOrDefault(record => record.GetHashCode() == hashCode);

            return null;
      }

      /// <summary>
      /// Moves the cursor of the chosen mode one step forward over the filtered view and returns
      /// the record there.
      /// </summary>
      private Record next(bool random = false, RecordFilter _filter = null)
      {
         var records = new List<Record>(filterRecords(random, _filter));

         if (random)
         {
            // For example, with 3 records a cursor of 1 becomes 2, while a cursor of 2, -1 or
            // anything 3 or above becomes 0.
            if (randomRecordIndex > -1 && randomRecordIndex + 1 < records.Count)
               randomRecordIndex++;

            else
               randomRecordIndex = 0;

            // When the view is empty, the cursor is still set to 0 but null is returned.
            if (records.Count > 0)
               return records[randomRecordIndex];
         }

         else
         {
            // The non-random branch applies the same wrap rule to recordIndex.
            if (recordIndex > -1 && recordIndex + 1 < records.Count)
               recordIndex++;

            else
               recordIndex = 0;

            if (records.Count > 0)
               return records[recordIndex];
         }

         return null;
      }

      /// <summary>
      /// Moves the cursor of the chosen mode one step back over the filtered view and returns the
      /// record there.
      /// </summary>
      private Record previous(bool random = false, RecordFilter _filter = null)
      {
         var records = new List<Record>(filterRecords(random, _filter));

         if (random)
         {
            // For example, with 3 records a cursor of 2 becomes 1, while a cursor of 0, -1 or 3
            // and above becomes 2.
            if (randomRecordIndex > 0 && randomRecordIndex < records.Count)
               randomRecordIndex--;

            else
               randomRecordIndex = records.Count - 1;

            // When the view is empty, the cursor becomes -1 and null is returned.
            if (records.Count > 0)
               return records[randomRecordIndex];
         }

         else
         {
            // The non-random branch applies the same wrap rule to recordIndex.
            if (recordIndex > 0 && recordIndex < records.Count)
               recordIndex--;

            else
               recordIndex = records.Count - 1;

            if (records.Count > 0)
               return records[recordIndex];
         }

         return null;
      }

      /// <summary>
      /// Resolves which filter a query uses: a passed filter wins only when it is filtering. A
      /// passed filter whose isFiltering is false therefore does not switch the global filter off;
      /// the code falls back to the global filter.
      /// </summary>
      private RecordFilter getFilter(RecordFilter _filter)
      {
         if (_filter?.isFiltering == true)
            return _filter;

         // Null tells the callers to work on the unfiltered records.
         if (filter?.isFiltering != true)
            return null;

         return filter;
      }

      /// <summary>
      /// Applies a filter to Records or RandomRecords and keeps the last filtered result per mode.
      /// Entering or leaving filtering clears the sorted caches.
      /// </summary>
      private IEnumerable<Record> filterRecords(bool random = false, RecordFilter _filter = null)
      {
         if (random)
         {
            if (_filter?.isFiltering == true)
            {
               // Marks that the next unfiltered random query has to clear the caches.
               clearedRandom = false;

               // On a hit, the earlier list is returned without running the predicate again.
               if (_filter.Equals(lastRandomRecordFilter))
               {
                  if (BaseConstants.DEV_DEBUG)
                     Debug.Log("filterRecords RND: CACHED!", this);

                  return lastFilteredRandomRecords;
               }

               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("filterRecords RND: NOT Cached!", this);

               // Text criteria that are null or empty are skipped, and the rest are matched with
               // CTContainsAny. Rating, bitrate and year must lie within their inclusive Min and
               // Max bounds. The format test has no empty check and always runs on
               // Format.ToString().
               var result = RandomRecords.Where(entry => (String.IsNullOrEmpty(_filter.FilePath) || entry.FilePath.CTContainsAny(_filter.FilePath)) &&
                                                         (String.IsNullOrEmpty(_filter.Name) || entry.Name.CTContainsAny(_filter.Name)) &&
                                                         (String.IsNullOrEmpty(_filter.Title) || entry.Title.CTContainsAny(_filter.Title)) &&
                                                         (String.IsNullOrEmpty(_filter.Artist) || entry.Artist.CTContainsAny(_filter.Artist)) &&
                                                         (String.IsNullOrEmpty(_filter.Album) || entry.Album.CTContainsAny(_filter.Album)) &&
                                                         (String.IsNullOrEmpty(_filter.Genres) || entry.Genre.CTContainsAny(_filter.Genres)) &&
                                                         entry.Rating >= _filter.RatingMin && entry.Rating <= _filter.RatingMax &&
                                                         entry.Bitrate >= _filter.BitrateMin && entry.Bitrate <= _filter.BitrateMax &&
                                                         entry.Year >= _filter.YearMin && entry.Year <= _filter.YearMax &&
                                                         entry.Format.ToString().CTContainsAny(_filter.Format)).ToList();

               // A Limit of 0 means no cap. For example, 250 matches with a Limit of 100 keep the
               // first 100 in RandomRecords order.
               lastFilteredRandomRecords = (_filter.Limit != 0 && result.Count > _filter.Limit) ? result.GetRange(0, _filter.Limit) : result;

               // Stores a copy so that later edits to the passed filter miss the cache.
               lastRandomRecordFilter = new RecordFilter(_filter);

               // Drops every sorted list and its filter key but keeps both last filtered results,
               // including the one just stored.
               clearFilters(false, false);

               return lastFilteredRandomRecords;
            }

            if (BaseConstants.DEV_DEBUG)
               Debug.Log("filterRecords RND: No filtering!", this);

            // The first unfiltered random query after a filtered one clears every cache once,
            // including the non-random last result.
            if (!clearedRandom)
            {
               clearFilters();

               clearedRandom = true;
            }

            // Returns what RandomRecords returns, without copying it.
            return RandomRecords;
         }

         // The non-random branch mirrors the random one, using Records, lastRecordFilter and the
         // cleared flag.
         if (_filter?.isFiltering == true)
         {
            // Marks that the next unfiltered non-random query has to clear the caches.
            cleared = false;

            if (_filter.Equals(lastRecordFilter))
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("filterRecords: CACHED!", this);

               return lastFilteredRecords;
            }

            if (BaseConstants.DEV_DEBUG)
               Debug.Log("filterRecords: NOT Cached!", this);

            // Same predicate as the random branch, applied to Records.
            var result = Records.Where(entry => (String.IsNullOrEmpty(_filter.FilePath) || entry.FilePath.CTContainsAny(_filter.FilePath)) &&
                                                (String.IsNullOrEmpty(_filter.Name) || entry.Name.CTContainsAny(_filter.Name)) &&
                                                (String.IsNullOrEmpty(_filter.Title) || entry.Title.CTContainsAny(_filter.Title)) &&
                                                (String.IsNullOrEmpty(_filter.Artist) || entry.Artist.CTContainsAny(_filter.Artist)) &&
                                                (String.IsNullOrEmpty(_filter.Album) || entry.Album.CTContainsAny(_filter.Album)) &&
                                                (String.IsNullOrEmpty(_filter.Genres) || entry.Genre.CTContainsAny(_filter.Genres)) &&
                                                entry.Rating >= _filter.RatingMin && entry.Rating <= _filter.RatingMax &&
                                                entry.Bitrate >= _filter.BitrateMin && entry.Bitrate <= _filter.BitrateMax &&
                                                entry.Year >= _filter.YearMin && entry.Year <= _filter.YearMax &&
                                                entry.Format.ToString().CTContainsAny(_filter.Format)).ToList();

            // Same Limit rule as above. For example, a Limit of 10 on 4 matches keeps all 4.
            lastFilteredRecords = (_filter.Limit != 0 && result.Count > _filter.Limit) ? result.GetRange(0, _filter.Limit) : result;

            lastRecordFilter = new RecordFilter(_filter);

            // Keeps both last filtered results, but any list sorted from the previous result is
            // dropped.
            clearFilters(false, false);

            return lastFilteredRecords;
         }

         if (BaseConstants.DEV_DEBUG)
            Debug.Log("filterRecords: No filtering!", this);

         // Clears every cache once, on the first unfiltered query after filtering, so later
         // unfiltered queries pay no clearing cost.
         if (!cleared)
         {
            clearFilters();

            cleared = true;
         }

         // Returns what Records returns, without copying it.
         return Records;
        }

        /// <summary>
        /// The two flags choose whether the last filtered result of each mode survives. Every
        /// sorted-list filter key is always set to null and every sorted list emptied.
        /// </summary>
        protected void clearFilters(bool clearLastFilter = true, bool clearLastRandomFilter = true)
        {
            if (clearLastFilter)
            {
                lastFilteredRecords = null;
                lastRecordFilter = null;
            }

            if (clearLastRandomFilter)
            {
                lastFilteredRandomRecords = null;
                lastRandomRecordFilter = null;
            }

            recordsByFilePathFilterDesc = null;
            recordsByFilePathFilterAsc = null;

            recordsByNameFilterDesc = null;
            recordsByNameFilterAsc = null;

            recordsByTitleFilterDesc = null;
            recordsByTitleFilterAsc = null;

            recordsByArtistFilterDesc = null;
            recordsByArtistFilterAsc = null;

            recordsByAlbumFilterDesc = null;
            recordsByAlbumFilterAsc = null;

            recordsByGenreFilterDesc = null;
            recordsByGenreFilterAsc = null;

            recordsByRatingFilterDesc = null;
            recordsByRatingFilterAsc = null;

            recordsByYearFilterDesc = null;
            recordsByYearFilterAsc = null;

            recordsByDurationFilterDesc = null;
            recordsByDurationFilterAsc = null;

            recordsByFileSizeFilterDesc = null;
            recordsByFileSizeFilterAsc = null;

            recordsByFormatFilterDesc = null;
            recordsByFormatFilterAsc = null;

            resetFilterLists();
        }

        /// <summary>
        /// Empties each sorted list with Clear, in place, which also affects any caller still
        /// holding one of these lists.
        /// </summary>
        protected void resetFilterLists()
            {
            recordsByFilePathDesc.Clear();
            recordsByFilePathAsc.Clear();

            recordsByNameDesc.Clear();
            recordsByNameAsc.Clear();

            recordsByTitleDesc.Clear();
            recordsByTitleAsc.Clear();

            recordsByArtistDesc.Clear();
            recordsByArtistAsc.Clear();

            recordsByAlbumDesc.Clear();
            recordsByAlbumAsc.Clear();

            recordsByGenreDesc.Clear();
            recordsByGenreAsc.Clear();

            recordsByRatingDesc.Clear();
            recordsByRatingAsc.Clear();

            recordsByYearDesc.Clear();
            recordsByYearAsc.Clear();

            recordsByDurationDesc.Clear();
            recordsByDurationAsc.Clear();

            recordsByFileSizeDesc.Clear();
            recordsByFileSizeAsc.Clear();

            recordsByFormatDesc.Clear();
            recordsByFormatAsc.Clear();
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// Handles a change of the global filter, whether it came through the Filter setter or from
        /// Update.
        /// </summary>
        protected virtual void onFilterChange()
        {
            if (Config.DEBUG)
                Debug.Log("onFilterChange BaseSet", this);

            // Keeps the last filtered results, which are looked up by filter equality, and drops
            // every sorted list.
            clearFilters(false, false);

            allRecords.Clear();
            randomRecords.Clear();

            // Subclass event objects are invoked only outside editor mode, while the public event
            // is raised in every case.
            if (!BaseHelper.isEditorMode)
                onFilterChanged?.Invoke();
            OnFilterChange?.Invoke();
        }

        /// <summary>
        /// Handles changed record data. Every cache depends on that data, so all of them are
        /// dropped.
        /// </summary>
        protected virtual void onRecordsChange()
        {
            if (Config.DEBUG)
                Debug.Log("onRecordsChange BaseSet", this);

            resetFilterLists();

            // A full clear drops both last filtered results and their filter copies, along with
            // every sorted list.
            clearFilters();

            allRecords.Clear();
            randomRecords.Clear();

            // The same editor-mode rule applies here as for filter changes.
            if (!BaseHelper.isEditorMode)
                onRecordsChanged?.Invoke();
            OnRecordsChange?.Invoke();
        }

        /// <summary>
        /// Forwards an error text to the subclass event object outside editor mode and to
        /// OnErrorProvider in every case, logging it first when Config.DEBUG is set.
        /// </summary>
        protected virtual void onErrorProvider(string info)
        {
            if (Config.DEBUG)
                Debug.Log("onErrorProvider: " + info, this);

            if (!BaseHelper.isEditorMode)
                onErrorProviderInfo?.Invoke(info);
            OnErrorProvider?.Invoke(info);
        }

        #endregion
    }
}
