/*
 * Exercises the native-support helpers of Module1 directly: raw pointer arrays and block counting,
 * critical-section and HRESULT error mapping, the reference-counted lock, facet registration,
 * converter disposal, DLL attach bookkeeping, and two dialogs. Most checks compare
 * Module1.LiveBlocks before and after, so every block a test takes from NativeAlloc or @new goes
 * back through delete. A test resets any static hook or collection it changes before it ends.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Capture;
using Xunit;

public unsafe class Module1Tests
{
    [Fact]
    public void StickerPointersAreAllocatedByCountAndMovedAsARange()
    {
        int blocks = Module1.LiveBlocks;
        // A count of zero gives null and allocates nothing, so LiveBlocks stays the same.
        Assert.True(Module1.AllocateStickerPointers(null, 0) == null);
        Assert.Equal(blocks, Module1.LiveBlocks);
        var few = Module1.AllocateStickerPointers(null, 3);
        var many = Module1.AllocateStickerPointers(null, 1024);
        for (int i = 0; i < 3; i++) few[i] = (PickVideoStickerNative*)(i + 1);

        // Moving three entries into the last three slots of the 1024-slot array returns the
        // destination end, many + 1024. After the move, many[1023] holds the third marker, 3.
        Assert.True(Module1.MoveStickerPointers(few, few + 3, many + 1021, null) == many + 1024);
        Assert.True(many[1023] == (PickVideoStickerNative*)3 && Module1.LiveBlocks == blocks + 2);
        // An oversized count throws instead of returning a block.
        Assert.Throws<InvalidOperationException>(() => { Module1.AllocateStickerPointers(null, 1073741824u); });
        Module1.delete(few);
        Module1.delete(many);
        int[] ints = { 1, 2, 3, 0, 0 };
        // The ranges overlap: copying {1, 2, 3} to start at index 2 must read each value before
        // overwriting it, giving {1, 2, 1, 2, 3} and returning the end, p + 5.
        fixed (int* p = ints) Assert.True(Module1.CopyIntRange(p, p + 3, p + 2) == p + 5);
        Assert.Equal(new[] { 1, 2, 1, 2, 3 }, ints);
    }

    [Fact]
    public void CriticalSectionFailureGivesTheHResultOfTheWin32ErrorAndHResultsThrow()
    {
        var section = (CCriticalSection*)Module1.NativeAlloc(64);
        Assert.Equal(0, Module1.InitCriticalSection(section));
        // The finally sets the hook back to 0, so later initializations succeed again.
        try
        {
            // A plain code 8 comes back as 0x80070008, while 0x80004005, which already has the
            // HRESULT form, is returned unchanged.
            Module1.CriticalSectionInitError = 8;
            Assert.Equal(unchecked((int)0x80070008), Module1.InitCriticalSection(section));
            Module1.CriticalSectionInitError = 0x80004005;
            Assert.Equal(unchecked((int)0x80004005), Module1.InitCriticalSection(section));
        }
        finally { Module1.CriticalSectionInitError = 0; }
        Module1.delete(section);
        // ThrowForHResult turns this HRESULT into an OutOfMemoryException. The other becomes a
        // COMException that keeps the code in ErrorCode.
        Assert.Throws<OutOfMemoryException>(() => Module1.ThrowForHResult(unchecked((int)0x8007000E)));
        Assert.Equal(unchecked((int)0x80070008), Assert.Throws<COMException>(() => Module1.ThrowForHResult(unchecked((int)0x80070008))).ErrorCode);
    }

    [Fact]
    public void LockLivesWhileReferencesBalance()
    {
        // Two references are taken, so the first release must leave the same lock object in place,
        // and only the second drops the handle.
        Module1.AddLockReference();
        Module1.AddLockReference();
        object lockObject = Module1.GetLockObject();
        Assert.Same(lockObject, ((GCHandle)Module1.GetLockHandle()).Target);
        Module1.EnterLock();
        Assert.True(Monitor.IsEntered(lockObject));
        // EnterLock leaves the monitor held by this thread, so the test exits it before releasing
        // references.
        Monitor.Exit(lockObject);
        Module1.ReleaseLockReference();
        Assert.Same(lockObject, Module1.GetLockObject());
        Module1.ReleaseLockReference();
        Assert.Null(Module1.GetLockHandle());
    }

    [Fact]
    public void FacetsConvertersAndDllMainsKeepTheirNativeBlocks()
    {
        std._Fac_node* head = Module1.FacetListHead;
        // The values are markers that are only compared, never dereferenced. Each registration
        // pushes a node onto the head of the list.
        Module1.RegisterFacet((std._Facet_base*)0x1110);
        Module1.RegisterFacet((std._Facet_base*)0x2220);
        // A node holds its next pointer first and the facet pointer right after it. So the head
        // node carries 0x2220 and links to the 0x1110 node, which links to the old head.
        std._Fac_node* node = Module1.FacetListHead, next = *(std._Fac_node**)node;
        // The old head is restored before any assert, so the shared list never keeps the test's
        // nodes.
        Module1.FacetListHead = head;
        Assert.True(*(std._Facet_base**)((byte*)node + sizeof(void*)) == (std._Facet_base*)0x2220 && *(std._Fac_node**)next == head);
        Assert.True(*(std._Facet_base**)((byte*)next + sizeof(void*)) == (std._Facet_base*)0x1110);
        Module1.delete(node);
        Module1.delete(next);

        int blocks = Module1.LiveBlocks, raw = Module1.RawDllAttachCount, dll = Module1.DllAttachCount, handlers = Module1.ExitHandlerCount;
        var holder = (boost.detail.sp_counted_impl_p*)Module1.NativeAlloc(24);
        *(void**)((byte*)holder + 12) = Module1.@new(4);
        // DisposeConverter frees the block stored in the holder, and DeleteConverter frees the
        // converter itself. Once the holder is deleted, LiveBlocks is back where it started.
        Module1.DisposeConverter(holder);
        Module1.DeleteConverter((INativeToManagedConverter*)Module1.@new(4));
        Module1.delete(holder);
        Assert.Equal(blocks, Module1.LiveBlocks);
        Module1.AttachRawDllMain();
        var post = (PostDllMain*)Module1.NativeAlloc(16);
        Module1.InitPostDllMain(post);
        // Attaching adds one to the raw attach count. Initializing the post block adds one exit
        // handler and one attach, and writes 1 into its first int.
        Assert.Equal(new[] { raw + 1, handlers + 1, dll + 1, 1 }, new[] { Module1.RawDllAttachCount, Module1.ExitHandlerCount, Module1.DllAttachCount, *(int*)post });
        Module1.ExitPostDllMain(post);
        Module1.DetachRawDllMain();
        Module1.delete(post);
    }

    [Fact]
    public void DialogsGiveTheUsersChoiceAndStayOnTop()
    {
        var dialog = (CXTaskDialog*)Module1.NativeAlloc(sizeof(CXTaskDialog));
        dialog->Choice = 7;
        // The call returns the dialog's Choice, 7, and sets Content to 236.
        Assert.Equal(7, Module1.ShowStartAppToRecordSoundDialog((CStartAppToRecordSoundFromDlg*)dialog));
        Assert.Equal(236u, dialog->Content);
        var window = (IntPtr)Module1.CreateWindow(10, 20, 110, 220);
        var presetDialog = (CPresetTagsForSessionDlg*)dialog;
        *(IntPtr*)((byte*)presetDialog + 4) = window;
        // The handle stored four bytes into the dialog is the window made topmost. Its rect keeps
        // the bottom of 220 given to CreateWindow.
        Module1.MakePresetTagsDialogTopmost(presetDialog);
        // Removing the window from the shared TopmostWindows and WindowRects keeps other tests
        // from seeing it.
        Assert.True(Module1.TopmostWindows.Remove(window));
        Assert.Equal(220, Module1.WindowRects[window].bottom);
        Module1.WindowRects.Remove(window);
        Module1.delete(dialog);
    }
}
