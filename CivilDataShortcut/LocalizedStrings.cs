namespace CivilDataShortcut
{
    /// <summary>
    /// Texts that the library shows to a person.
    /// </summary>
    public static class LocalizedStrings
    {
        public const string DWGFilter = "Drawings (*.dwg)|*.dwg|All files (*.*)|*.*";
        public const string QuestionAboutSearchPath = "Add the folder {0} to the search paths?";
        public const string PWCaption = "Data Shortcuts";
        public const string QuestionAboutSavePath = "Import the other drawings into the same DMS folder?";
    }
}
