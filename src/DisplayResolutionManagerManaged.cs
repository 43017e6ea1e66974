/*
 * Wraps a MetaWebEx display resolution manager supplied through Init. It converts the per-display
 * resolution lists to Capture types through Module1 and forwards resolution changes. Calls made
 * before Init, or after Init with null, return false. Both branches of Dispose(bool) end in the
 * same empty release step.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Capture;

public class DisplayResolutionManagerManaged : IDisplayResolutionManager, IDisposable
{
	private MetaWebEx.IDisplayResolutionManager _displayResolutionManager;

    void managedCleanup()
    {
        releaseMemLeakMemory();
    }

    void releaseMemLeakMemory()
    {

    }

    public DisplayResolutionManagerManaged() 
        : base() 
    {
       _displayResolutionManager = null;
    }

    //------------------------------
    public void Init(MetaWebEx.IDisplayResolutionManager displayResolutionManager)
    {
        _displayResolutionManager = displayResolutionManager;
    }

    //------------------------------
    virtual public bool GetDisplayResolutions(ref List<DisplayResolutions> resolutionsPerDisplay)
    {
        // Without a manager, this returns false and leaves the caller's list untouched; only a
        // call that reaches the manager assigns the ref argument.
        if (null == _displayResolutionManager)
            return false;
        
        List<MetaWebEx.DisplayResolutions> mweResolutionsPerDisplay = null;

        if(_displayResolutionManager.GetDisplayResolutions(out mweResolutionsPerDisplay))
        {
            // On success, a new list replaces whatever the caller passed in, with one converted
            // entry per display in the order the manager returned them; on failure, the ref
            // argument is set to null.
            resolutionsPerDisplay = new List<DisplayResolutions>();

            foreach(var mweDisplayResolutions in mweResolutionsPerDisplay)
            {
                resolutionsPerDisplay.Add(Module1.DisplayResolutions_MWE2Capture(mweDisplayResolutions));
            }

            // Keeps this object reachable until the conversion loop is done.
            GC.KeepAlive(this);
            return true;
        }
        else
        {
            resolutionsPerDisplay = null;
            GC.KeepAlive(this);
            return false;

        }
    }
    
    //------------------------------
    virtual public bool SetResolutionForDisplay(string display, int resolutionId)
    {
        if (null == _displayResolutionManager)
            return false;

        // The display name and resolution id are passed through unchanged, and the manager's
        // result is returned as is.
        return _displayResolutionManager.SetResolutionForDisplay(display, resolutionId);
    }

    //------------------------------

    /// <summary>
    ///  Releases the resources used by this object.
    /// </summary>
    /// <param name="disposing"></param>
    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose(
        [MarshalAs(UnmanagedType.I1)] bool disposing)
    {
        if (disposing)
        {
            // Call managed (C#) cleanup here

            managedCleanup();
        }
        else
        {        
            // Fallback: if Non-deterministic destruction, just attempt to prevent 
            // memory leak, without calling any managed methods

            releaseMemLeakMemory();
        }
    }

    public void Dispose()   
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
