/*
 * Code-behind for a user control that only runs its XAML initialization and exposes its data
 * context typed as an AllanexViewModel.
 */
using System.Windows;
using System.Windows.Controls;

using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
	/// <summary>
	/// AllanexView.xaml 的交互逻辑
	/// </summary>
	public partial class AllanexView : UserControl
	{
		public AllanexViewModel DataContext
		{
			get { return (AllanexViewModel)base.DataContext; }
			set { base.DataContext = value; }
		}

		public AllanexView()
		{
			this.InitializeComponent();
		}
	}
}
