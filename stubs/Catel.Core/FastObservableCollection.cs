// Stand-in for Catel.Core 4 (not served): FastObservableCollection.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Catel.Collections
{
    [Serializable]
    public class FastObservableCollection<T> : ObservableCollection<T>
    {
        private int _suspendCount;
        private bool _changedWhileSuspended;

        public FastObservableCollection()
        {
        }

        public FastObservableCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        public IDisposable SuspendChangeNotifications()
        {
            _suspendCount++;
            return new Resumer(this);
        }

        public void AddItems(IEnumerable<T> collection)
        {
            using (SuspendChangeNotifications())
                foreach (var item in collection.ToList()) Add(item);
        }

        public void AddRange(IEnumerable<T> collection) => AddItems(collection);

        public void RemoveItems(IEnumerable<T> collection)
        {
            using (SuspendChangeNotifications())
                foreach (var item in collection.ToList()) Remove(item);
        }

        public void ReplaceRange(IEnumerable<T> collection)
        {
            var items = collection.ToList();
            using (SuspendChangeNotifications())
            {
                Clear();
                foreach (var item in items) Add(item);
            }
        }

        /// <summary>
        /// This stub raises its events on the calling thread, whereas Catel's collection can
        /// dispatch them to the UI thread (AutomaticallyDispatchChangeNotifications).
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_suspendCount > 0) _changedWhileSuspended = true;
            else base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (_suspendCount == 0) base.OnPropertyChanged(e);
        }

        private void Resume()
        {
            if (--_suspendCount > 0 || !_changedWhileSuspended) return;
            _changedWhileSuspended = false;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private sealed class Resumer : IDisposable
        {
            private FastObservableCollection<T> _collection;

            public Resumer(FastObservableCollection<T> collection) => _collection = collection;

            public void Dispose()
            {
                _collection?.Resume();
                _collection = null;
            }
        }
    }
}
