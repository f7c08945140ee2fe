/*
 * Holds one audio track, given by a file path or URL or by an AudioClip, and derives its metadata
 * lazily. Title, artist, album, genre and year come first from splitting the file name on '-'.
 * Once TagLib has read a tag from a local MP3, OGG or AIFF file, that tag's values replace them.
 * Backing fields that are null, -1 or zero mark data not yet computed, so the first read of Title,
 * FileSize, Tag or Bitrate starts the parse, size read or tag load. When neither a clip length nor
 * tag data exists, Duration and Bitrate are estimated from the file size and format. MusicInfo,
 * MusicInfoLabels and two string builders format the results for display.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Networking;
using TagLib;
using Crosstales.DJ.Model.Enum;
using Crosstales.Common.Util;
using Object = UnityEngine.Object;
using File = System.IO.File;

namespace Crosstales.DJ.Model
{
   /// <summary>Model for an audio record.</summary>
   [Serializable]
   public class Record
   {
      #region Variables

      /// <summary>File path or URL of the audio record.</summary>
      [Tooltip("File path or URL of the audio record.")] public string FilePath;

      /// <summary>AudioClip of the audio record.</summary>
      [Tooltip("AudioClip of the audio record.")] [XmlIgnore] public AudioClip Clip;

      /// <summary>Your rating of the audio record.</summary>
      [Tooltip("Your rating of the audio record.")] [Range(0f, 5f)] public float Rating;

      /// <summary>Icon representing the audio record.</summary>
      [Tooltip("Icon representing the audio record.")] [XmlIgnore] public Sprite Icon;

      /// <summary>Icon url for the audio record.</summary>
      [Tooltip("Icon url for the audio record.")] public string IconUrl;

      /// <summary>
      /// These defaults stand until loadTag reads the real values from the file; the WAV branch of
      /// Bitrate uses them to compute a fallback rate.
      /// </summary>
      [HideInInspector] public int Channels = 2; // default: stereo
      [HideInInspector] public int SampleRate = 44100; // default: 44100 Hz
      [HideInInspector] public int Samples;

      /// <summary>
      /// Null in these string fields means "not computed yet". The getters run the name lookup or
      /// parseInfo on first read. parseInfo replaces every null with an empty string, so property
      /// reads trigger it only once; explicit calls from MusicInfo and the loaders run it again.
      /// </summary>
      private string name = null;
      private string title = null;
      private string artist = null;
      private string album = null;
      /// <summary>
      /// Zero or negative means unknown; the Duration getter then estimates a value from FileSize
      /// on each read until a positive value is stored.
      /// </summary>
      private float duration = 0;
      private string genre = null;
      /// <summary>
      /// -1 marks an unparsed year; parseInfo stores 0 when no year is found, so the Year getter
      /// triggers parsing only once.
      /// </summary>
      private int year = -1;
      /// <summary>
      /// Returned by Format when FilePath is empty or has none of the recognised extensions.
      /// </summary>
      private AudioFormat format = AudioFormat.MP3;
      private long fileSize = 0;
      /// <summary>
      /// Null until loadTag succeeds. parseInfo reads this field directly rather than the Tag
      /// property, so parsing never starts a tag load.
      /// </summary>
      private Tag tag;
      /// <summary>
      /// Set by the Tag getter before loadTag runs and cleared at its end, so a read of Tag during
      /// loading does not start a second load.
      /// </summary>
      private bool loadingTag;
      private string spotifyUrl;
      private string lyricsUrl;
      /// <summary>
      /// Same guard for readFileSize; the FileSize getter sets it before the read starts.
      /// </summary>
      private bool loadingFileSize;
      /// <summary>
      /// 0 means not computed; Bitrate derives a value then. The Duration estimate uses this field
      /// only when it is non-zero.
      /// </summary>
      private int bitrate;

      /// <summary>
      /// Caches for the first cover picture; once created, they are returned on every later read.
      /// </summary>
      private Texture cachedTexture;
      private Sprite cachedSprite;

      /// <summary>
      /// Separator used by parseInfo to split the file name into album, artist and title parts.
      /// </summary>
      private static readonly char[] splitChar = new[] {'-'};
      /// <summary>
      /// Matches every run of characters other than ASCII letters and digits; parseLyricsUrl
      /// deletes them to build URL path segments.
      /// </summary>
      private static readonly Regex lyricsRegex = new Regex("[^A-Za-z0-9]+");

      #endregion


      #region Properties

      /// <summary>True if the file size was fetched.</summary>
      /// <returns>True if the file size was fetched.</returns>
      public bool isFileSizeLoaded { get; set; } = false;

      /// <summary>True if the tag was loaded.</summary>
      /// <returns>True if the tag was loaded.</returns>
      public bool isTagLoaded { get; set; } = false;

      /// <summary>True if the record is local (e.g. 'C:/test.mp3').</summary>
      /// <returns>True if the record is local (e.g. 'C:/test.mp3').</returns>
      public bool isLocalFile => !string.IsNullOrEmpty(FilePath) && !FilePath.StartsWith("http", StringComparison.OrdinalIgnoreCase);

      /// <summary>Name of the audio record.</summary>
      /// <returns>Name of the audio record.</returns>
      public string Name
      {
         // The result is cached in name once found. For a clip it is the clip's name. For a local
         // file that exists, it comes from Path.GetFileName. Otherwise it is the text after the
         // last separator. With no clip and no path, it returns null and tries again on each read.
         get
         {
            if (name == null)
            {
               if (Clip == null)
               {
                  if (!string.IsNullOrEmpty(FilePath))
                  {
                     if (isLocalFile)
                     {
                        try
                        {
                           // Only files on disk use GetFileName; a local path that doesn't exist
                           // falls through to the manual split below.
                           if (File.Exists(FilePath))
                              name = Path.GetFileName(FilePath);
                        }
                        catch (Exception ex)
                        {
                           Debug.LogWarning("Could not read file name: " + ex);
                        }
                     }

                     if (name == null)
                     {
                        int index = FilePath.CTLastIndexOf("/", StringComparison.OrdinalIgnoreCase) > 0 ? FilePath.CTLastIndexOf("/", StringComparison.OrdinalIgnoreCase) + 1 : FilePath.CTLastIndexOf("\\", StringComparison.OrdinalIgnoreCase) + 1;
                        name = FilePath.Substring(index);
                     }
                  }
               }
               else
               {
                  name = Clip.name;
               }
            }

            return name;
         }

         set { name = value; }
      }

      /// <summary>Title info of the audio record.</summary>
      /// <returns>Title info of the audio record.</returns>
      public string Title
      {
         // The first read runs parseInfo, which fills title, artist, album, genre and year
         // together, so reading any one of them makes the others ready.
         get
         {
            if (title == null)
               parseInfo();

            return title;
         }

         set { title = value; }
      }

      /// <summary>Artist info of the audio record.</summary>
      /// <returns>Artist info of the audio record.</returns>
      public string Artist
      {
         get
         {
            if (artist == null)
               parseInfo();

            return artist;
         }

         set { artist = value; }
      }

      /// <summary>Album info of the audio record.</summary>
      /// <returns>Album info of the audio record.</returns>
      public string Album
      {
         get
         {
            if (album == null)
               parseInfo();

            return album;
         }

         set { album = value; }
      }

      /// <summary>Duration of the audio record in seconds.</summary>
      /// <returns>Duration of the audio record in seconds.</returns>
      public float Duration
      {
         // In the editor, or without a clip, a positive stored value is returned as is; otherwise
         // an estimate is derived from FileSize, which may itself start a size read. With a clip
         // at runtime, the clip length always replaces the stored value.
         get
         {
            if (BaseHelper.isEditorMode || Clip == null)
            {
               if (duration <= 0f)
               {
                  if (Format == AudioFormat.MP3 || Format == AudioFormat.OGG)
                  {
                     // Bytes per second equal kbit/s × 125. Example: 4,000,000 bytes at a stored
                     // bitrate of 128 gives 4,000,000 / 16,000 = 250 s. With no stored bitrate,
                     // 16000 bytes/s is assumed. The field is read rather than the Bitrate
                     // property, which itself reads Duration.
                     duration = FileSize / (bitrate == 0 ? 16000f : bitrate * 125f);
                  }
                  else if (Format == AudioFormat.WAV || Format == AudioFormat.AIFF)
                  {
                     // Example: a 17,640,000-byte file gives 100 s. 176400 equals the WAV fallback
                     // in Bitrate with default values: 2 channels × 44100 × 2 = 176400.
                     duration = FileSize / 176400f;
                  }
                  else
                  {
                     duration = FileSize / 3000f; //3Kb/s
                  }
               }
            }
            else
            {
               // Overwrites any value from the setter or from a tag.
               duration = Clip.length;
            }

            return duration;
         }

         // A negative value, such as a playlist's -1 for an unknown length, leaves the estimate.
         set { duration = Mathf.Max(0f, value); }
      }

      /// <summary>Genre info of the audio record.</summary>
      /// <returns>Genre info of the audio record.</returns>
      public string Genre
      {
         get
         {
            if (genre == null)
               parseInfo();

            return genre;
         }

         set { genre = value; }
      }

      /// <summary>Year info of the audio record.</summary>
      /// <returns>Year info of the audio record.</returns>
      public int Year
      {
         get
         {
            if (year == -1)
               parseInfo();

            return year;
         }

         set { year = value; }
      }

      /// <summary>URL of the music file.</summary>
      /// <returns>URL of the music file (read-only).</returns>
      public string Url
      {
         get
         {
            // An empty path gives an empty string instead of being passed to the URL helper.
            if (string.IsNullOrEmpty(FilePath))
            {
               return string.Empty;
            }

            return NetworkHelper.ValidURLFromFilePath(FilePath);
         }
      }

      /// <summary>File size in Byte.</summary>
      /// <returns>File size in Byte.</returns>
      public long FileSize
      {
         set { fileSize = value; }
         get
         {
            // The first read starts readFileSize, and loadingFileSize blocks a second start during
            // the read. On web and WSA platforms the read runs as a coroutine, so this getter
            // returns 0 until the response arrives.
            if (!isFileSizeLoaded && !loadingFileSize)
            {
               loadingFileSize = true;

               readFileSize();
            }

            return fileSize;
         }
      }

      /// <summary>Is the tag present?</summary>
      /// <returns>True if the tag is present.</returns>
      public bool HasTag => hasID3Tag || hasXiphComment || hasAiffTag;

      /// <summary>Returns the tag instance.</summary>
      /// <returns>Tag instance.</returns>
      public Tag Tag
      {
         get
         {
            // A load happens once, only for local files whose extension maps to a tag format, and
            // never while another load runs. Remote records get null.
            if (!isTagLoaded && HasTag && isLocalFile && !loadingTag)
            {
               loadingTag = true;

               loadTag();
            }

            return tag;
         }
      }

      /// <summary>Returns the cover art as texture.</summary>
      /// <returns>Cover art of the track as texture.</returns>
      public Texture CoverAsTexture
      {
         get
         {
            // Reading Tag here may start a synchronous tag load. A null Tag makes the lifted
            // length comparison false. Only the first embedded picture is used, and a null result
            // is retried on the next read.
            if (cachedTexture == null)
            {
               if (Tag?.Pictures.Length > 0 && Tag.Pictures[0].Data.Data != null)
               {
                  cachedTexture = Tag.Pictures[0].Data.Data.CTToTexture();
               }
            }

            return cachedTexture;
         }
      }

      /// <summary>Returns the cover art as Sprite.</summary>
      /// <returns>Cover art of the track as Sprite.</returns>
      public Sprite CoverAsSprite
      {
         get
         {
            if (cachedSprite == null)
            {
               // Works like CoverAsTexture but caches separately, building its own object from the
               // same picture bytes.
               if (Tag?.Pictures.Length > 0 && Tag.Pictures[0].Data.Data != null)
               {
                  cachedSprite = Tag.Pictures[0].Data.Data.CTToSprite();
               }
            }

            return cachedSprite;
         }
      }

      /// <summary>Audio format of the track.</summary>
      /// <returns>Audio format of the track.</returns>
      public AudioFormat Format
      {
         // The format is recomputed from the extension on every read, so a value given to the
         // setter lasts only while FilePath is empty or has none of these extensions. Matching
         // ignores case, and ".aif" and ".aiff" both map to AIFF.
         get
         {
            if (!string.IsNullOrEmpty(FilePath))
            {
               if (FilePath.CTEndsWith(".mp3", StringComparison.OrdinalIgnoreCase))
               {
                  format = AudioFormat.MP3;
               }
               else if (FilePath.CTEndsWith(".ogg", StringComparison.OrdinalIgnoreCase))
               {
                  format = AudioFormat.OGG;
               }
               else if (FilePath.CTEndsWith(".xm", StringComparison.OrdinalIgnoreCase))
               {
                  format = AudioFormat.XM;
               }
               else if (FilePath.CTEndsWith(".it", StringComparison.OrdinalIgnoreCase))
               {
                  format = AudioFormat.IT;
               }
               else if (FilePath.CTEndsWith(".mod", StringComparison.OrdinalIgnoreCase))
               {
                  format = AudioFormat.MOD;
               }
               else if (FilePath.CTEndsWith(".s3m", StringComparison.OrdinalIgnoreCase))
               {
                  format = AudioFormat.S3M;
               }
               else if (FilePath.CTEndsWith(".wav", StringComparison.OrdinalIgnoreCase))
               {
                  format = AudioFormat.WAV;
               }
               else if (FilePath.CTEndsWith(".aif", StringComparison.OrdinalIgnoreCase) || FilePath.CTEndsWith(".aiff", StringComparison.OrdinalIgnoreCase))
               {
                  format = AudioFormat.AIFF;
               }
            }
            else if (Clip == null)
            {
               // With neither a path nor a clip, the stored format is returned after this warning.
               Debug.LogWarning("'FilePath' is null or empty! Could not determine audio format!");
            }

            return format;
         }
         set { format = value; }
      }

      /// <summary>Spotify URL of the track.</summary>
      /// <returns>Spotify URL of the track (read-only).</returns>
      public string SpotifyUrl
      {
         get
         {
            // parseSpotifyUrl leaves this null when artist and title are both empty, so that case
            // is recomputed on every read.
            if (spotifyUrl == null)
               parseSpotifyUrl();

            return spotifyUrl;
         }
      }

      /// <summary>Lyrics URL of the track.</summary>
      /// <returns>Lyrics URL of the track (read-only).</returns>
      public string LyricsUrl
      {
         get
         {
            // Computed once, on first read; parseLyricsUrl always assigns a string.
            if (lyricsUrl == null)
               parseLyricsUrl();

            return lyricsUrl;
         }
      }

      /// <summary>Short description of the track. E.g. "Chopin - Nocturnes No. 20 in C♯ Minor, Op. Posth" (read-only).</summary>
      /// <returns>Short description of the track (read-only).</returns>
      public string TrackInfo => Title + " - " + Artist;

      /// <summary>Bit rate [kbit/s] of the track.</summary>
      /// <returns>Bit rate [kbit/s] of the track.</returns>
      public int Bitrate
      {
         get
         {
            // A value is derived only when none is stored and the duration is positive. Bytes per
            // second divided by 125 gives kbit/s, and odd results are rounded up to even. Example:
            // 4,000,000 bytes over 250 s gives 16000 / 125 = 128. For an MP3 whose duration was
            // estimated at 16000 bytes/s, this gives 128 again: 127 from float rounding would
            // become 128.
            if (bitrate == 0 && Duration > 0f)
            {
               bitrate = (int)(FileSize / Duration) / 125;

               if (bitrate % 2 != 0)
                  bitrate++;

               switch (Format)
               {
                  // MP3: a result of 0 or 1 becomes 128, then the value is clamped to 32–320, so
                  // an estimate of 400 becomes 320.
                  case AudioFormat.MP3:
                     if (bitrate <= 1)
                        bitrate = 128;
                     bitrate = Mathf.Clamp(bitrate, 32, 320);
                     break;
                  // OGG: the same 128 fallback, clamped to 45–500.
                  case AudioFormat.OGG:
                     if (bitrate <= 1)
                        bitrate = 128;
                     bitrate = Mathf.Clamp(bitrate, 45, 500);
                     break;
                  // WAV: with no usable rate, the rate is channels × sample rate × 2 bytes;
                  // defaults give 2 × 44100 × 2 / 125 = 1411 kbit/s by integer division. WAV and
                  // the other formats are not clamped.
                  case AudioFormat.WAV:
                     if (bitrate <= 1)
                        bitrate = Channels * SampleRate * 2 / 125;
                     break;
               }
            }

            return bitrate;
         }
         set { bitrate = value; }
      }

      #endregion


      #region Constructor

      /// <summary>Constructor for a Record.</summary>
      public Record()
      {
         // Both flags start false, so the first reads of FileSize and Tag perform their loads.
         isFileSizeLoaded = false;
         isTagLoaded = false;
      }

      /// <summary>Constructor for a Record.</summary>
      /// <param name="filePath">Path of the record.</param>
      /// <param name="loadTag">Load the tag (always using this for long tracks recommended, sync), use the Record.Tag-property otherwise (default: false, optional).</param>
      /// <param name="readFileSize">Read the file size (optional, default: false).</param>
      public Record(string filePath, bool loadTag = false, bool readFileSize = false) : this()
      {
         // FilePath is set first because HasTag, Tag and FileSize all derive from it.
         FilePath = filePath;

         // Reading the properties forces the lazy loads now, synchronously, instead of on first
         // use; the locals only feed the debug log.
         if (loadTag && HasTag)
         {
            Tag tag = Tag;
            if (BaseConstants.DEV_DEBUG)
               Debug.Log(DateTime.Now + " - Record with Tag loaded: " + tag);
         }

         if (readFileSize)
         {
            long length = FileSize;
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("Record with FileSize loaded: " + length);
         }
      }

      /// <summary>Constructor for a Record from a M3UEntry.</summary>
      /// <param name="entry">M3UEntry.</param>
      /// <param name="loadTag">Load the tag (always using this for long tracks recommended, sync), use the Record.Tag-property otherwise.</param>
      /// <param name="readFileSize">Read the file size.</param>
      public Record(M3UEntry entry, bool loadTag, bool readFileSize) : this(entry.FilePath, loadTag, readFileSize)
      {
         // A -1 length from a playlist is stored as 0, which leaves the estimate.
         Duration = entry.Length;
         // This runs after the chained constructor, so the parseInfo calls made by its tag or size
         // load cannot reset the playlist title. A later lazy load through Tag or FileSize reruns
         // parseInfo and replaces it.
         title = entry.Title;
      }

      /// <summary>Constructor for a Record from a PLSEntry.</summary>
      /// <param name="entry">PLSEntry.</param>
      /// <param name="loadTag">Load the tag (always using this for long tracks recommended, sync), use the Record.Tag-property otherwise.</param>
      /// <param name="readFileSize">Read the file size.</param>
      public Record(PLSEntry entry, bool loadTag, bool readFileSize) : this(entry.FilePath, loadTag, readFileSize)
      {
         // As with M3U entries, a negative length becomes 0 and the title is written after
         // loading, so it survives.
         Duration = entry.Length;
         title = entry.Title;
      }

      /// <summary>Constructor for a Record.</summary>
      /// <param name="clip">AudioClip of the track.</param>
      public Record(AudioClip clip) : this()
      {
         // With a clip, Name and Duration come from the clip, and readFileSize skips the record.
         Clip = clip;
      }

      #endregion


      #region Public methods

      /// <summary>Returns info about the audio record as text.</summary>
      /// <param name="forceTag">Force using the Tag-properties to build the string (default: true, optional).</param>
      /// <param name="withLabel">Include labels (default: true, optional).</param>
      /// <param name="maxLength">Max. length for the text fields (default: 0 (no limit), optional).</param>
      /// <param name="shortInfo">Use the short information set (default: false).</param>
      /// <returns>Info about the audio record as text.</returns>
      public string MusicInfo(bool forceTag = true, bool withLabel = true, int maxLength = 0, bool shortInfo = false)
      {
         // Returns empty text when there is nothing to describe: no clip, and either no path or a
         // local path not on disk. Remote paths are not checked.
         if ((!string.IsNullOrEmpty(FilePath) && (!isLocalFile || File.Exists(FilePath))) || Clip != null)
         {
            // Reruns parseInfo so a tag loaded since the last parse replaces the file-name
            // guesses.
            parseInfo();

            StringBuilder sb = new StringBuilder();

            if (withLabel)
               sb.Append("Title:\t\t");
            sb.AppendLine(limitLength(Title, maxLength));

            if (withLabel)
               sb.Append("Artist:\t\t");
            // Reading Tag can start a tag load here. The joined performer list is preferred over
            // the single first performer that parseInfo stores.
            if (forceTag && Tag != null)
               sb.AppendLine(limitLength(string.IsNullOrEmpty(tag.JoinedPerformers) ? Artist : tag.JoinedPerformers, maxLength));
            else
               sb.AppendLine(limitLength(Artist, maxLength));

            if (!string.IsNullOrEmpty(Album))
            {
               if (withLabel)
                  sb.Append("Album:\t\t");
               sb.AppendLine(limitLength(Album, maxLength));
            }

            if (!shortInfo && Rating > 0f)
            {
               if (withLabel)
                  sb.Append("Rating:\t\t");
               sb.AppendLine(Rating.ToString("N1"));
            }

            if (HasTag)
            {
               if (!string.IsNullOrEmpty(Genre))
               {
                  if (withLabel)
                     sb.Append("Genre:\t\t");
                  sb.AppendLine(limitLength(Genre, maxLength));
               }

               // The field is tested instead of Year, so the line is hidden when parsing found no
               // year (0); parseInfo above has already replaced -1.
               if (year > 0)
               {
                  if (withLabel)
                     sb.Append("Year:\t\t");
                  sb.Append(Year);
                  sb.AppendLine();
               }

               if (forceTag && Tag != null && !shortInfo)
               {
                  if (withLabel)
                     sb.Append("Track:\t\t");
                  sb.Append(tag.Track);
                  // Example: track 3 of 12 prints "3/12"; a count of 0 prints just "3".
                  if (tag.TrackCount > 0)
                  {
                     sb.Append("/");
                     sb.Append(tag.TrackCount);
                  }

                  sb.AppendLine();
               }
            }

            if (withLabel)
               sb.Append("Duration:\t");
            sb.AppendLine(Duration > 0f ? Duration.FormatSecondsToHourMinSec() : "n/a");

            // Size, bitrate and format describe a file, so clip records leave them out. Reading
            // FileSize here can block on a network HEAD request on platforms other than web and
            // WSA.
            if (Clip == null)
            {
               if (withLabel)
                  sb.Append("Size:\t\t");
               sb.AppendLine(FileSize.FormatBytesToHRF());

               if (withLabel)
                  sb.Append("Bitrate:\t\t");
               sb.Append(Bitrate);
               sb.Append(" kbit/s");
               sb.AppendLine();

               if (withLabel)
                  sb.Append("Format:\t\t");
               sb.Append(Format);
               sb.AppendLine();
            }

            if (!shortInfo)
            {
               if (withLabel)
                  sb.Append("File:\t\t");
               sb.AppendLine(limitLength(Name, maxLength));
            }

            return sb.ToString();
         }

         return string.Empty;
      }

      /// <summary>Returns labels of MusicInfo-values.</summary>
      /// <param name="forceTag">Force using the Tag-properties to build the string (default: true, optional).</param>
      /// <param name="shortInfo">Use the short information set (default: false).</param>
      /// <returns>Labels of MusicInfo-values.</returns>
      public string MusicInfoLabels(bool forceTag = true, bool shortInfo = false)
      {
         // Uses the same tests in the same order as MusicInfo, so each label lines up with a value
         // line of MusicInfo called with withLabel false. Any change to one method's conditions
         // must be made in the other too.
         if ((!string.IsNullOrEmpty(FilePath) && (!isLocalFile || File.Exists(FilePath))) || Clip != null)
         {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("Title:");
            sb.AppendLine("Artist:");

            if (!string.IsNullOrEmpty(Album))
               sb.AppendLine("Album:");

            if (!shortInfo && Rating > 0f)
               sb.AppendLine("Rating:");

            if (HasTag)
            {
               if (!string.IsNullOrEmpty(Genre))
                  sb.AppendLine("Genre:");

               if (year > 0)
                  sb.AppendLine("Year:");

               if (!shortInfo & forceTag && Tag != null)
                  sb.AppendLine("Track:");
            }

            sb.AppendLine("Duration:");

            if (Clip == null)
            {
               sb.AppendLine("Size:");
               sb.AppendLine("Bitrate:");
               sb.AppendLine("Format:");
            }

            if (!shortInfo)
               sb.AppendLine("File:");

            return sb.ToString();
         }

         return string.Empty;
      }

      /// <summary>Return the important information of the record as a compact string.</summary>
      /// <returns>Information of the record as a compact string (read-only).</returns>
      public string ToShortString()
      {
         // Property reads can run parseInfo, and Duration can start a size read. The Tag entry
         // appears only when a tag is already loaded, because the field is tested.
         StringBuilder result = new StringBuilder();

         result.Append("Title='");
         result.Append(Title);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("Artist='");
         result.Append(Artist);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("Album='");
         result.Append(Album);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("Genre='");
         result.Append(Genre);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("Rating='");
         result.Append(Rating.ToString("N1"));
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("Year='");
         result.Append(Year);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("Duration='");
         result.Append(Duration);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         if (fileSize > 0)
         {
            result.Append("FileSize='");
            result.Append(FileSize);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);
         }

         result.Append("HasTag='");
         result.Append(HasTag);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         if (tag != null)
         {
            result.Append("Tag='");
            result.Append(Tag);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);
         }

         result.Append("Format='");
         result.Append(Format);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("FilePath='");
         result.Append(FilePath);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("Clip='");
         result.Append(Clip != null);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("Name='");
         result.Append(Name);

         return result.ToString();
      }

      #endregion


      #region Private methods

      /// <summary>Parses the file name and sets the Title/Artist.</summary>
      private void parseInfo()
      {
         // Every field is reset first, so values from an earlier parse or from the setters do not
         // survive, and the getters' null and -1 checks stop triggering.
         title = string.Empty;
         artist = string.Empty;
         album = string.Empty;
         genre = string.Empty;
         year = 0;

         if (!string.IsNullOrEmpty(Name))
         {
            // Example: "Album-01-Artist-Song_Title.mp3" splits into four parts, giving album
            // "Album", artist "Artist" and title "Song Title". The second part and any middle
            // parts beyond four are ignored.
            string[] words = Name.Split(splitChar);
            if (words.Length > 3)
            {
               album = (words[0].Replace('_', ' ')).Trim().CTToTitleCase();
               artist = (words[2].Replace('_', ' ')).Trim().CTToTitleCase();

               // The title ends at the first '.' after position 0, which drops the extension; a
               // part with no dot, or starting with one, is kept whole.
               int posr = words[words.Length - 1].IndexOf('.') > 0 ? words[words.Length - 1].IndexOf('.') : words[words.Length - 1].Length;
               title = (words[words.Length - 1].Substring(0, posr).Replace('_', ' ')).Trim().CTToTitleCase();
            }
            else
            {
               switch (words.Length)
               {
                  // Example: "01-Artist-Song.mp3" skips the first part, giving artist "Artist" and
                  // title "Song".
                  case 3:
                     artist = (words[1].Replace('_', ' ')).Trim().CTToTitleCase();

                     int posr = words[words.Length - 1].IndexOf('.') > 0 ? words[words.Length - 1].IndexOf('.') : words[words.Length - 1].Length;
                     title = (words[words.Length - 1].Substring(0, posr).Replace('_', ' ')).Trim().CTToTitleCase();
                     break;
                  // Example: "Artist-Song.mp3" gives artist "Artist" and title "Song".
                  case 2:
                     artist = (words[0].Replace('_', ' ')).Trim().CTToTitleCase();

                     int pos = words[1].IndexOf('.') > 0 ? words[1].IndexOf('.') : words[1].Length;
                     title = words[1].Substring(0, pos).Replace('_', ' ').Trim().CTToTitleCase();
                     break;
                  // Example: "Song.mp3" sets only the title; the artist stays empty.
                  case 1:
                     int posmr = words[0].IndexOf('.') > 0 ? words[0].IndexOf('.') : words[0].Length;
                     title = words[0].Substring(0, posmr).Replace('_', ' ').Trim().CTToTitleCase();
                     break;
                  default:
                     Debug.LogError("Could not split: " + Name);
                     break;
               }
            }
         }

         // Tag values replace the name guesses only for file records whose tag is already loaded.
         // Title and artist are replaced only when the tag has them, but album, genre and year
         // always take the tag's values, even empty ones.
         if (Clip == null && HasTag && tag != null)
         {
            if (!string.IsNullOrEmpty(tag.Title))
               title = tag.Title;

            if (!string.IsNullOrEmpty(tag.FirstPerformer))
               artist = tag.FirstPerformer;

            album = string.IsNullOrEmpty(tag.Album) ? string.Empty : tag.Album;
            genre = string.IsNullOrEmpty(tag.FirstGenre) ? string.Empty : tag.FirstGenre;
            year = (int)tag.Year;
         }
      }

      /// <summary>
      /// Spaces become '+'. Example: artist "Some Artist" and title "My Song" give the terms
      /// "Some+Artist+My+Song" after the search prefix. When only one is present, no '+' joins
      /// them.
      /// </summary>
      private void parseSpotifyUrl()
      {
         string artistPar = Artist?.Replace(' ', '+');
         string titlePar = Title?.Replace(' ', '+');

         if (string.IsNullOrEmpty(artistPar) && string.IsNullOrEmpty(titlePar))
         {
            spotifyUrl = null;
         }
         else if (string.IsNullOrEmpty(artistPar) || string.IsNullOrEmpty(titlePar))
         {
            spotifyUrl = "spotify:search:" + artistPar + titlePar;
         }
         else
         {
            spotifyUrl = "spotify:search:" + artistPar + "+" + titlePar;
         }
      }

      /// <summary>
      /// Artist and title are lowercased and stripped to letters and digits, then a leading "the"
      /// is removed from the artist. Example: "The Some Band" and "My Song!" become the path
      /// segments "someband" and "mysong".
      /// </summary>
      private void parseLyricsUrl()
      {
         string artistPar = lyricsRegex.Replace(Artist.ToLower(), string.Empty);
         string titlePar = lyricsRegex.Replace(Title.ToLower(), string.Empty);
         
         if (artistPar.CTStartsWith("the", StringComparison.OrdinalIgnoreCase))
            artistPar = artistPar.Substring(3);
         
         lyricsUrl = "https://azlyrics.com/lyrics/" + artistPar + "/" + titlePar + ".html";
      }

      /// <summary>
      /// Tag support is decided only by the extension-based Format, not by reading the file; these
      /// three properties drive HasTag and choose the branch in loadTag.
      /// </summary>
      private bool hasID3Tag => Format == AudioFormat.MP3;

      private bool hasXiphComment => Format == AudioFormat.OGG;

      private bool hasAiffTag => Format == AudioFormat.AIFF;

      /// <summary>
      /// Local files use FileInfo. Web and WSA platforms start the readSize coroutine and return at
      /// once. Other platforms send a blocking HEAD request. A missing or unparsable Content-Length
      /// sets the size to 0, because TryParse writes 0 to its out value on failure.
      /// </summary>
      private void readFileSize()
      {
         if (Clip == null && !string.IsNullOrEmpty(Url))
         {
            try
            {
               if (isLocalFile)
               {
                  FileInfo info = new FileInfo(FilePath);
                  fileSize = info.Length;
               }
               else if (BaseHelper.isWebPlatform || BaseHelper.isWSABasedPlatform)
               {
                  CTHelper.Instance.StartCoroutine(readSize());
               }
               else
               {
                  System.Net.WebRequest req = System.Net.WebRequest.Create(Url);
                  req.Method = "HEAD";

                  using (System.Net.WebResponse resp = req.GetResponse())
                  {
                     if (!long.TryParse(resp.Headers.Get("Content-Length"), out fileSize))
                     {
                        Debug.LogWarning("Could not read file size!");
                     }
                  }
               }
            }
            catch (Exception ex)
            {
               Debug.LogWarning("Could not read file size: " + ex);
            }

            // Both flags are set even when the read failed or is still running as a coroutine, so
            // FileSize does not start another read.
            parseInfo();

            loadingFileSize = false;
            isFileSizeLoaded = true;
         }
      }

      private IEnumerator readSize()
      {
         // Runs as a coroutine on CTHelper and writes fileSize when the response arrives, possibly
         // long after FileSize has returned. A connection or protocol error leaves the size
         // unchanged.
         using (UnityWebRequest www = UnityWebRequest.Head(Url))
         {
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
            {
               Debug.Log($"Error while getting file size: {www.error}");
            }
            else
            {
               if (!long.TryParse(www.GetResponseHeader("Content-Length"), out fileSize))
               {
                  Debug.LogWarning("Could not read file size!");
               }
            }
         }
      }

      /// <summary>
      /// The TagLib reader is chosen by format, and each branch copies the tag plus duration,
      /// channels and sample rate from the file. Failures are logged and leave the tag null, but
      /// the loaded flag is still set, so Tag does not retry.
      /// </summary>
      private void loadTag()
      {
         if (hasID3Tag)
         {
            try
            {
               using (TagLib.Mpeg.AudioFile aFile = new TagLib.Mpeg.AudioFile(FilePath))
               {
                  tag = aFile.GetTag(TagTypes.Id3v2);
                  // This goes through the Duration setter, so a zero length from the file leaves
                  // the getter's estimate in effect.
                  Duration = (float)aFile.Properties.Duration.TotalSeconds;
                  Channels = aFile.Properties.AudioChannels;
                  SampleRate = aFile.Properties.AudioSampleRate;
               }
            }
            catch (Exception)
            {
               //ID3v2 not found try ID3v1
               try
               {
                  // After any exception from the first attempt, the file is opened again for the
                  // ID3v1 attempt.
                  using (TagLib.Mpeg.AudioFile aFile = new TagLib.Mpeg.AudioFile(FilePath))
                  {
                     tag = aFile?.GetTag(TagTypes.Id3v1);
                     Duration = (float)aFile.Properties.Duration.TotalSeconds;
                     Channels = aFile.Properties.AudioChannels;
                     SampleRate = aFile.Properties.AudioSampleRate;
                  }
               }
               catch (Exception ex)
               {
                  Debug.LogWarning("Could not read ID3v1: " + FilePath + Environment.NewLine + ex);
               }
            }
         }
         else if (hasXiphComment)
         {
            try
            {
               using (TagLib.Ogg.File oFile = new TagLib.Ogg.File(FilePath))
               {
                  tag = oFile.GetTag(TagTypes.Xiph);
                  Duration = (float)oFile.Properties.Duration.TotalSeconds;
                  Channels = oFile.Properties.AudioChannels;
                  SampleRate = oFile.Properties.AudioSampleRate;
               }
            }
            catch (Exception ex)
            {
               Debug.LogWarning("Could not read XiphComment: " + FilePath + Environment.NewLine + ex);
            }
         }
         else if (hasAiffTag)
         {
            try
            {
               using (TagLib.Aiff.File oFile = new TagLib.Aiff.File(FilePath))
               {
                  // For AIFF, the call asks for any tag type the file holds rather than one
                  // specific kind.
                  tag = oFile.GetTag(TagTypes.AllTags);
                  Duration = (float)oFile.Properties.Duration.TotalSeconds;
                  Channels = oFile.Properties.AudioChannels;
                  SampleRate = oFile.Properties.AudioSampleRate;
               }
            }
            catch (Exception ex)
            {
               Debug.LogWarning("Could not read Aiff: " + FilePath + Environment.NewLine + ex);
            }
         }

         // Reparses so the newly loaded tag replaces the file-name values.
         parseInfo();

         loadingTag = false;
         isTagLoaded = true;
      }

      /// <summary>
      /// Example: "Hello World" with maxLength 8 gives "Hello...", which is 5 characters plus 3
      /// dots; maxLength 2 gives "He". Null or empty text comes back unchanged.
      /// </summary>
      private static string limitLength(string text, int maxLength)
      {
         if (!string.IsNullOrEmpty(text) && maxLength > 0 && text.Length > maxLength)
         {
            // The result is maxLength characters long: maxLength - 3 characters plus "...".
            // maxLength of 0 or less means no limit.
            return maxLength > 3 ? text.Substring(0, maxLength - 3) + "..." : text.Substring(0, maxLength);
         }

         return text;
      }

      #endregion


      #region Overridden methods

      /// <summary>
      /// Two records are equal when they have the same path and the same clip under Unity's object
      /// equality. Metadata, rating and tag are ignored, and an instance of a different runtime
      /// type never counts as equal.
      /// </summary>
      public override bool Equals(object obj)
      {
         if (obj == null || GetType() != obj.GetType())
         {
            return false;
         }

         Record p = (Record)obj;
         return FilePath == p.FilePath && Clip == p.Clip;
      }

      public override int GetHashCode()
      {
         int hash = 0;

         // Only the path and the clip count, as in Equals, so records that Equals treats as equal
         // hash alike and the hash does not change when properties are read or the tag loads.
         if (FilePath != null)
            hash += FilePath.GetHashCode();

         if (Clip != null)
            hash += Clip.GetHashCode();

         return hash;
      }

      /// <summary>
      /// Title, Artist and SpotifyUrl reads may run parseInfo. The size and tag entries test the
      /// fields, so this method itself starts no size read or tag load.
      /// </summary>
      public override string ToString()
      {
         StringBuilder result = new StringBuilder();

         result.Append(GetType().Name);
         result.Append(BaseConstants.TEXT_TOSTRING_START);

         result.Append("FilePath='");
         result.Append(FilePath);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("Rating='");
         result.Append(Rating);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("Name='");
         result.Append(Name);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("Title='");
         result.Append(Title);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("Artist='");
         result.Append(Artist);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("Album='");
         result.Append(Album);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("Genre='");
         result.Append(Genre);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("Year='");
         result.Append(Year);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         if (fileSize > 0)
         {
            result.Append("FileSize='");
            result.Append(FileSize);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);
         }

         result.Append("HasTag='");
         result.Append(HasTag);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         if (tag != null)
         {
            result.Append("Tag='");
            result.Append(Tag);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);
         }

         result.Append("Format='");
         result.Append(Format);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("IconUrl='");
         result.Append(IconUrl);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER_END);

         result.Append("SpotifyUrl='");
         result.Append(SpotifyUrl);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER_END);

         result.Append(BaseConstants.TEXT_TOSTRING_END);

         return result.ToString();
      }

      #endregion
   }
}
