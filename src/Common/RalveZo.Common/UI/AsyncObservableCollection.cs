/*
 * Observable collection that raises its change notifications on one stored synchronization
 * context. Each collection or property notification compares the calling thread's current context
 * with the stored one. If they match, the base class raises the event directly; otherwise the call
 * is marshalled there first, so handlers tied to that context, such as bound views, run on it.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System;
using System.Threading;
using System.Collections.Concurrent;

namespace RalveZo.Common.UI
{
    // Allows to update the collection in another thread without having to use View.Dispatcher.Invoke
    public partial class AsyncObservableCollection<T> : ObservableCollection<T>
    {
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (SynchronizationContext.Current == _synchronizationContext)
            {
                RaiseCollectionChanged(e);
            }
            else
            {
                // Send blocks the modifying thread until the handler has run on the stored
                // context, so notifications arrive in the same order as the changes.
                _synchronizationContext.Send(RaiseCollectionChanged, e);
            }
        }

        /// <summary>
        /// Has the single object parameter that SendOrPostCallback requires, so the event args
        /// travel as object and are cast back here.
        /// </summary>
        private void RaiseCollectionChanged(Object param)
        {
            base.OnCollectionChanged((NotifyCollectionChangedEventArgs)param);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (SynchronizationContext.Current == _synchronizationContext)
            {
                RaisePropertyChanged(e);
            }
            else
            {
                _synchronizationContext.Send(RaisePropertyChanged, e);
            }
        }

        private void RaisePropertyChanged(Object param)
        {
            base.OnPropertyChanged((PropertyChangedEventArgs)param);
        }
    }
}
