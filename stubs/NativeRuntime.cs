// Stand-in for the native runtime that Module1 is built against: the C++ standard library
// (StdLibrary), ATL (AtlLib), and the Win32 and COM types and calls. The types have the sizes that
// the helpers read; the functions do the real work on the memory they are given.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace StdLibrary
{
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct NativeBlock16Slot01 { }
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct NativeBlock16Slot03 { }
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct NativeBlock16Slot07 { }
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct NativeBlock16Slot09 { }
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct NativeBlock16Slot11 { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct NativeBlock24Slot01 { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct NativeBlock24Slot03 { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct NativeBlock24Slot04 { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct NativeBlock24Slot05 { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct NativeBlock24Slot06 { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct NativeBlock24Slot07 { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct NativeBlock24Slot08 { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct NativeBlock24Slot14 { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct NativeBlock24Slot15 { }
    [StructLayout(LayoutKind.Sequential, Size = 40)] internal struct NativeBlock40Slot04 { }
    [StructLayout(LayoutKind.Sequential, Size = 40)] internal struct NativeBlock40Slot05 { }
    [StructLayout(LayoutKind.Sequential, Size = 56)] internal struct NativeBlock56Slot01 { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeBlock8Slot01 { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct DdPointer { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct DeIterator { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct DgPointer { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct DlPosition { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct DmPosition { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct DnPosition { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct DqIterator { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct EzIterator { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct FaObjectId { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct FbIterator { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct FdIterator { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct FjIterator { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct FkIterator { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct FlSlot { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct FrIterator { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct FsSlot { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct FtSlot { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct FvPointer { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct FxIterator { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct FyPointer { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct GaSlot { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct HdBuffer { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct HeBuffer { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct HfBuffer { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct HjBuffer { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct IgBuffer { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct IhBuffer { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct IiBuffer { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct OqPointer { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct OtSlot { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct QyIterator { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct RdSlot { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct ReIterator { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct RhIterator { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct RkBuffer { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct RrSlot { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct RsPosition { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct RtFontEntry { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct TkVariable { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct TlValue { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct TqEndPointer { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct TrPosition { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct TzPosition { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct UaObjectId { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct UdIterator { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct UePosition { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct UfReference { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct WValue { }
    internal struct _Any_tag { }
    internal struct _General_ptr_iterator_tag { }
    internal struct NilTag { }
    internal struct tb { }
}

namespace AtlLib
{
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CAtlModule { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CComModule { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CComObjectRootBase { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CRegObject { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct ComBstr { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct DsPointer { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct DvPointer { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct ElTypeInfo { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct EmTypeInfo { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct EnTypeInfo { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct EoTypeInfo { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct EpTypeInfo { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct EqTypeInfo { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct GjConnectionPoint { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct GkPointer { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct GlConnectionContainer { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct GmPointer { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct GnBuffer { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct GoBuffer { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct GpBuffer { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct GqHandle { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct GrState { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct GtUnknown { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct GuPointer { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct RwPointer { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct RxConnectionPoints { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct RyPointer { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct RzDdeEvents { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SkPreviewProvider { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SlCmdActivate { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SmCommandHandler { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SnCmdReference { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SoCmdActivate { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SpCmdActivate { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct TcPointer { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct TdPointer { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct TePointer { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct TfNamedNodeMap { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct TgNamedNodeMap { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct ThNode { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct TiNode { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct TtPointer { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct TuPointer { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct TvReference { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct TwPointer { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct TxRelation { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct TyPointer { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct _ATL_MODULE70 { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct _ATL_REGMAP_ENTRY { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct CComVariant { }

    /// <summary>An interface map entry: the IID, the interface's offset in the object, and a function.</summary>
    internal unsafe struct _ATL_INTMAP_ENTRY
    {
        internal _GUID* piid;
        internal ulong dw;
        internal void* pFunc;
    }
}

namespace MSXML2
{
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct IXMLDOMNode { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct IXMLDOMNamedNodeMap { }
}

[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct IUnknown { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct IDispatch { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct IEnumConnectionPoints { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct IConnectionPoint { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct IConnectionPointContainer { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct HWND__ { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct _GUID { }
[StructLayout(LayoutKind.Sequential, Size = 40)] internal struct _RTL_CRITICAL_SECTION { }
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct tagVARIANT { }

internal partial class Module1
{
    internal const int E_NOINTERFACE = -2147467262;
    private static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");
    private static readonly ConcurrentDictionary<long, object> CriticalSections = new ConcurrentDictionary<long, object>();
    private static readonly Stack<IntPtr> ExitHandlers = new Stack<IntPtr>();
    [ThreadStatic] private static IntPtr wcstokPlace;

    internal unsafe static bool IsIUnknown(_GUID* iid)
    {
        return *(Guid*)iid == IID_IUnknown;
    }

    internal unsafe static void* malloc(ulong size)
    {
        try
        {
            return (void*)Marshal.AllocHGlobal((IntPtr)(long)size);
        }
        catch (OutOfMemoryException)
        {
            return null;
        }
    }

    internal static void free(long block)
    {
        if (block != 0L) Marshal.FreeHGlobal((IntPtr)block);
    }

    internal static void Deallocate(long block, ulong count, ulong size)
    {
        free(block);
    }

    internal static void ReleaseHandle(long handle)
    {
        free(handle);
    }

    /// <summary>Tidies a vector (first, last, end): frees its block and zeroes the three pointers.</summary>
    internal unsafe static void Tidy(void* vector)
    {
        // Unlike the library's _Tidy, which destroys each element before freeing the block, this
        // frees only the block. Any memory the elements own is left as it is.
        long* pointers = (long*)vector;
        free(pointers[0]);
        pointers[0] = pointers[1] = pointers[2] = 0L;
    }

    internal unsafe static void FreeSlot(AcadCore.RqIterator* slot)
    {
        free(*(long*)slot);
        *(long*)slot = 0L;
    }

    internal unsafe static void ClearState(AtlLib.GrState* state)
    {
        *(long*)state = 0L;
    }

    internal unsafe static docReload_stc* CopyRange(docReload_stc* first, docReload_stc* last, docReload_stc* dest, StdLibrary.QyIterator* al, StdLibrary._General_ptr_iterator_tag category, StdLibrary._Any_tag tag)
    {
        while (first != last) *dest++ = *first++;
        return dest;
    }

    /// <summary>Constructs a node's 64-bit value in place from the value given.</summary>
    internal unsafe static void ConstructNode(void* al, void* node, bool flag, void* value, StdLibrary.NilTag nil)
    {
        *(long*)node = *(long*)value;
    }

    internal unsafe static int IsEqual(StdLibrary.WValue* left, StdLibrary.WValue* right)
    {
        return *(long*)left == *(long*)right ? 1 : 0;
    }

    internal unsafe static void SetState(EbState* state, int value)
    {
        *(long*)state = value;
    }

    /// <summary>
    /// Writes the symmetric difference of two sorted ranges of 64-bit values from the position
    /// that *dest holds, and leaves *dest at its end.
    /// </summary>
    internal unsafe static void SymmetricDifference(StdLibrary.DqIterator* dest, StdLibrary.DqIterator first1, StdLibrary.DqIterator last1, StdLibrary.DqIterator first2, StdLibrary.DqIterator last2, StdLibrary.tb tag)
    {
        ulong* a = *(ulong**)&first1, aEnd = *(ulong**)&last1, b = *(ulong**)&first2, bEnd = *(ulong**)&last2;
        ulong* d = *(ulong**)dest;
        while (a != aEnd && b != bEnd)
        {
            if (*a < *b) *d++ = *a++;
            else if (*b < *a) *d++ = *b++;
            else { a++; b++; }
        }
        while (a != aEnd) *d++ = *a++;
        while (b != bEnd) *d++ = *b++;
        *(ulong**)dest = d;
    }

    internal static void ThrowHResult(int hr)
    {
        Marshal.ThrowExceptionForHR(hr);
    }

    /// <summary>
    /// Walks an ATL interface map, ended by a null IID: IUnknown takes the first entry, a matching
    /// IID the object's address plus the entry's offset.
    /// </summary>
    internal unsafe static int InternalQueryInterface(void* pThis, AtlLib._ATL_INTMAP_ENTRY* entries, _GUID* iid, void** ppvObject)
    {
        for (var entry = entries; entry->piid != null; entry++)
        {
            // Each entry is treated as a plain offset entry, so pFunc is never called and the
            // pointer handed back gets no AddRef. ATL calls an entry's function unless it is the
            // simple-entry marker, and AddRefs the interface it returns.
            if (entry == entries && IsIUnknown(iid) || IsEqualGUID(entry->piid, iid) != 0)
            {
                *ppvObject = (byte*)pThis + entry->dw;
                return 0;
            }
        }
        *ppvObject = null;
        return E_NOINTERFACE;
    }

    /// <summary>There is no registry here: registration fails with E_FAIL.</summary>
    internal unsafe static int UpdateRegistryFromResource(AtlLib.CAtlModule* module, uint nResID, int bRegister, AtlLib._ATL_REGMAP_ENTRY* entries)
    {
        return -2147467259;
    }

    internal unsafe static int UpdateRegistryFromResource(AtlLib.CAtlModule* module, char* lpszRes, int bRegister, AtlLib._ATL_REGMAP_ENTRY* entries)
    {
        return -2147467259;
    }

    internal static uint GetLastError()
    {
        // This gives only the code left by the last platform-invoke call marked SetLastError, not
        // the thread's last error code as the Win32 GetLastError does.
        return (uint)Marshal.GetLastWin32Error();
    }

    /// <summary>The task allocator on the process heap: any uint size, null where it can't be had.</summary>
    internal unsafe static IntPtr CoTaskMemAlloc(uint size)
    {
        // The block comes from AllocHGlobal, not from the COM task allocator. It must go back
        // through free or CoTaskMemRealloc here; the task allocator's own free (CoTaskMemFree)
        // does not take it.
        return (IntPtr)malloc(size);
    }

    internal unsafe static IntPtr CoTaskMemRealloc(void* memory, uint size)
    {
        try { return Marshal.ReAllocHGlobal((IntPtr)memory, (IntPtr)(long)size); }
        catch (OutOfMemoryException) { return IntPtr.Zero; }
    }

    internal unsafe static void EnterCriticalSection(_RTL_CRITICAL_SECTION* section)
    {
        // The lock is an object keyed by the section's address, and nothing is kept in the
        // section's 40 bytes. A section freed and later reused at the same address shares the old
        // lock, because entries are never removed. Leaving a section that was never entered
        // throws, since its key is missing.
        Monitor.Enter(CriticalSections.GetOrAdd((long)section, key => new object()));
    }

    internal static void LeaveCriticalSection(long section)
    {
        Monitor.Exit(CriticalSections[section]);
    }

    internal unsafe static int IsEqualGUID(_GUID* one, _GUID* other)
    {
        return *(Guid*)one == *(Guid*)other ? 1 : 0;
    }

    internal unsafe static int VariantClear(tagVARIANT* variant)
    {
        // Only a VT_BSTR value (type 8) is released; the Win32 VariantClear also releases
        // interfaces, SAFEARRAYs and records. The whole variant is then zeroed, whereas the real
        // function sets only the type field to VT_EMPTY.
        if (*(ushort*)variant == 8) Marshal.FreeBSTR(*(IntPtr*)((byte*)variant + 8));
        *variant = default(tagVARIANT);
        return 0;
    }

    /// <summary>
    /// The C tokenizer: with a null string it goes on from its place, kept per thread when the
    /// context is 0, else in the char* that the context points at.
    /// </summary>
    internal unsafe static char* wcstok(char* text, char* delimiters, long context)
    {
        char* place = text != null ? text : context == 0L ? (char*)wcstokPlace : *(char**)context;
        string delimiterSet = new string(delimiters);
        while (place != null && *place != '\0' && delimiterSet.IndexOf(*place) >= 0) place++;
        char* token = place == null || *place == '\0' ? null : place;
        if (token != null)
        {
            while (*place != '\0' && delimiterSet.IndexOf(*place) < 0) place++;
            if (*place != '\0') *place++ = '\0';
        }
        if (context == 0L) wcstokPlace = (IntPtr)place;
        else *(char**)context = place;
        return token;
    }

    /// <summary>Runs the function at process exit, the last registered first.</summary>
    internal unsafe static int _atexit_m(delegate*<void> function)
    {
        lock (ExitHandlers)
        {
            if (ExitHandlers.Count == 0) AppDomain.CurrentDomain.ProcessExit += (s, e) => RunExitHandlers();
            ExitHandlers.Push((IntPtr)function);
        }
        return 0;
    }

    internal unsafe static void RunExitHandlers()
    {
        while (true)
        {
            IntPtr function;
            lock (ExitHandlers)
            {
                if (ExitHandlers.Count == 0) return;
                function = ExitHandlers.Pop();
            }
            ((delegate*<void>)function)();
        }
    }

    internal unsafe static HWND__* GetParent(HWND__* window)
    {
        // Only the windows of this process's WinForms controls are known. Any other handle, and an
        // owned top-level form whose Parent is null, gives null, whereas the Win32 GetParent
        // returns the parent or owner window.
        Control control = Control.FromHandle((IntPtr)window);
        return control == null || control.Parent == null ? null : (HWND__*)control.Parent.Handle;
    }

    /// <summary>A dialog item is the child control whose Tag is its id.</summary>
    internal unsafe static HWND__* GetDlgItem(HWND__* dialog, int id)
    {
        Control control = Control.FromHandle((IntPtr)dialog);
        Control item = control == null ? null : control.Controls.Cast<Control>().FirstOrDefault(c => Equals(c.Tag, id));
        return item == null ? null : (HWND__*)item.Handle;
    }
}
