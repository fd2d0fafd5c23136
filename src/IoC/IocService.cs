/*
 * Lazily creates one process-wide holder of a Ninject kernel loaded with the module's bindings. It
 * uses double-checked locking so that concurrent first calls build only one instance.
 */
using Ninject;

namespace MCD200Report.IoC
{
    public sealed class IocService
    {
        private static readonly object SyncObj = new object();

        private static IocService _instance;


        private IocService()
        {
            Kernel = new StandardKernel(new IocModule());
        }

        public IKernel Kernel { get; private set; }

        public static IocService Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (SyncObj)
                    {
                        // The second null check stops a thread that waited on the lock from
                        // building another kernel after the first thread has set the instance.
                        if (_instance == null)
                        {
                            _instance = new IocService();
                        }
                    }
                }

                return _instance;
            }
        }


        private static readonly object WorkerSyncObj = new object();
    }
}
