namespace Crosstales.DJ.Provider
{
   /// <summary>Interface for all record providers.</summary>
   public interface IRecordProvider
   {
   }
}
