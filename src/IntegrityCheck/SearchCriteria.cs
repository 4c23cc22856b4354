namespace Mimera.Common.Installation.IntegrityCheck
{
    /// <summary>
    /// Named by the integrity check interfaces, which callers implement.
    /// </summary>
    public class SearchCriteria
    {
    }
}
