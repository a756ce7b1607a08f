using Infrastructure.Common.Enums;

namespace BelraBex.Point_Of_Sale.Controllers.Remote_Reservation_Controllers
{
	public interface IRemoteReservations
	{
		/// <summary>
		/// This method indicates if an interface is being used.
		/// </summary>
		/// <returns>A bool declaring whether RemoteReservations want's to be used.</returns>
		bool IsActive();

		/// <summary>
		/// This property indicates which interface type is being employed.
		/// </summary>
		/// <returns>A RemoteResTypeEnum type that indicates which IRemoteReservations instance is to be used.</returns>
		RemoteResTypeEnum SystemType { get; }
	}
}
