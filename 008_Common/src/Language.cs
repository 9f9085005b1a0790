namespace Common
{
    /// <summary>
    /// The user interface language kept in the INI as _Language.
    /// </summary>
    public enum Language
    {
        English = 0,
        Hebrew = 1
    }
}
