namespace AldeLin.X.Platform.Utils
{
	/// <summary>
	/// The orientation handler
	/// </summary>
	public interface IOrientationHandler
	{
		/// <summary>
		/// Forces the landscape.
		/// </summary>
		void ForceLandscape();

		/// <summary>
		/// Forces the portrait.
		/// </summary>
		void ForcePortrait();

		/// <summary>
		/// Forces the actual orientation.
		/// </summary>
		void ForceActualOrientation();

		/// <summary>
		/// Resets this instance.
		/// </summary>
		void Reset();
	}
}
