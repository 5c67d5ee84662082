/*
 * Client side of a request/reply exchange over a local named pipe. Connect must succeed before
 * SendMessage, since it creates the Unicode reader and writer that SendMessage uses. SendMessage
 * adds a Keys entry, writes the marshalled dictionary as a 4-byte length followed by its bytes,
 * then blocks until a reply framed the same way arrives. Close releases the reader, writer and
 * stream.
 */
using SetupLib.Tools;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Text;

namespace SetupLib.Pipes
{
    public class PipeClient
    {
        #region fields

        private string pipeName;

        private NamedPipeClientStream _Client;
        private BinaryWriter _writer;
        private BinaryReader _reader;

        #endregion fields

        public PipeClient(string pipename)
        {

            this.pipeName = pipename;
        }

        #region methods

        /// <summary>
        /// Any failure, including no server within timeout milliseconds, returns false instead of
        /// throwing.
        /// </summary>
        public bool Connect(int timeout = 2000)
        {
            try
            {
                _Client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.WriteThrough,
                    TokenImpersonationLevel.None, HandleInheritability.None);
                _Client.Connect(timeout);
                _writer = new BinaryWriter(_Client, Encoding.Unicode);
                _reader = new BinaryReader(_Client, Encoding.Unicode);
                return true;
            }
            catch
            {
                return false;
            }
        }


        public void Close()
        {
            _reader?.Close();
            _reader = null;

            _writer?.Close();
            _writer = null;
            _Client?.Close();
        }

        public IDictionary<string, object> SendMessage(MessageBase message)
        {
            IDictionary<string, object> msg = message.ToDict();
            // Add throws ArgumentException if the message's own dictionary already has a Keys
            // entry.
            msg.Add("Keys", PipeHelper.GeneratedPipeKeys());
            WriteMessage(_writer, msg);

            // Throws EndOfStreamException if the server closes before sending a length; ReadBytes
            // can return fewer than length bytes at the end of the stream.
            var length = _reader.ReadInt32();
            byte[] buffer = _reader.ReadBytes(length);
            return PipeMessage.Demarshal(buffer);
        }

        private void WriteMessage(BinaryWriter writer, in IDictionary<string, object> msg)
        {
            var byteBuffer = PipeMessage.Marshal(msg);
            // Writes the length as four little-endian bytes, the form ReadInt32 expects on the
            // reading side.
            writer.Write(byteBuffer.Length);
            writer.Write(byteBuffer);
            writer.Flush();
        }

        #endregion
    }
}
