/*
 * Reservation analysis groupings numbered 0 to 3. BookedBy is the default.
 */
namespace Infrastructure.Common.Enums
{
    public enum SuReservationAnalysisReportType
    {
        BookedBy = 0,
        BusinessSource = 1,
        Nationality = 2,
        CompanySource = 3
    }

}
