/*
 * Wraps a failure together with the change log item it concerns, keeping the inner exception's
 * message and InnerException.
 */
using System;

namespace AldeLin.Synchronization
{
    public class SynchronizationReopeningException : Exception
    {
        public VisibleChangeLogItem ChangeLogItem { get; private set; }

        /// <summary>
        /// ex must not be null, because its Message is read in the base constructor call.
        /// </summary>
        public SynchronizationReopeningException(Exception ex, VisibleChangeLogItem changeLogItem)
      : base(ex.Message, ex)
        {
            ChangeLogItem = changeLogItem;
        }
    }
}
