/*
 * Groups photos into four bindable collections: sample, camera, saved and other.
 */
using System.Collections.ObjectModel;
using pritavo.CommonCs;

namespace pritavo
{
        /// <summary>
        /// Photo here is pritavo.Photo: a type in the enclosing namespace is found before the outer
        /// using directive's CommonCs.Photo.
        /// </summary>
        public class photoCollection
        {
            public ObservableCollection<Photo> sample;
            public ObservableCollection<Photo> camera;
            public ObservableCollection<Photo> saved;
            public ObservableCollection<Photo> other;
            /// <summary>
            /// All four collections exist after construction, so their properties never return null
            /// unless a public field is reassigned.
            /// </summary>
            public photoCollection()
            {
                sample = new ObservableCollection<Photo>();
                camera = new ObservableCollection<Photo>();
                saved = new ObservableCollection<Photo>();
                other = new ObservableCollection<Photo>();
            }
            public ObservableCollection<Photo> sampleProperty
            {
                get { return sample; }
            }
            public ObservableCollection<Photo> cameraProperty
            {
                get { return camera; }
            }
            public ObservableCollection<Photo> savedProperty
            {
                get { return saved; }
            }
            public ObservableCollection<Photo> otherProperty
            {
                get { return other; }
            }
        }

}
