namespace Crosstales.Common.Util
{
   /// <summary>Base for collected constants of very general utility.</summary>
   public abstract class BaseConstants
   {
      #region Constant variables

      /// <summary>Development debug logging (default: false).</summary>
      public static readonly bool DEV_DEBUG = false;

      /// <summary>Opens the values of a ToString, e.g. "Record {FilePath='...".</summary>
      public const string TEXT_TOSTRING_START = " {";

      /// <summary>Closes a value and separates it from the next one.</summary>
      public const string TEXT_TOSTRING_DELIMITER = "', ";

      /// <summary>Closes the last value.</summary>
      public const string TEXT_TOSTRING_DELIMITER_END = "'";

      /// <summary>Closes the values of a ToString.</summary>
      public const string TEXT_TOSTRING_END = "}";

      #endregion
   }
}
