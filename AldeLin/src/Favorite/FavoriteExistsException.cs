using System;

namespace AldeLin.Favorite
{
    /// <summary>
    /// Carries no message or data. Only its type signals the duplicate.
    /// </summary>
    public class FavoriteExistsException : System.Exception
    {
        public FavoriteExistsException ()
        {
        }
    }
}
