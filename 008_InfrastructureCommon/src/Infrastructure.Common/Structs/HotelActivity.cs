/*
 * ActivityDatatableView is a value-type activity row: the user's ID and name, a description, the
 * action date, a numeric category with its name, and an untyped Tag object.
 */
namespace Infrastructure.Common.Structs
{
    #region using
    using System;
    #endregion using

    public struct ActivityDatatableView
    {
        public int UserID { get; set; }
        public string Description { get; set; }
        public DateTime ActionDate { get; set; }
        public string UserName { get; set; }
        public int Category { get; set; }
        public string CategoryName { get; set; }
        public object Tag { get; set; }
    }
}
