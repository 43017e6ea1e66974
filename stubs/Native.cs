// Stand-in for the native Windows layer that the component's mixed-mode half runs on: the C
// runtime and MFC calls that Module1 makes, the Win32 window calls, the task and cancel-or-finalize
// dialogs, the native config, the audio core, and the native sticker, session and list blocks.
// Windows and dialogs are not shown: windows are a table of rectangles, and a dialog answers with
// the choice a test sets. Blocks are laid out so that what Module1 reads at its offsets is there on
// this 64-bit runtime (each GCHandle slot is 8 bytes).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Capture;

public struct type_info { }
public struct INativeToManagedConverter { }
public struct CFormatString { }
public struct CPresetTagsForSessionDlg { }
public struct CCancelorFinalizeRecordingDlg { }
public struct CaptureTormeraComponentNative { }
public struct HWND__ { }
public struct HINSTANCE__ { }
public struct CStartAppToRecordSoundFromDlg { }
public struct CCriticalSection { }
public struct _RTL_CRITICAL_SECTION { }
public struct PostDllMain { }
public struct PostRawDllMain { }
public struct _EXCEPTION_POINTERS { }
public struct EHExceptionRecord { }
public struct IScreenCapture { }
public struct IHighDpiProvider { }
public struct CRecordingStallChecker { }
public struct CHighDpiDetector { }
public struct CCaptureAreaFrameUnlocked { }
public struct CCaptureAreaFrameLocked { }
public struct ITormeraHelp { }
public struct ITormeraManager { }
public struct ICaptureCore { }
public struct CaptureDataModelRoot { }
public struct PickVideoStickerManagedRoot { }
public struct CapturedItemSaverRoot { }
public struct PickVideoStickerWindowCreatorRoot { }
public struct SessionItemsRoot { }
public struct PickVideoStickerWindowRoot { }
public struct RecordScreenVideoSessionRoot { }
public struct RecordScreenVideoStickerRoot { }

public struct tagRECT { public int left, top, right, bottom; }
public struct CRect { public int left, top, right, bottom; }
public struct CSingleLock { public int Locked; }
public struct CHighDpiScaler { public double XScale, YScale; }
public struct IScreenCaptureArea { public int Left, Top, Width, Height; public byte IsFullscreen; }
public unsafe struct IAudioCore { public int Volume; public byte Muted; public CaptureTormeraComponentNative* Listener; }
public struct RSConfig { public byte Loaded, Option, SimulateVideoFailure, ExtraRecordingSpeeds; public int Steps; }
public struct CXTaskDialog { public int Icon, Choice; public uint Title, TitleParam, Content, Flags, FlagsParam; }

namespace Capture
{
    public struct PickVideoStickerNative { }
    public struct PickVideoStickerListNative { }
    public struct RecordScreenVideoSessionNative { }
    public struct RecordScreenVideoStickerNative { }
}

namespace std
{
    public struct _Facet_base { }
    public struct _Fac_node { }
    public struct PickVideoStickerAllocator { }
    public unsafe struct PickVideoStickerVector { public PickVideoStickerNative** First, Last, End; }
}

namespace boost.detail { public struct sp_counted_impl_p { } }
namespace ATL { public struct CStringT { public IntPtr Buffer; } }
namespace c { public struct __clr_placement_new_t { } }

/// <summary>The host's audio core, a device: its volume and mute changes go to the component that
/// was handed it.</summary>
public static unsafe class AudioCoreHost
{
    public static IntPtr Create() { return (IntPtr)Module1.NativeAlloc(sizeof(IAudioCore)); }

    public static void SetVolume(IntPtr audioCore, int volume)
    {
        var core = (IAudioCore*)audioCore;
        core->Volume = volume;
        if (core->Listener != null) Module1.OnVolumeChanged(core->Listener, volume);
    }

    public static void SetMute(IntPtr audioCore, bool muted)
    {
        var core = (IAudioCore*)audioCore;
        core->Muted = (byte)(muted ? 1 : 0);
        if (core->Listener != null) Module1.OnMuteChanged(core->Listener, muted);
    }
}

unsafe partial class Module1
{
    // --- C runtime memory -------------------------------------------------------------------

    static readonly HashSet<IntPtr> s_blocks = new HashSet<IntPtr>();

    /// <summary>Blocks handed out and not yet freed.</summary>
    internal static int LiveBlocks { get { return s_blocks.Count; } }

    /// <summary>A zeroed native block of the given size.</summary>
    internal static void* NativeAlloc(int bytes)
    {
        IntPtr p = Marshal.AllocHGlobal(bytes);
        // Unlike the C runtime's operator new, each block here is zeroed and then recorded, so
        // LiveBlocks can count the blocks that have not yet been freed.
        for (int i = 0; i < bytes; i++) ((byte*)p)[i] = 0;
        s_blocks.Add(p);
        return (void*)p;
    }

    /// <summary>The sizes the code asks for assume 4-byte pointers; on this 64-bit runtime every
    /// block gets twice that room.</summary>
    internal static void* @new(uint size) { return NativeAlloc((int)size * 2); }

    /// <summary>The allocator for blocks of 4096 bytes or more.</summary>
    internal static void* AllocateLargeBlock(uint size) { return NativeAlloc((int)size * 2); }

    internal static void delete(void* p, uint size) { delete(p); }

    internal static void delete(void* p)
    {
        if (p == null) return;
        s_blocks.Remove((IntPtr)p);
        Marshal.FreeHGlobal((IntPtr)p);
    }

    /// <summary>Copies bytes; overlapping ranges are copied from the far end first.</summary>
    internal static void* memmove(void* destination, void* source, uint size)
    {
        byte* d = (byte*)destination, s = (byte*)source;
        if (d > s) for (uint i = size; i-- > 0;) d[i] = s[i];
        else for (uint i = 0; i < size; i++) d[i] = s[i];
        return destination;
    }

    /// <summary>The length error of a vector that would grow past its largest size.</summary>
    internal static void ThrowLengthError() { throw new InvalidOperationException("vector<T> too long"); }

    /// <summary>Frees the buffer of a vector of sticker pointers.</summary>
    internal static void TidyStickerVector(std.PickVideoStickerVector* vector)
    {
        delete(vector->First);
        vector->First = vector->Last = vector->End = null;
    }

    internal static void DestroyString(ATL.CStringT* text)
    {
        delete((void*)text->Buffer);
        text->Buffer = IntPtr.Zero;
    }

    /// <summary>
    /// MFC's CSingleLock::Unlock releases the synchronization object it holds; this stub only
    /// clears the flag and releases nothing.
    /// </summary>
    internal static void Unlock(CSingleLock* singleLock) { singleLock->Locked = 0; }

    /// <summary>
    /// MFC throws a CMemoryException object here; this stub throws the .NET OutOfMemoryException
    /// instead.
    /// </summary>
    internal static void AfxThrowMemoryException() { throw new OutOfMemoryException(); }

    /// <summary>
    /// MFC throws a COleException carrying the code; this stub throws a COMException whose HResult
    /// is the given code.
    /// </summary>
    internal static void AfxThrowOleException(int hr) { throw new COMException("OLE exception", hr); }

    /// <summary>The exception sink: failures are written to the trace.</summary>
    internal static void HandleException(Exception ex) { Trace.WriteLine(ex.Message); }

    // --- process start and exit --------------------------------------------------------------

    static readonly List<IntPtr> s_exitHandlers = new List<IntPtr>();
    static void** s_exceptionSlots;
    internal static std._Fac_node* FacetListHead;
    internal static void* LockObjectHandle;
    internal static int LockReferenceCount;
    internal static int DllAttachCount;
    internal static int RawDllAttachCount;

    internal static int ExitHandlerCount { get { return s_exitHandlers.Count; } }

    internal static int _atexit_m(delegate*<void> handler)
    {
        if (s_exitHandlers.Count == 0) AppDomain.CurrentDomain.ProcessExit += RunExitHandlers;
        s_exitHandlers.Add((IntPtr)handler);
        return 0;
    }

    static void RunExitHandlers(object sender, EventArgs e)
    {
        for (int i = s_exitHandlers.Count - 1; i >= 0; i--) ((delegate*<void>)s_exitHandlers[i])();
    }

    /// <summary>Frees the facet list at exit.</summary>
    internal static void FreeFacetList()
    {
        while (FacetListHead != null)
        {
            std._Fac_node* next = *(std._Fac_node**)FacetListHead;
            delete(FacetListHead);
            FacetListHead = next;
        }
    }

    /// <summary>Releases the module lock at exit.</summary>
    internal static void FreeLockObjectAtExit() { FreeLockObject(); }

    /// <summary>
    /// Gives a fixed 1; MFC answers from the current module state.
    /// </summary>
    internal static int AfxIsModuleDll() { return 1; }

    internal static HINSTANCE__* AfxGetInstanceHandleHelper() { return (HINSTANCE__*)Marshal.GetHINSTANCE(typeof(Module1).Module); }

    /// <summary>
    /// Only keeps a count: reason 1 (DLL_PROCESS_ATTACH) adds one, and any other reason subtracts
    /// one. Nothing else happens in this stub.
    /// </summary>
    internal static void InternalDllMain(HINSTANCE__* instance, uint reason, void* reserved) { DllAttachCount += reason == 1 ? 1 : -1; }

    internal static void RawDllMain(HINSTANCE__* instance, uint reason, void* reserved) { RawDllAttachCount += reason == 1 ? 1 : -1; }

    static void** ExceptionSlots()
    {
        if (s_exceptionSlots == null) s_exceptionSlots = (void**)NativeAlloc(2 * sizeof(void*));
        return s_exceptionSlots;
    }

    /// <summary>
    /// The C runtime keeps these slots per thread; this stub hands every thread the same zeroed
    /// two-slot block, made on first use and never freed.
    /// </summary>
    internal static void* __current_exception() { return ExceptionSlots(); }

    internal static void* __current_exception_context() { return ExceptionSlots() + 1; }

    internal static void terminate() { Environment.FailFast("terminate"); }

    // --- the module lock ---------------------------------------------------------------------

    internal static void StoreLockObject(object value) { LockObjectHandle = (void*)GCHandle.ToIntPtr(GCHandle.Alloc(value)); }

    internal static object GetLockObject() { return LockObjectHandle == null ? null : GCHandle.FromIntPtr(new IntPtr(LockObjectHandle)).Target; }

    internal static void FreeLockObject()
    {
        if (LockObjectHandle == null) return;
        GCHandle.FromIntPtr(new IntPtr(LockObjectHandle)).Free();
        LockObjectHandle = null;
    }

    // --- Win32 -------------------------------------------------------------------------------

    static int s_nextWindow = 0x100;
    static uint s_lastError;

    /// <summary>The windows there are, by handle, with their rectangles.</summary>
    internal static readonly Dictionary<IntPtr, tagRECT> WindowRects = new Dictionary<IntPtr, tagRECT>();
    internal static readonly HashSet<IntPtr> TopmostWindows = new HashSet<IntPtr>();

    /// <summary>A test sets it to make the next critical section fail with that Win32 error.</summary>
    internal static uint CriticalSectionInitError;

    internal static HWND__* CreateWindow(int left, int top, int right, int bottom)
    {
        var hwnd = new IntPtr(s_nextWindow += 4);
        WindowRects[hwnd] = new tagRECT { left = left, top = top, right = right, bottom = bottom };
        return (HWND__*)hwnd;
    }

    internal static int SetWindowPos(HWND__* hwnd, HWND__* insertAfter, int x, int y, int cx, int cy, uint flags)
    {
        tagRECT r;
        if (!WindowRects.TryGetValue((IntPtr)hwnd, out r)) return 0;
        // Flag 2 is SWP_NOMOVE and flag 1 is SWP_NOSIZE. The stub honours only these two and
        // ignores every other SWP_ flag that Windows acts on.
        if ((flags & 2u) == 0) { r.right += x - r.left; r.bottom += y - r.top; r.left = x; r.top = y; }
        if ((flags & 1u) == 0) { r.right = r.left + cx; r.bottom = r.top + cy; }
        WindowRects[(IntPtr)hwnd] = r;
        // Only HWND_TOPMOST (-1) is recorded, and a window never leaves TopmostWindows. Windows
        // would also apply HWND_NOTOPMOST and other z-order changes.
        if (insertAfter == (HWND__*)(-1)) TopmostWindows.Add((IntPtr)hwnd);
        IntPtr sticker;
        // The stub calls the sticker's move handler directly. In Windows the move reaches a window
        // through its messages.
        if (StickerOfWindow.TryGetValue((IntPtr)hwnd, out sticker)) VideoWindowMoved((PickVideoStickerNative*)sticker);
        return 1;
    }

    internal static int GetWindowRect(HWND__* hwnd, tagRECT* rect)
    {
        tagRECT r;
        if (!WindowRects.TryGetValue((IntPtr)hwnd, out r)) return 0;
        *rect = r;
        return 1;
    }

    internal static int InitializeCriticalSectionAndSpinCount(_RTL_CRITICAL_SECTION* criticalSection, uint spinCount)
    {
        // The section is never initialized and the spin count is unused. The call succeeds unless
        // CriticalSectionInitError is non-zero, which Windows has no counterpart for.
        if (CriticalSectionInitError == 0) return 1;
        s_lastError = CriticalSectionInitError;
        return 0;
    }

    /// <summary>
    /// Windows keeps the last error per thread and many calls set it. Here it is one value shared
    /// by all threads, set only by a failing InitializeCriticalSectionAndSpinCount.
    /// </summary>
    internal static uint GetLastError() { return s_lastError; }

    // --- dialogs -----------------------------------------------------------------------------

    /// <summary>What the user picks in the cancel-or-finalize dialog; a test sets it.</summary>
    internal static CapturedItemAction CancelOrFinalizeChoice;

    /// <summary>
    /// The parent window handle is ignored, and the dialog is a zeroed 160-byte block with no
    /// window behind it.
    /// </summary>
    internal static CCancelorFinalizeRecordingDlg* NewCancelOrFinalizeDialog(IntPtr parentHwnd) { return (CCancelorFinalizeRecordingDlg*)NativeAlloc(160); }

    /// <summary>Shows the dialog: the choice lands in its cancel and finalize flags.</summary>
    internal static void DoModal(CCancelorFinalizeRecordingDlg* dialog)
    {
        *((byte*)dialog + 152) = (byte)(CancelOrFinalizeChoice == CapturedItemAction.cap_act_Cancel ? 1 : 0);
        *((byte*)dialog + 153) = (byte)(CancelOrFinalizeChoice == CapturedItemAction.cap_act_Finalize ? 1 : 0);
    }

    internal static void SetMainIcon(CXTaskDialog* dialog, int icon) { dialog->Icon = icon; }
    internal static void SetWindowTitle(CXTaskDialog* dialog, uint title, uint titleParam) { dialog->Title = title; dialog->TitleParam = titleParam; }
    internal static void SetContent(CXTaskDialog* dialog, uint content) { dialog->Content = content; }
    internal static void bbf(CXTaskDialog* dialog, uint flags, uint flagsParam) { dialog->Flags = flags; dialog->FlagsParam = flagsParam; }

    /// <summary>Shows the task dialog and gives the button the user picks.</summary>
    internal static int DoModal(CXTaskDialog* dialog) { return dialog->Choice; }

    // --- native config, component and audio core ----------------------------------------------

    static RSConfig* s_config;
    static CaptureTormeraComponentNative* s_component;
    internal static IAudioCore* AudioCore;

    internal static RSConfig* GetRSConfig()
    {
        if (s_config == null) s_config = (RSConfig*)NativeAlloc(sizeof(RSConfig));
        return s_config;
    }

    internal static void bbz(RSConfig* config) { config->Loaded = 1; }
    internal static void bby(RSConfig* config, bool option) { config->Option = (byte)(option ? 1 : 0); }
    internal static void bbx(RSConfig* config) { config->Steps++; }
    internal static void bbw(RSConfig* config) { config->Steps++; }
    internal static void bbv(RSConfig* config) { config->Steps++; }
    internal static void bbu(RSConfig* config) { config->Steps++; }
    internal static void bbt(RSConfig* config) { config->Steps++; }
    internal static bool GetSimulateVideoFailureOnPerformanceButton(RSConfig* config) { return config->SimulateVideoFailure != 0; }
    internal static bool bcs() { return GetRSConfig()->ExtraRecordingSpeeds != 0; }

    internal static CaptureTormeraComponentNative* NewCaptureTormeraComponentNative()
    {
        s_component = (CaptureTormeraComponentNative*)NativeAlloc(16);
        return s_component;
    }

    /// <summary>The component's setAudioCore: the audio core reports to the component from now on.</summary>
    internal static void SetAudioCore(IAudioCore* audioCore)
    {
        AudioCore = audioCore;
        audioCore->Listener = s_component;
    }

    // --- stickers ----------------------------------------------------------------------------

    internal static int CCaptureAreaFrameLocked_GetSafetyMargin() { return 5; }

    internal static IScreenCaptureArea* NewScreenCaptureArea(int left, int top, int width, int height)
    {
        var area = (IScreenCaptureArea*)NativeAlloc(sizeof(IScreenCaptureArea));
        area->Left = left; area->Top = top; area->Width = width; area->Height = height;
        return area;
    }

    /// <summary>The sticker that follows each video window.</summary>
    internal static readonly Dictionary<IntPtr, IntPtr> StickerOfWindow = new Dictionary<IntPtr, IntPtr>();

    // The list: [0] window creator root, [8] item saver root, [16] vector of stickers.
    // A sticker: [8] its video window, [16] its capture area, [24] its session items root, [32]
    // its managed sticker root.
    static std.PickVideoStickerVector* Stickers(PickVideoStickerListNative* list) { return (std.PickVideoStickerVector*)((byte*)list + 16); }

    internal static PickVideoStickerListNative* NewPickVideoStickerList() { return (PickVideoStickerListNative*)NativeAlloc(40); }

    internal static void PickVideoStickerList_Init(PickVideoStickerListNative* list, IPickVideoStickerWindowCreator creator, ICapturedItemSaver saver)
    {
        InitPickVideoStickerWindowCreatorRoot((PickVideoStickerWindowCreatorRoot*)list);
        SetPickVideoStickerWindowCreator(list, creator);
        AssignCapturedItemSaver(InitCapturedItemSaverRoot((CapturedItemSaverRoot*)((byte*)list + 8)), saver);
    }

    /// <summary>The sticker that follows a video window, made the first time the window shows one
    /// of the session's streams; the stream is added to it.</summary>
    internal static PickVideoStickerNative* PickVideoStickerList_AttachVideoWindow(PickVideoStickerListNative* list, CapturedItem stream, IntPtr videoHwnd)
    {
        std.PickVideoStickerVector* stickers = Stickers(list);
        PickVideoStickerNative* sticker = null;
        for (PickVideoStickerNative** p = stickers->First; p != stickers->Last; p++)
            if ((IntPtr)GetStickerWindowHandle(*p) == videoHwnd) sticker = *p;
        if (sticker == null)
        {
            sticker = (PickVideoStickerNative*)NativeAlloc(40);
            *(IntPtr*)((byte*)sticker + 8) = videoHwnd;
            var items = new CaptureSessionItemCollection();
            AssignSessionItems(InitSessionItemsRoot((SessionItemsRoot*)((byte*)sticker + 24)), items);
            var managed = new PickVideoStickerManaged(items, GetCapturedItemSaver((CapturedItemSaverRoot*)((byte*)list + 8)));
            AssignPickVideoStickerManaged(InitPickVideoStickerManagedRoot((PickVideoStickerManagedRoot*)((byte*)sticker + 32)), managed);
            tagRECT r;
            if (WindowRects.TryGetValue(videoHwnd, out r))
            {
                IScreenCaptureArea* area = NewScreenCaptureArea(r.left, r.top, r.right - r.left, r.bottom - r.top);
                *(IScreenCaptureArea**)((byte*)sticker + 16) = area;
                managed.Init(area, 1.0, 1.0);
                managed.IsAttached = true;
            }
            StickerOfWindow[videoHwnd] = (IntPtr)sticker;
            PushBack(stickers, sticker);
        }
        if (!HasStream(sticker, stream)) AddStream(sticker, stream);
        return sticker;
    }

    /// <summary>The video window moved: the sticker's capture area takes its place.</summary>
    static void VideoWindowMoved(PickVideoStickerNative* sticker)
    {
        CRect r;
        IScreenCaptureArea* area = *(IScreenCaptureArea**)((byte*)sticker + 16);
        if (area == null || !GetStickerWindowRect(sticker, &r)) return;
        area->Left = r.left; area->Top = r.top; area->Width = r.right - r.left; area->Height = r.bottom - r.top;
        NotifyScreenCaptureAreaChanged(sticker);
    }

    static void PushBack(std.PickVideoStickerVector* vector, PickVideoStickerNative* sticker)
    {
        if (vector->Last == vector->End)
        {
            long count = vector->Last - vector->First;
            uint capacity = count == 0 ? 4u : (uint)count * 2u;
            PickVideoStickerNative** buffer = AllocateStickerPointers(null, capacity);
            MoveStickerPointers(vector->First, vector->Last, buffer, null);
            delete(vector->First);
            vector->First = buffer;
            vector->Last = buffer + count;
            vector->End = buffer + capacity;
        }
        *vector->Last++ = sticker;
    }

    internal static void PickVideoStickerList_RemoveStream(PickVideoStickerListNative* list, CapturedItem stream)
    {
        std.PickVideoStickerVector* stickers = Stickers(list);
        for (PickVideoStickerNative** p = stickers->First; p != stickers->Last; p++)
            if (HasStream(*p, stream)) RemoveStream(*p, stream);
    }

    internal static void PickVideoStickerList_RemoveStalledStreams(PickVideoStickerListNative* list, int stalledTimeSec)
    {
        std.PickVideoStickerVector* stickers = Stickers(list);
        for (PickVideoStickerNative** p = stickers->First; p != stickers->Last; p++)
            if (HasStreams(*p)) RemoveStalledStreams(*p, stalledTimeSec);
    }

    /// <summary>Closes the stickers: each is emptied and cleaned up.</summary>
    internal static void PickVideoStickerList_StopOperations(PickVideoStickerListNative* list)
    {
        std.PickVideoStickerVector* stickers = Stickers(list);
        for (PickVideoStickerNative** p = stickers->First; p != stickers->Last; p++)
        {
            GetSessionItems((SessionItemsRoot*)((byte*)*p + 24)).Clear();
            GetPickVideoStickerManaged((PickVideoStickerManagedRoot*)((byte*)*p + 32)).Cleanup();
        }
    }

    internal static void PickVideoStickerList_Destroy(PickVideoStickerListNative* list)
    {
        std.PickVideoStickerVector* stickers = Stickers(list);
        for (PickVideoStickerNative** p = stickers->First; p != stickers->Last; p++)
        {
            FreeSessionItemsRoot((SessionItemsRoot*)((byte*)*p + 24));
            FreePickVideoStickerManagedRoot((PickVideoStickerManagedRoot*)((byte*)*p + 32));
            StickerOfWindow.Remove((IntPtr)GetStickerWindowHandle(*p));
            delete(*(void**)((byte*)*p + 16));
            delete(*p);
        }
        DestroyStickerVector(stickers);
        FreePickVideoStickerWindowCreatorRoot((PickVideoStickerWindowCreatorRoot*)list);
        FreeCapturedItemSaverRoot((CapturedItemSaverRoot*)((byte*)list + 8));
        delete(list);
    }
}
