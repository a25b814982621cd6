/*
 * Data contract for a material summary from JSON, holding an id, an update time and a count; the
 * update time and count are kept as strings, not parsed.
 */
using System.Runtime.Serialization;

namespace pritavo
{
    [DataContract]
    public class MaterialCount
    {
        /// <summary>
        /// 素材ID
        /// </summary>
        [DataMember(Name = "id")]
        public string ID { get; set; }
        /// <summary>
        /// 更新时间
        /// </summary>
        [DataMember(Name = "updatetime")]
        public string Updatetime { get; set; }
        /// <summary>
        /// 包含素材个数
        /// </summary>
        [DataMember(Name = "count")]
        public string Count { get; set; }
    }
}
