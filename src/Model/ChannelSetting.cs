using System;
using System.Collections.Generic;
using MCD200Report.Resources;
using MCD200Report.ViewModel.Utils;
using MCD200Report.ViewModel.Validation;

namespace MCD200Report.Model
{
    /// <summary>
    /// Получение данных для списка графиков
    /// </summary>
    public class ChannelSetting : ICloneable
    {
        /// <summary>
        /// Subchannels are built lazily and cached. Equality and hash code use FullName only, so
        /// Guid and display state do not affect them.
        /// </summary>
        private List<ChannelSetting> _subchannels;
        private int? _maskValue;
        private Extremum _extremum = new Extremum();
        private OutOfRangeChannelSetting _outOfRange = new OutOfRangeChannelSetting();
        /// <summary>
        /// Guid.Empty means "not assigned yet"; the getter replaces it on first read.
        /// </summary>
        private Guid _guid = Guid.Empty;

        /// <summary>
        /// Конструктор, инициализирует данные
        /// </summary>
        public ChannelSetting()
        {
            Series = new ChannelSeries
            {
                Color = System.Windows.Media.Color.FromRgb(204, 8, 12),
                LineWidth = 1
            };

            Analytics = new ChannelAnalytics
            {
                LowLevelLimit = 0,
                HightLevelLimit = 100
            };
        }

        /// <summary>
        /// Имя канала
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Номер канала
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// GUID
        /// </summary>
        public Guid Guid
        {
            get
            {
                // Assigning Guid.Empty does not stick: the next read creates a new Guid.
                if(_guid == Guid.Empty)
                {
                    _guid = Guid.NewGuid();
                }
                return _guid;
            }
            set { _guid = value; }
        }

        /// <summary>
        /// Полное имя канала
        /// </summary>
        public string FullName { get { return string.Format("{0} ({1} {2})", Name, Resource.Channel.ToLower(), Number); } }

        /// <summary>
        /// Параметры вывода графика данного канала
        /// </summary>
        public ChannelSeries Series { get; set; }

        /// <summary>
        /// Параметры аналитики
        /// </summary>
        public ChannelAnalytics Analytics { get; set; }

        /// <summary>
        /// Значение маски канала.
        /// является признаком того что канал содержит множество под каналов
        /// </summary>
        public int? MaskValue
        {
            get
            {
                return _maskValue;
            }
            set
            {
                // A changed mask discards the cached subchannel list so it is rebuilt on the next
                // read. Assigning the same value keeps the list.
                if (_maskValue != value)
                {
                    _maskValue = value;
                    _subchannels = null;
                }
            }
        }

        /// <summary>
        /// Тип значений которые содержатся в этом канале
        /// </summary>
        public TypeChannelValue TypeValue { get; set; }

        /// <summary>
        /// Признак того, что канал выбран для отображения
        /// </summary>
        public bool Chosen { get; set; }

        /// <summary>
        /// Признак видимости канал на графике
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Признак того что канал содержит множество под каналов
        /// </summary>
        public bool HasSubchannels
        {
            get
            {
                // Any non-null mask, including zero, counts as having subchannels.
                return _maskValue.HasValue;
            }
        }

        /// <summary>
        /// Список подканал
        /// </summary>
        public List<ChannelSetting> SubChannels
        {
            get
            {
                if(_subchannels == null)
                {
                    // The list always starts with the channel itself. With no mask it has one
                    // entry; with a mask it has 17, this channel plus 16.
                    _subchannels = new List<ChannelSetting> {this};

                    if(HasSubchannels)
                    {
                        for(int i = 0; i < 16; i++)
                        {
                            // Numbers are the parent number and the index, e.g. "5" gives "5.0" to
                            // "5.15". Each subchannel gets its own copy of Series but shares
                            // Analytics with the parent, so a limit change applies to all of them.
                            _subchannels.Add(new ChannelSetting
                                {
                                    Chosen = false,
                                    Name = this.Name,
                                    Number = string.Format("{0}.{1}", this.Number, i),
                                    Visible = false,
                                    Series = (ChannelSeries) Series.Clone(),
                                    TypeValue = this.TypeValue,
                                    MaskValue = null,
                                    Analytics = Analytics
                                });
                        }
                    }

                    
                }
                return _subchannels;
            }
            set
            {
                // An assigned list is returned unchanged, even if it does not start with this
                // channel, until MaskValue changes.
                _subchannels = value;
            }
        }

        /// <summary>
        /// Экстремум
        /// </summary>
        public Extremum Extremum
        {
            get
            {
                return _extremum;
            }
            set
            {
                _extremum = value;
            }
        }

        /// <summary>
        /// Список сообщний
        /// </summary>
        public OutOfRangeChannelSetting OutOfRange
        {
            get
            {
                return _outOfRange;
            }
            set
            {
                _outOfRange = value;
            }
        }

        /// <summary>
        /// Реализует проверку на равенство
        /// </summary>
        /// <param name="obj">Сравниваемый объект</param>
        /// <returns>true если объекты равны; false в противоположном случае</returns>
        public override bool Equals(object obj)
        {
            ChannelSetting ch = obj as ChannelSetting;
            if(ch == null)
                return false;

            // Both names are formatted with the same localized word, so the result matches
            // GetHashCode.
            return FullName.Equals(ch.FullName);
        }

        /// <summary>
        /// Возвращает Hash код объекта
        /// </summary>
        /// <returns>Хеш код объекта</returns>
        public override int GetHashCode()
        {
            return FullName.GetHashCode();
        }

        #region ICloneable

        /// <summary>
        /// Reading Guid here creates one on the source if needed, so the source and the clone share
        /// it. Series is copied and Analytics is shared. Extremum and OutOfRange start fresh in the
        /// clone, and its subchannels are rebuilt on demand.
        /// </summary>
        public object Clone()
        {
            return new ChannelSetting
                       {
                           Chosen = Chosen,
                           Name = Name,
                           Number = Number,
                           Visible = Visible,
                           Series = (ChannelSeries) Series.Clone(),
                           TypeValue = TypeValue,
                           MaskValue = MaskValue,
                           Analytics = Analytics,
                           Guid = Guid
                       };
        }

        #endregion
    }
}
