/*
 * View models for editing analysis thresholds, each wrapping its own clone of a Threshold. The
 * base class exposes the threshold's text fields, remembers the starting value, holds an error
 * message, and hands itself to an owner callback whenever CurrentValue changes. Subclasses pick a
 * list kind from DataType, validate numeric input against Min and Max, or open dialogs through
 * IDialogService and write the result back. A change always flows from the CurrentValue setter to
 * OnCurrentValueChanged, where subclasses validate, and then to the base hook that calls the
 * owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using AGATHA_Library;
using AGATHA_Resources;

namespace AGATHA_AnalysisSetup
{
    #region Abstract threshold item class

    public abstract class ThresholdBaseVm : BaseVM
    {
        /// <summary>
        /// Owner callback given this view model after each value change; it may be null, so the
        /// call uses ?.Invoke.
        /// </summary>
        private readonly Action<ThresholdBaseVm> _onValueChanged;

        protected Threshold _threshold;

        public ICommand ResetDefaultCommand { get; }

        public ThresholdBaseVm(Threshold threshold, Action<ThresholdBaseVm> onValueChanged)
        {
            // All edits go to the cloned object, and GetThreshold returns that same instance.
            _threshold = threshold.Clone();
            _onValueChanged = onValueChanged;
            // Snapshot used by HasChanged; FloatThresholdVm replaces it with a normalized number.
            OriginalValue = _threshold.Value;
            ResetDefaultCommand = new GenericCommand(ResetToDefault, true);
        }

        public abstract ThresholdTypeEnum ThresholdType { get; }

        public bool IsVisible { get { return _threshold.IsVisible; } }

        public string Name { get { return _threshold.Name; } }

        public string Display { get { return _threshold.Display; } }

        public string Description { get { return _threshold.Description; } }

        public string DefaultValue { get { return _threshold.Default; } }

        public virtual string CurrentValue
        {
            get { return _threshold.Value; }
            set
            {
                // Assigning the same string does nothing, so no notification and no callback;
                // otherwise it stores, notifies, then runs the change hook.
                if (_threshold.Value == value)
                    return;
                _threshold.Value = value;
                OnPropertyChanged(nameof(CurrentValue));
                OnCurrentValueChanged(value);
            }
        }

        public string OriginalValue { get; set; }

        private string _errorMessage;
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                if (_errorMessage == value)
                    return;
                _errorMessage = value;
                // HasError is derived from this field, so both names are raised; null means no
                // error.
                OnPropertyChanged(nameof(ErrorMessage), nameof(HasError));
            }
        }

        public bool HasError { get { return _errorMessage != null; } }

        protected virtual void OnCurrentValueChanged(string newValue)
        {
            _onValueChanged?.Invoke(this);
        }

        /// <summary>
        /// Goes through the virtual CurrentValue setter, so a subclass's validation and the owner
        /// callback run for a reset too.
        /// </summary>
        protected virtual void ResetToDefault()
        {
            CurrentValue = DefaultValue;
        }

        public virtual Threshold GetThreshold()
        {
            return _threshold;
        }

        /// <summary>
        /// Plain string comparison, so "1.5" against "1.50" counts as changed.
        /// </summary>
        public bool HasChanged { get { return CurrentValue != OriginalValue; } }
    }

    #endregion

    #region List threshold view model

    public class ListThresholdVm : ThresholdBaseVm
    {
        public List<Item> ListItems { get; } = new List<Item>();

        public ListThresholdVm(Threshold threshold, Action<ThresholdBaseVm> onValueChanged) 
            : base(threshold, onValueChanged)
        {
            // DataType is matched case-insensitively; any other value makes the constructor throw
            // NotSupportedException.
            if (threshold.DataType.Equals("list-single", StringComparison.OrdinalIgnoreCase))
            {
                ThresholdType = ThresholdTypeEnum.ListSingle;
            }
            else if (threshold.DataType.Equals("list-multi", StringComparison.OrdinalIgnoreCase))
            {
                ThresholdType = ThresholdTypeEnum.ListMultiple;
            }
            else if (threshold.DataType.StartsWith("list-all", StringComparison.OrdinalIgnoreCase))
            {
                ThresholdType = ThresholdTypeEnum.ListAll;
            }
            else
            {
                throw new NotSupportedException($"The threshold type \"{threshold.DataType}\" is not supported for ListThreshold.");
            }
            // An option starts checked only when it equals the whole current value, ignoring case.
            foreach (var l in threshold.ListOptions)
            {
                ListItems.Add(new Item(l, l.Equals(CurrentValue, StringComparison.OrdinalIgnoreCase)));
            }
        }

        /// <summary>
        /// Get-only override, assigned once in the constructor above.
        /// </summary>
        public override ThresholdTypeEnum ThresholdType { get; }

        public class Item
        {
            public string Name { get; private set; }
            public bool IsChecked { get; set; }
            public Item(string name, bool isChecked)
            {
                Name = name;
                IsChecked = isChecked;
            }
        }
    }

    public class ListAllThresholdVm : ListThresholdVm
    {
        private readonly IDialogService _dialogService;
        public ICommand ChangeOrderCommand { get; private set; }

        public ListAllThresholdVm(Threshold threshold, Action<ThresholdBaseVm> onValueChanged,
            IDialogService dialogService) : base(threshold, onValueChanged)
        {
            _dialogService = dialogService;
            ChangeOrderCommand = new GenericCommand(OnChangeOrder, true);
        }

        private void OnChangeOrder()
        {
            // The current value is split on commas only, and the pieces are handed to the ordering
            // control.
            ListOrderConfigControl content = new ListOrderConfigControl(CurrentValue.Split(','));
            if (_dialogService.ShowDialog("Change the Priority Order", content, DialogButtons.OkCancel, 300, 350, true, true, false))
            {
                // Runs only when ShowDialog returns true; names in their new order are joined with
                // ", ", so B then A gives "B, A".
                CurrentValue = string.Join(", ", content.OrderItList.Select(item => item.Name).ToList());
            }
        }
    }

    #endregion

    #region Float threshold view model

    public class FloatThresholdVm : ThresholdBaseVm
    {
        private string _currentValue;

        public override ThresholdTypeEnum ThresholdType => ThresholdTypeEnum.Float;

        public FloatThresholdVm(Threshold threshold, Action<ThresholdBaseVm> onValueChanged) 
            : base(threshold, onValueChanged)
        {
            Operands = threshold.Operands;
            Operand = threshold.Operand;

            //check values
            if (!string.IsNullOrWhiteSpace(threshold.Value) && Utils.TryParseFloat(threshold.Value, out float orgValue))
            {
                OriginalValue = orgValue.ToString();
            }
            else
            {
                OriginalValue = null;
            }
            // The displayed text is kept apart from _threshold.Value, which only changes when
            // OnCurrentValueChanged accepts the input.
            _currentValue = OriginalValue;
        }

        public List<string> Operands { get; private set; }
        public string Operand
        {
            get { return _threshold.Operand; }
            set
            {
                if (_threshold.Operand == value)
                    return;
                _threshold.Operand = value;
                OnPropertyChanged(nameof(Operand));
            }
        }

        protected override void OnCurrentValueChanged(string newValue)
        {
            // check valid
            string err = null;
            // Input must be non-blank, pass IsNumber, and parse both as a float for the range
            // check and as a decimal for storage.
            if (!string.IsNullOrWhiteSpace(newValue) && IsNumber(newValue) && float.TryParse(newValue, out float value) &&
                decimal.TryParse(newValue, System.Globalization.NumberStyles.Float, null, out decimal decimalValue))
            {
                // A NaN Min or Max means no bound on that side; with Min 0, "-1" gives "Value
                // cannot be less than 0" and leaves the stored value unchanged.
                if (!float.IsNaN(_threshold.Min) && value < _threshold.Min)
                {
                    err = "Value cannot be less than " + _threshold.Min;
                }
                else if (!float.IsNaN(_threshold.Max) && value > _threshold.Max)
                {
                    err = "Value cannot be greater than " + _threshold.Max;
                }
                else
                {
                    // Stored with the English culture whatever the user's culture; "2.50" is kept
                    // as "2.50".
                    _threshold.Value = decimalValue.ToString(Utils.EnglishCulture);
                }
            }
            else
            {
                err = "Please enter a valid value";
            }

            ErrorMessage = err;
            // The owner callback fires for invalid input too, after ErrorMessage has been updated.
            base.OnCurrentValueChanged(newValue);
        }

        static bool IsNumber(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            try
            {
                var matched = (new Regex(@"^[-+]?[0-9]*\.?\,?[0-9]+$")).Matches(value).Count;
                if (matched != 0)
                    return true;
                Convert.ToDouble(value);

                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Only the local text changes here, and validation runs before the CurrentValue
        /// notification, so bindings see ErrorMessage already set.
        /// </summary>
        public override string CurrentValue
        {
            get { return _currentValue; }
            set
            {
                if (_currentValue == value)
                    return;
                _currentValue = value;
                OnCurrentValueChanged(value);
                OnPropertyChanged(nameof(CurrentValue));
            }
        }
    }

    #endregion

    #region Checklist threshold view model

    public class CheckListThresholdVm : ThresholdBaseVm
    {
        private readonly IDialogService _dialogService;
        public List<string> FullCheckList { get; private set; }

        public ICommand EditCommand { get; private set; }

        public CheckListThresholdVm(IDialogService dialogService, Threshold threshold, Action<ThresholdBaseVm> onValueChanged)
            : base(threshold, onValueChanged)
        {
            _dialogService = dialogService;

            // Blank options are dropped and the rest trimmed; a null ListOptions gives an empty
            // list.
            FullCheckList = threshold.ListOptions?.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim()).ToList()
                ?? new List<string>(0);

            EditCommand = new GenericCommand(() =>
            {                
                var content = new CheckListDialog(this);                
                // content.Update is called only when ShowDialog returns true.
                if (_dialogService.ShowDialog(this.Name, content, DialogButtons.OkCancel, 300, 300, true, true, false))
                {
                    content.Update();
                }
            }, true);
        }

        public override ThresholdTypeEnum ThresholdType => ThresholdTypeEnum.CheckList;
    }

    #endregion
}
