/*
 * Shows a borderless scoreboard window fed by a serial port. The constructor runs in this order:
 * it stores the options, creates the parser, builds the port and form, creates and lays out the
 * labels, and then opens the port. Each received character goes to SwissParser.ProcessRcvChr. When
 * a character completes a message, updateBoard runs on the UI thread and invalidates the labels
 * that the reported flags and line touch. Each label's Paint handler then pulls its text from the
 * parser, so repainting is how new data reaches the screen, and setObjectPositions recomputes the
 * grid and one shared font on every resize.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Drawing;  // Point
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Scoreboard
{
  public partial class ScbdForm : Form
  {
    /// <summary>
    /// Message and hit-test values sent through SendMessageW in ScbdForm_MouseDown, so that a press
    /// in the client area is handled as a press on the title bar and Windows drags the borderless
    /// form.
    /// </summary>
    private const uint WM_NCLBUTTONDOWN = 0xA1;
    private const uint HTCAPTION = 2;

    [DllImport("user32.dll")]
    private static extern IntPtr SendMessageW(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

    private SerialPort serialPort1;

    IContainer components;

    /// <summary>
    /// Lane count after the constructor caps it at 12. The per-lane label arrays hold m_numLanes +
    /// 1 entries, so a label's index equals its lane number.
    /// </summary>
    ushort     m_numLanes;
    ushort     m_numColumns;
    ushort     m_numNameChars;
    ushort     m_numClubChars;

    /// <summary>
    /// Display options from the constructor. When an option is off, its label arrays stay null, and
    /// most later code tests those nulls rather than the flags.
    /// </summary>
    bool m_bLane0;
    bool m_bEventHeat;
    bool m_bEventName;
    bool m_bHeadings;
    bool m_bPlaceOrder;
    bool m_bNames;
    bool m_bCountries;
    bool m_bClubs;
    bool m_bCapitalize;

    /// <summary>
    /// Text colors that lineColor alternates row by row, starting with m_colorOdd at the top of
    /// each column.
    /// </summary>
    Color m_colorOdd;
    Color m_colorEven;

    private Label                   m_event;
    private Label                   m_eventName;
    private Label                   m_heat;

    /// <summary>
    /// One heading label per column; these stay null when headings are off.
    /// </summary>
    private Label[] m_laneHeading;
    private Label[] m_placeHeading;
    private Label[] m_timeHeading;
    private Label[] m_nameHeading;
    private Label[] m_clubHeading;

    /// <summary>
    /// Row labels indexed by lane number. Each label's Name is one letter plus that index, which
    /// laneIdxFromLabel reads back in the Paint handlers.
    /// </summary>
    private Label[] m_lane;
    private Label[] m_place;
    private Label[] m_time;
    private Label[] m_name;
    private Label[] m_club;

    /// <summary>
    /// Parser whose getters the Paint handlers read. ProcessRcvChr is called on the class itself,
    /// and both go through the parser's static fields.
    /// </summary>
    private SwissParser m_pParser;

    /// <summary>
    /// Set to the generic sans-serif family the first time setObjectPositions runs.
    /// </summary>
    private FontFamily m_fontFamily;

    public ScbdForm
      ( String portName,
        bool bUtf8,
        ushort numLanes,
        ushort numColumns,
        ushort numNameChars,
        ushort numClubChars,
        bool bEventHeat,
        bool bEventName,
        bool bHeadings,
        bool bLane0,
        bool bPlaceOrder,
        bool bNames,
        bool bCountries,
        bool bClubs,
        bool bCapitalize,
        bool bTransparent,
        Point winPosition,
        Size winSize,
        Color foreColorOdd,
        Color foreColorEven,
        Color backColor
        )
    {
      m_numLanes     = numLanes;
      m_numColumns   = numColumns;
      m_numNameChars = numNameChars;
      m_numClubChars = numClubChars;

      m_bLane0       = bLane0;
      m_bEventHeat   = bEventHeat;
      m_bEventName   = bEventName;
      m_bHeadings    = bHeadings;
      m_bPlaceOrder  = bPlaceOrder;
      m_bNames       = bNames;
      m_bCountries   = bCountries;
      m_bClubs       = bClubs;
      m_bCapitalize  = bCapitalize;

      m_colorOdd     = foreColorOdd;
      m_colorEven    = foreColorEven;

      // The parser receives the lane-0 and place-order options, plus the name and club widths it
      // uses to cut fixed-width fields.
      m_pParser      = new SwissParser(bLane0, bPlaceOrder,
                                       numNameChars, numClubChars);

      m_fontFamily   = null;

      bool success = false;
      try
      {
        InitializeComponent();

        // transparency
        if (bTransparent)
        {
          // With transparency on, form areas painted in the background color are see-through, so
          // the board can sit over other windows.
          SetStyle(ControlStyles.SupportsTransparentBackColor, true);
          TransparencyKey = backColor;
        }

        // Setting ClientSize raises Resize before any label exists; setObjectPositions returns
        // early in that case.
        ClientSize = winSize;
        Location = winPosition;
        ForeColor = foreColorOdd;
        BackColor = backColor;

        // The cap keeps every lane index, and so every parser getter index, below the parser's
        // MAX_LINES of 14.
        if (m_numLanes > 12)
        {
          m_numLanes = 12;
        }

        // At least one column, because setObjectPositions divides both the rows and the client
        // width by this count.
        if (m_numColumns == 0)
        {
          m_numColumns = 1;
        }

        // setup COM port
        serialPort1.PortName = portName;
        // Without UTF-8, the system's default code page decodes the received bytes.
        serialPort1.Encoding = (bUtf8)
          ? System.Text.Encoding.UTF8
          : System.Text.Encoding.Default;

        // create objects
        initializeObjects();

        // Initialize & open the serial port
        initializeSerial();

        // Set only after the port has opened. If any step above throws, the finally disposes the
        // partly built form and the exception still propagates.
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
    /// Closes the port first, then disposes the container, which holds the port and, under Mono,
    /// the poll timer.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      try
      {
        if (disposing)
        {
          if (serialPort1.IsOpen)
          {
            serialPort1.Close();
          }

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
    /// Creates the port inside components so that disposing the container also disposes the port.
    /// The settings are 9600 baud, no parity and no handshake, and the DataReceived, MouseDown and
    /// Resize handlers are wired here.
    /// </summary>
    unsafe private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.serialPort1 = new System.IO.Ports.SerialPort(this.components);
      SuspendLayout();
      //
      // serialPort1
      //
      this.serialPort1.BaudRate = 9600;
      this.serialPort1.Parity = System.IO.Ports.Parity.None;
      this.serialPort1.ReadBufferSize = 4096;
      this.serialPort1.Handshake = System.IO.Ports.Handshake.None;
      this.serialPort1.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(this.serialPort1_DataReceived);
      //
      // ScbdForm
      //
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = Color.Black;
      this.ClientSize = new System.Drawing.Size(350, 400);
      this.ForeColor = Color.White;
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.Name = "ScbdForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
      this.Text = new string(LangSupport.getPtr(LangSupport.eSelector.banner));

      this.MouseDown += new MouseEventHandler(this.ScbdForm_MouseDown);
      this.Resize += new System.EventHandler(this.ScbdForm_Resize);
      this.ResumeLayout(false);
    }

    /// <summary>
    /// Creates every label the options ask for, positions them and then adds them to the form. It
    /// must run after the constructor's lane and column clamps, because the array sizes come from
    /// them.
    /// </summary>
    unsafe private void initializeObjects()
    {
      Padding margin = new Padding(1,1,1,1);

      String sLaneIdx;

      ushort idx;
      // One slot more than the lane count so that index 0 is lane 0. For example, 8 lanes make 9
      // labels, indexes 0 through 8.
      ushort lastLaneIdx = (ushort)(m_numLanes + 1);

      if (m_bEventHeat)
      {
        m_event = new Label();
        m_event.Margin = margin;
        m_event.Paint += new PaintEventHandler(eventPaint);
        // Placeholder text that eventPaint replaces with the same prefix plus the event number on
        // the first paint.
        m_event.Text = new string(LangSupport.getPtr(LangSupport.eSelector.sampleEvent));

        m_heat = new Label();
        m_heat.Margin = margin;
        m_heat.Paint += new PaintEventHandler(heatPaint);
        m_heat.Text = new string(LangSupport.getPtr(LangSupport.eSelector.sampleHeat));
      }

      if (m_bEventName)
      {
        m_eventName = new Label();
        m_eventName.Margin = margin;
        m_eventName.Paint += new PaintEventHandler(eventNamePaint);
        m_eventName.TextAlign = ContentAlignment.TopCenter;
        m_eventName.Text = "";
      }

      if (m_bHeadings)
      {
        m_laneHeading  = new Label[m_numColumns];
        m_placeHeading = new Label[m_numColumns];
        m_timeHeading  = new Label[m_numColumns];
        if (m_bNames)
        {
          m_nameHeading = new Label[m_numColumns];
        }
        if (m_bCountries || m_bClubs)
        {
          m_clubHeading = new Label[m_numColumns];
        }

        for (idx = 0; idx < m_numColumns; ++idx)
        {
          m_laneHeading[idx]    = new Label();
          m_placeHeading[idx]   = new Label();
          m_timeHeading[idx]    = new Label();

          m_laneHeading[idx].Margin    = margin;
          m_placeHeading[idx].Margin   = margin;
          m_timeHeading[idx].Margin    = margin;

          m_laneHeading[idx].TextAlign  = ContentAlignment.TopRight;
          m_placeHeading[idx].TextAlign = ContentAlignment.TopRight;
          m_timeHeading[idx].TextAlign  = ContentAlignment.TopRight;

          m_laneHeading[idx].Text  = new string(LangSupport.getPtr(LangSupport.eSelector.lane));
          m_placeHeading[idx].Text = new string(LangSupport.getPtr(LangSupport.eSelector.place));
          m_timeHeading[idx].Text  = new string(LangSupport.getPtr(LangSupport.eSelector.time));

          if (m_bNames)
          {
            m_nameHeading[idx] = new Label();
            m_nameHeading[idx].Margin = margin;
            m_nameHeading[idx].Text   = new string(LangSupport.getPtr(LangSupport.eSelector.name));
          }

          if (m_bCountries || m_bClubs)
          {
            // Clubs get the heading when both options are set; countries get it only when clubs
            // are off.
            LangSupport.eSelector sel =
              (m_bClubs)
              ? LangSupport.eSelector.club
              : LangSupport.eSelector.country;

            m_clubHeading[idx] = new Label();
            m_clubHeading[idx].Margin = margin;
            m_clubHeading[idx].Text   = new string(LangSupport.getPtr(sel));
          }
        }
      }

      m_lane  = new Label[lastLaneIdx];
      m_place = new Label[lastLaneIdx];
      m_time  = new Label[lastLaneIdx];
      if (m_bNames)
      {
        m_name = new Label[lastLaneIdx];
      }
      if (m_bCountries || m_bClubs)
      {
        m_club  = new Label[lastLaneIdx];
      }

      for (idx = 0; idx < lastLaneIdx; ++idx)
      {
        sLaneIdx = idx.ToString();

        m_lane[idx]  = new Label();
        // The prefix is always one character, which laneIdxFromLabel strips to recover the index;
        // for example, a label named T7 is m_time[7].
        m_lane[idx].Name = "L" + sLaneIdx;
        m_lane[idx].Margin = margin;
        m_lane[idx].TextAlign = ContentAlignment.TopRight;
        m_lane[idx].Paint += new PaintEventHandler(lanePaint);

        m_place[idx]  = new Label();
        m_place[idx].Name = "P" + sLaneIdx;
        m_place[idx].Margin = margin;
        m_place[idx].TextAlign = ContentAlignment.TopRight;
        m_place[idx].Paint += new PaintEventHandler(placePaint);

        m_time[idx]  = new Label();
        m_time[idx].Name = "T" + sLaneIdx;
        m_time[idx].Margin = margin;
        m_time[idx].TextAlign = ContentAlignment.TopRight;
        m_time[idx].Paint += new PaintEventHandler(timePaint);

        if (m_bNames)
        {
          m_name[idx]  = new Label();
          m_name[idx].Name   = "N" + sLaneIdx;
          m_name[idx].Margin = margin;
          m_name[idx].Paint += new PaintEventHandler(namePaint);
        }

        if (m_bCountries || m_bClubs)
        {
          m_club[idx]  = new Label();
          m_club[idx].Name   = "C" + sLaneIdx;
          m_club[idx].Margin = margin;
          m_club[idx].Paint += new PaintEventHandler(clubPaint);
        }
      }

      // Fonts and bounds are set while the labels are still detached; the labels are added to
      // Controls afterwards.
      setObjectPositions();

      if (m_bEventHeat)
      {
        Controls.Add(m_event);
        Controls.Add(m_heat);
      }

      if (m_bEventName)
      {
        Controls.Add(m_eventName);
      }

      if (m_bHeadings)
      {
        for (idx = 0; idx < m_numColumns; ++ idx)
        {
          Controls.Add(m_laneHeading[idx]);
          Controls.Add(m_placeHeading[idx]);
          Controls.Add(m_timeHeading[idx]);

          if (m_bNames)
          {
            Controls.Add(m_nameHeading[idx]);
          }
          if (m_bCountries || m_bClubs)
          {
            Controls.Add(m_clubHeading[idx]);
          }
        }
      }

      for (idx = 0; idx < lastLaneIdx; ++ idx)
      {
        Controls.Add(m_lane[idx]);
        Controls.Add(m_place[idx]);
        Controls.Add(m_time[idx]);

        if (m_bNames)
        {
          Controls.Add(m_name[idx]);
        }
        if (m_bCountries || m_bClubs)
        {
          Controls.Add(m_club[idx]);
        }
      }

      PerformLayout();
    }

    // open the port; Mono's SerialPort never raises DataReceived, so there a timer reads it
    private void initializeSerial()
    {
      // Open throws if the port cannot be opened, and that exception makes the constructor dispose
      // the form.
      serialPort1.Open();

      if (Type.GetType("Mono.Runtime") != null)
      {
        // The timer belongs to components, so it is disposed with the form. It ticks on the UI
        // thread, so the handler then finds InvokeRequired false and updates the board directly.
        Timer timer = new Timer(components);
        timer.Interval = 50;
        timer.Tick += delegate
        {
          // Passing null event arguments is harmless because the handler never reads them.
          if (serialPort1.BytesToRead > 0)
          {
            serialPort1_DataReceived(serialPort1, null);
          }
        };
        timer.Start();
      }
    }

    // serial port event -- each char to the parser, then repaint what each message changed
    unsafe private void serialPort1_DataReceived(object sender, SerialDataReceivedEventArgs e)
    {
      // Takes everything buffered, already decoded with the port's Encoding. A message can span
      // several calls because the parser keeps partial input between them.
      String data = serialPort1.ReadExisting();
      bool eventChange, heatChange, laneChange, placeChange, timeChange, nameChange;
      uint line;

      foreach (char chr in data)
      {
        // The parser resets every flag and the line on each call and sets them only when this
        // character completes a message, so the test below fires once per finished message.
        SwissParser.ProcessRcvChr(chr, &eventChange, &heatChange, &laneChange,
                                  &placeChange, &timeChange, &nameChange, &line);
        if (eventChange || heatChange || laneChange || placeChange || timeChange || nameChange)
        {
          if (InvokeRequired)  // DataReceived comes on a worker thread
          {
            // BeginInvoke queues the update on the UI thread without waiting. The flag values go
            // in as arguments, so the next character's reset cannot alter the queued call.
            BeginInvoke(new Action<bool, bool, bool, bool, bool, bool, uint>(updateBoard),
                        eventChange, heatChange, laneChange, placeChange, timeChange, nameChange, line);
          }
          else
          {
            updateBoard(eventChange, heatChange, laneChange, placeChange, timeChange, nameChange, line);
          }
        }
      }
    }

    // repaint what the parser reports changed -- on the form's own thread
    private void updateBoard
      ( bool eventChange,
        bool heatChange,
        bool laneChange,
        bool placeChange,
        bool timeChange,
        bool nameChange,
        uint line)
    {
      // A title list reports its change through eventChange, which is why the event name label is
      // also refreshed on that flag.
      if (eventChange && (m_event != null))
      {
        m_event.Invalidate();
      }
      if (eventChange && (m_eventName != null))
      {
        m_eventName.Invalidate();
      }
      if (heatChange && (m_heat != null))
      {
        m_heat.Invalidate();
      }

      // a line past the parser's last: every line changed
      uint first = (line < SwissParser.MAX_LINES) ? line : 0;
      uint last  = (line < SwissParser.MAX_LINES) ? line : m_numLanes;
      for (uint lane = first; lane <= last; ++lane)
      {
        updateLane(lane, laneChange, placeChange, timeChange);
        if (nameChange)
        {
          updateName(lane);
        }
      }
    }

    // lay out the board: the header lines, then the rows split over the columns
    unsafe private void setObjectPositions()
    {
      if (m_lane == null)  // resized before the labels are created
      {
        return;
      }

      if (m_fontFamily == null)
      {
        m_fontFamily = FontFamily.GenericSansSerif;
      }

      // Row 0 is laid out only when lane 0 is shown. For example, 8 lanes without lane 0 give 8
      // rows, and with 2 columns rowsPerColumn rounds up to (8 + 2 - 1) / 2 = 4.
      ushort firstRow = (ushort)((m_bLane0) ? 0 : 1);
      int numRows = m_numLanes + 1 - firstRow;
      int rowsPerColumn = (numRows + m_numColumns - 1) / m_numColumns;
      // Header lines share the height evenly with the rows. With event/heat, event name and
      // headings all on, 4 rows make 7 lines, so a 400-pixel client gives rows 57 pixels high.
      int numLines = rowsPerColumn +
                     ((m_event != null) ? 1 : 0) +
                     ((m_eventName != null) ? 1 : 0) +
                     ((m_laneHeading != null) ? 1 : 0);
      int width = ClientSize.Width;
      int rowHeight = ClientSize.Height / numLines;
      int columnWidth = width / m_numColumns;

      // each field's widest text, at a font of 100 pixels
      Label[][] fields   = { m_lane, m_place, m_time, m_name, m_club };
      Label[][] headings = { m_laneHeading, m_placeHeading, m_timeHeading, m_nameHeading, m_clubHeading };
      // Width samples: two digits for lane and place, a minutes:seconds.hundredths time, and cuts
      // of a fixed sample string as long as the configured name and club widths.
      String[]  widest   = { "00", "00", "00:00.00",
                             buildMaxString(m_numNameChars, true),
                             buildMaxString(m_numClubChars, false) };
      float[] fieldWidth = new float[fields.Length];
      float totalWidth = 0;
      Font font = new Font(m_fontFamily, 100, GraphicsUnit.Pixel);
      float gap = TextRenderer.MeasureText("0", font).Width;  // between fields
      for (int f = 0; f < fields.Length; ++f)
      {
        // A disabled field keeps width 0 and adds nothing to totalWidth; a heading wider than its
        // sample widens that field.
        if (fields[f] != null)
        {
          fieldWidth[f] = TextRenderer.MeasureText(widest[f], font).Width;
          if (headings[f] != null)
          {
            fieldWidth[f] = Math.Max(fieldWidth[f], TextRenderer.MeasureText(headings[f][0].Text, font).Width);
          }
          fieldWidth[f] += gap;
          totalWidth += fieldWidth[f];
        }
      }

      // one font: a row fits its height, and every field its text across a column
      float size = Math.Min(100f * rowHeight / font.Height, 100f * columnWidth / totalWidth);
      font.Dispose();
      // Font needs a positive size, so a very small window is held at 1 pixel.
      font = new Font(m_fontFamily, Math.Max(size, 1f), GraphicsUnit.Pixel);

      // each field's left edge in a column, in proportion to its text
      int[] fieldX = new int[fields.Length + 1];
      float sum = 0;
      for (int f = 0; f < fields.Length; ++f)
      {
        // Left edges are cumulative shares of the column. For example, widths 100, 100 and 300 of
        // a 500 total in a 350-pixel column start at 0, 70 and 140; an absent field shares the
        // next field's edge.
        fieldX[f] = (int)(columnWidth * sum / totalWidth);
        sum += fieldWidth[f];
      }
      // Closing edge, so the last field's width, fieldX[f + 1] - fieldX[f], reaches the column's
      // right side.
      fieldX[fields.Length] = columnWidth;
      int pad = (int)(columnWidth * gap / 2 / totalWidth);  // half the gap on each side

      int y = 0;
      if (m_event != null)
      {
        // The event takes the left half and the heat the right half; with an odd width, the extra
        // pixel goes to the heat.
        placeLabel(m_event, font, ForeColor, 0, y, width / 2, rowHeight);
        placeLabel(m_heat, font, ForeColor, width / 2, y, width - width / 2, rowHeight);
        m_heat.TextAlign = ContentAlignment.TopRight;
        y += rowHeight;
      }
      if (m_eventName != null)
      {
        placeLabel(m_eventName, font, ForeColor, 0, y, width, rowHeight);
        y += rowHeight;
      }
      if (m_laneHeading != null)
      {
        // m_laneHeading stands for all the headings, since they are created together.
        for (int column = 0; column < m_numColumns; ++column)
        {
          for (int f = 0; f < fields.Length; ++f)
          {
            if (headings[f] != null)
            {
              placeLabel(headings[f][column], font, ForeColor, column * columnWidth + fieldX[f] + pad, y,
                         fieldX[f + 1] - fieldX[f] - 2 * pad, rowHeight);
            }
          }
        }
        y += rowHeight;
      }

      // the rows, top to bottom then the next column; row 0 only with a lane 0
      bool even = false;
      for (int row = 0; row < numRows; ++row)
      {
        // Rows fill one column top to bottom before the next. With 4 rows per column, row 5 lands
        // in column 1, slot 1.
        int column = row / rowsPerColumn;
        // Restarting here makes every column begin with the odd color.
        if (0 == row % rowsPerColumn)
        {
          even = false;
        }
        Color color = lineColor(&even);
        for (int f = 0; f < fields.Length; ++f)
        {
          if (fields[f] != null)
          {
            // The label index is offset by firstRow, so without lane 0, row 0 places lane 1's
            // labels.
            placeLabel(fields[f][firstRow + row], font, color, column * columnWidth + fieldX[f] + pad,
                       y + (row % rowsPerColumn) * rowHeight, fieldX[f + 1] - fieldX[f] - 2 * pad, rowHeight);
          }
        }
      }
      foreach (Label[] field in fields)
      {
        if (field != null)
        {
          // Without lane 0, label 0 is never placed, so it is hidden instead of left at its
          // default position.
          field[0].Visible = m_bLane0;
        }
      }
    }

    private static void placeLabel(Label label, Font font, Color color, int x, int y, int width, int height)
    {
      label.Font = font;
      label.ForeColor = color;
      label.SetBounds(x, y, width, height);
    }

    // alternate even/odd row colors
    unsafe private Color lineColor(bool* even)
    {
      // Returns the color for the current state and then flips it, so successive calls from a
      // false start give odd, even, odd.
      Color color = (*even)
        ? m_colorEven
        : m_colorOdd;
      *even = !*even;

      return color;
    }

    // resize event
    private void ScbdForm_Resize(object sender, System.EventArgs e)
    {
      setObjectPositions();
    }

    // mouse down event -- allow moving w/o a border
    private void ScbdForm_MouseDown(object sender, MouseEventArgs e)
    {
      // Releasing capture and sending a caption hit makes Windows run its normal title-bar drag,
      // moving the form until the button is released.
      Capture = false;
      SendMessageW
        ( Handle,
          WM_NCLBUTTONDOWN, new IntPtr(HTCAPTION), new IntPtr(pointToLparam(e.Location)));
    }

    // event specific PAINT method - there is one of these for
    // each scoreboard line: line, place, time, name, & clubs
    private void eventNamePaint(object sender, PaintEventArgs e)
    {
      if (m_bCapitalize)
      {
        // Text is rebuilt from the parser on every paint, so invalidating the label is enough to
        // show new data.
        m_eventName.Text = m_pParser.GetEventName().ToUpper();
      }
      else
      {
        m_eventName.Text = m_pParser.GetEventName();
      }
    }

    unsafe private void eventPaint(object sender, PaintEventArgs e)
    {
       m_event.Text = new string(LangSupport.getPtr(LangSupport.eSelector.sampleEvent)) +
                      m_pParser.GetEventNum();
    }

    unsafe private void heatPaint(object sender, PaintEventArgs e)
    {
      m_heat.Text = new string(LangSupport.getPtr(LangSupport.eSelector.sampleHeat)) +
                    m_pParser.GetHeatNum();
    }

    private void lanePaint(object sender, PaintEventArgs e)
    {
      // The index comes from the label's name; the check keeps it inside arrays of m_numLanes + 1
      // entries.
      ushort idx = laneIdxFromLabel(sender);
      if (m_numLanes >= idx)
      {
       m_lane[idx].Text = m_pParser.GetLane(idx);
      }
    }

    private void placePaint(object sender, PaintEventArgs e)
    {
      ushort idx = laneIdxFromLabel(sender);
      if (m_numLanes >= idx)
      {
       m_place[idx].Text = m_pParser.GetPlace(idx);
      }
    }

    private void timePaint(object sender, PaintEventArgs e)
    {
      ushort idx = laneIdxFromLabel(sender);
      if (m_numLanes >= idx)
      {
       m_time[idx].Text = m_pParser.GetTime(idx);
      }
    }

    private void namePaint(object sender, PaintEventArgs e)
    {
      ushort idx = laneIdxFromLabel(sender);
      // Names can be turned off, so both the array and the entry are checked before use.
      if ((m_numLanes >= idx) &&
          (m_name != null) &&
          (m_name[idx] != null))
      {
        if (m_bCapitalize)
        {
          m_name[idx].Text = m_pParser.GetName(idx).ToUpper();
        }
        else
        {
          m_name[idx].Text = m_pParser.GetName(idx);
        }
      }
    }

    private void clubPaint(object sender, PaintEventArgs e)
    {
      ushort idx = laneIdxFromLabel(sender);
      if ((m_numLanes >= idx) &&
          (m_club != null) &&
          (m_club[idx] != null))
      {
        if (m_bCapitalize)
        {
          m_club[idx].Text = m_pParser.GetClub(idx).ToUpper();
        }
        else
        {
          m_club[idx].Text = m_pParser.GetClub(idx);
        }

        // right justify if a numeric (hundredths value AND NOT splits)
        // by default use left justify
        if (isNumeric(m_club[idx].Text))
        {
          // isNumeric rejects empty text, so a blank club is aligned left.
          m_club[idx].TextAlign = ContentAlignment.TopRight;
        }
        else
        {
          m_club[idx].TextAlign = ContentAlignment.TopLeft;
        }
      }
    }

    private void updateLane
      ( uint lane, // 1 based
        bool laneChange,
        bool placeChange,
        bool timeChange
        )
    {
      // Parser lines above m_numLanes, up to 13, have no labels and are skipped.
      if (lane <= m_numLanes)
      {
        if (laneChange)
        {
          Label cur = m_lane[lane];
          if (cur != null)
          {
            cur.Invalidate();
          }
        }
        if (placeChange)
        {
          Label cur = m_place[lane];
          if (cur != null)
          {
            cur.Invalidate();
          }
        }
        if (timeChange)
        {
          Label cur = m_time[lane];
          if (cur != null)
          {
            cur.Invalidate();
          }
        }
      }
    }

    /// <summary>
    /// Name and club labels refresh together because nameChange covers both.
    /// </summary>
    private void updateName(uint lane) // 1-based
    {
      if (lane <= m_numLanes)
      {
        if (m_name != null)
        {
          Label cur = m_name[lane];
          if (cur != null)
          {
            cur.Invalidate();
          }
        }
        if (m_club != null)
        {
          Label cur = m_club[lane];
          if (cur != null)
          {
            cur.Invalidate();
          }
        }
      }
    }

    /// <summary>
    /// True only for non-empty text made entirely of digits: 123 is numeric, while 12.3 and an
    /// empty string are not.
    /// </summary>
    static bool isNumeric(String str)
    {
      if (String.IsNullOrEmpty(str))
      {
        return false;
      }

      for (int idx = 0; idx < str.Length; ++idx)
      {
        if (!Char.IsDigit(str[idx]))
        {
          return false;
        }
      }
      return true;
    }

    private static ushort laneIdxFromLabel(Object sender)
    {
      // For example, a sender named P10 gives 10. This relies on the names set in
      // initializeObjects.
      return Convert.ToUInt16(((Label)sender).Name.Substring(1));
    }

    private static int pointToLparam(Point pt)
    {
      // Packs x into the low 16 bits and y into the high 16 bits, the layout of a mouse-position
      // lParam.
      return (pt.X & 0xffff) | (pt.Y << 16);
    }

    private String buildMaxString(int numChars, bool multiWord)
    {
      // A fixed sample text cut to the requested length, with names starting at its first
      // character and clubs at its sixth; it is used only for width measurement.
      String source = "Tai, BabiloniaRandyGardnerMarkSpitzMichaelPhelpsKaterinaDewittIanThorpeAleksandrPopovPietervan den HoogenbandJohnnyWeissmuller";

      String res = (multiWord)
        ? source.Substring(0, numChars)
        : source.Substring(5, numChars);

      if (m_bCapitalize)
      {
        res = res.ToUpper();
      }
      return res;
    }
  }
}
