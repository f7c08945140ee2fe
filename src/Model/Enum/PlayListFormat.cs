namespace Crosstales.DJ.Model.Enum
{
   /// <summary>All available playlist formats.</summary>
   public enum PlayListFormat
   {
      M3U,
      PLS,
      UNKNOWN
   }
}
