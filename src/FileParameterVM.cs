/*
 * View model wrapping one IAnalysisFile entry of a setup step: a file input, optionally with a
 * checkbox or a numeric parameter. Many setters write straight through to the wrapped config, so
 * the config follows edits made in the UI. The constructor copies the config's values in, mostly
 * into fields, so few notifications or side effects fire. Browse requests and file-value changes
 * go back to the owner through the two callbacks given at construction. IsHint and IsInbred set
 * each other so that one ends up the negation of the other.
 */
using AGATHA_Library;
using AGATHA_Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace AGATHA_AnalysisSetup
{
    public class FileParameterVM : BaseVM
    {
        private readonly IAnalysisFile _fileConfig;
        private readonly Action<FileParameterVM> _onBrowse;
        /// <summary>
        /// Invoked from Value's setter after the new value is stored and announced, but before it
        /// is written to the config.
        /// </summary>
        private readonly Action<FileParameterVM> _onValueChanged;

        private string _name;
        private string _singleName;
        private bool _enabled;
        private string _extensions;
        private bool _isHints;
        private bool _isInbred;
        private bool _showCheckbox;
        private bool _defaultChecked;
        private bool _isChecked;
        private string _checkboxText;
        private string _valueType;
        private string _parameterValue;
        private bool _hasError;
        private string _message;
        private double _defaultValue;
        private string _value;

        public List<string> FileNames { get; set; }
        /// <summary>
        /// True whenever FileNames holds a list, even an empty one.
        /// </summary>
        public bool IsComboBox => FileNames != null;

        public ICommand BrowseCommand { get; private set; }
        public ICommand ClearCommand { get; private set; }

        public string Name
        {
            get => _name;
            // Name, SingleName and Extensions push to the config but raise no PropertyChanged.
            set { _name = value; _fileConfig.Name = value; }
        }

        public string SingleName
        {
            get => _singleName;
            set { _singleName = value; _fileConfig.SingleName = value; }
        }

        public string Description { get; set; }
        public bool Required { get; set; }

        public bool Enabled
        {
            get => _enabled;
            set { _enabled = value; OnPropertyChanged("Enabled"); _fileConfig.Enabled = _enabled; }
        }

        public bool IsExpanded { get; set; }

        public string Extensions
        {
            get => _extensions;
            set { _extensions = value; _fileConfig.Extensions = value; }
        }

        public string StepType { get; }
        public string PreviousValue { get; set; }
        public bool IsVisible { get; set; }
        /// <summary>
        /// Compares strings: because PreviousValue is the file name loaded in the constructor,
        /// clearing the value and re-entering the same path makes this false again.
        /// </summary>
        public bool HasChanged => PreviousValue != Value;

        public bool IsHintOrInbred { get; set; }

        public bool IsHint
        {
            get => _isHints;
            set
            {
                // Extensions is reset on every set, true or false, while Name changes only when
                // turning on. The final step sets IsInbred to the opposite value once, and
                // IsInbred's setter, finding _callback false, resets it to true instead of calling
                // back. Example: IsHint = true leaves IsInbred false and _callback true, while
                // IsHint = false makes IsInbred true, which renames the entry to read-inbred.
                _isHints = value;
                OnPropertyChanged(nameof(IsHint));
                if (_isHints)
                {
                    Name = "genotypes";
                    OnPropertyChanged(nameof(IsHint));
                }
                Extensions = "All (*.txt,*.tsv)|*.txt;*.tsv|Text (*.txt)|*.txt|Tab Separated (*.tsv)|*.tsv";
                _fileConfig.Name = Name;
                _fileConfig.Extensions = Extensions;
                _fileConfig.IsHint = _isHints;
                if (_callback) { _callback = false; IsInbred = !_isHints; }
                else _callback = true;
            }
        }

        public bool IsInbred
        {
            get => _isInbred;
            set
            {
                _isInbred = value;
                OnPropertyChanged(nameof(IsInbred));
                // Unlike IsHint, Extensions changes here only when turning on.
                if (_isInbred)
                {
                    Name = "read-inbred";
                    Extensions = "All (*.txt,*.tsv)|*.txt;*.tsv|Text (*.txt)|*.txt|Tab Separated (*.tsv)|*.tsv";
                }

                OnPropertyChanged(nameof(IsInbred));
                _fileConfig.Name = Name;
                _fileConfig.Extensions = Extensions;
                _fileConfig.IsInbred = _isInbred;
                if (_callback) { _callback = false; IsHint = !_isInbred; }
                else _callback = true;
            }
        }

        public bool ShowCheckbox
        {
            get => _showCheckbox;
            set { _showCheckbox = value; OnPropertyChanged("ShowCheckbox"); }
        }

        public bool DefaultChecked
        {
            get => _defaultChecked;
            set { _defaultChecked = value; OnPropertyChanged("DefaultChecked"); }
        }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                _isChecked = value;
                // Checking the box disables the file input and unchecking it enables it again; the
                // Enabled setter also writes through to the config.
                Enabled = !value;
                OnPropertyChanged("IsChecked");
                _fileConfig.IsChecked = _isChecked;
            }
        }

        public string CheckboxText
        {
            get => _checkboxText;
            set { _checkboxText = value; OnPropertyChanged("CheckboxText"); }
        }

        public string ValueType
        {
            get => _valueType;
            set { _valueType = value; OnPropertyChanged("ValueType"); }
        }

        public string ParameterValue
        {
            get => _parameterValue;
            set
            {
                double newValue;
                // Invalid text is kept as typed with HasError set, and the config keeps its last
                // valid number. Valid text is normalised through double.ToString, so "1.50" is
                // stored as "1.5".
                if (!IsParameterValid(value, out newValue))
                {
                    OnPropertyChanged("ParameterValue");
                    HasError = true;
                    _parameterValue = value;
                    return;
                }

                HasError = false;
                _parameterValue = newValue.ToString();
                _fileConfig.ParameterValue = newValue;
                OnPropertyChanged("ParameterValue");
            }
        }

        /// <summary>
        /// Parsing uses the current culture, and both bounds are inclusive: with MinValue 0 and
        /// MaxValue 1, "1" passes and "1.2" fails. Each failure sets Message before returning
        /// false.
        /// </summary>
        private bool IsParameterValid(string value, out double convertedValue)
        {
            double parsed;
            if (!double.TryParse(value ?? string.Empty, out parsed))
            {
                Message = $"{Description}: Value is either empty or not an number.";
                convertedValue = 0;
                return false;
            }
            if (parsed < MinValue || parsed > MaxValue)
            {
                Message = $"{Description}: Value out of range.\nValid range is from {MinValue} to {MaxValue}.";
                convertedValue = double.Parse(value ?? "0");
                return false;
            }
            convertedValue = parsed;
            return true;
        }

        public bool HasError
        {
            get => _hasError;
            set { _hasError = value; OnPropertyChanged("HasError"); }
        }

        public string Message
        {
            get => _message;
            set { _message = value; OnPropertyChanged("Message"); }
        }

        public double DefaultValue
        {
            get => _defaultValue;
            set { _defaultValue = value; OnPropertyChanged("DefaultValue"); }
        }

        public double MinValue { get; set; }
        public double MaxValue { get; set; }
        public string ControlType { get; set; }



        /// <summary>
        /// Starts true, so the first IsHint or IsInbred set triggers its counterpart exactly once
        /// and the toggle returns to true afterwards.
        /// </summary>
        private bool _callback = true;

        public FileParameterVM(
            IAnalysisFile fileConfig,
            string stepType,
            Action<FileParameterVM> onBrowse,
            Action<FileParameterVM> onValueChanged)
        {
            _fileConfig = fileConfig;
            _onBrowse = onBrowse;
            _onValueChanged = onValueChanged;
            StepType = stepType;

            // These four go through setters and are written back to the config unchanged, and
            // Enabled raises a notification. The remaining values are copied into fields or
            // auto-properties directly.
            Name = fileConfig.Name;
            SingleName = fileConfig.SingleName;
            Description = fileConfig.Display;
            Extensions = fileConfig.Extensions;
            Required = fileConfig.Required;
            Enabled = fileConfig.Enabled;
            IsVisible = fileConfig.Visible;
            // Set on the field so the value-changed callback does not fire during construction;
            // PreviousValue then keeps the loaded file name as the baseline for HasChanged.
            _value = fileConfig.FileName;
            PreviousValue = Value;

            BrowseCommand = new GenericCommand(OnBrowse, true);
            // Clearing runs the full Value setter: notification, callback, then a null written to
            // the config.
            ClearCommand = new GenericCommand(() => Value = null, true);

            IsHintOrInbred = fileConfig.IsHintOrInbred;
            // Loaded into fields, which skips the mutual-toggle setters and the renaming they do.
            _isHints = fileConfig.IsHint;
            _isInbred = fileConfig.IsInbred;
            _showCheckbox = fileConfig.ShowCheckbox;
            _checkboxText = fileConfig.CheckboxText;
            _defaultChecked = fileConfig.DefaultChecked;
            _defaultValue = fileConfig.DefaultValue;

            _valueType = fileConfig.ValueType;
            _parameterValue = fileConfig.ParameterValue.ToString();
            _isChecked = fileConfig.IsChecked;
            MinValue = fileConfig.MinValue;
            MaxValue = fileConfig.MaxValue;
            ControlType = fileConfig.ControlType;
        }

        public string Value
        {
            get => _value;
            set
            {
                // An equal value returns here, so neither the callback nor the config write runs.
                if (_value == value) return;
                _value = value;
                OnPropertyChanged("Value");
                SelectionFileNameChanged();
                _fileConfig.FileName = value;
            }
        }

        private void OnBrowse()
        {
            // Either callback may be null, in which case browsing or value changes simply go
            // unreported.
            _onBrowse?.Invoke(this);
        }

        private void SelectionFileNameChanged()
        {
            _onValueChanged?.Invoke(this);
        }
    }
}
