/*
 * Pipe message that carries only a type code: ToDict writes MsgType as a byte, and FromDict turns
 * the boxed value back into a MessageType through Enum.ToObject.
 */
using System;
using System.Collections.Generic;


namespace SetupLib.Pipes
{
    public class EmptyMessage : MessageBase
    {
        private MessageType MessageType { get; set; }

        public EmptyMessage()
        {
        }

        public EmptyMessage(MessageType type)
        {
            MessageType = type;
        }

        public override void FromDict(IDictionary<string, object> expandoVersion)
        {
            MessageType = (MessageType)Enum.ToObject(typeof(MessageType), expandoVersion["MsgType"]);
        }

        public override IDictionary<string, object> ToDict()
        {
            return new Dictionary<string, object>()
            {
                {"MsgType", (byte)MessageType}
            };
        }
    }
}
