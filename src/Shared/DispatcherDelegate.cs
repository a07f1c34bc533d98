namespace Shared
{
    /// <summary>
    /// A parameterless action handed to a Dispatcher.
    /// </summary>
    public delegate void DispatcherDelegate();
}
