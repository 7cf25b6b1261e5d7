/*
 * Shows remote-control signals from a device in a timestamped text box, decoded through a device
 * database. The constructor sets up optional decoder logging, creates the decoder and subscribes
 * to the device's detector event. RCSignalDataIn handles each event, decodes IR packets and writes
 * a line through PrintText, which moves the write onto the UI thread when needed. Assigning
 * ObvaRo3 unhooks the old device and hooks the new one. Dispose unhooks the device, disconnects it
 * and closes the log.
 */
using System;
using System.Windows.Forms;
using ObvaRo;
using ObvaRo.AVDeviceMngmt;
using ObvaRo.IR;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRoGUI;
using ObvaRo.ObvaRoGUI.SignalView;
using ObvaRo.ObvaRo4.StreamIO.X;

namespace ObvaRo.SignalDBUtil
{
  public class DecodeForm : Form
  {
    protected IObvaRo3 rr3;
    protected AVDeviceDB avDeviceDB;
    protected bool showSignalViewer = false;
    protected SignalViewerDialog sigViewDialog;
    private RichTextBox outputTextBox;
    /// <summary>
    /// Set only in the constructor, so it stays null when logging is off or the file could not be
    /// created.
    /// </summary>
    private readonly System.IO.StreamWriter logOut;
    private readonly System.ComponentModel.Container components;

    public DecodeForm(IObvaRo3 rr3, AVDeviceDB avDeviceDB)
    {
      this.InitializeComponent();
      this.rr3 = rr3;
      this.avDeviceDB = avDeviceDB;
      // With no database the constructor stops here: no log file, no decoder and no signal input
      // are set up, so the form shows nothing until ObvaRo3 is assigned.
      if (avDeviceDB == null)
        return;
      // If opening the log file fails, a dialog reports it and construction goes on with logOut
      // null; DecoderLogEnabled is then never set on either branch.
      if (Options.OptionValues.LogDecoderOutput)
      {
        try
        {
          this.logOut = new System.IO.StreamWriter(Options.OptionValues.DecoderOutputLogFile);
          avDeviceDB.DecoderLogOutput = this.logOut;
          avDeviceDB.DecoderLogEnabled = true;
        }
        catch (Exception ex)
        {
          ExceptionMessageBox exceptionMessageBox = new ExceptionMessageBox("Error creating log file", ex);
          exceptionMessageBox.Icon = this.Icon;
          exceptionMessageBox.ShowDialog();
        }
      }
      else
        avDeviceDB.DecoderLogEnabled = false;
      // The decoder is created whatever happened with logging, and before the detector is
      // subscribed, so the first signal finds it ready.
      avDeviceDB.CreateDecoder();
      if (this.showSignalViewer)
      {
        this.sigViewDialog = new SignalViewerDialog();
        this.sigViewDialog.Show();
        this.sigViewDialog.Closing += new System.ComponentModel.CancelEventHandler(this.SignalViewDialogClosing);
      }
      this.StartSignalDecoding();
    }

    /// <summary>
    /// Keeps the first length bytes and appends the byte 127, so the result is length+1 long: 10
    /// bytes cut at 4 become bytes 0–3 followed by 127. Data already at or below length is left as
    /// it is.
    /// </summary>
    protected void TruncateSignalData(ModulatedSignal sig, int length)
    {
      byte[] sigData = sig.SigData;
      if (sigData.Length <= length)
        return;
      byte[] destinationArray = new byte[length + 1];
      Array.Copy(sigData, 0, destinationArray, 0, length);
      destinationArray[length] = 127;
      sig.SigData = destinationArray;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // The handler is removed before the detector is turned off and the device disconnected, so
        // device events stop calling into the form being disposed.
        if (this.rr3 != null)
        {
          this.rr3.RCDetectorSignalIn -= new EventHandler(this.RCSignalDataIn);
          this.rr3.RCDetectorEnabled = false;
          this.rr3.Disconnect();
        }
        // The decoder log is closed with the form, whether or not the viewer dialog was opened.
        if (this.avDeviceDB != null)
          this.avDeviceDB.DecoderLogEnabled = false;
        if (this.logOut != null)
          this.logOut.Close();
        if (this.components != null)
          this.components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof (DecodeForm));
      this.outputTextBox = new RichTextBox();
      this.SuspendLayout();
      this.outputTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      this.outputTextBox.Location = new System.Drawing.Point(8, 8);
      this.outputTextBox.Name = "outputTextBox";
      this.outputTextBox.Size = new System.Drawing.Size(568, 296);
      this.outputTextBox.TabIndex = 0;
      this.outputTextBox.Text = "";
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(584, 310);
      this.Controls.Add(this.outputTextBox);
      this.Icon = (System.Drawing.Icon) componentResourceManager.GetObject("$this.Icon");
      this.Name = "DecodeForm";
      this.Text = "Decode Results";
      this.ResumeLayout(false);
    }

    public AVDeviceDB AVDeviceDB
    {
      get
      {
        return this.avDeviceDB;
      }
      set
      {
        this.avDeviceDB = value;
      }
    }

    /// <summary>
    /// A null device does nothing. The detector is enabled before the handler is attached, and a
    /// failure in either step only shows a message box, leaving the form idle.
    /// </summary>
    protected void StartSignalDecoding()
    {
      if (this.rr3 == null)
        return;
      try
      {
        this.rr3.RCDetectorEnabled = true;
        this.rr3.RCDetectorSignalIn += new EventHandler(this.RCSignalDataIn);
      }
      catch (Exception ex)
      {
        MessageBox.Show("Unable to start signal input: " + ex.Message, "Signal DB Utility Error", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
      }
    }

    public IObvaRo3 ObvaRo3
    {
      get
      {
        return this.rr3;
      }
      set
      {
        // The old device is switched off and unhooked first so the handler is not attached twice.
        // Unlike Dispose, it is not disconnected here.
        if (this.rr3 != null)
        {
          this.rr3.RCDetectorEnabled = false;
          this.rr3.RCDetectorSignalIn -= new EventHandler(this.RCSignalDataIn);
        }
        this.rr3 = value;
        this.StartSignalDecoding();
      }
    }

    public void RCSignalDataIn(object sender, EventArgs e)
    {
      // rr3 is read when the event arrives, so the label names the current device rather than the
      // sender.
      string deviceType = !(this.rr3 is ObvaRoX) ? "RR3" : "RRX";
      string prefix = string.Format("{0} ({1}): ", deviceType, this.rr3.LocationInformation.Name);
      SignalEventArgs signalEventArgs = e as SignalEventArgs;
      if (signalEventArgs == null)
      {
        this.PrintText(prefix + "Unknown event type.\n");
      }
      else
      {
        switch (signalEventArgs.Action)
        {
          case SignalEventAction.ACQUISITION_TIMEOUT:
            this.PrintText(prefix + "Error during RC detector input: " + signalEventArgs.Exception.Message + "\n");
            break;
          case SignalEventAction.IR_SIGNAL_RECEIVED:
            if (this.avDeviceDB != null)
            {
              try
              {
                // The cast to IRPacket and the decode both run inside the try, so a failure of
                // either is printed with its stack trace. A success prints the key and the
                // signal's byte count.
                SignalKey signalKey = this.avDeviceDB.DecodeSignal((IRPacket) signalEventArgs.ModulatedSignal);
                ModulatedSignal modulatedSignal = signalEventArgs.ModulatedSignal;
                this.PrintText(prefix + "Input RC signal: " + signalKey + " (" + modulatedSignal.SigData.Length + ")\n");
                break;
              }
              catch (Exception ex)
              {
                this.PrintText(prefix + "Error during signal decoding: " + ex.Message + "\n" + ex.StackTrace + "\n");
                break;
              }
            }
            else
            {
              this.PrintText(prefix + "Input RC signal: \n");
              break;
            }
          // UEI and Pronto signals are ignored without output.
          case SignalEventAction.UEI_SIGNAL_RECEIVED:
          case SignalEventAction.PRONTO_SIGNAL_RECEIVED:
            break;
          default:
            this.PrintText(prefix + "Unknown return\n");
            break;
        }
      }
    }

    /// <summary>
    /// Callers supply the trailing newline. Detector events can arrive off the UI thread, so Invoke
    /// runs AppendText on the control's thread and waits until it finishes.
    /// </summary>
    protected void PrintText(string msg)
    {
      string str = string.Format("[{0:HH:mm:ss}] {1}", DateTime.Now, msg);
      if (this.outputTextBox.InvokeRequired)
      {
        DecodeForm.OutputTextCallback method = new DecodeForm.OutputTextCallback(this.outputTextBox.AppendText);
        this.outputTextBox.Invoke(method, new object[1]
        {
          str
        });
      }
      else
        this.outputTextBox.AppendText(str);
    }

    /// <summary>
    /// Detaches itself and clears the reference, then turns off decoder logging for the database.
    /// </summary>
    private void SignalViewDialogClosing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      this.sigViewDialog.Closing -= new System.ComponentModel.CancelEventHandler(this.SignalViewDialogClosing);
      this.sigViewDialog = null;
      if (this.avDeviceDB != null)
        this.avDeviceDB.DecoderLogEnabled = false;
      // The log file is closed when the viewer dialog closes, and again harmlessly when the form is
      // disposed.
      if (this.logOut == null)
        return;
      this.logOut.Close();
    }

    /// <summary>
    /// Matches AppendText's signature so PrintText can pass it to Invoke.
    /// </summary>
    protected delegate void OutputTextCallback(string text);
  }
}
