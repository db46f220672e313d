/*
 * Extends the common code options with a list of code type names and a checksum mode for side
 * codes; the list starts empty rather than null.
 */
using System.Collections.Generic;
using MicroMvvm;

namespace Quasavel.CodeReader.Core
{
    public class SideCodeSettings : CodeSettings
    {
        #region Fields
        private List<string> _codeTypes;
        private BarcodeChecksumMode _barcodeChecksum; 
        #endregion

        public SideCodeSettings()
        {
            _codeTypes = new List<string>();
        }

        #region properties      

        /// <summary>
        /// Some code types can get combined in ambigous situation
        /// </summary>
        public List<string> CodeTypes
        {
            get { return _codeTypes; }
            set
            {
                // Assigns without an equality check, so every assignment raises CodeTypes, while
                // edits made inside the list raise nothing.
                _codeTypes = value;
                RaisePropertyChanged("CodeTypes");
            }
        }

        public BarcodeChecksumMode BarcodeChecksum
        {
            get { return _barcodeChecksum; } 
            set { SetField(ref _barcodeChecksum, value, () => BarcodeChecksum); }
        }
        #endregion
    }
}
