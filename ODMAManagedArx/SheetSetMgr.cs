using System;
using System.Collections.Generic;
using System.IO;

namespace ODMAManagedArx
{
    /// <summary>
    /// Keeps the sheet set databases that were opened from the DMS, by their local path.
    /// </summary>
    public class SheetSetMgr
    {
        private readonly Dictionary<string, SheetSetDBDescriptor> _databases =
            new Dictionary<string, SheetSetDBDescriptor>(StringComparer.OrdinalIgnoreCase);

        public static SheetSetMgr Instance { get; internal set; }

        /// <summary>Whether a new sheet is to be opened, as last requested.</summary>
        public bool NeedToOpenNewSheet { get; private set; }

        public void IsNeedToOpenNewSheet(bool openRequired)
        {
            NeedToOpenNewSheet = openRequired;
        }

        public void AddFileNameToODMAidPair(string filePath, string odmaid)
        {
            _databases[filePath] = new SheetSetDBDescriptor(filePath, odmaid);
        }

        public SheetSetDBDescriptor getDatabaseDescrByFilePath(string filePath)
        {
            SheetSetDBDescriptor descriptor;
            return _databases.TryGetValue(filePath, out descriptor) ? descriptor : null;
        }

        /// <summary>Forgets the database and deletes its local copy.</summary>
        public void CloseDeleteDatabase(string filePath)
        {
            _databases.Remove(filePath);
            if (File.Exists(filePath)) File.Delete(filePath);
        }
    }

    /// <summary>
    /// A sheet set database: its local path and its document in the DMS.
    /// </summary>
    public class SheetSetDBDescriptor
    {
        public SheetSetDBDescriptor(string filePath, string odmaid)
        {
            FilePath = filePath;
            ODMAID = odmaid;
        }

        public string FilePath { get; private set; }
        public string ODMAID { get; private set; }

        /// <summary>Takes the document's lock in the DMS; says whether it got it.</summary>
        public bool LockFromCreateFile()
        {
            return CivilDataShortcut.WDManager.Dms.LockDocument(ODMAID);
        }
    }
}
