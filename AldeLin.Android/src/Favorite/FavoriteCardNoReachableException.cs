/*
 * Exception that carries the FavoriteId it is raised for, readable through Id, and sets no
 * message.
 */
using System;
using AldeLin.Utils;

namespace AldeLin.Favorite
{
    public class FavoriteCardNoReachableException : Exception
    {
        public FavoriteId Id { get; private set; }

        public FavoriteCardNoReachableException(FavoriteId id)
        {
            Id = id;
        }
    }
}
