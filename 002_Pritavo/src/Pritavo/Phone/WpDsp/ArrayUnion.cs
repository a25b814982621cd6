/*
 * Presents a jagged array as one flat sequence. The indexer walks the sub-arrays in order,
 * subtracting each one's length until the index falls inside one of them.
 */
namespace Pritavo.Phone.WpDsp
{
    class ArrayUnion<T>
    {
        private T[][] source;

        public ArrayUnion(T[][] source)
        {
            this.source = source;
        }

        /// <summary>
        /// With sub-arrays of lengths 3 and 2, index 4 skips the first (4 - 3 = 1) and reaches
        /// source[1][1]. Past the end, get returns default(T) and set changes nothing.
        /// </summary>
        public T this[int index]
        {
            get
            {
                for (int i = 0; i < source.Length; i++)
                {
                    if (index < source[i].Length)
                    {
                        return source[i][index];
                    }
                    index -= source[i].Length;
                }
                return default(T);
            }
            set
            {
                for (int i = 0; i < source.Length; i++)
                {
                    if (index < source[i].Length)
                    {
                        source[i][index] = value;
                        break;
                    }
                    index -= source[i].Length;
                }
            }
        }
    }
}
