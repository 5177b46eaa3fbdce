/*
 * Empty state holder for the home page. It carries no data and has only a parameterless
 * constructor.
 */
namespace AldeLin.State
{
    public class HomeState
    {
        public HomeState()
        {
        }
    }
}
