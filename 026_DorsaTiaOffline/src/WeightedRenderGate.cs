using System.Collections.Generic;
using System.Threading.Tasks;

namespace DorsaTia.Offline
{
    /// <summary>
    /// Permit pool for tile renders.
    ///
    /// A waiter is charged its cost, clamped to the range 1..capacity, and is
    /// admitted in FIFO order once the remaining budget covers that charge.
    /// </summary>
    internal sealed class WeightedRenderGate
    {
        private int capacity;
        private int available;
        private readonly object gate = new object();
        /// <summary>
        /// Strict FIFO: a waiter at the head that cannot fit blocks cheaper waiters behind it, so
        /// large requests are not starved.
        /// </summary>
        private readonly Queue<Waiter> waiting = new Queue<Waiter>();

        public WeightedRenderGate(int capacity)
        {
            this.capacity = capacity < 1 ? 1 : capacity;
            this.available = this.capacity;
        }

        public int Capacity
        {
            get
            {
                lock (gate)
                {
                    return capacity;
                }
            }
        }

        /// <summary>
        /// Waits for render slots. The returned value is the number of permits
        /// charged; hand it to <see cref="Release"/> when done.
        /// </summary>
        public Task<int> WaitAsync(int cost)
        {
            lock (gate)
            {
                // The fast path applies only when nobody is queued, so a new cheap request cannot
                // overtake a waiting one.
                if (waiting.Count == 0)
                {
                    int immediate = Clamp(cost);
                    if (immediate <= available)
                    {
                        available -= immediate;
                        return Task.FromResult(immediate);
                    }
                }

                // The raw cost is stored and clamped only at grant time, so a later SetCapacity
                // changes what this waiter is charged.
                Waiter waiter = new Waiter { Cost = cost };
                waiting.Enqueue(waiter);
                return waiter.Completion.Task;
            }
        }

        /// <summary>
        /// The whole pool. A waiter only gets it once nothing else is running.
        /// </summary>
        public Task<int> WaitForExclusiveAsync()
        {
            // int.MaxValue clamps to the current capacity, so this waiter needs every permit to be
            // free.
            return WaitAsync(int.MaxValue);
        }

        /// <summary>
        /// Pass back the exact value WaitAsync returned. Zero or a negative value is ignored.
        /// </summary>
        public void Release(int charged)
        {
            if (charged <= 0)
            {
                return;
            }

            lock (gate)
            {
                available += charged;
                GrantWaiting();
            }
        }

        /// <summary>
        /// Resizes the budget at runtime. In-flight renders keep the permits
        /// they charged; only new admissions see the new budget.
        /// </summary>
        public void SetCapacity(int newCapacity)
        {
            if (newCapacity < 1)
            {
                newCapacity = 1;
            }

            lock (gate)
            {
                if (newCapacity == capacity)
                {
                    return;
                }

                // Shifts the free count by the change in capacity. When the budget shrinks,
                // permits held by running renders stay counted, and new admissions wait until
                // enough are released.
                available += newCapacity - capacity;
                capacity = newCapacity;
                GrantWaiting();
            }
        }

        private void GrantWaiting()
        {
            while (waiting.Count > 0)
            {
                Waiter next = waiting.Peek();
                int charge = Clamp(next.Cost);
                if (charge > available)
                {
                    return;
                }

                waiting.Dequeue();
                available -= charge;
                next.Completion.TrySetResult(charge);
            }
        }

        /// <summary>
        /// Keeps every charge between 1 and the current capacity, so even a zero-cost request takes
        /// a permit and no request can exceed the pool.
        /// </summary>
        private int Clamp(int cost)
        {
            if (cost < 1)
            {
                return 1;
            }

            return cost > capacity ? capacity : cost;
        }

        private sealed class Waiter
        {
            public int Cost;

            /// <summary>
            /// Completes asynchronously because grants happen while the gate lock is held.
            /// </summary>
            public readonly TaskCompletionSource<int> Completion =
                new TaskCompletionSource<int>(
                    TaskCreationOptions.RunContinuationsAsynchronously);
        }
    }
}
