/*
 * Carries the ids that tie a shortcut to its referenced model and document, filled by
 * DataShortcut.RefInfo from ModelId and ReferenceODMAID.
 */
using System;

namespace CivilDataShortcut
{
    public class DataShortcutRefInfo
    {
        public int MasterModelID
        {
            get;
            set;
        }
        public int ModelID
        {
            get;
            set;
        }
        public string ReferenceODMAID
        {
            get;
            set;
        }
        public UInt64 RefElmID
        {
            get;
            set;
        
        }
    }
}
