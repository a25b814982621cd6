/*
 * Pairs an image path with a name for one toolbox button. With no constructor, both properties
 * start null.
 */
namespace pritavo
{
    namespace CommonCs
    {
        public class ToolBoxButton
        {
            private string imageSource;

            public string ImageSource
            {
                get { return imageSource; }
                set { imageSource = value; }
            }
            private string itemName;

            public string ItemName
            {
                get { return itemName; }
                set { itemName = value; }
            }
        }

    }
}
