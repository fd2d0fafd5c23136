using System.Collections.Generic;
using System.Data;
using MCD200Report.Model;

namespace MCD200Report.Service
{
    /// <summary>
    /// Интерфейс сервиса данных
    /// </summary>
    public interface IDataService
    {
        /// <summary>
        /// Корректирует значения сигналов достоверности
        /// </summary>
        /// <param name="project">Проект</param>
        void SetAutoCorrectError(Project project);

        /// <summary>
        /// Корректирует значения сигналов достоверности
        /// </summary>
        /// <param name="project">Проект</param>
        void ResetAutoCorrectError(Project project);

        /// <summary>
        /// Возвращает список каналов чьи экстремумы превышают уставку для отчета
        /// в котором сравнивают превышения экстремумов аналоговых сигналов за установленное время,
        /// поочередно отображая на панели трендов хотя бы два экстремума
        /// </summary>
        /// <param name="project">Проект</param>
        /// <returns>Список каналов</returns>
        IEnumerable<ChannelSetting> GetReportChannelAnalyticsExtremum(Project project);

        /// <summary>
        /// Видимые сигналы, имеющие выход за установленные пределы,
        /// аварийные отказы которых не превысили время медленной работы БЗП
        /// </summary>
        /// <param name="project">Проект</param>
        /// <returns></returns>
        IEnumerable<ChannelSetting> GetReportChannelAnalyticsLimit(Project project);

        /// <summary>
        /// Таблица данных коректируемой таблицы
        /// </summary>
        /// <returns></returns>
        DataTable GetDataTable();

        /// <summary>
        /// Устанавливает таблицу данных коректируемой таблицы
        /// </summary>
        /// <param name="table">Таблица данных</param>
        void SetDataTable(DataTable table);
    }
}
