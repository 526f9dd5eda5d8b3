/*
 * A selectable option tile: a radio button carries the title, text blocks show the description and
 * an optional price, and either a web link or a link that raises UseBasis is shown. The host fills
 * Titel, Text, Preis, Url and IsBasis, and keeps the state the tile stands for in Version.
 */
using Mibelix.Banco.Controls;
using Mibelix.Banco.Exe;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Mibelix.Banco.Comm
{
	public partial class VersionInfo : UserControl
	{
		#region Delegates

		public delegate void DelUseBasis();

		#endregion Delegates

		#region Public Events

		public event DelUseBasis UseBasis;

		#endregion Public Events

		#region Private Fields

		private gardaRiaState mVersion = gardaRiaState.NotStarted;

		#endregion Private Fields

		#region Public Constructors

		public VersionInfo()
            {
			InitializeComponent();
		}

		#endregion Public Constructors

		private bool mIsBasis = false;
		#region Public Properties

		public bool IsBasis
        {
			get { return mIsBasis; }
            // IsBasis and the Url setter both set tbUrl's visibility, so whichever is assigned
            // last decides whether the web link shows.
            set {
				mIsBasis = value;
				if (mIsBasis)
                {
					tbBasis.Visibility = Visibility.Visible;
					tbUrl.Visibility = Visibility.Collapsed;
                }
                else
                {
					tbBasis.Visibility = Visibility.Collapsed;
					tbUrl.Visibility = Visibility.Visible;
				}
            }
        }
        public bool IsChecked
		{
			get { return rbName.IsChecked.Value; }
			set { rbName.IsChecked = value; }
		}

		public string Preis
		{
			get { return tbPreis.Text; }
			set
			{
				// A blank price only hides the block; the previous text stays in tbPreis.Text and
				// the getter still returns it.
				if (string.IsNullOrWhiteSpace(value))
				{
					tbPreis.Visibility = Visibility.Collapsed;
				}
				else
				{
					tbPreis.Text = value;
					tbPreis.Visibility = Visibility.Visible;
				}
			}
		}

		public string Titel { get { return rbName.Content.ToString(); } set { rbName.Content = value; } }
		public string Text { get { return tbText.Text; } set { tbText.Text = value; } }
		public gardaRiaState Version { get { return mVersion; } set { mVersion = value; } }
		public string Url
		{
			get
			{
				return lnkUrl.NavigateUri.AbsoluteUri;
			}
			set
			{
				if (value == "")
					tbUrl.Visibility = Visibility.Collapsed;
				else
				{
					if (!value.StartsWith("http")) value = "https://" + value;
					lnkUrl.NavigateUri = new Uri(value); lnkUrl.ToolTip = value;
					tbUrl.Visibility = Visibility.Visible;
				}
			}
		}

		#endregion Public Properties

		#region Private Methods

		private void lnkUrl_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
			// Marking the event handled stops the Hyperlink from also navigating by itself after
			// the external start.
			e.Handled = true;
		}

		#endregion Private Methods

		private void LnkBasis_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			// The event is raised only when a handler is attached; otherwise the click has no
			// effect.
			if (UseBasis != null) { UseBasis(); }
		}
	}
}
