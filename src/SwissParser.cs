/*
 * Turns a stream of messages framed by SOH and EOT into scoreboard state: event, heat, event name,
 * and MAX_LINES display lines of lane, place, time, name and club, with names and clubs also kept
 * by lane. Messages come in two shapes, space-separated words with fixed-width fields and
 * '|'-separated lists led by a key, and processMessage maps both onto one set of commands. Each
 * command updates the state and reports what changed through pointer flags and a line number,
 * where MAX_LINES means every line. All state is static, so the static entry points and the
 * instance getters share it.
 */
using System;  // for String class
using System.ComponentModel;
using System.Windows.Forms;

namespace Scoreboard
{
  public partial class SwissParser : Form
  {
    /// <summary>
    /// One display line, with each field holding the text last received for it.
    /// </summary>
    class lineStruct
    {
      public string sLane;
      public string sPlace;
      public string sTime;
      public string sName;
      public string sClub;
    };

    internal static uint MAX_LINES = 14;

    /// <summary>
    /// Command words are matched against a message's first space-separated word, and list keys
    /// against its first '|' field.
    /// </summary>
    static string   m_sNewRace = "NEWRACE";
    static string   m_sStartRace = "STARTRACE";
    static string   m_sClearScbd = "CLEARSCBD";
    static string   m_sRuntime = "RUNTIME";
    static string   m_sNettime = "NETTIME";
    static string   m_sRaceinit = "RACEINIT";
    static string   m_sTitlelist = "TITLELIST";
    static string   m_sStartlist = "STARTLIST";
    static string   m_sNamelist = "NAMELIST";
    static string   m_sResultlist = "RESULTLIST";
    static string   m_sStart = "START";
    static string   m_sRecordEventHeat = "EVENTHEAT";
    static string   m_sQEvent = "QEVENT";
    static string   m_sQName = "QNAME";
    static string   m_sQRunning = "QRUNNING";
    static string   m_sQRace = "QRACE";
    static string   m_sQResults = "QRESULTS";
    static string   m_sQSummary = "QSUMMARY";
    static string   m_sQClrScrn = "QCLRSCRN";

    /// <summary>
    /// Text after QRESULTS or QSUMMARY that marks a heading line rather than a result.
    /// </summary>
    static string   m_sResultsHdg = "RESULTS";
    static string   m_sSummaryHdg = "SUMMARY";

    /// <summary>
    /// Characters received but not yet consumed as a complete message.
    /// </summary>
    static string   m_rcvData;

    static string   m_sEvent = "";
    static string   m_sEventName = "";
    static string   m_sHeat = "";

    /// <summary>
    /// Display lines. Line n shows lane n until results switch to place order; after that, line n
    /// shows place n, or place n + 1 when lane 0 is shown.
    /// </summary>
    static lineStruct[] m_Line = new lineStruct[MAX_LINES];
    /// <summary>
    /// Names and clubs by lane number, kept apart from the lines so they survive clearLanes and can
    /// be copied onto whichever line shows that lane.
    /// </summary>
    static string[] m_Name = new string[MAX_LINES];
    static string[] m_Club = new string[MAX_LINES];

    static bool m_bLane0;
    /// <summary>
    /// True while lines are arranged by place. It is set by a result heading or the first result
    /// list, and cleared by a new race, a clear, or clearLanes.
    /// </summary>
    static bool m_placeOrder;
    static ushort m_numNameChars;
    static ushort m_numClubChars;

    Container components;

    /// <summary>
    /// Options go into static fields, so a second instance replaces them for every user of the
    /// class.
    /// </summary>
    public SwissParser
      ( bool bLane0,
        bool bPlaceOrder,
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

    /// <summary>
    /// Replaces every line with a new empty one and clears both tables. Line objects start null, so
    /// this must run before any getter or processMessage.
    /// </summary>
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

      } while (idx < MAX_LINES);
    }

    // process each char
    // called by serial port event handler
    public static unsafe void ProcessRcvChr
      ( char chr,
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

      // Each call appends one character, then looks for the first SOH (0x01) and the first EOT
      // (0x04) after it.
      m_rcvData += chr;

      int sidx = m_rcvData.IndexOf('\x01');
      if (sidx >= 0)      // found start character
      {
        int eidx = m_rcvData.IndexOf('\x04', sidx);
        if (eidx > sidx)  // found end character
        {
          // For example, a buffer of x, SOH, ABC, EOT yields message ABC; the removal below drops
          // everything through the EOT, including the stray x before the SOH.
          String rcvMessage = m_rcvData.Substring(sidx + 1, eidx - sidx - 1);

          // remove the message from our rcv buffer
          m_rcvData = m_rcvData.Remove(0, eidx + 1);

          // now do main processing for this message
          processMessage(rcvMessage, eventChange, heatChange, laneChange, placeChange, timeChange, nameChange, line);
        }
      }
    }

    /// <summary>
    /// Takes a whole chunk and processes every complete message in it. The flags are reset only
    /// once at the start, so they end as the union over all messages, while line keeps only the
    /// last message's value.
    /// </summary>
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

    /// <summary>
    /// Indexed by display line, not lane number; the two differ while place order is on.
    /// </summary>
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

    protected override void Dispose(bool disposing)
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

    /// <summary>
    /// Empties every line but keeps the name and club tables, then leaves place order; callers that
    /// switch to place order set it again afterwards.
    /// </summary>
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

      } while (idx < MAX_LINES);

      m_placeOrder = false;
    }

    // update the names and clubs -- called w/ line number from
    // the serial port event handler
    static bool updateName(uint line)
    {
      uint lane;
      lineStruct lineData;
      bool res = false;

      // Copies the name and club of the lane this line shows; for example, a line whose lane text
      // is 4 takes m_Name[4] and m_Club[4]. A blank or out-of-range lane leaves the line unchanged
      // and returns false.
      lineData = m_Line[line];

      if (UInt32.TryParse(lineData.sLane, out lane) &&
          (lane < MAX_LINES))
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

    /// <summary>
    /// Counts separators plus one: A|B|C gives 3, and a message with no '|' gives 1. After the last
    /// separator, IndexOf returns -1, which the + 1 turns into 0 to end the loop.
    /// </summary>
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

    /// <summary>
    /// Skips field separators up to the requested field and trims it; for example, field 2 of
    /// RESULTLIST|1|4|52.3 is 4. A field past the end gives an empty string.
    /// </summary>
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

    /// <summary>
    /// Reads from *offset up to the next space and moves *offset past that space. For example, on
    /// NEWRACE 12 3, successive calls give NEWRACE, 12 and 3 with offsets 8, 11 and 12; two spaces
    /// in a row yield an empty word.
    /// </summary>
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
          res = msg.Substring(idx, eidx - idx).Trim();
          *offset = eidx + 1;
        }
      }

      return res;
    }

    /// <summary>
    /// Takes up to numChars characters (fewer at the end), trims them, and advances *offset by the
    /// untrimmed count; passing msg.Length reads the rest. For example, after the word of QRUNNING
    /// 3 1:02.5 the offset is 9, two characters give 3, and the rest gives 1:02.5.
    /// </summary>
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

    // the line of a lane: lane L is on line L
    static bool laneLine(string sLane, out uint line)
    {
      // Blank or non-numeric text fails, as does any lane of 14 or more.
      return UInt32.TryParse(sLane, out line) && (line < MAX_LINES);
    }

    // the line of a place: place 1 is always the top row
    static bool placeLine(string sPlace, out uint line)
    {
      uint place;
      line = MAX_LINES;
      if (UInt32.TryParse(sPlace, out place) && !(m_bLane0 && (0 == place)))
      {
        line = (m_bLane0) ? place - 1 : place;
      }
      return line < MAX_LINES;
    }

    // main processing for one message (the text between SOH and EOT):
    // each form is read into its fields, then done as the command it stands for
    static unsafe void processMessage
      ( string msg,
        bool* eventChange,
        bool* heatChange,
        bool* laneChange,
        bool* placeChange,
        bool* timeChange,
        bool* nameChange,
        uint* line)
    {
      int offset = 0;
      String word = getSpaceField(msg, &offset);  // console command, Quantum line
      String key = getField(msg, 0);              // list
      int numFields = countFields(msg);

      // Both message shapes are read up front. Each branch below turns one form into a common
      // command, and cmd stays null for anything unrecognized, which changes nothing.
      String cmd = null;
      String sEvent = "", sHeat = "", sLane = "", sPlace = "", sTime = "";
      String sName = "", sClub = "";              // or the event name

      if ((word == m_sNewRace) || (word == m_sQRace))
      {
        sEvent = getSpaceField(msg, &offset);
        sHeat  = getSpaceField(msg, &offset);
        // A race line without a heat is ignored.
        cmd = (sHeat.Length > 0) ? m_sNewRace : null;
      }
      else if ((word == m_sStartRace) || (key == m_sStart))
      {
        cmd = m_sStartRace;
      }
      else if ((word == m_sClearScbd) || (word == m_sQClrScrn))
      {
        cmd = m_sClearScbd;
      }
      else if (word == m_sRuntime)
      {
        sLane = getSpaceField(msg, &offset);
        sTime = getSpaceField(msg, &offset);
        cmd = (sTime.Length > 0) ? m_sRuntime : null;
      }
      else if (word == m_sNettime)
      {
        sLane  = getSpaceField(msg, &offset);
        sPlace = getSpaceField(msg, &offset);
        sTime  = getSpaceField(msg, &offset);
        cmd = (sTime.Length > 0) ? m_sNettime : null;
      }
      else if (((key == m_sRaceinit) || (key == m_sRecordEventHeat)) && (numFields >= 3))
      {
        sEvent = getField(msg, 1);
        sHeat  = getField(msg, 2);
        // RACEINIT acts as a new race, while EVENTHEAT only sets the event and heat.
        cmd = (key == m_sRaceinit) ? m_sNewRace : m_sRecordEventHeat;
      }
      else if ((key == m_sTitlelist) && (numFields >= 2))
      {
        sName = getField(msg, 1);
        cmd = m_sTitlelist;
      }
      else if (((key == m_sStartlist) || (key == m_sNamelist)) && (numFields >= 4))
      {
        sLane = getField(msg, 1);
        sName = getField(msg, 2);
        sClub = getField(msg, 3);
        // cmd keeps the key so the lane step can tell a start list, which also sets the line's
        // lane, from a name list.
        cmd = key;
      }
      else if ((key == m_sResultlist) && (numFields >= 4))
      {
        sPlace = getField(msg, 1);
        sLane  = getField(msg, 2);
        sTime  = getField(msg, 3);
        cmd = m_sResultlist;
      }
      else if (word == m_sQEvent)
      {
        // The whole rest of the message is the event name.
        sName = getFieldByLen(msg, &offset, msg.Length);
        cmd = m_sTitlelist;
      }
      else if (word == m_sQName)
      {
        // Fixed widths: two characters of lane, then the configured name and club widths.
        sLane = getFieldByLen(msg, &offset, 2);
        sName = getFieldByLen(msg, &offset, m_numNameChars);
        sClub = getFieldByLen(msg, &offset, m_numClubChars);
        cmd = m_sStartlist;
      }
      else if (word == m_sQRunning)
      {
        sLane = getFieldByLen(msg, &offset, 2);
        sTime = getFieldByLen(msg, &offset, msg.Length);
        cmd = m_sRuntime;
      }
      else if ((word == m_sQResults) || (word == m_sQSummary))
      {
        String heading = (word == m_sQResults) ? m_sResultsHdg : m_sSummaryHdg;
        // A heading line clears the lines and switches to place order; any other line is a result
        // with a two-character place and lane.
        if (msg.Substring(offset).Trim() == heading)
        {
          cmd = m_sResultsHdg;
        }
        else
        {
          sPlace = getFieldByLen(msg, &offset, 2);
          sLane  = getFieldByLen(msg, &offset, 2);
          cmd = m_sResultlist;
          if (word == m_sQSummary)
          {
            // Summary lines carry their own name and club ahead of the time.
            sName = getFieldByLen(msg, &offset, m_numNameChars);
            sClub = getFieldByLen(msg, &offset, m_numClubChars);
            cmd = m_sQSummary;
          }
          sTime = getFieldByLen(msg, &offset, msg.Length);
        }
      }

      uint idx, lane, placeLn;
      bool allLines = false;

      if ((cmd == m_sNewRace) || (cmd == m_sClearScbd))
      {
        initializeGlobals();  // every line, name and club cleared
        m_placeOrder = false;
        m_sEvent = sEvent;
        m_sHeat  = sHeat;
        if (cmd == m_sClearScbd)
        {
          // A new race keeps the event name; only a clear empties it.
          m_sEventName = "";
        }
        *eventChange = true;
        *heatChange  = true;
        allLines = true;
      }
      else if (cmd == m_sStartRace)
      {
        // Start keeps lanes and names but empties places and times, and reports every line for
        // those two fields only.
        for (idx = 0; idx < MAX_LINES; ++idx)
        {
          m_Line[idx].sPlace = "";
          m_Line[idx].sTime  = "";
        }
        *placeChange = true;
        *timeChange  = true;
        *line = MAX_LINES;
      }
      else if (cmd == m_sRecordEventHeat)
      {
        m_sEvent = sEvent;
        m_sHeat  = sHeat;
        *eventChange = true;
        *heatChange  = true;
      }
      else if (cmd == m_sTitlelist)
      {
        // The event name change is reported through eventChange.
        m_sEventName = sName;
        *eventChange = true;
      }
      else if (cmd == m_sResultsHdg)
      {
        clearLanes();
        m_placeOrder = true;
        allLines = true;
      }
      else if ((cmd != null) && laneLine(sLane, out lane))
      {
        // Every remaining command needs a lane number below MAX_LINES; without one, nothing is
        // stored.
        if ((cmd == m_sStartlist) || (cmd == m_sNamelist))
        {
          // Stored by lane so that any line showing this lane can pick them up.
          m_Name[lane] = sName;
          m_Club[lane] = sClub;
          if (cmd == m_sStartlist)
          {
            m_Line[lane].sLane = sLane;
            *laneChange = true;
          }

          // the lines that show the lane show its name and club
          for (idx = 0; idx < MAX_LINES; ++idx)
          {
            // Every line that shows this lane gets the new name and club, and *line ends at the
            // last such line.
            uint shown;
            if (laneLine(m_Line[idx].sLane, out shown) && (shown == lane))
            {
              updateName(idx);
              *nameChange = true;
              *line = idx;
            }
          }
        }
        else if (cmd == m_sRuntime)
        {
          // Running times always go on the lane's own line, whatever the place order.
          m_Line[lane].sLane = sLane;
          m_Line[lane].sTime = sTime;
          *laneChange = true;
          *timeChange = true;
          *line = lane;
        }
        else if (placeLine(sPlace, out placeLn))
        {
          // a result list puts the lines in place order
          if ((cmd == m_sResultlist) && !m_placeOrder)
          {
            // The first result list drops the lane-ordered lines and reports every line.
            clearLanes();
            m_placeOrder = true;
            allLines = true;
          }
          uint ln = ((cmd == m_sNettime) && !m_placeOrder) ? lane : placeLn;

          m_Line[ln].sLane  = sLane;
          m_Line[ln].sPlace = sPlace;
          m_Line[ln].sTime  = sTime;
          // Summaries store their own name and club, while other commands copy the stored ones for
          // the lane.
          if (cmd == m_sQSummary)
          {
            m_Line[ln].sName = sName;
            m_Line[ln].sClub = sClub;
          }
          else
          {
            updateName(ln);
          }
          *laneChange  = true;
          *placeChange = true;
          *timeChange  = true;
          *nameChange  = true;
          *line = ln;
        }
      }

      // every line changed: reported as the line past the last
      if (allLines)
      {
        *laneChange  = true;
        *placeChange = true;
        *timeChange  = true;
        *nameChange  = true;
        *line = MAX_LINES;
      }
    }
  }
}
