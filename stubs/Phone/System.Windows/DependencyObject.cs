// Stand-in for Silverlight's System.Windows.DependencyObject and the dependency-property system
// (part of the phone platform stand-in in stubs/Phone): values are held per object, change
// callbacks fire when a value changes.
using System.Collections.Generic;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public partial class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }
        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) { PropertyChangedCallback = propertyChangedCallback; }
        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }
        public object DefaultValue { get; private set; }
        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    public partial struct DependencyPropertyChangedEventArgs
    {
        public DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            Property = property; OldValue = oldValue; NewValue = newValue;
        }
        public DependencyProperty Property { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public partial class DependencyProperty
    {
        public static readonly object UnsetValue = new object();
        static readonly Dictionary<(Type, string), DependencyProperty> registry = new Dictionary<(Type, string), DependencyProperty>();

        public string Name { get; private set; }
        public Type PropertyType { get; private set; }
        public Type OwnerType { get; private set; }
        public bool IsAttached { get; private set; }
        public PropertyMetadata Metadata { get; private set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return Make(name, propertyType, ownerType, typeMetadata, false);
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return Make(name, propertyType, ownerType, defaultMetadata, true);
        }

        static DependencyProperty Make(string name, Type propertyType, Type ownerType, PropertyMetadata metadata, bool attached)
        {
            var dp = new DependencyProperty { Name = name, PropertyType = propertyType, OwnerType = ownerType, Metadata = metadata, IsAttached = attached };
            lock (registry) registry[(ownerType, name)] = dp;
            return dp;
        }

        /// <summary>Finds a property registered on the type or one of its bases (used by the XAML loader and storyboards).</summary>
        public static DependencyProperty Find(Type ownerType, string name)
        {
            for (Type t = ownerType; t != null; t = t.BaseType)
            {
                Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                lock (registry)
                    if (registry.TryGetValue((t, name), out var dp)) return dp;
            }
            return null;
        }

        internal object DefaultValue
        {
            get
            {
                if (Metadata != null && Metadata.DefaultValue != null) return Metadata.DefaultValue;
                return PropertyType.IsValueType ? Activator.CreateInstance(PropertyType) : null;
            }
        }

        public override string ToString() { return OwnerType.Name + "." + Name; }
    }

    public partial class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public Dispatcher Dispatcher { get { return Dispatcher.Current; } }

        public bool CheckAccess() { return Dispatcher.CheckAccess(); }

        public object GetValue(DependencyProperty dp)
        {
            // Only the local value or the registered default comes back. No style setter,
            // animation or inherited value is consulted, and the calling thread is not checked.
            // Silverlight instead returns the effective value and throws
            // UnauthorizedAccessException when called off the UI thread.
            return values.TryGetValue(dp, out var v) ? v : dp.DefaultValue;
        }

        public object ReadLocalValue(DependencyProperty dp)
        {
            return values.TryGetValue(dp, out var v) ? v : DependencyProperty.UnsetValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            object old = GetValue(dp);
            // The value is stored as given, without checking it against PropertyType and without a
            // thread check. Silverlight throws for a value of the wrong type and for a call from
            // another thread.
            values[dp] = value;
            if (!Equals(old, value))
                RaisePropertyChanged(new DependencyPropertyChangedEventArgs(dp, old, value));
        }

        public void ClearValue(DependencyProperty dp)
        {
            object old = GetValue(dp);
            values.Remove(dp);
            object now = dp.DefaultValue;
            if (!Equals(old, now))
                RaisePropertyChanged(new DependencyPropertyChangedEventArgs(dp, old, now));
        }

        void RaisePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            e.Property.Metadata?.PropertyChangedCallback?.Invoke(this, e);
            OnValueChanged(e);
        }

        /// <summary>Hook for the stand-in's own types (layout, rendering) to follow property changes.</summary>
        protected internal virtual void OnValueChanged(DependencyPropertyChangedEventArgs e) { }
    }

    /// <summary>Base of the platform's typed collections (UIElementCollection, TransformCollection, ...).</summary>
    public partial class PresentationFrameworkCollection<T> : DependencyObject, IList<T>, Collections.IList
    {
        readonly List<T> items = new List<T>();

        public int Count { get { return items.Count; } }
        public bool IsReadOnly { get { return false; } }
        public T this[int index]
        {
            get { return items[index]; }
            set { OnItemRemoved(items[index]); items[index] = value; OnItemAdded(value); }
        }

        public void Add(T item) { items.Add(item); OnItemAdded(item); }
        public void Insert(int index, T item) { items.Insert(index, item); OnItemAdded(item); }
        public bool Remove(T item) { bool r = items.Remove(item); if (r) OnItemRemoved(item); return r; }
        public void RemoveAt(int index) { T item = items[index]; items.RemoveAt(index); OnItemRemoved(item); }
        public void Clear() { var old = items.ToArray(); items.Clear(); foreach (var i in old) OnItemRemoved(i); }
        public bool Contains(T item) { return items.Contains(item); }
        public int IndexOf(T item) { return items.IndexOf(item); }
        public void CopyTo(T[] array, int arrayIndex) { items.CopyTo(array, arrayIndex); }
        public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }
        Collections.IEnumerator Collections.IEnumerable.GetEnumerator() { return items.GetEnumerator(); }

        protected virtual void OnItemAdded(T item) { }
        protected virtual void OnItemRemoved(T item) { }

        int Collections.IList.Add(object value) { Add((T)value); return items.Count - 1; }
        bool Collections.IList.Contains(object value) { return value is T t && Contains(t); }
        int Collections.IList.IndexOf(object value) { return value is T t ? IndexOf(t) : -1; }
        void Collections.IList.Insert(int index, object value) { Insert(index, (T)value); }
        void Collections.IList.Remove(object value) { if (value is T t) Remove(t); }
        bool Collections.IList.IsFixedSize { get { return false; } }
        object Collections.IList.this[int index] { get { return this[index]; } set { this[index] = (T)value; } }
        void Collections.ICollection.CopyTo(Array array, int index) { ((Collections.ICollection)items).CopyTo(array, index); }
        bool Collections.ICollection.IsSynchronized { get { return false; } }
        object Collections.ICollection.SyncRoot { get { return items; } }
    }

    public partial class DependencyObjectCollection<T> : PresentationFrameworkCollection<T> where T : DependencyObject { }
}
