using System.Windows;
using System.Windows.Media.Imaging;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Exe.Tabs.KontoEdit;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe.Forms
{
	/// <summary>
	/// Interaction logic for frmInfo.xaml
	/// </summary>
	public partial class frmInfo : MibelixFormBase
	{
		public frmInfo()
        {
            this.InitializeComponent();
			BitmapImage bi = new BitmapImage();
			bi.BeginInit();
			bi.UriSource =new System.Uri(MibelixOption.GetSetting(MibelixOption.mibelixSettings.picAbout));
			bi.EndInit();
			imgBack.Source = bi;
			imgBack.Stretch = System.Windows.Media.Stretch.Fill;
			tbBanco.Text = Global.ProgrammName;
			tbVersion.Text = "Version " + MibelixOption.GetSetting(MibelixOption.mibelixSettings.version);
			tbReg.Text = Global.Comm.StatusText;
			tbCopyright.Text = "Copyright 2002-" + System.DateTime.Today.Year.ToString() + " | MIBELIX AG";
			this.tbExe.Text = "Version der Exe: " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
			tbUnten.Add("Ok", "ok");
		}

		/// <summary>
		/// The single OK button is the only key, so any click closes the window.
		/// </summary>
		private void tbUnten_Click(string key)
		{
			Close();
		}
	}
}
