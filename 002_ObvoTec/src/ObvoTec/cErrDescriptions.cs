namespace ObvoTec
{
    /// <summary>
    /// The interface's error descriptions (the Server refers to this class as MessageStrings).
    /// </summary>
    public static class cErrDescriptions
    {
    }
}
