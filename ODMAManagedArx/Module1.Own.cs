using System;
using System.Runtime.InteropServices;
using ODMAManagedArx;

// The module's own native types, behind the pointers that Module1's helpers take.
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct docReload_stc { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct EbState { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct FontDesrEntry { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct FontStyleEntry { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct DDEServerEventsListener { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct PalleteDialogHook { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct PreviewProvider { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CmdActivate { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SfmCommandHandler { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CmdActivateReference { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SheetSetManagerDialog { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct ReferenceElementDefinition { }

namespace VariableStorage
{
    [StructLayout(LayoutKind.Sequential, Size = 80)] internal struct PWVariableToStore { }
}

namespace a
{
    /// <summary>A path buffer of 260 characters.</summary>
    internal unsafe struct FileBuffer
    {
        internal fixed char Chars[260];
    }
}

internal partial class Module1
{
    /// <summary>Set by SetDstReopening while a sheet set is being reopened.</summary>
    internal static bool IsDstReopening;

    /// <summary>The sheet set manager dialog's window, kept by SetSheetSetManagerWindow.</summary>
    internal static IntPtr SheetSetManagerWindow;

    // The module-level native lists that the exit-time destructors tidy.
    internal static StdLibrary.NativeBlock24Slot04 FontStyleList;
    internal static StdLibrary.NativeBlock24Slot03 FontDescriptionList;
    internal static StdLibrary.NativeBlock24Slot14 EntryList;

    internal unsafe static void TidyFontStyleList()
    {
        fixed (StdLibrary.NativeBlock24Slot04* list = &FontStyleList) Module1.Tidy(list);
    }

    internal unsafe static void TidyFontDescriptionList()
    {
        fixed (StdLibrary.NativeBlock24Slot03* list = &FontDescriptionList) Module1.Tidy(list);
    }

    internal unsafe static void TidyEntryList()
    {
        fixed (StdLibrary.NativeBlock24Slot14* list = &EntryList) Module1.Tidy(list);
    }

    internal static bool HasSheetSetMgr()
    {
        return SheetSetMgr.Instance != null;
    }

    internal unsafe static void SetSheetSetManagerWindow(HWND__* hWnd)
    {
        SheetSetManagerWindow = (IntPtr)hWnd;
    }

    /// <summary>
    /// QueryInterface of the module's COM classes: IUnknown gives the object itself and S_OK,
    /// anything else a null pointer and E_NOINTERFACE.
    /// </summary>
    internal unsafe static int QueryInterface(void* pThis, _GUID* iid, void** ppvObject)
    {
        if (IsIUnknown(iid))
        {
            *ppvObject = pThis;
            return 0;
        }
        *ppvObject = null;
        return E_NOINTERFACE;
    }
}
