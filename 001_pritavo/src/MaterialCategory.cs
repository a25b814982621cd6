/*
 * Data contract for one material category read from JSON: its id, name and url, and the list of
 * CategoryItem entries under the items key.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace pritavo
{
    [DataContract]
    public class MaterialCategory
    {
        [DataMember(Name = "id")]
        public string ID { get; set; }
        [DataMember(Name = "name")]
        public string Name { get; set; }
        [DataMember(Name = "url")]
        public string Url { get; set; }
        [DataMember(Name = "items")]
        public List<CategoryItem> Items { get; set; }
    }
}
