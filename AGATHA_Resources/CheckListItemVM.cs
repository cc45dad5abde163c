namespace AGATHA_Resources
{
    /// <summary>
    /// One named entry of a check list.
    /// </summary>
    public class CheckListItemVM : BaseVM
    {
        private bool _isChecked;

        /// <summary>
        /// Initializes an unchecked entry with the given name.
        /// </summary>
        public CheckListItemVM(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Gets the entry's name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets or sets whether the entry is checked.
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }
    }
}
