/*
 * Models the TransData reply envelope: the base type carries the command code, description, TIN
 * and device serial, and the derived type adds the data block. XmlInclude lets a serializer built
 * for the base type handle the derived one.
 */
using System.Xml.Serialization;

namespace BelraBex.ESD.Tanzania.DTOs
{
    [XmlRoot("TransData")]
    [XmlInclude(typeof(SuccessfulResponseDto))]
    public class ResponseDto
    {
        [XmlElement("Command_Code")]
        public int CommandCode { get; set; }
        [XmlElement("Command_Descr")]
        public string CommandDescription { get; set; }
        [XmlElement("TIN")]
        public string TIN { get; set; }
        [XmlElement("vfdSerial")]
        public string VfdSerial { get; set; }
    }

    [XmlRoot("TransData")]
    public class SuccessfulResponseDto : ResponseDto
    {
        [XmlElement("data")]
        public SuccessfulResponseData Data { get; set; }
    }
}
