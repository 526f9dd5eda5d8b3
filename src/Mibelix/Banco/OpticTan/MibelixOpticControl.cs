/*
 * Shows a flicker code together with a toolbar for its interval, size and orientation. The
 * constructor builds the controls, then reads the saved options, clamps them and applies them to
 * flickerCode1. It also hooks the flicker's Resize event, so this control grows or shrinks with
 * the flicker. Both show methods store five values in the static Global fields and then call
 * Start.
 */
using System;
using System.Windows.Forms;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.OpticTan
{
    /// <summary>
    /// steuerelement opticcode für mibelix
    /// </summary>
    public partial class MibelixOpticControl : UserControl
    {
        public MibelixOpticControl()
        {
            InitializeComponent();
            // ReadSettings must run after InitializeComponent, because it uses flickerCode1 and
            // tslIntervall, which are created there.
            ReadSettings();
        }

        //--- public ---
        public void ShowSimulation()
        {
            // Fixed sample values that overwrite whatever an earlier ShowOptic call stored in
            // Global.
            Global.Version = "13";
            Global.StartCode = "91717556";
            Global.Bde1 = "7110500000";
            Global.Bde2 = "100,00";
            Global.Bde3 = "";
            flickerCode1.Start();
        }


        public void ShowOptic(string version, string startCode, string bde1, string bde2, string bde3)
        {
            Global.Version = version;
            Global.StartCode = startCode;
            Global.Bde1 = bde1;
            Global.Bde2 = bde2;
            Global.Bde3 = bde3;
            flickerCode1.Start();
        }

        //--- private ---
        private void DoResize()
        {
            // Flicker widths up to 300 give a fixed width of 420, so 264 gives 420 and 400 gives
            // 450.
            if (flickerCode1.Width > 300)
                this.Width = flickerCode1.Width + 50;
            else
                this.Width = 420;
            // The help label, the toolbar and the flicker are stacked, so their heights are summed
            // and 50 is added.
            this.Height = toolStrip.Height + lblHelp.Height + flickerCode1.Height + 50;
        }


        private void ReadSettings()
        {
            int tempVerticalScreenResolution = SystemInformation.VirtualScreen.Width;
            int verticalScreenResolution = SystemInformation.VirtualScreen.Height;
            //setup flicker interval
            int flickerInterval = GetInt(MibelixOption.GetSetting(MibelixOption.mibelixSettings.OpticCodeFlickerIntervall));
            // Values below 10 fall back to 30 ms, and so do missing or unparsable settings, which
            // GetInt turns into 0.
            if (flickerInterval < 10)
                flickerCode1.Interval = 30;
            else
                flickerCode1.Interval = flickerInterval;
            tslIntervall.Text = flickerCode1.Interval + " ms";
            //setup flicker layout
            int flickerOrientation = GetInt(MibelixOption.GetSetting(MibelixOption.mibelixSettings.OpticCodeFlickerOrientation));
            if (flickerOrientation == 1)
            {
                flickerCode1.Orientation = Orientation.Vertical;
            }
            else // wenn nicht definiert, dann waagerecht
            {
                flickerCode1.Orientation = Orientation.Horizontal;
            }
            //setze Flickergröße
            int flickerSize = GetInt(MibelixOption.GetSetting(MibelixOption.mibelixSettings.OpticCodeFlickerSize));
            // A size outside 50 to 1000 becomes 200, and so does a missing setting, which reads as
            // 0.
            if (flickerSize < 50 || flickerSize > 1000)
                flickerSize = 200;
            flickerCode1.FlickerSize = flickerSize;
            //Resize hinzufügen
            flickerCode1.Resize += new EventHandler(flickerCode1_Resize);
            DoResize();
        }

        /// <summary>
        /// Returns 0 for null or non-numeric input, because TryParse sets the out value to 0 when
        /// it fails.
        /// </summary>
        private int GetInt(string s)
        {
            int ret = 0;
            Int32.TryParse(s, out ret);
            return ret;
        }


        private void flickerCode1_Resize(object sender, EventArgs e)
        {
            DoResize();
        }

        private void tsbSizePlus_Click(object sender, EventArgs e)
        {
            // Changes FlickerSize by 5 per click, with no range check here.
            flickerCode1.FlickerSize += 5;
        }

        private void tsbSizeMinus_Click(object sender, EventArgs e)
        {
            flickerCode1.FlickerSize -= 5;
        }

        private void tsbIntervallMinus_Click(object sender, EventArgs e)
        {
            // Steps down only while the interval is above 20, so from 30 it reaches 20 and stops
            // there.
            if (flickerCode1.Interval > 20)
            {
                flickerCode1.Interval -= 10;
                tslIntervall.Text = flickerCode1.Interval + " ms";
            }
        }

        private void tsbIntervallPlus_Click(object sender, EventArgs e)
        {
            // Steps up only while the interval is below 200, so from 190 it reaches 200 and stops
            // there.
            if (flickerCode1.Interval < 200)
            {
                flickerCode1.Interval += 10;
                tslIntervall.Text = flickerCode1.Interval + " ms";
            }
        }

        private void tsbLayoutHorizontal_Click(object sender, EventArgs e)
        {
            flickerCode1.Orientation = Orientation.Horizontal;
        }

        private void tsbLayoutVertical_Click(object sender, EventArgs e)
        {
            flickerCode1.Orientation = Orientation.Vertical;
        }

        private void MibelixOpticControl_Resize(object sender, EventArgs e)
        {
            // Keeps the help text as wide as the control after DoResize changes its width.
            lblHelp.Width = this.Width;
        }
    }
}
