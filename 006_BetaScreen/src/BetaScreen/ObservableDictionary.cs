/*
 * Wraps a Dictionary so that WPF bindings see its changes: each mutating call checks whether it is
 * on the stored Dispatcher's thread and, if not, re-runs itself there through a synchronous
 * Invoke. Once on that thread it changes the inner dictionary and raises CollectionChanged. Values
 * that implement INotifyCollectionChanged or INotifyPropertyChanged are subscribed to when added
 * and unsubscribed from when removed, replaced or cleared, and their notifications come back out
 * as this dictionary's PropertyChanged. Reads (lookups, Keys, Values, enumeration) go straight to
 * the inner dictionary without marshalling.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace BetaScreen
{
    public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly IDictionary<TKey, TValue> _dictionary;
        /// <summary>
        /// Assigned only in the constructors; every mutation routes through it, so events are
        /// raised on this dispatcher's thread.
        /// </summary>
        private Dispatcher _dispatcher;

        public ObservableDictionary(Dispatcher dispatcher = null)
        {
            _dictionary = new Dictionary<TKey, TValue>();
            // Uses the explicit dispatcher if given, else the application's, else the dispatcher
            // of the thread that builds the dictionary.
            _dispatcher = dispatcher ?? (Application.Current != null ? Application.Current.Dispatcher : Dispatcher.CurrentDispatcher);
        }

        public ObservableDictionary(IDictionary<TKey, TValue> dictionary)
        {
            // Copies the entries into a new Dictionary; the source is not kept, and its values are
            // not subscribed to for change notifications.
            _dictionary = new Dictionary<TKey, TValue>(dictionary);
            _dispatcher = Application.Current != null ? Application.Current.Dispatcher : Dispatcher.CurrentDispatcher;
        }

        public ObservableDictionary(int capacity)
        {
            _dictionary = new Dictionary<TKey, TValue>(capacity);
            _dispatcher = Application.Current != null ? Application.Current.Dispatcher : Dispatcher.CurrentDispatcher;
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            if (_dispatcher.CheckAccess())
            {
                _dictionary.Add(item);
            }

            else
            {
                // The return stops the event from being raised a second time, since the re-run
                // call on the dispatcher thread already raised it.
                _dispatcher.Invoke(() => this.Add(item));
                return;
            }

            OnCollectionChanged(NotifyCollectionChangedAction.Add, item);
            AlertChanges(item.Value);
        }

        /// <summary>
        /// A Dictionary argument binds to this overload rather than the IEnumerable one; both act
        /// the same. A null argument does nothing and raises no event.
        /// </summary>
        public void Add(Dictionary<TKey, TValue> addDict)
        {
            if (!_dispatcher.CheckAccess())
            {
                _dispatcher.Invoke(() =>
                {
                    if (addDict != null)
                    {
                        foreach (var item in addDict)
                        {
                            // The inner Add throws on a duplicate key; items added before it stay
                            // in place and no Reset event is raised.
                            _dictionary.Add(item);
                            AlertChanges(item.Value);
                        }

                        // A bulk add ends in one Reset event rather than one Add per item, so
                        // listeners must re-read the whole collection.
                        this.OnCollectionChangedSignalAddOfEnumerable();
                    }
                });
            }
            else
            {
                if (addDict != null)
                {
                    foreach (var item in addDict)
                    {
                        _dictionary.Add(item);
                        AlertChanges(item.Value);
                    }

                    this.OnCollectionChangedSignalAddOfEnumerable();
                }
            }
        }

        public void Add(IEnumerable<KeyValuePair<TKey, TValue>> addEnum)
        {
            if (!_dispatcher.CheckAccess())
            {
                _dispatcher.Invoke(() =>
                {
                    if (addEnum != null)
                    {
                        foreach (var item in addEnum)
                        {
                            _dictionary.Add(item);
                            AlertChanges(item.Value);
                        }

                        this.OnCollectionChangedSignalAddOfEnumerable();
                    }
                });
            }
            else
            {
                if (addEnum != null)
                {
                    foreach (var item in addEnum)
                    {
                        _dictionary.Add(item);
                        AlertChanges(item.Value);
                    }

                    this.OnCollectionChangedSignalAddOfEnumerable();
                }
            }
        }

        public void Clear()
        {
            if (_dispatcher.CheckAccess())
            {
                // Unsubscribes from each value before the inner dictionary is emptied, since
                // afterwards the values can no longer be reached.
                foreach (var val in this.Values)
                {
                    StopAlertChanges(val);
                }

                _dictionary.Clear();
            }

            else
            {
                _dispatcher.Invoke(() => this.Clear());
                return;
            }

            OnCollectionChanged(NotifyCollectionChangedAction.Reset);
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return _dictionary.Contains(item);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            _dictionary.CopyTo(array, arrayIndex);
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            if (_dispatcher.CheckAccess())
            {
                // Through the ICollection interface the entry is removed only if both the key and
                // the value match.
                if (_dictionary.Remove(item))
                {
                    StopAlertChanges(item.Value);
                    this.OnCollectionChanged(NotifyCollectionChangedAction.Remove, item);

                    return true;
                }
            }

            else
            {
                // Invoke returns the delegate's result, so the caller still learns whether the
                // removal happened.
                return _dispatcher.Invoke(() => this.Remove(item));
            }

            return false;
        }

        public int Count
        {
            get { return _dictionary.Count; }
        }

        public bool IsReadOnly
        {
            get { return _dictionary.IsReadOnly; }
        }

        public bool ContainsKey(TKey key)
        {
            return _dictionary.ContainsKey(key);
        }

        public void Add(TKey key, TValue value)
        {
            if (_dispatcher.CheckAccess())
            {
                _dictionary.Add(key, value);
            }

            else
            {
                _dispatcher.Invoke(() => this.Add(key, value));
                return;
            }

            OnCollectionChanged(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, TValue>(key, value));
            AlertChanges(value);
        }

        public bool Remove(TKey key)
        {
            if (_dispatcher.CheckAccess())
            {
                if (_dictionary.ContainsKey(key))
                {
                    // The value is read before removal so it can be unsubscribed and reported in
                    // the Remove event.
                    var value = _dictionary[key];
                    _dictionary.Remove(key);

                    StopAlertChanges(value);
                    this.OnCollectionChanged(NotifyCollectionChangedAction.Remove, new KeyValuePair<TKey, TValue>(key, value));

                    return true;
                }
            }

            else
            {
                return _dispatcher.Invoke(() => this.Remove(key));
            }

            // An absent key gives false and raises no event.
            return false;
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return _dictionary.TryGetValue(key, out value);
        }

        public TValue this[TKey key]
        {
            get { return _dictionary[key]; }
            set
            {
                if (_dispatcher.CheckAccess())
                {
                    // The setter only replaces existing entries; a new key must go through Add, or
                    // an ArgumentException is thrown.
                    if (!_dictionary.ContainsKey(key))
                    {
                        throw new System.ArgumentException("The given key '" + key);
                    }

                    // The Replace event is raised before the new value is stored, so handlers that
                    // read the dictionary still see the old value.
                    OnCollectionChanged(NotifyCollectionChangedAction.Replace, new KeyValuePair<TKey, TValue>(key, _dictionary[key]), new KeyValuePair<TKey, TValue>(key, value));
                    StopAlertChanges(_dictionary[key]);
                    AlertChanges(value);

                    _dictionary[key] = value;
                }

                else
                {
                    // No return value is needed here; the re-run setter raises the event on the
                    // dispatcher thread.
                    _dispatcher.Invoke(() => this[key] = value);
                }
            }
        }

        public ICollection<TKey> Keys
        {
            get { return _dictionary.Keys; }
        }

        public ICollection<TValue> Values
        {
            get { return _dictionary.Values; }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _dictionary.GetEnumerator();
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string property)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, e);
            }
        }

        protected void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (this.CollectionChanged != null)
            {
                this.CollectionChanged(this, e);
            }
        }

        protected void OnCollectionChanged(NotifyCollectionChangedAction action)
        {
            if (this.CollectionChanged != null)
            {
                this.CollectionChanged(this, new NotifyCollectionChangedEventArgs(action));          
            }
        }

        protected void OnCollectionChanged(NotifyCollectionChangedAction action, KeyValuePair<TKey, TValue> item)
        {
            if (this.CollectionChanged != null)
            {                
                this.CollectionChanged(this, new NotifyCollectionChangedEventArgs(action, item));
            }
        }

        protected void OnCollectionChanged(NotifyCollectionChangedAction action, KeyValuePair<TKey, TValue> oldItem, KeyValuePair<TKey, TValue> newItem)
        {
            if (this.CollectionChanged != null)
            {
                // The helper takes old then new, but the event-args constructor takes new then
                // old, hence the swapped order.
                this.CollectionChanged(this, new NotifyCollectionChangedEventArgs(action, newItem, oldItem));
            }
        }

        protected void OnCollectionChangedSignalAddOfEnumerable()
        {
            if (this.CollectionChanged != null)
            {
                this.CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// A value that implements both interfaces gets both handlers; values that implement
        /// neither are stored without any subscription.
        /// </summary>
        private void AlertChanges(TValue value)
        {
            if (value is INotifyCollectionChanged)
            {
                (value as INotifyCollectionChanged).CollectionChanged += OnItemCollectionChanged;
            }
            if (value is INotifyPropertyChanged)
            {
                (value as INotifyPropertyChanged).PropertyChanged += OnItemPropertyChanged;
            }
        }
        /// <summary>
        /// Must mirror AlertChanges so that removed values stop forwarding into this dictionary.
        /// </summary>
        private void StopAlertChanges(TValue value)
        {
            if (value is INotifyCollectionChanged)
            {
                (value as INotifyCollectionChanged).CollectionChanged -= OnItemCollectionChanged;
            }
            if (value is INotifyPropertyChanged)
            {
                (value as INotifyPropertyChanged).PropertyChanged -= OnItemPropertyChanged;
            }
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forwards the item's own event args, with this dictionary as the sender.
            OnPropertyChanged(e);
        }

        private void OnItemCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change in an item's collection is reported under this one fixed property name,
            // whatever the change was.
            OnPropertyChanged("CollectionChanged:Item Added");
        }
    }
}
