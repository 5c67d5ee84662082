// Stands in for the Identity service, another program that is not in this repo: answers the
// setup's requests on the pipe "uipipe", one connection and one frame at a time, with the
// setup's own Pipes classes, and keeps the SSO plugin file in a plugin folder.
using SetupLib.Pipes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;

namespace IdentityService
{
    public class PipeServer
    {
        public const string PipeName = "uipipe";
        public const string PluginFile = "UISSOCredentialProvider.dll";

        private readonly string pluginPath;

        /// <summary>
        /// What the last Uninstall removed, for UninstallRollback to put back.
        /// </summary>
        private byte[] removedPlugin;

        public PipeServer(string pluginFolder)
        {
            pluginPath = Path.Combine(pluginFolder, PluginFile);
        }

        /// <summary>
        /// The last request handled, "Keys" included.
        /// </summary>
        public IDictionary<string, object> LastRequest { get; private set; }

        /// <summary>
        /// Serves until the token is cancelled, which closes the pipe that waits.
        /// </summary>
        public void Run(CancellationToken token)
        {
            var pipe = new NamedPipeServerStream(PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
            try
            {
                while (!token.IsCancellationRequested)
                {
                    using (token.Register(pipe.Dispose))
                    {
                        try
                        {
                            pipe.WaitForConnection();
                            // The frame of PipeClient: an Int32 length, then PipeMessage's bytes.
                            var reader = new BinaryReader(pipe);
                            var request = PipeMessage.Demarshal(reader.ReadBytes(reader.ReadInt32()));
                            var reply = PipeMessage.Marshal(Handle(request));
                            var writer = new BinaryWriter(pipe);
                            writer.Write(reply.Length);
                            writer.Write(reply);
                            writer.Flush();
                        }
                        catch (ObjectDisposedException)
                        {
                            return;
                        }
                        catch (IOException ex)
                        {
                            Console.WriteLine("Connection lost: " + ex.Message);
                        }
                    }
                    // The next pipe listens before this one closes, so that a client that
                    // connects in between is not turned away.
                    var next = new NamedPipeServerStream(PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
                    pipe.Dispose();
                    pipe = next;
                }
            }
            finally
            {
                pipe.Dispose();
            }
        }

        private IDictionary<string, object> Handle(IDictionary<string, object> request)
        {
            LastRequest = request;
            var type = (MessageType)Enum.ToObject(typeof(MessageType), request["MsgType"]);
            Console.WriteLine(type + ": " + string.Join(", ", request.Where(entry => entry.Key != "Keys" && entry.Key != "MsgType").Select(entry => entry.Key + "=" + entry.Value)));
            switch (type)
            {
                case MessageType.KillProcessRequest:
                    var kill = new KillProcessRequestMessage(request);
                    Thread.Sleep(kill.Delay);
                    foreach (var process in Process.GetProcessesByName(kill.ProcessName))
                    {
                        process.Kill();
                    }
                    break;
                case MessageType.Uninstall:
                    if (File.Exists(pluginPath))
                    {
                        removedPlugin = File.ReadAllBytes(pluginPath);
                        File.Delete(pluginPath);
                    }
                    break;
                case MessageType.UninstallRollback:
                    if (removedPlugin != null)
                    {
                        File.WriteAllBytes(pluginPath, removedPlugin);
                        removedPlugin = null;
                    }
                    break;
                case MessageType.UpdateSSOPlugin:
                    return UpdatePlugin(new UpdateSSOPluginRequestMessage(request)).ToDict();
            }
            return new EmptyMessage(type).ToDict();
        }

        /// <summary>
        /// Copies the plugin from the installation folder into the plugin folder.
        /// </summary>
        private UpdateSSOPluginResponseMessage UpdatePlugin(UpdateSSOPluginRequestMessage request)
        {
            var response = new UpdateSSOPluginResponseMessage
            {
                InstallationFolder = request.InstallationFolder,
                Installer = request.Installer,
            };
            if (string.IsNullOrEmpty(request.InstallationFolder) || !File.Exists(Path.Combine(request.InstallationFolder, PluginFile)))
            {
                response.Message = PluginFile + " is not in the installation folder \"" + request.InstallationFolder + "\"";
                return response;
            }
            try
            {
                File.Copy(Path.Combine(request.InstallationFolder, PluginFile), pluginPath, true);
                response.Result = true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                response.Message = ex.Message;
            }
            return response;
        }
    }
}
