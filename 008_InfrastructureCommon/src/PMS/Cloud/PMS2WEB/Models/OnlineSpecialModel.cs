namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// Represents a Special/Promo Condition in a simple format, easy to use across modules
    /// There is a struct defined so that Specials can be strongly typed without binding to the db entity object
    /// </summary>
    public class OnlineSpecialModel
    {
        public enum SpecialReplacementText4Type { Last, First }
        public enum SpecialReplacementText5Type { Hours, Days }

        public OnlineSpecialModel()
        {
        }
        public int SpecialID { get; set; } = -1;
        public string Description { get; set; } = string.Empty;
    }
}
