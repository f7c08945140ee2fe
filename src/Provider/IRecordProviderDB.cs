namespace Crosstales.DJ.Provider
{
   /// <summary>Interface for all database record providers.</summary>
   public interface IRecordProviderDB : IRecordProvider
   {
   }
}
