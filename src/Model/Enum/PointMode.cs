namespace Crosstales.DJ.Model.Enum
{
   /// <summary>Unit of a loop or event point.</summary>
   public enum PointMode
   {
      SECONDS,
      PERCENTAGE,
      SAMPLES
   }
}
