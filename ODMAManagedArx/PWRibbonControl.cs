using Acad;

namespace ODMAManagedArx
{
    /// <summary>
    /// The plug-in's tab on the host's ribbon.
    /// </summary>
    public static class PWRibbonControl
    {
        internal const string TabId = "ODMAManagedArx.Documents";
        private static RibbonTab _tab;

        public static void Initialize()
        {
            if (_tab != null) return;
            _tab = new RibbonTab { Id = TabId, Title = "Documents" };
            Ribbon.Tabs.Add(_tab);
        }

        /// <summary>Shows and activates the tab, or hides it.</summary>
        public static void Show(bool show)
        {
            if (_tab == null) return;
            _tab.IsVisible = show;
            _tab.IsActive = show;
        }

        public static void Uninitialise()
        {
            if (_tab == null) return;
            Ribbon.Tabs.Remove(_tab);
            _tab = null;
        }
    }
}
