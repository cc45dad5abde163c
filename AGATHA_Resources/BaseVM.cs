using System.ComponentModel;

namespace AGATHA_Resources
{
    /// <summary>
    /// Base of every view model: raises PropertyChanged for the property names it is given.
    /// </summary>
    public class BaseVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised after a bindable property has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged once for each of the given property names, in order.
        /// </summary>
        protected void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (var propertyName in propertyNames)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
