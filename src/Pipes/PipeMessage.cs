using System.Collections.Generic;
using System.Text;
using System.Web.Script.Serialization;

namespace SetupLib.Pipes
{
    /// <summary>
    /// The payload of a pipe frame: a message dictionary as UTF-8 JSON. Numbers come back as
    /// Int32, true and false as bool.
    /// </summary>
    public static class PipeMessage
    {
        public static byte[] Marshal(IDictionary<string, object> msg)
        {
            return Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(msg));
        }

        public static IDictionary<string, object> Demarshal(byte[] buffer)
        {
            return new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(Encoding.UTF8.GetString(buffer));
        }
    }
}
