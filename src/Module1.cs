/*
 * Bridges native capture objects and managed code. Native structs hold GCHandle slots, here called
 * roots, and callbacks find a root at a fixed byte offset in the native object, read its handle
 * and forward to the managed object. Every root kind has the same life cycle: Init allocates a
 * handle to null, Assign sets its target, Get or Value reads it, and Free releases it and zeroes
 * the slot, so Init must come first and Free last. Other helpers convert MetaWebEx data into
 * Capture types, copy and allocate raw sticker pointer arrays, drive Win32 dialogs, read a WMI
 * property, and run module startup, exit and locking hooks that share static state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using System.Threading;

internal partial class Module1 {
	/// <summary>
	/// Copies the ints in [_First, _Last) to _Dest with memmove, so the two ranges may overlap, and
	/// returns the end of the copied range. The length is the byte distance between the pointers: 3
	/// ints at 4 bytes each copy 12 bytes and return _Dest + 3.
	/// </summary>
	internal static unsafe int* CopyIntRange(int* _First, int* _Last, int* _Dest) {
		sbyte* source = (sbyte*)_First;
		sbyte* sourceEnd = (sbyte*)_Last;
		sbyte* destination = (sbyte*)_Dest;
		uint size = (uint)(sourceEnd - source);
		memmove(destination, source, size);
		return (int*)(destination + size);
	}

	/// <summary>
	/// Returns null for any block, with no deleter lookup.
	/// </summary>
	internal static unsafe void* GetUntypedDeleter(boost.detail.sp_counted_impl_p* counted) {
		return null;
	}

	/// <summary>
	/// Returns null whatever type is asked for.
	/// </summary>
	internal static unsafe void* GetDeleter(boost.detail.sp_counted_impl_p* counted, type_info* type) {
		return null;
	}

	internal static unsafe void* GetLocalDeleter(boost.detail.sp_counted_impl_p* counted, type_info* type) {
		return null;
	}

	/// <summary>
	/// Reads the converter pointer stored 12 bytes into the counted block and deletes it with a
	/// size of 4. The counted block itself is not freed here.
	/// </summary>
	internal static unsafe void DisposeConverter(boost.detail.sp_counted_impl_p* counted) {
		INativeToManagedConverter* converter = *(INativeToManagedConverter**)((byte*)counted + 12);
		delete(converter, 4u);
	}

	/// <summary>
	/// Deletes the converter with the same size of 4 that DisposeConverter uses.
	/// </summary>
	internal static unsafe void DeleteConverter(INativeToManagedConverter* value) {
		delete(value, 4u);
	}

	internal static int _AfxInitManaged()
	{
		return 0;
	}

	internal unsafe static void delete(void* p, void* place, c.__clr_placement_new_t placement)
	{
	}

	/// <summary>
	/// Passes the format string on as a CStringT, so it is destroyed the way DestroyString destroys
	/// a plain string.
	/// </summary>
	internal unsafe static void DestroyFormatString(CFormatString* formatString)
	{
		DestroyString((ATL.CStringT*)formatString);
	}

	/// <summary>
	/// The window handle is read from 4 bytes into the dialog object. The position and size
	/// arguments are all zero, and the fixed insert-after value and flags are passed as they stand.
	/// </summary>
	internal unsafe static void MakePresetTagsDialogTopmost(CPresetTagsForSessionDlg* dialog)
	{
		SetWindowPos(*(HWND__**)((byte*)dialog + 4), (HWND__*)(-1), 0, 0, 0, 0, 3u);
	}

	/// <summary>
	/// The two choices are separate bytes at offsets 152 and 153 of the dialog, so each is tested
	/// on its own and any nonzero byte counts as selected. The U1 marshalling returns the bool as a
	/// single byte.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsCancelSelected(CCancelorFinalizeRecordingDlg* dialog)
	{
		return *((byte*)dialog + 152) != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsFinalizeSelected(CCancelorFinalizeRecordingDlg* dialog)
	{
		return *((byte*)dialog + 153) != 0;
	}

	/// <summary>
	/// The data model root sits 4 bytes past the component pointer (minus 4, plus 8). UpdateVolume
	/// runs only when the root's handle has a target and that model has a VideoDataModel; otherwise
	/// the change is dropped without error.
	/// </summary>
	internal unsafe static void OnMuteChanged(CaptureTormeraComponentNative* component, [MarshalAs(UnmanagedType.U1)] bool value)
	{
		CaptureDataModelRoot* dataModel = (CaptureDataModelRoot*)((byte*)component - 4 + 8);
		bool hasDataModel = CaptureDataModelValue(dataModel) != null;
		if (hasDataModel && GetCaptureDataModel(dataModel).VideoDataModel != null)
		{
			GetCaptureDataModel(dataModel).VideoDataModel.UpdateVolume();
		}
	}

	/// <summary>
	/// Takes the same path as OnMuteChanged, reaching UpdateVolume through the same root 4 bytes
	/// past the component.
	/// </summary>
	internal unsafe static void OnVolumeChanged(CaptureTormeraComponentNative* component, int value)
	{
		CaptureDataModelRoot* dataModel = (CaptureDataModelRoot*)((byte*)component - 4 + 8);
		bool hasDataModel = CaptureDataModelValue(dataModel) != null;
		if (hasDataModel && GetCaptureDataModel(dataModel).VideoDataModel != null)
		{
			GetCaptureDataModel(dataModel).VideoDataModel.UpdateVolume();
		}
	}

	/// <summary>
	/// Reads the handle stored in the root's first pointer-sized slot and casts its target. A root
	/// whose handle has no target gives null, and a freed root, whose slot is zero, makes the
	/// GCHandle conversion throw.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static Capture.CaptureDataModel GetCaptureDataModel(CaptureDataModelRoot* root)
	{
		GCHandle handle = (GCHandle)(*(IntPtr*)root);
		return (Capture.CaptureDataModel)handle.Target;
	}

	/// <summary>
	/// Same read as GetCaptureDataModel. OnMuteChanged uses this one for the null check and
	/// GetCaptureDataModel for the call.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static Capture.CaptureDataModel CaptureDataModelValue(CaptureDataModelRoot* root)
	{
		GCHandle handle = (GCHandle)(*(IntPtr*)root);
		return (Capture.CaptureDataModel)handle.Target;
	}

	/// <summary>
	/// Changes the target of the existing handle instead of allocating a new one, so
	/// InitCaptureDataModelRoot must have run on this root first. The root is returned unchanged.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static CaptureDataModelRoot* AssignCaptureDataModel(CaptureDataModelRoot* root, Capture.CaptureDataModel value)
	{
		GCHandle handle = (GCHandle)(*(IntPtr*)root);
		handle.Target = value;
		return root;
	}

	/// <summary>
	/// Frees the handle and zeroes the slot. Any later Get on this root, or a second Free, throws
	/// at the GCHandle conversion instead of reading a stale handle.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void FreeCaptureDataModelRoot(CaptureDataModelRoot* root)
	{
		GCHandle handle = (GCHandle)(*(IntPtr*)root);
		handle.Free();
		*(IntPtr*)root = IntPtr.Zero;
	}

	/// <summary>
	/// Allocates a handle with no target and stores its IntPtr in the root, which gives Assign a
	/// handle to retarget. Until Assign runs, the handle holds no object.
	/// </summary>
	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static CaptureDataModelRoot* InitCaptureDataModelRoot(CaptureDataModelRoot* root)
	{
		*(IntPtr*)root = (IntPtr)GCHandle.Alloc(null);
		return root;
	}

	/// <summary>
	/// Never returns null. A missing source or missing Content becomes an empty Content, and a
	/// missing source or MoreInfo becomes a TMoreInfo of two empty strings. When MoreInfo exists,
	/// its Anchor and Url are passed as they are, even if null.
	/// </summary>
	internal static Capture.SiteHintsDisclaimer SiteHintsDisclaimer_MWE2Capture(MetaWebEx.SiteHintsDisclaimer mwxDisclaimer)
	{
		Capture.SiteHintsDisclaimer disclaimer = new Capture.SiteHintsDisclaimer();
		if (mwxDisclaimer != null && mwxDisclaimer.Content != null)
		{
			disclaimer.Content = mwxDisclaimer.Content;
		}
		else
		{
			disclaimer.Content = "";
		}
		if (mwxDisclaimer == null || mwxDisclaimer.MoreInfo == null)
		{
			disclaimer.MoreInfo = new Capture.SiteHintsDisclaimer.TMoreInfo("", "");
		}
		else
		{
			disclaimer.MoreInfo = new Capture.SiteHintsDisclaimer.TMoreInfo(mwxDisclaimer.MoreInfo.Anchor, mwxDisclaimer.MoreInfo.Url);
		}
		return disclaimer;
	}

	/// <summary>
	/// Null in gives null out. Otherwise Id, Width, Height, Bpp and Fps are copied one to one.
	/// </summary>
	internal static Capture.DisplayResolution DisplayResolution_MWE2Capture(MetaWebEx.ResolutionInfo mweResolution)
	{
		if (mweResolution == null)
		{
			return null;
		}
		Capture.DisplayResolution resolution = new Capture.DisplayResolution();
		resolution.Id = mweResolution.Id;
		resolution.Width = mweResolution.Width;
		resolution.Height = mweResolution.Height;
		resolution.Bpp = mweResolution.Bpp;
		resolution.Fps = mweResolution.Fps;
		return resolution;
	}

	/// <summary>
	/// Null in gives null out. Each available resolution is converted in source order, and a null
	/// entry stays as a null element because DisplayResolution_MWE2Capture returns null for it, so
	/// the output list has the same count as the input.
	/// </summary>
	internal static Capture.DisplayResolutions DisplayResolutions_MWE2Capture(MetaWebEx.DisplayResolutions mweDisplayResolutions)
	{
		if (mweDisplayResolutions == null)
		{
			return null;
		}
		Capture.DisplayResolutions resolutions = new Capture.DisplayResolutions();
		resolutions.DisplayName = mweDisplayResolutions.DisplayName;
		resolutions.CurrentResolutionId = mweDisplayResolutions.CurrentResolutionId;
		resolutions.AvailableResolutions = new List<Capture.DisplayResolution>();
		if (mweDisplayResolutions != null)
		{
			foreach (MetaWebEx.ResolutionInfo mweResolution in mweDisplayResolutions.AvailableResolutions)
			{
				Capture.DisplayResolution resolution = DisplayResolution_MWE2Capture(mweResolution);
				resolutions.AvailableResolutions.Add(resolution);
			}
		}
		return resolutions;
	}

	/// <summary>
	/// Sets the icon, title and content from fixed numeric arguments and calls bbf with 0 and 4096.
	/// It then shows the dialog modally and returns DoModal's result.
	/// </summary>
	internal unsafe static int ShowStartAppToRecordSoundDialog(CStartAppToRecordSoundFromDlg* dialog)
	{
		SetMainIcon((CXTaskDialog*)dialog, 65533);
		SetWindowTitle((CXTaskDialog*)dialog, 212u, uint.MaxValue);
		SetContent((CXTaskDialog*)dialog, 236u);
		bbf((CXTaskDialog*)dialog, 0u, 4096u);
		return DoModal((CXTaskDialog*)dialog);
	}

	/// <summary>
	/// Exactly one code goes to AfxThrowMemoryException. Every other value, zero included, goes to
	/// AfxThrowOleException with hr.
	/// </summary>
	internal static void ThrowForHResult(int hr)
	{
		if (hr == -2147024882)
		{
			AfxThrowMemoryException();
		}
		else
		{
			AfxThrowOleException(hr);
		}
	}

	/// <summary>
	/// Queues FreeFacetList to run at module exit through _atexit_m.
	/// </summary>
	internal unsafe static void RegisterStaticCleanup()
	{
		_atexit_m(&FreeFacetList);
	}

	/// <summary>
	/// The list pointer itself is used as the creator root, so the creator's handle lives in the
	/// list's first pointer-sized slot. That slot must already hold a handle from
	/// InitPickVideoStickerWindowCreatorRoot.
	/// </summary>
	internal unsafe static void SetPickVideoStickerWindowCreator(Capture.PickVideoStickerListNative* list, Capture.IPickVideoStickerWindowCreator pickVideoStickerWindowCreator)
	{
		AssignPickVideoStickerWindowCreator((PickVideoStickerWindowCreatorRoot*)list, pickVideoStickerWindowCreator);
	}

	internal unsafe static void DestroyStickerVector(std.PickVideoStickerVector* vector)
	{
		TidyStickerVector(vector);
	}

	/// <summary>
	/// Same handle read as GetCaptureDataModel, cast to ICapturedItemSaver. A handle with no target
	/// gives null.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static Capture.ICapturedItemSaver GetCapturedItemSaver(CapturedItemSaverRoot* root)
	{
		GCHandle handle = (GCHandle)(*(IntPtr*)root);
		return (Capture.ICapturedItemSaver)handle.Target;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static CapturedItemSaverRoot* AssignCapturedItemSaver(CapturedItemSaverRoot* root, Capture.ICapturedItemSaver value)
	{
		GCHandle handle = (GCHandle)(*(IntPtr*)root);
		handle.Target = value;
		return root;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void FreeCapturedItemSaverRoot(CapturedItemSaverRoot* root)
	{
		GCHandle handle = (GCHandle)(*(IntPtr*)root);
		handle.Free();
		*(IntPtr*)root = IntPtr.Zero;
	}

	/// <summary>
	/// Must run before AssignCapturedItemSaver or GetCapturedItemSaver, because both expect a live
	/// handle in the slot.
	/// </summary>
	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static CapturedItemSaverRoot* InitCapturedItemSaverRoot(CapturedItemSaverRoot* root)
	{
		*(IntPtr*)root = (IntPtr)GCHandle.Alloc(null);
		return root;
	}

	[SecuritySafeCritical]
	internal unsafe static Capture.IPickVideoStickerWindowCreator GetPickVideoStickerWindowCreator(PickVideoStickerWindowCreatorRoot* root)
	{
		GCHandle handle = (GCHandle)(*(IntPtr*)root);
		return (Capture.IPickVideoStickerWindowCreator)handle.Target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static PickVideoStickerWindowCreatorRoot* AssignPickVideoStickerWindowCreator(PickVideoStickerWindowCreatorRoot* root, Capture.IPickVideoStickerWindowCreator value)
	{
		GCHandle handle = (GCHandle)(*(IntPtr*)root);
		handle.Target = value;
		return root;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void FreePickVideoStickerWindowCreatorRoot(PickVideoStickerWindowCreatorRoot* root)
	{
		GCHandle handle = (GCHandle)(*(IntPtr*)root);
		handle.Free();
		*(IntPtr*)root = IntPtr.Zero;
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static PickVideoStickerWindowCreatorRoot* InitPickVideoStickerWindowCreatorRoot(PickVideoStickerWindowCreatorRoot* root)
	{
		*(IntPtr*)root = (IntPtr)GCHandle.Alloc(null);
		return root;
	}

	internal unsafe static void DestroyStickerRange(std.PickVideoStickerVector* vector, Capture.PickVideoStickerNative** _First, Capture.PickVideoStickerNative** _Last)
	{
	}

	/// <summary>
	/// Returns raw storage for _Count sticker pointers at 4 bytes each, without writing to it.
	/// </summary>
	internal unsafe static Capture.PickVideoStickerNative** AllocateStickerPointers(std.PickVideoStickerAllocator* allocator, uint _Count)
	{
		// 1073741823 is the largest count whose size in bytes, count times 4, still fits in a
		// uint. A larger count goes to ThrowLengthError before the multiplication can wrap.
		if (_Count > 1073741823u)
		{
			ThrowLengthError();
		}
		// For example, 1024 pointers need 4096 bytes and take the large-block path, while 1023
		// pointers need 4092 bytes and go through new.
		uint size = _Count * 4u;
		void* memory;
		// Requests of 4096 bytes or more go through AllocateLargeBlock, smaller ones through new.
		// A count of zero allocates nothing and returns null, so callers must accept a null result
		// for an empty range.
		if (size >= 4096u)
		{
			memory = AllocateLargeBlock(size);
		}
		else if (size != 0u)
		{
			memory = @new(size);
		}
		else
		{
			memory = null;
		}
		return (Capture.PickVideoStickerNative**)memory;
	}

	/// <summary>
	/// Same byte-count memmove as CopyIntRange, for pointer elements: 2 pointers copy 8 bytes and
	/// return _Dest + 2.
	/// </summary>
	internal unsafe static Capture.PickVideoStickerNative** CopyStickerPointers(Capture.PickVideoStickerNative** _First, Capture.PickVideoStickerNative** _Last, Capture.PickVideoStickerNative** _Dest)
	{
		sbyte* source = (sbyte*)_First;
		sbyte* sourceEnd = (sbyte*)_Last;
		sbyte* destination = (sbyte*)_Dest;
		uint size = (uint)(sourceEnd - source);
		memmove(destination, source, size);
		return (Capture.PickVideoStickerNative**)(destination + size);
	}

	/// <summary>
	/// A move of raw pointers is the same byte copy. The return is computed again from the element
	/// count, _Last - _First, and matches what CopyStickerPointers returns.
	/// </summary>
	internal unsafe static Capture.PickVideoStickerNative** MoveStickerPointers(Capture.PickVideoStickerNative** _First, Capture.PickVideoStickerNative** _Last, Capture.PickVideoStickerNative** _Dest, std.PickVideoStickerAllocator* _Al)
	{
		CopyStickerPointers(_First, _Last, _Dest);
		return _Dest + (_Last - _First);
	}

	internal unsafe static void ReleaseSingleLock(CSingleLock* singleLock)
	{
		Unlock(singleLock);
	}

	internal unsafe static void FreeMemory(void* p)
	{
		delete(p);
	}

	/// <summary>
	/// The Win32 critical section sits 8 bytes into the CCriticalSection and gets a spin count of
	/// 0. A zero return means success; on failure, the last error is turned into an HRESULT.
	/// </summary>
	internal unsafe static int InitCriticalSection(CCriticalSection* criticalSection)
	{
		if (InitializeCriticalSectionAndSpinCount((_RTL_CRITICAL_SECTION*)((byte*)criticalSection + 8), 0u) == 0)
		{
			uint error = GetLastError();
			uint hresult;
			if ((int)error <= 0)
			{
				hresult = error;
			}
			else
			{
				// A positive error code keeps its low 16 bits and gains the 0x80070000 bits: error
				// 5 gives 2147942405, which is returned as -2147024891. A code that is already
				// zero or negative as an int is returned unchanged.
				hresult = error & 65535u | 458752u | 2147483648u;
			}
			return (int)hresult;
		}
		return 0;
	}

	/// <summary>
	/// Reads the window handle kept 8 bytes into the native sticker. GetStickerWindowRect reads the
	/// same slot.
	/// </summary>
	internal unsafe static HWND__* GetStickerWindowHandle(Capture.PickVideoStickerNative* sticker)
	{
		return *(HWND__**)((byte*)sticker + 8);
	}

	internal unsafe static void AddStream(Capture.PickVideoStickerNative* sticker, Capture.CapturedItem stream)
	{
		// Session items for a sticker are stored behind a handle at offset 24. After an add, the
		// sticker's state is updated, but removals do not update it.
		GetSessionItems((SessionItemsRoot*)((byte*)sticker + 24)).Add(stream);
		UpdateStickerState(sticker);
	}

	internal unsafe static void RemoveStream(Capture.PickVideoStickerNative* sticker, Capture.CapturedItem stream)
	{
		GetSessionItems((SessionItemsRoot*)((byte*)sticker + 24)).Remove(stream);
	}

	/// <summary>
	/// Passes the threshold in seconds straight to the collection, which decides what counts as
	/// stalled.
	/// </summary>
	internal unsafe static void RemoveStalledStreams(Capture.PickVideoStickerNative* sticker, int stalledTimeSec)
	{
		GetSessionItems((SessionItemsRoot*)((byte*)sticker + 24)).RemoveAllStalledForLongerThan(stalledTimeSec);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasStream(Capture.PickVideoStickerNative* sticker, Capture.CapturedItem stream)
	{
		return GetSessionItems((SessionItemsRoot*)((byte*)sticker + 24)).Has(stream);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasStreams(Capture.PickVideoStickerNative* sticker)
	{
		// True when the session item collection holds at least one item.
		return !GetSessionItems((SessionItemsRoot*)((byte*)sticker + 24)).IsEmpty();
	}

	internal unsafe static void UpdateStickerState(Capture.PickVideoStickerNative* sticker)
	{
	}

	internal unsafe static void NotifyScreenCaptureAreaChanged(Capture.PickVideoStickerNative* sticker)
	{
		// The managed sticker root has its own slot, 32 bytes into the native sticker.
		GetPickVideoStickerManaged((PickVideoStickerManagedRoot*)((byte*)sticker + 32)).OnScreenCaptureAreaChanged();
	}

	/// <summary>
	/// CRect is passed as a tagRECT, the Win32 layout that GetWindowRect fills in screen
	/// coordinates. A zero return from GetWindowRect becomes false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool GetStickerWindowRect(Capture.PickVideoStickerNative* sticker, CRect* rect)
	{
		if (GetWindowRect(*(HWND__**)((byte*)sticker + 8), (tagRECT*)rect) == 0)
		{
			return false;
		}
		return true;
	}

	[SecuritySafeCritical]
	internal unsafe static Capture.PickVideoStickerManaged GetPickVideoStickerManaged(PickVideoStickerManagedRoot* root)
	{
		GCHandle handle = (GCHandle)(*(IntPtr*)root);
		return (Capture.PickVideoStickerManaged)handle.Target;
	}

	/// <summary>
	/// Reads the handle exactly as GetPickVideoStickerManaged does.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static Capture.PickVideoStickerManaged PickVideoStickerManagedValue(PickVideoStickerManagedRoot* root)
	{
		GCHandle handle = (GCHandle)(*(IntPtr*)root);
		return (Capture.PickVideoStickerManaged)handle.Target;
	}

	/// <summary>
	/// Retargets the handle created by InitPickVideoStickerManagedRoot.
	/// NotifyScreenCaptureAreaChanged reads such a root at offset 32 of the native sticker.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static PickVideoStickerManagedRoot* AssignPickVideoStickerManaged(PickVideoStickerManagedRoot* root, Capture.PickVideoStickerManaged value)
	{
		GCHandle handle = (GCHandle)(*(IntPtr*)root);
		handle.Target = value;
		return root;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void FreePickVideoStickerManagedRoot(PickVideoStickerManagedRoot* root)
	{
		GCHandle handle = (GCHandle)(*(IntPtr*)root);
		handle.Free();
		*(IntPtr*)root = IntPtr.Zero;
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static PickVideoStickerManagedRoot* InitPickVideoStickerManagedRoot(PickVideoStickerManagedRoot* root)
	{
		*(IntPtr*)root = (IntPtr)GCHandle.Alloc(null);
		return root;
	}

	/// <summary>
	/// AddStream, RemoveStream, HasStream, HasStreams and RemoveStalledStreams all reach the
	/// sticker's collection through this getter, using the root at offset 24.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static Capture.CaptureSessionItemCollection GetSessionItems(SessionItemsRoot* root)
	{
		GCHandle handle = (GCHandle)(*(IntPtr*)root);
		return (Capture.CaptureSessionItemCollection)handle.Target;
	}

	[SecuritySafeCritical]
	internal unsafe static Capture.CaptureSessionItemCollection SessionItemsValue(SessionItemsRoot* root)
	{
		GCHandle handle = (GCHandle)(*(IntPtr*)root);
		return (Capture.CaptureSessionItemCollection)handle.Target;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static SessionItemsRoot* AssignSessionItems(SessionItemsRoot* root, Capture.CaptureSessionItemCollection value)
	{
		GCHandle handle = (GCHandle)(*(IntPtr*)root);
		handle.Target = value;
		return root;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void FreeSessionItemsRoot(SessionItemsRoot* root)
	{
		GCHandle handle = (GCHandle)(*(IntPtr*)root);
		handle.Free();
		*(IntPtr*)root = IntPtr.Zero;
	}

	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static SessionItemsRoot* InitSessionItemsRoot(SessionItemsRoot* root)
	{
		*(IntPtr*)root = (IntPtr)GCHandle.Alloc(null);
		return root;
	}

	[SecuritySafeCritical]
	internal unsafe static Capture.IPickVideoStickerWindow GetPickVideoStickerWindow(PickVideoStickerWindowRoot* root)
	{
		GCHandle handle = (GCHandle)(*(IntPtr*)root);
		return (Capture.IPickVideoStickerWindow)handle.Target;
	}

	[SecuritySafeCritical]
	internal unsafe static Capture.IPickVideoStickerWindow PickVideoStickerWindowValue(PickVideoStickerWindowRoot* root)
	{
		GCHandle handle = (GCHandle)(*(IntPtr*)root);
		return (Capture.IPickVideoStickerWindow)handle.Target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static PickVideoStickerWindowRoot* AssignPickVideoStickerWindow(PickVideoStickerWindowRoot* root, Capture.IPickVideoStickerWindow value)
	{
		GCHandle handle = (GCHandle)(*(IntPtr*)root);
		handle.Target = value;
		return root;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void FreePickVideoStickerWindowRoot(PickVideoStickerWindowRoot* root)
	{
		GCHandle handle = (GCHandle)(*(IntPtr*)root);
		handle.Free();
		*(IntPtr*)root = IntPtr.Zero;
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static PickVideoStickerWindowRoot* InitPickVideoStickerWindowRoot(PickVideoStickerWindowRoot* root)
	{
		*(IntPtr*)root = (IntPtr)GCHandle.Alloc(null);
		return root;
	}

	[SecuritySafeCritical]
	internal unsafe static Capture.IPickVideoStickerWindowCreator PickVideoStickerWindowCreatorValue(PickVideoStickerWindowCreatorRoot* root)
	{
		GCHandle handle = (GCHandle)(*(IntPtr*)root);
		return (Capture.IPickVideoStickerWindowCreator)handle.Target;
	}

	/// <summary>
	/// The session's managed root is 4 bytes into the native session, and both detection callbacks
	/// forward through it.
	/// </summary>
	internal unsafe static void OnVideoDetectionStarted(Capture.RecordScreenVideoSessionNative* session)
	{
		GetRecordScreenVideoSession((RecordScreenVideoSessionRoot*)((byte*)session + 4)).VideoDetectionStarted();
	}

	internal unsafe static void OnVideoDetectionEnded(Capture.RecordScreenVideoSessionNative* session)
	{
		GetRecordScreenVideoSession((RecordScreenVideoSessionRoot*)((byte*)session + 4)).VideoDetectionEnded();
	}

	[SecuritySafeCritical]
	internal unsafe static Capture.CRecordScreenVideoSession GetRecordScreenVideoSession(RecordScreenVideoSessionRoot* root)
	{
		GCHandle handle = (GCHandle)(*(IntPtr*)root);
		return (Capture.CRecordScreenVideoSession)handle.Target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static RecordScreenVideoSessionRoot* AssignRecordScreenVideoSession(RecordScreenVideoSessionRoot* root, Capture.CRecordScreenVideoSession value)
	{
		GCHandle handle = (GCHandle)(*(IntPtr*)root);
		handle.Target = value;
		return root;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void FreeRecordScreenVideoSessionRoot(RecordScreenVideoSessionRoot* root)
	{
		GCHandle handle = (GCHandle)(*(IntPtr*)root);
		handle.Free();
		*(IntPtr*)root = IntPtr.Zero;
	}

	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static RecordScreenVideoSessionRoot* InitRecordScreenVideoSessionRoot(RecordScreenVideoSessionRoot* root)
	{
		*(IntPtr*)root = (IntPtr)GCHandle.Alloc(null);
		return root;
	}

	/// <summary>
	/// The managed sticker root is 8 bytes into the native record-screen sticker, unlike the
	/// 32-byte offset used by the pick-video sticker.
	/// </summary>
	internal unsafe static void NotifyRecordStickerAreaChanged(Capture.RecordScreenVideoStickerNative* sticker)
	{
		GetRecordScreenVideoSticker((RecordScreenVideoStickerRoot*)((byte*)sticker + 8)).OnScreenCaptureAreaChanged();
	}

	[SecuritySafeCritical]
	internal unsafe static Capture.RecordScreenVideoStickerManaged GetRecordScreenVideoSticker(RecordScreenVideoStickerRoot* root)
	{
		GCHandle handle = (GCHandle)(*(IntPtr*)root);
		return (Capture.RecordScreenVideoStickerManaged)handle.Target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static RecordScreenVideoStickerRoot* AssignRecordScreenVideoSticker(RecordScreenVideoStickerRoot* root, Capture.RecordScreenVideoStickerManaged value)
	{
		GCHandle handle = (GCHandle)(*(IntPtr*)root);
		handle.Target = value;
		return root;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void FreeRecordScreenVideoStickerRoot(RecordScreenVideoStickerRoot* root)
	{
		GCHandle handle = (GCHandle)(*(IntPtr*)root);
		handle.Free();
		*(IntPtr*)root = IntPtr.Zero;
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static RecordScreenVideoStickerRoot* InitRecordScreenVideoStickerRoot(RecordScreenVideoStickerRoot* root)
	{
		*(IntPtr*)root = (IntPtr)GCHandle.Alloc(null);
		return root;
	}

	/// <summary>
	/// The class name must be one or more word characters, so a name such as Win32_BIOS passes,
	/// while an empty string, spaces or quotes return N/A before any query is built. propertyName
	/// is used only as the property indexer.
	/// </summary>
	internal static string GetWmiProperty(string wmiObject, string propertyName)
	{
		if (wmiObject == null || !Regex.IsMatch(wmiObject, "^\\w+$"))
		{
			return "N/A";
		}
		ManagementObjectSearcher searcher = null;
		ManagementObjectCollection results = null;
		ManagementObjectCollection.ManagementObjectEnumerator enumerator = null;
		try
		{
			searcher = new ManagementObjectSearcher(string.Concat("SELECT * FROM ", wmiObject));
			results = searcher.Get();
			enumerator = results.GetEnumerator();
			try
			{
				// Only the first instance returned is read. No instances, or an exception passed
				// to HandleException, results in "N/A". A null property value throws inside the try and also
				// ends up as "N/A".
				if (enumerator.MoveNext())
				{
					ManagementObject managementObject = (ManagementObject)enumerator.Current;
					return managementObject[propertyName].ToString();
				}
			}
			finally
			{
				if (enumerator != null)
				{
					enumerator.Dispose();
				}
			}
		}
		catch (Exception ex)
		{
			// HandleException receives any failure from the query, the enumeration or the property
			// read, and the method then falls through to N/A.
			HandleException(ex);
		}
		finally
		{
			// Disposal runs innermost first: the enumerator in the inner finally, then the
			// collection, then the searcher, each only if it was created.
			if (results != null)
			{
				results.Dispose();
			}
			if (searcher != null)
			{
				searcher.Dispose();
			}
		}
		return "N/A";
	}

	/// <summary>
	/// The object holds an int flag at offset 0 and the instance handle at offset 4. The flag
	/// records whether the module is a DLL, and InternalDllMain is called with 1 only in that case,
	/// so ExitPostDllMain can use the same flag to decide on its call with 0.
	/// </summary>
	internal unsafe static PostDllMain* InitPostDllMain(PostDllMain* self)
	{
		*(int*)self = 0;
		*(int*)self = AfxIsModuleDll();
		HINSTANCE__* instance = AfxGetInstanceHandleHelper();
		*(HINSTANCE__**)((byte*)self + 4) = instance;
		if (*(int*)self != 0)
		{
			InternalDllMain(instance, 1u, null);
		}
		return self;
	}

	/// <summary>
	/// Uses the handle stored by InitPostDllMain, so Init must have run on the same object first.
	/// </summary>
	internal unsafe static void ExitPostDllMain(PostDllMain* self)
	{
		if (*(int*)self != 0)
		{
			InternalDllMain(*(HINSTANCE__**)((byte*)self + 4), 0u, null);
		}
	}

	/// <summary>
	/// Calls RawDllMain with 1 and returns self without writing to it.
	/// </summary>
	internal unsafe static PostRawDllMain* InitPostRawDllMain(PostRawDllMain* self)
	{
		RawDllMain(null, 1u, null);
		return self;
	}

	/// <summary>
	/// Registers DetachRawDllMain right after the call with 1, so this attach is paired with a call
	/// with 0 at module exit.
	/// </summary>
	internal unsafe static void AttachRawDllMain()
	{
		RawDllMain(null, 1u, null);
		_atexit_m(&DetachRawDllMain);
	}

	internal unsafe static void DetachRawDllMain()
	{
		RawDllMain(null, 0u, null);
	}

	/// <summary>
	/// Queues FreeLockObjectAtExit through _atexit_m.
	/// </summary>
	internal unsafe static void RegisterModuleExitHandler()
	{
		_atexit_m(&FreeLockObjectAtExit);
	}

	internal unsafe static void RegisterFacet(std._Facet_base* _This)
	{
		// Each node is a link to the old head followed by the facet (8 bytes with 4-byte pointers).
		// Setting the head last means the list changes only after the node is fully built.
		std._Fac_node* node = (std._Fac_node*)@new(8u);
		bool constructed = false;
		std._Fac_node* head;
		// If storing into the node throws, constructed stays false, the finally deletes the 8-byte
		// node, and the exception skips the head update, leaving FacetListHead as it was.
		try
		{
			if (node != null)
			{
				*(std._Fac_node**)node = FacetListHead;
				*(std._Facet_base**)((byte*)node + sizeof(void*)) = _This;
				head = node;
			}
			else
			{
				head = null;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(node, 8u);
			}
		}
		FacetListHead = head;
	}

	/// <summary>
	/// Works as an exception filter. A record whose first field is not the single code it checks
	/// returns 0 at once. For a matching record, the record and the context pointer, the second
	/// field of _EXCEPTION_POINTERS, are stored as the current exception before terminate is
	/// called.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	[SecurityPermission(SecurityAction.Assert, UnmanagedCode = true)]
	internal unsafe static int CppExceptionFilter(_EXCEPTION_POINTERS* pExPtrs)
	{
		EHExceptionRecord* record = *(EHExceptionRecord**)pExPtrs;
		if (*(uint*)record != 3765269347u)
		{
			return 0;
		}
		*(EHExceptionRecord**)__current_exception() = record;
		*(void**)__current_exception_context() = *(void**)((byte*)pExPtrs + 4);
		terminate();
		return 0;
	}

	/// <summary>
	/// Rebuilds a GCHandle from the stored raw pointer and returns it boxed, or null when no handle
	/// is stored. The ValueType return type is what allows the null.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static ValueType GetLockHandle()
	{
		if (LockObjectHandle != null)
		{
			IntPtr intPtr = new IntPtr(LockObjectHandle);
			return GCHandle.FromIntPtr(intPtr);
		}
		return null;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void SetLockObject(object value)
	{
		// The stored handle is cleared before the new lock object is set through StoreLockObject.
		LockObjectHandle = null;
		StoreLockObject(value);
	}

	/// <summary>
	/// True when GetLockObject returns an object. AddLockReference uses this to decide whether to
	/// create the lock.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsLockInitialized()
	{
		int result;
		if (GetLockObject() == null)
		{
			result = 0;
		}
		else
		{
			result = 1;
		}
		return (byte)result != 0;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void AddLockReference()
	{
		// The first reference creates the lock object and resets the count. The last release, when
		// the count reaches zero, calls FreeLockObject. Calls to add and release have to be balanced.
		if (!IsLockInitialized())
		{
			SetLockObject(new object());
			LockReferenceCount = 0;
		}
		LockReferenceCount = LockReferenceCount + 1;
	}

	/// <summary>
	/// Example: after two AddLockReference calls the count is 2. The first release leaves 1; the
	/// second reaches 0 and calls FreeLockObject, so the next add creates a new lock object.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void ReleaseLockReference()
	{
		LockReferenceCount = LockReferenceCount - 1;
		if (LockReferenceCount == 0)
		{
			FreeLockObject();
		}
	}

	/// <summary>
	/// Enters the monitor of the shared lock object. If GetLockObject returns null, Monitor.Enter
	/// throws ArgumentNullException, so AddLockReference has to run first.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void EnterLock()
	{
		Monitor.Enter(GetLockObject());
	}
}
