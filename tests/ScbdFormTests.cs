/*
 * Runs the real board against a pseudo-terminal pair made by socat, so the form opens an ordinary
 * serial device while each test writes console frames into the linked end. Each test instance gets
 * its own temporary directory holding both links; the constructor creates it and starts socat, and
 * Dispose kills socat and removes it. The tests drive the form's message loop by hand with
 * Application.DoEvents instead of Application.Run.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Scoreboard;
using Xunit;

// the board on a serial line from socat: Port is the program's end, the test writes to the other
public class ScbdFormTests : IDisposable
{
  String m_dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
  Process m_socat;

  String Port
  {
    get { return Path.Combine(m_dir, "port"); }
  }

  public ScbdFormTests()
  {
    Directory.CreateDirectory(m_dir);
    // raw,echo=0 keeps the line from translating or echoing bytes, so frames arrive exactly as
    // written.
    m_socat = Process.Start("socat", "pty,link=" + Port + ",raw,echo=0 pty,link=" + m_dir + "/console,raw,echo=0");
    // socat creates the links asynchronously, so this waits at most 50 × 100 ms = 5 s for the
    // console end to appear.
    for (int i = 0; (i < 50) && !File.Exists(m_dir + "/console"); ++i)
    {
      Thread.Sleep(100);
    }
  }

  public void Dispose()
  {
    m_socat.Kill();
    Directory.Delete(m_dir, true);
  }

  static ScbdForm board(String port, ushort numColumns, bool bLane0, Size size)
  {
    // Arguments follow Main's setting order: UTF-8 off, 10 lanes, 16 name and 3 club chars,
    // event/heat, event name and headings on, place order off, names on, countries off, clubs on,
    // capitalize and transparency off.
    ScbdForm form = new ScbdForm(port, false, 10, numColumns, 16, 3, true, true, true, bLane0, false,
                                 true, false, true, false, false, Point.Empty, size,
                                 Color.White, Color.Yellow, Color.Black);
    form.Show();
    Application.DoEvents();
    return form;
  }

  // pump the form's events until the label shows the text, 10 seconds at most
  static String waitFor(Form form, String name, String text)
  {
    Control label = form.Controls[name];
    for (int i = 0; (i < 200) && (label.Text != text); ++i)
    {
      Application.DoEvents();
      Thread.Sleep(50);
    }
    return label.Text;
  }

  [Fact]
  public void StartOpensTheBoardWithTheSettings()
  {
    Form shown = null;
    bool lane8Name = false;
    EventHandler close = delegate
    {
      // Runs once the loop started by the entry point goes idle: it records the form, checks for
      // an N8 label and closes the form, which lets Application.Run return.
      shown = Application.OpenForms[0];
      lane8Name = shown.Controls.ContainsKey("N8");
      shown.Close();
    };
    Application.Idle += close;
    try
    {
      typeof(ScbdForm).Assembly.EntryPoint.Invoke(null, new object[] { new String[] { Port } });
    }
    finally
    {
      // Removed even when Main throws, so no later test's idle event closes its own form.
      Application.Idle -= close;
    }
    Assert.Equal("Scoreboard", shown.Text);
    Assert.Equal(new Size(640, 480), shown.ClientSize);
    Assert.True(lane8Name);
  }

  [Fact]
  public void BoardFillsItsWindowWithoutOverlap()
  {
    using (ScbdForm form = board(Port, 2, true, new Size(800, 400)))
    {
      foreach (Size size in new[] { new Size(800, 400), new Size(500, 700) })
      {
        form.ClientSize = size;
        Control[] shown = form.Controls.Cast<Control>().Where(c => c.Visible).ToArray();
        // The test expects 11 * 5 + 2 * 5 + 3 = 68 visible labels at both the wide and the tall
        // size.
        Assert.Equal(11 * 5 + 2 * 5 + 3, shown.Length);
        foreach (Control label in shown)
        {
          Assert.True(form.ClientRectangle.Contains(label.Bounds), label.Name + " " + label.Bounds);
          Assert.True(label.Width > 0 && label.Height > 0, label.Name + " " + label.Bounds);
          Assert.DoesNotContain(shown, other => other != label && other.Bounds.IntersectsWith(label.Bounds));
        }
        // Edges must pass 90 % of each side, e.g. a right edge beyond 720 at width 800, so the
        // labels fill the window rather than only fit inside it.
        Assert.True(shown.Max(c => c.Right) > size.Width * 9 / 10);
        Assert.True(shown.Max(c => c.Bottom) > size.Height * 9 / 10);
      }
    }
  }

  [Fact]
  public void WhatTheConsoleSendsShowsOnTheBoard()
  {
    using (ScbdForm form = board(Port, 1, false, new Size(640, 480)))
    using (FileStream console = new FileStream(m_dir + "/console", FileMode.Open, FileAccess.Write))
    {
      byte[] frames = System.Text.Encoding.ASCII.GetBytes(
        "\x01NEWRACE 5 2\x04\x01TITLELIST|Men 100m Free\x04\x01STARTLIST|4|Ann Lee|CAN\x04\x01NETTIME 4 1 00:47.92\x04");
      console.Write(frames, 0, frames.Length);
      console.Flush();

      // Frames travel through the pty after Write returns, so each label is polled rather than
      // read at once.
      Assert.Equal("00:47.92", waitFor(form, "T4", "00:47.92"));
      Assert.Equal("Ann Lee", waitFor(form, "N4", "Ann Lee"));
      Assert.Equal("CAN", waitFor(form, "C4", "CAN"));
      Assert.Equal("1", waitFor(form, "P4", "1"));
      Assert.Equal("Event 5", form.Controls.Cast<Control>().Single(c => c.Text.StartsWith("Event")).Text);
      Assert.Contains(form.Controls.Cast<Control>(), c => c.Text == "Men 100m Free");
    }
  }

  [Fact]
  public void ClickMovesTheBorderlessWindow()
  {
    using (ScbdForm form = board(Port, 1, false, new Size(640, 480)))
    {
      // the drag starts while the button is down: the capture a press takes must go before it
      form.Capture = true;
      // OnMouseDown is protected, so reflection raises the press directly without a real click.
      MethodInfo onDown = typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance);
      onDown.Invoke(form, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 10, 20, 0) });
      Assert.False(form.Capture);
    }
  }
}
