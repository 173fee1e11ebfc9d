/*
 * Provides static helpers that let the rest of the module work with native memory, COM objects and
 * managed services. Many helpers treat the first 8 bytes of a native struct as a single pointer:
 * they read it, clear it, copy it to another slot, compare it with another struct's, or add a
 * fixed offset or index stride to it. Other helpers hand stored block pointers to Deallocate or
 * free, allocate through malloc or CoTaskMemAlloc with failure checks, or turn Win32 error codes
 * into HRESULTs. A further group holds COM stubs that return fixed counts or HRESULTs, and
 * forwarders that pass native strings and window handles to SheetSetMgr, UnderlayFormProcessor and
 * PWRibbonControl. EnterAutoLock must run before ReleaseAutoLock on the same lock object, and
 * SetDstReopening writes the shared static IsDstReopening flag.
 */
using Acad;
using AcDb;
using AcDbEntities;
using MSXML2;
using ODMAManagedArx;
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>
    /// Passes the source range from _First to _Last, the destination and the QyIterator argument on
    /// to CopyRange, and returns the pointer CopyRange yields.
    /// </summary>
    internal unsafe static docReload_stc *CopyRangeToDest(docReload_stc *_First, docReload_stc *_Last, docReload_stc *_Dest, StdLibrary.QyIterator *_Al)
    {
        // These default locals are never read. They only select which overload of CopyRange is
        // called.
        StdLibrary._Any_tag tag;
        StdLibrary._General_ptr_iterator_tag category;
        return Module1.CopyRange(_First, _Last, _Dest, _Al, category, tag);
    }

    /// <summary>
    /// Reads the handle's first 8 bytes as one 64-bit value, and reports null only when that value
    /// is zero.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsNullHandle(AcDbHandle *h)
    {
        return *(long *)h == 0L;
    }

    /// <summary>
    /// Writes the ulong into the handle's first 8 bytes. Values above long.MaxValue keep their bit
    /// pattern through the cast, so 0xFFFFFFFFFFFFFFFF is stored as -1 and reads back the same way.
    /// The method returns h so callers can chain calls.
    /// </summary>
    internal unsafe static AcDbHandle *SetHandleValue(AcDbHandle *h, ulong value)
    {
        *(long *)h = (long)value;
        return h;
    }

    /// <summary>
    /// Returns the same pointer unchanged and does nothing to its reference count.
    /// </summary>
    internal unsafe static IUnknown *AsUnknownPointer(IUnknown *h)
    {
        return h;
    }

    /// <summary>
    /// Leaves the critical section whose address EnterAutoLock stored in the lock's first 8 bytes.
    /// Without a prior EnterAutoLock on this lock, whatever value sits in that slot is passed on.
    /// </summary>
    internal unsafe static void ReleaseAutoLock(AcadCore.CAutoLock *h)
    {
        Module1.LeaveCriticalSection(*(long *)h);
    }

    /// <summary>
    /// Reinterprets the start of the wrapper as the critical section itself, so the wrapper's
    /// storage must begin with the _RTL_CRITICAL_SECTION.
    /// </summary>
    internal unsafe static _RTL_CRITICAL_SECTION *GetCriticalSectionPointer(AcadCore.CAutoCriticalSection *h)
    {
        return (_RTL_CRITICAL_SECTION*)h;
    }

    /// <summary>
    /// Stores pCS in the lock before entering it, so that ReleaseAutoLock later finds the same
    /// section. EnterCriticalSection blocks until the calling thread owns the section. Each
    /// EnterAutoLock needs exactly one matching ReleaseAutoLock on the same lock object.
    /// </summary>
    internal unsafe static AcadCore.CAutoLock *EnterAutoLock(AcadCore.CAutoLock *h, _RTL_CRITICAL_SECTION *pCS)
    {
        *(long *)h = (long)pCS;
        Module1.EnterCriticalSection(pCS);
        return h;
    }

    /// <summary>
    /// IsEqualGUID returns nonzero when the two GUIDs match, and that result is mapped to true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool AreGuidsEqual(_GUID *guidOne, _GUID *guidOther)
    {
        return Module1.IsEqualGUID(guidOne, guidOther) != 0;
    }

    /// <summary>
    /// Compares only the first character of each string and returns the difference of their code
    /// units. For example, "b" against "a" gives 1, while "ax" against "ay" gives 0.
    /// </summary>
    internal unsafe static int _tccmp(char *_Cpc1, char *_Cpc2)
    {
        return *_Cpc1 - *_Cpc2;
    }

    /// <summary>
    /// The slot's first 8 bytes are taken as the address of an HWND pointer.
    /// </summary>
    internal unsafe static HWND__ **ReadHandleSlot(StdLibrary.FlSlot *h)
    {
        return (HWND__**)(*(long *)h);
    }

    /// <summary>
    /// Compares the two iterators only by their stored 64-bit addresses.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool AreIteratorsNotEqual(StdLibrary.FkIterator *h, StdLibrary.FkIterator *_Right)
    {
        return *(long *)h != *(long *)_Right;
    }

    /// <summary>
    /// Copies the 8-byte pointer at the head of the block into p and returns p. The other CopyTo
    /// helpers follow the same pattern with other slot types.
    /// </summary>
    internal unsafe static StdLibrary.FlSlot *CopyToFlSlot(StdLibrary.NativeBlock24Slot05 *h, StdLibrary.FlSlot *p)
    {
        *(long *)p = *(long *)h;
        return p;
    }

    /// <summary>
    /// The argument type selects the Tidy overload for NativeBlock24Slot05.
    /// </summary>
    internal unsafe static void ResetFmIterator(StdLibrary.NativeBlock24Slot05 *h)
    {
        Module1.Tidy(h);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool AreRePositionsNotEqual(StdLibrary.ReIterator *h, StdLibrary.ReIterator *_Right)
    {
        return *(long *)h != *(long *)_Right;
    }

    /// <summary>
    /// Adds 32 bytes to the address stored in the iterator. For example, a stored 0x1000 gives
    /// 0x1020.
    /// </summary>
    internal unsafe static StdLibrary.NativeBlock16Slot03 *GetReEndPointer(StdLibrary.ReIterator *h)
    {
        return (StdLibrary.NativeBlock16Slot03*)(*(long *)h + 32L);
    }

    internal unsafe static StdLibrary.RdSlot *CopyToRdSlot(StdLibrary.RhIterator *h, StdLibrary.RdSlot *p)
    {
        *(long *)p = *(long *)h;
        return p;
    }

    internal unsafe static void FreeRkBuffer48(StdLibrary.RkBuffer *h)
    {
        // The stored pointer is handed to Deallocate with count 1 and size 48. The size must match
        // how the block was obtained.
        Module1.Deallocate(*(long *)h, 1uL, 48uL);
    }

    /// <summary>
    /// SetState with 0 resets the state, and h is returned for chaining.
    /// </summary>
    internal unsafe static EbState *ClearEbState(EbState *h)
    {
        Module1.SetState(h, 0);
        return h;
    }

    internal unsafe static StdLibrary.FtSlot *CopyToFtSlot(StdLibrary.NativeBlock24Slot15 *h, StdLibrary.FtSlot *p)
    {
        *(long *)p = *(long *)h;
        return p;
    }

    /// <summary>
    /// Zeroing the first 8 bytes makes the stored pointer null.
    /// </summary>
    internal unsafe static StdLibrary.FyPointer *ClearFyPointer(StdLibrary.FyPointer *h)
    {
        *(long *)h = 0L;
        return h;
    }

    /// <summary>
    /// Returns the stored address plus 32 bytes.
    /// </summary>
    internal unsafe static StdLibrary.NativeBlock40Slot05 *GetFyEndPointer(StdLibrary.FyPointer *h)
    {
        return (StdLibrary.NativeBlock40Slot05*)(*(long *)h + 32L);
    }

    internal unsafe static StdLibrary.FvPointer *ClearFvPointer(StdLibrary.FvPointer *h)
    {
        *(long *)h = 0L;
        return h;
    }

    /// <summary>
    /// Reads the slot's first 8 bytes as the address of a uint.
    /// </summary>
    internal unsafe static uint *ReadFtPointer(StdLibrary.FtSlot *h)
    {
        return (uint*)(*(long *)h);
    }

    /// <summary>
    /// Unlike the other offset helpers, this one adds 28 rather than 32. For example, a stored
    /// 0x1000 gives 0x101C.
    /// </summary>
    internal unsafe static StdLibrary.NativeBlock8Slot01 *GetFvOffset28(StdLibrary.FvPointer *h)
    {
        return (StdLibrary.NativeBlock8Slot01*)(*(long *)h + 28L);
    }

    internal unsafe static StdLibrary.FsSlot *CopyToFsSlot(StdLibrary.NativeBlock24Slot15 *h, StdLibrary.FsSlot *p)
    {
        *(long *)p = *(long *)h;
        return p;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool AreFsPositionsNotEqual(StdLibrary.FsSlot *h, StdLibrary.FsSlot *_Right)
    {
        return *(long *)h != *(long *)_Right;
    }

    internal unsafe static uint *ReadFsPointer(StdLibrary.FsSlot *h)
    {
        return (uint*)(*(long *)h);
    }

    /// <summary>
    /// Hands the stored pointer to Deallocate with count 1 and size 72.
    /// </summary>
    internal unsafe static void FreeIhBuffer72(StdLibrary.IhBuffer *h)
    {
        Module1.Deallocate(*(long *)h, 1uL, 72uL);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool AreDnPositionsNotEqual(StdLibrary.DnPosition *h, StdLibrary.DnPosition *_Right)
    {
        return *(long *)h != *(long *)_Right;
    }

    /// <summary>
    /// Copies the GaSlot's stored pointer into the FyPointer and returns it.
    /// </summary>
    internal unsafe static StdLibrary.FyPointer *CopyToFySlot(StdLibrary.GaSlot *h, StdLibrary.FyPointer *p)
    {
        *(long *)p = *(long *)h;
        return p;
    }

    /// <summary>
    /// The size passed here is 40 bytes.
    /// </summary>
    internal unsafe static void FreeIgBuffer40(StdLibrary.IgBuffer *h)
    {
        Module1.Deallocate(*(long *)h, 1uL, 40uL);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool AreDmPositionsNotEqual(StdLibrary.DmPosition *h, StdLibrary.DmPosition *_Right)
    {
        return *(long *)h != *(long *)_Right;
    }

    internal unsafe static StdLibrary.FvPointer *CopyToFvSlot(StdLibrary.FxIterator *h, StdLibrary.FvPointer *p)
    {
        *(long *)p = *(long *)h;
        return p;
    }

    /// <summary>
    /// The argument type selects the Tidy overload for NativeBlock24Slot15.
    /// </summary>
    internal unsafe static void ResetFuIterator(StdLibrary.NativeBlock24Slot15 *h)
    {
        Module1.Tidy(h);
    }

    /// <summary>
    /// Hands the iterator to FreeSlot and returns nothing.
    /// </summary>
    internal unsafe static void ResetRqIterator(AcadCore.RqIterator *h)
    {
        Module1.FreeSlot(h);
    }

    internal unsafe static StdLibrary.NativeBlock16Slot11 *ConstructJdFromValue(StdLibrary.FrIterator *h, StdLibrary.NativeBlock16Slot11 *p, StdLibrary.WValue *_Val)
    {
        StdLibrary.NilTag nil;
        // The NilTag local is unused apart from choosing the ConstructNode overload. The false flag
        // is passed as given.
        Module1.ConstructNode(h, p, false, _Val, nil);
        return p;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool AreRsPositionsNotEqual(StdLibrary.RsPosition *h, StdLibrary.RsPosition *_Right)
    {
        return *(long *)h != *(long *)_Right;
    }

    /// <summary>
    /// Reads the stored address as a FontDesrEntry pointer.
    /// </summary>
    internal unsafe static FontDesrEntry *ReadRtFontEntry(StdLibrary.RtFontEntry *h)
    {
        return (FontDesrEntry*)(*(long *)h);
    }

    internal unsafe static StdLibrary.RtFontEntry *CopyToRtSlot(StdLibrary.NativeBlock24Slot03 *h, StdLibrary.RtFontEntry *p)
    {
        *(long *)p = *(long *)h;
        return p;
    }

    /// <summary>
    /// Indexes an array of 8-byte elements starting at the stored base address. For example, _Pos 3
    /// on base 0x2000 gives 0x2018. _Pos is not checked against any length.
    /// </summary>
    internal unsafe static FontStyleEntry *GetFontStyleEntryAt(StdLibrary.NativeBlock24Slot04 *h, ulong _Pos)
    {
        return (FontStyleEntry*)((long)(_Pos * 8uL) + *(long *)h);
    }

    /// <summary>
    /// Passes the buffer to acedFindFile as a char array with a length of 260 characters, so the
    /// buffer must hold at least that many. The method returns acedFindFile's status code.
    /// </summary>
    internal unsafe static int FindFileIntoBuffer(char *pszName, a.FileBuffer *buf)
    {
        return Module1.acedFindFile(pszName, (char*)buf, 260uL);
    }

    internal unsafe static StdLibrary.RrSlot *CopyToRrSlot(StdLibrary.NativeBlock24Slot04 *h, StdLibrary.RrSlot *p)
    {
        *(long *)p = *(long *)h;
        return p;
    }

    /// <summary>
    /// IsEqual returns 0 when the two values differ, which this method reports as true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool AreWValuesNotEqual(StdLibrary.WValue *_Left, StdLibrary.WValue *_Right)
    {
        return Module1.IsEqual(_Left, _Right) == 0;
    }

    /// <summary>
    /// Forwards to GetTextStyleTable and returns its ErrorStatus. The table pointer, if any, is
    /// written through pTable.
    /// </summary>
    internal unsafe static ErrorStatus OpenTextStyleTable(AcDbDatabase *h, AcDbTextStyleTable **pTable, OpenMode mode)
    {
        return Module1.GetTextStyleTable(h, pTable, mode);
    }

    /// <summary>
    /// Returns wcstok's token, passing zero as its third argument.
    /// </summary>
    internal unsafe static char *TokenizeString(char *_String, char *_Delimiter)
    {
        return Module1.wcstok(_String, _Delimiter, 0L);
    }

    internal unsafe static void ResetEvIterator(StdLibrary.NativeBlock24Slot04 *h)
    {
        Module1.Tidy(h);
    }

    internal unsafe static void ResetEuIterator(StdLibrary.NativeBlock24Slot03 *h)
    {
        Module1.Tidy(h);
    }

    /// <summary>
    /// Registers TidyFontStyleList through _atexit_m so that it runs at exit.
    /// </summary>
    internal unsafe static void RegisterFontStyleListCleanup()
    {
        Module1._atexit_m(&Module1.TidyFontStyleList);
    }

    /// <summary>
    /// Registers TidyFontDescriptionList through _atexit_m so that it runs at exit.
    /// </summary>
    internal unsafe static void RegisterFontDescriptionListCleanup()
    {
        Module1._atexit_m(&Module1.TidyFontDescriptionList);
    }

    internal unsafe static AtlLib.RyPointer *ReadRxPointer(AtlLib.RxConnectionPoints *h)
    {
        return (AtlLib.RyPointer*)(*(long *)h);
    }

    /// <summary>
    /// Returns the address of the slot itself rather than its contents, so callers can write a new
    /// interface pointer into it.
    /// </summary>
    internal unsafe static IEnumConnectionPoints **GetRxConnectionPointsSlot(AtlLib.RxConnectionPoints *h)
    {
        return (IEnumConnectionPoints**)h;
    }

    /// <summary>
    /// Reads the slot's stored value as an IEnumConnectionPoints pointer.
    /// </summary>
    internal unsafe static IEnumConnectionPoints *ReadRxEnumConnectionPoints(AtlLib.RxConnectionPoints *h)
    {
        return (IEnumConnectionPoints*)(*(long *)h);
    }

    internal unsafe static AtlLib.RwPointer *ClearRwPointer(AtlLib.RwPointer *h)
    {
        *(long *)h = 0L;
        return h;
    }

    /// <summary>
    /// Casts the holder to DDEServerEventsListener and returns that object's QueryInterface result.
    /// </summary>
    internal unsafe static int QueryDdeServerEvents(AtlLib.RzDdeEvents *h, _GUID *iid, void **ppvObject)
    {
        return Module1.QueryInterface((DDEServerEventsListener*)h, iid, ppvObject);
    }

    internal unsafe static IConnectionPoint *ReadGjConnectionPoint(AtlLib.GjConnectionPoint *h)
    {
        return (IConnectionPoint*)(*(long *)h);
    }

    internal unsafe static IConnectionPointContainer *ReadGlConnectionPointContainer(AtlLib.GlConnectionContainer *h)
    {
        return (IConnectionPointContainer*)(*(long *)h);
    }

    internal unsafe static void FreeHfBuffer40(StdLibrary.HfBuffer *h)
    {
        Module1.Deallocate(*(long *)h, 1uL, 40uL);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool AreFaPositionsNotEqual(StdLibrary.FaObjectId *h, StdLibrary.FaObjectId *_Right)
    {
        return *(long *)h != *(long *)_Right;
    }

    internal unsafe static StdLibrary.FaObjectId *CopyToFaSlot(StdLibrary.FbIterator *h, StdLibrary.FaObjectId *p)
    {
        *(long *)p = *(long *)h;
        return p;
    }

    /// <summary>
    /// A null pctinfo gives E_POINTER (0x80004003). Otherwise the method reports one type info and
    /// returns S_OK. The h argument is not read.
    /// </summary>
    internal unsafe static int GetEmTypeInfoCount(AtlLib.EmTypeInfo *h, uint *pctinfo)
    {
        if (pctinfo != null)
        {
            *pctinfo = 1;
            return 0;
        }
        return -2147467261;
    }

    internal unsafe static AtlLib.ComBstr *ClearComBstr(AtlLib.ComBstr *h)
    {
        *(long *)h = 0L;
        return h;
    }

    internal unsafe static int GetElTypeInfoCount(AtlLib.ElTypeInfo *h, uint *pctinfo)
    {
        if (pctinfo != null)
        {
            *pctinfo = 1;
            return 0;
        }
        return -2147467261;
    }

    /// <summary>
    /// Returns the stored address plus 32 bytes, typed as an AcDbObjectId.
    /// </summary>
    internal unsafe static AcDbObjectId *GetFaObjectIdSlot(StdLibrary.FaObjectId *h)
    {
        return (AcDbObjectId*)(*(long *)h + 32L);
    }

    /// <summary>
    /// Does nothing with the object root.
    /// </summary>
    internal unsafe static void NoOpObjectRootInit(AtlLib.CComObjectRootBase *h)
    {
    }

    /// <summary>
    /// Forwards the interface map entries to InternalQueryInterface and returns its HRESULT.
    /// </summary>
    internal unsafe static int ForwardInterfaceQuery(void *pThis, AtlLib._ATL_INTMAP_ENTRY *pEntries, _GUID *iid, void **ppvObject)
    {
        return Module1.InternalQueryInterface(pThis, pEntries, iid, ppvObject);
    }

    internal unsafe static AtlLib.GkPointer *ReadGjSlot(AtlLib.GjConnectionPoint *h)
    {
        return (AtlLib.GkPointer*)(*(long *)h);
    }

    /// <summary>
    /// Returns the slot's address, not the connection point stored in it.
    /// </summary>
    internal unsafe static IConnectionPoint **GetGjConnectionPointsSlot(AtlLib.GjConnectionPoint *h)
    {
        return (IConnectionPoint**)h;
    }

    internal unsafe static AtlLib.GmPointer *ReadGlSlot(AtlLib.GlConnectionContainer *h)
    {
        return (AtlLib.GmPointer*)(*(long *)h);
    }

    /// <summary>
    /// Returns the slot's address, not the container stored in it.
    /// </summary>
    internal unsafe static IConnectionPointContainer **GetGlContainersSlot(AtlLib.GlConnectionContainer *h)
    {
        return (IConnectionPointContainer**)h;
    }

    internal unsafe static AtlLib.GuPointer *ReadGtSlot(AtlLib.GtUnknown *h)
    {
        return (AtlLib.GuPointer*)(*(long *)h);
    }

    internal unsafe static AtlLib.DvPointer *ClearDvPointer(AtlLib.DvPointer *h)
    {
        *(long *)h = 0L;
        return h;
    }

    internal unsafe static IUnknown *ReadGtUnknown(AtlLib.GtUnknown *h)
    {
        return (IUnknown*)(*(long *)h);
    }

    /// <summary>
    /// Returns the slot's address, which lets a callee write an IUnknown pointer into it.
    /// </summary>
    internal unsafe static IUnknown **GetGtUnknownsSlot(AtlLib.GtUnknown *h)
    {
        return (IUnknown**)h;
    }

    internal unsafe static AtlLib.DsPointer *ClearDsPointer(AtlLib.DsPointer *h)
    {
        *(long *)h = 0L;
        return h;
    }

    /// <summary>
    /// Uses c5ObjIdIsEqualTo on the two stored stub pointers rather than a raw compare, and negates
    /// its result.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool AreObjectIdsNotEqual(AcDbObjectId *h, AcDbObjectId *other)
    {
        return !Module1.c5ObjIdIsEqualTo((AcDbStub*)(*(long *)h), (AcDbStub*)(*(long *)other));
    }

    /// <summary>
    /// Handles are compared as raw 64-bit values.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool AreHandlesNotEqual(AcDbHandle *h, AcDbHandle *other)
    {
        return *(long *)h != *(long *)other;
    }

    internal unsafe static AcDbHandle *AsHandlePointer(AcDbHandle *h)
    {
        return h;
    }

    /// <summary>
    /// Follows the same pattern as ConstructJdFromValue, passing the object id, a false flag and an
    /// unused NilTag to ConstructNode, then returning p.
    /// </summary>
    internal unsafe static StdLibrary.NativeBlock16Slot09 *ConstructJoFromObjectId(StdLibrary.FbIterator *h, StdLibrary.NativeBlock16Slot09 *p, AcDbObjectId *_Val)
    {
        StdLibrary.NilTag nil;
        Module1.ConstructNode(h, p, false, _Val, nil);
        return p;
    }

    /// <summary>
    /// Passes the database pointer slot to ConstructNode with a false flag and returns p.
    /// </summary>
    internal unsafe static StdLibrary.NativeBlock16Slot07 *ConstructJnFromDatabase(StdLibrary.EzIterator *h, StdLibrary.NativeBlock16Slot07 *p, AcDbDatabase **_Val)
    {
        StdLibrary.NilTag nil;
        Module1.ConstructNode(h, p, false, _Val, nil);
        return p;
    }

    /// <summary>
    /// Ignores the range and its pointers.
    /// </summary>
    internal unsafe static void NoOpPalleteHookRange(StdLibrary.NativeBlock24Slot06 *h, PalleteDialogHook **_First, PalleteDialogHook **_Last)
    {
    }

    internal unsafe static void NoOpIiCleanup(StdLibrary.IiBuffer *h)
    {
    }

    internal unsafe static void NoOpDocManagerReactor(AcApDocManagerReactor *h)
    {
    }

    internal unsafe static void FreeHdBuffer48(StdLibrary.HdBuffer *h)
    {
        Module1.Deallocate(*(long *)h, 1uL, 48uL);
    }

    internal unsafe static void NoOpRxEventReactor(AcRxEventReactor *h)
    {
    }

    internal unsafe static void NoOpEditorReactor(AcEditorReactor *h)
    {
    }

    internal unsafe static void FreeHeBuffer40(StdLibrary.HeBuffer *h)
    {
        Module1.Deallocate(*(long *)h, 1uL, 40uL);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool AreDlPositionsNotEqual(StdLibrary.DlPosition *h, StdLibrary.DlPosition *_Right)
    {
        return *(long *)h != *(long *)_Right;
    }

    internal unsafe static StdLibrary.DlPosition *CopyToDlSlot(StdLibrary.EzIterator *h, StdLibrary.DlPosition *p)
    {
        *(long *)p = *(long *)h;
        return p;
    }

    /// <summary>
    /// This publish callback and the ones after it accept their info arguments and do nothing with
    /// them.
    /// </summary>
    internal unsafe static void NoOpOnBeforeJob(AcPublishReactor *h, AcPublishBeforeJobInfo *pInfo)
    {
    }

    internal unsafe static void NoOpOnBeginJob(AcPublishReactor *h, AcPublishBeginJobInfo *pInfo)
    {
    }

    internal unsafe static void NoOpOnAggregation(AcPublishReactor *h, AcPublishAggregationInfo *pInfo)
    {
    }

    internal unsafe static void NoOpOnReactorInfoOne(AcPublishReactor *h, AcPublishReactorInfo *pInfo)
    {
    }

    internal unsafe static void NoOpOnReactorInfoTwo(AcPublishReactor *h, AcPublishReactorInfo *pInfo)
    {
    }

    internal unsafe static void NoOpOnReactorInfoThree(AcPublishReactor *h, AcPublishReactorInfo *pInfo)
    {
    }

    internal unsafe static void NoOpOnReactorInfoFour(AcPublishReactor *h, AcPublishReactorInfo *pInfo)
    {
    }

    internal unsafe static void NoOpOnSheetInfo(AcPublishReactor *h, AcPublishSheetInfo *pInfo)
    {
    }

    /// <summary>
    /// Each Query helper in this group casts the holder to a concrete type and returns that type's
    /// QueryInterface result.
    /// </summary>
    internal unsafe static int QueryPreviewProvider(AtlLib.SkPreviewProvider *h, _GUID *iid, void **ppvObject)
    {
        return Module1.QueryInterface((PreviewProvider*)h, iid, ppvObject);
    }

    internal unsafe static int QueryCmdActivateOne(AtlLib.SlCmdActivate *h, _GUID *iid, void **ppvObject)
    {
        return Module1.QueryInterface((CmdActivate*)h, iid, ppvObject);
    }

    internal unsafe static int QuerySfmCommandHandler(AtlLib.SmCommandHandler *h, _GUID *iid, void **ppvObject)
    {
        return Module1.QueryInterface((SfmCommandHandler*)h, iid, ppvObject);
    }

    internal unsafe static int QueryCmdActivateReference(AtlLib.SnCmdReference *h, _GUID *iid, void **ppvObject)
    {
        return Module1.QueryInterface((CmdActivateReference*)h, iid, ppvObject);
    }

    internal unsafe static int QueryCmdActivateTwo(AtlLib.SoCmdActivate *h, _GUID *iid, void **ppvObject)
    {
        return Module1.QueryInterface((CmdActivate*)h, iid, ppvObject);
    }

    internal unsafe static int QueryCmdActivateThree(AtlLib.SpCmdActivate *h, _GUID *iid, void **ppvObject)
    {
        return Module1.QueryInterface((CmdActivate*)h, iid, ppvObject);
    }

    internal unsafe static StdLibrary.OqPointer *ClearOqPointer(StdLibrary.OqPointer *h)
    {
        *(long *)h = 0L;
        return h;
    }

    internal unsafe static StdLibrary.OtSlot *CopyToOtSlot(StdLibrary.FjIterator *h, StdLibrary.OtSlot *p)
    {
        *(long *)p = *(long *)h;
        return p;
    }

    /// <summary>
    /// Returns E_POINTER (0x80004003) when pctinfo is null, and otherwise sets it to 1 and returns
    /// S_OK.
    /// </summary>
    internal unsafe static int GetEqTypeInfoCount(AtlLib.EqTypeInfo *h, uint *pctinfo)
    {
        if (pctinfo != null)
        {
            *pctinfo = 1;
            return 0;
        }
        return -2147467261;
    }

    internal unsafe static int GetEpTypeInfoCount(AtlLib.EpTypeInfo *h, uint *pctinfo)
    {
        if (pctinfo != null)
        {
            *pctinfo = 1;
            return 0;
        }
        return -2147467261;
    }

    internal unsafe static int GetEoTypeInfoCount(AtlLib.EoTypeInfo *h, uint *pctinfo)
    {
        if (pctinfo != null)
        {
            *pctinfo = 1;
            return 0;
        }
        return -2147467261;
    }

    internal unsafe static int GetEnTypeInfoCount(AtlLib.EnTypeInfo *h, uint *pctinfo)
    {
        if (pctinfo != null)
        {
            *pctinfo = 1;
            return 0;
        }
        return -2147467261;
    }

    internal unsafe static IDispatch *AsDispatchPointer(IDispatch *h)
    {
        return h;
    }

    /// <summary>
    /// Copies the AcGePoint3d stored at the start of the extents into p and returns p.
    /// </summary>
    internal unsafe static AcGePoint3d *GetExtentsMinPoint(AcDbExtents *h, AcGePoint3d *p)
    {
        Module1.CopyPoint(p, (AcGePoint3d*)h);
        return p;
    }

    /// <summary>
    /// Writes the shared static flag Module1.IsDstReopening.
    /// </summary>
    internal static void SetDstReopening([MarshalAs(UnmanagedType.U1)] bool bDSTReopening)
    {
        Module1.IsDstReopening = bDSTReopening;
    }

    internal unsafe static void NoOpModuleInit(AtlLib._ATL_MODULE70 *h)
    {
    }

    /// <summary>
    /// Always returns E_FAIL (0x80004005) and ignores every argument, so nothing is registered.
    /// </summary>
    internal unsafe static int RegisterModuleById(AtlLib.CComModule *h, uint nResID, int bRegister, AtlLib._ATL_REGMAP_ENTRY *pMapEntries)
    {
        return -2147467259;
    }

    /// <summary>
    /// Returns E_FAIL (0x80004005) for any resource name.
    /// </summary>
    internal unsafe static int RegisterModuleByName(AtlLib.CComModule *h, char *lpszRes, int bRegister, AtlLib._ATL_REGMAP_ENTRY *pMapEntries)
    {
        return -2147467259;
    }

    internal unsafe static int ForwardRegisterById(AtlLib.CComModule *h, uint nResID, int bRegister, AtlLib._ATL_REGMAP_ENTRY *pMapEntries)
    {
        // Unlike RegisterModuleById, this passes the request on to UpdateRegistryFromResource and
        // returns its result.
        return Module1.UpdateRegistryFromResource((AtlLib.CAtlModule*)h, nResID, bRegister, pMapEntries);
    }

    /// <summary>
    /// Returns E_NOTIMPL (0x80004001) and never writes ppvObject.
    /// </summary>
    internal unsafe static int NotImplementedRegObject(AtlLib.CRegObject *h, _GUID *iid, void **ppvObject)
    {
        return -2147467263;
    }

    /// <summary>
    /// Returns a fixed count of 1 without tracking any references.
    /// </summary>
    internal unsafe static uint AddRefRegObject(AtlLib.CRegObject *h)
    {
        return 1u;
    }

    /// <summary>
    /// Returns 0 and does not free the object.
    /// </summary>
    internal unsafe static uint ReleaseRegObject(AtlLib.CRegObject *h)
    {
        return 0u;
    }

    /// <summary>
    /// Passes the holder to ClearState.
    /// </summary>
    internal unsafe static void ResetGrState(AtlLib.GrState *h)
    {
        Module1.ClearState(h);
    }

    /// <summary>
    /// After ReleaseHandle runs, the slot is zeroed so the holder no longer carries the released
    /// value.
    /// </summary>
    internal unsafe static void ReleaseGqHandle(AtlLib.GqHandle *h)
    {
        Module1.ReleaseHandle(*(long *)h);
        *(long *)h = 0L;
    }

    internal unsafe static void NoOpPointerString(void *A_0, char **A_1)
    {
    }

    /// <summary>
    /// Frees the block that AllocateGpBuffer stored in the holder's first 8 bytes.
    /// </summary>
    internal unsafe static void FreeGpBuffer(AtlLib.GpBuffer *h)
    {
        Module1.free(*(long *)h);
    }

    internal unsafe static void AllocateGpBuffer(AtlLib.GpBuffer *h, ulong nBytes)
    {
        // malloc returns null on failure. ThrowHResult is then given E_OUTOFMEMORY (0x8007000E)
        // before the pointer is stored.
        char *ptr = (char*)Module1.malloc(nBytes);
        if (ptr == null)
        {
            Module1.ThrowHResult(-2147024882);
        }
        *(long *)h = (long)ptr;
    }

    /// <summary>
    /// Converts the thread's last Win32 error into an HRESULT. Values that are zero or negative as
    /// int are returned unchanged, so 0 stays 0. Otherwise the low 16 bits are ORed with
    /// 0x80070000, so error 5 becomes 0x80070005.
    /// </summary>
    internal static int GetLastHResult()
    {
        uint lastError = Module1.GetLastError();
        if ((int)lastError <= 0)
        {
            return (int)lastError;
        }
        return (int)(lastError & 65535U | 2147942400U);
    }

    /// <summary>
    /// Multiplies in 64 bits so that the size check itself cannot overflow. For example, 65536
    /// times 65536 is 2^32, which exceeds uint.MaxValue and returns null without allocating.
    /// </summary>
    internal unsafe static void *AllocateTaskMemory(uint nCount, uint nSize)
    {
        ulong num = (ulong)nCount * nSize;
        if (num > uint.MaxValue)
        {
            return null;
        }
        return (void*)Module1.CoTaskMemAlloc((uint)num);
    }

    /// <summary>
    /// On overflow the method returns null without calling CoTaskMemRealloc, so pvMemory is left as
    /// it was.
    /// </summary>
    internal unsafe static void *ReallocateTaskMemory(void *pvMemory, uint nCount, uint nSize)
    {
        ulong num = (ulong)nCount * nSize;
        if (num > uint.MaxValue)
        {
            return null;
        }
        return (void*)Module1.CoTaskMemRealloc(pvMemory, (uint)num);
    }

    internal unsafe static void FreeGoBuffer(AtlLib.GoBuffer *h)
    {
        Module1.free(*(long *)h);
    }

    /// <summary>
    /// Pairs with FreeGoBuffer, which hands the stored pointer to free.
    /// </summary>
    internal unsafe static void AllocateGoBuffer(AtlLib.GoBuffer *h, ulong nBytes)
    {
        char *ptr = (char*)Module1.malloc(nBytes);
        if (ptr == null)
        {
            Module1.ThrowHResult(-2147024882);
        }
        *(long *)h = (long)ptr;
    }

    internal unsafe static void FreeGnBuffer(AtlLib.GnBuffer *h)
    {
        Module1.free(*(long *)h);
    }

    /// <summary>
    /// Behaves like AllocateGoBuffer, but the pointer is typed as bytes and pairs with
    /// FreeGnBuffer.
    /// </summary>
    internal unsafe static void AllocateGnBuffer(AtlLib.GnBuffer *h, ulong nBytes)
    {
        byte *ptr = (byte*)Module1.malloc(nBytes);
        if (ptr == null)
        {
            Module1.ThrowHResult(-2147024882);
        }
        *(long *)h = (long)ptr;
    }

    /// <summary>
    /// A zero left operand returns 0 before the division, which avoids dividing by zero. For
    /// example, with tLeft 2 and tRight 2^63, MaxValue/2 is 2^63-1, which is less than 2^63, so the
    /// overflow path is taken.
    /// </summary>
    internal static ulong MultiplyWithOverflowCheck(ulong tLeft, ulong tRight)
    {
        if (tLeft == 0uL)
        {
            return 0uL;
        }
        if (ulong.MaxValue / tLeft < tRight)
        {
            // 0x80070216, the HRESULT for the Win32 arithmetic-overflow error. If ThrowHResult
            // returns, the result is 0.
            Module1.ThrowHResult(-2147024362);
            return 0uL;
        }
        return tLeft * tRight;
    }

    /// <summary>
    /// Converts one hex digit to its value: '7' gives 7, 'C' and 'c' give 12. Any other character
    /// gives 0, which cannot be told apart from '0'.
    /// </summary>
    internal static byte HexCharToValue([MarshalAs(UnmanagedType.U2)] char ch)
    {
        if (ch >= '0' && ch <= '9')
        {
            return (byte)(ch - '0');
        }
        if (ch >= 'A' && ch <= 'F')
        {
            return (byte)(ch - 'A' + 10);
        }
        if (ch >= 'a' && ch <= 'f')
        {
            return (byte)(ch - 'a' + 10);
        }
        return 0;
    }

    /// <summary>
    /// Applies the same mapping as GetLastHResult to a given code. For example, 2 becomes
    /// 0x80070002, while 0x80004005 is negative as an int and comes back unchanged.
    /// </summary>
    internal static int ConvertWin32ErrorToHResult(uint nError)
    {
        if ((int)nError <= 0)
        {
            return (int)nError;
        }
        return (int)(nError & 65535U | 2147942400U);
    }

	/// <summary>
	/// Passes the resource name to UpdateRegistryFromResource and returns its HRESULT.
	/// </summary>
	internal unsafe static int ForwardRegisterByName(AtlLib.CComModule *h, char *lpszRes, int bRegister, AtlLib._ATL_REGMAP_ENTRY *pMapEntries)
	{
		return Module1.UpdateRegistryFromResource((AtlLib.CAtlModule*)h, lpszRes, bRegister, pMapEntries);
	}

	/// <summary>
	/// Goes up two parent windows from the tree, then down to child 30130 and then to its child
	/// 30140. If a step finds no window, the null handle is passed to the next call.
	/// </summary>
	internal unsafe static HWND__ *GetSettingsDialogButton(HWND__ *hTree)
	{
		return Module1.GetDlgItem(Module1.GetDlgItem(Module1.GetParent(Module1.GetParent(hTree)), 30130), 30140);
	}

	/// <summary>
	/// When no SheetSetMgr instance exists, the request is dropped silently.
	/// </summary>
	internal static void RequestSheetOpen([MarshalAs(UnmanagedType.U1)] bool bOpenRequired)
	{
		if (null != SheetSetMgr.Instance)
		{
			SheetSetMgr.Instance.IsNeedToOpenNewSheet(bOpenRequired);
		}
	}

	/// <summary>
	/// Copies both native strings into managed strings before handing them to the manager, and does
	/// nothing when there is no instance.
	/// </summary>
	internal unsafe static void RegisterDocumentOdmaId(char *documentPath, char *documentODMAID)
	{
		if (null != SheetSetMgr.Instance)
		{
			SheetSetMgr.Instance.AddFileNameToODMAidPair(new string(documentPath), new string(documentODMAID));
		}
	}

	internal unsafe static void CloseDeleteDatabaseByName(char *tcDBName)
	{
		// The database is only closed when HasSheetSetMgr returns true. SheetSetMgr.Instance is used
		// without its own null check.
		if (Module1.HasSheetSetMgr())
		{
			SheetSetMgr.Instance.CloseDeleteDatabase(new string(tcDBName));
		}
	}

	/// <summary>
	/// Indexes 8-byte slots from the stored base. For example, _Pos 2 on base 0x4000 gives 0x4010.
	/// </summary>
	internal unsafe static HWND__ **GetFmHandleSlotAt(StdLibrary.NativeBlock24Slot05 *h, ulong _Pos)
	{
		return (HWND__**)((ulong)(*(long *)h) + _Pos * 8uL);
	}

	/// <summary>
	/// Passes hWnd on to SetSheetSetManagerWindow. The dialog argument is not read.
	/// </summary>
	internal unsafe static void ForwardDialogHandle(SheetSetManagerDialog *h, HWND__ *hWnd)
	{
		Module1.SetSheetSetManagerWindow(hWnd);
	}

	internal static void RaiseDmsUpdateEvent()
	{
		DmsOnOffProvider.RaiseUpdateEvent();
	}

	/// <summary>
	/// Initialize, Show and Uninitialise are separate calls on PWRibbonControl, each forwarded on
	/// its own.
	/// </summary>
	internal static void InitializePwRibbon()
	{
		PWRibbonControl.Initialize();
	}

	internal static void ShowPwRibbon()
	{
		PWRibbonControl.Show(true);
	}

	internal static void UninitializePwRibbon()
	{
		PWRibbonControl.Uninitialise();
	}

	/// <summary>
	/// UnderlayFormProcessor.Instance is used without a null check.
	/// </summary>
	internal static void SetPublishSaveConfirmationDisabled([MarshalAs(UnmanagedType.U1)] bool bDisable)
	{
		UnderlayFormProcessor.Instance.DisablePublishSaveConfirmation(bDisable);
	}

	/// <summary>
	/// Wraps the native window handle in an IntPtr for the managed processor and returns its
	/// answer.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsUnderlayFormRecognized(HWND__ *hwnd)
	{
		return UnderlayFormProcessor.Instance.IsFormRecognized(new IntPtr(hwnd));
	}

	internal unsafe static void ProcessUnderlayForm(HWND__ *hwnd)
	{
		UnderlayFormProcessor.Instance.ProcessForm(new IntPtr(hwnd));
	}

	internal unsafe static AtlLib.TgNamedNodeMap *ReadTfSlot(AtlLib.TfNamedNodeMap *h)
	{
		return (AtlLib.TgNamedNodeMap*)(*(long *)h);
	}

	/// <summary>
	/// Returns the slot's address so that an IXMLDOMNamedNodeMap pointer can be written into it.
	/// </summary>
	internal unsafe static IXMLDOMNamedNodeMap **GetTfNamedNodeMapSlot(AtlLib.TfNamedNodeMap *h)
	{
		return (IXMLDOMNamedNodeMap**)h;
	}

	internal unsafe static IXMLDOMNamedNodeMap *ReadTfNamedNodeMap(AtlLib.TfNamedNodeMap *h)
	{
		return (IXMLDOMNamedNodeMap*)(*(long *)h);
	}

	internal unsafe static AtlLib.TdPointer *ClearTdPointer(AtlLib.TdPointer *h)
	{
		*(long *)h = 0L;
		return h;
	}

	internal unsafe static AtlLib.TiNode *ReadThSlot(AtlLib.ThNode *h)
	{
		return (AtlLib.TiNode*)(*(long *)h);
	}

	/// <summary>
	/// Returns the slot's address, while ReadThNode below returns the node stored in it.
	/// </summary>
	internal unsafe static IXMLDOMNode **GetThNodeSlot(AtlLib.ThNode *h)
	{
		return (IXMLDOMNode**)h;
	}

	internal unsafe static IXMLDOMNode *ReadThNode(AtlLib.ThNode *h)
	{
		return (IXMLDOMNode*)(*(long *)h);
	}

	internal unsafe static AtlLib.TePointer *ClearTePointer(AtlLib.TePointer *h)
	{
		*(long *)h = 0L;
		return h;
	}

	internal unsafe static AtlLib.TcPointer *ClearTcPointer(AtlLib.TcPointer *h)
	{
		*(long *)h = 0L;
		return h;
	}

	internal unsafe static StdLibrary.DqIterator *ClearDqPointer(StdLibrary.DqIterator *h)
	{
		*(long *)h = 0L;
		return h;
	}

	/// <summary>
	/// The size passed here is 88. The other Free helpers in this file pass 40, 48 or 72.
	/// </summary>
	internal unsafe static void FreeHjBuffer88(StdLibrary.HjBuffer *h)
	{
		Module1.Deallocate(*(long *)h, 1uL, 88uL);
	}

	internal unsafe static StdLibrary.DqIterator *SetSymmetricDifferenceRange(StdLibrary.DqIterator *h, StdLibrary.DqIterator _First1, StdLibrary.DqIterator _Last1, StdLibrary.DqIterator _First2, StdLibrary.DqIterator _Last2)
	{
		StdLibrary.tb tb;
		// tb is default-initialized and only steers the overload of SymmetricDifference. The result is
		// written through h, which is also returned.
		Module1.SymmetricDifference(h, _First1, _Last1, _First2, _Last2, tb);
		return h;
	}

	internal unsafe static StdLibrary.DdPointer *ClearDdPointer(StdLibrary.DdPointer *h)
	{
		*(long *)h = 0L;
		return h;
	}

	/// <summary>
	/// Returns the stored address plus 32 bytes.
	/// </summary>
	internal unsafe static StdLibrary.NativeBlock56Slot01 *GetDdEndPointer(StdLibrary.DdPointer *h)
	{
		return (StdLibrary.NativeBlock56Slot01*)(*(long *)h + 32L);
	}

	internal unsafe static StdLibrary.DdPointer *CopyToDdSlot(StdLibrary.FdIterator *h, StdLibrary.DdPointer *p)
	{
		*(long *)p = *(long *)h;
		return p;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AreDePositionsNotEqual(StdLibrary.DeIterator *h, StdLibrary.DeIterator *_Right)
	{
		return *(long *)h != *(long *)_Right;
	}

	/// <summary>
	/// Treats the wrapper as a tagVARIANT and clears it. The HRESULT from VariantClear is ignored.
	/// </summary>
	internal unsafe static void ClearComVariant(AtlLib.CComVariant *h)
	{
		Module1.VariantClear((tagVARIANT*)h);
	}

	/// <summary>
	/// Unlike the nearby NotEqual helpers, this one returns true when the two stored 64-bit values
	/// match.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AreTlValuesEqual(StdLibrary.TlValue *h, StdLibrary.TlValue *_Right)
	{
		return *(long *)h == *(long *)_Right;
	}

	internal unsafe static VariableStorage.PWVariableToStore *ReadTkPublishedVariable(StdLibrary.TkVariable *h)
	{
		return (VariableStorage.PWVariableToStore*)(*(long *)h);
	}

	/// <summary>
	/// Elements here are 80 bytes wide. For example, _Pos 2 on base 0x5000 gives 0x50A0.
	/// </summary>
	internal unsafe static VariableStorage.PWVariableToStore *GetFqVariableAt(StdLibrary.NativeBlock24Slot08 *h, ulong _Pos)
	{
		return (VariableStorage.PWVariableToStore*)((ulong)(*(long *)h) + _Pos * 80uL);
	}

	internal unsafe static StdLibrary.TkVariable *CopyToTkSlot(StdLibrary.NativeBlock24Slot08 *h, StdLibrary.TkVariable *p)
	{
		*(long *)p = *(long *)h;
		return p;
	}

	/// <summary>
	/// Elements here are 40 bytes wide. For example, _Pos 3 on base 0x1000 gives 0x1078.
	/// </summary>
	internal unsafe static StdLibrary.NativeBlock40Slot04 *GetPcEntryAt(StdLibrary.NativeBlock24Slot14 *h, ulong _Pos)
	{
		return (StdLibrary.NativeBlock40Slot04*)((ulong)(*(long *)h) + _Pos * 40uL);
	}

	internal unsafe static void ResetPcEntries(StdLibrary.NativeBlock24Slot14 *h)
	{
		Module1.Tidy(h);
	}

	/// <summary>
	/// Returns true when there is no manager or no descriptor for the path. Otherwise it returns
	/// whatever LockFromCreateFile reports for that database.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HandleBeforeDstModification(char *lpFileName)
	{
		if (null != SheetSetMgr.Instance)
		{
			SheetSetDBDescriptor databaseDescrByFilePath = SheetSetMgr.Instance.getDatabaseDescrByFilePath(new string(lpFileName));
			if (null != databaseDescrByFilePath)
			{
				return databaseDescrByFilePath.LockFromCreateFile();
			}
		}
		return true;
	}

	/// <summary>
	/// Registers TidyEntryList through _atexit_m so that it runs at exit.
	/// </summary>
	internal unsafe static void RegisterEntryListCleanup()
	{
		Module1._atexit_m(&Module1.TidyEntryList);
	}

	internal unsafe static AtlLib.TwPointer *ReadTvSlot(AtlLib.TvReference *h)
	{
		return (AtlLib.TwPointer*)(*(long *)h);
	}

	/// <summary>
	/// Returns the slot's address, typed as a pointer to an IReferenceInfo2 pointer.
	/// </summary>
	internal unsafe static IReferenceInfo2 **GetTvReferenceSlot(AtlLib.TvReference *h)
	{
		return (IReferenceInfo2**)h;
	}

	internal unsafe static AtlLib.TuPointer *ClearTuPointer(AtlLib.TuPointer *h)
	{
		*(long *)h = 0L;
		return h;
	}

	internal unsafe static AtlLib.TyPointer *ReadTxSlot(AtlLib.TxRelation *h)
	{
		return (AtlLib.TyPointer*)(*(long *)h);
	}

	/// <summary>
	/// Returns the slot's address, typed as a pointer to an IwpsWOdm_DocRelation3 pointer.
	/// </summary>
	internal unsafe static IwpsWOdm_DocRelation3 **GetTxRelationSlot(AtlLib.TxRelation *h)
	{
		return (IwpsWOdm_DocRelation3**)h;
	}

	internal unsafe static AtlLib.TtPointer *ClearTtPointer(AtlLib.TtPointer *h)
	{
		*(long *)h = 0L;
		return h;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AreTzPositionsNotEqual(StdLibrary.TzPosition *h, StdLibrary.TzPosition *_Right)
	{
		return *(long *)h != *(long *)_Right;
	}

	/// <summary>
	/// Reads the stored value as an AcDbObjectId address.
	/// </summary>
	internal unsafe static AcDbObjectId *ReadUaObjectId(StdLibrary.UaObjectId *h)
	{
		return (AcDbObjectId*)(*(long *)h);
	}

	internal unsafe static StdLibrary.UaObjectId *CopyToUaSlot(StdLibrary.NativeBlock24Slot01 *h, StdLibrary.UaObjectId *p)
	{
		*(long *)p = *(long *)h;
		return p;
	}

	internal unsafe static void ResetUbIterator(StdLibrary.NativeBlock24Slot01 *h)
	{
		Module1.Tidy(h);
	}

	/// <summary>
	/// Returns the stored address plus 32 bytes.
	/// </summary>
	internal unsafe static StdLibrary.NativeBlock16Slot01 *GetTqEndPointer(StdLibrary.TqEndPointer *h)
	{
		return (StdLibrary.NativeBlock16Slot01*)(*(long *)h + 32L);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AreTrPositionsNotEqual(StdLibrary.TrPosition *h, StdLibrary.TrPosition *_Right)
	{
		return *(long *)h != *(long *)_Right;
	}

	internal unsafe static StdLibrary.TqEndPointer *CopyToTqSlot(StdLibrary.UdIterator *h, StdLibrary.TqEndPointer *p)
	{
		*(long *)p = *(long *)h;
		return p;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AreUePositionsNotEqual(StdLibrary.UePosition *h, StdLibrary.UePosition *_Right)
	{
		return *(long *)h != *(long *)_Right;
	}

	internal unsafe static ReferenceElementDefinition *ReadUfReference(StdLibrary.UfReference *h)
	{
		return (ReferenceElementDefinition*)(*(long *)h);
	}

	internal unsafe static StdLibrary.UfReference *ClearUfPointer(StdLibrary.UfReference *h)
	{
		*(long *)h = 0L;
		return h;
	}

	/// <summary>
	/// Performs the same 8-byte copy as CopyToFaSlot, with the same argument types.
	/// </summary>
	internal unsafe static StdLibrary.FaObjectId *CopyToFaSlotAlt(StdLibrary.FbIterator *h, StdLibrary.FaObjectId *p)
	{
		*(long *)p = *(long *)h;
		return p;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AreDgPositionsNotEqual(StdLibrary.DgPointer *h, StdLibrary.DgPointer *_Right)
	{
		return *(long *)h != *(long *)_Right;
	}

	/// <summary>
	/// Reads the stored value as the address of a ulong.
	/// </summary>
	internal unsafe static ulong *ReadDgPointer(StdLibrary.DgPointer *h)
	{
		return (ulong*)(*(long *)h);
	}

	internal unsafe static StdLibrary.UfReference *CopyToUfSlot(StdLibrary.NativeBlock24Slot07 *h, StdLibrary.UfReference *p)
	{
		*(long *)p = *(long *)h;
		return p;
	}

	/// <summary>
	/// The argument type selects the Tidy overload for NativeBlock24Slot07.
	/// </summary>
	internal unsafe static void ResetQnIterator(StdLibrary.NativeBlock24Slot07 *h)
	{
		Module1.Tidy(h);
	}
}
