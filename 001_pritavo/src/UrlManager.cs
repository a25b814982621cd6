/*
 * Keeps one static, shared list of five material categories, each mapping a string ID from 1001 to
 * 1005 to a JSON feed address.
 */
using System.Collections.Generic;

namespace pritavo
{
    public class UrlManager
    {
        /// <summary>
        /// The list is public and mutable, so any change made to it is seen by every reader. IDs
        /// are strings, and VisibilityConverter compares against one of them.
        /// </summary>
        public static List<MaterialCategoryUrl> UrlList = new List<MaterialCategoryUrl>()
        {
            new MaterialCategoryUrl()
            {
                ID="1001",UrlAddress="http://materials.example/appadmin/testjson/v1/photoeditor/android/jiandanbiankuang/new.json"
            },
             new MaterialCategoryUrl()
            {
                ID="1002",UrlAddress="http://materials.example/appadmin/testjson/v1/photoeditor/android/xuancaibiankuang/new.json"
            },
            new MaterialCategoryUrl()
            {
                ID="1003",UrlAddress="http://materials.example/appadmin/testjson/v1/photoeditor/android/huihuaqipao/new.json"
            },
            new MaterialCategoryUrl()
            {
                ID="1004",UrlAddress="http://materials.example/appadmin/testjson/v1/photoeditor/android/pintubiankuang/new.json"
            },
            new MaterialCategoryUrl()
            {
                ID="1005",UrlAddress="http://materials.example/appadmin/testjson/v1/photoeditor/android/ziyoupintu/new.json"
            }
        };
    }

     /// <summary>
     /// Holds one category ID and its feed address.
     /// </summary>
     public class MaterialCategoryUrl
    {
        public string ID { get; set; }
        public string UrlAddress { get; set; }
    }

}
