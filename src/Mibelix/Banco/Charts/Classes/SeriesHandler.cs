/*
 * Builds chart Series objects with fill colours, labels and tooltips. A caller picks either a
 * palette entry from EnumSeriesColors or an explicit Color; both paths end in setColor, which
 * derives a darker gradient partner and a border from the start colour and chooses a grey-scale
 * set when blackAndWhite is true. Currency and WithoutGradient are read at each createSerie call,
 * so they must be set on the handler before the series that should use them are created.
 */
using Mibelix.Banco.Charts.Enums;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace Mibelix.Banco.Charts.Classes
{
    class SeriesHandler
    {
        /// <summary>
        /// Amount taken off each RGB channel to get the gradient's second colour, in colour and in
        /// grey-scale mode.
        /// </summary>
        private const int _DIMOUT = 57;
        private const int _DIMOUTBW = 57;
        private const int _DIMOUT_BORDER = 10;

        /// <summary>
        /// Null, empty or EUR in any letter case gives a culture currency tooltip; any other code
        /// is appended after a plain number.
        /// </summary>
        public string Currency { get; set; }
        public bool WithoutGradient { get; set; }

        /// <summary>
        /// Each colour here has a grey-scale partner below with the same base name, paired up in
        /// setColors.
        /// </summary>
        public Color _colorOrange = Color.FromArgb(236, 184, 83);
        public Color _colorGreen = Color.FromArgb(133, 220, 77);
        public Color _colorRed = Color.FromArgb(232, 115, 69);
        public Color _colorBlue = Color.FromArgb(65, 140, 240);
        public Color _colorPurple = Color.FromArgb(72, 0, 255);
        public Color _colorGray = Color.FromArgb(191, 191, 191);
        public Color _colorYellow = Color.FromArgb(255, 227, 130);
        public Color[] _colorAddOn = new Color[] {
            Color.Goldenrod, Color.Beige, Color.PeachPuff,
            Color.BurlyWood, Color.Coral, Color.Crimson,
            Color.DarkOliveGreen, Color.DodgerBlue, Color.Honeydew,
            Color.MediumVioletRed };

        /// <summary>
        /// Grey levels step down by 30 from white, so Orange maps to white in black-and-white mode
        /// and Yellow to the darkest grey.
        /// </summary>
        public Color _colorOrangeBW = Color.FromArgb(255, 255, 255);
        public Color _colorGreenBW = Color.FromArgb(225, 225, 225);
        public Color _colorRedBW = Color.FromArgb(195, 195, 195);
        public Color _colorBlueBW = Color.FromArgb(165, 165, 165);
        public Color _colorPurpleBW = Color.FromArgb(135, 135, 135);
        public Color _colorGrayBW = Color.FromArgb(105, 105, 105);
        public Color _colorYellowBW = Color.FromArgb(45, 45, 45);
        public Color[] _colorAddOnBW = new Color[] {
            Color.Gray, Color.Gray, Color.Gray,
            Color.Gray, Color.Gray, Color.Gray,
            Color.Gray, Color.Gray, Color.Gray,
            Color.Gray };

        public SeriesHandler()
        {
            init();
        }

        private void init()
        {
        }

        /// <summary>
        /// Palette-based overload; an enum value outside the seven named members falls to the
        /// default branch and leaves the series colours untouched.
        /// </summary>
        public Series createSerie(string name, EnumSeriesColors seriesColor, bool blackAndWhite)
        {
            Series result = new Series(name);
            setColors(result, seriesColor, blackAndWhite);
            result.BorderWidth = 1;
            result.BorderDashStyle = ChartDashStyle.Solid;
            // C0 shows the value as currency without decimals, and #VALY puts the Y value on each
            // point.
            result.LabelFormat = "C0";
            result.Label = "#VALY";
            // ToUpper makes eur and Eur count as EUR. For Currency CHF the tooltip becomes
            // #VAL{###,###,##0.00} CHF, so 1234.5 shows as 1,234.50 CHF in the current culture's
            // separators.
            if (!string.IsNullOrEmpty(Currency) && !Currency.ToUpper().Equals("EUR"))
            {
                result.ToolTip = "#VAL{###,###,##0.00} " + Currency;
            }
            else
            {
                result.ToolTip = "#VAL{C}";
            }
            return result;
        }

        /// <summary>
        /// Explicit-colour overload: the grey-scale start colour is always Color.Gray
        /// (128,128,128), so in black-and-white mode every such series is grey with a gradient down
        /// to 71 on each channel.
        /// </summary>
        public Series createSerie(string name, Color color, bool blackAndWhite)
        {
            Series result = new Series(name);

            setColor(result, color, Color.Gray, blackAndWhite);
            result.BorderWidth = 1;
            result.BorderDashStyle = ChartDashStyle.Solid;
            result.LabelFormat = "C0";
            result.Label = "#VALY";
            if (!string.IsNullOrEmpty(Currency) && !Currency.ToUpper().Equals("EUR"))
            {
                result.ToolTip = "#VAL{###,###,##0.00} " + Currency;
            }
            else
            {
                result.ToolTip = "#VAL{C}";
            }
            return result;
        }

        private void setColors(Series s, EnumSeriesColors seriesColor, bool blackAndWhite)
        {
            switch (seriesColor)
            {
                case EnumSeriesColors.Orange:
                    setColor(s, _colorOrange, _colorOrangeBW, blackAndWhite);
                    break;

                case EnumSeriesColors.Green:
                    setColor(s, _colorGreen, _colorGreenBW, blackAndWhite);
                    break;

                case EnumSeriesColors.Red:
                    setColor(s, _colorRed, _colorRedBW, blackAndWhite);
                    break;

                case EnumSeriesColors.Blue:
                    setColor(s, _colorBlue, _colorBlueBW, blackAndWhite);
                    break;

                case EnumSeriesColors.Purple:
                    setColor(s, _colorPurple, _colorPurpleBW, blackAndWhite);
                    break;

                case EnumSeriesColors.Gray:
                    setColor(s, _colorGray, _colorGrayBW, blackAndWhite);
                    break;

                case EnumSeriesColors.Yellow:
                    setColor(s, _colorYellow, _colorYellowBW, blackAndWhite);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Computes both the colour and the grey-scale set every time, then picks one by
        /// blackAndWhite.
        /// </summary>
        private void setColor(Series s, Color startColor, Color startColorBW, bool blackAndWhite)
        {
            Color colorFirst = startColor;
            Color colorSecond = createSecondColor(colorFirst);
            Color colorBorder = Color.FromArgb(Math.Max(colorSecond.R - _DIMOUT_BORDER, 0), Math.Max(colorSecond.G + _DIMOUT_BORDER, 0), Math.Max(colorSecond.B - _DIMOUT_BORDER, 0));

            Color colorFirstBW = startColorBW;
            Color colorSecondBW = createSecondColorBW(colorFirstBW);
            Color colorSecondBWBorder = Color.Black;

            // For Orange (236,184,83) the fill stays as given and the secondary colour becomes
            // (179,127,26).
            s.Color = blackAndWhite ? colorFirstBW : colorFirst;
            s.BackSecondaryColor = blackAndWhite ? colorSecondBW : colorSecond;
            // LeftRight blends from Color to BackSecondaryColor across each element; None shows
            // only Color.
            s.BackGradientStyle = WithoutGradient ? GradientStyle.None : GradientStyle.LeftRight;

            // Without a gradient the border matches the fill; with one it is black in grey-scale
            // mode and the derived border colour otherwise.
            if (blackAndWhite)
                s.BorderColor = WithoutGradient ? colorFirstBW : colorSecondBWBorder;
            else
                s.BorderColor = WithoutGradient ? colorFirst : colorBorder;
        }

        /// <summary>
        /// Math.Max clamps each channel at zero, so Purple (72,0,255) becomes (15,0,198).
        /// </summary>
        private Color createSecondColor(Color colorFirst)
        {
            Color result = Color.FromArgb(Math.Max(colorFirst.R - _DIMOUT, 0), Math.Max(colorFirst.G - _DIMOUT, 0), Math.Max(colorFirst.B - _DIMOUT, 0));
            return result;
        }

        /// <summary>
        /// Same rule with the grey-scale offset: white 255 becomes 198, while Yellow's 45 would go
        /// to -12 and is clamped to 0.
        /// </summary>
        private Color createSecondColorBW(Color colorFirstBW)
        {
            Color result = Color.FromArgb(Math.Max(colorFirstBW.R - _DIMOUTBW, 0), Math.Max(colorFirstBW.G - _DIMOUTBW, 0), Math.Max(colorFirstBW.B - _DIMOUTBW, 0));
            return result;
        }
    }
}
