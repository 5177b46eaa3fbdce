/*
 * Pairs a compiled-XAML login help view with its view model, whose Destroy runs base cleanup
 * before raising OnDestroy.
 */
using System;
using AldeLin.Common.ViewModelController;
using AldeLin.Login;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.Help
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoginHelpView : ContentView
	{
		public LoginHelpView()
		{
			InitializeComponent();
		}
	}

	public class LoginHelpViewModel : MNViewModelBase, ILoginHelp, IViewBase
	{
		public event Action OnDestroy;

		public override void Destroy()
		{
			base.Destroy();
			if (OnDestroy != null)
				OnDestroy();
			// Dropping subscribers releases their references, and a second Destroy raises nothing.
			OnDestroy = null;
		}
	}
}
