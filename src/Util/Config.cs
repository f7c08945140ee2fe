/*
 * Holds the asset's runtime settings as mutable static fields, each starting from a factory
 * default in Constants, which also builds a storage key from each field's name.
 */
using UnityEngine;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

namespace Crosstales.DJ.Util
{
   /// <summary>Configuration for the asset.</summary>
   public static class Config
   {
      #region Variables

      public static bool isLoaded;

      /// <summary>Enable or disable debug logging for the asset.</summary>
      public static bool DEBUG = Crosstales.Common.Util.BaseConstants.DEV_DEBUG;

      public static int DEFAULT_CHUNKSIZE = Constants.DEFAULT_DEFAULT_CHUNKSIZE;

      public static int DEFAULT_CACHESTREAMSIZE = Constants.DEFAULT_DEFAULT_CACHESTREAMSIZE;

      public static int MAX_CACHESTREAMSIZE = Constants.DEFAULT_MAX_CACHESTREAMSIZE;

      /// <summary>
      /// Starts from MIN_OGG_BUFFERSIZE, the same 64 that DEFAULT_DEFAULT_BUFFERSIZE holds.
      /// </summary>
      public static int DEFAULT_BUFFERSIZE = Constants.MIN_OGG_BUFFERSIZE;
         
      #endregion
   }
}
