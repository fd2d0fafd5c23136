/*
 * Restricts what can be typed or pasted into the control's text boxes to a fixed character set of
 * at most 100 characters. It pushes a box's text to its binding source only after Enter, Tab or
 * loss of focus, and only if keys were pressed and the text differs from the last pushed value.
 * Each box is tracked by its string Tag in two dictionaries, which are first filled on focus or on
 * the first key.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace MCD200Report.View.Dialogs {
    /// <summary>
    /// Логика взаимодействия для ReportSettingsAreaView.xaml
    /// </summary>
    public partial class ReportSettingsAreaView : UserControl {
        /// <summary>
        /// Per Tag: true once a key other than Enter or Tab is released, false again after a push.
        /// </summary>
        private Dictionary<string, bool> _controlsWithKeyPressed;
        /// <summary>
        /// Per Tag: the text at first focus or at the last push, compared with the current text to
        /// skip unchanged commits.
        /// </summary>
        private Dictionary<string, string> _controlsText;

        public ReportSettingsAreaView() {
            _controlsWithKeyPressed = new Dictionary<string, bool>();
            _controlsText = new Dictionary<string, string>();
            InitializeComponent();
        }

        /// <summary>
        /// Запрет ввода букв кириллицы, латиницы, цифр и выбранных символов за исключением '\' & '_'.
        /// </summary>
        private void TextBox_PreviewTextInputs(object sender, TextCompositionEventArgs e) {
            // Setting Handled rejects the typed chunk when it fails validation.
            e.Handled = !Validate(e.Text);
        }

        private void OnPaste(object sender, DataObjectPastingEventArgs e) {
            bool isText = e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true);
            if (!isText) return;

            string text = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;
            if (string.IsNullOrEmpty(text))
                return;

            //замена вводимого значения на пустую строку
            if (!Validate(text)) {
                // Swapping in an empty text object makes the paste insert nothing instead of the
                // rejected text.
                var dataObject = new DataObject();
                dataObject.SetData(DataFormats.Text, string.Empty);
                e.DataObject = dataObject;
            }
        }

        /// <summary>
        /// Проверка вводимого значения на соответствие правилам проверки.
        /// </summary>
        /// <param name="text">Введёное или вставляемое в поле значение.</param>
        /// <returns></returns>
        private bool Validate(string text) {
            var regularExpChosenSymbols =
                new Regex(@"[A-Za-zА-Яа-яёЁ0-9!«»#№%:?&;^*()\-_+=\|/'"".,\s]*");
            Match match = regularExpChosenSymbols.Match(text);

            // The match must equal the whole text, so one disallowed character fails it: for "ab<"
            // the match is "ab", which differs from the text, so the result is false.
            return ((text.Length <= 100) && match.Success && match.Value == text);
        }

        public Dictionary<string, bool> ControlsWithKeyPressed {
            get { return _controlsWithKeyPressed; }
        }

        public Dictionary<string, string> ControlsText {
            get { return _controlsText; }
        }

        private void OnKeyUp(object sender, KeyEventArgs e) {
            var control = sender as TextBox;
            string strKey = (string)control.Tag;
            // Enter and Tab commit the text; any other key only marks the box as edited.
            if (e.Key == Key.Return || e.Key == Key.Tab) {
                if (ControlsWithKeyPressed.ContainsKey(strKey) && ControlsWithKeyPressed[strKey] &&
                    ControlsText[strKey] != control.Text) {
                    ControlsText[strKey] = control.Text;
                    ControlsWithKeyPressed[strKey] = false;
                    FireTextChanged(sender);
                }
            } else {
                // Adding the text entry here keeps both dictionaries holding the same Tags, which
                // the commit checks rely on.
                ControlsWithKeyPressed[strKey] = true;
                if (!ControlsText.ContainsKey(strKey)) {
                    ControlsText[strKey] = string.Empty;
                }
            }
        }

        private void OnLostFocus(object sender, RoutedEventArgs e) {
            var control = sender as TextBox;
            string strKey = (string)control.Tag;
            // The same commit rule as for Enter and Tab, so leaving the box also saves an edit.
            if (ControlsWithKeyPressed.ContainsKey(strKey) && ControlsWithKeyPressed[strKey]
                && ControlsText[strKey] != control.Text) {
                ControlsText[strKey] = control.Text;
                ControlsWithKeyPressed[strKey] = false;
                FireTextChanged(sender);
            }
        }

        private void FireTextChanged(object sender) {
            var control = sender as TextBox;
            // A box without a binding on Text is skipped.
            var binding = control.GetBindingExpression(TextBox.TextProperty);
            if (binding == null) return;
            binding.UpdateSource();
        }

        private void OnGotFocus(object sender, RoutedEventArgs e) {
            var control = sender as TextBox;
            string strKey = (string)control.Tag;
            // The first focus records the starting text; later focuses keep the stored value.
            if (!ControlsText.ContainsKey(strKey)) {
                ControlsText[strKey] = control.Text;
                ControlsWithKeyPressed[strKey] = false;
            }
        }
    }
}
