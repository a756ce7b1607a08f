/*
 * Single-member enum. TellTrace is 0, which is also the default.
 */
namespace Infrastructure.Common.Enums
{
   public enum TellephoneInterfaces
    {
       TellTrace = 0
    }
}
