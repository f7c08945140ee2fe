/*
 * Holds search criteria for records: six text fields plus Format, numeric ranges for rating, year
 * and bitrate, and a result limit. The numeric bounds live in private serialized fields. Their
 * properties clamp every assignment to the same ranges the Inspector sliders use, while the text
 * fields and Limit are set directly. isFiltering reports whether any criterion differs from its
 * default. Equals, GetHashCode and the copy constructor each cover the same fourteen values, so a
 * new criterion must be added to all three.
 */
using System;
using System.Text;
using UnityEngine;

namespace Crosstales.DJ.Model
{
   /// <summary>Model for a record filter.</summary>
   [Serializable]
   public class RecordFilter
   {
      #region Variables

      /// <summary>
      /// An empty string means this attribute is not filtered, and isFiltering counts any non-empty
      /// text field as an active filter. The text fields may also be null, which Equals,
      /// GetHashCode and isFiltering accept.
      /// </summary>
      [Tooltip("Part of the record file path.")]
      public string FilePath = string.Empty;

      [Tooltip("Part of the record names.")]
      public string Name = string.Empty;

      [Tooltip("Part of the record title.")]
      public string Title = string.Empty;

      [Tooltip("Part of the record artist")]
      public string Artist = string.Empty;

      [Tooltip("Part of the record album.")]
      public string Album = string.Empty;

      [Tooltip("Part of the record genres.")]
      public string Genres = string.Empty;

      /// <summary>
      /// The private field holds the serialized value, and FormerlySerializedAs lets data stored
      /// under the name RatingMin still load into it. Range only limits the Inspector slider, so
      /// deserialized data is not clamped; the RatingMin setter applies the same 0 to 4.9 bounds in
      /// code.
      /// </summary>
      [Tooltip("Minimal rating (default: 0).")]
      [Range(0f, 4.9f)]
      [UnityEngine.Serialization.FormerlySerializedAs("RatingMin")]
      [SerializeField]
      private float ratingMin = 0f;

      /// <summary>
      /// At its default of 5 this bound does not count as filtering, because isFiltering only tests
      /// ratingMax &lt; 5.
      /// </summary>
      [Tooltip("Maximal rating (default: 5).")]
      [Range(0.1f, 5f)]
      [UnityEngine.Serialization.FormerlySerializedAs("RatingMax")]
      [SerializeField]
      private float ratingMax = 5f;

      /// <summary>
      /// The defaults 0 and 9999 are the inactive values for isFiltering: any yearMin above 0 or
      /// yearMax below 9999 counts as filtering.
      /// </summary>
      [Tooltip("Minimal year of the record (default: 0).")]
      [Range(0, 9998)]
      [UnityEngine.Serialization.FormerlySerializedAs("YearMin")]
      [SerializeField]
      private int yearMin = 0;

      [Tooltip("Maximal year of the record (default: 9999).")]
      [Range(1, 9999)]
      [UnityEngine.Serialization.FormerlySerializedAs("YearMax")]
      [SerializeField]
      private int yearMax = 9999;

      [Tooltip("Part of the record formats.")]
      public string Format = string.Empty;

      /// <summary>
      /// The defaults 32 and 500 match the outer slider limits and are the values isFiltering
      /// treats as inactive.
      /// </summary>
      [Tooltip("Minimal bitrate in kbit/s (default: 32).")]
      [Range(32, 499)]
      [UnityEngine.Serialization.FormerlySerializedAs("BitrateMin")]
      [SerializeField]
      private int bitrateMin = 32;

      [Tooltip("Maximal bitrate in kbit/s (default: 500).")]
      [Range(33, 500)]
      [UnityEngine.Serialization.FormerlySerializedAs("BitrateMax")]
      [SerializeField]
      private int bitrateMax = 500;

      /// <summary>
      /// Zero means unlimited. Any other value makes isFiltering true, and since this is a plain
      /// field, code can store values outside the slider's 0 to 500 range.
      /// </summary>
      [Tooltip("Limit number of results (default: 0 = unlimited).")]
      [Range(0, 500)]
      public int Limit = 0;

      #endregion


      #region Properties

      /// <summary>Minimal rating.</summary>
      public float RatingMin
      {
         get
         {
            return ratingMin;
         }

         set
         {
            // Out-of-range input is clamped, not rejected: RatingMin = 6 stores 4.9 and -1 stores
            // 0. The setter doesn't compare against ratingMax, so a minimum above the maximum is
            // kept.
            ratingMin = Mathf.Clamp(value, 0f, 4.9f);
         }
      }
      
      /// <summary>Maximal rating.</summary>
      public float RatingMax
      {
         get
         {
            return ratingMax;
         }

         set
         {
            ratingMax = Mathf.Clamp(value, 0.1f, 5f);
         }
      }
      
      /// <summary>Minimal year of the record.</summary>
      public int YearMin
      {
         get
         {
            return yearMin;
         }

         set
         {
            // YearMin = 12000 stores 9998 and YearMin = -5 stores 0.
            yearMin = Mathf.Clamp(value, 0, 9998);
         }
      }
      
      /// <summary>Maximum year of the record.</summary>
      public int YearMax
      {
         get
         {
            return yearMax;
         }

         set
         {
            yearMax = Mathf.Clamp(value, 1, 9999);
         }
      }
      
      /// <summary>Minimal bitrate in kbit/s.</summary>
      public int BitrateMin
      {
         get
         {
            return bitrateMin;
         }

         set
         {
            // BitrateMin = 16 stores 32 and BitrateMin = 800 stores 499.
            bitrateMin = Mathf.Clamp(value, 32, 499);
         }
      }
      
      /// <summary>Maximal bitrate in kbit/s.</summary>
      public int BitrateMax
      {
         get
         {
            return bitrateMax;
         }

         set
         {
            bitrateMax = Mathf.Clamp(value, 33, 500);
         }
      }
      /// <summary>Indicates if we have an active filter or not (read-only).</summary>
      public bool isFiltering
      {
         get
         {
            // Each test compares against the field initializer. A new RecordFilter() therefore
            // returns false, and setting only YearMax = 2000 makes it true.
            return !string.IsNullOrEmpty(FilePath) || !string.IsNullOrEmpty(Name) || !string.IsNullOrEmpty(Title) || !string.IsNullOrEmpty(Artist) ||
                   !string.IsNullOrEmpty(Album) || !string.IsNullOrEmpty(Genres) || ratingMin > 0 || ratingMax < 5 || yearMin > 0 || yearMax < 9999 || Limit != 0 ||
                   bitrateMin > 32 || bitrateMax < 500 || !string.IsNullOrEmpty(Format);
         }
      }

      #endregion


      #region Constructors

      /// <summary>Default-constructor.</summary>
      public RecordFilter()
      {
      }

      /// <summary>Copy-constructor.</summary>
      /// <param name="filter">Record filter which should be copied.</param>
      public RecordFilter(RecordFilter filter)
      {
         // A null source leaves every field at its initializer, giving a filter equal to new
         // RecordFilter().
         if (filter != null)
         {
            FilePath = filter.FilePath;
            Name = filter.Name;
            Title = filter.Title;
            Artist = filter.Artist;
            Album = filter.Album;
            Genres = filter.Genres;
            // The numeric values pass through the property setters, so they are clamped again
            // while copying. The text fields share the same immutable string instances.
            RatingMin = filter.ratingMin;
            RatingMax = filter.ratingMax;
            YearMin = filter.yearMin;
            YearMax = filter.yearMax;
            Format = filter.Format;
            BitrateMin = filter.BitrateMin;
            BitrateMax = filter.BitrateMax;
            Limit = filter.Limit;
         }
      }

      #endregion


      #region Overridden methods

      public override bool Equals(object obj)
      {
         // Comparing GetType() exactly means an instance of a derived class never equals a plain
         // RecordFilter, even when all values match.
         if (obj == null || GetType() != obj.GetType())
            return false;

         RecordFilter o = (RecordFilter)obj;

         // Strings compare ordinally and case-sensitively through ==. The two ratings count as
         // equal when they differ by less than 0.0001, and every other number must match exactly.
         return FilePath == o.FilePath && Name == o.Name && Title == o.Title && Artist == o.Artist && Album == o.Album && Genres == o.Genres && Math.Abs(ratingMin - o.ratingMin) < 0.0001f &&
                Math.Abs(ratingMax - o.ratingMax) < 0.0001f && yearMin == o.yearMin && yearMax == o.yearMax && Limit == o.Limit && bitrateMin == o.bitrateMin &&
                bitrateMax == o.bitrateMax && Format == o.Format;
      }

      public override int GetHashCode()
      {
         // Sums each value's contribution, and null strings add nothing. Addition ignores order,
         // so swapping the contents of Name and Title gives the same hash.
         int result = 0;

         if (FilePath != null)
            result += FilePath.GetHashCode();
         if (Name != null)
            result += Name.GetHashCode();
         if (Title != null)
            result += Title.GetHashCode();
         if (Artist != null)
            result += Artist.GetHashCode();
         if (Album != null)
            result += Album.GetHashCode();
         if (Genres != null)
            result += Genres.GetHashCode();

         // Ratings are scaled by ten and truncated: a ratingMin of 2.35 adds 23, and the default
         // ratingMax of 5 adds 50.
         result += (int)(ratingMin * 10f);
         result += (int)(ratingMax * 10f);

         result += yearMin;
         result += yearMax;

         result += bitrateMin;
         result += bitrateMax;

         if (Format != null)
            result += Format.GetHashCode();

         result += Limit;
            
         return result;
      }

      public override string ToString()
      {
         StringBuilder result = new StringBuilder();

         // Builds the type name followed by Name='…' style entries, joined with the delimiters
         // from BaseConstants. FilePath is not included, and the computed isFiltering value is
         // appended last.
         result.Append(GetType().Name);
         result.Append(Common.Util.BaseConstants.TEXT_TOSTRING_START);

         result.Append("Name='");
         result.Append(Name);
         result.Append(Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("Title='");
         result.Append(Title);
         result.Append(Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("Artist='");
         result.Append(Artist);
         result.Append(Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("Album='");
         result.Append(Album);
         result.Append(Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("Genres='");
         result.Append(Genres);
         result.Append(Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("RatingMin='");
         result.Append(ratingMin);
         result.Append(Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("RatingMax='");
         result.Append(ratingMax);
         result.Append(Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("YearMin='");
         result.Append(yearMin);
         result.Append(Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("YearMax='");
         result.Append(yearMax);
         result.Append(Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("Format='");
         result.Append(Format);
         result.Append(Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("BitrateMin='");
         result.Append(BitrateMin);
         result.Append(Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("BitrateMax='");
         result.Append(BitrateMax);
         result.Append(Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("Limit='");
         result.Append(Limit);
         result.Append(Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

         result.Append("isFiltering='");
         result.Append(isFiltering);
         // The final entry takes TEXT_TOSTRING_DELIMITER_END instead of the normal delimiter,
         // before TEXT_TOSTRING_END closes the text.
         result.Append(Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER_END);

         result.Append(Common.Util.BaseConstants.TEXT_TOSTRING_END);

         return result.ToString();
      }

      #endregion
   }
}
