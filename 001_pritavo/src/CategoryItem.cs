/*
 * Data contract for one downloadable material entry as it appears in JSON: id, title, description,
 * preview and VIP values, version, and thumbnail, preview and zip URLs. The serializer maps each
 * property to the lower-case key named in its DataMember attribute.
 */
using System;
using System.Runtime.Serialization;

namespace pritavo
{
    [DataContract]
    public class CategoryItem
    {
        [DataMember(Name = "id")]
        public string ID { get; set; }
        [DataMember(Name = "preview")]
        public int Preview { get; set; }
        [DataMember(Name = "title")]
        public string Title { get; set; }
        [DataMember(Name = "description")]
        public string Description { get; set; }
        [DataMember(Name = "version")]
        public int Version { get; set; }
        [DataMember(Name = "vip")]
        public int Vip { get; set; }
        [DataMember(Name = "thumbnailUrl")]
        public string ThumbnailUrl { get; set; }
        [DataMember(Name = "previewUrl")]
        public string PreviewUrl { get; set; }
        [DataMember(Name = "zipUrl")]
        public string ZipUrl { get; set; }

        /// <summary>
        /// Not a DataMember, so the serializer neither reads nor writes it.
        /// </summary>
        public string MaterialCategoryID { get; set; }
    }
}
