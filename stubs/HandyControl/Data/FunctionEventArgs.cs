// Stand-in for HandyControl (not served by any registry here): event data carrying one value.
using System;

namespace HandyControl.Data
{
    /// <summary>
    /// Event data that carries the value the event is about.
    /// </summary>
    public class FunctionEventArgs<T> : EventArgs
    {
        public FunctionEventArgs(T info)
        {
            Info = info;
        }

        public T Info { get; }
    }
}
