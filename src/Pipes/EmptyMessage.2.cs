/*
 * A pipe message that carries only its type, stored under "MsgType" as a byte.
 */
using System;

namespace SetupLib.Pipes
{
    public class EmptyMessage : MessageBase
    {
        MessageType MessageType { get; set; }
        public EmptyMessage()
        {
        }

        public EmptyMessage(MessageType type)
        {
            this.MessageType = type;
        }

        public override void FromDict(System.Collections.Generic.IDictionary<string, object> expandoVersion)
        {
            // Enum.ToObject accepts any boxed integral value, so a byte or an int under MsgType
            // both convert; a missing key throws KeyNotFoundException.
            this.MessageType = (MessageType)Enum.ToObject(typeof(MessageType), expandoVersion["MsgType"]);
        }

        public override System.Collections.Generic.IDictionary<string, object> ToDict()
        {
            System.Collections.Generic.IDictionary<string, object> result = new System.Collections.Generic.Dictionary<string, object>();
            result["MsgType"] = (byte)this.MessageType;
            return result;
        }
    }
}
