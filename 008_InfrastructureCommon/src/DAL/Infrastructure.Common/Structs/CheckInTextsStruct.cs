/*
 * Holds three strings for indemnity, personal-info authorisation and marketing authorisation text;
 * each is null on a default instance.
 */
namespace Infrastructure.Common.Structs
{
    public struct CheckInTextsStruct
    {
        public string IndemnityText { get; set; }

        public string PersonalInfoAuthText { get; set; }

        public string MarketingAuthText { get; set; }
    }
}
