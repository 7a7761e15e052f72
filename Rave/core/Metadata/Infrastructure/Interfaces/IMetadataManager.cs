namespace Rave.Metadata.Infrastructure.Interfaces
{
    /// <summary>
    /// The compiling side of one metadata type.
    /// </summary>
    public interface IMetadataManager
    {
        MetadataCompiler Compiler { get; }
    }
}
