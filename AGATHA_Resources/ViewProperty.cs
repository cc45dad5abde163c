using System;

namespace AGATHA_Resources
{
    /// <summary>
    /// One value shared by several view models. Each holder sees the same value and is told
    /// through PropertyChanged when it changes.
    /// </summary>
    public class ViewProperty<T>
    {
        private T _property;

        /// <summary>
        /// Initializes the value with default(T).
        /// </summary>
        public ViewProperty()
        {
        }

        /// <summary>
        /// Initializes the value with the given one.
        /// </summary>
        public ViewProperty(T initialValue)
        {
            _property = initialValue;
        }

        /// <summary>
        /// Raised after the value has changed.
        /// </summary>
        public event Action PropertyChanged;

        /// <summary>
        /// Gets or sets the value. Setting a value equal to the current one raises nothing.
        /// </summary>
        public T Property
        {
            get { return _property; }
            set
            {
                if (Equals(_property, value))
                    return;
                _property = value;
                PropertyChanged?.Invoke();
            }
        }
    }
}
