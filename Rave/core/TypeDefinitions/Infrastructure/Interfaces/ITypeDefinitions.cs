using System.Collections.Generic;

namespace Rave.TypeDefinitions.Infrastructure.Interfaces
{
    /// <summary>
    /// The object types of one metadata type.
    /// </summary>
    public interface ITypeDefinitions
    {
        TypeDefinition FindTypeDefinition(string typeName);

        IEnumerable<TypeDefinition> Definitions { get; }
    }
}
