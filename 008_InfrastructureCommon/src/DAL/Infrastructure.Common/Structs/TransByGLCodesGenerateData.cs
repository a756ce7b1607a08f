/*
 * Holds the InclCompTypes flag and a list of product type IDs.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public class TransByGLCodesGenerateData
    {
        public bool InclCompTypes { get; set; }

        public List<int> ProductTypeIDs { get; set; }
    }
}
