namespace Crosstales.DJ.Set
{
   /// <summary>Interface for all sets.</summary>
   public interface ISet
   {
   }
}
