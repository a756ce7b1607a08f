namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// Does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct DeviceExecuteInfo
    {
        public bool MayExecute { get; set; }
        public string ExecuteMessage { get; set; }

        public override string ToString()
        {
            return "{ MayExecute:" + MayExecute.ToString() + ", ExecuteMessage:" + ExecuteMessage + " }";
        }

    }
}
