namespace AldeLin.Favorite
{
    /// <summary>
    /// Carries the id of the favourite whose card could not be reached.
    /// </summary>
    public class FavoriteCardNoReachableException : System.Exception
    {
        public FavoriteId Id { get; private set; }

        public FavoriteCardNoReachableException(FavoriteId id)
        {
            Id = id;
        }
    }
}
