/*
 * Presents a port's details as the five string columns of InfoListViewItem: port name, device
 * name, serial number, firmware version and Bluetooth status. Setting BluetoothMode or DeviceType
 * stores the enum value and also writes a localised text into the matching column, so the list
 * shows text while the enum stays readable.
 */
using BrightIdeasSoftware;
using RenvaVio.ProgrammerWorkerModel;
using RenvaVio.ResourceModel.Strings;
using RenvaVio.NorvebexModel;

namespace RenvaVio.InfoListViewModel
{
    class PortInfoListViewItem : InfoListViewItem
    {
        Norvebex.EBluetoothMode bluetoothMode;
        ProgrammerWorker.ProgressParameter.EDeviceType deviceType;

        public PortInfoListViewItem() { }

        public string PortName
        {
            get { return Column1; }
            set { Column1 = value; }
        }

        public Norvebex.EBluetoothMode BluetoothMode
        {
            get
            {
                return bluetoothMode;
            }
            set
            {
                bluetoothMode = value;

                // Only the three listed modes write a status text; any other value leaves column 5
                // as it was, which starts as the empty string from the base constructor.
                switch(bluetoothMode)
                {
                    case Norvebex.EBluetoothMode.EBM_UNKNOWN :
                        BluetoothStatus = SRGeneral.Unknown;
                        break;

                    case Norvebex.EBluetoothMode.EBM_DISABLED :
                        BluetoothStatus = SRGeneral.Disabled;
                        break;

                    case Norvebex.EBluetoothMode.EBM_ENABLED :
                        BluetoothStatus = SRGeneral.Enabled;
                        break;
                }
            }
        }

        public ProgrammerWorker.ProgressParameter.EDeviceType DeviceType
        {
            get
            {
                return deviceType;
            }
            set
            {
                deviceType = value;

                // Only blank and programmed devices get a name; any other device type leaves
                // column 2 unchanged.
                switch ( deviceType )
                {
                    case ProgrammerWorker.ProgressParameter.EDeviceType.ED_BLANK:
                        deviceName = SRGeneral.BlankDevice;
                        break;

                    case ProgrammerWorker.ProgressParameter.EDeviceType.ED_PROGRAMMED:
                        deviceName = SRGeneral.NorvebexDevice;
                        break;
                }
            }
        }

        public string DeviceName
        {
            get { return Column2; }
        }

        /// <summary>
        /// DeviceName has no public setter; this private setter is how DeviceType writes column 2.
        /// </summary>
        private string deviceName
        {
            set { Column2 = value; }
        }

        public string SerialNumber
        {
            get { return Column3; }
            set { Column3 = value; }
        }

        public string FirmwareVersion
        {
            get { return Column4; }
            set { Column4 = value; }
        }

        /// <summary>
        /// Setting this directly does not change BluetoothMode, and the next BluetoothMode set
        /// overwrites it for the three known modes.
        /// </summary>
        public string BluetoothStatus
        {
            get { return Column5; }
            set { Column5 = value; }
        }
    }
}
