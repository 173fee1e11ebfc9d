using CivilDataShortcut;

namespace ODMAManagedArx
{
    /// <summary>
    /// The class that the CAD host calls when it loads the plug-in and when it unloads it.
    /// </summary>
    public class ExtensionApplication
    {
        /// <summary>
        /// Connects to the DMS (its working area from the setting DMS_ROOT), creates the sheet set
        /// manager and the form processor, registers the exit-time cleanups and shows the ribbon tab.
        /// </summary>
        public void Initialize()
        {
            WDManager.Dms = new DmsConnection();
            SheetSetMgr.Instance = new SheetSetMgr();
            UnderlayFormProcessor.Instance = new UnderlayFormProcessor();
            Module1.RegisterFontStyleListCleanup();
            Module1.RegisterFontDescriptionListCleanup();
            Module1.RegisterEntryListCleanup();
            Module1.InitializePwRibbon();
            Module1.ShowPwRibbon();
        }

        public void Terminate()
        {
            Module1.UninitializePwRibbon();
        }
    }
}
