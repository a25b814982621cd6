/*
 * Gives every LocalLanguage instance the same static StringLibrary for binding.
 */
using pritavo.Resources;

namespace pritavo
{
    public class LocalLanguage
    {
        private static StringLibrary res = new StringLibrary();

        public LocalLanguage()
        {

        }
        public StringLibrary StringResource
        {
            get { return res; }
        }
    }
}
