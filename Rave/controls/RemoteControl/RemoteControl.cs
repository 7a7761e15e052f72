using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using rage.ToolLib;
using Rave.Instance;
using Rave.RemoteControl.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Utils;

namespace Rave.RemoteControl
{
    /// <summary>
    /// The connection between Rave and the running game. Rave listens on the local machine's
    /// Port; the game connects to it. Both sides send text lines (UTF-8, one command a line,
    /// fields split by a space, hashes as unsigned decimals). Rave sends VIEW_OBJECT type name,
    /// PLAY_SOUND name, STOP_SOUND, START_AUDITION type name and STOP_AUDITION type name; the
    /// game sends VIEW_OBJECT type name to have Rave show that object.
    /// </summary>
    public class RemoteControl : IRemoteControl
    {
        /// <summary>
        /// The port Rave listens on for the game, on this machine only.
        /// </summary>
        public const int Port = 48110;

        private readonly List<TcpClient> m_Games = new List<TcpClient>();
        private TcpListener m_Listener;
        private SynchronizationContext m_Context;

        /// <summary>
        /// Raised on the thread that called Start.
        /// </summary>
        public event Action<IObjectInstance> OnViewObject;

        /// <summary>
        /// Listens for the game. A port another program holds is reported, and Rave runs on
        /// without the game.
        /// </summary>
        public void Start()
        {
            m_Context = SynchronizationContext.Current;
            var listener = new TcpListener(IPAddress.Loopback, Port);
            try
            {
                listener.Start();
            }
            catch (SocketException e)
            {
                ErrorManager.HandleError("The remote control cannot listen for the game on port " + Port + ": " + e.Message);
                return;
            }
            m_Listener = listener;
            new Thread(() => AcceptGames(listener)) { IsBackground = true, Name = "RemoteControl" }.Start();
        }

        public void Shutdown()
        {
            if (null != m_Listener)
            {
                m_Listener.Stop();
                m_Listener = null;
            }
            lock (m_Games)
            {
                foreach (TcpClient game in m_Games)
                {
                    game.Close();
                }
                m_Games.Clear();
            }
        }

        public void ViewObject(uint typeHash, uint nameHash)
        {
            Send("VIEW_OBJECT " + typeHash + " " + nameHash);
        }

        public void PlaySound(string name)
        {
            Send("PLAY_SOUND " + name);
        }

        public void StopSound()
        {
            Send("STOP_SOUND");
        }

        public void StartAuditioningObject(uint typeHash, uint nameHash)
        {
            Send("START_AUDITION " + typeHash + " " + nameHash);
        }

        public void StopAuditioningObject(uint typeHash, uint nameHash)
        {
            Send("STOP_AUDITION " + typeHash + " " + nameHash);
        }

        /// <summary>
        /// Sends the line to each connected game; a game that has gone is dropped.
        /// </summary>
        private void Send(string line)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(line + "\n");
            lock (m_Games)
            {
                foreach (TcpClient game in m_Games.ToArray())
                {
                    try
                    {
                        game.GetStream().Write(bytes, 0, bytes.Length);
                    }
                    catch (Exception)
                    {
                        // The game has gone.
                        m_Games.Remove(game);
                        game.Close();
                    }
                }
            }
        }

        private void AcceptGames(TcpListener listener)
        {
            while (true)
            {
                TcpClient game;
                try
                {
                    game = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    // Stopping the listener ends the wait.
                    return;
                }
                ErrorManager.WriteToLog("Info", "The game connected to the remote control");
                lock (m_Games)
                {
                    m_Games.Add(game);
                }
                new Thread(() => ReadRequests(game)) { IsBackground = true, Name = "RemoteControl game" }.Start();
            }
        }

        /// <summary>
        /// Reads the game's lines until it goes or the connection is closed.
        /// </summary>
        private void ReadRequests(TcpClient game)
        {
            try
            {
                var reader = new StreamReader(game.GetStream(), Encoding.UTF8);
                string line;
                while (null != (line = reader.ReadLine()))
                {
                    string[] fields = line.Split(' ');
                    uint typeHash, nameHash;
                    if (fields.Length == 3 && fields[0] == "VIEW_OBJECT"
                        && uint.TryParse(fields[1], out typeHash) && uint.TryParse(fields[2], out nameHash))
                    {
                        // The lookup tables and the handlers belong to the thread that started.
                        m_Context.Post(state => ViewRequested(typeHash, nameHash), null);
                    }
                    else
                    {
                        ErrorManager.WriteToLog("Warning", "Unknown request from the game: " + line);
                    }
                }
            }
            catch (Exception)
            {
                // The game dropped the connection, or Shutdown closed it.
            }
            lock (m_Games)
            {
                m_Games.Remove(game);
            }
            game.Close();
        }

        /// <summary>
        /// Raises OnViewObject with the loaded object whose type and name hash to those given.
        /// </summary>
        private void ViewRequested(uint typeHash, uint nameHash)
        {
            foreach (Dictionary<string, IObjectInstance> table in RaveInstance.ObjectLookupTables.Values)
            {
                foreach (IObjectInstance objectInstance in table.Values)
                {
                    if (new Hash { Value = objectInstance.Type }.Key == typeHash
                        && new Hash { Value = objectInstance.Name }.Key == nameHash)
                    {
                        if (null != OnViewObject)
                        {
                            OnViewObject(objectInstance);
                        }
                        return;
                    }
                }
            }
            ErrorManager.WriteToLog("Warning", "The game asked to view an object that is not loaded: type " + typeHash + ", name " + nameHash);
        }
    }
}
