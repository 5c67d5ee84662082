/*
 * Reply to the plugin update request, carrying the request's folder and installer plus a Result
 * flag and a Message. The dictionary constructor reads Result and Message by direct index, so both
 * keys must be present. FromDict alone restores only the inherited values. ToDict extends the
 * request's dictionary and replaces its MsgType with UpdateSSOPluginResponse.
 */
using System.Collections.Generic;

namespace SetupLib.Pipes
{
    public class UpdateSSOPluginResponseMessage : UpdateSSOPluginRequestMessage
    {
        private string _Message;

        public bool Result { get; set; }

        public string Message
        {
            get
            {
                // The getter never returns null: a null or empty message reads as "".
                if (!string.IsNullOrEmpty(_Message))
                {
                    return _Message;
                }

                return "";
            }
            set
            {
                _Message = value;
            }
        }

        public UpdateSSOPluginResponseMessage()
        {
        }

        public UpdateSSOPluginResponseMessage(IDictionary<string, object> expandoVersion)
        {
            FromDict(expandoVersion);
            Result = (bool)expandoVersion["Result"];
            Message = (string)expandoVersion["Message"];

        }

        public override void FromDict(IDictionary<string, object> expandoVersion)
        {
            base.FromDict(expandoVersion);
        }

        public override IDictionary<string, object> ToDict()
        {
            var dictionary = base.ToDict();
            // Add suits Result, which the base dictionary lacks. The indexer is used for MsgType
            // because the base already wrote that key.
            dictionary.Add("Result", Result);
            dictionary["Message"] = Message;
            dictionary["MsgType"] = (byte)MessageType.UpdateSSOPluginResponse;
            return dictionary;
        }
    }
}
