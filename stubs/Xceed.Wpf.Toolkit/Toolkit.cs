// Stand-in for the Xceed WPF toolkit (Xceed.Wpf.Toolkit, not served): plain controls that keep what
// is set or bound on them; nothing is drawn beyond their base WPF classes.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>Shows its content; IsBusy tells that work is going on.</summary>
    public class BusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register("IsBusy", typeof(bool), typeof(BusyIndicator));

        public bool IsBusy { get { return (bool)GetValue(IsBusyProperty); } set { SetValue(IsBusyProperty, value); } }
    }

    /// <summary>A colour with its name, as listed by a colour picker.</summary>
    public class ColorItem
    {
        public ColorItem(Color color, string name)
        {
            Color = color;
            Name = name;
        }

        public Color Color { get; set; }
        public string Name { get; set; }
    }

    /// <summary>Keeps the chosen colour and the colour lists offered.</summary>
    public class ColorPicker : Control
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(Color), typeof(ColorPicker), new FrameworkPropertyMetadata(Colors.Transparent, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty AvailableColorsProperty = DependencyProperty.Register(
            "AvailableColors", typeof(ObservableCollection<ColorItem>), typeof(ColorPicker));

        public static readonly DependencyProperty StandardColorsProperty = DependencyProperty.Register(
            "StandardColors", typeof(ObservableCollection<ColorItem>), typeof(ColorPicker));

        public Color SelectedColor { get { return (Color)GetValue(SelectedColorProperty); } set { SetValue(SelectedColorProperty, value); } }
        public ObservableCollection<ColorItem> AvailableColors { get { return (ObservableCollection<ColorItem>)GetValue(AvailableColorsProperty); } set { SetValue(AvailableColorsProperty, value); } }
        public ObservableCollection<ColorItem> StandardColors { get { return (ObservableCollection<ColorItem>)GetValue(StandardColorsProperty); } set { SetValue(StandardColorsProperty, value); } }
    }

    /// <summary>A button face (Content) with a drop-down part that is open while IsOpen.</summary>
    public class DropDownButton : ContentControl
    {
        public static readonly DependencyProperty DropDownContentProperty = DependencyProperty.Register(
            "DropDownContent", typeof(object), typeof(DropDownButton), new PropertyMetadata(OnDropDownContentChanged));

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            "IsOpen", typeof(bool), typeof(DropDownButton), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(DropDownButton));

        /// <summary>The drop-down part is a logical child, so its bindings see this control's DataContext.</summary>
        private static void OnDropDownContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (DropDownButton)d;
            button.RemoveLogicalChild(e.OldValue);
            button.AddLogicalChild(e.NewValue);
        }

        public object DropDownContent { get { return GetValue(DropDownContentProperty); } set { SetValue(DropDownContentProperty, value); } }
        public bool IsOpen { get { return (bool)GetValue(IsOpenProperty); } set { SetValue(IsOpenProperty, value); } }
        public ICommand Command { get { return (ICommand)GetValue(CommandProperty); } set { SetValue(CommandProperty, value); } }
    }
}
