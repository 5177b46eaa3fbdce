/*
 * Declares a read-write IsTopMost flag that implementers must store and expose.
 */
namespace AldeLin.Utils.Modal
{
	public interface ITopMost
	{
		bool IsTopMost
		{
			get;
			set;
		}
	}
}
