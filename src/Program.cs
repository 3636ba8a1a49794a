/*
 * Starts the scoreboard by reading every setting from appSettings, building the form from them and
 * the serial port name, then running the message loop on it. If opening the port fails, an error
 * box titled with the banner text appears and the program ends without a window.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Scoreboard
{
  static class Program
  {
    // start the board: settings from ScbdForm.exe.config,
    // a port name given as the first argument takes the place of portName
    [STAThread]
    static unsafe void Main(string[] args)
    {
      // The command line wins over the config: with args[0] = "COM3" the board opens COM3 whatever
      // portName holds.
      String portName = (args.Length > 0) ? args[0] : setting<String>("portName");
      ScbdForm form;
      try
      {
        form = new ScbdForm(portName, setting<bool>("bUtf8"),
          setting<ushort>("numLanes"), setting<ushort>("numColumns"),
          setting<ushort>("numNameChars"), setting<ushort>("numClubChars"),
          setting<bool>("bEventHeat"), setting<bool>("bEventName"), setting<bool>("bHeadings"),
          setting<bool>("bLane0"), setting<bool>("bPlaceOrder"), setting<bool>("bNames"),
          setting<bool>("bCountries"), setting<bool>("bClubs"), setting<bool>("bCapitalize"),
          setting<bool>("bTransparent"), setting<Point>("winPosition"), setting<Size>("winSize"),
          setting<Color>("foreColorOdd"), setting<Color>("foreColorEven"), setting<Color>("backColor"));
      }
      catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
      {
        // Only these three kinds are caught; any other exception from building the form leaves
        // Main.
        MessageBox.Show("The port " + portName + " can't be opened: " + e.Message,
                        new string(LangSupport.getPtr(LangSupport.eSelector.banner)),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
      Application.Run(form);
    }

    // one value of appSettings, read as its type
    static T setting<T>(String key)
    {
      // Parsing is culture-independent, e.g. "True" becomes a bool and "640, 480" becomes a Size.
      return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(ConfigurationManager.AppSettings[key]);
    }
  }
}
