/*
 * Wraps the metadata compiler it is given; the compiler is set once, at construction.
 */
using Rave.Metadata.Infrastructure.Interfaces;

namespace Rave.Metadata
{
    public class MetadataManager : IMetadataManager
    {
        public MetadataManager(MetadataCompiler compiler)
        {
            Compiler = compiler;
        }

        public MetadataCompiler Compiler { get; private set; }
    }
}
