/*
 * Lets a second launch of the application hand work to an instance that is already running, over a
 * loopback TCP connection. StartServer binds a listener on a port from
 * Partner.Instance.GetControllerPort, trying up to ten consecutive ports. It writes that port to
 * port.dat in the config folder and serves one request per connection on a background thread. The
 * client side reads port.dat, connects, sends a command and a parameter, and reads one reply; when
 * nothing answers, the command is queued in commands and replayed in this process by RunCommands.
 * Each command runs on the main form's UI thread, and every string on the wire is a 4-byte
 * big-endian length followed by UTF-8 bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NntpApp.forms;
using System.Net.Sockets;
using System.IO;
using System.Net;
using System.Threading;
using NntpApp.util;
using NntpApp.nntp.server;
using System.Windows.Forms;

namespace NntpApp.nntp
{
    public class ZalraDorController
    {
        /// <summary>
        /// The single shared controller; the private constructor means only this instance exists.
        /// </summary>
        public static readonly ZalraDorController Instance = new ZalraDorController();

        /// <summary>
        /// A command waiting to run locally, kept with its parameter.
        /// </summary>
        private class Command
        {
            public string cmd;
            public string param;
        }

        private TcpListener listener;
        /// <summary>
        /// Filled by SendCmdOrRun only when no other instance answered; RunCommands replays it in
        /// insertion order.
        /// </summary>
        private List<Command> commands = new List<Command>();

        private ZalraDorController()
        {
        }

        #region client

        /// <summary>
        /// True only when another instance replies exactly "ok". That instance answers "error" and
        /// exits if its main form is already disposed.
        /// </summary>
        public bool IsOtherInstanceRunning()
        {
            return SendCmd("instance_running", "") == "ok";
        }

        public void OpenZalradorLink(string link)
        {
            SendCmdOrRun("open_link", link);
        }

        public void OpenNZBFile(string link)
        {
            SendCmdOrRun("open_nzb", link);
        }

        public void Pause(bool pause)
        {
            SendCmdOrRun("pause", pause.ToString());
        }

        /// <summary>
        /// Any non-null reply counts as delivered, including "error". Only null (no reachable
        /// instance) queues the command for local execution.
        /// </summary>
        private void SendCmdOrRun(string cmd, string param)
        {
            string reply = SendCmd(cmd, param);
            if (reply != null)
                return;

            Command c = new Command();
            c.cmd = cmd;
            c.param = param;
            commands.Add(c);
        }

        /// <summary>
        /// Each queued command goes through RunCommand, so it needs forms.ZalraDor.Instance to
        /// exist; without it every command yields "error".
        /// </summary>
        public void RunCommands()
        {
            foreach (Command c in commands)
                RunCommand(c.cmd, c.param);
        }

        /// <summary>
        /// Signature used to marshal _RunCommand onto the UI thread through Control.Invoke.
        /// </summary>
        private delegate string RunCommandDlg(string cmd, string param);

        /// <summary>
        /// Returns null when port.dat is missing, the port is unusable, or any step throws, for
        /// example a refused connection or a timeout. A reply that breaks off is read by ReadString
        /// as "" rather than null, so it still counts as an answer.
        /// </summary>
        private string SendCmd(string cmd, string param)
        {
            try
            {
                string port_file = Path.Combine(Program.CfgPath, "port.dat");
                if (!FileUtil.ExistsFile(port_file))
                    return null;

                string str_port = FileUtil.GetFileAsString(port_file);
                int port = StringUtil.ToInt(str_port, -1);
                // Unparsable text becomes the -1 fallback passed to ToInt and is rejected here
                // along with zero and values that are too large.
                if (port <= 0 || port > 65536)
                    return null;

                using (TcpClient client = new TcpClient("127.0.0.1", port))
                {
                    // The 15-second limits keep a hung instance from blocking this caller
                    // indefinitely.
                    client.ReceiveTimeout = 15000;
                    client.SendTimeout = 15000;

                    Stream stream = client.GetStream();
                    try
                    {
                        // The command is written before the parameter, which matches the two
                        // ReadString calls in Run.
                        WriteString(stream, cmd);
                        WriteString(stream, param);
                        return ReadString(stream);
                    }
                    finally
                    {
                        stream.Close();
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        #endregion

        public void StartServer()
        {
            try
            {
                int port = Partner.Instance.GetControllerPort();
                // Up to ten attempts on consecutive ports; if 5000 is taken, 5001 is tried next,
                // and so on. On success, break leaves port holding the bound value.
                for (int i = 0; i < 10; i++)
                {
                    try
                    {
                        listener = new TcpListener(System.Net.IPAddress.Loopback, port);
                        listener.Start();
                        break;
                    }
                    catch (Exception ex)
                    {
                        Log(ex);
                        port++;
                    }
                }

                // Publishes the port so that SendCmd in a later launch can find this instance.
                FileUtil.SaveStringToFile(port.ToString(),
                    Path.Combine(Program.CfgPath, "port.dat"));

                // StopThread is handed over as the stop callback, which closes the listener.
                ThreadUtil.StartThread("Controller", Run, StopThread);
            }
            catch (Exception ex)
            {
                Log(ex);
            }
        }

        /// <summary>
        /// Stopping the listener makes the blocked AcceptTcpClient in Run throw, which ends its
        /// loop through the outer catch.
        /// </summary>
        public void StopThread()
        {
            if (listener != null)
                listener.Stop();
        }

        /// <summary>
        /// Serves one command per connection: read the command, read the parameter, run it, write
        /// the reply, then close.
        /// </summary>
        private void Run()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    try
                    {
                        // InvalidOperationException and ThreadAbortException stop the server loop;
                        // any other failure is logged and only drops this connection.
                        try
                        {
                            client.ReceiveTimeout = 15000;
                            client.SendTimeout = 15000;

                            Stream stream = client.GetStream();
                            try
                            {
                                string cmd = ReadString(stream);
                                string param = ReadString(stream);
                                string result = RunCommand(cmd, param);
                                // A null result is replaced with "" so WriteString always has a
                                // string to encode.
                                if (result == null) result = "";
                                WriteString(stream, result);
                                stream.Flush();
                            }
                            finally
                            {
                                stream.Close();
                            }
                        }
                        catch (InvalidOperationException)
                        {
                            break;
                        }
                        catch (ThreadAbortException)
                        {
                            break;
                        }
                        catch (Exception ex)
                        {
                            Log(ex);
                        }
                    }
                    finally
                    {
                        // Close errors are ignored so that cleanup cannot end the accept loop.
                        try { client.Close(); }
                        catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                Log(ex);
            }
        }

        private void Log(Exception e)
        {
            AppLog.Log("ZalradorController", e);
        }

        /// <summary>
        /// Calls from the listener thread are marshalled to the main form's thread with Invoke and
        /// block until the command finishes. Returns "error" if there is no main form or the call
        /// throws.
        /// </summary>
        private string RunCommand(string cmd, string param)
        {
            try
            {
                if (forms.ZalraDor.Instance == null)
                    return "error";

                if (forms.ZalraDor.Instance.InvokeRequired)
                {
                    return (string)forms.ZalraDor.Instance.Invoke(
                        new RunCommandDlg(_RunCommand),
                        new object[] { cmd, param });
                }
                else
                {
                    return _RunCommand(cmd, param);
                }
            }
            catch (Exception ex)
            {
                Log(ex);
                return "error";
            }
        }

        /// <summary>
        /// Dispatches on the exact command text; any unknown command yields "error".
        /// </summary>
        private string _RunCommand(string cmd, string param)
        {
            try
            {
                if (cmd == "instance_running")
                {
                    bool ok = false;
                    try
                    {
                        // A live form is flashed to draw attention. If the form is disposed, the
                        // instance exits and reports "error", so the caller treats it as not
                        // running.
                        if (!forms.ZalraDor.Instance.IsDisposed)
                        {
                            WinUtil.FlashWindow();
                            ok = true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    if (!ok)
                    {
                        try { Application.Exit(); }
                        catch (Exception) { }
                        return "error";
                    }
                    return "ok";
                }
                else if (cmd == "open_link")
                {
                    // Links without the prefix or failing validation are ignored, but "ok" is
                    // still returned, so the sender will not run them locally.
                    if (param.StartsWith("zalrador:") &&
                        ZalradorLinkUtil.IsValidLink(param))
                    {
                        ZalradorLinkUtil.OpenLink(forms.ZalraDor.Instance, param, true);
                        WinUtil.FlashWindow();
                    }
                    return "ok";
                }
                else if (cmd == "open_nzb")
                {
                    AppCommandsWindows.Instance.ImportNewzbinFile(param);
                    WinUtil.FlashWindow();
                    return "ok";
                }
                else if (cmd == "pause")
                {
                    // Compared with "True" because Pause sends bool.ToString(), which produces
                    // "True" or "False".
                    AppEvents.SetPauseDownloads(param == "True");
                    return "ok";
                }

                return "error";
            }
            catch (Exception ex)
            {
                Log(ex);
                return "error";
            }
        }

        #region msg format

        /// <summary>
        /// Reads the length, then that many bytes one at a time; for example 00 00 00 03 followed
        /// by three bytes gives a 3-byte string. An early end of stream or any exception gives "",
        /// and a negative length also gives "" because the loop never runs.
        /// </summary>
        private string ReadString(Stream stream)
        {
            try
            {
                int len = ReadInt(stream);
                MemoryStream bytes = new System.IO.MemoryStream();

                for (int i = 0; i < len; i++)
                {
                    int b = stream.ReadByte();
                    if (b == -1)
                        return "";
                    bytes.WriteByte((byte)b);
                }

                return System.Text.Encoding.UTF8.GetString(bytes.ToArray());
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// The prefix counts UTF-8 bytes, not characters; "é" encodes to 2 bytes, so its prefix is
        /// 2.
        /// </summary>
        private void WriteString(Stream stream, string str)
        {
            byte[] data = System.Text.Encoding.UTF8.GetBytes(str);
            WriteInt(stream, data.Length);
            stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Most significant byte first; 300 is written as 00 00 01 2C.
        /// </summary>
        private void WriteInt(Stream stream, int val)
        {
            stream.WriteByte((byte)((val >> 24)));
            stream.WriteByte((byte)((val >> 16)));
            stream.WriteByte((byte)((val >> 8)));
            stream.WriteByte((byte)(val));
        }

        /// <summary>
        /// Reassembles the four bytes in the order WriteInt wrote them.
        /// </summary>
        private int ReadInt(Stream stream)
        {
            int ch1 = stream.ReadByte() & 0xff;
            int ch2 = stream.ReadByte() & 0xff;
            int ch3 = stream.ReadByte() & 0xff;
            int ch4 = stream.ReadByte() & 0xff;
            return (ch1 << 24) | (ch2 << 16) | (ch3 << 8) | ch4;
        }

        #endregion
    }
}
