namespace AldeLin.Login
{
    /// <summary>
    /// The help view shown from the login configuration editor.
    /// </summary>
    public interface ILoginHelp : IViewBase
    {
    }
}
