/*
 * Shows version information by binding the page's layout root to the shared VersionManager
 * instance.
 */
using System.Windows;
using Maploader.Resources.Lang;
using MaploaderLibrary;
using Microsoft.Phone.Controls;

namespace Maploader
{
	public partial class UpdatePage : PhoneApplicationPage
	{
		public UpdatePage()
		{
			InitializeComponent();
			
			LayoutRoot.DataContext = VersionManager.Instance;
		}
	}
}
