namespace Rave.Types.Infrastructure.Enums
{
    /// <summary>
    /// What a bank holds: templates, or objects.
    /// </summary>
    public enum BankTypes
    {
        Template,
        Object
    }
}
