/*
 * Pipe request asking the other side to update a plugin from an installer file into an
 * installation folder. FromDict requires InstallationFolder, and a missing key throws
 * KeyNotFoundException, but treats Installer as optional. ToDict writes both values, nulls
 * included, with MsgType UpdateSSOPlugin. The response message derives from this class and reuses
 * both methods.
 */
using System.Collections.Generic;

namespace SetupLib.Pipes
{
    public class UpdateSSOPluginRequestMessage : MessageBase
    {
        private string _installationFolder;

        public string InstallationFolder
        {
            get { return _installationFolder; }
            set
            {
                _installationFolder = value;
            }
        }

        public string Installer { get; set; }

        public UpdateSSOPluginRequestMessage()
        {
        }

        public UpdateSSOPluginRequestMessage(IDictionary<string, object> expandoVersion)
        {
            FromDict(expandoVersion);
        }

        public override void FromDict(IDictionary<string, object> expandoVersion)
        {
            InstallationFolder = (string)expandoVersion["InstallationFolder"];
            if (expandoVersion.ContainsKey("Installer"))
            {
                Installer = (string)expandoVersion["Installer"];
            }
        }

        public override IDictionary<string, object> ToDict()
        {
            return new Dictionary<string, object>
            {
                { "InstallationFolder", InstallationFolder},
                { "Installer", Installer},
                { "MsgType", (byte)MessageType.UpdateSSOPlugin }
            };
        }
    }
}
