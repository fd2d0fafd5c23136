/*
 * Code-behind for two boundary text boxes, upper and lower, that filters pasted text and commits
 * typed values to the view model. Pasted text made of anything other than digits, dots and minus
 * signs is swapped for empty text. Pressing Return or Tab, or leaving a box, pushes its text into
 * the binding source and then calls a handler on the DataContext. On initialization the control
 * also places itself in a static property of ChartAreaViewModel.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MCD200Report.ViewModel;

namespace MCD200Report.View
{
    public partial class OutOfRangeAreaView : UserControl
    {
        public OutOfRangeAreaView()
        {
            InitializeComponent();

            // Registering here means every paste into either box passes through OnPaste before any
            // text is inserted.
            DataObject.AddPastingHandler(UpperBoundary, OnPaste);
            DataObject.AddPastingHandler(LowerBoundary, OnPaste);
        }

        private void FrameworkElement_OnInitialized(object sender, EventArgs e)
        {
            // Shared static state: this instance becomes reachable from ChartAreaViewModel, with
            // sender cast back to this view type.
            ChartAreaViewModel.OutOfRangeAreaView = (OutOfRangeAreaView)sender;
        }

        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // With dynamic, the method is looked up by name on the runtime DataContext type.
            dynamic viewModel = DataContext;

            if (viewModel != null)
            {
                viewModel.OnPreviewTextInput(sender, e);
            }
        }

        private static bool IsTextAllowed(string text)
        {
            var regex = new Regex("[0-9.-]+");
            Match m = regex.Match(text);
            // Requiring the first match to equal the whole text rejects mixed input: "12.5"
            // passes, but "12a" matches only "12" and fails.
            return m.Success && m.Value == text;
        }

        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            var isText = e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true);
            // Non-text or empty clipboard data is left alone and pastes as usual.
            if (!isText) return;

            var text = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;
            if (string.IsNullOrEmpty(text)) return;

            if (!IsTextAllowed(text))
            {
                var data = new DataObject();
                data.SetData(DataFormats.Text, string.Empty);
                // Swapping in an empty Text object makes the paste insert nothing.
                e.DataObject = data;
            }
        }

        private void OnUpperBoundaryKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || Key.Tab == e.Key)
            {
                var binding = UpperBoundary.GetBindingExpression(TextBox.TextProperty);
                if (binding != null)
                {
                    // The source is updated first so the view model handler reads the newly typed
                    // value.
                    binding.UpdateSource();

                    dynamic viewModel = DataContext;

                    if (viewModel != null)
                    {
                        viewModel.OnUpperBoundaryEnterKey(sender, e);
                    }
                }

                if (e.Key == Key.Tab)
                {
                    // Tab moves focus explicitly from the upper box to the lower box.
                    LowerBoundary.Focus();
                }
            }
        }

        private void OnLowerBoundaryKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                var binding = LowerBoundary.GetBindingExpression(TextBox.TextProperty);
                if (binding != null)
                {
                    binding.UpdateSource();

                    dynamic viewModel = DataContext;

                    if (viewModel != null)
                    {
                        viewModel.OnLowerBoundaryEnterKey(sender, e);
                    }
                }
            }
        }

        private void OnUpperBoundaryLostFocus(object sender, RoutedEventArgs e)
        {
            var binding = UpperBoundary.GetBindingExpression(TextBox.TextProperty);
            if (binding != null)
            {
                binding.UpdateSource();

                dynamic viewModel = DataContext;

                if (viewModel != null)
                {
                    // No key is involved here, so EventArgs.Empty goes in place of key arguments.
                    viewModel.OnUpperBoundaryEnterKey(sender, EventArgs.Empty);
                }
            }
        }

        private void OnLowerBoundaryLostFocus(object sender, RoutedEventArgs e)
        {
            var binding = LowerBoundary.GetBindingExpression(TextBox.TextProperty);
            if (binding != null)
            {
                binding.UpdateSource();

                dynamic viewModel = DataContext;

                if (viewModel != null)
                {
                    viewModel.OnLowerBoundaryEnterKey(sender, EventArgs.Empty);
                }
            }
        }
    }
}
