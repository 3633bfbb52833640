using System.Text;
using UnityEngine;

namespace Networking
{
    /// <summary>
    /// A request sent through TcpConnect. Its public fields go out as one compact JSON object whose
    /// first field "cmd" is the command name; TcpConnect routes the reply with the same "cmd" back to
    /// ProcessCommand. An encrypted reply arrives as bytes: the command number, then the JSON text.
    /// </summary>
    public abstract class CommandProcessor
    {
        public string cmd;

        protected CommandProcessor(string commandName)
        {
            cmd = commandName;
        }

        public string CommandName
        {
            get { return cmd; }
        }

        public string CreateCommand(CommandProcessor command)
        {
            return JsonUtility.ToJson(command);
        }

        public abstract void ProcessCommand(string message);

        public void ProcessCommand(byte[] message)
        {
            ProcessCommand(Encoding.UTF8.GetString(message, 1, message.Length - 1));
        }
    }
}
