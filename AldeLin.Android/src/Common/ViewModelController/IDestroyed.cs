/*
 * Declares a readable and writable Destroyed callback of type Action.
 */
using System;

namespace AldeLin.Common.ViewModelController
{
    public interface IDestroyed
    {
        Action Destroyed { get; set; }
    }
}
