/*
 * Resolves the named placeholders used in export file names and carries the configured export
 * activities for a scanned document. ExportContext holds the document, the ExportActivities
 * settings and a lazily resolved culture, and answers placeholder keys such as RackCode, Date,
 * Time, DateTime, env and OutputDir. Each ExportActivity receives the context through Initialize
 * and forwards its placeholder lookups to it. ExportToFile turns its file and directory templates
 * into a full path, applies the directory and file-exists policies, and then calls the protected
 * Export overload with the chosen path and mode. ExportToTextFile opens that path as a stream with
 * its own encoding and culture and hands a TextWriter to subclasses.
 */
using Quasavel.CodeReader.Core.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using Quasavel.CodeReader.Data;
using Quasavel.CodeReader.Core.Export;

namespace Quasavel.CodeReader.Core
{
    /// <summary>
    /// Holds what all activities of one export share. Until Initialize has given an activity this
    /// context, that activity's placeholder lookups and FormatProvider return null.
    /// </summary>
    public class ExportContext
    {
        /// <summary>
        /// Replacement text used by every illegal-character cleanup in this file, both for the
        /// DateTime, Date and Time placeholder values and for whole file and directory names.
        /// Because it is static, a change affects all contexts at once.
        /// </summary>
        public static string ReplacementForIllegalCharsInFileName = "";

        /// <summary>
        /// Cached culture. It stays null until the FormatProvider getter or ResolveCultureInfo
        /// runs, and it changes afterwards only through another ResolveCultureInfo call.
        /// </summary>
        private IFormatProvider _formatProvider;

        #region Properties

        public ExportActivities Activities { get; set; }

        public CodeReaderDocument Document { get; set; }

        public IFormatProvider FormatProvider
        {
            get
            {
                if (_formatProvider == null)
                    ResolveCultureInfo();
                return _formatProvider;
            }
        }

        /// <summary>
        /// Is it allowed to show a dialog directly 
        /// </summary>
        public bool IsAllowedToShowErrorDialog { get; set; }
        #endregion


        /// <summary>
        /// Uses the current culture when Activities.FormatProviderName is null, and otherwise looks
        /// the name up with CultureInfo.GetCultureInfo, which throws CultureNotFoundException for
        /// an unknown name. Activities must be set before the first call, and the result is cached
        /// for FormatProvider.
        /// </summary>
        public CultureInfo ResolveCultureInfo()
        {
            CultureInfo cultureInfo = null;
            if (Activities.FormatProviderName == null)
                cultureInfo = CultureInfo.CurrentCulture;
            else
                cultureInfo = CultureInfo.GetCultureInfo(Activities.FormatProviderName);
            _formatProvider = cultureInfo;
            return cultureInfo;
        }

        /// <summary>
        /// Resolves an expression during runtime.
        /// </summary>
        /// <param name="formatProvider">Format provider, e.g. use in string.Format(formatProvider, "{0:" + fmt + "}", args..)</param>
        /// <param name="key">placeholder's name (i.e. part of string "{name:...[}")</param>
        /// <param name="fmt"> will be set to empty string, when the key consumed it ("env", "DateTime", "Date", "Time"). Do not change it otherwise.</param>
        /// <returns>Returns null, when value is unknown.</returns>
        public object ResolveExpression(IFormatProvider formatProvider, String key, ref String fmt)
        {
            // Keys are compared without case. For "env" the format part is the variable name, so
            // "{env:TEMP}" returns that environment variable, or null when it is not set. fmt is
            // then cleared so the caller does not apply it a second time as a format.
            if (String.Equals(@"env", key, StringComparison.OrdinalIgnoreCase))
            {
                String envVar = Environment.GetEnvironmentVariable(fmt);
                fmt = "";
                return envVar;
            }
            if (String.Equals(@"DateTime", key, StringComparison.OrdinalIgnoreCase))
            {
                // Without a document the current time is used. With one, the document's creation
                // time is used, so all date and time placeholders of one export show the same
                // moment.
                DateTime dt = (Document == null) ? DateTime.Now : Document.DocumentProperties.DateCreated;
                // fmt is used as a .NET date format, for example "yyyyMMdd-HHmm". The result is
                // then cleaned like a file name because it ends up in file names.
                String value = string.Format(formatProvider, "{0:" + fmt + "}", dt);
                fmt = "";
                value = Utils.FileNameValidator.ReplaceIllegalCharsInFileName(value, ReplacementForIllegalCharsInFileName);
                return value;
            }
            // RackCode leaves fmt untouched, so the caller still formats the returned string. A
            // missing document gives the text "SampleRackCode", while a document without
            // identification or without a rack code gives an empty string.
            if (String.Equals(@"RackCode", key, StringComparison.OrdinalIgnoreCase))
            {
                if (Document == null)
                    return "SampleRackCode";
                if (Document.CodeIdentification == null)
                    return "";
                Code code = Document.CodeIdentification.RackCode;
                if (code == null)
                    return "";
                return code.CodeValue;
            }
            // Date and Time ignore fmt and always use the fixed patterns yyyyMMdd and HHmmss;
            // clearing fmt keeps it from being applied afterwards.
            if (String.Equals(@"Date", key, StringComparison.OrdinalIgnoreCase))
            {
                DateTime dt = (Document == null) ? DateTime.Now : Document.DocumentProperties.DateCreated;
                String value = dt.ToString(@"yyyyMMdd", formatProvider);
                fmt = "";
                value = Utils.FileNameValidator.ReplaceIllegalCharsInFileName(value, ReplacementForIllegalCharsInFileName);
                return value;
            }
            if (String.Equals(@"Time", key, StringComparison.OrdinalIgnoreCase))
            {
                DateTime dt = (Document == null) ? DateTime.Now : Document.DocumentProperties.DateCreated;
                String value = dt.ToString(@"HHmmss", formatProvider);
                fmt = "";
                value = Utils.FileNameValidator.ReplaceIllegalCharsInFileName(value, ReplacementForIllegalCharsInFileName);
                return value;
            }
            // Unlike the date keys, the output directory is returned as it is, without file-name
            // cleanup.
            if (String.Equals(@"OutputDir", key, StringComparison.InvariantCultureIgnoreCase)) {
                return Controller.OutputDir;
            }
            // Null tells the caller that the key is unknown.
            return null;
        }
    }

    namespace Export
    {
        /// <summary>
        /// Base class of all export activities.
        /// </summary>
        [Serializable]
        [System.Xml.Serialization.XmlInclude(typeof(ExportTxt))]
        [System.Xml.Serialization.XmlInclude(typeof(ExportToDatabase))]
        [System.Xml.Serialization.XmlInclude(typeof(ExportToFile))]
        [System.Xml.Serialization.XmlInclude(typeof(ExportToTextFile))]
        [System.Xml.Serialization.XmlInclude(typeof(ExportCsv))]
        [System.Xml.Serialization.XmlInclude(typeof(ExportXml))]
        [System.Xml.Serialization.XmlInclude(typeof(RenderRazorTemplate))]
        [System.Xml.Serialization.XmlInclude(typeof(StartProcess))]
        [System.Xml.Serialization.XmlInclude(typeof(ExportPicture))]
        public abstract class ExportActivity : MicroMvvm.ObservableObject
        {
            private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
            /// <summary>
            /// Cancellation is a state, not an exception. An Export implementation sets it through
            /// SetActionCanceled and returns, and the caller reads IsCanceled and CanceledReason
            /// afterwards. The state stays set until ResetCancelation runs.
            /// </summary>
            private bool _actionCanceled;
            private String _actionCanceledReason;

            public abstract String DisplayName { get; }

            public abstract void Export();

            /// <summary>
            /// Not serialized with the activity settings; it is attached only at run time through
            /// Initialize.
            /// </summary>
            [System.Xml.Serialization.XmlIgnore]
            public ExportContext ExportContext { get; private set; }

            public bool Disabled { get; set; }

            /// <summary>
            /// Returns null until Initialize has set a context. ExportToTextFile overrides this to
            /// prefer its own culture.
            /// </summary>
            public virtual IFormatProvider FormatProvider
            {
                get
                {
                    if (ExportContext == null)
                        return null;
                    return ExportContext.FormatProvider;
                }
            }

            /// <summary>
            /// Stores the context used by FormatProvider and ResolveExpression. The overrides in
            /// this file call it first and then reset their own cached state.
            /// </summary>
            public virtual void Initialize(ExportContext exportContext)
            {
                ExportContext = exportContext;
            }

            [System.Xml.Serialization.XmlIgnore]
            public bool IsCanceled
            {
                get { return _actionCanceled; }
            }

            [System.Xml.Serialization.XmlIgnore]
            public String CanceledReason
            {
                get { return _actionCanceledReason; }
            }

            /// <summary>
            /// The reason is trimmed before it is logged and stored.
            /// </summary>
            public void SetActionCanceled(String reason)
            {
                reason = reason.Trim();
                Log.Debug("SetActionCanceled() reason='{0}'", reason);
                _actionCanceledReason = reason;
                _actionCanceled = true;
            }

            public void ResetCancelation()
            {
                _actionCanceled = false;
                _actionCanceledReason = null;
            }

            /// <summary>
            /// Virtual hook handed to NamedParameterStringFormat as the placeholder resolver;
            /// without a context every key resolves to null.
            /// </summary>
            public virtual object ResolveExpression(IFormatProvider formatProvider, String key, ref String fmt)
            {
                if (ExportContext == null)
                    return null;
                return ExportContext.ResolveExpression(formatProvider, key, ref fmt);
            }

            /// <summary>
            /// Resolves all named placeholders of the given format, e.g. "{RackCode}-{Date}".
            /// </summary>
            public String ResolveNamedFormat(String namedFormat)
            {
                // A null template yields an empty string. Otherwise each placeholder is resolved
                // through the virtual ResolveExpression with this activity's FormatProvider, so
                // "{RackCode}-{Date}" becomes the rack code, a dash and the eight-digit date.
                if (namedFormat == null)
                    return "";
                StringBuilder sb = new StringBuilder();
                NamedParameterStringFormat.AppendNamedFormat(sb, FormatProvider, namedFormat, ResolveExpression);
                return sb.ToString();
            }
        }

        public class ExportToDatabase : ExportActivity
        {
            public override void Initialize(ExportContext exportContext)
            {
                base.Initialize(exportContext);
            }

            /// <summary>
            /// Always throws NotSupportedException, as does reading DisplayName, so this activity
            /// type can be listed for serialization but cannot be run or displayed.
            /// </summary>
            public override void Export()
            {
                throw new NotSupportedException("Export to database is not supported.");
            }

            public override string DisplayName
            {
                get { throw new NotSupportedException("Export to database is not supported."); }
            }
        }

        /// <summary>
        /// Serializable list of configured activities, together with the culture and character set
        /// names stored alongside them.
        /// </summary>
        public class ExportActivities : MicroMvvm.ObservableObject
        {
            #region Properties
            [System.Xml.Serialization.XmlAttribute]
            private ObservableCollection<ExportActivity> _activitiesCollection;

            public ObservableCollection<ExportActivity> ActivitiesCollection
            {
                get { return _activitiesCollection; }
                set
                {
                    // The property notification is raised only when SetField reports a change.
                    bool changed = SetField(ref _activitiesCollection, value, () => ActivitiesCollection);
                    if (changed)
                    {
                        _activitiesCollection = value;
                        RaisePropertyChanged("ActivitiesCollection");
                    }
                }
            }

            /// <summary>
            /// The (optional) format provider name.
            /// </summary>
            public string FormatProviderName { get; set; }

            public string CharacterSet { get; set; }

            #endregion

            /// <summary>
            /// The collection starts empty rather than null.
            /// </summary>
            public ExportActivities()
            {
                ActivitiesCollection = new ObservableCollection<ExportActivity>();
            }
        }


        /// <summary>
        /// Class holds the data of a single data item (row in the export panel) which maps the data extracted from the codes to properties specified by <c>ColumnInfo</c>.
        /// </summary>
        class CodeDataItem
        {
            /// <summary>
            /// Values that one export row is built from: the scan time, the rack code and the tube
            /// code of that row.
            /// </summary>
            public DateTime ScanDateTime;
            public Code RackCode;
            public Code CurrentTubeCode;
        }

        /// <summary>
        /// Picks one column value out of a row.
        /// </summary>
        internal delegate object FieldSelectorDelegate(CodeDataItem codeDataItem);

        /// <summary>
        /// Pairs a field selector with the format string applied to its value.
        /// </summary>
        class SelectorInfo
        {
            internal FieldSelectorDelegate FieldSelector;
            internal String ValueFormat;
        }

        /// <summary>
        /// Serializable description of one export column: a header name, the name of the value
        /// selector that supplies its data, and an optional format.
        /// </summary>
        public class ColumnInfo : MicroMvvm.ObservableObject
        {
            /// <summary>
            /// Shared lookup whose values are selector names such as those below.
            /// ValueSelectorKeyValuePair searches it by value, so it must be filled before that
            /// getter runs with a non-empty ValueSelector.
            /// </summary>
            [System.Xml.Serialization.XmlIgnore]
            public static Dictionary<string, string> ValueSelectorCollection { get; set; }

            #region Well known column info value selector names
            public const string ValueSelectorName_Date = "Date";
            public const string ValueSelectorName_RackCode = "RackCode";

            public const string ValueSelectorName_TubePositionText = "TubePositionText";

            public const string ValueSelectorName_TubePositionNumber = "TubePositionNumber";

            public const string ValueSelectorName_TubeCode = "TubeCode";

            public const string ValueSelectorName_TubeError = "TubeError";

            public const string ValueSelectorName_TubeErrorMessage = "TubeErrorMessage";

            #endregion

            public String ColumnName
            {
                get { return _columnName; }
                set { base.SetField(ref _columnName, value, "ColumnName"); }
            }

            public String ValueSelector
            {
                get { return _valueSelector; }
                set { base.SetField(ref _valueSelector, value, "ValueSelector"); }
            }

            public String ValueFormat
            {
                get { return _valueFormat; }
                set { base.SetField(ref _valueFormat, value, "ValueFormat"); }
            }

            [System.Xml.Serialization.XmlIgnore]
            public KeyValuePair<string, string> ValueSelectorKeyValuePair
            {
                // The pair is looked up again from ValueSelector on each read; if no entry has
                // that value, FirstOrDefault yields the default pair with a null key and value.
                // With an empty ValueSelector, the last stored pair is returned.
                get {
                    if (!String.IsNullOrEmpty(ValueSelector))
                        _valueSelectorKeyValuePair = ValueSelectorCollection.FirstOrDefault(x => x.Value.Equals(ValueSelector));
                    return _valueSelectorKeyValuePair;
                }
                // Setting the pair also sets ValueSelector to the pair's value, so the pair and
                // the serialized selector name stay in step.
                set
                {
                    _valueSelectorKeyValuePair = value;
                    ValueSelector = value.Value;
                }
            }

            /// <summary>
            /// Copies only the three serialized strings; the selector pair is rebuilt from
            /// ValueSelector when it is read.
            /// </summary>
            public ColumnInfo Clone()
            {
                return new ColumnInfo
                {
                    ColumnName = this.ColumnName,
                    ValueSelector = this.ValueSelector,
                    ValueFormat = this.ValueFormat
                };
            }

            private string _valueSelector;
            private string _columnName;
            private String _valueFormat;
            private KeyValuePair<string, string> _valueSelectorKeyValuePair;
        }

        /// <summary>
        /// Base for activities that write one file. Export resolves the path and the write mode,
        /// and subclasses receive them through the protected Export overload and the FilePath and
        /// FileMode properties.
        /// </summary>
        public abstract class ExportToFile : ExportActivity
        {
            private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
            private String _outputFileName;
            private String _outputDirectoryName;

            /// <summary>
            /// File name can be a named format e.g. "{RackCode}-{Date}-{Time}.csv"
            /// </summary>
            public String OutputFileName
            {
                get { return _outputFileName; }
                // Raises DisplayName rather than OutputFileName, so anything bound to the display
                // name refreshes when the file name changes.
                set { _outputFileName = value; RaisePropertyChanged("DisplayName"); }
            }

            public String OutputDirectoryName
            {
                get { return _outputDirectoryName; }
                set { _outputDirectoryName = value; RaisePropertyChanged("OutputDirectoryName"); }
            }

            public DirectoryNotExistsAction ActionOnDirectoryNotExists { get; set; }

            public FileExistsAction ActionOnFileExists { get; set; }

            /// <summary>
            /// Resolves the configured templates with this activity's culture and placeholder
            /// lookup.
            /// </summary>
            public String ResolveFilePath()
            {
                return ResolveFilePath(OutputFileName, OutputDirectoryName, this.FormatProvider, this.ResolveExpression);
            }

            /// <param name="outputFileName">e.g. "{RackCode}.xml"</param>
            /// <param name="outputDirectoryName">"" or e.g. "MyTest" or "C:\Temp\MyTest". Added in front of file name.</param>
            /// <param name="formatProvider">IFormatProvider e.g. System.Globalization.CultureInfo.InvariantCulture</param>
            /// <param name="resolveExpression">delegate for: object ResolveExpression(IFormatProvider fmt, String key, ref String fmt)</param>
            public static String ResolveFilePath(String outputFileName, String outputDirectoryName, IFormatProvider formatProvider, NamedParameterStringFormat.ResolveExpressionDelegate resolveExpression)
            {
                // File name and directory name may contain named format placeholders
                String outFileName = (outputFileName == null) ? "" : outputFileName;
                // Null templates are treated as empty, so the formatter always receives a string.
                String outDirName = (outputDirectoryName == null) ? "" : outputDirectoryName;

                StringBuilder sb = new StringBuilder();
                // The directory and file name templates are expanded separately through the same
                // StringBuilder, which is cleared between the two.
                NamedParameterStringFormat.AppendNamedFormat(sb, formatProvider, outDirName, resolveExpression);
                outDirName = sb.ToString();

                sb.Clear();
                NamedParameterStringFormat.AppendNamedFormat(sb, formatProvider, outFileName, resolveExpression);
                outFileName = sb.ToString();

                // Validate file path and replace illegal chars (all platforms)
                outFileName = Utils.FileNameValidator.ReplaceIllegalCharsInFileName(outFileName, ExportContext.ReplacementForIllegalCharsInFileName);
                // The directory uses the path variant of the cleanup because it may hold several
                // path parts, such as "C:\Temp\MyTest".
                outDirName = Utils.FileNameValidator.ReplaceIllegalCharsInPath(outDirName, ExportContext.ReplacementForIllegalCharsInFileName);

                // some guard functions to avoid saving results in white space
                String filePath = "";
                // A rooted file name wins and the directory is ignored. Example: file
                // "{RackCode}.csv" with directory "Out" and rack code R1 becomes "Out\R1.csv",
                // which is still relative and is then placed under Controller.OutputDir. With the
                // file name "C:\Data\x.csv", the directory is dropped.
                if (System.IO.Path.IsPathRooted(outFileName)) // Note: Did not check "\Dir1\" !!
                {
                    filePath = outFileName;
                }
                else
                {
                    filePath = System.IO.Path.Combine(outDirName, outFileName);
                }
                // Relative results are anchored at Controller.OutputDir rather than the working
                // directory; an empty result stays empty.
                if (!string.IsNullOrEmpty(filePath) && !System.IO.Path.IsPathRooted(filePath))
                {
                    filePath = System.IO.Path.Combine(Controller.OutputDir, filePath);
                }

                return filePath;
            }

            public override object ResolveExpression(IFormatProvider formatProvider, String key, ref String fmt)
            {
                return base.ResolveExpression(formatProvider, key, ref fmt);
            }

            /// <summary>
            /// Result of the last Export run, read by subclasses. It is cleared by Initialize and
            /// not serialized.
            /// </summary>
            [System.Xml.Serialization.XmlIgnore]
            public String FilePath { get; protected set; }

            [System.Xml.Serialization.XmlIgnore]
            public System.IO.FileMode FileMode { get; protected set; }

            public override void Initialize(ExportContext exportContext)
            {
                base.Initialize(exportContext);
                FilePath = null;
                FileMode = default(System.IO.FileMode);
            }

            /// <summary>
            /// The order of steps matters. The path is resolved and made absolute, then the
            /// directory policy runs. Next, the file-exists policy may cancel, change the path or
            /// switch to append. Only then are FilePath and FileMode set for the subclass's Export
            /// overload. A cancel returns before any file is opened.
            /// </summary>
            public override void Export()
            {
                Log.Debug("> Export()");
                // Resolve full path
                String filePath = ResolveFilePath();
                // GetFullPath also resolves a relative Controller.OutputDir against the working
                // directory.
                String fullFilePath = System.IO.Path.GetFullPath(filePath);
                Log.Debug(@"FullFilePath='{0}'", fullFilePath);

                // check output directory (if not, create it)
                String directory = System.IO.Path.GetDirectoryName(fullFilePath);
                // GetDirectoryName returns null for a root path, which skips this check. Any
                // action other than Cancel creates the missing directory, including missing parent
                // directories.
                if (directory != null && !System.IO.Directory.Exists(directory))
                {
                    Log.Debug(@"Directory does not exist.");
                    if (ActionOnDirectoryNotExists == DirectoryNotExistsAction.Cancel)
                    {
                        SetActionCanceled(string.Format(@"Directory does not exists: '{0}'", directory));
                        return;
                    }
                    else
                    {
                        System.IO.Directory.CreateDirectory(directory);
                    }
                }

                // check output file (if it exists, replace or append depending on file-exists-policy)
                System.IO.FileMode fileMode = System.IO.FileMode.Create;
                // Create is the default for a new file, so an existing file is appended to only
                // when the policy or the user chooses Append.
                if (System.IO.File.Exists(fullFilePath))
                {
                    switch (ActionOnFileExists)
                    {
                        case FileExistsAction.Cancel:
                            SetActionCanceled(string.Format(@"File exists: '{0}'", fullFilePath));
                            return;
                        case FileExistsAction.Append:
                            fileMode = System.IO.FileMode.Append;
                            break;
                        case FileExistsAction.Replace:
                            fileMode = System.IO.FileMode.Create;
                            break;
                        // The mode stays Create, but the file is written under the name returned
                        // by NextAvailableFilename.
                        case FileExistsAction.NewFileWithUniqueNumber:
                            fullFilePath = Utils.UniqueFileNameBuilder.NextAvailableFilename(fullFilePath);
                            Log.Debug(@"NewFileWithUniqueNumber: FullFilePath='{0}'", fullFilePath);
                            break;
                        case FileExistsAction.UserIntervention:
                            // When dialogs are not allowed, this throws a plain Exception rather
                            // than canceling, so the caller sees an error instead of IsCanceled.
                            if (!ExportContext.IsAllowedToShowErrorDialog)
                            {
                                throw new Exception("File exists. User intervention disabled. Export canceled.");
                            }
                            IFileExistsAction dialogService = Utils.ServiceContainer.Instance.GetService<IFileExistsAction>();
                            // A missing dialog service is treated like a user cancel, with a
                            // shorter reason.
                            if (dialogService == null)
                            {
                                SetActionCanceled("File exists");
                                return;
                            }

                            // The dialog may return a different path. For Replace and Append that
                            // path replaces the resolved one, and for NewFileWithUniqueNumber it
                            // is the starting point of the unique-name search.
                            FileExistsUserAction fileExistsUserAction = dialogService.UserIntervention(fullFilePath);
                            switch (fileExistsUserAction.Action)
                            {
                                case FileExistsAction.Replace:
                                    fileMode = System.IO.FileMode.Create;
                                    fullFilePath = fileExistsUserAction.FilePath;
                                    break;
                                case FileExistsAction.Append:
                                    fileMode = System.IO.FileMode.Append;
                                    fullFilePath = fileExistsUserAction.FilePath;
                                    break;
                                case FileExistsAction.NewFileWithUniqueNumber:
                                    fullFilePath = Utils.UniqueFileNameBuilder.NextAvailableFilename(fileExistsUserAction.FilePath);
                                    Log.Debug(@"NewFileWithUniqueNumber: FullFilePath='{0}'", fullFilePath);
                                    break;
                                case FileExistsAction.Cancel:
                                    SetActionCanceled("File exists, export canceled by user");
                                    return;
                                // A dialog answer of UserIntervention is not a decision and throws
                                // InvalidOperationException.
                                case FileExistsAction.UserIntervention:
                                    throw new System.InvalidOperationException();
                                default:
                                    throw new ArgumentOutOfRangeException();
                            }
                            break;
                        default:
                            throw new System.ComponentModel.InvalidEnumArgumentException("ActionOnFileExists", (int)ActionOnFileExists, typeof(FileExistsAction));
                    }
                }

                // Set properties for sub class (and sub-sub class)
                FilePath = fullFilePath;
                // Set before the call, so subclasses can read FilePath and FileMode as well as the
                // arguments.
                FileMode = fileMode;

                Log.Debug("  FilePath: '{0}'", FilePath);
                Log.Debug("  FileMode: '{0}'", FileMode);

                // Run Export method, note FilePath and FileMode properties were set before
                Export(FilePath, (fileMode == System.IO.FileMode.Append));
                Log.Debug("< Export()");
            }

            /// <summary>
            /// Empty by default; subclasses write the file here. append is true only when FileMode
            /// is Append.
            /// </summary>
            protected virtual void Export(String fullFilePath, bool append)
            {
            }
        }

        /// <summary>
        /// Text-file export with its own culture and encoding. Its Export overload opens the file
        /// stream in the chosen mode and passes a culture-aware writer to the TextWriter overload
        /// that subclasses implement.
        /// </summary>
        public abstract class ExportToTextFile : ExportToFile
        {
            private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
            /// <summary>
            /// A null name means no own culture, so FormatProvider falls back to the context's
            /// culture, which is the current culture only when the context has no name either. The
            /// empty name selects the invariant culture through CultureInfo.GetCultureInfo.
            /// </summary>
            public static readonly String FormatProviderNameCurrentCulture = null;
            public static readonly String FormatProviderNameInvariantCulture = string.Empty;
            /// <summary>
            /// Set once ResolveCultureInfo has run. The FormatProviderName setter clears it, so the
            /// next FormatProvider read resolves the new name.
            /// </summary>
            private bool _formatProviderResolved;
            private String _formatProviderName;
            private Encoding _encoding;
            private IFormatProvider _formatProvider;

            public String FormatProviderName
            {
                get { return _formatProviderName; }
                set { _formatProviderName = value; _formatProviderResolved = false; }
            }

            /// <summary>
            /// Optional character set (name of code page, e.g. "Unicode").
            /// </summary>
            public String CharacterSet { get; set; }


            public override object ResolveExpression(IFormatProvider formatProvider, String key, ref String fmt)
            {
                return base.ResolveExpression(formatProvider, key, ref fmt);
            }


            #region System.IFormatProvider _formatProvider, Encoding _encoding

            /// <summary>
            /// Unlike ExportContext.ResolveCultureInfo, a null name yields null here instead of the
            /// current culture, which makes FormatProvider fall back to the context.
            /// </summary>
            public CultureInfo ResolveCultureInfo()
            {
                CultureInfo cultureInfo = null;
                if (FormatProviderName != null)
                    cultureInfo = CultureInfo.GetCultureInfo(FormatProviderName);
                _formatProvider = cultureInfo;
                _formatProviderResolved = true;
                return cultureInfo;
            }

            /// <summary>
            /// Matches the names listed here without case; any other name goes to
            /// Encoding.GetEncoding, which throws for an unknown name. Empty, "utf8" and "utf8-bom"
            /// all give UTF-8 without a byte order mark; among the UTF-8 names only "utf8+bom"
            /// writes one. These UTF-8 encoders throw on invalid characters instead of replacing
            /// them.
            /// </summary>
            public Encoding ResolveEncoding()
            {
                if (String.IsNullOrEmpty(CharacterSet))
                {
                    _encoding = new UTF8Encoding(false, true);
                }
                else if (0 == string.Compare("default", CharacterSet, StringComparison.OrdinalIgnoreCase))
                {
                    _encoding = Encoding.Default;
                }
                else if (0 == string.Compare("utf8", CharacterSet, StringComparison.OrdinalIgnoreCase))
                {
                    _encoding = new UTF8Encoding(false, true);
                }
                else if (0 == string.Compare("utf8-bom", CharacterSet, StringComparison.OrdinalIgnoreCase))
                {
                    _encoding = new UTF8Encoding(false, true);
                }
                else if (0 == string.Compare("utf8+bom", CharacterSet, StringComparison.OrdinalIgnoreCase))
                {
                    _encoding = new UTF8Encoding(true, true);
                }
                else if (0 == string.Compare("ascii", CharacterSet, StringComparison.OrdinalIgnoreCase))
                {
                    _encoding = Encoding.ASCII;
                }
                else if (0 == string.Compare("unicode", CharacterSet, StringComparison.OrdinalIgnoreCase))
                {
                    _encoding = Encoding.Unicode;
                }
                else if (0 == string.Compare("unicode-bom", CharacterSet, StringComparison.OrdinalIgnoreCase))
                {
                    // Both explicit unicode variants are little-endian UTF-16. "unicode-bom"
                    // writes no byte order mark, while "unicode+bom" and plain "unicode" write
                    // one.
                    _encoding = new UnicodeEncoding(false, false);
                }
                else if (0 == string.Compare("unicode+bom", CharacterSet, StringComparison.OrdinalIgnoreCase))
                {
                    _encoding = new UnicodeEncoding(false, true);
                }
                else if (0 == string.Compare("BigEndianUnicode", CharacterSet, StringComparison.OrdinalIgnoreCase))
                {
                    _encoding = Encoding.BigEndianUnicode;
                }
                else
                {
                    _encoding = Encoding.GetEncoding(CharacterSet);
                }
                return _encoding;
            }

            /// <summary>
            /// Resolved lazily on first use. Export calls ResolveEncoding directly, so a
            /// CharacterSet change after Initialize still takes effect when the file is written.
            /// </summary>
            protected Encoding Encoding
            {
                get
                {
                    if (_encoding == null)
                        ResolveEncoding();
                    return _encoding;
                }
            }
            #endregion

            /// <summary>
            /// Resolves the own culture once per name change; if that gives null, the context's
            /// culture is used.
            /// </summary>
            public override IFormatProvider FormatProvider
            {
                get
                {
                    if (!_formatProviderResolved)
                    {
                        ResolveCultureInfo();
                        _formatProviderResolved = true;
                    }
                    if (_formatProvider != null)
                        return _formatProvider;
                    return base.FormatProvider;
                }
            }

            /// <summary>
            /// Clears the cached culture and encoding and resolves both at once, so an unknown
            /// culture or character set name throws here, before any file is opened.
            /// </summary>
            public override void Initialize(ExportContext exportContext)
            {
                base.Initialize(exportContext);
                _encoding = null;
                _formatProvider = null;
                ResolveCultureInfo();
                ResolveEncoding();
            }

            /// <param name="writer"></param>
            /// <param name="append">This parameter is redundant with FileMode.</param>
            protected virtual void Export(System.IO.TextWriter writer, bool append)
            {
            }

            /// <summary>
            /// ExportToFile.Export calls this after FilePath and FileMode are set. FileShare.Read
            /// lets other readers open the file while it is being written.
            /// </summary>
            protected override void Export(string fullFilePath, bool append)
            {
                Log.Debug("Export with FileStream");
                using (System.IO.FileStream fs = System.IO.File.Open(fullFilePath, FileMode, System.IO.FileAccess.Write, System.IO.FileShare.Read))
                {
                    // The writer is built with the encoding resolved again from CharacterSet and
                    // with this activity's FormatProvider.
                    using (System.IO.StreamWriter writer = new Utils.FormattingStreamWriter(fs, ResolveEncoding(), FormatProvider))
                    {
                        // The append flag repeats what FileMode already tells the subclass.
                        Export(writer, (FileMode == System.IO.FileMode.Append));
                        writer.Close();
                    }
                }
            }
        }
    }   // ~namespace Export
}
