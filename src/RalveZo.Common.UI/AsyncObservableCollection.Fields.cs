using System.Collections.Generic;
using System.Threading;

namespace RalveZo.Common.UI
{
    public partial class AsyncObservableCollection<T>
    {
        // the context of the thread that made the collection: changes are raised there
        private readonly SynchronizationContext _synchronizationContext = SynchronizationContext.Current;

        public AsyncObservableCollection()
        {
        }

        public AsyncObservableCollection(IEnumerable<T> items) : base(items)
        {
        }
    }
}
