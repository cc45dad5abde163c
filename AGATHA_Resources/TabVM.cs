using System.Windows;

namespace AGATHA_Resources
{
    /// <summary>
    /// View model of a tab of the suite: a header, an active flag, and a view that is created
    /// once, on first use, with this view model as its DataContext.
    /// </summary>
    public abstract class TabVM : DisposableVM
    {
        private bool _isActive;
        private FrameworkElement _view;

        /// <summary>
        /// Initializes a tab with the given header.
        /// </summary>
        protected TabVM(string header)
        {
            Header = header;
        }

        /// <summary>
        /// Gets the tab's header text.
        /// </summary>
        public string Header { get; }

        /// <summary>
        /// Gets or sets whether the tab is the one in front.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                _isActive = value;
                OnPropertyChanged(nameof(IsActive));
            }
        }

        /// <summary>
        /// Gets the tab's view, created on first use with this view model as its DataContext.
        /// </summary>
        public FrameworkElement View
        {
            get
            {
                if (_view == null)
                {
                    _view = CreateView();
                    _view.DataContext = this;
                }
                return _view;
            }
        }

        /// <summary>
        /// Creates the tab's view.
        /// </summary>
        protected abstract FrameworkElement CreateView();
    }
}
