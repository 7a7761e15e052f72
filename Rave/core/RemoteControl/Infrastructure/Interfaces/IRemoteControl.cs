using System;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.RemoteControl.Infrastructure.Interfaces
{
    /// <summary>
    /// Rave's connection to the running game. Objects are named to the game by the hashes
    /// (rage.ToolLib.Hash) of their metadata type and name.
    /// </summary>
    public interface IRemoteControl
    {
        /// <summary>
        /// Raised when the game asks Rave to show one of the loaded objects.
        /// </summary>
        event Action<IObjectInstance> OnViewObject;

        /// <summary>
        /// Opens the connection to the game.
        /// </summary>
        void Start();

        /// <summary>
        /// Closes the connection.
        /// </summary>
        void Shutdown();

        void ViewObject(uint typeHash, uint nameHash);

        void PlaySound(string name);

        void StopSound();

        void StartAuditioningObject(uint typeHash, uint nameHash);

        void StopAuditioningObject(uint typeHash, uint nameHash);
    }
}
