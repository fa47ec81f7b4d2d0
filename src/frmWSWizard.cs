namespace Elmerio.TD.Compiler.TDWS
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Ink;
	using System.Windows.Markup;
	using System.Windows.Media.Animation;
	using System.Windows.Shapes;
	using System.Windows.Threading;
	
	
	/// <summary>
	/// frmWSWizard
	/// </summary>
	public partial class frmWSWizard : System.Windows.Window
	{
		#region "Declarations"

        //to update the properties
        private Elmerio.TD.Compiler.WSImport.WSWrapGen wrapperGenerator;

        //the ide window handle
        public int IDEHandle { get; set; }
        #endregion

        #region "Form Events"

        /// <summary>
        /// Holds the wizard page: 1 is the source page, 2 the output page and 3 the results page.
        /// Only btnNext moves it to 3, and once there the only way out is Close.
        /// </summary>
        private int wizardStep = 1;

        public frmWSWizard()
        {
            // InitializeComponent must run first so that the named controls exist before any
            // handler or property touches them.
            InitializeComponent();
            //ensure that the window is sized properly
            this.Width = 490;
        }

        /// <summary>
        /// returns to the previous step of the wizard
        /// </summary>
        private void btnPrevious_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            switch (wizardStep)
            {
                case 1:
                 break;
                case 2:
                    //show the first page
                    canvasStep2.Visibility = Visibility.Hidden;
                    btnPrevious.IsEnabled = false;
                    canvasStep1.Visibility = Visibility.Visible;
                    btnNext.Content = "Next";
                    wizardStep = 1;
                    SetNextButtonEnabled();
                    Title = "Web Services Wizard - Step 1 of 2";
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Handles the next button
        /// </summary>
        private void btnNext_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            switch (wizardStep)
            {
                case 1:
                    canvasStep1.Visibility = Visibility.Hidden;
                    btnPrevious.IsEnabled = true;
                    // This runs before step 2 is shown and fills only empty fields. Going back and
                    // changing the WSDL path keeps the earlier suggestions.
                    InitializeOutputFields();
                    canvasStep2.Visibility = Visibility.Visible;
                    btnNext.Content = "Generate";
                    wizardStep = 2;
                    Title = "Web Services Wizard - Step 2 of 2";
                    // This must come after wizardStep is set to 2, so it checks the step 2 fields
                    // rather than the WSDL path.
                    SetNextButtonEnabled();
                    txtOutputPath.Focus();
                    break;
                case 2:
                    canvasStep2.Visibility = Visibility.Hidden;
                    btnPrevious.Visibility = Visibility.Hidden;
                    btnNext.Visibility = Visibility.Hidden;
                    btnCancel.Visibility = Visibility.Hidden;
                    canvasResults.Visibility = Visibility.Visible;
                    // Generation runs on the UI thread, and FlushEvents pumps input while it runs.
                    // The buttons are hidden first so a click cannot re-enter this handler. A
                    // failure replaces the text of lblResults, which is made visible afterwards
                    // either way.
                    GenerateWrappers();
                    lblResults.Visibility = Visibility.Visible;
                    btnNext.Content = "Ok";
                    btnNext.Visibility = Visibility.Visible;
                    wizardStep = 3;
                    break;
                case 3:
                    Close();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// cancel out of the wizard
        /// </summary>
        private void btnCancel_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //close the form
            Close();
        }

        /// <summary>
        /// ensures that the next button isn't activated inappropriately
        /// </summary>
        private void SetNextButtonEnabled()
        {
            switch (wizardStep)
            {
                case 1:
                    // Only an exactly empty string blocks Next, so whitespace counts as filled in.
                    btnNext.IsEnabled = (txtWSDLPath.Text != "");
                    break;
                case 2:
                    btnNext.IsEnabled = (txtOutputPath.Text != "" && txtAssemblyName.Text != "" && txtAXLName.Text != "" && txtInteropnamespace.Text != "");
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region "txtWSDLPath"
        /// <summary>
        /// ensures the next button stays inactive until the required fields are entered
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtWSDLPath_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            //set next button appropriately
            SetNextButtonEnabled();
        }

        private void InitializeOutputFields()
        {
            //initializes the output fields based upon the wsdl path

            string strBaseName = "";

            if (txtWSDLPath.Text != "")
            {
                strBaseName = txtWSDLPath.Text;

                //strip the directory part
                if (strBaseName.IndexOf("/") > -1)
                {
                    // When the text contains "/", backslashes are not looked at. A path ending in
                    // the separator leaves an empty name, giving ".dll" and ".axl".
                    strBaseName = strBaseName.Substring(strBaseName.LastIndexOf("/") + 1);
                }
                else if (strBaseName.IndexOf(@"\") > -1)
                {
                    strBaseName = strBaseName.Substring(strBaseName.LastIndexOf(@"\") + 1);
                }

                //strip the extension
                if (strBaseName.IndexOf(".") > -1)
                {
                    strBaseName = strBaseName.Substring(0, strBaseName.LastIndexOf("."));
                }

                //strip the query
                if (strBaseName.IndexOf("?") > -1)
                {
                    strBaseName = strBaseName.Substring(0, strBaseName.LastIndexOf("?"));
                }

                //suggest assembly name
                if (txtAssemblyName.Text == "")
                {
                    // Suggestions never overwrite a value the user has entered.
                    txtAssemblyName.Text = strBaseName + ".dll";
                }

                //suggest axl name
                if (txtAXLName.Text == "")
                {
                    txtAXLName.Text = strBaseName + ".axl";
                }

                //suggest interop 
                if (txtInteropnamespace.Text == "")
                {
                    //namespaces cannot contain dashes
                    txtInteropnamespace.Text = strBaseName.Replace("-", "_");
                }
            }
        }

        /// <summary>
        /// allows the user to browse for the wsdl file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnWSDLBrowse_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            //open file dialog
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            //wsdl files only
            dlg.Filter = "Web Services Description Language|*.wsdl";

            //show the window, and if a file is selected, display it in the textbox
            if (dlg.ShowDialog(this) == true)
            {
                // Setting Text raises TextChanged, which re-evaluates the Next button.
                txtWSDLPath.Text = dlg.FileName;
            }

            //clean up
            dlg = null;
        }

        #endregion

        #region "txtOutputPath"


        /// <summary>
        /// ensures that the next button won't light until the output path is filled
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtOutputPath_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            //set next button appropriately
            SetNextButtonEnabled();
        }

        /// <summary>
        /// displays a folder browser dialog to retrieve the output path
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOutputPath_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            //launches folder browser
            OldWindow win;
            // FolderBrowserDialog is a Windows Forms dialog that takes an IWin32Window owner,
            // which a WPF Window is not. The window's HWND is wrapped in OldWindow so the dialog
            // can be owned by this window.
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();

            System.Windows.Interop.HwndSource source;

            // A PresentationSource exists only once the window is shown, which a button click
            // guarantees.
            source = System.Windows.PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;
            win = new OldWindow(source.Handle);

            if (dlg.ShowDialog(win) == System.Windows.Forms.DialogResult.OK)
            {
                txtOutputPath.Text = dlg.SelectedPath;
            }

            dlg.Dispose();
            dlg = null;
        }
        #endregion

        #region "Handling Deprecated Open File dialog"

        //******************************************************
        //We use the DialogOwner property to get the Win32 
        //window handle to pass to the Common dialog. Since
        //the new window handle is no longer a Win32 window 
        //we can't pass it to the common dialog. 
        //In order to do this, we need to create an
        //OldWindow class that implements IWin32Window and
        //in our main window we need to initialize an 
        //instance of this class with the Win32 window handle   
        //******************************************************

        private class OldWindow : System.Windows.Forms.IWin32Window
        {

            /// <summary>
            /// Only stores the handle; the wrapper neither creates nor releases the window.
            /// </summary>
            private IntPtr _handle;

            public OldWindow(IntPtr handle)
            {
                _handle = handle;
            }

            #region IWin32Window Members
            IntPtr System.Windows.Forms.IWin32Window.Handle
            {
                get { return _handle; }
            }

            #endregion
        }

        #endregion

        #region "txtAssemblyName"

        /// <summary>
        /// restrict availability of next button until assemlby name is filled in
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtAssemblyName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            //set next button appropriately
            SetNextButtonEnabled();
        }
        #endregion

        #region "txtAXLName"

        /// <summary>
        /// next button available only when axl textbox filled in
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtAXLName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            //set next button appropriately
            SetNextButtonEnabled();
        }
        #endregion

        #region "txtInteropnamespace"

        /// <summary>
        /// next button available only when interop namespace textbox filled in
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtInteropnamespace_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            //set next button appropriately
            SetNextButtonEnabled();
        }

        #endregion

        #region "wrapper generation"

        /// <summary>
        /// Each step's checkbox is shown when the step starts and ticked when the next one starts.
        /// After a failure the failing step stays visible but unticked, and the exception message
        /// replaces the text in lblResults.
        /// </summary>
        private bool GenerateWrappers()
        {
            //method to perform the actual webservice code generation
            //reset the progress checkboxes

            //IPC used to message the IDE to load the axl
            IPC_COPYDATA mIPCMessage;

            try
            {
                //initialize the import code system
                SetProgress(GenerationSteps.InitializeGenerator);

                //fill in the generator from the form
                InitializeGenerator();

                //retrieve the wsdl
                SetProgress(GenerationSteps.RetrieveWSDL);
                // The calls run in the same order as GenerationSteps and the checkboxes, so the
                // progress display matches the work done.
                wrapperGenerator.RetrieveWSDL();

                //generate the wrapper code
                SetProgress(GenerationSteps.GenerateCode);
                wrapperGenerator.GenerateWrapperCode();

                //generate the interop wrapper
                SetProgress(GenerationSteps.GenerateInterop);
                wrapperGenerator.GenerateWrapper();

                //generate the AXL import contents
                SetProgress(GenerationSteps.CreateSymbolImport);
                // No later SetProgress call ticks the last box, so it is ticked directly here. The
                // IDE is messaged only when a handle was supplied, with "LOADAXL:" followed by the
                // output folder combined with the AXL name.
                wrapperGenerator.GenerateAXL();
                // And we are done...
                chkGenerateSymbols.IsChecked = true;

                //tell the IDE to load the axl
                if (IDEHandle != 0)
                {
                    //create the message
                    mIPCMessage = new IPC_COPYDATA();

                    //send this to the IDE
                    mIPCMessage.DestinationHandle = IDEHandle;

                    //who it's from
                    mIPCMessage.SourceHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle.ToInt32();

                    //pass the axl path
                    mIPCMessage.SendData = "LOADAXL:" + System.IO.Path.Combine(wrapperGenerator.OutputPath, txtAXLName.Text);

                    //send the message
                    mIPCMessage.Send();
                }

                //unload tool
                wrapperGenerator = null;

                // The generator is dropped on both success and failure. Each run builds a new one
                // in InitializeGenerator.
                return true;
            }
            catch (Exception ex)
            {
                //display the exception message
                lblResults.Text = ex.Message;

                //unload tool
                wrapperGenerator = null;

                return false;
            }
        }

        /// <summary>
        /// Validation throws before a generator is created, so these messages reach lblResults and
        /// no generator work starts. The namespace is checked again because the user can type a
        /// dash after the suggestion removed them.
        /// </summary>
        internal void InitializeGenerator()
        {
            //verify that the directory exists
            if (!System.IO.Directory.Exists(txtOutputPath.Text))
            {
                throw new Exception("Output path doesn't exist");
            }

            // Verify == no dashes in target namespace
            if (txtInteropnamespace.Text.Contains("-"))
            {
                throw new Exception("Namespace cannot contain a dash");
            }

            //initialize the wrapper generator
            wrapperGenerator = new Elmerio.TD.Compiler.WSImport.WSWrapGen();

            //fill in the attributes entered in the form
            wrapperGenerator.WSDLPath = txtWSDLPath.Text;
            wrapperGenerator.OutputPath = txtOutputPath.Text;
            wrapperGenerator.AssemblyName = txtAssemblyName.Text;
            wrapperGenerator.AXLName = txtAXLName.Text;
            wrapperGenerator.TargetNamespace = txtInteropnamespace.Text;

            //if the logins are filled in, we will access the wsdl at a secure server
            if (txtLoginID.Text != "")
            {
                //user name and password
                wrapperGenerator.ServerUserID = txtLoginID.Text;
                // Credentials are passed only when a login ID is entered; a password on its own is
                // ignored.
                wrapperGenerator.ServerUserPwd = txtLoginPwd.Password;
            }

            //initialize the environment
            wrapperGenerator.InitializeEnvironment();
        }

        /// <summary>
        /// The order must match the SetProgress cases and the checkbox layout.
        /// </summary>
        public enum GenerationSteps
        {
            InitializeGenerator,
            RetrieveWSDL,
            GenerateCode,
            GenerateInterop,
            CreateSymbolImport
        }
        public delegate void ProgressDelegate();

        #endregion

        #region "Progress update"

        /// <summary>
        /// Sets the progress by updating the checkboxes
        /// </summary>
        internal void SetProgress(GenerationSteps current)
        {
            //presets
            switch (current)
            {
                // Each case ticks the previous step and reveals the current one.
                case GenerationSteps.InitializeGenerator:
                    //show the appropriate checkbox
                    chkInitialize.Visibility = Visibility.Visible;

                    break;
                case GenerationSteps.RetrieveWSDL:
                    //show the appropriate checkbox
                    chkInitialize.IsChecked = true;
                    chkRetrieveWSDL.Visibility = Visibility.Visible;

                    break;
                case GenerationSteps.GenerateCode:
                    //show the appropriate checkbox
                    chkRetrieveWSDL.IsChecked = true;
                    chkGenerateCode.Visibility = Visibility.Visible;

                    break;
                case GenerationSteps.GenerateInterop:
                    //show the appropriate checkbox
                    chkGenerateCode.IsChecked = true;
                    chkGenerateInterop.Visibility = Visibility.Visible;

                    break;
                case GenerationSteps.CreateSymbolImport:
                    //show the appropriate checkbox
                    chkGenerateInterop.IsChecked = true;
                    chkGenerateSymbols.Visibility = Visibility.Visible;

                    break;
                default:
                    break;
            }

            // Lets WPF render the checkbox changes before the next long call blocks the thread.
            FlushEvents();
        }

        //flag to prevent reentrant flushing
        static bool flushingEvents = false;
        /// <summary>
        /// Pushes a nested dispatcher frame and queues ExitFrame at Background priority. Background
        /// is below Render and Input, so pending rendering and input run before the frame ends. The
        /// static flag stops a nested call from pushing a second frame.
        /// </summary>
        public static void FlushEvents()
        {
            //flushes the event queue
            if (!flushingEvents)
            {
                flushingEvents = true;
                DispatcherFrame frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
                Dispatcher.PushFrame(frame);
            }
        }

        public static object ExitFrame(object frame)
        {
            ((DispatcherFrame)frame).Continue = false;
            // Clearing the flag here allows the next SetProgress call to flush again.
            flushingEvents = false;
            return null;
        }
        #endregion

        #region "User interface extensions"

        private void frmWSWiz_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            //set initial focus
            txtWSDLPath.Focus();
        }
        #endregion

    }

}
