/*
 * Checkbox tied to one stored option flag. Setting Flag loads the stored value into IsChecked. The
 * checked state goes back to the store at once on each toggle when AutoSave is true, or only when
 * Save is called. _wasChecked mirrors the last value read or written, so the toggle handlers write
 * only when the state really differs from the store. A flag value of zero or below turns off all
 * reading and writing.
 */
using System.Windows;

namespace Mibelix.Banco.Option;

/// <summary>
/// Interaction logic for OptionControl.xaml
/// </summary>
public partial class OptionControl
{
    public static readonly DependencyProperty FlagProperty =
        DependencyProperty.Register("Flag", typeof(MibelixOption.mibelixFlags), typeof(OptionControl));

    public static readonly DependencyProperty AutoSaveProperty
        = DependencyProperty.Register("AutoSave", typeof(bool), typeof(OptionControl), new PropertyMetadata(true));

    private bool _wasChecked;

    public OptionControl()
    {
        InitializeComponent();
    }

    public OptionControl(MibelixOption.mibelixFlags flag, string Text)
    {
        InitializeComponent();
        Flag = flag;
        GetFlag();
        Content = Text;

        // Rows built through this constructor are stored only by an explicit Save, such as the one
        // OptionTable.Save makes for each row.
        AutoSave = false;
    }

    public bool AutoSave
    {
        get => (bool)GetValue(AutoSaveProperty);
        set => SetValue(AutoSaveProperty, value);
    }

    public MibelixOption.mibelixFlags Flag
    {
        get => (MibelixOption.mibelixFlags)GetValue(FlagProperty);
        set
        {
            SetValue(FlagProperty, value);
            GetFlag();
        }
    }

    public void Save()
    {
        if (Flag > 0)
        {
            // IsChecked must hold a value here; .Value throws InvalidOperationException if the box
            // is indeterminate.
            MibelixOption.SetFlag(Flag, IsChecked.Value);
            _wasChecked = IsChecked.Value;
        }
    }

    private void GetFlag()
    {
        if (Flag > 0)
        {
            _wasChecked = MibelixOption.GetFlag(Flag);
            // _wasChecked is set first so that, if the toggle handlers run on this assignment,
            // they see no change and write nothing back.
            IsChecked = _wasChecked;
        }
    }

    private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
    {
        if (AutoSave && _wasChecked)
            if (Flag > 0)
            {
                MibelixOption.SetFlag(Flag, false);
                _wasChecked = false;
            }
    }

    private void CheckBox_Checked(object sender, RoutedEventArgs e)
    {
        if (!_wasChecked)
            if (AutoSave)
                if (Flag > 0)
                {
                    MibelixOption.SetFlag(Flag, true);
                    _wasChecked = true;
                }
    }

    private void CheckBox_Loaded(object sender, RoutedEventArgs e)
    {
        GetFlag();
    }
}
