namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Task Statuses
    /// </summary>
    public enum TaskStatusesConsts
    {
        Pending = 3,
        Completed = 4,
        Cancelled = 5
    }
}
