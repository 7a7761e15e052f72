namespace Rave.Types.Infrastructure.Interfaces.ObjectBanks
{
    /// <summary>
    /// A bank of objects of one metadata type, kept in one file.
    /// </summary>
    public interface IObjectBank
    {
        string FilePath { get; }

        string Type { get; }
    }
}
