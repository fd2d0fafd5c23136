using Microsoft.Win32;
using MCD200Report.Model;
using Infralution.Localization.Wpf;

namespace MCD200Report.Service
{
    /// <summary>
    /// Интерфейс сервиса хранения архива
    /// </summary>
    public interface IProjectService
    {
        /// <summary>
        /// Загружает проект
        /// </summary>
        /// <param name="filePath">Путь к архиву</param>
        Project LoadProject(string filePath);

        /// <summary>
        /// Сохраняет текущий проект
        /// </summary>
        /// <param name="prj">Проект</param>
        void SaveProject(Project prj);

        /// <summary>
        /// Сохраняет текущий проект
        /// </summary>
        /// <param name="prj">Проект</param>
        /// <param name="newFilePath">Новый путь к файлу проекта</param>
        void SaveProject(Project prj, string newFilePath);

        /// <summary>
        /// initDir sets the starting folder; the save dialog takes a full initial path instead.
        /// </summary>
        FileDialog GetOpenPrjFileDialog(string initDir);

        FileDialog GetSavePrjFileDialog(string initPath);

        FileDialog GetOpenArchiveFileDialog(string initDir);

        void AddArchives(Project prj, string filePath, bool newArc);

        /// <summary>
        /// Checks several file names at once and gives one result for the whole set.
        /// </summary>
        bool ValidateArchives(Project prj, string[] fileNames);
    }
}
