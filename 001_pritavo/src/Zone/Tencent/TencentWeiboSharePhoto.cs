/*
 * Data contract for the reply to a photo share, carrying the return code, error code, image URL
 * and message, all as strings.
 */
using System.Runtime.Serialization;
namespace pritavo.Zone.Tencent
{
    [DataContract]
    public class TencentWeiboSharePhoto
    {
        /// <summary>
        /// No Name is given, so each serialized member name is the property name, case included.
        /// </summary>
        [DataMember]
        public string Ret
        {
            set;
            get;
        }

        [DataMember]
        public string Errcode
        {
            set;
            get;
        }
        [DataMember]
        public string Imgurl
        {
            set;
            get;
        }
        [DataMember]
        public string Msg
        {
            set;
            get;
        }
    }

}
