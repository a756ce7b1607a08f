/*
 * Describes an account type and decodes its two integer flags. DisplayFlag above 0 means the type
 * is displayed, and DataFlag is a bit mask in which 1, 2, 4, 8 and 16 each switch on one group of
 * data. For example, DataFlag 5 sets bits 1 and 4, so hasGeneralData and hasContactData are true
 * and the rest false. The flag properties have empty setters, so assigning them is ignored; change
 * DataFlag or DisplayFlag instead.
 */
namespace Infrastructure.Common.Models
{
    public class SdlAccountTypeModel
    {
        public string Name { get; set; }
        public int DataFlag { get; set; }
        public int DisplayFlag { get; set; }
        public int AccountTypeID { get; set; }
        public bool InternalAccount { get; set; }

        public bool mustDisplay
        {
            get
            {
                return DisplayFlag > 0;
            }
            set { }
        } 

        public bool hasGeneralData
        {
            get
            {
                return (DataFlag & 1) > 0;
            }
            set { }
        }

        public bool hasBankDetailData
        {
            get
            {
                return (DataFlag & 2) > 0;
            }
            set { }
        }

        public bool hasContactData
        {
            get
            {
                return (DataFlag & 4) > 0;
            }
            set { }
        }

        public bool hasContactInfo
        {
            get
            {
                return (DataFlag & 8) > 0;
            }
            set { }
        }

        public bool hasRateDetails
        {
            get
            {
                return (DataFlag & 16) > 0;
            }
            set { }
        } 
    }
}
