/*
 * Appends each traced message to BuzzGUI.log in the current directory as a record of the time, the
 * message and a freshly thrown exception's text, ending in ***.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace BuzzGUI
{
    // all the problem is that WPF consumes exceptions

    class WPFTraceListener : TraceListener
    {
        override public void Write(string message)
        {
#pragma warning disable 168
            try { throw new Exception(); }
            catch (Exception e)
            {
                using (var sw = new StreamWriter("BuzzGUI.log", true))
                {
                    sw.WriteLine("[{0}]\n{1}\n\n{2}\n***\n", DateTime.Now, message, e.ToString());
                }
            }
#pragma warning restore 168
        }

        override public void WriteLine(string message)
        {
            // Records already end in blank lines, so no newline is added.
            Write(message);
        }
    }
}
