using Renci.SshNet;

namespace QUAREFEN.Common.Tool.Helpers
{
    /// <summary>
    /// Clients for the RTPC (a Linux PC, so SCP paths get POSIX shell quoting) on port 22 with
    /// password login, not yet connected: callers Connect.
    /// </summary>
    public static class SSHHelper
    {
        public static SshClient GetSSHClient(string host, string userName, string password)
        {
            return new SshClient(host, 22, userName, password);
        }

        public static SftpClient GetSftpClient(string host, string userName, string password)
        {
            return new SftpClient(host, 22, userName, password);
        }

        public static ScpClient GetScpClient(string host, string userName, string password)
        {
            return new ScpClient(host, 22, userName, password, RemotePathTransformation.ShellQuote);
        }
    }
}
