namespace POSPrintingQueue
{
    public static class Enums
    {
        /// <summary>
        /// How the third party POS interface receives its postings (POSInteraceInfoModel.FileTypeID):
        /// files dropped in a folder, or the POS transferring them over the socket listener
        /// </summary>
        public enum InterfaceOption
        {
            PosFile = 0,
            PosFileTransfer = 1,
        }
    }
}
