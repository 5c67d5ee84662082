/*
 * Client side of a named pipe on the local machine. Connect opens the stream and wraps it in a
 * reader and a writer. SendMessage serializes a message dictionary and writes it length-prefixed,
 * and Close releases all three. Connect must succeed before SendMessage, which uses the writer
 * Connect created.
 */
using SetupLib.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Text;

namespace SetupLib.Pipes
{
    public class PipeClient
    {
        private string pipeName;
        private NamedPipeClientStream _Client;
        private BinaryWriter _writer;
        private BinaryReader _reader;

        public PipeClient(String pipename)
        {
            this.pipeName = pipename;
        }

        /// <summary>
        /// Any failure, including no server answering within timeout milliseconds, returns false
        /// instead of throwing.
        /// </summary>
        public bool Connect(int timeout = 2000)
        {
            try
            {
                _Client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.WriteThrough, System.Security.Principal.TokenImpersonationLevel.None, HandleInheritability.None);
                _Client.Connect(timeout);
                _writer = new BinaryWriter(_Client, System.Text.Encoding.Unicode);
                _reader = new BinaryReader(_Client, System.Text.Encoding.Unicode);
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
            var expandoVersion = message.ToDict();
            // Adds the keys string from PipeHelper to the message; a dictionary that already has a
            // Keys entry makes Add throw ArgumentException.
            expandoVersion.Add("Keys", PipeHelper.GeneratedPipeKeys());
            WriteMessage(_writer ,ref expandoVersion);

            // No reply is read; the result is always null.
            return null;
        }

        private void WriteMessage(BinaryWriter writer, ref IDictionary<string, object> msg)
        {
            var msgBytes = PipeMessage.Marshal(msg);
            // BinaryWriter writes the length as a four-byte little-endian int before the bytes, so
            // the reader can tell where the message ends.
            writer.Write(msgBytes.Length);
            writer.Write(msgBytes);
            writer.Flush();
        }
    }
}
