/*
 * Pipe request naming a process to end and a delay, converted to and from the dictionary that
 * PipeClient marshals. FromDict keeps a property's current value when its key is absent. ToDict
 * writes both properties plus MsgType KillProcessRequest.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;

namespace SetupLib.Pipes
{
    public class KillProcessRequestMessage : MessageBase
    {
        public String ProcessName { get; set; }

        public int Delay { get; set; }

        public KillProcessRequestMessage()
        {

        }

        public KillProcessRequestMessage(IDictionary<string, object> expandoVersion)
        {
            FromDict(expandoVersion);
        }

        public override void FromDict(IDictionary<string, object> expandoVersion)
        {
            if (expandoVersion.ContainsKey("ProcessName"))
            {
                ProcessName = (String)expandoVersion["ProcessName"];
            }
            if (expandoVersion.ContainsKey("Delay"))
            {
                // The unboxing cast needs a boxed Int32; a value stored as another numeric type
                // throws InvalidCastException.
                Delay = (Int32)expandoVersion["Delay"];
            }
        }

        public override IDictionary<string, object> ToDict()
        {
            return new Dictionary<string, object>() {
                        { "ProcessName", ProcessName },
                        { "Delay", Delay },
                { "MsgType", (byte)MessageType.KillProcessRequest }
                    };
        }
    }
}
