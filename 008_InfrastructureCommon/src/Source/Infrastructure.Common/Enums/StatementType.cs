namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Types of Statements
    /// </summary>
    public enum StatementType
    {
        All = 0,
        Custom = 1,
        Current = 2
    }
}
