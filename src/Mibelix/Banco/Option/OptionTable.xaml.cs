/*
 * Vertical list of option rows kept in spOptionen. Callers add headers, OptionControl rows and
 * other elements in display order, and Save later stores only the OptionControl children, skipping
 * headers and containers. Each Add method sets the element's margin: option rows get 4 units above
 * and below, containers only 1.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Mibelix.Banco.Option;

/// <summary>
/// Interaction logic for OptionTable.xaml
/// </summary>
public partial class OptionTable
{
    public OptionTable()
    {
        InitializeComponent();
    }

    public void Add(OptionControl opt)
    {
        opt.Margin = new Thickness(2, 4, 2, 4);
        spOptionen.Children.Add(opt);
    }

    public void AddContainer(FrameworkElement ctl)
    {
        ctl.Margin = new Thickness(2, 1, 0, 1);
        spOptionen.Children.Add(ctl);
    }

    public void AddContainer(FrameworkElement ctl, double MarginLeft)
    {
        // MarginLeft indents the element; for example, 20 places it 20 units in from the list
        // edge.
        ctl.Margin = new Thickness(MarginLeft, 1, 0, 1);
        spOptionen.Children.Add(ctl);
    }

    public void AddHeader(string Text)
    {
        var lbl = new Label();
        lbl.Content = Text;
        lbl.Background = Brushes.AntiqueWhite;
        lbl.Opacity = 1;
        lbl.Height = 24;
        lbl.FontWeight = FontWeights.Bold;
        lbl.Margin = new Thickness(0, 6, 0, 3);
        spOptionen.Children.Add(lbl);
    }

    public void Clear()
    {
        spOptionen.Children.Clear();
    }

    public void Save()
    {
        foreach (var x in spOptionen.Children)
            if (x is OptionControl opt)
                opt.Save();
    }
}
