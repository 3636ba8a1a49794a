/*
 * Holds the board's fixed texts as zero-terminated UTF-16 copies in unmanaged memory and returns a
 * raw pointer to one, chosen by eSelector.
 */
using System;
using System.Runtime.InteropServices;

namespace Scoreboard
{
  // the board's texts, in the order of eSelector
  public static class LangSupport
  {
    public enum eSelector
    {
      banner,
      sampleEvent,
      sampleHeat,
      lane,
      place,
      time,
      name,
      club,
      country
    };

    // zero-terminated copies, kept as long as the program runs
    static readonly IntPtr[] m_text =
    {
      Marshal.StringToHGlobalUni("Scoreboard"),
      Marshal.StringToHGlobalUni("Event "),
      Marshal.StringToHGlobalUni("Heat "),
      Marshal.StringToHGlobalUni("Lane"),
      Marshal.StringToHGlobalUni("Place"),
      Marshal.StringToHGlobalUni("Time"),
      Marshal.StringToHGlobalUni("Name"),
      Marshal.StringToHGlobalUni("Club"),
      Marshal.StringToHGlobalUni("Country")
    };

    public static unsafe char* getPtr(eSelector sel)
    {
      // The enum value is the array index, so a text added to eSelector needs its string at the
      // same position in m_text.
      return (char*)m_text[(int)sel];
    }
  }
}
