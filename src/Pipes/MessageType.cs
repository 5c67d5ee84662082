namespace SetupLib.Pipes
{
    /// <summary>
    /// The kinds of pipe message, sent as a byte under "MsgType".
    /// </summary>
    public enum MessageType
    {
        KillProcessRequest,
        Uninstall,
        UninstallRollback,
        UpdateSSOPlugin,
        UpdateSSOPluginResponse
    }
}
