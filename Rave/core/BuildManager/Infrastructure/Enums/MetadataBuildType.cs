namespace Rave.BuildManager.Infrastructure.Enums
{
    /// <summary>
    /// What a metadata build makes of a metadata type: its code or its data.
    /// </summary>
    public enum MetadataBuildType
    {
        Code,
        Data
    }
}
