namespace Infrastructure.Common.Enums
{
    public enum typeType
    {
        Accommodation = 0,
        NonAccommodation = 1,
        ConferenceSetup = 2
    }
}
