using System.ComponentModel;

namespace Shared.Base
{
    /// <summary>
    /// Base of the bindable classes: announces changed properties by name.
    /// </summary>
    public class BasePropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged once for each name, in the order given.
        /// </summary>
        protected void RaisePropertyChanged(params string[] propertyNames)
        {
            var handler = PropertyChanged;
            if (handler == null)
                return;
            foreach (var name in propertyNames)
                handler(this, new PropertyChangedEventArgs(name));
        }
    }
}
