/*
 * Declares whether a main menu entry creates a record or opens one.
 */
using AldeLin.Model.Configuration;

namespace AldeLin.Model.Configuration
{
	public enum MainMenuAction 
	{ 
		Create, 
		Open 
	}
}
