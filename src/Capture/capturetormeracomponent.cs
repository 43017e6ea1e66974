using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using BelsaTra.Utils;
using ManagedInterfaces;


namespace Capture
{
    public class CaptureTormeraComponent : ITormeraComponent, TormeraUpdaterListener
    {
        private CaptureDataModel dataModel;
        private unsafe CaptureTormeraComponentNative* m_pComponentNative;

        /// <summary>
        /// The host loads the component and hands it its kernel: the data model is created and
        /// joined to the host, the native component holds its root, the native config is set up,
        /// and the operations that may take long start as a task.
        /// </summary>
        public override unsafe void Init(ITormeraKernel kernel)
        {
            UIDispatcher.Dispatcher = Dispatcher.CurrentDispatcher;
            dataModel = new CaptureDataModel();
            m_pComponentNative = Module1.NewCaptureTormeraComponentNative();
            Module1.AssignCaptureDataModel(Module1.InitCaptureDataModelRoot((CaptureDataModelRoot*)((byte*)m_pComponentNative + 4)), dataModel);
            InitConfig(Module1.GetRSConfig());
            dataModel.Connect(kernel);
            Task.Factory.StartNew(new CaptureStartOperationsAsyncTask(dataModel).Run);
        }

        /// <summary>
        /// KeepAlive keeps this object reachable until the native call on the pointer returns.
        /// </summary>
        public override unsafe void setAudioCore(System.IntPtr audioCore)
        {
            Module1.SetAudioCore((IAudioCore*)audioCore.ToPointer());

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Only the version is passed on; the component name is ignored.
        /// </summary>
        public virtual void OnUpdateDownloaded(string componentName, string componentVersion)
        {
            dataModel.OnCbUpdateDownloaded(componentVersion);
        }

        public ICaptureDataModel getDataModel()
        {
            return dataModel;
        }

        /// <summary>
        /// The configuration steps run in a fixed order on the same native config, and some helpers
        /// are called twice.
        /// </summary>
        private unsafe void InitConfig(RSConfig* pConfig)
        {
            Module1.bbz(pConfig);
            Module1.bby(pConfig, false);
            Module1.bbx(pConfig);
            Module1.bbw(pConfig);
            Module1.bbv(pConfig);
            Module1.bbx(pConfig);
            Module1.bbu(pConfig);
            Module1.bbt(pConfig);
            // Sets a process-wide static flag, so it affects every VideoSession.
            global::Capture.VideoSession.SimulateVideoFailureOnPerformanceButton = Module1.GetSimulateVideoFailureOnPerformanceButton(Module1.GetRSConfig());

            GC.KeepAlive(this);
        }
    }
}
