/*
 * Observable set of code-reading options shared by the bottom, side and tube settings types: an
 * on/off detection flag plus mask, reading-mode and preprocessing-mode strings. Each setter goes
 * through SetField, which stores the value and notifies listeners. ReaderProfile listens to these
 * notifications on each rack's three settings objects to mark the profile modified.
 */
using MicroMvvm;

namespace Quasavel.CodeReader.Core
{
    public class CodeSettings : ObservableObject
    {
        #region fields
        private bool _isCodeDetectionEnabled;
        private string _codeMask;
        private string _advancedReadingMode;
        private string _preprocessingMode;      
        #endregion

        #region properties      
        public bool CodeDetectionEnabled
        {
            get { return _isCodeDetectionEnabled; }
            set { SetField(ref _isCodeDetectionEnabled, value, () => CodeDetectionEnabled); }
        }

        public string CodeMask
        {
            get { return _codeMask; }
            set { SetField(ref _codeMask, value, ()=> CodeMask); }
        }

        public string AdvancedReadingMode
        {
            get { return _advancedReadingMode; }
            set { SetField(ref _advancedReadingMode, value, () => AdvancedReadingMode); }
        }

        public string PreprocessingMode
        {
            get { return _preprocessingMode; }
            set { SetField(ref _preprocessingMode, value, () => PreprocessingMode); }
        }
        #endregion
    }
}
