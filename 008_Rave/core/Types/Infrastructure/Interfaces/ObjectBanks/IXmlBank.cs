using System.Xml;

namespace Rave.Types.Infrastructure.Interfaces.ObjectBanks
{
    /// <summary>
    /// A bank kept as an XML document. Any change to the document makes it dirty until saved.
    /// </summary>
    public interface IXmlBank : IObjectBank
    {
        string Name { get; }

        XmlDocument Document { get; }

        bool IsDirty { get; }

        bool Save();

        void Reload();
    }
}
