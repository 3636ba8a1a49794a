using System;  // for String class
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;  // for StringBuilder class
using System.Windows.Forms;

namespace Scoreboard
{
  public partial class SwissParser : Form
  {
    class lineStruct
    {
      public string sLane;
      public string sPlace;
      public string sTime;
      public string sName;
      public string sClub;
    };

    static uint    MAX_LINES;

    static string   m_sNewRace;
    static string   m_sStartRace;
    static string   m_sClearScbd;
    static string   m_sRuntime;
    static string   m_sNettime;
    static string   m_sRaceinit;
    static string   m_sTitlelist;
    static string   m_sStartlist;
    static string   m_sNamelist;
    static string   m_sResultlist;
    static string   m_sStart;
    static string   m_sRecordEventHeat;
    static string   m_sQEvent;
    static string   m_sQName;
    static string   m_sQRunning;
    static string   m_sQRace;
    static string   m_sQResults;
    static string   m_sQSummary;
    static string   m_sQClrScrn;

    static string   m_sResultsHdg;
    static string   m_sSummaryHdg;

    static string   m_rcvData;

    static string   m_sEvent;
    static string   m_sEventName;
    static string   m_sHeat;

    static lineStruct[] m_Line;
    static string[] m_Name;
    static string[] m_Club;

    static bool m_bLane0;
    static bool m_placeOrder;
    static ushort m_numNameChars;
    static ushort m_numClubChars;

    Container components;

    public SwissParser
      ( [MarshalAs(UnmanagedType.U1)] bool bLane0,
        [MarshalAs(UnmanagedType.U1)] bool bPlaceOrder,
        ushort numNameChars,
        ushort numClubChars)
    {
      bool success = false;
      try
      {
        InitializeComponent();

        m_bLane0         = bLane0;
        m_placeOrder     = bPlaceOrder;
        m_numNameChars   = numNameChars;
        m_numClubChars   = numClubChars;

        initializeGlobals();

        success = true;
      }
      finally
      {
        if (!success)
        {
          base.Dispose(true);
        }
      }
    }

    public static void initializeGlobals()
    {
      // LINES
      uint idx = 0;
      do
      {
        m_Line[idx] = new lineStruct();
        m_Line[idx].sLane  = "";
        m_Line[idx].sPlace = "";
        m_Line[idx].sTime  = "";
        m_Line[idx].sName  = "";
        m_Line[idx].sClub  = "";

        // NAMES
        m_Name[idx] = "";

        // CLUBS
        m_Club[idx] = "";

        ++idx;

      } while (idx < 14);
    }

    // process each char
    // called by serial port event handler
    public static unsafe void ProcessRcvChr
      ( [MarshalAs(UnmanagedType.U2)] char chr,
        bool* eventChange,
        bool* heatChange,
        bool* laneChange,
        bool* placeChange,
        bool* timeChange,
        bool* nameChange,
        uint* line)
    {
      *line = 0;

      eventChange[0] = false;
      heatChange[0]  = false;
      laneChange[0]  = false;
      placeChange[0] = false;
      timeChange[0]  = false;
      nameChange[0]  = false;

      m_rcvData += chr;

      int sidx = m_rcvData.IndexOf('\x01');
      if (sidx >= 0)      // found start character
      {
        int eidx = m_rcvData.IndexOf('\x04', sidx);
        if (eidx > sidx)  // found end character
        {
          String rcvMessage = m_rcvData.Substring(sidx + 1, eidx - sidx - 1);

          // remove the message from our rcv buffer
          m_rcvData = m_rcvData.Remove(0, eidx + 1);

          // now do main processing for this message
          processMessage(rcvMessage, eventChange, heatChange, laneChange, placeChange, timeChange, nameChange, line);
        }
      }
    }

    public static unsafe void ProcessRcvData
      ( string data,
        bool* eventChange,
        bool* heatChange,
        bool* laneChange,
        bool* placeChange,
        bool* timeChange,
        bool* nameChange,
        uint* line)
    {
      *line = 0;

      eventChange[0] = false;
      heatChange[0]  = false;
      laneChange[0]  = false;
      placeChange[0] = false;
      timeChange[0]  = false;
      nameChange[0]  = false;

      if (String.IsNullOrEmpty(m_rcvData))
      {
        m_rcvData = data;
      }
      else
      {
        m_rcvData = m_rcvData + data;
      }

      int idx = m_rcvData.IndexOf('\x01');
      if (idx >= 0)      // found start character
      {
        do
        {
          int eidx = m_rcvData.IndexOf('\x04', idx);
          if (eidx <= idx)  // found end character
          {
            break;
          }

          String rcvMessage = m_rcvData.Substring(idx + 1, eidx - idx - 1);

          // remove the message from our rcv buffer
          m_rcvData = m_rcvData.Remove(0, eidx + 1);

          // now do main processing for this message
          processMessage(rcvMessage, eventChange, heatChange, laneChange, placeChange, timeChange, nameChange, line);

          // find the start of the next message (or -1=none found)
          idx = m_rcvData.IndexOf('\x01');

        } while (idx >= 0);

      }
    }

    // accessors -- get

    public string GetEventName()
    {
      return m_sEventName;
    }
    public string GetEventNum()
    {
      return m_sEvent;
    }
    public string GetHeatNum()
    {
      return m_sHeat;
    }

    public string GetLane(ushort lane)
    {
      return m_Line[lane].sLane;
    }
    public string GetPlace(ushort lane)
    {
      return m_Line[lane].sPlace;
    }
    public string GetTime(ushort lane)
    {
      return m_Line[lane].sTime;
    }
    public string GetName(ushort lane)
    {
      return m_Line[lane].sName;
    }
    public string GetClub(ushort lane)
    {
      return m_Line[lane].sClub;
    }

    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      try
      {
        if (disposing)
        {
          if (components != null)
          {
            components.Dispose();
          }
        }
      }
      finally
      {
        base.Dispose(disposing);
      }
    }

    static void clearLanes()
    {
      uint idx = 0;
      do
      {
        m_Line[idx].sLane  = "";
        m_Line[idx].sPlace = "";
        m_Line[idx].sTime  = "";
        m_Line[idx].sName  = "";
        m_Line[idx].sClub  = "";

        ++idx;

      } while (idx < 14);

      m_placeOrder = false;
    }

    // update the names and clubs -- called w/ line number from
    // the serial port event handler
    [return: MarshalAs(UnmanagedType.U1)]
    static bool updateName(uint line)
    {
      uint lane;
      lineStruct lineData;
      bool res = false;

      lineData = m_Line[line];
      lane = 0;

      if (UInt32.TryParse(lineData.sLane, out lane) &&
          (lane < 14))
      {
        lineData.sName = m_Name[lane];
        lineData.sClub = m_Club[lane];
        res = true;
      }

      return res;
    }

    private void InitializeComponent()
    {
      components = new Container();
      Size = new System.Drawing.Size(300, 300);
      Text = "SwissParser";
      Padding = new Padding(0);
      AutoScaleMode = AutoScaleMode.Font;
    }

    static int countFields(string msg)
    {
      int fieldCount = 1;

      int idx = 0;
      while ((idx = msg.IndexOf('|', idx) + 1) > 0)
      {
        ++fieldCount;
      }
      return fieldCount;
    }

    static string getField(string msg, int field)
    {
      int idx = 0;
      int count = 0;
      while (count < field)
      {
        idx = msg.IndexOf('|', idx) + 1;
        if (0 == idx)
        {
          return "";
        }
        ++count;
      }

      int eidx = msg.IndexOf('|', idx);
      if (-1 == eidx)
      {
        return msg.Substring(idx).Trim();
      }
      return msg.Substring(idx, eidx - idx).Trim();
    }

    static unsafe string getSpaceField(string msg, int* offset)
    {
      String res = "";
      int idx = *offset;

      if (msg.Length > idx)
      {
        int eidx = msg.IndexOf(' ', idx);
        if (-1 == eidx)
        {
          res = msg.Substring(*offset).Trim();
          *offset = msg.Length;
        }
        else
        {
          idx = *offset;
          res = msg.Substring(idx, eidx - idx).Trim();
          *offset = eidx + 1;
        }
      }

      return res;
    }

    static unsafe string getFieldByLen(string msg, int* offset, int numChars)
    {
      int idx = *offset;
      String res = "";

      int remainingChars = msg.Length - idx;
      if (remainingChars > 0)
      {
        if (numChars <= remainingChars)
        {
          remainingChars = numChars;
        }
        numChars = remainingChars;

        res = msg.Substring(idx, numChars).Trim();
        *offset = *offset + numChars;
      }
      return res;
    }
  }
}
