namespace AldeLin.Favorite
{
    public class FavoriteId
    {
        public int Value { get; set; }

        public FavoriteId ()
        {
        }

        public FavoriteId (int id)
        {
            Value = id;
        }

        /// <summary>
        /// Two ids are equal when their Value is equal, and the hash is that Value, so both stay
        /// consistent in dictionaries.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (!(obj is FavoriteId))
                return false;

            return Value == ((FavoriteId)obj).Value;
        }

        public override int GetHashCode()
        {
            return Value;
        }
    }
}
