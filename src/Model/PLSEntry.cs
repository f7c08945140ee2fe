/*
 * Carries one track read from a .pls playlist: the path from its file line, plus the title and
 * length in seconds from the lines that follow. The provider fills it and passes it to a Record.
 */
using System;
using System.Text;
using Crosstales.Common.Util;

namespace Crosstales.DJ.Model
{
    /// <summary>Helper class for all 'loaded' records of a .pls playlist.</summary>
    [Serializable]
    public class PLSEntry
    {
        #region Variables

        public string FilePath;
        public string Title;
        /// <summary>
        /// Stays 0 when no length line follows or when the number cannot be parsed.
        /// </summary>
        public int Length; // seconds

        #endregion


        #region Overridden methods

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();

            result.Append(GetType().Name);
            result.Append(BaseConstants.TEXT_TOSTRING_START);

            result.Append("FilePath='");
            result.Append(FilePath);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("Title='");
            result.Append(Title);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("Length='");
            result.Append(Length);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER_END);

            result.Append(BaseConstants.TEXT_TOSTRING_END);

            return result.ToString();
        }

        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            PLSEntry o = (PLSEntry)obj;

            // Uses value equality on the strings, so two null paths or two null titles count as
            // matching.
            return FilePath == o.FilePath && Title == o.Title && Length == o.Length;
        }

        /// <summary>
        /// Adds the hash of each non-null string and 17 times Length. For example, an entry with
        /// only a path adds just that string's hash, and Length 200 adds 3400.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;

            if (FilePath != null)
            {
                hash += FilePath.GetHashCode();
            }

            if (Title != null)
            {
                hash += Title.GetHashCode();
            }

            hash += Length * 17;

            return hash;
        }

        #endregion

    }
}
