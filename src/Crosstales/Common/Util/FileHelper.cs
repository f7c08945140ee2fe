using System.IO;
using System.Linq;

namespace Crosstales.Common.Util
{
   /// <summary>Helper for files and paths.</summary>
   public static class FileHelper
   {
      #region Public methods

      /// <summary>Returns the full directory path, ending with a separator.</summary>
      /// <param name="path">Directory path.</param>
      /// <returns>Valid directory path.</returns>
      public static string ValidatePath(string path)
      {
         if (string.IsNullOrEmpty(path))
            return path;

         string fullPath = Path.GetFullPath(path);

         return fullPath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? fullPath : fullPath + Path.DirectorySeparatorChar;
      }

      /// <summary>Returns the full file path, with the invalid characters of the file name replaced.</summary>
      /// <param name="path">File path.</param>
      /// <returns>Valid file path.</returns>
      public static string ValidateFile(string path)
      {
         string fullPath = Path.GetFullPath(path);
         string name = new string(Path.GetFileName(fullPath).Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());

         return Path.Combine(Path.GetDirectoryName(fullPath), name);
      }

      #endregion
   }
}
