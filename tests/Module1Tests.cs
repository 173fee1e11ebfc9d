/*
 * Tests for the native-interop helpers in Module1, checked through raw memory laid out by hand.
 * Container-like values are built by Vector as three pointers (first, last, end) over an unmanaged
 * block, and the tests assert the offsets, copies and resets Module1 computes from them. Other
 * tests cover COM query and registration results, allocation size limits, error-code conversion,
 * critical-section locking, string tokenizing and calls into the host. Tests that touch the file
 * system call Sample.Prepare first, because it makes a fresh sample folder the current directory.
 * Tests share static state such as SheetSetMgr.Instance, so they rely on the assembly's disabled
 * parallelization.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Acad;
using AcDb;
using AcDbEntities;
using CivilDataShortcut;
using ODMAManagedArx;
using StdLibrary;
using Xunit;

public unsafe class Module1Tests
{
    private static readonly Guid IUnknown = new Guid("00000000-0000-0000-C000-000000000046");

    /// <summary>A vector (first, last, end) whose block holds the values.</summary>
    private static long* Vector(params long[] values)
    {
        // The header holds three 8-byte pointers, so it takes 24 bytes.
        long* vector = (long*)Marshal.AllocHGlobal(24);
        // An empty call still gets a one-slot block, so an empty vector has non-null pointers that
        // the free helpers can release.
        long* block = (long*)Marshal.AllocHGlobal(8 * Math.Max(values.Length, 1));
        for (int i = 0; i < values.Length; i++) block[i] = values[i];
        vector[0] = (long)block;
        // Last and end both point just past the values, so the vector looks full, with no spare
        // capacity.
        vector[1] = vector[2] = (long)(block + values.Length);
        return vector;
    }

    [Fact]
    public void ReadsAndTidiesNativeContainers()
    {
        long* v = Vector(10, 11, 12, 13, 14);
        long first = v[0];
        long slot;
        // The slot receives the vector's first pointer, which ReadHandleSlot must hand back
        // unchanged.
        Module1.CopyToFlSlot((NativeBlock24Slot05*)v, (FlSlot*)&slot);
        Assert.Equal(first, (long)Module1.ReadHandleSlot((FlSlot*)&slot));
        Assert.Equal(13L, *(long*)Module1.GetFmHandleSlotAt((NativeBlock24Slot05*)v, 3));
        // These lookups use different element sizes: index 3 lands 24 bytes in (stride 8), index 3
        // lands 120 bytes in (stride 40), and index 2 lands 160 bytes in (stride 80).
        Assert.Equal(first + 24, (long)Module1.GetFontStyleEntryAt((NativeBlock24Slot04*)v, 3));
        Assert.Equal(first + 120, (long)Module1.GetPcEntryAt((NativeBlock24Slot14*)v, 3));
        Assert.Equal(first + 160, (long)Module1.GetFqVariableAt((NativeBlock24Slot08*)v, 2));
        // These accessors are expected to add a fixed byte offset (32, 28, 32) to the pointer
        // stored in the first field.
        Assert.Equal(first + 32, (long)Module1.GetReEndPointer((ReIterator*)v));
        Assert.Equal(first + 28, (long)Module1.GetFvOffset28((FvPointer*)v));
        Assert.Equal(first + 32, (long)Module1.GetFaObjectIdSlot((FaObjectId*)v));

        long other = first + 8;
        // Slot and first hold the same pointer, and other is 8 bytes further on, so the
        // comparisons go by pointer value.
        Assert.False(Module1.AreFsPositionsNotEqual((FsSlot*)&slot, (FsSlot*)&first));
        Assert.True(Module1.AreIteratorsNotEqual((FkIterator*)&slot, (FkIterator*)&other));
        Assert.True(Module1.AreTlValuesEqual((TlValue*)&slot, (TlValue*)&first));
        // After the call, the returned pointer's target must read zero.
        Assert.Equal(0L, *(long*)Module1.ClearFyPointer((FyPointer*)&other));

        long* copy = stackalloc long[5];
        // The source range [first, first+40) is five 8-byte elements, so the returned end is
        // copy+5 and the last copied value is 14.
        var end = Module1.CopyRangeToDest((docReload_stc*)first, (docReload_stc*)(first + 40), (docReload_stc*)copy, null);
        Assert.Equal((long)(copy + 5), (long)end);
        Assert.Equal(14L, copy[4]);

        long node;
        long value = 42;
        // With a null first argument, the helper still writes the value into the node.
        Module1.ConstructJdFromValue(null, (NativeBlock16Slot11*)&node, (WValue*)&value);
        Assert.Equal(42L, node);
        Assert.False(Module1.AreWValuesNotEqual((WValue*)&node, (WValue*)&value));

        // A reset zeroes all three pointers of the vector.
        Module1.ResetFmIterator((NativeBlock24Slot05*)v);
        Assert.Equal(0L, v[0] | v[1] | v[2]);
        // These calls are only checked to finish on freshly built empty vectors.
        Module1.FreeRkBuffer48((RkBuffer*)Vector());
        Module1.ReleaseGqHandle((AtlLib.GqHandle*)Vector());
        Marshal.FreeHGlobal((IntPtr)v);
    }

    [Fact]
    public void WritesTheSymmetricDifferenceOfSortedRanges()
    {
        long* a = stackalloc long[] { 1, 3, 5, 7 };
        long* b = stackalloc long[] { 3, 4, 7, 9 };
        long* output = stackalloc long[8];
        long dest = (long)output;

        long aEnd = (long)(a + 4), bEnd = (long)(b + 4);
        // dest is passed by address, so the call moves it forward past each value it writes. The
        // inputs are reinterpreted pointer locals passed by value.
        Module1.SetSymmetricDifferenceRange((DqIterator*)&dest, *(DqIterator*)&a, *(DqIterator*)&aEnd, *(DqIterator*)&b, *(DqIterator*)&bEnd);
        Assert.Equal((long)(output + 4), dest);
        // 3 and 7 appear in both ranges and drop out. 1 and 5 come only from a, 4 and 9 only from
        // b, and they are merged in sorted order.
        Assert.Equal(new long[] { 1, 4, 5, 9 }, new[] { output[0], output[1], output[2], output[3] });
    }

    [Fact]
    public void ComparesHandlesAndObjectIds()
    {
        long handle = 0;
        Assert.True(Module1.IsNullHandle((AcDbHandle*)&handle));
        // The high bit is set, so the check covers all 64 bits of the stored handle.
        Module1.SetHandleValue((AcDbHandle*)&handle, 0x8000000000000001UL);
        Assert.False(Module1.IsNullHandle((AcDbHandle*)&handle));
        Assert.Equal(unchecked((long)0x8000000000000001UL), handle);
        long same = handle;
        Assert.False(Module1.AreHandlesNotEqual((AcDbHandle*)&handle, (AcDbHandle*)&same));

        long stubOne = 1, stubTwo = 2;
        // Ids built on the same stub compare equal, and ids built on different stubs compare
        // unequal.
        var idOne = new AcDbObjectId { Stub = (AcDbStub*)&stubOne };
        var idOneAgain = idOne;
        var idTwo = new AcDbObjectId { Stub = (AcDbStub*)&stubTwo };
        Assert.False(Module1.AreObjectIdsNotEqual(&idOne, &idOneAgain));
        Assert.True(Module1.AreObjectIdsNotEqual(&idOne, &idTwo));
    }

    [Fact]
    public void AnswersComQueries()
    {
        uint count = 0;
        // The count query returns 0 and writes 1. Its sibling, given null, returns a failure code.
        Assert.Equal(0, Module1.GetEmTypeInfoCount(null, &count));
        Assert.Equal(1u, count);
        Assert.Equal(-2147467261, Module1.GetEnTypeInfoCount(null, null));

        Guid unknown = IUnknown, other = Guid.NewGuid();
        long obj = 0;
        void* result;
        // Asking for the IUnknown id returns the object's own address.
        Assert.Equal(0, Module1.QueryCmdActivateOne((AtlLib.SlCmdActivate*)&obj, (_GUID*)&unknown, &result));
        Assert.Equal((long)&obj, (long)result);
        Assert.Equal(Module1.E_NOINTERFACE, Module1.QueryDdeServerEvents((AtlLib.RzDdeEvents*)&obj, (_GUID*)&other, &result));
        // On failure the out pointer is set to null as well as the error being returned.
        Assert.True(result == null);

        // The table ends with a default entry. Each dw is a byte offset added to the object
        // address.
        var entries = stackalloc AtlLib._ATL_INTMAP_ENTRY[3];
        entries[0] = new AtlLib._ATL_INTMAP_ENTRY { piid = (_GUID*)&other, dw = 8 };
        entries[1] = new AtlLib._ATL_INTMAP_ENTRY { piid = (_GUID*)&other, dw = 16 };
        entries[2] = default(AtlLib._ATL_INTMAP_ENTRY);
        // The IUnknown request is answered from the first entry (dw 8), even though that entry's
        // piid is another id, so the result is &obj+8.
        Assert.Equal(0, Module1.ForwardInterfaceQuery(&obj, entries, (_GUID*)&unknown, &result));
        Assert.Equal((long)&obj + 8, (long)result);
        Guid missing = Guid.NewGuid();
        Assert.Equal(Module1.E_NOINTERFACE, Module1.ForwardInterfaceQuery(&obj, entries, (_GUID*)&missing, &result));

        // The registration entry points return fixed failure codes whatever their arguments.
        // AddRef always reports 1.
        Assert.Equal(-2147467259, Module1.RegisterModuleById(null, 1, 1, null));
        Assert.Equal(-2147467259, Module1.ForwardRegisterById(null, 1, 1, null));
        Assert.Equal(-2147467259, Module1.ForwardRegisterByName(null, null, 0, null));
        Assert.Equal(-2147467263, Module1.NotImplementedRegObject(null, null, null));
        Assert.Equal(1u, Module1.AddRefRegObject(null));

        // A three-slot variant with a BSTR from StringToBSTR in its second slot. Clearing must
        // zero all 24 bytes.
        long* variant = stackalloc long[] { 8, (long)Marshal.StringToBSTR("text"), 7 };
        Module1.ClearComVariant((AtlLib.CComVariant*)variant);
        Assert.Equal(0L, variant[0] | variant[1] | variant[2]);
        long bstr = 5;
        Assert.Equal(0L, *(long*)Module1.ClearComBstr((AtlLib.ComBstr*)&bstr));
        Guid copy = other;
        Assert.True(Module1.AreGuidsEqual((_GUID*)&copy, (_GUID*)&other));
        Assert.False(Module1.AreGuidsEqual((_GUID*)&unknown, (_GUID*)&other));
    }

    /// <summary>
    /// close(-1) fails and sets the last error, which gives GetLastHResult a known error to fold
    /// in.
    /// </summary>
    [DllImport("libc", SetLastError = true)]
    private static extern int close(int fd);

    [Fact]
    public void AllocatesMemoryAndMapsErrors()
    {
        long buffer = 0;
        Module1.AllocateGpBuffer((AtlLib.GpBuffer*)&buffer, 64);
        Assert.NotEqual(0L, buffer);
        Module1.FreeGpBuffer((AtlLib.GpBuffer*)&buffer);
        // A size of half of ulong.MaxValue is expected to surface as OutOfMemoryException, not as
        // a null buffer.
        Assert.Throws<OutOfMemoryException>(() => { long huge = 0; Module1.AllocateGnBuffer((AtlLib.GnBuffer*)&huge, ulong.MaxValue >> 1); });

        void* memory = Module1.AllocateTaskMemory(4, 4);
        Assert.True(memory != null);
        // 65536 × 65536 is 2^32, which does not fit in 32 bits, so the request yields null. The
        // original block stays valid for the next call.
        Assert.True(Module1.ReallocateTaskMemory(memory, 65536, 65536) == null);
        memory = Module1.ReallocateTaskMemory(memory, 8, 8);
        // 65537 × 65535 is 2^32−1, which still fits, so this request succeeds.
        Assert.True((memory = Module1.ReallocateTaskMemory(memory, 65537, 65535)) != null);
        Marshal.FreeHGlobal((IntPtr)memory);
        Assert.True(Module1.AllocateTaskMemory(65536, 65536) == null);
        Assert.True((memory = Module1.AllocateTaskMemory(65535, 65537)) != null);
        Marshal.FreeHGlobal((IntPtr)memory);

        Assert.Equal(12UL, Module1.MultiplyWithOverflowCheck(3, 4));
        // A zero factor must not trip the overflow check, even when the other factor is the
        // maximum.
        Assert.Equal(0UL, Module1.MultiplyWithOverflowCheck(0, ulong.MaxValue));
        Assert.ThrowsAny<ArithmeticException>(() => Module1.MultiplyWithOverflowCheck(ulong.MaxValue, 2));
        // Error 5 becomes 0x80070005 and 0 stays 0. A value that already has the high bit set
        // passes through unchanged.
        Assert.Equal(unchecked((int)0x80070005), Module1.ConvertWin32ErrorToHResult(5));
        Assert.Equal(0, Module1.ConvertWin32ErrorToHResult(0));
        Assert.Equal(unchecked((int)0x80004005), Module1.ConvertWin32ErrorToHResult(0x80004005));
        close(-1);
        // The expected value ORs the last error into the 0x80070000 pattern.
        Assert.Equal(unchecked((int)0x80070000) | Marshal.GetLastWin32Error(), Module1.GetLastHResult());
        Assert.Equal(11, Module1.HexCharToValue('b'));
        Assert.Equal(15, Module1.HexCharToValue('F'));
        // Hex letters are matched in either case, and a non-hex character maps to 0.
        Assert.Equal(0, Module1.HexCharToValue('g'));
    }

    [Fact]
    public void LocksACriticalSection()
    {
        var section = (_RTL_CRITICAL_SECTION*)Marshal.AllocHGlobal(40);
        long lockSlot;
        // The lock stores the section pointer in its slot, and release uses that pointer.
        Module1.EnterAutoLock((AcadCore.CAutoLock*)&lockSlot, Module1.GetCriticalSectionPointer((AcadCore.CAutoCriticalSection*)section));
        Assert.Equal((long)section, lockSlot);
        long address = (long)section;
        // Critical sections let their owning thread enter again, so the test probes from another
        // thread instead.
        Assert.False(TryEnter(address));
        Module1.ReleaseAutoLock((AcadCore.CAutoLock*)&lockSlot);
        Assert.True(TryEnter(address));
        Marshal.FreeHGlobal((IntPtr)section);
    }

    /// <summary>
    /// Runs one enter-and-release on a pool thread. The result is false if that thread is still
    /// blocked after 300 ms.
    /// </summary>
    private static bool TryEnter(long section)
    {
        var entered = System.Threading.Tasks.Task.Run(() =>
        {
            long slot;
            Module1.EnterAutoLock((AcadCore.CAutoLock*)&slot, (_RTL_CRITICAL_SECTION*)section);
            Module1.ReleaseAutoLock((AcadCore.CAutoLock*)&slot);
        });
        return entered.Wait(300);
    }

    [Fact]
    public void ComparesAndTokenizesStrings()
    {
        fixed (char* a = "apple", b = "banana")
        {
            // The comparison returns -1 when the first string sorts earlier and 0 when both
            // strings are the same.
            Assert.Equal(-1, Module1._tccmp(a, b));
            Assert.Equal(0, Module1._tccmp(a, a));
        }
        fixed (char* text = ",one,,two three", delimiters = ", ")
        {
            // Each delimiter character counts on its own, and runs of delimiters are skipped. A
            // null text continues from where the last call stopped, and the end of the text yields
            // null.
            Assert.Equal("one", new string(Module1.TokenizeString(text, delimiters)));
            Assert.Equal("two", new string(Module1.TokenizeString(null, delimiters)));
            Assert.Equal("three", new string(Module1.TokenizeString(null, delimiters)));
            Assert.True(Module1.TokenizeString(null, delimiters) == null);
        }
    }

    [Fact]
    public void TidiesTheModuleListsAtExit()
    {
        Module1.FontStyleList = *(NativeBlock24Slot04*)Vector(1, 2);
        Module1.FontDescriptionList = *(NativeBlock24Slot03*)Vector(3);
        Module1.EntryList = *(NativeBlock24Slot14*)Vector(4, 5, 6);
        // Each cleanup must be registered before RunExitHandlers, so the handlers have something
        // to run.
        Module1.RegisterFontStyleListCleanup();
        Module1.RegisterFontDescriptionListCleanup();
        Module1.RegisterEntryListCleanup();

        Module1.RunExitHandlers();

        var styles = Module1.FontStyleList;
        var descriptions = Module1.FontDescriptionList;
        var entries = Module1.EntryList;
        foreach (long* list in new[] { (long*)&styles, (long*)&descriptions, (long*)&entries })
            Assert.Equal(0L, list[0] | list[1] | list[2]);
    }

    [Fact]
    public void CallsTheHost()
    {
        string root = Sample.Prepare();
        var buffer = new a.FileBuffer();
        fixed (char* name = "Drawings/Road.dwg", missing = "Nowhere.dwg")
        {
            // A relative name resolves against the current directory that Sample.Prepare set, and
            // the full path is written into the buffer. A name that is not found returns -1.
            Assert.Equal(0, Module1.FindFileIntoBuffer(name, &buffer));
            Assert.Equal(Path.Combine(root, "Drawings", "Road.dwg"), new string(buffer.Chars));
            Assert.Equal(-1, Module1.FindFileIntoBuffer(missing, &buffer));
        }

        long table = 7;
        var database = new AcDbDatabase();
        AcDbTextStyleTable* opened = null;
        // A database without a text style table gives NotFound. Once one is set, the same pointer
        // is returned with Ok.
        Assert.Equal(ErrorStatus.NotFound, Module1.OpenTextStyleTable(&database, &opened, OpenMode.ForRead));
        database.TextStyleTable = (AcDbTextStyleTable*)&table;
        Assert.Equal(ErrorStatus.Ok, Module1.OpenTextStyleTable(&database, &opened, OpenMode.ForRead));
        Assert.True(opened == &table);

        var extents = new AcDbExtents { MinPoint = new AcGePoint3d { X = 1, Y = 2, Z = 3 }, MaxPoint = new AcGePoint3d { X = 9 } };
        AcGePoint3d min;
        // The minimum point is copied into min, and a pointer to it is returned.
        Assert.Equal(3, Module1.GetExtentsMinPoint(&extents, &min)->Z);
        Assert.Equal(1, min.X);

        using (var dialog = new Form())
        {
            var tab = new Panel { Tag = 30130 };
            var button = new Button { Tag = 30140 };
            var tree = new TreeView();
            var page = new Panel();
            tab.Controls.Add(button);
            page.Controls.Add(tree);
            dialog.Controls.Add(page);
            dialog.Controls.Add(tab);
            // Starting from the tree, the sibling tab's button is found. Starting one level
            // higher, from the page, the lookup gives null.
            Assert.Equal(button.Handle, (IntPtr)Module1.GetSettingsDialogButton((HWND__*)tree.Handle));
            Assert.True(Module1.GetSettingsDialogButton((HWND__*)page.Handle) == null);
        }
    }

    [Fact]
    public void BridgesTheSheetSetManager()
    {
        string root = Sample.Prepare();
        // With no manager instance, these calls must run without one, and the modification check
        // answers true.
        SheetSetMgr.Instance = null;
        fixed (char* path = Path.Combine(root, "Sheets.dst"), odmaid = "::ODMA\\DMS\\9")
        {
            Module1.RequestSheetOpen(true);
            Module1.RegisterDocumentOdmaId(path, odmaid);
            Module1.CloseDeleteDatabaseByName(path);
            Assert.True(Module1.HandleBeforeDstModification(path));

            SheetSetMgr.Instance = new SheetSetMgr();
            Module1.RequestSheetOpen(true);
            Assert.True(SheetSetMgr.Instance.NeedToOpenNewSheet);
            File.WriteAllText(new string(path), "");
            // The sheet file is imported into DMS folder d3 and unlocked, so its id can be
            // registered for the path.
            string dmsOdmaid = WDManager.Dms.ImportDocument("d3", new string(path), true, false, false);
            WDManager.Dms.UnlockDocumentSilent(dmsOdmaid);
            fixed (char* dmsId = dmsOdmaid, other = Path.Combine(root, "Other.dst"))
            {
                Module1.RegisterDocumentOdmaId(path, dmsId);
                Assert.True(Module1.HandleBeforeDstModification(other));
                // For a path registered to a DMS document, the first check answers true and a
                // repeat answers false. An unregistered path answers true.
                Assert.True(Module1.HandleBeforeDstModification(path));
                Assert.False(Module1.HandleBeforeDstModification(path));
            }
            Module1.CloseDeleteDatabaseByName(path);
            // Closing by name deletes the file and drops the manager's descriptor for it.
            Assert.False(File.Exists(new string(path)));
            Assert.Null(SheetSetMgr.Instance.getDatabaseDescrByFilePath(new string(path)));
        }

        Module1.SetDstReopening(true);
        Assert.True(Module1.IsDstReopening);
        // The dialog handle given here is stored as the sheet set manager window.
        Module1.ForwardDialogHandle(null, (HWND__*)77);
        Assert.Equal((IntPtr)77, Module1.SheetSetManagerWindow);
        SheetSetMgr.Instance = null;
    }

    [Fact]
    public void ShowsAndRemovesTheRibbonTab()
    {
        Module1.InitializePwRibbon();
        // A second initialization must not add a second tab.
        Module1.InitializePwRibbon();
        Module1.ShowPwRibbon();
        var tab = Assert.Single(Ribbon.Tabs, t => t.Id == PWRibbonControl.TabId);
        Assert.True(tab.IsVisible && tab.IsActive);
        Module1.UninitializePwRibbon();
        Assert.DoesNotContain(Ribbon.Tabs, t => t.Id == PWRibbonControl.TabId);
    }

    [Fact]
    public void RaisesTheDmsUpdateEvent()
    {
        int raised = 0;
        EventHandler handler = (s, e) => raised++;
        DmsOnOffProvider.Update += handler;
        // One raise runs each handler exactly once.
        Module1.RaiseDmsUpdateEvent();
        DmsOnOffProvider.Update -= handler;
        Assert.Equal(1, raised);
    }

    [Fact]
    public void AnswersThePublishSaveConfirmation()
    {
        UnderlayFormProcessor.Instance = new UnderlayFormProcessor();
        DialogResult result = DialogResult.None;
        bool recognized = false;
        using (var form = new Form())
        {
            // ShowDialog blocks, so the calls run from a timer tick inside the modal loop, on the
            // form's own thread.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                recognized = Module1.IsUnderlayFormRecognized((HWND__*)form.Handle);
                Module1.ProcessUnderlayForm((HWND__*)form.Handle);
                Module1.SetPublishSaveConfirmationDisabled(true);
                // Processing runs once before and once after disabling the confirmation. The
                // dialog is expected to end with No.
                Module1.ProcessUnderlayForm((HWND__*)form.Handle);
            };
            timer.Start();
            result = form.ShowDialog();
        }
        Assert.True(recognized);
        Assert.Equal(DialogResult.No, result);
        // A handle that is not a known form is not recognized.
        Assert.False(Module1.IsUnderlayFormRecognized((HWND__*)12345));
    }
}
