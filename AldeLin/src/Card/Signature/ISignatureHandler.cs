/*
 * Creates a signature at a path and returns a bool, with a saved callback.
 */
using System;

namespace AldeLin.Card.Signature
{
    public interface ISignatureHandler
    {
        bool CreateSignature(string path, Action savedCallback);
    }
}
