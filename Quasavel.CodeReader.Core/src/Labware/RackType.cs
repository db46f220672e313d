/*
 * Describes one kind of labware rack: its identity, tube grid, whether it carries side and bottom
 * codes with their masks, EasyCode settings strings for labware and code reading and for their
 * cameras, the target device, and two reference picture strings. It is a plain property bag with
 * no validation. ReaderProfile reads EasyCodeLabwareSettings from each rack's RackType to build
 * its labware identification list.
 */
using System.Xml.Serialization;

namespace Quasavel.CodeReader.Core.Labware
{
    public class RackType
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public GridSize GridSize { get; set; }
        public string Manufacturer { get; set; }

        public bool HasSideCode { get; set; }
        public string SideCodeMask { get; set; }
        public bool HasBottomCode { get; set; }
        public string BottomCodeMask { get; set; }


        public string EasyCodeLabwareSettings { get; set; }
        public string EasyCodeCodeSettings { get; set; }

        public string EasyCodeLabwareCameraSettings { get; set; }
        public string EasyCodeCodeCameraSettings { get; set; }

        public TargetDeviceType TargetDevice { get; set; }

        public string CodeSettingsReferencePictureTopLeft { get; set; }
        public string CodeSettingsReferencePictureBottomRight { get; set; }

        /// <summary>
        /// Copy all data but defaults to another instance of RackType
        /// </summary>
        /// <param name="targetRack"></param>
        public void CopyTo(RackType targetRack)
        {
            // Every one of the sixteen properties is assigned, so a property added to the class
            // must be added here too. Strings are immutable and GridSize is a struct, so the
            // target shares nothing mutable with this instance; a null target throws
            // NullReferenceException.
            targetRack.BottomCodeMask = BottomCodeMask;
            targetRack.EasyCodeCodeCameraSettings = EasyCodeCodeCameraSettings;
            targetRack.EasyCodeCodeSettings = EasyCodeCodeSettings;
            targetRack.EasyCodeLabwareCameraSettings = EasyCodeLabwareCameraSettings;
            targetRack.EasyCodeLabwareSettings = EasyCodeLabwareSettings;
            targetRack.GridSize = GridSize;
            targetRack.HasBottomCode = HasBottomCode;
            targetRack.HasSideCode = HasSideCode;
            targetRack.Id = Id;
            targetRack.Manufacturer = Manufacturer;
            targetRack.Name = Name;
            targetRack.SideCodeMask = SideCodeMask;
            targetRack.TargetDevice = TargetDevice;
            targetRack.Version = Version;
            targetRack.CodeSettingsReferencePictureTopLeft = CodeSettingsReferencePictureTopLeft;
            targetRack.CodeSettingsReferencePictureBottomRight = CodeSettingsReferencePictureBottomRight;
        }
    }
}
