// Stand-in for the CAD host: the native types and calls of its database and reactors that Module1
// uses, and its ribbon, a list of tabs that the plug-in adds its own tab to.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using AcDb;
using AcDbEntities;

namespace Acad
{
    internal enum ErrorStatus
    {
        Ok = 0,
        NotFound = 1
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct AcApDocManagerReactor { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct AcRxEventReactor { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct AcEditorReactor { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct AcPublishReactor { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct AcPublishBeforeJobInfo { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct AcPublishBeginJobInfo { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct AcPublishAggregationInfo { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct AcPublishReactorInfo { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct AcPublishSheetInfo { }

    /// <summary>A tab of the host's ribbon.</summary>
    public class RibbonTab
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public bool IsVisible { get; set; }
        public bool IsActive { get; set; }
    }

    /// <summary>The host's ribbon.</summary>
    public static class Ribbon
    {
        private static readonly List<RibbonTab> tabs = new List<RibbonTab>();

        public static IList<RibbonTab> Tabs { get { return tabs; } }
    }
}

namespace AcDb
{
    internal enum OpenMode
    {
        ForRead,
        ForWrite
    }

    /// <summary>A database handle, one 64-bit value.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct AcDbHandle { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct AcDbStub { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct AcDbTextStyleTable { }

    internal unsafe struct AcDbObjectId
    {
        internal AcDbStub* Stub;
    }

    internal unsafe struct AcDbDatabase
    {
        internal AcDbTextStyleTable* TextStyleTable;
    }
}

namespace AcDbEntities
{
    internal struct AcGePoint3d
    {
        internal double X, Y, Z;
    }

    internal struct AcDbExtents
    {
        internal AcGePoint3d MinPoint, MaxPoint;
    }
}

namespace AcadCore
{
    /// <summary>Holds its critical section at offset 0.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 40)] internal struct CAutoCriticalSection { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CAutoLock { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct RqIterator { }
}

internal partial class Module1
{
    internal unsafe static bool c5ObjIdIsEqualTo(AcDbStub* one, AcDbStub* other)
    {
        return one == other;
    }

    internal unsafe static Acad.ErrorStatus GetTextStyleTable(AcDbDatabase* database, AcDbTextStyleTable** pTable, OpenMode mode)
    {
        // The table is not opened and the mode is ignored, so there is no open object to close
        // afterwards. The host's getTextStyleTable opens the table in the mode given, and the
        // caller must close it.
        if (database->TextStyleTable == null) return Acad.ErrorStatus.NotFound;
        *pTable = database->TextStyleTable;
        return Acad.ErrorStatus.Ok;
    }

    internal unsafe static void CopyPoint(AcGePoint3d* target, AcGePoint3d* source)
    {
        *target = *source;
    }

    /// <summary>Finds the file as given or in the current folder: its full path into the buffer and 0, else -1.</summary>
    internal unsafe static int acedFindFile(char* name, char* buffer, ulong length)
    {
        string file = new string(name);
        // Only the name as given and the current folder are tried here. The host's acedFindFile
        // also searches its support file search path.
        foreach (string candidate in new[] { file, Path.Combine(Environment.CurrentDirectory, Path.GetFileName(file)) })
        {
            if (!File.Exists(candidate)) continue;
            string fullPath = Path.GetFullPath(candidate);
            int count = (int)Math.Min((ulong)fullPath.Length, length - 1);
            for (int i = 0; i < count; i++) buffer[i] = fullPath[i];
            buffer[count] = '\0';
            return 0;
        }
        return -1;
    }
}
