/*
 * Models one data shortcut stored in its own XML file, whose first ProjectInfo/Shortcuts/Shortcut
 * node holds the data. Load records the file path, takes a Guid from the file name and fills the
 * properties from the Criteria/Object, Criteria/File and DwgRelPath child nodes. Save reopens the
 * same file, writes the properties back into the existing nodes and saves it, so Load or Clone
 * must set XmlFilename first. The parent alignment is kept as one "path:name" string that is split
 * at its last colon. ReferenceODMAID is looked up through WDManager.Dms and cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Windows.Forms;

namespace CivilDataShortcut
{
    public class DataShortcut
    {
        /// <summary>
        /// Owning project, fixed at construction; Clone uses its Folder text to move the XML path.
        /// </summary>
        public DataShortcutProject Project
        {
            get;
            private set;
        }
        public ProjectFolder Folder
        {
            get;
            internal set;
        }

        internal DataShortcut(DataShortcutType type, DataShortcutProject prj, int modelId)
        {
            Type = type;
            ModelId = modelId;
            Project = prj;
        }
        /// <summary>
        /// ModelId stays 0 here until Load or Clone assigns it.
        /// </summary>
        internal DataShortcut(DataShortcutType type, DataShortcutProject prj)
        {
            Type = type;
            Project = prj;
        }
        /// <summary>
        /// Path of the backing XML file, set by Load or Clone and reused by Save.
        /// </summary>
        public string XmlFilename { get; private set; }
        /// <summary>
        /// Criteria/Object is required, and its name, useName, useHandle and type attributes are
        /// read without null checks. DwgRelPath, Criteria/File, ModelId and the two parent
        /// attributes are optional, and when absent the matching properties keep their current
        /// values.
        /// </summary>
        internal void LoadFromShorcutNode(XmlNode shortcutNode)
        {
            XmlNode criteria = shortcutNode.SelectSingleNode("Criteria/Object");

            Name = criteria.Attributes["name"].Value;

            // useName is tested first, so if both flags are "0" the result is HandleOnly. Any
            // value other than "0", such as "-1", counts as on.
            if (criteria.Attributes["useName"].Value == "0")
            {
                UseToMatch = CivilDataShortcut.UseToMatch.HandleOnly;
            }
            else if (criteria.Attributes["useHandle"].Value == "0")
            {
                UseToMatch = CivilDataShortcut.UseToMatch.NameOnly;
            }
            else
            {
                UseToMatch = CivilDataShortcut.UseToMatch.HandleOrName;
            }

            AeccType = criteria.Attributes["type"].Value;

            XmlNode rel = shortcutNode.SelectSingleNode("DwgRelPath");
            if (rel != null)
            {
                DWGRelPath = rel.Attributes["path"].Value;
            }

            XmlNode ssFile = shortcutNode.SelectSingleNode("Criteria/File");
            if (ssFile != null)
            {
                Filename = ssFile.Attributes["name"].Value;
                // Searching by name means a File node without ModelId leaves ModelId unchanged. A
                // non-numeric value makes Int32.Parse throw.
                foreach (XmlAttribute a in ssFile.Attributes)
                {
                    if (a.Name == "ModelId")
                    {
                        ModelId = Int32.Parse(a.Value);
                        break;
                    }
                }
            }

            XmlAttribute parentAlignmentShortcutNameAttr = criteria.Attributes["parentAlignmentShortcutName"];
            if (null != parentAlignmentShortcutNameAttr)
            {
                ParentAlignmentShortcutName = parentAlignmentShortcutNameAttr.Value;
            }

            XmlAttribute parentAlignmentGeometryFileNameAttr = criteria.Attributes["parentAlignmentGeometryFileName"];
            if (null != parentAlignmentGeometryFileNameAttr)
            {
                ParentAlignmentGeometryFileName = parentAlignmentGeometryFileNameAttr.Value;
            }

        }

        /// <summary>
        /// The Guid comes from the text between the last underscore and the last dot, so
        /// "Align_&lt;32 hex digits&gt;.xml" yields those 32 digits. With no underscore the Guid
        /// stays at its default value.
        /// </summary>
        public void Load(string xmlFile)
        {
            XmlFilename = xmlFile;

            int posLoc = XmlFilename.LastIndexOf("_");
            int posDot = XmlFilename.LastIndexOf(".");
            string strGuid;
            if (-1 != posLoc)
            {
                // This runs even when a dot follows, so at least 32 characters must come after the
                // underscore or Substring throws. The dot-based slice then replaces it.
                strGuid = XmlFilename.Substring(posLoc + 1, 32);
                if (-1 != posDot)
                {
                    strGuid = XmlFilename.Substring(posLoc + 1, posDot - posLoc - 1);
                }
                Guid = new Guid(strGuid);
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(XmlFilename);
            // Only the first Shortcut node is read. If none exists, the properties keep their
            // values.
            XmlNode root = xmlDoc.SelectSingleNode("ProjectInfo/Shortcuts/Shortcut");
            if (root != null)
            {
                LoadFromShorcutNode(root);
            }
        }

        /// <summary>
        /// The Shortcut node's own name attribute becomes "Filename:Name". DwgRelPath and
        /// Criteria/File are updated only if present, and no nodes are created.
        /// </summary>
        internal void SaveToShorcutNode(XmlNode shortcutNode)
        {
            shortcutNode.Attributes["name"].Value = Filename + ":" + Name;

            XmlNode rel = shortcutNode.SelectSingleNode("DwgRelPath");
            if (rel != null)
            {
                rel.Attributes["path"].Value = DWGRelPath;
            }
          
            XmlNode ssFile = shortcutNode.SelectSingleNode("Criteria/File");
            if (ssFile != null)
            {
                ssFile.Attributes["name"].Value = Filename;
                Boolean modelIdFind = false;
                foreach (XmlAttribute a in ssFile.Attributes)
                {
                    if (a.Name == "ModelId")
                    {
                        a.Value = ModelId.ToString();
                        modelIdFind = true;
                        break;
                    }
                }

                // The attribute is added only when missing and nonzero. A zero ModelId never adds
                // it but does overwrite an existing one with "0".
                if ((0 != ModelId) && !modelIdFind)
                {
                    ((XmlElement)ssFile).SetAttribute("ModelId", ModelId.ToString());
                }
            }

            XmlNode criteriaNode = shortcutNode.SelectSingleNode("Criteria/Object");
            if (null != criteriaNode)
            {
                // Empty parent values leave the stored attributes as they were, so they cannot be
                // cleared through this method.
                if (!string.IsNullOrEmpty(ParentAlignmentShortcutName))
                {
                    criteriaNode.Attributes["parentAlignmentShortcutName"].Value = ParentAlignmentShortcutName;
                }

                if (!string.IsNullOrEmpty(ParentAlignmentGeometryFileName))
                {
                    criteriaNode.Attributes["parentAlignmentGeometryFileName"].Value = ParentAlignmentGeometryFileName;
                }

                if (UseToMatch.HandleOrName == UseToMatch)
                {
                    // "-1" on both flags means match by handle or name; "0" on one flag turns that
                    // match off.
                    criteriaNode.Attributes["useName"].Value = "-1";
                    criteriaNode.Attributes["useHandle"].Value = "-1";
                }
                else if (UseToMatch.HandleOnly == UseToMatch)
                {
                    criteriaNode.Attributes["useName"].Value = "0";
                    criteriaNode.Attributes["useHandle"].Value = "-1";
                }
                else if (UseToMatch.NameOnly == UseToMatch)
                {
                    criteriaNode.Attributes["useHandle"].Value = "0";
                    criteriaNode.Attributes["useName"].Value = "-1";
                }

                criteriaNode.Attributes["name"].Value = Name;
            }
        }

        /// <summary>
        /// The file is reloaded rather than rebuilt, so nodes and attributes not handled in
        /// SaveToShorcutNode survive the rewrite.
        /// </summary>
        public void Save()
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(XmlFilename);
            XmlNode root = xmlDoc.SelectSingleNode("ProjectInfo/Shortcuts/Shortcut");
            if (root != null)
            {
                SaveToShorcutNode(root);
            }
            xmlDoc.Save(XmlFilename);
        }

        public UseToMatch UseToMatch
        {
            get;
            set;
        }
      
        public int ModelId { get; internal set; }
        public Guid Guid { get; private set; }

        /// <summary>
        /// Cache behind ReferenceODMAID. Clone does not copy it, so a clone resolves its id afresh.
        /// </summary>
        public String _referenceODMAID;
        /// <summary>
        /// First looks up by the project's ODMAID and ModelId, then falls back to a lookup by
        /// Filename. Only a non-empty result stays cached, so an empty result is looked up again on
        /// every read. The setter overrides the cache directly.
        /// </summary>
        public string ReferenceODMAID
        {
            get
            {
                if (string.IsNullOrEmpty(_referenceODMAID))
                {
                    _referenceODMAID = WDManager.Dms.GetOdmaidByReferenceId(Project.ODMAID, (UInt64)ModelId);
                }

                if (string.IsNullOrEmpty(_referenceODMAID))
                {
                    _referenceODMAID = WDManager.Dms.GetOdmaidByFilename(Filename);
                }

                return _referenceODMAID;
            }
            set
            {
                _referenceODMAID = value;
            }
        }
        public DataShortcutType Type { get; internal set; }
        /// <summary>
        /// Derived from the AeccType text on each read. Null or any unlisted type gives Undefined.
        /// </summary>
        public AlignmentType AlignmentType
        {
            get
            {
                switch (AeccType)
                {
                    case "AeccDbAlignment":
                        return AlignmentType.Centerline;
                    case "AeccDbAlignmentOffset":
                        return AlignmentType.Offset;
                    case "AeccDbAlignmentCurbReturn":
                        return AlignmentType.CurbReturn;
                    case "AeccDbAlignmentRail":
                        return AlignmentType.Rail;
                    case "AeccDbAlignmentMisc":
                        return AlignmentType.Misc;
                    default:
                        return AlignmentType.Undefined;
                }
                
            }
        }
        public string AeccType { get; internal set; }
        public string Filename { get; set; }
        public string DWGRelPath { get; set; }
        public string Name { get; set; }
        public string ParentAlignmentShortcutName
        {
            get;
            private set;
        }
        public string ParentAlignmentGeometryFileName
        {
            get;
            set;
        }
        /// <summary>
        /// Text before the last colon, e.g. "dir:sub:Align1" gives "dir:sub". Null when the
        /// shortcut name is empty or has no colon.
        /// </summary>
        public string ParentAlignmentPath
        {
            get
            {
                if (string.IsNullOrEmpty(ParentAlignmentShortcutName))
                {
                    return null;
                }

                int pos = ParentAlignmentShortcutName.LastIndexOf(':');
                if (-1 == pos)
                {
                    return null;
                }

                return ParentAlignmentShortcutName.Substring(0, pos);
            }
            // Replaces every occurrence of the current path text, not just the prefix; empty
            // values, and a shortcut with no parent path, are ignored.
            set
            {
                if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(ParentAlignmentPath))
                {
                    return;
                }

                ParentAlignmentShortcutName = ParentAlignmentShortcutName.Replace(ParentAlignmentPath, value);
            }
        }

        /// <summary>
        /// Replaces only the last occurrence of find and returns an empty string when find is
        /// absent. ParentAlignmentName always passes a substring of source, so the match exists.
        /// </summary>
        private static string ReplaceLast(string source, string find, string replace)
        {
            int place = source.LastIndexOf(find);
            if (place == -1)
                return string.Empty;

            return source.Remove(place, find.Length).Insert(place, replace);
        }

        /// <summary>
        /// Text after the last colon, e.g. "dir:sub:Align1" gives "Align1".
        /// </summary>
        public string ParentAlignmentName
        {
            get
            {
                if (string.IsNullOrEmpty(ParentAlignmentShortcutName))
                {
                    return null;
                }

                int pos = ParentAlignmentShortcutName.LastIndexOf(':');
                if (-1 == pos)
                {
                    return null;
                }

                return ParentAlignmentShortcutName.Substring(pos + 1);
            }
            // Swaps only the text after the last colon, e.g. "a:b:old" with "new" gives "a:b:new";
            // ignored when there is no parent shortcut name.
            set
            {
                if (string.IsNullOrEmpty(value) || ParentAlignmentShortcutName == null)
                {
                    return;
                }

                int pos = ParentAlignmentShortcutName.LastIndexOf(':');
                if (-1 == pos)
                {
                    return;
                }

                ParentAlignmentShortcutName = ReplaceLast(ParentAlignmentShortcutName, 
                    ParentAlignmentShortcutName.Substring(pos+1), value);
            }
        }
        /// <summary>
        /// True when the deleted prefix appears anywhere in Filename, not only at its start.
        /// </summary>
        public bool IsDeleted
        {
            get
            {
                if (Filename.Contains(DataShortcutProject.Deleted_Prefix))
                {
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// A new object is built on each read. MasterModelID and RefElmID both take ModelId,
        /// ModelID stays 0, and reading ReferenceODMAID may trigger a DMS lookup.
        /// </summary>
        public DataShortcutRefInfo RefInfo
        {
            get
            {
                DataShortcutRefInfo ret = new DataShortcutRefInfo();
                ret.MasterModelID = ModelId;
                ret.RefElmID = (UInt32)ModelId;
                ret.ReferenceODMAID = ReferenceODMAID;

                return ret;
            }
        }

        /// <summary>
        /// The user picks a target, with Filename as the default. Only a successful DMS copy
        /// repoints Filename to the saved copy. Cancel or a failed copy returns false and leaves
        /// Filename unchanged.
        /// </summary>
        internal bool ExportRelatedDocument()
        {
            using SaveFileDialog sfd = new SaveFileDialog();
            sfd.FileName = Filename;
            if (sfd.ShowDialog() != DialogResult.OK)
            {
                return false;
            }

            if (WDManager.Dms.CopyOutDocument(ReferenceODMAID, sfd.FileName))
            {
                Filename = sfd.FileName;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Copies every stored value except Folder and the cached ODMAID. It moves XmlFilename by
        /// replacing each occurrence of the old project folder text with the new one. It then
        /// creates the target directory and copies the XML file, overwriting any existing one.
        /// </summary>
        public DataShortcut Clone(DataShortcutProject newDsp)
        {
            DataShortcut cloneDS = new DataShortcut(Type, newDsp);
            cloneDS.DWGRelPath = DWGRelPath;
            cloneDS.Filename = Filename;
            cloneDS.Guid = Guid;
            cloneDS.Name = Name;
            cloneDS.UseToMatch = UseToMatch;
            cloneDS.AeccType = AeccType;
            cloneDS.ModelId = ModelId;
            cloneDS.XmlFilename = XmlFilename;
            cloneDS.ParentAlignmentShortcutName = ParentAlignmentShortcutName;
            cloneDS.ParentAlignmentGeometryFileName = ParentAlignmentGeometryFileName;
            cloneDS.XmlFilename = cloneDS.XmlFilename.Replace( Project.Folder, newDsp.Folder );

            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(cloneDS.XmlFilename));
            System.IO.File.Copy(XmlFilename, cloneDS.XmlFilename, true);

            return cloneDS;
        }
    }

}
