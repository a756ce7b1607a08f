namespace BelraBex
{
    /// <summary>
    /// The tables whose IDs come from their own sequence (dbo.Seq_&lt;table&gt;): SdlSequence.GetNextValue takes the name.
    /// </summary>
    public enum SdlSequenceEnum
    {
        SdlReservationReasons,
        SdlReservationStatuses,
        SdlReservationText3s,
    }
}
