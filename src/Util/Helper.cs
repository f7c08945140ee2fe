/*
 * Writes lists of Record objects to M3U, PLS and XSPF playlist files, and checks or snaps bitrates
 * against fixed tables. Each export builds the whole text in a StringBuilder and then writes the
 * file in one call. A null or empty path or null records only logs a warning, and a failed write
 * is logged instead of thrown, so callers get no result either way. Bitrate checks accept only
 * exact table entries, while NearestBitrate moves any integer to the closest entry in the table.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;
using System.Collections.Generic;
using Crosstales.Common.Util;
using Crosstales.DJ.Model;
using Crosstales.DJ.Model.Enum;

namespace Crosstales.DJ.Util
{
   /// <summary>Helper class.</summary>
   public abstract class Helper : BaseHelper
   {
      #region Variables

      /// <summary>
      /// Ascending MP3 bitrates in kbps, shared by the nearest-value and validity checks.
      /// </summary>
      private static readonly int[] mp3Bitrates = new int[]
      {32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320};

      /// <summary>
      /// Ogg bitrates, in ascending order; this table includes 45 and 500 but not 40.
      /// </summary>
      private static readonly int[] oggBitrates = new int[]
      {32, 45, 48, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 500};

      #endregion


      #region Properties

      /// <summary>Checks if the current platform is supported.</summary>
      /// <returns>True if the current platform is supported.</returns>
      public static bool isSupportedPlatform => true;
      
      #endregion


      #region Public methods

      #region Static methods

      /// <summary>Saves the records as a M3U-playlist.</summary>
      /// <param name="filePath">Absolute or relative file path.</param>
      /// <param name="records">Records for the export.</param>
      public static void SaveAsM3U(string filePath, IEnumerable<Record> records)
      {
         // Both checks must pass before anything is built; otherwise only a warning is logged and
         // no file is touched.
         if (!string.IsNullOrEmpty(filePath))
         {
            if (records != null)
            {
               StringBuilder sb = new StringBuilder();
               // After this header, each record adds two lines. For example, Duration 183.7 with
               // Title "A" gives "#EXTINF:183,A", because the int cast drops the fraction,
               // followed by the record's FilePath.
               sb.AppendLine(Constants.M3U_EXT_ID);

               foreach (Record record in records)
               {
                  sb.Append(Constants.M3U_EXT_INF_ID);
                  sb.Append(":");
                  sb.Append((int)record.Duration);
                  sb.Append(",");
                  sb.Append(record.Title);
                  sb.AppendLine();
                  sb.AppendLine(record.FilePath);
               }

               try
               {
                  // Replaces any existing file; an exception is only logged.
                  File.WriteAllText(filePath, sb.ToString());
               }
               catch (Exception ex)
               {
                  Debug.LogError("Could not save file: " + filePath + System.Environment.NewLine + ex);
               }
            }
            else
            {
               Debug.LogWarning("The given 'records' are null!");
            }
         }
         else
         {
            Debug.LogWarning("The given 'filePath' is null or empty!");
         }
      }

      /// <summary>Saves the records as a PLS-playlist.</summary>
      /// <param name="filePath">Absolute or relative file path.</param>
      /// <param name="records">Records for the export.</param>
      public static void SaveAsPLS(string filePath, List<Record> records)
      {
         if (!string.IsNullOrEmpty(filePath))
         {
            if (records != null)
            {
               StringBuilder sb = new StringBuilder();
               sb.AppendLine("[playlist]");

               // PLS entries are numbered from 1, so the first record writes File1, Title1 and
               // Length1.
               int cnt = 1;

               foreach (Record record in records)
               {
                  sb.Append("File");
                  sb.Append(cnt);
                  sb.Append("=");
                  sb.Append(record.FilePath);
                  sb.AppendLine();

                  sb.Append("Title");
                  sb.Append(cnt);
                  sb.Append("=");
                  sb.Append(record.Title);
                  sb.AppendLine();

                  sb.Append("Length");
                  sb.Append(cnt);
                  sb.Append("=");
                  sb.Append((int)record.Duration);
                  sb.AppendLine();

                  cnt++;
               }

               sb.Append("NumberOfEntries=");
               // Takes the count from the list, which is why this method needs a List rather than
               // an IEnumerable; it matches the number of entries written above.
               sb.Append(records.Count);
               sb.AppendLine();

               // A blank line ends the file after the version entry.
               sb.AppendLine("Version=2");
               sb.AppendLine();

               try
               {
                  File.WriteAllText(filePath, sb.ToString());
               }
               catch (Exception ex)
               {
                  Debug.LogError("Could not save file: " + filePath + System.Environment.NewLine + ex);
               }
            }
            else
            {
               Debug.LogWarning("The given 'records' are null!");
            }
         }
         else
         {
            Debug.LogWarning("The given 'filePath' is null or empty!");
         }
      }

      /// <summary>Saves the records as a XSPF-playlist.</summary>
      /// <param name="filePath">Absolute or relative file path.</param>
      /// <param name="records">Records for the export.</param>
      public static void SaveAsXSPF(string filePath, IEnumerable<Record> records)
      {
         if (!string.IsNullOrEmpty(filePath))
         {
            if (records != null)
            {
               StringBuilder sb = new StringBuilder();
               sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" ?>");
               sb.AppendLine("<playlist version=\"1\" xmlns=\"http://xspf.org/ns/0/\" >");
               sb.Append("<creator>");
               sb.Append(Constants.ASSET_NAME);
               sb.AppendLine("</creator>");

               sb.Append("<info>");
               sb.Append("https://www.vendor.example");
               sb.AppendLine("</info>");
               sb.AppendLine("<trackList>");

               // Each track uses the record's Url rather than its FilePath, and every text value
               // passes through cleanForXSPF so that characters such as & or < do not break the
               // XML.
               foreach (Record record in records)
               {
                  sb.AppendLine("<track>");
                  sb.Append("<location>");
                  sb.Append(cleanForXSPF(record.Url));
                  sb.AppendLine("</location>");

                  sb.Append("<creator>");
                  sb.Append(cleanForXSPF(record.Artist));
                  sb.AppendLine("</creator>");

                  sb.Append("<album>");
                  sb.Append(cleanForXSPF(record.Album));
                  sb.AppendLine("</album>");

                  sb.Append("<title>");
                  sb.Append(cleanForXSPF(record.Title));
                  sb.AppendLine("</title>");

                  sb.Append("<duration>");
                  // XSPF durations are in milliseconds, so 2.5 seconds is written as 2500,
                  // truncated to an int.
                  sb.Append((int)(record.Duration * 1000f));
                  sb.AppendLine("</duration>");

                  sb.AppendLine("</track>");
               }

               sb.AppendLine("</trackList>");

               sb.AppendLine("</playlist>");

               try
               {
                  File.WriteAllText(filePath, sb.ToString());
               }
               catch (Exception ex)
               {
                  Debug.LogError("Could not save file: " + filePath + System.Environment.NewLine + ex);
               }
            }
            else
            {
               Debug.LogWarning("The given 'records' are null!");
            }
         }
         else
         {
            Debug.LogWarning("The given 'filePath' is null or empty!");
         }
      }

      /// <summary>
      /// Any value other than "ogg", compared with OrdinalIgnoreCase, gives MP3; this includes
      /// null, empty and "wav", so "OGG" gives OGG while "wav" silently becomes MP3.
      /// </summary>
      public static AudioFormat AudioFormatFromString(string format)
      {
         AudioFormat result = AudioFormat.MP3;

         if (!string.IsNullOrEmpty(format) && format.CTEquals("ogg", StringComparison.OrdinalIgnoreCase))
         {
            result = AudioFormat.OGG;
         }

         return result;
      }

      /// <summary>Checks if the format is valid.</summary>
      /// <param name="format">Format to check.</param>
      /// <returns>True if the format is valid.</returns>
      public static bool isValidFormat(AudioFormat format) => format == AudioFormat.MP3 || format == AudioFormat.OGG;

      /// <summary>Returns the nearest valid bitrate.</summary>
      /// <param name="bitrate">Bitrate to check.</param>
      /// <param name="format">Format to check.</param>
      /// <returns>A valid bitrate</returns>
      public static int NearestBitrate(int bitrate, AudioFormat format)
      {
         // Returned unchanged for any format other than MP3 or OGG.
         int result = 128;

         switch (format)
         {
            case AudioFormat.MP3:
               result = NearestMP3Bitrate(bitrate);
               break;
            case AudioFormat.OGG:
               result = NearestOGGBitrate(bitrate);
               break;
         }

         return result;
      }

      public static int NearestMP3Bitrate(int bitrate)
      {
         // Aggregate walks the whole table and keeps whichever value is closer. Because the
         // comparison is strict, a tie keeps the later, larger entry. For example, 44 is 4 away
         // from both 40 and 48, so the result is 48. Values outside the table clamp to its ends:
         // 1000 gives 320 and 0 gives 32.
         return mp3Bitrates.Aggregate((x, y) => Math.Abs(x - bitrate) < Math.Abs(y - bitrate) ? x : y);
      }

      public static int NearestOGGBitrate(int bitrate)
      {
         // Works the same way on the Ogg table. For example, 40 is 8 away from 32 and 5 away from
         // 45, so the result is 45.
         return oggBitrates.Aggregate((x, y) => Math.Abs(x - bitrate) < Math.Abs(y - bitrate) ? x : y);
      }

      /// <summary>Checks if the bitrate is valid.</summary>
      /// <param name="bitrate">Bitrate to check.</param>
      /// <param name="format">Format to check.</param>
      /// <returns>True if the bitrate is valid.</returns>
      public static bool isValidBitrate(int bitrate, AudioFormat format)
      {
         // Stays false for other formats. Only exact entries count, so 129 is rejected even though
         // NearestBitrate would turn it into 128.
         bool result = false;

         switch (format)
         {
            case AudioFormat.MP3:
               result = isValidMP3Bitrate(bitrate);
               break;
            case AudioFormat.OGG:
               result = isValidOGGBitrate(bitrate);
               break;
         }

         return result;
      }

      /// <summary>Checks if the bitrate is valid.</summary>
      /// <param name="bitrate">Bitrate to check.</param>
      /// <returns>True if the bitrate is valid.</returns>
      public static bool isValidMP3Bitrate(int bitrate) => mp3Bitrates.Contains(bitrate);

      /// <summary>Checks if the bitrate is valid.</summary>
      /// <param name="bitrate">Bitrate to check.</param>
      /// <returns>True if the bitrate is valid.</returns>
      public static bool isValidOGGBitrate(int bitrate) => oggBitrates.Contains(bitrate);

      #endregion
      #endregion


      #region Private methods      
      /// <summary>
      /// Drops "°" and escapes the XML characters, so "Rock &amp; Roll" becomes "Rock &amp;amp; Roll".
      /// A null input returns null, and StringBuilder.Append writes nothing for null.
      /// </summary>
      private static string cleanForXSPF(string input) => System.Security.SecurityElement.Escape(input?.Replace("°", string.Empty));

      #endregion
   }
}
