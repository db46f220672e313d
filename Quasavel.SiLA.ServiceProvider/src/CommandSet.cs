namespace Quasavel.SiLA.ServiceProvider
{
    /// <summary>
    /// The command set a plug-in callback belongs to: the mandatory common commands, the optional
    /// common commands or the device's own commands.
    /// </summary>
    public enum CommandSet
    {
        required,
        optional,
        custom
    }

    /// <summary>
    /// Whether a callback runs in the synchronous part (answering the web call) or in the
    /// asynchronous part of a command.
    /// </summary>
    public enum CallbackType
    {
        synchronous,
        asynchronous
    }
}
