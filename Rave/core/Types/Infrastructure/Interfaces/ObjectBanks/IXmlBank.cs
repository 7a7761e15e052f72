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

        /// <summary>
        /// Whether the bank is among RaveInstance.CheckedOutBanks.
        /// </summary>
        bool IsCheckedOut { get; }

        bool Save();

        void Reload();

        /// <summary>
        /// Opens the bank for edit through the asset manager, in a changelist of its own. A bank
        /// another workspace has open is refused, unless allowMultiCheckout is set.
        /// </summary>
        void CheckOut(bool allowMultiCheckout);

        /// <summary>
        /// Saves the bank when changed and submits the changelist it is open in.
        /// </summary>
        void CheckIn();

        /// <summary>
        /// Reverts the changelist the bank is open in and reads the bank again.
        /// </summary>
        void Revert();
    }
}
