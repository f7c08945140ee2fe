/*
 * Keeps process-wide playback and cache counters as static fields and derives cache ratios from
 * them. Nothing in this code resets them, so the values grow for as long as the process runs.
 */
using System.Collections.Generic;
using Crosstales.DJ.Model;
using Debug = UnityEngine.Debug;

namespace Crosstales.DJ.Util
{
   /// <summary>Some global context for the assets.</summary>
   public static class Context
   {
      #region Variables

      public static int TotalRecordsPlayed = 0;

      public static double TotalPlayTime = 0;

      public static readonly List<Record> AllPlayedRecords = new List<Record>();

      public static int NumberOfCachedData = 0;
      public static int NumberOfNonCachedData = 0;

      public static int NumberOfCachedClips = 0;
      public static int NumberOfNonCachedClips = 0;

      #endregion


      #region Properties

      /// <summary>
      /// Returns a ratio of cached to non-cached loads, not a fraction of all loads. For example, 6
      /// cached and 2 non-cached gives 3.0. With no non-cached loads it returns the cached count
      /// itself, so 5 cached and 0 non-cached gives 5.
      /// </summary>
      public static float CacheEfficiencyData
      {
         get
         {
            if (NumberOfNonCachedData > 0)
               return (float)NumberOfCachedData / NumberOfNonCachedData;

            return NumberOfCachedData;
         }
      }
            
      /// <summary>
      /// Uses the same rule for clips: 3 cached and 4 non-cached gives 0.75.
      /// </summary>
      public static float CacheEfficiencyClips
      {
         get
         {
            if (NumberOfNonCachedClips > 0)
               return (float)NumberOfCachedClips / NumberOfNonCachedClips;

            return NumberOfCachedClips;
         }
      }

      #endregion
   }
}
