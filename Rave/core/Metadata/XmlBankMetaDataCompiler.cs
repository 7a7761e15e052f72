using System.Collections.Generic;
using System.Linq;
using rage;
using rage.ToolLib.Logging;
using Rave.Metadata.Infrastructure.Interfaces;

namespace Rave.Metadata
{
    /// <summary>
    /// Compiles XML banks into metadata: one metadata manager, with its compiler, per metadata type
    /// of the project, keyed by the upper-case type.
    /// </summary>
    public class XmlBankMetaDataCompiler
    {
        public XmlBankMetaDataCompiler(XmlLog log, audProjectSettings projectSettings)
        {
            MetadataManagers = projectSettings.GetMetadataTypes().ToDictionary(
                type => type.Type,
                type => (IMetadataManager)new MetadataManager(new MetadataCompiler(log)));
        }

        public IDictionary<string, IMetadataManager> MetadataManagers { get; private set; }
    }
}
