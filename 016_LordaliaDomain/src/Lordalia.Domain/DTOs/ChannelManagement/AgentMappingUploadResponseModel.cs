namespace Lordalia.Domain.DTOs.ChannelManagement
{
    /// <summary>
    /// The channel manager's answer to an agent mapping upload.
    /// </summary>
    public class AgentMappingUploadResponseModel
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public int MappedAgentID { get; set; }
    }
}
