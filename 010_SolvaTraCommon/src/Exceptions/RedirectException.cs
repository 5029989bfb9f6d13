/*
 * Exception carrying an old and a new location as Uri values, set once in the constructor; no
 * message is passed to the base.
 */
using System;
using SolvaTra.Common.Exceptions;

namespace SolvaTra.Common.Exceptions
{
    public class RedirectException : SolvaTraException
    {
        public Uri NewLocation { get; private set; }

        public Uri OldLocation { get; private set; }

        public RedirectException(Uri oldLocation, Uri newLocation)
        {
            OldLocation = oldLocation;
            NewLocation = newLocation;
        }  
    }
}
