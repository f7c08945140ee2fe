namespace Crosstales.DJ
{
   /// <summary>Interface for all players.</summary>
   public interface IPlayer
   {
   }
}
