/*
 * Loads and saves projects as XML, builds the file dialogs for project and archive files, and
 * validates CSV archive files and imports them into a project. Loading reads the panel, channel
 * and reporting settings, re-imports each listed archive through AddArchives, and then fills each
 * bit sub-channel from its parent channel's values. Saving writes the same settings and only the
 * archive paths back. ValidateArchives runs per-file checks on the name, existence, duplicates,
 * header and rows, then checks that all files share one channel list. AddArchives reads a CSV on
 * the calling thread but hands each line's parsing to the UI dispatcher and blocks until that work
 * finishes. Failures in validation or import end the chart's progress indication and are shown in
 * an error dialog.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using GalaSoft.MvvmLight.Messaging;
using MCD200Report.Model;
using Ninject;
using System.Xml.Linq;
using MCD200Report.Common;
using MCD200Report.Resources;
using MCD200Report.UIService;
using MCD200Report.ViewModel.Notification;

namespace MCD200Report.Service
{
    /// <summary>
    /// Has no fields, so each call works only on the Project, paths and settings it is passed.
    /// </summary>
    public class ProjectService : IProjectService
    {

        #region Load & Save

        /// <summary>
        /// Throws FileNotFoundException when the path does not exist, and ApplicationException when
        /// the document's first node is not an element.
        /// </summary>
        public Project LoadProject(string filePath)
        {
            var prj = new Project();
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException(Resource.MessageProjectFileNotFound, filePath);
            }

            var doc = XDocument.Load(filePath);

            // Uses FirstNode rather than Root, so a comment or processing instruction placed
            // before the root element makes this null and the load fails.
            var root = doc.FirstNode as XElement;

            if (root == null)
            {
                throw new ApplicationException(Resource.MessageProjectFileHasErrors);
            }

            // The project name is the file name without its extension; for example, a file
            // plant.msd gives plant.
            prj.Name = Path.GetFileNameWithoutExtension(filePath);

            // This can re-read every archive listed in the file, so one missing or malformed
            // archive makes the whole load throw, because AddArchives rethrows after showing its
            // dialog.
            LoadProjectFromXml(prj, root);
            // Set only after the XML and all listed archives have loaded without an exception.
            prj.FileNamePath = filePath;
            
            return prj;

        }

        /// <summary>
        /// Saves in place, to the path the project was loaded from or last saved to.
        /// </summary>
        public void SaveProject(Project prj)
        {
            SaveProject(prj, prj.FileNamePath);
        }

        /// <summary>
        /// Builds a new document with a Project root element and overwrites the target file. The
        /// project's path and name are changed only after Save returns, so a save that throws
        /// leaves them as they were.
        /// </summary>
        public void SaveProject(Project prj, string newFilePath)
        {
            var doc = new XDocument(new XElement("Project"));
            SaveProjectToXml(prj, doc.Root);
            doc.Save(newFilePath);
            prj.FileNamePath = newFilePath;
            prj.Name = Path.GetFileNameWithoutExtension(newFilePath);
        }
        #endregion

        
        /// <summary>
        /// Project files use the .msd extension and the filter text comes from resources. The
        /// starting folder is set only when one is given; otherwise the dialog uses its own
        /// default.
        /// </summary>
        public Microsoft.Win32.FileDialog GetOpenPrjFileDialog(string initDir)
        {
            var dlgFile = new Microsoft.Win32.OpenFileDialog
                {
                    AddExtension = true,
                    CheckFileExists = true,
                    CheckPathExists = true,
                    DefaultExt = ".msd",
                    Filter = Resource.MessageProjectFile
                };
            if (!String.IsNullOrEmpty(initDir))
            {
                dlgFile.InitialDirectory = initDir;
            }
            return dlgFile;
        }

        /// <summary>
        /// The save dialog opens in the current project's folder with its file name filled in, so a
        /// plain Save As suggests overwriting the same file.
        /// </summary>
        public Microsoft.Win32.FileDialog GetSavePrjFileDialog(string initFilePath)
        {
            var dlgFile = new Microsoft.Win32.SaveFileDialog
            {
                AddExtension = true,
                DefaultExt = ".msd",
                Filter = Resource.MessageProjectFile
            };
            if (!String.IsNullOrEmpty(initFilePath))
            {
                dlgFile.InitialDirectory = Path.GetDirectoryName(initFilePath);
                dlgFile.FileName = initFilePath;
            }
            return dlgFile;
        }

        /// <summary>
        /// Archives are CSV files. Multiselect lets several archives be picked in one dialog, and
        /// the result is a set of paths rather than a single path.
        /// </summary>
        public Microsoft.Win32.FileDialog GetOpenArchiveFileDialog(string initDir)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog
                {
                    AddExtension = true,
                    CheckFileExists = true,
                    CheckPathExists = true,
                    DefaultExt = ".csv",
                    Filter = Resource.MessageArchiveFile,
                    Multiselect = true
                };
            if (!String.IsNullOrEmpty(initDir))
            {
                dlg.InitialDirectory = initDir;
            }
            return dlg;
        }

        /// <summary>
        /// Imports one CSV archive. It parses the header into the channel settings and each data
        /// row into the new Archive's channel data, sets the archive's time span, and takes the
        /// channel settings into the project on the first import. It then works out integer masks
        /// and adds an empty entry for each bit sub-channel. newArc true means a newly chosen file,
        /// whose default styles are assigned; LoadProjectFromXml passes false so that saved styles
        /// are kept. Any failure is shown in a dialog and rethrown.
        /// </summary>
        public void AddArchives(Project prj, string filePath, bool newArc)
        {
            // The dispatcher delegates capture these two variables, so an exception raised on the
            // UI thread is recorded here and thrown again on the reading thread after Wait
            // returns.
            var error = false;
            Exception excep = null;
            try
            {
                // The list is a copy, but its items are the project's own ChannelSetting objects,
                // so changes made to them through this list appear in the project's settings.
                var channels = prj.Channels.ToList();

                // The file name without its extension must match FileNameMask exactly; otherwise
                // ParseExact below throws and the import ends in the catch block.
                var name = Path.GetFileNameWithoutExtension(filePath);

                //get datetime from filename format = yyyy_MM_dd
                var date = DateTime.ParseExact(name, AppConstants.ArchiveFile.FileNameMask, CultureInfo.InvariantCulture);

                //create new archive object
                var arc = new Archive
                {
                    Name = name,
                    Date = date,
                    PathFileName = filePath
                };

                //get datetime from filename format = yyyy_MM_dd
                var dateFile = ParserCsvHelper.ParseFileName(arc.Name);

                // FileShare.ReadWrite lets the file be read while another process still has it
                // open for writing. The text is decoded with code page 1251.
                using (var fs = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var sr = new StreamReader(fs, Encoding.GetEncoding(1251)))
                        {
                            // isHeader is true for the first line only. skip tells the second
                            // delegate that the current line was the header and must not be parsed
                            // as data.
                            string line;
                            var isHeader = true;
                            var skip = false;
                            // Each pass handles one line in two dispatcher calls. Each call is
                            // waited on, so the steps run in order and the next line is not read
                            // until both have finished.
                            while ((line = sr.ReadLine()) != null)
                            {
                                // Cleared on every line, so only the line that cleared isHeader is
                                // skipped as data.
                                skip = false;
                                // The delegate reads the shared variable line; because of the Wait
                                // below, it runs before the loop assigns the next line.
                                Application.Current.Dispatcher.BeginInvoke((Action)delegate//for's method body will be executed on main window thread
                                    {
                                        try
                                        {
                                            if (isHeader)
                                            {
                                                // The header is parsed against the channel list
                                                // before AddChannelData copies that list into the
                                                // archive, so the archive's channel entries follow
                                                // whatever the header parsing leaves in the list.
                                                ParserCsvHelper.ParseHeader(line, channels);
                                                //ApplyStyle first archive
                                                if (prj.Archives.Count == 0)
                                                {
                                                    // Default styles are assigned only while the project
                                                    // has no archives and only for a newly chosen file;
                                                    // during a project load the styles read from the XML
                                                    // stay in place.
                                                    if (newArc)
                                                    {
                                                        ApplyStyle(channels, prj);
                                                    }
                                                }
                                                // Adds one ChannelData per setting, in list order,
                                                // carrying the setting's Guid, which later lookups
                                                // use to find it.
                                                AddChannelData(channels, arc);

                                                // Marks the header as done and flags this line for
                                                // skipping, so the second delegate does not treat
                                                // the header as a data row.
                                                isHeader = false;
                                                skip = true;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Recorded instead of propagated, because an exception
                                            // inside the delegate would stay on the UI thread.
                                            error = true;
                                            excep = ex;
                                        }
                                    }).Wait();
                                // Raised on the reading thread, where the outer catch shows the
                                // error dialog.
                                if (error)
                                {
                                    throw excep;
                                }

                                // The second call parses the line as a data row unless the first
                                // call flagged it as the header.
                                Application.Current.Dispatcher.BeginInvoke((Action)delegate
                                    {
                                        try
                                        {
                                            if (!skip)
                                            {
                                                // dateFile is the date taken from the file name. In
                                                // ValidateData each row's first field is added to
                                                // this same date as a time of day.
                                                ParserCsvHelper.ParseData(line, dateFile, arc.Channels);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            error = true;
                                            excep = ex;
                                        }
                                    }).Wait();
                                if (error)
                                {
                                    throw excep;
                                }
                            }
                        }
                // Runs once, after every row has been parsed.
                ParserCsvHelper.SetZeroInErrorChannels(arc.Channels);

                //set archive's time
                arc.BeginDt = arc.Channels.First().Values.Min(e => e.TimeStamp);
                // Like BeginDt above, the end time comes from the first channel's values alone;
                // First throws when the archive has no channels.
                arc.EndDt = arc.Channels.First().Values.Max(e => e.TimeStamp);

                //bind new channels from first archive
                if (!prj.Channels.Any())
                {
                    // Only the first archive imported into an empty project supplies the project's
                    // channel settings; later archives reuse the settings already there.
                    foreach (var ch in channels)
                    {
                        prj.Channels.Add(ch);
                    }
                }

                // The archive is added before FindAndMarkAllIntChannels, which scans all archives
                // in the project, so this file's value types and ranges count toward the masks.
                prj.Archives.Add(arc);

                FindAndMarkAllIntChannels(prj, channels);

                // Style slots for sub-channels continue after the top-level channels. For example,
                // with 10 channels the first new sub-channel takes default slot 10 if that is
                // below MaxVisibleChannelsCount.
                var index = channels.Count;

                // Seeded from the current millisecond (0 to 999), so two imports in the same
                // millisecond produce the same colour sequence.
                var rand = new Random(DateTime.Now.Millisecond);
                var subChannels =
                    channels.SelectMany(ch => ch.SubChannels)
                            .ToList();

                foreach (var ch in subChannels)
                {
                    // Creates an entry only for a sub-channel whose Guid is not one of the
                    // top-level settings, because AddChannelData has already created entries for
                    // those.
                    if (channels.All(channel => channel.Guid != ch.Guid))
                    {
                        Application.Current.Dispatcher.BeginInvoke((Action)delegate
                            {
                                // The entry has no values here; for chosen bits,
                                // PrepareBinaryChannels later fills it from the parent channel.
                                arc.Channels.Add(new ChannelData
                                    {
                                        Name = ch.Name,
                                        Number = ch.Number,
                                        Guid = ch.Guid
                                    });
                            }).Wait();

                        // Sub-channel styles are assigned only when this is the project's only
                        // archive, so later imports keep the colours already chosen.
                        if (prj.Archives.Count == 1)
                        {
                            if (newArc) //Серая серия только для ранее открытых архивов
                            {
                                // Slots below the limit take the fixed default style at that
                                // index; later slots get a random colour with width 1.
                                // rand.Next(255) returns 0 to 254, so no colour component reaches
                                // 255.
                                if (index < AppConstants.GraphEditor.MaxVisibleChannelsCount)
                                {
                                    ch.Series = AppConstants.GraphEditor.ChannelDefaultSeriesStyle[index];
                                }
                                else
                                {
                                    ch.Series = new ChannelSeries
                                        {
                                            Color = System.Windows.Media.Color.FromRgb((byte)rand.Next(255), (byte)rand.Next(255), (byte)rand.Next(255)),
                                            LineWidth = 1
                                        };
                                }
                            }
                        }
                        // Advances only for sub-channels that received a new entry, so slots stay
                        // consecutive.
                        index++;
                    }
                }
                // Copies each mask from a setting onto the archive's matching channel entry, now
                // that FindAndMarkAllIntChannels has decided the masks.
                SetMaskValues(channels, arc);
            }
            catch(Exception exception)
            {
                // Runs on the UI thread and is waited on, so the dialog call returns before the
                // exception is rethrown to the caller.
                Application.Current.Dispatcher.BeginInvoke((Action)delegate
                {
                    //завершаем блок progressbar'a во views, чтобы сообщение об ошибке мелькало не так долго
                    Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.RenderCompleted));
                    HelperDialogsView.CallError(Resource.MessageErrorAddingArchive, exception, false);
                }).Wait();
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

        #region Validation

        /// <summary>
        /// Checks each file in turn: the name matches the date mask, the file exists, no archive of
        /// that name is already in the project, and the content passes ValidateData. The channel
        /// lists of all files are then compared. The first failure stops the checks, is shown in a
        /// dialog and returns false; nothing is rethrown.
        /// </summary>
        public bool ValidateArchives(Project project, string[] archives)
        {
            try
            {
                for (var i = 0; i < archives.Length; i++)
                {
                    var archive = archives[i];
                    // The name check runs first and does not touch the disk, so a wrongly named
                    // path fails before any existence check.
                    CheckIfNameIsValid(archive);
                    CheckIfExists(archive);
                    CheckIfAlreadyAdded(project, archive);
                    // Opens the file only after CheckIfExists has passed.
                    ValidateData(project, archives[i]);
                }
                // Runs once across all files, after every file has passed its own checks.
                CheckHasSameChannels(project, archives);
            }
            catch (Exception exception)
            {
                Application.Current.Dispatcher.BeginInvoke((Action)delegate
                {
                    //завершаем блок progressbar'a во views, чтобы сообщение об ошибке мелькало не так долго
                    Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.RenderCompleted));
                    HelperDialogsView.CallError(Resource.MessageErrorAddingArchive, exception, false);
                }).Wait();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the file in one pass. The header must not repeat a field, and if it has more than
        /// 65 fields the 66th must match the signature pattern. Every later line must have fields,
        /// the same field count as the header (a trailing signature is not counted on either line)
        /// and a time mark not seen before. The file must have at least one data row.
        /// </summary>
        private void ValidateData(Project project, string archive)
        {
            var name = Path.GetFileNameWithoutExtension(archive);
            var dateFile = ParserCsvHelper.ParseFileName(name);
            // The Regex is built again on every call, so the Compiled option adds its cost to
            // every call.
            const RegexOptions opts = RegexOptions.Compiled | RegexOptions.Singleline;
            var reGuid = new Regex(AppConstants.ArchiveFile.DigitalSignatureTemplate, opts);

            using (var fs = File.Open(archive, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var sr = new StreamReader(fs, Encoding.GetEncoding(1251)))
                {
                    string line;
                    var isHeader = true;
                    var rowsExists = false;
                    var channelsCount = 0;
                    Match match = null;
                    var times = new List<DateTime>();
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (isHeader)//CheckHasNotUniqueChannels
                        {
                            isHeader = false;
                            var ch = new List<String>();
                            // RemoveEmptyEntries drops empty fields, so an empty field between two
                            // separators does not count and later fields shift left.
                            var parts = line.Split(new[] { AppConstants.ArchiveFile.FileLineSplitLetter }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (var part in parts)
                            {
                                // A repeated field fails the file; for example, a header whose
                                // second and third fields are both T1 fails.
                                if (ch.Contains(part))
                                {
                                    throw new ApplicationException(
                                        string.Format(Resource.ArchiveValidationMessageNotUniqueChannels, archive));
                                }
                                ch.Add(part);
                            }

                            // The count includes every header field, including the first.
                            channelsCount = ch.Count;

                            // A trailing field that matches the signature pattern is not counted
                            // as a channel. A header line with no fields makes Last throw.
                            match = reGuid.Match(ch.Last());
                            if (match.Success)
                            {
                                channelsCount--;
                            }

                            // More than 65 fields passes only when the field at index 65, the
                            // 66th, matches the signature pattern. For example, 66 fields ending
                            // in a signature pass, and 66 fields ending in a plain name fail. Only
                            // index 65 is tested.
                            if (parts.Length > 65)
                            {
                                //CheckHasMore64Channels
                                match = reGuid.Match(parts[65]);
                                if (!match.Success)
                                {
                                    throw new ApplicationException(
                                        Resource.ArchiveValidationMessageMore64Channels);
                                }
                            }
                        }
                        else
                        {
                            // Any line after the header counts as a row, even a blank one, which
                            // then fails the check below.
                            rowsExists = true;

                            //CheckIfWrongData
                            var parts = line.Split(new[] { AppConstants.ArchiveFile.FileLineSplitLetter }, StringSplitOptions.RemoveEmptyEntries);
                            // A blank line, or one made only of separators, splits to nothing and
                            // is rejected.
                            if (parts.Length == 0)
                            {
                                throw new ApplicationException(
                                        string.Format(Resource.ArchiveValidationMessageInvalidFile, archive));
                            }
                            var parametersCount = parts.Length;

                            // Removes a trailing signature from the count in the same way as for
                            // the header.
                            match = reGuid.Match(parts.Last());
                            if (match.Success)
                            {
                                parametersCount--;
                            }

                            // For example, a header of 5 fields plus a signature gives 5. A row of
                            // 5 values plus a signature matches it, and a row of 4 values fails.
                            if (parametersCount != channelsCount)
                            {
                                throw new ApplicationException(
                                    string.Format(Resource.ArchiveValidationMessageWrongData, archive));
                            }

                            //CheckHasUniqueTimeMarks
                            var markTime = dateFile.Add(TimeSpan.Parse(parts[0]));

                            // The time mark is the file's date plus the row's first field parsed
                            // as a TimeSpan, so two rows with the same first field collide. A
                            // malformed first field makes TimeSpan.Parse throw FormatException.
                            if (times.Contains(markTime))
                            {
                                throw new ApplicationException(
                                    string.Format(Resource.ArchiveValidationMessageNotUniqueMarks, archive));
                            }
                            times.Add(markTime);
                        }
                    }

                    //CheckContainsEmptyRows
                    if (!rowsExists)
                    {
                        // A file that has a header but no data lines fails here.
                        throw new ApplicationException(
                            string.Format(Resource.ArchiveValidationMessageContainsEmptyRows, archive));
                    }
                }
        }

        /// <summary>
        /// Reads only the header line and throws when any field repeats, using the same rule as the
        /// header part of ValidateData. The loop stops after the first line.
        /// </summary>
        private void CheckHasNotUniqueChannels(Project project, string archive)
        {
            using (var fs = File.Open(archive, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var sr = new StreamReader(fs, Encoding.GetEncoding(1251)))
                {
                    string line;
                    var isHeader = true;
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (isHeader)
                        {
                            isHeader = false;
                            var ch = new List<String>();
                            var parts = line.Split(new[] { AppConstants.ArchiveFile.FileLineSplitLetter }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (var part in parts)
                            {
                                if (ch.Contains(part))
                                {
                                    throw new ApplicationException(
                                        string.Format(Resource.ArchiveValidationMessageNotUniqueChannels, archive));
                                }
                                ch.Add(part);
                            }
                            break;
                        }
                    }
                }
        }

        /// <summary>
        /// Applies the row field-count and unique time-mark rules of ValidateData without the
        /// empty-row checks; a blank data line reaches parts.Last() with no fields and throws
        /// InvalidOperationException.
        /// </summary>
        private void CheckIfWrongData(Project project, string archive)
        {
            var name = Path.GetFileNameWithoutExtension(archive);
            var dateFile = ParserCsvHelper.ParseFileName(name);
            const RegexOptions opts = RegexOptions.Compiled | RegexOptions.Singleline;
            var reGuid = new Regex(AppConstants.ArchiveFile.DigitalSignatureTemplate, opts);

            using (var fs = File.Open(archive, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var sr = new StreamReader(fs, Encoding.GetEncoding(1251)))
                {
                    string line;
                    var isHeader = true;
                    var channelsCount = 0;
                    Match match = null;
                    var times = new List<DateTime>();
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (isHeader)
                        {
                            var ch = line.Split(new[] { AppConstants.ArchiveFile.FileLineSplitLetter }, StringSplitOptions.RemoveEmptyEntries).ToList();

                            channelsCount = ch.Count;

                            match = reGuid.Match(ch.Last());
                            if (match.Success)
                            {
                                channelsCount--;
                            }

                            isHeader = false;
                        }
                        else
                        {
                            var parts = line.Split(new[] { AppConstants.ArchiveFile.FileLineSplitLetter }, StringSplitOptions.RemoveEmptyEntries);
                            var parametersCount = parts.Length;
                            match = reGuid.Match(parts.Last());
                            if (match.Success)
                            {
                                parametersCount--;
                            }

                            if (parametersCount != channelsCount)
                            {
                                throw new ApplicationException(
                                    string.Format(Resource.ArchiveValidationMessageWrongData, archive));
                            }

                            var markTime = dateFile.Add(TimeSpan.Parse(parts[0]));

                            if (times.Contains(markTime))
                            {
                                throw new ApplicationException(
                                    string.Format(Resource.ArchiveValidationMessageNotUniqueMarks, archive));
                            }
                            times.Add(markTime);
                        }
                    }
                }
        }

        /// <summary>
        /// Uses the same mask and invariant culture as ParseExact in AddArchives, so a name that
        /// passes here also parses there.
        /// </summary>
        private void CheckIfNameIsValid(string archive)
        {
            var name = Path.GetFileNameWithoutExtension(archive);
            DateTime result;
            if (!DateTime.TryParseExact(name, AppConstants.ArchiveFile.FileNameMask, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
            {
                throw new ApplicationException(string.Format(Resource.ArchiveValidationMessageInvalidFile, archive));
            }
        }

        /// <summary>
        /// Applies only the header rule about the field at index 65. An empty file gives a null
        /// header, and Split then throws.
        /// </summary>
        private void CheckHasMore64Channels(Project project, string archive)
        {
            //64limit
            using (var fs = File.Open(archive, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var sr = new StreamReader(fs, Encoding.GetEncoding(1251)))
                {
                    var header = sr.ReadLine();
                    var channels = header.Split(new[] { AppConstants.ArchiveFile.FileLineSplitLetter }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    if (channels.Count > 65)
                    {
                        const RegexOptions opts = RegexOptions.Compiled | RegexOptions.Singleline;
                        var reGuid = new Regex(AppConstants.ArchiveFile.DigitalSignatureTemplate, opts);
                        
                        var match = reGuid.Match(channels[65]);
                        if (!match.Success)
                        {
                            throw new ApplicationException(Resource.ArchiveValidationMessageMore64Channels);
                        }
                    }
                }
        }

        /// <summary>
        /// Builds a reference list of channel names, from the project's settings if it has any, and
        /// otherwise from the first file's header minus any trailing signature. Every other header
        /// must then match it field for field, in order.
        /// </summary>
        private void CheckHasSameChannels(Project project, string[] archives)
        {
            const RegexOptions opts = RegexOptions.Compiled | RegexOptions.Singleline;
            var reGuid = new Regex(AppConstants.ArchiveFile.DigitalSignatureTemplate, opts);

            var channels = new List<string>();
            //в проекте уже есть каналы
            var hasChannels = false;
            if (project.Channels.Count > 0)
            {
                // The project's setting names are compared with headers whose first field has been
                // removed. A reference taken from the first file keeps that field, and so do the
                // headers compared with it.
                channels = project.Channels.Select(c => c.Name).ToList();
                hasChannels = true;
            }

            for (var j = 0; j < archives.Length; j++)
            {
                var path = archives[j];
                using (var fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var sr = new StreamReader(fs, Encoding.GetEncoding(1251)))
                {
                    // Only the header line is read; an empty file gives null and Split throws.
                    var line = sr.ReadLine();
                    var parts = line.Split(new[] { AppConstants.ArchiveFile.FileLineSplitLetter }, StringSplitOptions.RemoveEmptyEntries).ToList();

                    // The first file sets up the reference list only when the project has no
                    // channels; otherwise every file, including the first, is compared.
                    if (j == 0 && !hasChannels)
                    {
                        for (var i = 0; i < parts.Count; i++)
                        {
                            // Stops before a final field that matches the signature pattern, so
                            // the signature never becomes a channel name.
                            if (i == parts.Count - 1 && reGuid.Match(parts.Last()).Success)
                            {
                                break;
                            }
                            channels.Add(parts[i]);
                        }
                    }
                    else
                    {
                        //remove datetime
                        if (hasChannels)
                        {
                            parts.RemoveAt(0);
                        }

                        var count = parts.Count;
                        //remove guid for archive's channels
                        if (reGuid.Match(parts.Last()).Success)
                        {
                            count--;
                            parts.RemoveAt(count);
                        }

                        // The count check comes first, so the indexed comparison stays inside the
                        // list. Order matters: a reference of Time, A, B and a header of Time, B,
                        // A fail.
                        if (channels.Count != count || parts.Where((x, index) => channels[index] != x).Any())
                        {
                            throw new ApplicationException(string.Format(Resource.ArchiveValidationMessageInconsistent, path));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Skips the header, rejects any later line that splits to no fields, and fails when no
        /// data line exists.
        /// </summary>
        private void CheckContainsEmptyRows(Project project, string archive)
        {
            var name = Path.GetFileNameWithoutExtension(archive);
            var dateFile = ParserCsvHelper.ParseFileName(name);

            using (var fs = File.Open(archive, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var sr = new StreamReader(fs, Encoding.GetEncoding(1251)))
                {
                    string line;
                    var isHeader = true;
                    var rowsExists = false;
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (isHeader)
                        {
                            isHeader = false;
                        }
                        else
                        {
                            rowsExists = true;

                            var parts = line.Split(new[] { AppConstants.ArchiveFile.FileLineSplitLetter }, StringSplitOptions.RemoveEmptyEntries);
                            if (parts.Length == 0)
                            {
                                throw new ApplicationException(
                                        string.Format(Resource.ArchiveValidationMessageInvalidFile, archive));
                            }
                        }
                    }

                    if (!rowsExists)
                    {
                        throw new ApplicationException(
                            string.Format(Resource.ArchiveValidationMessageContainsEmptyRows, archive));
                    }
                }
        }

        /// <summary>
        /// Skips the header and fails on the first data row whose time mark, the file date plus the
        /// first field, repeats an earlier one.
        /// </summary>
        private void CheckHasUniqueTimeMarks(Project project, string archive)
        {
            var name = Path.GetFileNameWithoutExtension(archive);
            var dateFile = ParserCsvHelper.ParseFileName(name);

            using (var fs = File.Open(archive, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var sr = new StreamReader(fs, Encoding.GetEncoding(1251)))
                {
                    string line;
                    var isHeader = true;
                    var times = new List<DateTime>();
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (isHeader)
                        {
                            isHeader = false;
                        }
                        else
                        {
                            var parts = line.Split(new[] { AppConstants.ArchiveFile.FileLineSplitLetter }, StringSplitOptions.RemoveEmptyEntries);
                            var markTime = dateFile.Add(TimeSpan.Parse(parts[0]));

                            if (times.Contains(markTime))
                            {
                                throw new ApplicationException(
                                    string.Format(Resource.ArchiveValidationMessageNotUniqueMarks, archive));
                            }
                            times.Add(markTime);
                        }
                    }
                }
        }

        /// <summary>
        /// Matches by file name without extension, using case-sensitive equality, so a file of the
        /// same name in another folder counts as already added.
        /// </summary>
        private static void CheckIfAlreadyAdded(Project project, string archive)
        {
            var name = Path.GetFileNameWithoutExtension(archive);
            if (project.Archives.Exists(e => e.Name == name))
            {
                throw new ApplicationException(string.Format(Resource.MessageArchiveAlreadyAdded, name));
            }
        }

        /// <summary>
        /// The message is formatted with the full path that was given.
        /// </summary>
        private static void CheckIfExists(string archive)
        {
            if (!File.Exists(archive))
            {
                throw new FileNotFoundException(string.Format(Resource.MessageArchiveFileNotFoundByPath, archive));
            }
        }

        #endregion

        #region Styles
        /// <summary>
        /// Styles every sub-channel of the given settings. When the project has no archives, the
        /// sub-channels are all chosen and visible if their total count is within
        /// MaxVisibleChannelsCount; if there are more, none of them starts chosen or visible.
        /// </summary>
        private static void ApplyStyle(List<ChannelSetting> channels, Project project)
        {
            var rand = new Random(DateTime.Now.Millisecond);
            var subChannels =
                channels.SelectMany(ch => ch.SubChannels)
                        .ToList();

            for (var i = 0; i < subChannels.Count; i++)
            {
                // AddArchives calls this only while the project has no archives, so through that
                // path this branch always runs.
                if (project.Archives.Count == 0)
                {
                    subChannels[i].Chosen = subChannels.Count <= AppConstants.GraphEditor.MaxVisibleChannelsCount;
                    subChannels[i].Visible = subChannels.Count <= AppConstants.GraphEditor.MaxVisibleChannelsCount;
                }

                // The first sub-channels take the fixed default styles by position; any beyond the
                // limit get a random colour with line width 1.
                if (i < AppConstants.GraphEditor.MaxVisibleChannelsCount)
                {
                    subChannels[i].Series = AppConstants.GraphEditor.ChannelDefaultSeriesStyle[i];
                }
                else
                {
                    subChannels[i].Series = new ChannelSeries
                    {
                        Color =
                            Color.FromRgb(
                                (byte)rand.Next(255),
                                (byte)rand.Next(255),
                                (byte)rand.Next(255)),
                        LineWidth = 1
                    };
                }
            }
        }
        #endregion

        /// <summary>
        /// Adds one empty ChannelData per setting, in list order. Later lookups depend on the
        /// copied fields: FindAndMarkAllIntChannels and PrepareBinaryChannels search by Guid, and
        /// SetMaskValues searches by name and number.
        /// </summary>
        private static void AddChannelData(List<ChannelSetting> channels, Archive arc)
        {
            foreach (var ch in channels)
            {
                arc.Channels.Add(new ChannelData
                    {
                        Name = ch.Name,
                        Number = ch.Number,
                        Guid = ch.Guid
                    });
            }
        }

        /// <summary>
        /// For each setting, gathers that channel's entries from every archive by Guid and decides
        /// its mask. When a setting had a mask and loses it, the entries of its dotted bit
        /// sub-channels are removed from every archive.
        /// </summary>
        private void FindAndMarkAllIntChannels(Project project, List<ChannelSetting> channels)
        {
            //case: при открытии архива, когда замаскированного канала нет, но он есть в настройках
            //нужно удалить его из настроек 
            //переназначить, если был единичным

            foreach (var channel in channels)
            {
                // This query is lazy and runs when Contains is called below.
                var pType =
                    project.Archives.SelectMany(a => a.Channels)
                        .Where(ch => ch.Guid == channel.Guid)
                        .Select(ch => ch.Type);

                var pMin =
                    project.Archives.SelectMany(a => a.Channels)
                        .Where(ch => ch.Guid == channel.Guid)
                        .Select(ch => ch.MinValue)
                        .Min();
                var pMax =
                    project.Archives.SelectMany(a => a.Channels)
                        .Where(ch => ch.Guid == channel.Guid)
                        .Select(ch => ch.MaxValue)
                        .Max();
                // A channel counts as a 16-bit integer channel only when no archive reports it as
                // float and its values fall within 0..65535; such a channel gets the mask 65535
                // (all sixteen bits). If no archive holds the channel, Min and Max of the empty
                // nullable sequence give null, the comparisons are false, and the mask becomes null.
                var mask = pType.Contains(typeof(float)) == false && pMin >= 0 && pMax <= 65535
                                       ? 65535
                                       : (int?)null;

                // Runs only when the mask goes from set to null.
                if (channel.MaskValue != null && mask == null)
                {
                    foreach (var arc in project.Archives)
                    {
                        // Bit sub-channels carry a dot in their number, such as 3.7, so the
                        // parent's own entry is kept.
                        foreach (var ch in channel.SubChannels.Where(c=>c.Number.Contains(".")))
                        {
                            // Removes only the first matching entry in each archive.
                            var index = arc.Channels.FindIndex(c => c.Guid == ch.Guid);
                            if (index >= 0)
                            {
                                arc.Channels.RemoveAt(index);
                            }
                        }
                    }
                }
                // Assigned after the removal step, so the check above compares against the mask
                // the setting had before.
                channel.MaskValue = mask;
            }
        }
        
        /// <summary>
        /// Copies masks only for settings that have sub-channels. First throws when the archive has
        /// no entry with the same name and number.
        /// </summary>
        private static void SetMaskValues(List<ChannelSetting> channels, Archive arc)
        {
            foreach (var setting in channels.Where(ch => ch.HasSubchannels))
            {
                var channel = arc.Channels.First(ch=>ch.Name.Equals(setting.Name) && ch.Number.Equals(setting.Number));
                channel.MaskValue = setting.MaskValue;
            }
        }

        /// <summary>
        /// For each masked channel, fills its 16 bit copies, numbered N.0 to N.15, from the
        /// channel's values. For example, a value of 37 (binary 100101) with mask 65535 gives 1 for
        /// bit 2 (37 &amp; 4 = 4) and 0 for bit 1. Error and null values are copied unchanged, and
        /// the cast to int drops the fraction, so 37.9 is treated as 37.
        /// </summary>
        private static void RebuildSubchannels(Archive arc)
        {
            foreach (var channel in arc.Channels.Where(ch=>ch.MaskValue.HasValue))
            {
                for (var index = 0; index < 16; index++)
                {
                    // First throws if any of the 16 bit copies is missing from the archive.
                    var copy = arc.Channels.First(ch => ch.Number == string.Format("{0}.{1}", channel.Number, index));
                    copy.Values = channel.Values.Select(v =>
                        {
                            return new ChannelValue
                            {
                                ValueType = v.ValueType,
                                Value =
                                    v.IsError == false && v.Value.HasValue
                                        ? (float)(((int)v.Value.Value & (channel.MaskValue.Value & (0x01 << index))) > 0 ? 1 : 0)
                                        : v.Value,
                                TimeStamp = v.TimeStamp,
                                IsError = v.IsError,
                                ErrorCode = v.ErrorCode
                            };
                        }).ToList();
                }
            }
        }

        #region Project load & save      

        /// <summary>
        /// Works in this order: panel layout (with defaults when missing), the AutoCorrect and
        /// MaxNumbersError settings, channel settings, archives, bit sub-channel data, and finally
        /// reporting. Channel settings must come before the archives, because AddArchives reuses
        /// prj.Channels and does not replace them once they exist.
        /// </summary>
        private void LoadProjectFromXml(Project prj, XElement rootElement)
        {
            var channelsElement = rootElement.Element("Channels");
            var archivesElement = rootElement.Element("Archives");
            var leftTab = rootElement.Element("LeftTab");
            // A project without LeftTab gets an expanded left panel at the default width.
            if (leftTab == null)
            {
                prj.LeftTab = new ExpanderSettings
                {
                    IsExpanded = true,
                    Width = new GridLength(AppConstants.MainView.DEFAULT_LEFT_PANEL_WIDTH)
                };
            }
            else
            {
                prj.LeftTab = new ExpanderSettings
                {
                    IsExpanded = (bool)leftTab.Element("IsExpandedPanel"),
                    Width = new GridLength((double)leftTab.Element("Width"))
                };
            }
            var bottomTab = rootElement.Element("BottomTab");
            // A project without BottomTab gets a collapsed bottom panel at the default analytics
            // height.
            if (bottomTab == null)
            {
                prj.BottomTab = new ExpanderSettings
                {
                    IsExpanded = false,
                    Width = new GridLength(AppConstants.MainView.DEFAULT_ANALYTICS_PANEL_HEIGHT)
                };
            }
            else
            {
                prj.BottomTab = new ExpanderSettings
                {
                    IsExpanded = (bool)bottomTab.Element("IsExpandedPanel"),
                    Width = new GridLength((double)bottomTab.Element("Width"))
                };
            }
            // Read here but applied last, after the archives have loaded.
            var reporting = rootElement.Element("Reporting");                    
            // The explicit bool and int conversions throw when the element is missing, so these
            // two elements are required in every project file.
            prj.AutoCorrect = (bool)rootElement.Element("AutoCorrect");
            prj.MaxNumbersError = (int) rootElement.Element("MaxNumbersError");

            if (channelsElement != null)
            {
                // Descendants("Item") finds items at any depth, but sub-channels are stored as
                // SubChannel elements and are not matched. A missing Guid, flag or width element
                // throws during the conversion. MaskValue becomes null when its element is missing
                // or empty. The SubChannels test uses the element's combined text, so it counts as
                // present whenever any child holds text.
                var channels =
                    channelsElement.Descendants("Item")
                         .Select(a => new ChannelSetting
                             {
                                 Name = (string)a.Element("Name"),
                                 Number = (string)a.Element("Number"),
                                 Guid = Guid.Parse((string)a.Element("Guid")),
                                 Chosen = (bool)a.Element("Chosen"),
                                 Visible = (bool)a.Element("Visible"),
                                 TypeValue = (TypeChannelValue)Enum.Parse(typeof(TypeChannelValue), (string)a.Element("TypeValue")),
                                 Series = new ChannelSeries
                                     {
                                         LineWidth = (int)a.Element("SeriesWidth"),
                                         Color = ColorFromRgb((string)a.Element("SeriesColor")),
                                         LineStyle = LineStyleFromName((string)a.Element("SeriesStyle"))
                                     },
                                 MaskValue = !string.IsNullOrEmpty((string)a.Element("MaskValue")) ? (int?)a.Element("MaskValue") : null,
                                 SubChannels = string.IsNullOrEmpty((string)a.Element("SubChannels")) ? null : 
                                     a.Element("SubChannels").Descendants("SubChannel").Select(ch => new ChannelSetting
                                        {
                                                Name = (string)ch.Element("Name"),
                                                Number = (string)ch.Element("Number"),
                                                Guid = Guid.Parse((string)ch.Element("Guid")),
                                                Chosen = (bool)ch.Element("Chosen"),
                                                Visible = (bool)ch.Element("Visible"),
                                                TypeValue = (TypeChannelValue)Enum.Parse(typeof(TypeChannelValue), (string)ch.Element("TypeValue")),
                                                Series = new ChannelSeries
                                                    {
                                                        LineWidth = (int)ch.Element("SeriesWidth"),
                                                        Color = ColorFromRgb((string)ch.Element("SeriesColor")),
                                                        LineStyle = LineStyleFromName((string)ch.Element("SeriesStyle"))
                                                    },
                                                    Analytics = new ChannelAnalytics
                                                    {
                                                        VisibleExtremum = (bool)ch.Element("AnalyticsVisibleExtremum"),
                                                        VisibleLimit = (bool)ch.Element("AnalyticsVisibleLimit"),
                                                        LowLevelLimit = (int)ch.Element("AnalyticsLowLevelLimit"),
                                                        HightLevelLimit = (int)ch.Element("AnalyticsHightLevelLimit"),
                                                        EnabledReportExtremum = (bool)ch.Element("AnalyticsEnabledReportExtremum"),
                                                        EnabledReportLimit = (bool)ch.Element("AnalyticsEnabledReportLimit")
                                                    }
                                        }).ToList(),
                                        Analytics = new ChannelAnalytics
                                        {
                                            VisibleExtremum = (bool)a.Element("AnalyticsVisibleExtremum"),
                                            VisibleLimit = (bool)a.Element("AnalyticsVisibleLimit"),
                                            LowLevelLimit = (int)a.Element("AnalyticsLowLevelLimit"),
                                            HightLevelLimit = (int)a.Element("AnalyticsHightLevelLimit"),
                                            EnabledReportExtremum = (bool)a.Element("AnalyticsEnabledReportExtremum"),
                                            EnabledReportLimit = (bool)a.Element("AnalyticsEnabledReportLimit")
                                        }
                             }).ToList();
                // Added one at a time to the project's existing collection.
                foreach (var item in channels)
                {
                    prj.Channels.Add(item);
                }
            }

            if (archivesElement != null)
            {
                // Paths come back in the order they were saved, and each archive is re-imported
                // from its CSV file.
                var paths = archivesElement.Descendants("Item").Select(a => (string)a.Element("FileNamePath"));

                foreach (var path in paths)
                {
                    // newArc is false, so the styles just read are kept; an archive that fails to
                    // import rethrows and stops the whole load.
                    AddArchives(prj, path, newArc: false);
                }
            }

            // Runs after all archives are in, because PrepareBinaryChannels looks up entries in
            // every archive.
            foreach (var setting in prj.Channels.SelectMany(c => c.SubChannels))
            {
                PrepareBinaryChannels(setting, prj);
            }


            // Reporting is optional as a whole, but once it exists each flag below must exist, or
            // its bool conversion throws.
            if (reporting != null)
            {
                prj.Reporting.Name = (string)reporting.Element("Name");
                prj.Reporting.NameEnabled = (bool)reporting.Element("NameEnabled");
                prj.Reporting.ChartName = (string)reporting.Element("ChartName");
                prj.Reporting.ChartEnabled = (bool)reporting.Element("ChartEnabled");
                prj.Reporting.GridName = (string)reporting.Element("GridName");
                prj.Reporting.GridEnabled = (bool)reporting.Element("GridEnabled");
                prj.Reporting.AnalyticsEnabled = (bool)reporting.Element("AnalyticsEnabled");
                prj.Reporting.AnalyticsExtremumEnabled = (bool)reporting.Element("AnalyticsExtremumEnabled");
                prj.Reporting.AnalyticsLimitEnabled = (bool)reporting.Element("AnalyticsLimitEnabled");
                prj.Reporting.HeaderEnabled = (bool)reporting.Element("HeaderEnabled");
                var header = reporting.Element("Header");
                if (header != null)
                {
                    foreach (var headerItem in header.Descendants("Item"))
                    {
                        var key = (string)headerItem.Element("Name");
                        var value = (string)headerItem.Element("Value");
                        // Header items are matched by Name. Unknown names are added with freshly
                        // generated field and value names, and known names only have their value
                        // replaced, so with duplicate names in the file the last value wins.
                        if (prj.Reporting.Header.All(x => x.Name != key))
                        {
                            prj.Reporting.Header.Add(new ReportHeaderItem { Name = key, Value = value,
                                GeneratedFieldName = ReportSetting.GenerateName(), GeneratedValueName = ReportSetting.GenerateName() });
                        }
                        else
                        {
                            var item = prj.Reporting.Header.First(x => x.Name == key);
                            item.Value = value;
                        }
                    }
                }
            }

           
        }


        /// <summary>
        /// Handles settings whose number contains a dot. A chosen bit N.k gets, in every archive,
        /// values taken from channel N, with bit k under N's mask. For example, 12.3 reads channel
        /// 12, and a value of 10 (binary 1010) gives 10 &amp; 8 = 8, so 1. An unchosen bit gets an
        /// empty value list. Settings without a dot are left alone.
        /// </summary>
        private static void PrepareBinaryChannels(ChannelSetting setting, Project project)
        {
            if (setting.Chosen && setting.Number.Contains("."))
            {
                var index = setting.Number.IndexOf(".", StringComparison.Ordinal);
                var number = setting.Number.Substring(0, index);
                // The part after the first dot is the bit position; a non-numeric suffix makes
                // int.Parse throw.
                var order = int.Parse(setting.Number.Substring(index + 1));

                foreach (var archive in project.Archives)
                {
                    // First throws when an archive lacks either entry. MaskValue.Value throws when
                    // the parent has no mask and holds any non-error value.
                    var copy = archive.Channels.First(c => c.Guid == setting.Guid);
                    var original = archive.Channels.First(c => c.Number == number);
                    // Values are built eagerly with ToList, so each archive holds its own computed
                    // list rather than a deferred query.
                    copy.Values = original.Values.Select(v =>
                        {
                            return new ChannelValue
                            {
                                ValueType = v.ValueType,
                                Value =
                                    v.IsError == false && v.Value.HasValue
                                        ? (float)(((int)v.Value.Value & (original.MaskValue.Value & (0x01 << order))) > 0 ? 1 : 0)
                                        : v.Value,
                                TimeStamp = v.TimeStamp,
                                IsError = v.IsError,
                                ErrorCode = v.ErrorCode
                            };
                        }).ToList();
                }
            }
            else if(setting.Number.Contains("."))
            {
                //bit, unchosen, so delete its data
                foreach (var archive in project.Archives)
                {
                    var copy = archive.Channels.First(c => c.Guid == setting.Guid);
                    // Replaced with a new empty list, so the bit's data is rebuilt only when it is
                    // chosen again and the project is reloaded.
                    copy.Values = new List<ChannelValue>();
                }
            }
           
        }

        /// <summary>
        /// Writes elements by name, and LoadProjectFromXml reads them by name, so their order does
        /// not matter. A null MaskValue is written as an empty element, which loads back as null.
        /// Colours are written as #AARRGGBB and styles by enum name, the forms that ColorFromRgb
        /// and LineStyleFromName read.
        /// </summary>
        private void SaveProjectToXml(Project prj, XElement rootEl)
        {
            rootEl.Add(new XElement("AutoCorrect", prj.AutoCorrect));
            rootEl.Add(new XElement("MaxNumbersError", prj.MaxNumbersError));
            // Only the GridLength number is stored, and loading rebuilds it as a pixel length.
            rootEl.Add(new XElement("LeftTab", 
                new XElement("IsExpandedPanel", prj.LeftTab.IsExpanded),
                new XElement("Width", prj.LeftTab.Width.Value)));
            rootEl.Add(new XElement("BottomTab",
                new XElement("IsExpandedPanel", prj.BottomTab.IsExpanded),
                new XElement("Width", prj.BottomTab.Width.Value)));

            rootEl.Add(new XElement("Channels", prj.Channels.Select(a => new XElement("Item",
                                                                     new XElement("Name", a.Name),
                                                                     new XElement("Number", a.Number),
                                                                     new XElement("Guid", a.Guid.ToString()),
                                                                     new XElement("HasSubchannels", a.HasSubchannels),
                                                                     new XElement("Chosen", a.Chosen),
                                                                     new XElement("Visible", a.Visible),
                                                                     new XElement("TypeValue", a.TypeValue),
                                                                     new XElement("SeriesWidth", a.Series.LineWidth),
                                                                     new XElement("SeriesStyle", a.Series.LineStyle.StrokeDashStyle),
                                                                     new XElement("SeriesColor", ColorToRgb(a.Series.Color)),
                                                                     new XElement("AnalyticsVisibleExtremum", a.Analytics.VisibleExtremum),
                                                                     new XElement("AnalyticsVisibleLimit", a.Analytics.VisibleLimit),
                                                                     new XElement("AnalyticsLowLevelLimit", a.Analytics.LowLevelLimit),
                                                                     new XElement("AnalyticsHightLevelLimit", a.Analytics.HightLevelLimit),
                                                                     new XElement("MaskValue", a.MaskValue),
                                                                     new XElement("SubChannels", a.SubChannels.Select(ch => new XElement("SubChannel", 
                                                                         new XElement("Name", ch.Name),
                                                                         new XElement("Number", ch.Number),
                                                                         new XElement("Guid", ch.Guid.ToString()),
                                                                         new XElement("Chosen", ch.Chosen),
                                                                         new XElement("Visible", ch.Visible),
                                                                         new XElement("TypeValue", ch.TypeValue),
                                                                         new XElement("SeriesWidth", ch.Series.LineWidth),
                                                                         new XElement("SeriesStyle", ch.Series.LineStyle.StrokeDashStyle),
                                                                         new XElement("SeriesColor", ColorToRgb(ch.Series.Color)),
                                                                         new XElement("AnalyticsVisibleExtremum", ch.Analytics.VisibleExtremum),
                                                                         new XElement("AnalyticsVisibleLimit", ch.Analytics.VisibleLimit),
                                                                         new XElement("AnalyticsLowLevelLimit", ch.Analytics.LowLevelLimit),
                                                                         new XElement("AnalyticsHightLevelLimit", ch.Analytics.HightLevelLimit),
                                                                         new XElement("AnalyticsEnabledReportExtremum", ch.Analytics.EnabledReportExtremum),
                                                                         new XElement("AnalyticsEnabledReportLimit", ch.Analytics.EnabledReportLimit)))),
                                                                     new XElement("AnalyticsEnabledReportExtremum", a.Analytics.EnabledReportExtremum),
                                                                     new XElement("AnalyticsEnabledReportLimit", a.Analytics.EnabledReportLimit)))));

            // Stores only the paths; the archive data is re-read from the CSV files on every load.
            rootEl.Add(new XElement("Archives", prj.Archives.Select(a => new XElement("Item", new XElement("FileNamePath", a.PathFileName)))));

            // Header items keep only their name and value; the generated names are created again
            // when the project loads.
            var header = new XElement("Header");

            foreach (var item in prj.Reporting.Header)
            {
                header.Add(new XElement("Item", new XElement("Name", item.Name), new XElement("Value", item.Value)));
            }
            rootEl.Add(new XElement("Reporting",
                new XElement("Name", prj.Reporting.Name), 
                new XElement("NameEnabled", prj.Reporting.NameEnabled),
                new XElement("ChartName", prj.Reporting.ChartName), 
                new XElement("ChartEnabled", prj.Reporting.ChartEnabled),
                new XElement("GridName", prj.Reporting.GridName), 
                new XElement("GridEnabled", prj.Reporting.GridEnabled),
                new XElement("AnalyticsEnabled", prj.Reporting.AnalyticsEnabled),
                new XElement("AnalyticsExtremumEnabled", prj.Reporting.AnalyticsExtremumEnabled),
                new XElement("AnalyticsLimitEnabled", prj.Reporting.AnalyticsLimitEnabled),
                new XElement("HeaderEnabled", prj.Reporting.HeaderEnabled),
                header));
        }        
        #endregion

        /// <summary>
        /// Expects #AARRGGBB, as ColorToRgb writes it. For example, #FF1E90FF gives A 255, R 30, G
        /// 144, B 255. A shorter string makes Substring throw, and a non-hex pair makes Byte.Parse
        /// throw.
        /// </summary>
        public Color ColorFromRgb(string hex)
        {
            var a = Byte.Parse(hex.Substring(1, 2), NumberStyles.HexNumber);
            var r = Byte.Parse(hex.Substring(3, 2), NumberStyles.HexNumber);
            var g = Byte.Parse(hex.Substring(5, 2), NumberStyles.HexNumber);
            var b = Byte.Parse(hex.Substring(7, 2), NumberStyles.HexNumber);
            return Color.FromArgb(a, r, g, b);
        }

        /// <summary>
        /// The line style saved under its TypeDashStyle name, with the dash array the channel panel offers
        /// for it; a project saved without one gets the solid line.
        /// </summary>
        private static LineStyle LineStyleFromName(string name)
        {
            // An unknown style name makes Enum.Parse throw ArgumentException.
            var style = string.IsNullOrEmpty(name) ? TypeDashStyle.Solid : (TypeDashStyle)Enum.Parse(typeof(TypeDashStyle), name);
            // Dash arrays are measured in multiples of the stroke thickness. The solid case, 5
            // then 0, draws dashes with no gaps.
            var dashes = style == TypeDashStyle.Dash ? new DoubleCollection { 4, 4 }
                : style == TypeDashStyle.DashDot ? new DoubleCollection { 4, 4, 2, 4 }
                : style == TypeDashStyle.DashDotDot ? new DoubleCollection { 4, 4, 2, 4, 2, 4 }
                : style == TypeDashStyle.Dot ? new DoubleCollection { 2, 4 }
                : new DoubleCollection { 5, 0 };
            // Built on the task thread that loads the project and read on the UI thread: frozen, so any thread may read it.
            dashes.Freeze();
            return new LineStyle { StrokeDashArray = dashes, StrokeDashStyle = style };
        }

        public string ColorToRgb(Color color)
        {
            // X2 gives two uppercase hex digits for each component. For example, A 255, R 30, G
            // 144 and B 255 give #FF1E90FF, which ColorFromRgb reads back unchanged.
            return "#" + color.A.ToString("X2") + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
        }

    }
}
