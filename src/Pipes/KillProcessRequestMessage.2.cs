/*
 * A request naming a process and a delay. It converts to and from a dictionary whose MsgType entry
 * marks it as a kill-process request.
 */
using System.Collections.Generic;

namespace SetupLib.Pipes
{
    public class KillProcessRequestMessage : MessageBase
    {
        public string ProcessName { get; set; }
        public int Delay { get; set; }

        public KillProcessRequestMessage()
        {
        }

        public KillProcessRequestMessage(IDictionary<string, object> expandoVersion)
        {
            FromDict(expandoVersion);
        }
        /// <summary>
        /// Absent keys leave the current values, so a new instance keeps a null name and a zero
        /// delay. The Delay cast unboxes, so the stored value must be a boxed int; a long or byte
        /// there throws InvalidCastException.
        /// </summary>
        public override void FromDict(IDictionary<string, object> expandoVersion)
        {
            if (expandoVersion.ContainsKey("ProcessName"))
            {
                this.ProcessName = (string)expandoVersion["ProcessName"];
            }

            if (expandoVersion.ContainsKey("Delay"))
            {
                this.Delay = (int)expandoVersion["Delay"];
            }
        }

        public override IDictionary<string, object> ToDict()
        {
            IDictionary<string, object> result = new Dictionary<string, object>();
            result["ProcessName"] = this.ProcessName;
            result["Delay"] = this.Delay;
            // FromDict does not read MsgType back.
            result["MsgType"] = (byte)MessageType.KillProcess;
            return result;
        }
    }
}
