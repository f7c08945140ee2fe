/*
 * Collects the asset's fixed values: identity and link strings, playlist markers, configuration
 * keys, factory defaults for Config and cache size limits. Members marked const are copied into
 * calling code when it compiles, so changing one means rebuilding its callers. The static,
 * non-readonly fields such as INVOKE_DELAY, PLAY_CALL_SPEED and the TEXT_ strings can be
 * reassigned while the program runs.
 */
using System;

namespace Crosstales.DJ.Util
{
   /// <summary>Collected constants of very general utility for the asset.</summary>
   public abstract class Constants : Common.Util.BaseConstants
   {
      #region Constants

      public const string ASSET_NAME = "DJ PRO";

      public const string ASSET_VERSION = "2022.1.0";

      public const int ASSET_BUILD = 20220328;
      public static readonly System.DateTime ASSET_CREATED = new System.DateTime(2015, 7, 18);
      public static readonly System.DateTime ASSET_CHANGED = new System.DateTime(2022, 3, 28);

      public const string ASSET_PRO_URL = "https://assetstore.unity.com/packages/slug/41993?aid=AFFILIATE_ID";
      public const string ASSET_3P_URL = "https://assetstore.unity.com/lists/radio-friends-42211?aid=AFFILIATE_ID";
      public const string ASSET_UPDATE_CHECK_URL = "https://www.vendor.example/media/assets/dj_versions.txt";

      public const string ASSET_CONTACT = "dj@vendor.example";

      public const string ASSET_MANUAL_URL = "https://www.vendor.example/en/assets/DJ/DJ-doc.pdf";
      public const string ASSET_API_URL = "https://www.vendor.example/media/data/assets/DJ/api/";
      public const string ASSET_FORUM_URL = "https://forum.unity.com/threads/coming-soon-dj-play-your-music.502627/";
      public const string ASSET_WEB_URL = "https://www.vendor.example/en/portfolio/DJ/";
      public const string ASSET_VIDEO_TUTORIAL = "https://youtu.be/vOV-UzXkGnU";

      public const string ASSET_3P_AUDIO_VISUALIZER = "https://assetstore.unity.com/packages/slug/47866?aid=AFFILIATE_ID";
      public const string ASSET_3P_SOUND_SUITE = "https://assetstore.unity.com/packages/slug/19994?aid=AFFILIATE_ID";
      public const string ASSET_3P_VISUALIZER_STUDIO = "https://assetstore.unity.com/packages/slug/1761?aid=AFFILIATE_ID";
      public const string ASSET_3P_APOLLO_VISUALIZER = "https://assetstore.unity.com/packages/slug/59035?aid=AFFILIATE_ID";
      public const string ASSET_3P_RHYTHM_VISUALIZATOR = "https://assetstore.unity.com/packages/slug/88041?aid=AFFILIATE_ID";

      public static Model.Enum.AudioCodec DEFAULT_CODEC_MP3_WINDOWS = Model.Enum.AudioCodec.MP3_NAudio;

      /// <summary>Invoke-delay [seconds].</summary>
      public static float INVOKE_DELAY = 0.3f;

      public static float PLAY_CALL_SPEED = 0.35f;

      /// <summary>
      /// SaveAsM3U writes M3U_EXT_ID once as the first line, then an M3U_EXT_INF_ID line before
      /// each track's path.
      /// </summary>
      public const string M3U_EXT_ID = "#EXTM3U";
      public const string M3U_EXT_INF_ID = "#EXTINF";
      /// <summary>
      /// These PLS key names are lowercase, while SaveAsPLS writes its own capitalized literals
      /// such as "File1" and does not read them.
      /// </summary>
      public const string PLS_FILE_ID = "file";
      public const string PLS_TITLE_ID = "title";
      public const string PLS_LENGTH_ID = "length";

      /// <summary>
      /// Each key is the prefix plus the Config field name taken through nameof, so KEY_DEBUG is
      /// "DJ_CFG_DEBUG", and renaming a Config field also changes its key.
      /// </summary>
      public const string KEY_PREFIX = "DJ_CFG_";
      public const string KEY_DEBUG = KEY_PREFIX + nameof(Config.DEBUG);
      public const string KEY_DEFAULT_CHUNKSIZE = KEY_PREFIX + nameof(Config.DEFAULT_CHUNKSIZE);
      public const string KEY_DEFAULT_CACHESTREAMSIZE = KEY_PREFIX + nameof(Config.DEFAULT_CACHESTREAMSIZE);
      public const string KEY_MAX_CACHESTREAMSIZE = KEY_PREFIX + nameof(Config.MAX_CACHESTREAMSIZE);
      public const string KEY_DEFAULT_BUFFERSIZE = KEY_PREFIX + nameof(Config.DEFAULT_BUFFERSIZE);

      /// <summary>
      /// Factory defaults: the initial values of Config.
      /// </summary>
      public const int DEFAULT_DEFAULT_CHUNKSIZE = 4096;
      /// <summary>
      /// 32768 bytes is 32 KiB, and the maximum below is 1048576, or 1024 × 1024 bytes.
      /// </summary>
      public const int DEFAULT_DEFAULT_CACHESTREAMSIZE = 32768;
      public const int DEFAULT_MAX_CACHESTREAMSIZE = 1048576;
      /// <summary>
      /// A const may refer to MIN_OGG_BUFFERSIZE even though that constant is declared further
      /// down, because declaration order does not matter for constants.
      /// </summary>
      public const int DEFAULT_DEFAULT_BUFFERSIZE = MIN_OGG_BUFFERSIZE;

      public const int MIN_OGG_BUFFERSIZE = 64;

      /// <summary>
      /// Default and upper sizes in MB of the clip and data caches.
      /// </summary>
      public const int DEFAULT_CACHE_SIZE_CLIPS = 256;
      /// <summary>
      /// Clips default to 256 MB and data to 128 MB, and both may go up to 1024 MB.
      /// </summary>
      public const int DEFAULT_CACHE_SIZE_DATA = 128;
      public const int DEFAULT_MAX_CACHE_SIZE_CLIPS = 1024;
      public const int DEFAULT_MAX_CACHE_SIZE_DATA = 1024;

      /// <summary>
      /// Name of the scene object that holds the global cache.
      /// </summary>
      public const string GLOBALCACHE_SCENE_OBJECT_NAME = "GlobalCache";

      /// <summary>
      /// These are static rather than const, so their text can be replaced while the program runs.
      /// </summary>
      public static string TEXT_BUFFER = "Buffer: ";
      public static string TEXT_STOPPED = "stopped";

      /// <summary>
      /// Two tab characters, for indenting text output.
      /// </summary>
      public const string TAB = "\t\t";

      #endregion Constants
   }
}
