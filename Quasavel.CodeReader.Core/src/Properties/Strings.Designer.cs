namespace Quasavel.CodeReader.Core.Properties {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Quasavel.CodeReader.Core.Properties.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Codabar.
        /// </summary>
        public static string Barcode_Codabar {
            get {
                return ResourceManager.GetString("Barcode_Codabar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Code128.
        /// </summary>
        public static string Barcode_Code128 {
            get {
                return ResourceManager.GetString("Barcode_Code128", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Code39.
        /// </summary>
        public static string Barcode_Code39 {
            get {
                return ResourceManager.GetString("Barcode_Code39", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Code93.
        /// </summary>
        public static string Barcode_Code93 {
            get {
                return ResourceManager.GetString("Barcode_Code93", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to EAN 13.
        /// </summary>
        public static string Barcode_Ean13 {
            get {
                return ResourceManager.GetString("Barcode_Ean13", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 2/5 Industrial /Interleaved.
        /// </summary>
        public static string Barcode_Industrial25Interleave25 {
            get {
                return ResourceManager.GetString("Barcode_Industrial25Interleave25", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to MSI.
        /// </summary>
        public static string Barcode_Msi {
            get {
                return ResourceManager.GetString("Barcode_Msi", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PharmaCode.
        /// </summary>
        public static string Barcode_PharmaCode {
            get {
                return ResourceManager.GetString("Barcode_PharmaCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to RSS / RSS-14.
        /// </summary>
        public static string Barcode_RssRss14 {
            get {
                return ResourceManager.GetString("Barcode_RssRss14", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to UPC-A.
        /// </summary>
        public static string Barcode_UpcA {
            get {
                return ResourceManager.GetString("Barcode_UpcA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to UPC-E.
        /// </summary>
        public static string Barcode_UpcE {
            get {
                return ResourceManager.GetString("Barcode_UpcE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Expected code not detected..
        /// </summary>
        public static string Error_IDReader_Barcode_ExpectedCodeNotDetected {
            get {
                return ResourceManager.GetString("Error_IDReader_Barcode_ExpectedCodeNotDetected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Both bottom codes of the rack detected. The rack orientation is ambiguous..
        /// </summary>
        public static string Error_IDReader_BothBottomCodesDetected {
            get {
                return ResourceManager.GetString("Error_IDReader_BothBottomCodesDetected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Run canceled..
        /// </summary>
        public static string Error_IDReader_Profile_RunCanceled {
            get {
                return ResourceManager.GetString("Error_IDReader_Profile_RunCanceled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rack orientation undefined..
        /// </summary>
        public static string Error_IDReader_RackOrientation_Undefined {
            get {
                return ResourceManager.GetString("Error_IDReader_RackOrientation_Undefined", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to CSV file &apos;{0}&apos;.
        /// </summary>
        public static string ExportCsv_DisplayName {
            get {
                return ResourceManager.GetString("ExportCsv_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Discovery service started..
        /// </summary>
        public static string LogEntry_DiscoveryService_Started {
            get {
                return ResourceManager.GetString("LogEntry_DiscoveryService_Started", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SiLA service provider started..
        /// </summary>
        public static string LogEntry_Sila_Started {
            get {
                return ResourceManager.GetString("LogEntry_Sila_Started", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Simple XML-RPC listener started..
        /// </summary>
        public static string LogEntry_SimpleXmlRpc_Started {
            get {
                return ResourceManager.GetString("LogEntry_SimpleXmlRpc_Started", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Starting discovery service failed..
        /// </summary>
        public static string LogEntry_Starting_Discovery_Service_failed {
            get {
                return ResourceManager.GetString("LogEntry_Starting_Discovery_Service_failed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Starting SiLA service provider failed: .
        /// </summary>
        public static string LogEntry_Starting_SiLA_provider_failed {
            get {
                return ResourceManager.GetString("LogEntry_Starting_SiLA_provider_failed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Starting simple XML-RPC listener failed..
        /// </summary>
        public static string LogEntry_Starting_SimpleXmlRpc_failed {
            get {
                return ResourceManager.GetString("LogEntry_Starting_SimpleXmlRpc_failed", resourceCulture);
            }
        }
    }
}
