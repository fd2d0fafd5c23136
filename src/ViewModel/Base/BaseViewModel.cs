/*
 * Base classes for view models: one adds a shared logger over the MVVM Light ViewModelBase, the
 * other holds the current project and project service and offers empty Refresh and RefreshVisual
 * hooks for subclasses to override.
 */
using System;
using GalaSoft.MvvmLight;
using MCD200Report.ViewModel.Events;
using NLog;

namespace MCD200Report.ViewModel.Base
{
    public abstract class BaseViewModel : ViewModelBase
    {
        protected static Logger Logger = LogManager.GetCurrentClassLogger();

        protected BaseViewModel()
        {
        }
    }

    public abstract class BaseFrameViewModel : BaseViewModel, IRefreshView
    {
        /// <summary>
        /// Static, so every frame view model shares one project; each constructor call or Project
        /// set replaces it for all instances.
        /// </summary>
        protected static Model.Project _project;

        protected static Service.IProjectService _service;

        public Model.Project Project
        {
            get { return _project; }

            set { _project = value; }
        }

        protected BaseFrameViewModel(Model.Project project, Service.IProjectService service)
        {
            // Service is checked before project, so when both are null the exception names
            // service.
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }

            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            _service = service;
            _project = project;
        }

        /// <summary>
        ///     Refreshes data on a view.
        /// </summary>
        public virtual void Refresh()
        {
        }

        /// <summary>
        ///     Refreshes visual presentation of the view.
        /// </summary>
        public virtual void RefreshVisual()
        {
        }
    }
}
