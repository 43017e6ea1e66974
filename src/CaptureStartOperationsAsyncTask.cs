/*
 * Wraps the data model's StartOperationsAsync in a parameterless Run method that can be passed as
 * a task delegate.
 */
using CaptureCore;
using System.Windows;
using Capture;

class CaptureStartOperationsAsyncTask
{        
    private CaptureDataModel _dataModel;

    public CaptureStartOperationsAsyncTask(CaptureDataModel dataModel)
    {
        _dataModel = dataModel;            
    }

    public void Run()
    {
        _dataModel.StartOperationsAsync();
    }
}
