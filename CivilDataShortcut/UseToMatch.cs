namespace CivilDataShortcut
{
    /// <summary>
    /// How a shortcut finds its object in the drawing.
    /// </summary>
    public enum UseToMatch
    {
        HandleOrName,
        HandleOnly,
        NameOnly
    }
}
