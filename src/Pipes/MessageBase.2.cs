/*
 * Base for pipe messages, which convert themselves to and from a string-keyed dictionary.
 */
using System.Collections.Generic;

namespace SetupLib.Pipes
{
    public abstract class MessageBase
    {
        public abstract void FromDict(IDictionary<string, object> expandoVersion);
        public abstract IDictionary<string, object> ToDict();
    }
}
