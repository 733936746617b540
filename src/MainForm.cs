/*
 * Drives a device programmer from one window: a toolbar starts search, erase, program, time-sync
 * and Bluetooth actions on the device selected in a tree list, and a status bar shows progress and
 * offers cancel. Each action builds a ProgrammerWorker.StartParameter and runs the shared worker
 * asynchronously. The worker reports back through ProgrammerProgressChanged and
 * ProgrammerCompleted, which fill the device list, move the progress bar and chain follow-up
 * steps. Erase and reboot runs end by starting a new search, and a successful program run closes
 * the form and starts a fresh instance that searches on launch. Button responsiveness is
 * recomputed from the worker's busy state and the selected device's type after each operation
 * start, each completion and each selection change.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using BrightIdeasSoftware;

using RenvaVio.ResourceModel.Strings;
using RenvaVio.StatusBarModel;
using RenvaVio.ToolStripExtraModel;
using RenvaVio.ProgrammerWorkerModel;
using RenvaVio.InfoListViewModel;
using RenvaVio.CommandLineModel;
using RenvaVio.IniFileModel;
using RenvaVio.AboutModel;
using RenvaVio.MessageBoxModel;
using RenvaVio.BluetoothModel;

namespace RenvaVio
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// One worker shared by every operation; its IsBusy value gates all toolbar buttons and the
        /// tree list.
        /// </summary>
        private ProgrammerWorker programmerWorker = new ProgrammerWorker();
        /// <summary>
        /// Rows bound to the tree list; a search empties it and ProgrammerProgressChanged appends
        /// one PortInfoListViewItem per reported device.
        /// </summary>
        private List<InfoListViewItem> infoList = new List<InfoListViewItem>();
        private List<InfoListViewItem> infoListBackup = new List<InfoListViewItem>();
        private bool silentExit = false;
        /// <summary>
        /// Set only after a successful program run; makes FormClosing skip the exit confirmation
        /// and launch a new instance.
        /// </summary>
        private bool restart = false;
        /// <summary>
        /// Set by the erase-and-program button; checked and cleared when the next search completes,
        /// which then starts programming the first device found.
        /// </summary>
        private bool performEraseProgramCycle = false;

        private static MainForm instance = null;

        /// <summary>
        /// Lazily creates the form on first access and returns that same object afterwards; the
        /// public constructor can still create other instances.
        /// </summary>
        public static MainForm Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new MainForm();
                }
                return instance;
            }
        }

        public MainForm()
        {
            InitializeComponent();
            // Caption comes from the assembly's product name, replacing the designer text.
            this.Text = Application.ProductName;
        }

        /// <summary>
        /// The user's documents folder; used as the default for the remembered binary path and
        /// compared against it to tell whether a file was ever chosen.
        /// </summary>
        public static string DefaultBinaryPath
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
        }

        /// <summary>
        /// Restores the window position, hides progress and cancel, wires the toolbar and list, and
        /// optionally starts a search right away.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            // Stored as "x, y"; the default "-1, -1" fails the non-negative check below, so the
            // designer's location is kept.
            string[] positionXy = IniFile.ReadString(IniFile.MAIN_FORM, IniFile.WINDOW_POSITION, "-1, -1").Split(',');
            int x, y;
            // int.TryParse accepts the space after the comma, so "120, 45" gives x = 120 and y =
            // 45; fewer than two parts, a non-number or a negative coordinate leaves Location
            // unchanged.
            if ((positionXy != null) && (positionXy.Length >= 2) &&
               (int.TryParse(positionXy[0], out x)) && (int.TryParse(positionXy[1], out y)) && (x >= 0) && (y >= 0))
            {
                this.Location = new Point(x, y);
            }

            // Progress bar and cancel button appear only while an operation runs; the operation
            // handlers show them and the completion handling hides them again.
            statusBar.HideStatusItems(StatusBarExtra.EStatusDisplayItem.E_SDI_PROGRESS_BAR | 
                                      StatusBarExtra.EStatusDisplayItem.E_SDI_CANCEL_BUTTON);

            PrepareGui();
            PrepareTreeListView();

            // PerformRestart passes this scan parameter, so a restarted instance begins searching
            // as soon as it loads; the handler is called directly with null sender and args, which
            // it ignores.
            if (CommandLine.ParameterExists(CommandLine.SCAN))
            {
                searchButton_Click(null, null);
            }
        }

        private void MainForm_Shown(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Asks for confirmation, saves the window position, writes the INI file when it has
        /// changes and, after a successful program run, launches a new instance; declining at
        /// either prompt keeps the form open and skips the later steps.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // When restart or silentExit is set, the form closes without asking.
            if ((!silentExit) && (!restart))
            {
                DialogResultExtra dialogResult = ShowMessageBoxExtra(SRGeneral_Strings.ClosingApplicationText,
                                                                     SRGeneral_Strings.ClosingApplicationCaption,
                                                                     MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dialogResult.DialogResult != DialogResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // Save GUI settings to INI file
            IniFile.WriteString(IniFile.MAIN_FORM, IniFile.WINDOW_POSITION, string.Format("{0}, {1}", Location.X, Location.Y));

            // Write to file
            if (IniFile.IsDirty)
            {
                // If writing fails, Yes closes anyway without the saved settings and No keeps the
                // form open, which also skips the restart below.
                if (!IniFile.Write())
                {
                    DialogResultExtra dialogResult = ShowMessageBoxExtra(SRIniFile_Strings.ErrorWritingIniText,
                                                                         SRIniFile_Strings.ErrorWritingIniCaption,
                                                                         MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (dialogResult.DialogResult != DialogResult.Yes)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }

            // Restart application if requested
            if (restart)
            {
                // Runs while this form is still closing, so the new process starts before the
                // current one has exited.
                PerformRestart();
            }
        }

        /// <summary>
        /// Requests cancellation of any running worker operation once the form is gone; it does not
        /// wait for the worker to stop.
        /// </summary>
        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            programmerWorker.CancelAsync();
        }

        /// <summary>
        /// Starts this same executable again with the scan parameter and releases the returned
        /// Process handle immediately without waiting for it.
        /// </summary>
        private void PerformRestart()
        {
            string applicationFile = Assembly.GetExecutingAssembly().Location;

            // ... create command line parameters
            ProcessStartInfo startInfo = new ProcessStartInfo();

            startInfo.FileName = applicationFile;
            // Prefix character followed by the scan parameter name, the same name MainForm_Load
            // checks for with CommandLine.ParameterExists.
            startInfo.Arguments = CommandLine.PARAM_PREFIX_CHAR + CommandLine.SCAN;

            // Process.Start may return null, which a using statement accepts; disposing only
            // releases the handle, and the started process keeps running.
            using (Process.Start(startInfo))
            {
            }
        }

        #region InfoListViewCanExpandChildren
        /// <summary>
        /// Hooks the tree callbacks and builds five headerless columns bound by AspectName to the
        /// row objects' properties Column1 to Column5.
        /// </summary>
        private void PrepareTreeListView()
        {
            // With these getters the list shows InfoListViewItem rows as a tree whose children are
            // each item's subItems list.
            treeListView.CanExpandGetter = ITLVCanExpandGetter;
            treeListView.ChildrenGetter = ITLVChildrenGetter;
            treeListView.SelectedIndexChanged += new EventHandler(treeListView_SelectedIndexChanged);
            treeListView.HeaderStyle = ColumnHeaderStyle.None;
            treeListView.FullRowSelect = true;
            treeListView.UseAlternatingBackColors = true;
            treeListView.RowHeight = 24;

            OLVColumn column1 = new OLVColumn();
            column1.AspectName = "Column1"; // the name of the property that we'll pick to display
            column1.Width = 200; // width of the column in pixels
            column1.CellPadding = null; // some space around each cell's value
            column1.Text = "Column 1"; // column label

            OLVColumn column2 = new OLVColumn();
            column2.AspectName = "Column2";
            column2.Width = 180;
            column2.CellPadding = null; // some space around each cell's value
            column2.Text = "Column 2";

            OLVColumn column3 = new OLVColumn();
            column3.AspectName = "Column3";
            column3.Width = 120;
            column3.CellPadding = null; // some space around each cell's value
            column3.Text = "Column 3";

            OLVColumn column4 = new OLVColumn();
            column4.AspectName = "Column4";
            column4.Width = 100;
            column4.CellPadding = null; // some space around each cell's value
            column4.Text = "Column 4";
            // Columns 4 and 5 both share whatever width is left after the fixed-width columns.
            column4.FillsFreeSpace = true;

            OLVColumn column5 = new OLVColumn();
            column5.AspectName = "Column5";
            column5.Width = 100;
            column5.CellPadding = null; // some space around each cell's value
            column5.Text = "Column 5";
            column5.FillsFreeSpace = true;

            treeListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { column1, column2, column3, column4, column5 });

            UpdateTreeListViewGuiState();
        }

        /// <summary>
        /// Offers an expand button only for InfoListViewItem rows with at least one sub-item; any
        /// other object, including null, is a leaf.
        /// </summary>
        private bool ITLVCanExpandGetter(object obj)
        {
            InfoListViewItem ivi = obj as InfoListViewItem;
            if (ivi == null)
            {
                return false;
            }
            if (ivi.subItems.Count != 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the item's own subItems list, not a new one; objects that are not
        /// InfoListViewItem get a new empty list.
        /// </summary>
        private List<InfoListViewItem> ITLVChildrenGetter(object obj)
        {
            InfoListViewItem ivi = obj as InfoListViewItem;
            if (ivi == null)
            {
                return new List<InfoListViewItem>();
            }
            return ivi.subItems;
        }

        /// <summary>
        /// Disables the whole list while the worker is busy and enables it otherwise; called during
        /// setup and on selection change.
        /// </summary>
        private void UpdateTreeListViewGuiState()
        {
            bool enabled = true;

            if ((programmerWorker.IsBusy))
            {
                enabled = false;
            }

            treeListView.Enabled = enabled;
        }
        #endregion

        /// <summary>
        /// Each selection change reevaluates which actions the selected device allows.
        /// </summary>
        private void treeListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateToolStripGuiState();
            UpdateTreeListViewGuiState();
        }

        #region Gui

        /// <summary>
        /// Connects every toolbar button and the status bar's cancel button to its handler, then
        /// sets the initial button responsiveness.
        /// </summary>
        private void PrepareGui()
        {
            toolStripExtra.searchButton.Click += new EventHandler(searchButton_Click);
            toolStripExtra.eraseButton.Click += new EventHandler(eraseButton_Click);
            toolStripExtra.programButton.Click += new EventHandler(programButton_Click);
            toolStripExtra.eraseProgramButton.Click += new EventHandler(eraseProgramButton_Click);
            toolStripExtra.syncTimeButton.Click += new EventHandler(syncTimeButton_Click);
            toolStripExtra.binaryFileButton.Click += new EventHandler(binaryFileButton_Click);
            toolStripExtra.binaryDownloadButton.Click += new EventHandler(binaryDownloadButton_Click);
            toolStripExtra.bluetoothButton.Click += new EventHandler(bluetoothButton_Click);
            toolStripExtra.aboutButton.Click += new EventHandler(aboutButton_Click);
            toolStripExtra.exitButton.Click += new EventHandler(exitButton_Click);
            statusBar.CancelClick += new EventHandler(statusBar_CancelClick);
            UpdateToolStripGuiState();
        }

        /// <summary>
        /// Recomputes every toolbar button; called after setup, after each operation start, after
        /// each completion and on selection change.
        /// </summary>
        private void UpdateToolStripGuiState()
        {
            UpdateSearchButtonState();
            UpdateEraseButtonState();
            UpdateProgramButtonState();
            UpdateEraseProgramButtonState();
            UpdateSyncTimeButtonState();
            UpdateBinaryFileButtonState();
            UpdateBinaryDownloadButtonState();
            UpdateBluetoothButtonState();
            UpdateAboutButtonState();
            UpdateExitButtonState();
        }

        /// <summary>
        /// Buttons that do not depend on a device (search, binary file, about, exit) are blocked
        /// only while the worker is busy.
        /// </summary>
        private void UpdateSearchButtonState()
        {
            bool enabled = true;

            if ((programmerWorker.IsBusy))
            {
                enabled = false;
            }

            toolStripExtra.searchButton.Responsive = enabled;
        }

        /// <summary>
        /// Erase needs an idle worker and a selected PortInfoListViewItem row; rows of any other
        /// type leave it non-responsive.
        /// </summary>
        private void UpdateEraseButtonState()
        {
            bool enabled = true;

            if ((programmerWorker.IsBusy))
            {
                enabled = false;
            }
            else if (treeListView.SelectedItem == null)
            {
                enabled = false;
            }
            else
            {
                PortInfoListViewItem pivi = treeListView.SelectedItem.RowObject as PortInfoListViewItem;
                if (pivi == null)
                {
                    enabled = false;
                }
                else if ((pivi.DeviceType != ProgrammerWorker.ProgressParameter.EDeviceType.ED_PROGRAMMED) && (!CommandLine.ParameterExists(CommandLine.ENGINEERING_MODE)))
                {
                    // Outside engineering mode only a programmed device can be erased; in
                    // engineering mode the button responds for any device type, although
                    // eraseButton_Click itself acts only on blank or programmed devices.
                    enabled = false;
                }
            }

            toolStripExtra.eraseButton.Responsive = enabled;
        }

        /// <summary>
        /// Program responds for blank devices, which get a full program run, and for programmed
        /// devices, which programButton_Click sends a reboot instead.
        /// </summary>
        private void UpdateProgramButtonState()
        {
            bool enabled = true;

            if ((programmerWorker.IsBusy))
            {
                enabled = false;
            }
            else if (treeListView.SelectedItem == null)
            {
                enabled = false;
            }
            else
            {
                PortInfoListViewItem pivi = treeListView.SelectedItem.RowObject as PortInfoListViewItem;
                if (pivi == null)
                {
                    enabled = false;
                }
                else if ((pivi.DeviceType != ProgrammerWorker.ProgressParameter.EDeviceType.ED_BLANK) && (pivi.DeviceType != ProgrammerWorker.ProgressParameter.EDeviceType.ED_PROGRAMMED))
                {
                    enabled = false;
                }
            }

            toolStripExtra.programButton.Responsive = enabled;
        }

        /// <summary>
        /// Erase-and-program, like sync time and Bluetooth below, responds only for an idle worker
        /// and a selected device already in the programmed state.
        /// </summary>
        private void UpdateEraseProgramButtonState()
        {
            bool enabled = true;

            if ((programmerWorker.IsBusy))
            {
                enabled = false;
            }
            else if (treeListView.SelectedItem == null)
            {
                enabled = false;
            }
            else
            {
                PortInfoListViewItem pivi = treeListView.SelectedItem.RowObject as PortInfoListViewItem;
                if (pivi == null)
                {
                    enabled = false;
                }
                else if (pivi.DeviceType != ProgrammerWorker.ProgressParameter.EDeviceType.ED_PROGRAMMED)
                {
                    enabled = false;
                }
            }

            toolStripExtra.eraseProgramButton.Responsive = enabled;
        }

        private void UpdateSyncTimeButtonState()
        {
            bool enabled = true;

            if ((programmerWorker.IsBusy))
            {
                enabled = false;
            }
            else if (treeListView.SelectedItem == null)
            {
                enabled = false;
            }
            else
            {
                PortInfoListViewItem pivi = treeListView.SelectedItem.RowObject as PortInfoListViewItem;
                if (pivi == null)
                {
                    enabled = false;
                }
                else if (pivi.DeviceType != ProgrammerWorker.ProgressParameter.EDeviceType.ED_PROGRAMMED)
                {
                    enabled = false;
                }
            }

            toolStripExtra.syncTimeButton.Responsive = enabled;
        }

        private void UpdateBinaryFileButtonState()
        {
            bool enabled = true;

            if ((programmerWorker.IsBusy))
            {
                enabled = false;
            }

            toolStripExtra.binaryFileButton.Responsive = enabled;
        }

        private void UpdateBinaryDownloadButtonState()
        {
            bool enabled = false;

            if ((programmerWorker.IsBusy))
            {
                enabled = false;
            }

            toolStripExtra.binaryDownloadButton.Responsive = enabled;
        }

        private void UpdateBluetoothButtonState()
        {
            bool enabled = true;

            if ((programmerWorker.IsBusy))
            {
                enabled = false;
            }
            else if (treeListView.SelectedItem == null)
            {
                enabled = false;
            }
            else
            {
                PortInfoListViewItem pivi = treeListView.SelectedItem.RowObject as PortInfoListViewItem;
                if (pivi == null)
                {
                    enabled = false;
                }
                else if (pivi.DeviceType != ProgrammerWorker.ProgressParameter.EDeviceType.ED_PROGRAMMED)
                {
                    enabled = false;
                }
            }

            toolStripExtra.bluetoothButton.Responsive = enabled;
        }

        private void UpdateAboutButtonState()
        {
            bool enabled = true;

            if ((programmerWorker.IsBusy))
            {
                enabled = false;
            }

            toolStripExtra.aboutButton.Responsive = enabled;
        }

        /// <summary>
        /// This covers the toolbar button only; closing the window by other means still goes
        /// through FormClosing, and FormClosed then asks the worker to cancel.
        /// </summary>
        private void UpdateExitButtonState()
        {
            bool enabled = true;

            if ((programmerWorker.IsBusy))
            {
                enabled = false;
            }

            toolStripExtra.exitButton.Responsive = enabled;
        }
        #endregion
            
        /// <summary>
        /// Starts a device search: empties the list, shows progress and cancel, and runs the worker
        /// in search mode. Also run at load with the scan parameter and after each reboot
        /// completes.
        /// </summary>
        private void searchButton_Click(object sender, EventArgs e)
        {
            infoListBackup = infoList;
            infoList.Clear();
            // Rebinding the emptied list clears the displayed rows before the search starts;
            // ProgrammerCompleted binds the filled list again.
            treeListView.SetObjects(infoList);

            statusBar.ShowStatusItems(StatusBarExtra.EStatusDisplayItem.E_SDI_PROGRESS_BAR |
                                      StatusBarExtra.EStatusDisplayItem.E_SDI_CANCEL_BUTTON);

            statusBar.LabelText = SRGeneral_Strings.Searching;
            statusBar.ProgressValue = statusBar.ProgressMin;

            // A search needs no port or device type; only the mode is set.
            ProgrammerWorker.StartParameter startParameter = new ProgrammerWorker.StartParameter(ProgrammerWorker.EOperatingModeType.EOM_SEARCH);

            // The toolbar update comes after the start so button states are computed against the
            // running worker.
            programmerWorker.RunWorkerAsync(startParameter);

            UpdateToolStripGuiState();
        }

        /// <summary>
        /// Erase runs the worker in reboot mode on the selected device's port with its current
        /// type; when that completes, ProgrammerCompleted starts a new search so the list shows the
        /// device's new state.
        /// </summary>
        private void eraseButton_Click(object sender, EventArgs e)
        {
            if (treeListView.SelectedItem == null)
            {
                return;
            }

            PortInfoListViewItem pivi = treeListView.SelectedItem.RowObject as PortInfoListViewItem;
            if (pivi == null)
            {
                return;
            }

            // Device types other than blank or programmed return without starting anything.
            switch (pivi.DeviceType)
            {
                default:
                    return;

                case ProgrammerWorker.ProgressParameter.EDeviceType.ED_BLANK:
                    // A blank device is erased only in engineering mode, matching
                    // UpdateEraseButtonState.
                    if (!CommandLine.ParameterExists(CommandLine.ENGINEERING_MODE))
                    {
                        return;
                    }
                    statusBar.LabelText = SRGeneral_Strings.Erasing;
                    statusBar.ProgressValue = statusBar.ProgressMin;
                    // Only the progress bar is shown; unlike a search, the cancel button is not
                    // shown during an erase.
                    statusBar.ShowStatusItems(StatusBarExtra.EStatusDisplayItem.E_SDI_PROGRESS_BAR);

                    break;

                case ProgrammerWorker.ProgressParameter.EDeviceType.ED_PROGRAMMED:

                    statusBar.LabelText = SRGeneral_Strings.Erasing;
                    statusBar.ProgressValue = statusBar.ProgressMin;
                    statusBar.ShowStatusItems(StatusBarExtra.EStatusDisplayItem.E_SDI_PROGRESS_BAR);

                    break;
            }

            ProgrammerWorker.StartParameter startParameter = new ProgrammerWorker.StartParameter(ProgrammerWorker.EOperatingModeType.EOM_REBOOT);
            startParameter.PortName = pivi.PortName;
            startParameter.DeviceType = pivi.DeviceType;

            programmerWorker.RunWorkerAsync(startParameter);

            UpdateToolStripGuiState();
        }

        /// <summary>
        /// Picks the worker mode from the selected device's type: a blank device is programmed
        /// directly, while a programmed device is rebooted, and that reboot's completion triggers a
        /// new search as an erase does.
        /// </summary>
        private void programButton_Click(object sender, EventArgs e)
        {
            if (treeListView.SelectedItem == null)
            {
                return;
            }

            PortInfoListViewItem pivi = treeListView.SelectedItem.RowObject as PortInfoListViewItem;
            if (pivi == null)
            {
                return;
            }

            ProgrammerWorker.StartParameter startParameter;

            // Other device types return here, so each path that reaches the assignments below has
            // set startParameter.
            switch (pivi.DeviceType)
            {
                default:
                    return;

                case ProgrammerWorker.ProgressParameter.EDeviceType.ED_BLANK:

                    statusBar.LabelText = SRGeneral_Strings.Programming;
                    statusBar.ShowStatusItems(StatusBarExtra.EStatusDisplayItem.E_SDI_PROGRESS_BAR);

                    startParameter = new ProgrammerWorker.StartParameter(ProgrammerWorker.EOperatingModeType.EOM_PROGRAM);
                    break;

                case ProgrammerWorker.ProgressParameter.EDeviceType.ED_PROGRAMMED:

                    statusBar.LabelText = SRGeneral_Strings.Programming;
                    statusBar.ShowStatusItems(StatusBarExtra.EStatusDisplayItem.E_SDI_PROGRESS_BAR);

                    startParameter = new ProgrammerWorker.StartParameter(ProgrammerWorker.EOperatingModeType.EOM_REBOOT);
                    break;
            }

            startParameter.PortName = pivi.PortName;
            startParameter.DeviceType = pivi.DeviceType;

            programmerWorker.RunWorkerAsync(startParameter);

            UpdateToolStripGuiState();
        }

        /// <summary>
        /// Flags the cycle, then runs the normal erase; ProgrammerCompleted continues it as reboot,
        /// then search, then programButton_Click on the first device found.
        /// </summary>
        private void eraseProgramButton_Click(object sender, EventArgs e)
        {
            performEraseProgramCycle = true;
            eraseButton_Click(null, null);
        }

        /// <summary>
        /// Only a programmed device gets a time sync; the worker runs in set-time mode on its port
        /// and ProgrammerCompleted reports success or failure.
        /// </summary>
        private void syncTimeButton_Click(object sender, EventArgs e)
        {
            if (treeListView.SelectedItem == null)
            {
                return;
            }

            PortInfoListViewItem pivi = treeListView.SelectedItem.RowObject as PortInfoListViewItem;
            if (pivi == null)
            {
                return;
            }
            
            ProgrammerWorker.StartParameter startParameter = null;

            switch (pivi.DeviceType)
            {
                default:
                case ProgrammerWorker.ProgressParameter.EDeviceType.ED_BLANK:
                    return;

                case ProgrammerWorker.ProgressParameter.EDeviceType.ED_PROGRAMMED:

                    statusBar.LabelText = SRGeneral_Strings.SetTime;
                    statusBar.ProgressValue = statusBar.ProgressMin;
                    statusBar.ShowStatusItems(StatusBarExtra.EStatusDisplayItem.E_SDI_PROGRESS_BAR);

                    startParameter = new ProgrammerWorker.StartParameter(ProgrammerWorker.EOperatingModeType.EOM_SET_TIME);
                    break;
            }

            if (startParameter == null)
            {
                return;
            }

            startParameter.PortName = pivi.PortName;
            startParameter.DeviceType = pivi.DeviceType;

            programmerWorker.RunWorkerAsync(startParameter);
            UpdateToolStripGuiState();
        }

        /// <summary>
        /// Lets the user pick a binary file and remembers its full path under BINARY_PATH in the
        /// INI file.
        /// </summary>
        private void binaryFileButton_Click(object sender, EventArgs e)
        {
            // Create new dialog
            OpenFileDialog openFileDialog = new OpenFileDialog();

            // Put dialog in accordance
            openFileDialog.AddExtension = true;
            openFileDialog.CheckFileExists = true;
            openFileDialog.CheckPathExists = true;
            openFileDialog.DefaultExt = "bin";
            openFileDialog.Filter = SRGeneral_Strings.BinaryFilter;
            openFileDialog.FilterIndex = 0;
            // The stored value is a full file path; when none has been saved the default is the
            // documents folder itself.
            string lastBinaryFilePath = IniFile.ReadString(IniFile.MAIN_FORM, IniFile.BINARY_PATH, DefaultBinaryPath);
            openFileDialog.InitialDirectory = lastBinaryFilePath;
            // A saved path is split so the dialog opens in that file's folder with its name
            // prefilled, e.g. a saved "C:\fw\app.bin" gives directory "C:\fw" and name "app.bin".
            if (!lastBinaryFilePath.Equals(DefaultBinaryPath))
            {
                openFileDialog.InitialDirectory = Path.GetDirectoryName(lastBinaryFilePath);
                openFileDialog.FileName = Path.GetFileName(lastBinaryFilePath);
            }
            openFileDialog.Multiselect = false;
            openFileDialog.Title = SRGeneral_Strings.BinaryTitle;

            // Check if user has clicked OK
            if (openFileDialog.ShowDialog() != DialogResult.OK)
            {
                // Cancelling leaves the stored path unchanged; the INI file on disk is written
                // only in FormClosing, when IniFile reports changes.
                return;
            }

            // Write to INI file
            IniFile.WriteString(IniFile.MAIN_FORM, IniFile.BINARY_PATH, openFileDialog.FileName);
        }

        private void binaryDownloadButton_Click(object sender, EventArgs e)
        {
        }
        
        /// <summary>
        /// Opens the Bluetooth dialog modally, seeded with the selected device's serial number and
        /// Bluetooth mode as reported by the last search.
        /// </summary>
        private void bluetoothButton_Click(object sender, EventArgs e)
        {
            if (treeListView.SelectedItem == null)
            {
                return;
            }

            PortInfoListViewItem pivi = treeListView.SelectedItem.RowObject as PortInfoListViewItem;
            if (pivi == null)
            {
                return;
            }

            BluetoothForm bluetoothForm = new BluetoothForm();
            bluetoothForm.SerialNumber = pivi.SerialNumber;
            bluetoothForm.CurrentMode = pivi.BluetoothMode;
            bluetoothForm.ShowDialog();
        }

        private void aboutButton_Click(object sender, EventArgs e)
        {
            AboutForm aboutForm = new AboutForm();
            aboutForm.ShowDialog();
        }

        private void exitButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Only asks the worker to stop; when a search ends cancelled, ProgrammerCompleted shows
        /// the cancelled message.
        /// </summary>
        private void statusBar_CancelClick(object sender, EventArgs e)
        {
            programmerWorker.CancelAsync();
        }

        #region ProgrammerWorker Management

        /// <summary>
        /// In search mode each call carries one found device, which is appended to infoList but not
        /// shown until the search completes; every other mode only moves the progress bar to the
        /// reported percentage.
        /// </summary>
        public void ProgrammerProgressChanged(int percentage, ProgrammerWorker.ProgressParameter progress)
        {
            switch (progress.OperatingMode)
            {
                case ProgrammerWorker.EOperatingModeType.EOM_SEARCH:

                    statusBar.ProgressValue = percentage;
                    PortInfoListViewItem pivi = new PortInfoListViewItem();

                    pivi.PortName = progress.portName;
                    pivi.FirmwareVersion = progress.firmwareVersion;
                    pivi.SerialNumber = progress.serialNumber;
                    pivi.BluetoothMode = progress.bluetoothStatus;
                    pivi.DeviceType = progress.deviceType;
                    infoList.Add(pivi);

                    break;

                case ProgrammerWorker.EOperatingModeType.EOM_REBOOT:

                    statusBar.ProgressValue = percentage;

                    break;

                case ProgrammerWorker.EOperatingModeType.EOM_PROGRAM:

                    statusBar.ProgressValue = percentage;

                    break;

                case ProgrammerWorker.EOperatingModeType.EOM_SET_TIME:

                    statusBar.ProgressValue = percentage;

                    break;
                
                default:
                    break;
            }
        }

        /// <summary>
        /// Handles the end of a worker run according to its mode, then refreshes the toolbar
        /// buttons.
        /// </summary>
        public void ProgrammerCompleted(ProgrammerWorker.CompletedParameter completed)
        {
            switch (completed.OperatingMode)
            {
                case ProgrammerWorker.EOperatingModeType.EOM_SEARCH:
                    
                    // Binds the devices collected during the search; selecting the first row lets
                    // the erase-and-program step below act on it.
                    treeListView.SetObjects(infoList);

                    if (treeListView.Items.Count > 0)
                    {
                        treeListView.SelectedItem = treeListView.Items[0] as OLVListItem;
                        treeListView.Focus();
                    }

                    // A cancelled search still shows any devices reported before cancellation; the
                    // no-devices message appears only for a search that was not cancelled.
                    if (completed.cancelled)
                    {
                        ShowMessageBoxExtra(SRGeneral_Strings.SearchCancelledText, SRGeneral_Strings.SearchCancelledCaption,
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                    }
                    else if (treeListView.Items.Count == 0)
                    {
                        ShowMessageBoxExtra(SRGeneral_Strings.NoDevicesText, SRGeneral_Strings.NoDevicesCaption,
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                    }

                    statusBar.HideStatusItems(StatusBarExtra.EStatusDisplayItem.E_SDI_PROGRESS_BAR | 
                                              StatusBarExtra.EStatusDisplayItem.E_SDI_CANCEL_BUTTON);

                    statusBar.LabelText = SRGeneral_Strings.Idle;

                    if (performEraseProgramCycle)
                    {
                        if (treeListView.Items.Count > 0)
                        {
                            // programButton_Click works on the selected row, which is the first
                            // device selected above.
                            programButton_Click(null, null);
                        }
                        // Cleared even when nothing was found, so a later search does not start
                        // programming.
                        performEraseProgramCycle = false;
                    }
                    break;

                case ProgrammerWorker.EOperatingModeType.EOM_REBOOT:
                    // A reboot, used by erase and by program on a programmed device, is followed
                    // by a fresh search.
                    searchButton_Click(null, null);
                    break;

                case ProgrammerWorker.EOperatingModeType.EOM_PROGRAM:
                    statusBar.LabelText = SRGeneral_Strings.Idle;
                    // The list is emptied whatever the result; after a failure the user has to
                    // search again to see devices.
                    infoList.Clear();
                    treeListView.SetObjects(infoList);
                    statusBar.HideStatusItems(StatusBarExtra.EStatusDisplayItem.E_SDI_PROGRESS_BAR | 
                                              StatusBarExtra.EStatusDisplayItem.E_SDI_CANCEL_BUTTON);
                    if (completed.result == ProgrammerWorker.EResultCodeType.ERC_OK)
                    {
                        ShowMessageBoxExtra(SRGeneral_Strings.AppRestartText, SRGeneral_Strings.AppRestartCaption,
                            System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                        // Set before Close so FormClosing skips the confirmation prompt and calls
                        // PerformRestart.
                        this.restart = true;
                        this.Close();
                    }
                    else
                    {
                        ShowMessageBoxExtra(SRGeneral_Strings.RestartAppText, SRGeneral_Strings.RestartAppCaption,
                            System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    }

                    break;

                case ProgrammerWorker.EOperatingModeType.EOM_SET_TIME:
                    statusBar.LabelText = SRGeneral_Strings.Idle;
                    statusBar.HideStatusItems(StatusBarExtra.EStatusDisplayItem.E_SDI_PROGRESS_BAR | 
                                              StatusBarExtra.EStatusDisplayItem.E_SDI_CANCEL_BUTTON);
                    if (completed.result == ProgrammerWorker.EResultCodeType.ERC_OK)
                    {
                        ShowMessageBoxExtra(SRGeneral_Strings.SyncTimeOkText, SRGeneral_Strings.SyncTimeOkCaption,
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                    }
                    else
                    {
                        ShowMessageBoxExtra(SRGeneral_Strings.SyncTimeFailText, SRGeneral_Strings.SyncTimeFailCaption,
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    }
                    break;

                default:
                    break;
            }

            // Runs for every mode, including right after the reboot branch has started a new
            // search.
            UpdateToolStripGuiState();
        }

        #endregion

        #region MessageBox Management

        // Delegate with extended properties
        public delegate DialogResultExtra ShowMessageBoxExtraHiddenDelegate(string text, string caption, MessageBoxButtons buttons,
					         	              MessageBoxIcon icon, bool showCheckboxOption,
						                      string checkboxOptionText, bool checkboxChecked);

        /// <summary>
        /// Shows a MessageBoxExtra modally and returns its DialogResultExtra. Called from another
        /// thread, it re-invokes itself on the form's UI thread through Invoke, which blocks the
        /// caller until the box is closed and passes the result back.
        /// </summary>
        public DialogResultExtra ShowMessageBoxExtraHidden(string text, string caption, MessageBoxButtons buttons,
					         	                           MessageBoxIcon icon, bool showCheckboxOption,
						                                   string checkboxOptionText, bool checkboxChecked)
        {
            if (this.InvokeRequired == true)
            {
                ShowMessageBoxExtraHiddenDelegate d = new ShowMessageBoxExtraHiddenDelegate(this.ShowMessageBoxExtraHidden);

                return ((DialogResultExtra)(this.Invoke(d, new object[] { text, caption, buttons, icon, showCheckboxOption, checkboxOptionText, checkboxChecked })));

            }
            else
            {
                DialogResultExtra dialogResultExtra;

                // The using block disposes the box once ShowDialog has returned its result.
                using (MessageBoxExtra messageBoxExtra = new MessageBoxExtra(text, caption, buttons, 
					                                                         icon, showCheckboxOption,
					                                                         checkboxOptionText, checkboxChecked))
                {
                    dialogResultExtra = messageBoxExtra.ShowDialog();
                }

                return dialogResultExtra;
            }
        }

        /// <summary>
        /// Full overload with the checkbox option; forwards every argument unchanged.
        /// </summary>
        public DialogResultExtra ShowMessageBoxExtra(string text, string caption, MessageBoxButtons buttons,
					         	                     MessageBoxIcon icon, bool showCheckboxOption,
						                             string checkboxOptionText, bool checkboxChecked)
	    {
		    return (ShowMessageBoxExtraHidden(text, caption, buttons, icon, showCheckboxOption, checkboxOptionText, checkboxChecked));
	    }

	    /// <summary>
	    /// Overload without a checkbox: the option is off, its text empty and unchecked.
	    /// </summary>
	    public DialogResultExtra ShowMessageBoxExtra(string text, string caption, MessageBoxButtons buttons,
					         	                     MessageBoxIcon icon)
	    {
		    return (ShowMessageBoxExtraHidden(text, caption, buttons, icon, false, string.Empty, false));
	    }

	    /// <summary>
	    /// Shows an empty information box with only an OK button.
	    /// </summary>
	    public DialogResultExtra ShowMessageBoxExtra()
	    {
		    return (ShowMessageBoxExtraHidden(string.Empty, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Information, false, string.Empty, false));
	    }
	    #endregion
    }
}
