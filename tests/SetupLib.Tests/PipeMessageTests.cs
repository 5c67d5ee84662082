/*
 * Round-trips two pipe messages through ToDict, PipeMessage.Marshal and Demarshal and back into
 * their constructors. The check is that strings, an int, a bool and the message type come out as
 * they went in.
 */
using SetupLib.Pipes;
using Xunit;

namespace SetupLib.Tests
{
    public class PipeMessageTests
    {
        [Fact]
        public void MessagesKeepEveryValueAndTypeThroughTheFrame()
        {
            var kill = new KillProcessRequestMessage(PipeMessage.Demarshal(PipeMessage.Marshal(
                new KillProcessRequestMessage { ProcessName = "Identity", Delay = 250 }.ToDict())));
            Assert.Equal("Identity", kill.ProcessName);
            Assert.Equal(250, kill.Delay);

            // The folder path must keep its backslashes and trailing separator through the frame.
            var sent = new UpdateSSOPluginResponseMessage
            {
                InstallationFolder = @"C:\Program Files\Drateto Labs\UI\",
                Installer = "UISetup.exe",
                Result = true,
                Message = "copied"
            }.ToDict();
            var received = PipeMessage.Demarshal(PipeMessage.Marshal(sent));
            var response = new UpdateSSOPluginResponseMessage(received);
            Assert.Equal(@"C:\Program Files\Drateto Labs\UI\", response.InstallationFolder);
            Assert.Equal("UISetup.exe", response.Installer);
            Assert.True(response.Result);
            Assert.Equal("copied", response.Message);
            // The message type travels in the dictionary under MsgType; Enum.ToObject accepts
            // whatever integral type Demarshal gives back for it.
            Assert.Equal(MessageType.UpdateSSOPluginResponse, (MessageType)System.Enum.ToObject(typeof(MessageType), received["MsgType"]));
        }
    }
}
