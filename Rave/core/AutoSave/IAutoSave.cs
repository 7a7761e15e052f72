namespace Rave.AutoSave.Infrastructure.Interfaces
{
    /// <summary>
    /// Backs up the checked-out banks while Rave runs, and offers newer backups back at start.
    /// </summary>
    public interface IAutoSave
    {
        void RunAutoRestore();

        void RunCleanUp();

        void Start();

        void Stop();
    }
}
