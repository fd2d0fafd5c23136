/*
 * Edits the report-document settings: each bindable property reads or writes a field of the shared
 * ReportSetting and then calls OnSettingsChanged, which raises SettingsChanged so a subscriber can
 * save them. The analytics toggles also push their value down to every channel whose analytics
 * marks extremum or limit as visible. AnalyticsList and HeaderList build new item view models on
 * each read, so the view is updated by raising PropertyChanged for those list names rather than
 * through observable collections. Changed messages from the analytics report, arriving through the
 * default Messenger, also trigger OnSettingsChanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using MCD200Report.Common;
using MCD200Report.Model;
using MCD200Report.Resources;
using MCD200Report.ViewModel.Base;
using MCD200Report.ViewModel.Notification;

namespace MCD200Report.ViewModel.Dialogs
{
    #region Документ отчета

    //Часть Интерфейса Настройки при формировании документа отчета относящаяся к разделам окна
    public sealed class ReportSettingsAreaViewModel : ViewModelBase, IRefreshView
    {
        /// <summary>
        /// Shared settings object, mutated in place by every setter and passed as sender of
        /// SettingsChanged.
        /// </summary>
        private readonly ReportSetting _settings;
        //Список каналов
        private readonly List<ChannelSetting> _channels;
        
        //Событие на сохранение настроек
        public event EventHandler<EventArgs> SettingsChanged = (sender, e) => { };

        public ReportSettingsAreaViewModel(ReportSetting settings, IEnumerable<ChannelSetting> channels)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }
            if (channels == null)
            {
                throw new ArgumentNullException("channels");
            }
            _settings = settings;
            // Reuses the caller's instance when it is already a List, so later changes to that
            // list are seen here; any other sequence is copied once.
            _channels = channels as List<ChannelSetting>
                       ?? channels.ToList();

            // Registered on Messenger.Default for this instance; only a Changed action from the
            // AnalyticsReport sender turns into a save signal, and other messages are ignored.
            Messenger.Default.Register<MessageVm>(this, message =>
                {
                    if (message.Sender == TypeSender.AnalyticsReport &&
                        message.Action == TypeAction.Changed)
                    {
                        OnSettingsChanged();
                    }
                });
        }

        //Сигнал на сохранение настроек
        public void OnSettingsChanged()
        {
            // The event starts with an empty handler, so this call never hits a null delegate; the
            // sender is the settings object, not this view model.
            SettingsChanged(_settings, EventArgs.Empty);
            Trace.WriteLine("OnSettingsChanged");
        }

        #region Область данных (Заголовок)

        private ICommand _addHeaderCommand;

        public ICommand AddHeaderCommand
        {
            get
            {
                return _addHeaderCommand
                    ?? (_addHeaderCommand = new RelayCommand(AddHeader, CanAddHeader));
            }
        }

        private bool CanAddHeader()
        {
            // With the header count equal to the maximum the command is disabled, so AddHeader
            // cannot push the list past AppConstants.Reporting.MaxHeaderCount.
            return _settings.Header.Count < AppConstants.Reporting.MaxHeaderCount;
        }

        private void AddHeader()
        {
            // The field name and the value name are generated separately, so one header gets two
            // different names.
            _settings.Header.Add(new ReportHeaderItem
            {
                GeneratedFieldName = GenerateName(),
                GeneratedValueName = GenerateName()
            });
            // HeaderList is rebuilt on each get, so announcing its name is what makes the view
            // show the new item.
            RaisePropertyChanged("HeaderList");
            OnSettingsChanged();
        }

        //Генерирует имя для динамического заголовка
        private string GenerateName()
        {
            // Gives "Gen" followed by the first four hex characters of a new GUID, a
            // seven-character name such as Gen plus four hex digits.
            return String.Format("Gen{0}", Guid.NewGuid().ToString().Substring(0, 4));
        }

        #endregion

        #region Название отчета
        
        //Название документа отчета
        public string ReportName
        {
            get
            {
                return _settings.Name;
            }
            set
            {
                // Like the other simple setters, it assigns and then signals a save but raises no
                // PropertyChanged for itself.
                _settings.Name = value;
                OnSettingsChanged();
            }
        }

        #endregion

        #region Секция: Название
        //(Да/Нет) Включить секцию названия 
        public bool ReportNameEnabled
        {
            get
            {
                return _settings.NameEnabled;
            }
            set
            {
                _settings.NameEnabled = value;
                OnSettingsChanged();
            }
        }
        #endregion

        #region Секция: График

        //(Да/Нет) Добавить график
        public bool ChartEnabled
        {
            get
            {
                return _settings.ChartEnabled;
            }
            set
            {
                _settings.ChartEnabled = value;
                OnSettingsChanged();
            }
        }

        //Название графика
        public string ChartName
        {
            get
            {
                return _settings.ChartName;
            }
            set
            {
                _settings.ChartName = value;
                OnSettingsChanged();
            }
        }
        #endregion

        #region Секция: Таблица

        //Название таблицы в отчете
        public string GridName
        {
            get
            {
                return _settings.GridName;
            }
            set
            {
                _settings.GridName = value;
                OnSettingsChanged();
            }
        }

        //(Строковое значение) кол-во строк в таблице на одной странице
        public string GridCountPage
        {
            // Kept as text exactly as entered; no number parsing happens here.
            get
            {
                return _settings.GridCountPage;
            }
            set
            {
                _settings.GridCountPage = value;
                OnSettingsChanged();
            }
        }
        
        //(Да/Нет) Добавить таблицу
        public bool GridEnabled
        {
            get
            {
                return _settings.GridEnabled;
            }
            set
            {
                _settings.GridEnabled = value;
                OnSettingsChanged();
            }
        }

        #endregion

        #region Секция: Аналитика

        //(Да/Нет) Включить секцию аналитики
        public bool AnalyticsEnabled
        {
            get
            {
                return _settings.AnalyticsEnabled;
            }
            set
            {
                // The section switch forces both sub-switches to the same value, so turning it off
                // also clears the limit and extremum flags.
                _settings.AnalyticsEnabled = value;
                _settings.AnalyticsLimitEnabled = value;
                _settings.AnalyticsExtremumEnabled = value;

                //Применяем ко всем каналам
                foreach (var ch in _channels)
                {
                    // Only channels where the kind is visible are changed; hidden kinds keep
                    // whatever flag they already had.
                    if (ch.Analytics.VisibleExtremum)
                    {
                        ch.Analytics.EnabledReportExtremum = value;
                    }
                    if (ch.Analytics.VisibleLimit)
                    {
                        ch.Analytics.EnabledReportLimit = value;    
                    }
                }
                // Only AnalyticsList is announced here, not AnalyticsLimitEnabled or
                // AnalyticsExtremumEnabled, even though those values changed.
                RaisePropertyChanged("AnalyticsList");
                OnSettingsChanged();
            }
        }

        //(Да/Нет) Выводить данные выхода за уставки
        public bool AnalyticsLimitEnabled
        {
            get
            {
                return _settings.AnalyticsLimitEnabled;
            }
            set
            {
                _settings.AnalyticsLimitEnabled = value;
                // Uses the same visibility filter as the limit branch of AnalyticsList, so exactly
                // the channels shown under that root are updated.
                var channels = _channels.Where(ch => ch.Analytics.VisibleLimit);
                //Применяем ко всем каналам
                foreach (var ch in channels)
                {
                    ch.Analytics.EnabledReportLimit = value;    
                }
                // Rebuilds the tree so its items reflect the per-channel flags just written.
                RefreshAnalyticsList();
                OnSettingsChanged();
            }
        }

        public bool AnalyticsExtremumEnabled
        {
            get
            {
                return _settings.AnalyticsExtremumEnabled;
            }
            set
            {
                _settings.AnalyticsExtremumEnabled = value;
                var channels = _channels.Where(ch => ch.Analytics.VisibleExtremum);
                //Применяем ко всем каналам
                foreach (var ch in channels)
                {
                    ch.Analytics.EnabledReportExtremum = value;
                }
                RefreshAnalyticsList();
                OnSettingsChanged();
            }
        }
        #endregion

        #region Секция Область данных (Таблица)

        //(Да/Нет) Включить секцию Область данных
        public bool HeaderEnabled
        {
            get
            {
                return _settings.HeaderEnabled;
            }
            set
            {
                _settings.HeaderEnabled = value;
                OnSettingsChanged();
            }
        }

        //Список пользовательского заголовка
        public List<ReportHeaderItemViewModel> HeaderList
        {
            get
            {
                // Passes this to each item so the item can reach back to this view model, for
                // example through RemoveFromHeaderList.
                return _settings.Header.Select(h => new ReportHeaderItemViewModel(h, this)).ToList();
            }
        }

        public void RemoveFromHeaderList(ReportHeaderItem header)
        {
            // The list is re-announced and a save is signalled even if nothing was removed.
            _settings.Header.Remove(header);
            RaisePropertyChanged("HeaderList");
            OnSettingsChanged();
        }
        


        /// <summary>
        /// Re-announces both rebuilt lists without signalling a save.
        /// </summary>
        public void Refresh()
        {
            RaisePropertyChanged("HeaderList");
            RaisePropertyChanged("AnalyticsList");
        }

        public void RefreshAnalyticsList()
        {
            RaisePropertyChanged("AnalyticsList");
        }

        //Список для выбора вывода и удаления данных аналитики
        public List<ReportAnalyticsTreeItemViewModel> AnalyticsList
        {
            get
            {
                // Leaf nodes carry their channel, no children and an empty caption; for channels A
                // (extremum visible) and B (both visible), the extremum root gets A and B and the
                // limit root gets only B.
                var extremumList = _channels
                    .Where(x => x.Analytics.VisibleExtremum)
                    .Select(ch => new ReportAnalyticsTreeItemViewModel(ch, this, null, TypeAnalytics.Extremum, "")).ToList();
                var limitList = _channels
                    .Where(x => x.Analytics.VisibleLimit)
                    .Select(ch => new ReportAnalyticsTreeItemViewModel(ch, this, null, TypeAnalytics.Limit, "")).ToList();
                // The two roots have no channel and take their caption from resources, so the tree
                // always has exactly these two top-level entries, even when one has no children.
                return new List<ReportAnalyticsTreeItemViewModel>
                    {
                        new ReportAnalyticsTreeItemViewModel(null, this, extremumList,
                                                             TypeAnalytics.Extremum,
                                                             Resource.AddExtremumToReport),
                        new ReportAnalyticsTreeItemViewModel(null, this, limitList,
                                                             TypeAnalytics.Limit,
                                                             Resource.AddOutOfRangeToReport)
                    };
            }
        }
        #endregion
    }
    #endregion
}
