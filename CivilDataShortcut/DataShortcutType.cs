namespace CivilDataShortcut
{
    /// <summary>
    /// Kind of a shortcut; the names are the sub folders of _Shortcuts and the numbers the
    /// entityType of ShortcutsFolders.xml.
    /// </summary>
    public enum DataShortcutType
    {
        Undefined,
        Alignments,
        PipeNetworks,
        PressurePipeNetworks,
        Profiles,
        Surfaces,
        ViewframeGroups,
        Corridors
    }
}
