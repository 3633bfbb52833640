/*
 * Keeps one TCP connection to a game server chosen from the Verify singleton, sends commands, and
 * hands each reply to the CommandProcessor waiting for it. Connect tries the primary server, then
 * the secondary. After a failed send, ReconnectSocket reconnects asynchronously, and while
 * _socketLocked is set SendCommand drops commands. With a key, each message is AES-CBC ciphertext
 * in Base64 ended by a newline and named by its first decrypted byte. Without one, messages are
 * ASCII JSON objects named by their "cmd" field. Processors sit in _commands, shared under a lock
 * with the receive callback thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Networking
{
    public class TcpConnect
    {
        /// <summary>
        /// Size of both the receive buffer and the buffer that holds a partial encrypted line
        /// between reads, so a line longer than this is dropped.
        /// </summary>
        private const int BUFFER_SIZE = 100000;

        private Socket _clientSocket;

        private readonly byte[] _recieveBuffer = new byte[BUFFER_SIZE];

        /// <summary>
        /// Processors waiting for a reply, in the order they were added; each is removed after
        /// handling one message.
        /// </summary>
        private readonly List<CommandProcessor> _commands = new List<CommandProcessor>();

        private readonly byte[] _cryptKey;
        private readonly string _initializationVector;

        private RijndaelManaged _aes;

        private string _ip;
        private int _port;

        /// <summary>
        /// Set while an asynchronous reconnect is running; SendCommand returns at once without
        /// registering or sending anything while it is true.
        /// </summary>
        private bool _socketLocked;

        /// <summary>
        /// The start of an encrypted line whose newline has not arrived yet; _startPos is how many
        /// bytes it holds and _concatBufferUsed says whether it holds any.
        /// </summary>
        private readonly byte[] _concatBuffer = new byte[BUFFER_SIZE];
        private int _startPos = 0;
        private bool _concatBufferUsed = false;
        /// <summary>
        /// Text after the last complete JSON object in plain mode, put in front of the next read.
        /// </summary>
        private string _unparsedMessage = string.Empty;
        private bool _isRatingServer;
        /// <summary>
        /// True when the last synchronous connect reached the primary server;
        /// TryToReconnectToSecondaryServer uses it to pick the other one.
        /// </summary>
        private bool _isPrimaryServer;

        /// <summary>
        /// The key and IV strings are taken as UTF-8 bytes, and a key of zero bytes selects the
        /// plain JSON format for the whole object.
        /// </summary>
        public TcpConnect(string cryptKey = "", string initVector = "")
        {
            _cryptKey = Encoding.UTF8.GetBytes(cryptKey);
            _initializationVector = initVector;
            CreateAes();
        }

        public bool IsConnected => _clientSocket != null && _clientSocket.Connected;

        /// <summary>
        /// Setting Key and IV on RijndaelManaged checks their lengths, so the key must give 16, 24
        /// or 32 bytes and the IV 16, or the constructor throws.
        /// </summary>
        private void CreateAes()
        {
            if (_cryptKey.Length > 0)
            {
                _aes = new RijndaelManaged();

                _aes.BlockSize = 128;
                _aes.KeySize = 256;
                _aes.Mode = CipherMode.CBC;
                _aes.Padding = PaddingMode.PKCS7;

                _aes.Key = _cryptKey;
                _aes.IV = Encoding.UTF8.GetBytes(_initializationVector);
            }
        }

        /// <summary>
        /// Connects synchronously, so it blocks the caller until the primary server answers or
        /// fails.
        /// </summary>
        public void Connect(bool isRatingServer = false)
        {
            _socketLocked = false;
            _isRatingServer = isRatingServer;

            _clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                JsonCollection verify;
                if (!_isRatingServer)
                    verify = SingletonMonoBehaviour<Verify>.Instance.PrimaryMultiplayerServer;
                else
                    verify = SingletonMonoBehaviour<Verify>.Instance.PrimaryRatingServer;

                _ip = verify.IPAdress;
                _port = verify.Port;
                _clientSocket.Connect(new IPEndPoint(IPAddress.Parse(_ip), _port));
                _isPrimaryServer = true;
            }
            catch (SocketException exception)
            {
                Debug.Log("###### connect exeption : ip : " + _ip + " port : " + _port + " message : " + exception.Message);
                // Only a SocketException leads here; if the secondary also fails, nothing is
                // received and IsConnected stays false.
                TryToConnectToSecondaryServer();
                return;
            }
            BeginReceive();
        }

        /// <summary>
        /// Does nothing unless the socket is connected; otherwise posts the first read, and
        /// ReceiveCallback posts each later one.
        /// </summary>
        private void BeginReceive()
        {
            if (_clientSocket == null)
                return;

            if (!_clientSocket.Connected)
                return;

            _clientSocket.SendTimeout = 1000;
            _clientSocket.ReceiveTimeout = 1000;
            _clientSocket.ReceiveBufferSize = _recieveBuffer.Length;
            _clientSocket.BeginReceive(_recieveBuffer, 0, _recieveBuffer.Length, SocketFlags.None, ReceiveCallback, null);
        }

        /// <summary>
        /// Uses a new socket because the one from the failed primary attempt is not reused.
        /// </summary>
        private void TryToConnectToSecondaryServer()
        {
            try
            {
                JsonCollection verify;
                if (!_isRatingServer)
                    verify = SingletonMonoBehaviour<Verify>.Instance.SecondaryMultiplayerServer;
                else
                    verify = SingletonMonoBehaviour<Verify>.Instance.SecondaryRatingServer;

                _ip = verify.IPAdress;
                _port = verify.Port;
                _clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                _clientSocket.Connect(new IPEndPoint(IPAddress.Parse(_ip), _port));
                _isPrimaryServer = false;
            }
            catch (Exception exception)
            {
                Debug.Log(exception.Message);
                return;
            }

            BeginReceive();
        }

        /// <summary>
        /// Runs on the socket's callback thread, so processors are called there and not on Unity's
        /// main thread.
        /// </summary>
        private void ReceiveCallback(IAsyncResult iar)
        {
            int recievedCount;
            try
            {
                recievedCount = _clientSocket.EndReceive(iar);
            }
            catch (Exception exception)
            {
                // the socket was closed (CloseSocket) or replaced (ReconnectSocket) under this receive
                Debug.Log("###### receive ended : " + exception.Message);
                return;
            }
            // Zero bytes means the peer closed the connection; returning without a new
            // BeginReceive ends reading.
            if(recievedCount <= 0)
                return;

            string msg = string.Empty;
            byte[] bmessage = new byte[recievedCount];

            // Encrypted lines end with byte 0x0a, and a read can hold several lines or part of
            // one, so bytes are split at each newline.
            if (_cryptKey.Length > 0)
            {
                Buffer.BlockCopy(_recieveBuffer, 0, bmessage, 0, recievedCount);

                int start = 0;

                for (var i = 0; i < recievedCount; i++)
                {
                    if (bmessage[i] == 0x0a)
                    {
                        try
                        {
                            int msgCount = i - start;

                            // A held start plus this segment that would not fit the buffer are
                            // both dropped, and the line is lost.
                            if (_concatBufferUsed && _startPos + msgCount > _concatBuffer.Length)
                            {
                                _concatBufferUsed = false;
                                _startPos = 0;
                            }
                            else if (_concatBufferUsed)
                            {
                                // The first newline of a read completes the held line: the bytes
                                // before it are appended and the joined line is decrypted.
                                // Example: a read "AAA" holds 3 bytes, then "BB\nCC" gives line
                                // "AAABB" and holds "CC".
                                Buffer.BlockCopy(bmessage, start, _concatBuffer, _startPos, msgCount);

                                int newBufferSize = _startPos + msgCount;
                                byte[] newBuffer = new byte[newBufferSize];
                                Buffer.BlockCopy(_concatBuffer, 0, newBuffer, 0, newBufferSize);

                                _concatBufferUsed = false;
                                _startPos = 0;

                                newBuffer = DecryptCommandBytes(newBuffer);

                                ProcessCommand(newBuffer);
                            }
                            else
                            {
                                // A line lying wholly inside this read; a newline at position 0
                                // gives an empty line, which fails in decryption and is dropped.
                                byte[] buffer = new byte[msgCount];
                                Buffer.BlockCopy(bmessage, start, buffer, 0, msgCount);

                                buffer = DecryptCommandBytes(buffer);

                                ProcessCommand(buffer);
                            }
                        }
                        catch (Exception exception)
                        {
                            // an empty or broken line: drop it, the next ones still reach their commands
                            Debug.Log("###### message dropped : " + exception.Message);
                        }

                        // Later lines of the same read start after this newline and never use the
                        // held buffer, since the first line cleared it.
                        start = i + 1;
                    }
                }

                // No newline in this read: the whole read is appended to any held start, or
                // everything held is dropped if it would overflow.
                if (start == 0)
                {
                    int offset = _concatBufferUsed ? _startPos : 0;
                    if (offset + recievedCount > _concatBuffer.Length)
                    {
                        _concatBufferUsed = false;
                        _startPos = 0;
                    }
                    else
                    {
                        Buffer.BlockCopy(bmessage, 0, _concatBuffer, offset, recievedCount);
                        _concatBufferUsed = true;
                        _startPos = offset + recievedCount;
                    }
                }
                else if (start < recievedCount)
                {
                    // Bytes after the last newline start a new held line at offset 0; the old held
                    // part was already used by the first line.
                    Buffer.BlockCopy(bmessage, start, _concatBuffer, 0, recievedCount - start);
                    _concatBufferUsed = true;
                    _startPos = recievedCount - start;
                }
                else
                    _concatBufferUsed = false;
            }
            else
            {
                Buffer.BlockCopy(_recieveBuffer, 0, bmessage, 0, recievedCount);
                // Plain mode keeps leftover text as a string, and each byte becomes one ASCII
                // character.
                msg = _unparsedMessage + Encoding.ASCII.GetString(bmessage);

                // one JSON object after another, each ending where its braces close; the unfinished rest waits for the next read
                int start = 0;
                int depth = 0;
                bool inString = false;
                bool escaped = false;
                for (var i = 0; i < msg.Length; i++)
                {
                    char ch = msg[i];
                    if (escaped)
                        escaped = false;
                    else if (inString)
                    {
                        // Inside a string a backslash escapes the next character and a quote ends
                        // the string, so braces in string values do not change depth. Example: in
                        // {"a":"}"} only the last brace closes the object.
                        escaped = ch == '\\';
                        inString = ch != '"';
                    }
                    else if (ch == '"')
                        inString = true;
                    else if (ch == '{')
                        depth++;
                    else if (ch == '}' && --depth == 0)
                    {
                        try
                        {
                            ProcessCommands(msg.Substring(start, i + 1 - start));
                        }
                        catch (Exception exception)
                        {
                            Debug.Log("###### message dropped : " + exception.Message);
                        }
                        start = i + 1;
                    }
                }
                // Text after the last closed object, such as an unfinished {"b, waits for the next
                // read.
                _unparsedMessage = msg.Substring(start);
            }
            // Posts the next read on the current _clientSocket, which may be a socket made by a
            // reconnect.
            _clientSocket.BeginReceive(_recieveBuffer, 0, _recieveBuffer.Length, SocketFlags.None, ReceiveCallback, null);
        }

        /// <summary>
        /// An empty array throws here, and the per-line catch in ReceiveCallback drops the line.
        /// </summary>
        private byte GetCommandNum(byte[] data)
        {
            return data[0];
        }

        /// <summary>
        /// The processor is registered before the send so that a fast reply already finds it.
        /// </summary>
        public void SendCommand(CommandProcessor command)
        {
            if (_socketLocked)
                return;

            lock (_commands)
                _commands.Add(command);
            string msg = command.CreateCommand(command);

            // Encrypted sends get a newline terminator from ValidatedEncryptCommand; plain JSON is
            // sent as-is, with no terminator.
            byte[] data = _cryptKey.Length > 0 ? EncryptCommand(msg) : Encoding.ASCII.GetBytes(msg);

            SocketAsyncEventArgs sendArgs = new SocketAsyncEventArgs();

            if (_clientSocket.Connected)
            {
                sendArgs.SetBuffer(data, 0, data.Length);
                _clientSocket.SendAsync(sendArgs);
            }
            else
            {
                // not sent: no reply will come for it
                lock (_commands)
                    _commands.Remove(command);
                ReconnectSocket();
            }
        }

        /// <summary>
        /// Sends the stream's bytes always through EncryptCommand, whatever format the rest of the
        /// object uses.
        /// </summary>
        public void SendCommand(CommandProcessor command, MemoryStream stream)
        {
            if (_socketLocked)
                return;

            lock (_commands)
                _commands.Add(command);

            byte[] data = EncryptCommand(stream.ToArray());

            SocketAsyncEventArgs sendArgs = new SocketAsyncEventArgs();

            if (_clientSocket.Connected)
            {
                sendArgs.SetBuffer(data, 0, data.Length);
                _clientSocket.SendAsync(sendArgs);
            }
            else
            {
                // not sent: no reply will come for it
                lock (_commands)
                    _commands.Remove(command);
                ReconnectSocket();
            }
        }

        /// <summary>
        /// Adds a processor without sending, so it will handle the next message carrying its
        /// command name.
        /// </summary>
        public void RegisterCommand(CommandProcessor command)
        {
            lock (_commands)
                _commands.Add(command);
        }

        public delegate bool GetCommand(string str);

        /// <summary>
        /// Starts an asynchronous connect to the same address; ConnectCallback clears _socketLocked
        /// when it ends, success or not.
        /// </summary>
        private void ReconnectSocket()
        {
            _socketLocked = true;
            _clientSocket.Close();
            _clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                Debug.Log("###### clientSocket.BeginConnect : ip : " + _ip + " port : " + _port);
                _clientSocket.BeginConnect(IPAddress.Parse(_ip), _port, ConnectCallback, _clientSocket);
            }
            catch (SocketException exception)
            {
                Debug.Log("###### connect exception : ip : " + _ip + " port : " + _port + " message : " + exception.Message);
                _socketLocked = false;
                TryToReconnectToSecondaryServer();
            }
        }

        /// <summary>
        /// On success restarts reading with shorter timeouts than BeginReceive sets; a failed
        /// connect is only logged, so the next send will reconnect again.
        /// </summary>
        private void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                if (ar.AsyncState is Socket socket)
                    socket.EndConnect(ar);

                if (_clientSocket.Connected)
                {
                    _clientSocket.SendTimeout = 500;
                    _clientSocket.ReceiveTimeout = 500;
                    _clientSocket.BeginReceive(_recieveBuffer, 0, _recieveBuffer.Length, SocketFlags.None, ReceiveCallback, null);
                }
            }
            catch (Exception exception)
            {
                Debug.LogError("###### Socket connect exception : " + exception.Message + " ip : " + _ip + " port : " + _port);
            }

            _socketLocked = false;
        }

        private void TryToReconnectToSecondaryServer()
        {
            _socketLocked = true;
            _clientSocket.Close();
            _clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                JsonCollection verify;
                // Picks the server other than the one the last synchronous connect reached.
                if (!_isRatingServer)
                    verify = _isPrimaryServer ? SingletonMonoBehaviour<Verify>.Instance.SecondaryMultiplayerServer : SingletonMonoBehaviour<Verify>.Instance.PrimaryMultiplayerServer;
                else
                    verify = _isPrimaryServer ? SingletonMonoBehaviour<Verify>.Instance.SecondaryRatingServer : SingletonMonoBehaviour<Verify>.Instance.PrimaryRatingServer;

                _ip = verify.IPAdress;
                _port = verify.Port;
                _clientSocket.BeginConnect(IPAddress.Parse(_ip), _port, ConnectCallback, _clientSocket);
            }
            catch (Exception exception)
            {
                Debug.Log("###### connect exception : ip : " + _ip + " port : " + _port + " message : " + exception.Message);
                _socketLocked = false;
                // The exception leaves through ReconnectSocket's catch to whoever called
                // SendCommand.
                throw;
            }
        }

        /// <summary>
        /// The first processor in _commands with the same name handles the message and is removed;
        /// a message that no processor waits for is dropped.
        /// </summary>
        private void ProcessCommands(string strMessage)
        {
            string commandName = GetCommandName(strMessage);

            lock (_commands)
            {
                CommandProcessor processor = _commands.FirstOrDefault(item => item.CommandName == commandName);
                if (processor == null)
                    return;

                processor.ProcessCommand(strMessage);
                _commands.Remove(processor);
            }
        }

        /// <summary>
        /// Maps the first byte to a command name: 1 newAccount, 2 newPerson, 101 saveRating, 102
        /// getRating; any other value also goes to newAccount.
        /// </summary>
        private void ProcessCommand(byte[] commandBytes)
        {
            byte commandNum = GetCommandNum(commandBytes);
            string commandName = string.Empty;

            switch (commandNum)
            {
                case 1:
                    commandName = "newAccount";
                    break;
                case 2:
                    commandName = "newPerson";
                    break;
                case 101:
                    commandName = "saveRating";
                    break;
                case 102:
                    commandName = "getRating";
                    break;
                default:
                    commandName = "newAccount";
                    break;
            }

            lock (_commands)
            {
                CommandProcessor processor = _commands.FirstOrDefault(item => item.CommandName == commandName);
                if (processor == null)
                    return;

                // The processor gets the whole decrypted array, command byte included.
                processor.ProcessCommand(commandBytes);
                _commands.Remove(processor);
            }
        }

        /// <summary>
        /// Reads the characters after "cmd" up to the next quote. The offset of 6 skips cmd":"
        /// written without spaces, so "cmd":"getRating" yields getRating.
        /// </summary>
        private string GetCommandName(string jsonMessage)
        {
            string commandName = string.Empty;

            int idx = jsonMessage.IndexOf("cmd", StringComparison.Ordinal);
            // If "cmd" is absent, IndexOf gives -1 and reading starts at index 5.
            int cmdStart = idx + 6;

            for (var index = cmdStart; index < jsonMessage.Length; index++)
            {
                if (jsonMessage[index] == '"')
                    break;
                commandName += jsonMessage[index];
            }

            return commandName;
        }

        /// <summary>
        /// Each call makes a new encryptor with the same key and IV. PKCS7 pads to whole 16-byte
        /// blocks, so 20 bytes of JSON give 32 ciphertext bytes, 44 Base64 characters and 45 bytes
        /// with the newline.
        /// </summary>
        private byte[] ValidatedEncryptCommand(string jsonCommand)
        {
            ICryptoTransform transform = _aes.CreateEncryptor();

            byte[] source = Encoding.UTF8.GetBytes(jsonCommand);
            byte[] resultBytes = transform.TransformFinalBlock(source, 0, source.Length);

            string result = Convert.ToBase64String(resultBytes);

            result += '\n';

            byte[] buffer = Encoding.UTF8.GetBytes(result);
            return buffer;
        }

        private byte[] ValidatedEncryptCommand(byte[] command)
        {
            ICryptoTransform transform = _aes.CreateEncryptor();

            byte[] resultBytes = transform.TransformFinalBlock(command, 0, command.Length);

            string result = Convert.ToBase64String(resultBytes);

            result += '\n';

            byte[] buffer = Encoding.UTF8.GetBytes(result);
            return buffer;
        }

        /// <summary>
        /// If no AES object exists, CreateAes is tried first; with a zero-byte key it creates none.
        /// </summary>
        private byte[] EncryptCommand(string jsonCommand)
        {
            if (_aes != null)
                return ValidatedEncryptCommand(jsonCommand);
            else
            {
                CreateAes();
                return ValidatedEncryptCommand(jsonCommand);
            }
        }

        public byte[] EncryptCommand(byte[] command)
        {
            if (_aes != null)
                return ValidatedEncryptCommand(command);
            else
            {
                CreateAes();
                return ValidatedEncryptCommand(command);
            }
        }

        /// <summary>
        /// Reverses the send format: UTF-8 text, Base64-decoded, then AES-decrypted. Bad Base64 or
        /// bad padding throws.
        /// </summary>
        private string ValidatedDecryptCommand(byte[] encryptedBytes)
        {
            string encrypted = Encoding.UTF8.GetString(encryptedBytes);
            byte[] inputBytes = Convert.FromBase64String(encrypted);

            ICryptoTransform transform = _aes.CreateDecryptor();

            byte[] resultBytes = transform.TransformFinalBlock(inputBytes, 0, inputBytes.Length);

            string result = Encoding.UTF8.GetString(resultBytes);
            return result;
        }

        private byte[] ValidatedDecryptCommandBytes(byte[] encryptedBytes)
        {
            string encrypted = Encoding.UTF8.GetString(encryptedBytes);
            byte[] inputBytes = Convert.FromBase64String(encrypted);

            ICryptoTransform transform = _aes.CreateDecryptor();

            byte[] resultBytes = transform.TransformFinalBlock(inputBytes, 0, inputBytes.Length);

            return resultBytes;
        }

        private string DecryptCommand(byte[] encryptedBytes)
        {
            if (_aes != null)
                return ValidatedDecryptCommand(encryptedBytes);
            else
            {
                CreateAes();
                return ValidatedDecryptCommand(encryptedBytes);
            }
        }

        /// <summary>
        /// Used by ReceiveCallback on each complete line with the newline already removed.
        /// </summary>
        public byte[] DecryptCommandBytes(byte[] encryptedBytes)
        {
            if(_aes != null)
                return ValidatedDecryptCommandBytes(encryptedBytes);
            else
            {
                CreateAes();
                return ValidatedDecryptCommandBytes(encryptedBytes);
            }
        }

        /// <summary>
        /// Does nothing unless connected; after Close, a pending receive ends with an exception
        /// that ReceiveCallback logs.
        /// </summary>
        public void CloseSocket()
        {
            if (_clientSocket == null || !_clientSocket.Connected) return;

            _clientSocket.Shutdown(SocketShutdown.Both);
            _clientSocket.Close();
        }
    }
}
