/*
 * Profile classes and their instances as mutable reference types. Each IProfiles holds a List of
 * Instance, which is null until assigned, and each Instance carries its own ProfileClassID.
 */
using Infrastructure.Common.Helpers;
using System.Collections.Generic;


namespace Infrastructure.Common.Structs
{
    public class IProfiles
    {
        public int ProfileClassID { get; set; }
        public string Name { get; set; }
        public bool MultipleSelect { get; set; }
        public List<Instance> Instances { get; set; }
    }

    public class Instance
    {
        public int ProfileInstanceID { get; set; }
        public string Name { get; set; }
        public int ProfileClassID { get; set; }
    }
}
