/*
 * Tells how the login configuration editor closed and defines the editor view. Init wires the
 * actions and help callbacks, SetConfiguration fills the view, and GetConfiguration reads the
 * edited values back.
 */
using System;
using AldeLin.MainDB;
using AldeLin.Pages;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using AldeLin.Resources;
using AldeLin.Android;

namespace AldeLin.Login
{
	public enum LoginConfigurationEditorClosedType
	{
		Cancel,
		Save,
		Delete
	}
	
	public interface ILoginConfigurationView : IProgressView
	{
		/// <summary>
		/// The actions callback gets an MNRect, while the help callback takes no arguments.
		/// </summary>
		void Init(Action<MNRect> actionsClickedDel, Action helpClickDel);
		void SetConfiguration(LoginConfiguration config, string actionButtonString);
		LoginConfiguration GetConfiguration();
	}
}
