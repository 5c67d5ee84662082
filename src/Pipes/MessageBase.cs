/*
 * Contract for pipe messages: each converts itself to a string-keyed dictionary for sending and
 * fills itself from one on receipt.
 */
using System.Collections.Generic;

namespace SetupLib.Pipes
{
    public abstract class MessageBase
    {
        #region methods

        public abstract void FromDict(IDictionary<string, object> expandoVersion);

        public abstract IDictionary<string, object> ToDict();

        #endregion
    }
}
