/*
 * Attached to an Entry, this behavior follows the entry's binding context. It subscribes to
 * ErrorsChanged on a context that implements INotifyDataErrorInfo and drops its subscription on
 * the previous context. When the errors for PropertyName change, it takes the first error key and
 * maps it through ErrorMessages. On the main thread it then places one shared label right after
 * the entry in the entry's parent layout, or removes the label once no error is left.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace FlightStatusApp.Model.Validation
{
    /// <summary>
    /// Shows the message of the bound view model's current error for PropertyName in a label
    /// under the entry, and removes it once the value is valid.
    /// </summary>
    public class EntryValidationBehavior : Behavior<Entry>
    {
        private Entry _entry;
        private INotifyDataErrorInfo _viewModel;
        /// <summary>
        /// A single label is reused for every error, so at most one message shows under the entry.
        /// </summary>
        private readonly Label _errorLabel = new Label();

        public string PropertyName { get; set; }
        public Color ErrorTextColor { get; set; } = Color.Red;
        public Color ErrorBackgroundColor { get; set; } = Color.Transparent;
        public double ErrorFontSize { get; set; } = 12;
        public FontAttributes ErrorFontAttributes { get; set; }

        /// <summary>
        /// Display texts keyed by the validation attributes' ErrorMessage.
        /// </summary>
        public Dictionary<string, string> ErrorMessages { get; set; } = new Dictionary<string, string>();

        protected override void OnAttachedTo(Entry entry)
        {
            base.OnAttachedTo(entry);
            _entry = entry;
            entry.BindingContextChanged += OnEntryBindingContextChanged;
            // Runs once for a binding context set before attaching, because the event only reports
            // later changes.
            OnEntryBindingContextChanged(entry, null);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.BindingContextChanged -= OnEntryBindingContextChanged;
            // Unsubscribes from the current view model so that it stops calling this behavior.
            SetViewModel(null);
            _entry = null;
            base.OnDetachingFrom(entry);
        }

        private void OnEntryBindingContextChanged(object sender, System.EventArgs args)
        {
            SetViewModel(_entry.BindingContext as INotifyDataErrorInfo);
        }

        private void SetViewModel(INotifyDataErrorInfo viewModel)
        {
            if (_viewModel != null)
            {
                _viewModel.ErrorsChanged -= OnErrorsChanged;
            }
            _viewModel = viewModel;
            if (_viewModel != null)
            {
                _viewModel.ErrorsChanged += OnErrorsChanged;
            }
        }

        private void OnErrorsChanged(object sender, DataErrorsChangedEventArgs args)
        {
            // Changes to other properties are ignored.
            if (args.PropertyName != PropertyName)
            {
                return;
            }
            // The first error key, or null when the list is empty, in which case ShowError removes
            // the label.
            string error = _viewModel.GetErrors(PropertyName).Cast<string>().FirstOrDefault();
            // The label is changed on the main thread, whichever thread raised ErrorsChanged.
            Device.BeginInvokeOnMainThread(() => ShowError(error));
        }

        private void ShowError(string error)
        {
            // Only a parent that is a Layout<View>, such as a StackLayout, can take the label;
            // with any other parent nothing is shown.
            var parent = _entry?.Parent as Layout<View>;
            if (parent == null)
            {
                return;
            }
            if (error == null)
            {
                parent.Children.Remove(_errorLabel);
                return;
            }
            string message;
            // A key that has no entry in ErrorMessages is shown as it is.
            _errorLabel.Text = ErrorMessages != null && ErrorMessages.TryGetValue(error, out message) ? message : error;
            _errorLabel.TextColor = ErrorTextColor;
            _errorLabel.BackgroundColor = ErrorBackgroundColor;
            _errorLabel.FontSize = ErrorFontSize;
            _errorLabel.FontAttributes = ErrorFontAttributes;
            if (!parent.Children.Contains(_errorLabel))
            {
                // Placed right after the entry: with the entry at index 2, the label goes to index
                // 3.
                parent.Children.Insert(parent.Children.IndexOf(_entry) + 1, _errorLabel);
            }
        }
    }
}
