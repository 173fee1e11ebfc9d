namespace CivilDataShortcut
{
    /// <summary>
    /// Kind of an alignment; the numbers are the alignType of ShortcutsFolders.xml.
    /// </summary>
    public enum AlignmentType
    {
        Undefined,
        Centerline,
        Offset,
        CurbReturn,
        Rail,
        Misc
    }
}
