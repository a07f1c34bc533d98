using System;

namespace Shared.Event
{
    /// <summary>
    /// Event data carrying one value.
    /// </summary>
    public class TEventArgs<T> : EventArgs
    {
        public T Value { get; private set; }

        public TEventArgs(T value)
        {
            Value = value;
        }
    }
}
