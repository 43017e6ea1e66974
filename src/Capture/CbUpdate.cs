/*
 * Holds an update version string and applies an update by asking the kernel to restart Tormera.
 * Disposal follows the standard pattern, with an empty managed cleanup.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using ManagedInterfaces;
    
namespace Capture
{
    public class CbUpdate : ICbUpdate, IDisposable
    {        
        readonly ITormeraKernel _tormeraKernel;
        string _version;

        public CbUpdate(ITormeraKernel tormeraKernel, string version)
        {
            _tormeraKernel = tormeraKernel;
            _version = version;
        }

        void managedCleanup()
        {

        }

        void disposeManaged()
        {
            Dispose();
        }

		public virtual string Version { 
			get { return _version;} 
			set { _version = value; } 
		}
		
		public virtual void Apply() {
			// A null kernel makes Apply a silent no-op rather than an error.
			if(_tormeraKernel != null)
				_tormeraKernel.restartTormera();
		}

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.I1)] bool disposing)
        {
            if (disposing)
            {
                managedCleanup();
            }
            else
            {
                disposeManaged();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    };
}
