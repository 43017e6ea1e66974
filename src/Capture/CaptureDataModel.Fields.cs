/*
 * Holds the shared state of the capture data model. This includes the native pointers and the
 * managed core interface, the kernel, the list of captured items, the state of each capture
 * feature, and the audio and video sub-models that events are routed to.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

using ManagedInterfaces;
using CaptureCore;
using TormeraItems;

using BelsaTra.Utils;


namespace Capture
{
    internal partial class CaptureDataModel : BindableObject, ICaptureDataModel
    {
        protected IntPtr m_pCaptureCore;
        protected ICaptureCoreManaged captureCoreManaged;
        protected IntPtr m_pTormeraManager;

        protected ITormeraKernel _tormeraKernel;

        protected List<CapturedItem> allCapturedItems;

        protected bool continuosSoundcardRecordingStarted;

        protected FeatureState recordInternetAudioFeatureState;
        protected FeatureState recordInternetVideoFeatureState;
        protected FeatureState screenCaptureFeatureState;
        protected FeatureState recordSoundcardFeatureState;

        /// <summary>
        /// Set to true while UpdateStatus runs. While it is true, UpdateStatusAsync posts no new
        /// update, so notifications raised during an update are dropped rather than queued.
        /// </summary>
        protected bool isOnProcessinChangedEventExecuting;

        protected IFeaturesValidator _featuresValidator;

        protected CaptureAudioDataModel _audioDataModel;
        protected CaptureVideoDataModel _videoDataModel;
        protected DomainRecognizerManaged _domainRecognizer;

        protected CaptureHelperManaged captureHelper;
    }
}
