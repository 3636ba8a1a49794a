/*
 * Checks the serial-protocol parser by feeding frames wrapped in 0x01 and 0x04 and reading back
 * which fields it flagged and which line it reported. State is read through m_parser, one line at
 * a time, as lane, place, time, name and club joined by commas. Cases cover race control, name and
 * result lists, fixed-column Q messages, place-to-line mapping, malformed input, and frames split
 * or joined across reads.
 */
using System;
using Scoreboard;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SwissParserTests
{
  SwissParser m_parser = new SwissParser(false, false, 16, 3);

  // what the parser reports for the data, as "flag ... line"
  static unsafe string feed(string data)
  {
    // ProcessRcvData is static and writes through pointers, so the flags are locals passed by
    // address.
    bool eventChange, heatChange, laneChange, placeChange, timeChange, nameChange;
    uint line;
    SwissParser.ProcessRcvData(data, &eventChange, &heatChange, &laneChange, &placeChange, &timeChange, &nameChange, &line);
    return (eventChange ? "event " : "") + (heatChange ? "heat " : "") + (laneChange ? "lane " : "") +
           (placeChange ? "place " : "") + (timeChange ? "time " : "") + (nameChange ? "name " : "") + line;
  }

  static string send(string text)
  {
    return feed("\x01" + text + "\x04");
  }

  string row(ushort line)
  {
    return String.Join(",", m_parser.GetLane(line), m_parser.GetPlace(line), m_parser.GetTime(line),
                       m_parser.GetName(line), m_parser.GetClub(line));
  }

  [Fact]
  public void ConsoleCommandsRunARace()
  {
    Assert.Equal("event heat lane place time name 14", send("NEWRACE 12 3"));
    Assert.Equal("12 3", m_parser.GetEventNum() + " " + m_parser.GetHeatNum());
    Assert.Equal("lane time 4", send("RUNTIME 4 00:25.1"));
    Assert.Equal("4,,00:25.1,,", row(4));
    Assert.Equal("lane place time name 4", send("NETTIME 4 1 00:47.92"));
    Assert.Equal("4,1,00:47.92,,", row(4));
    // STARTRACE empties places and times but keeps lanes, as row 4 shows.
    Assert.Equal("place time 14", send("STARTRACE"));
    Assert.Equal("4,,,,", row(4));
    send("TITLELIST|Men 100m Free");
    Assert.Equal("event heat lane place time name 14", send("CLEARSCBD"));
    Assert.Equal(",,,,", row(4));
    // CLEARSCBD also empties the event and heat numbers and the event name set by TITLELIST.
    Assert.Equal("", m_parser.GetEventNum() + m_parser.GetHeatNum() + m_parser.GetEventName());
  }

  [Fact]
  public void ListsKeepNamesAndPutResultsInPlaceOrder()
  {
    Assert.Equal("event heat lane place time name 14", send("RACEINIT|7|2"));
    Assert.Equal("event 0", send("TITLELIST|Women 200m IM"));
    Assert.Equal("Women 200m IM", m_parser.GetEventName());
    Assert.Equal("lane name 5", send("STARTLIST|5|Ann Lee|CAN"));
    Assert.Equal("5,,,Ann Lee,CAN", row(5));
    Assert.Equal("lane place time name 3", send("NETTIME 3 2 02:11.00"));

    // the first result clears the lines and puts them in place order
    Assert.Equal("lane place time name 14", send("RESULTLIST|1|5|02:10.00"));
    Assert.Equal("5,1,02:10.00,Ann Lee,CAN", row(1));
    Assert.Equal(",,,,", row(5));
    Assert.Equal("lane place time name 2", send("RESULTLIST|2|3|02:11.00"));
    Assert.Equal("3,2,02:11.00,,", row(2));
    Assert.Equal("lane place time name 3", send("NETTIME 4 3 02:12.00"));

    // a name list fills in the line that shows the lane
    Assert.Equal("name 2", send("NAMELIST|3|Bea Cruz|USA"));
    Assert.Equal("3,2,02:11.00,Bea Cruz,USA", row(2));
    Assert.Equal("event heat 0", send("EVENTHEAT|8|1"));
    Assert.Equal("8 1", m_parser.GetEventNum() + " " + m_parser.GetHeatNum());
    Assert.Equal("5,1,02:10.00,Ann Lee,CAN", row(1));
  }

  [Fact]
  public void QuantumLinesReadFixedColumns()
  {
    Assert.Equal("event heat lane place time name 14", send("QRACE 3 1"));
    Assert.Equal("event 0", send("QEVENT Men 50m Fly"));
    Assert.Equal("Men 50m Fly", m_parser.GetEventName());
    // The name message is fixed-width: a two-column lane, a padded name, then the country, with
    // the padding trimmed from the name.
    Assert.Equal("lane name 4", send("QNAME  4J. SMITH        USA"));
    Assert.Equal("lane time 4", send("QRUNNING  4 12.34"));
    Assert.Equal("4,,12.34,J. SMITH,USA", row(4));

    // A header line holding RESULTS clears all lines before the numbered results follow.
    Assert.Equal("lane place time name 14", send("QRESULTS RESULTS"));
    Assert.Equal(",,,,", row(4));
    Assert.Equal("lane place time name 1", send("QRESULTS  1 4 24.56"));
    Assert.Equal("4,1,24.56,J. SMITH,USA", row(1));

    Assert.Equal("lane place time name 14", send("QSUMMARY SUMMARY"));
    Assert.Equal("lane place time name 2", send("QSUMMARY  2 7P. JONES        GBR 25.01"));
    Assert.Equal("7,2,25.01,P. JONES,GBR", row(2));
    Assert.Equal("event heat lane place time name 14", send("QCLRSCRN"));
    Assert.Equal(",,,,", row(2));
  }

  [Fact]
  public void PlaceOneIsTheTopRowWithAndWithoutLane0()
  {
    send("RESULTLIST|1|3|01:00.00");
    Assert.Equal("3,1,01:00.00,,", row(1));

    SwissParser lane0 = new SwissParser(true, true, 16, 3);
    Assert.Equal("lane place time name 0", send("RESULTLIST|1|3|01:00.00"));
    Assert.Equal("3,1,01:00.00,,", row(0));
    Assert.Equal("lane place time name 13", send("NETTIME 2 14 01:09.00"));
    // Place 0 is rejected and reports nothing.
    Assert.Equal("0", send("RESULTLIST|0|2|01:01.00"));
  }

  [Fact]
  public void MalformedMessagesChangeNothing()
  {
    send("NEWRACE 5 1");
    send("STARTLIST|4|Ann Lee|CAN");
    String[] bad =
    {
      "RUNTIME x 00:10.0", "RUNTIME 14 00:10.0", "NETTIME 4 1", "NETTIME 4 15 00:10.0", "NEWRACE 6",
      "STARTLIST|4|Bea Cruz", "RESULTLIST|x|4|00:10.0", "EVENTHEAT|6", "QRUNNING XX00:10.0", "BOGUS 1 2"
    };
    foreach (String text in bad)
    {
      Assert.Equal("0", send(text));
    }
    Assert.Equal("5 1", m_parser.GetEventNum() + " " + m_parser.GetHeatNum());
    Assert.Equal("4,,,Ann Lee,CAN", row(4));
  }

  [Fact]
  public unsafe void FramesAreCutFromTheReceivedData()
  {
    send("NEWRACE 5 1");
    // Bytes before 0x01 are dropped, and an unfinished frame is held until a later read brings its
    // 0x04.
    Assert.Equal("0", feed("noise\x01RUNTIME 2 00:"));
    Assert.Equal("lane time 2", feed("05.0\x04"));
    Assert.Equal("2,,00:05.0,,", row(2));

    // Two frames in a single read are both applied.
    feed("\x01RUNTIME 3 00:06.0\x04\x01RUNTIME 4 00:07.0\x04");
    Assert.Equal("00:06.0 00:07.0", m_parser.GetTime(3) + " " + m_parser.GetTime(4));

    // one char at a time: the end of the frame reports it
    bool eventChange = false, heatChange, laneChange, placeChange, timeChange, nameChange;
    uint line;
    foreach (char chr in "\x01TITLELIST|100m Back\x04")
    {
      SwissParser.ProcessRcvChr(chr, &eventChange, &heatChange, &laneChange, &placeChange, &timeChange, &nameChange, &line);
    }
    Assert.True(eventChange);
    Assert.Equal("100m Back", m_parser.GetEventName());
  }
}
