namespace Infrastructure.Common.Enums
{
    public enum typeType
    {
        Accommodation = 0,
        NonAccommodation = 1,
        ConferenceSetup = 2,
        // the data tables setup's names: the room types and the conference types
        ttRoomType = Accommodation,
        ttConfType = ConferenceSetup,
    }
}
