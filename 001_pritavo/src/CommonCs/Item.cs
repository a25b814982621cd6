/*
 * Holds one selectable entry: a thumbnail image, two strings named original and back data, a
 * display name, an integer effect type and a flag for whether the entry lives in isolated storage.
 * It is a plain holder with no logic of its own.
 */
using System.Windows.Media.Imaging;

namespace pritavo.CommonCs
{
    public class Item
    {
        private BitmapImage thumbnail;

        public BitmapImage Thumbnail
        {
            get { return thumbnail; }
            set { thumbnail = value; }
        }
        
        private string originalData;
       
        public string OriginalData
        {
            get { return originalData; }
            set { originalData = value; }
        }
        private string backData;

        public string BackData
        {
            get { return backData; }
            set { backData = value; }
        }
        
        private string itemName;

        public string ItemName
        {
            get { return itemName; }
            set { itemName = value; }
        }

        private int effectType;

        public int EffectType
        {
            get { return effectType; }
            set { effectType = value; }
        }

       private bool isIsolatedStorageFile;
        public bool IsIsolatedStorageFile
        {
            get { return isIsolatedStorageFile; }
            set { isIsolatedStorageFile = value; }
        }

/// <summary>
/// Arguments map in order to Thumbnail, OriginalData, BackData, ItemName, EffectType and
/// IsIsolatedStorageFile. Each is assigned through its property. There is no parameterless
/// constructor, so every Item is built with all six values.
/// </summary>
public Item(BitmapImage tmpThumbnail,
            string tmpOriginalData,
            string tmpBackData, 
            string itemName, 
            int effectType,
            bool tmpisIsolatedStorageFile)
        {
            Thumbnail = tmpThumbnail;
            OriginalData = tmpOriginalData;
            BackData = tmpBackData;
            ItemName = itemName;
            EffectType = effectType;
            IsIsolatedStorageFile = tmpisIsolatedStorageFile;
        }

        
    }

    
}
