/*
 * Sends one command over a local named pipe and returns the reply string, or null when connecting,
 * writing or reading fails.
 */
using System;
using System.IO.Pipes;
using System.Security.Principal;
using System.IO;

namespace DorreTor.Module
{
    /// <summary>
    /// Pipe通信 Client
    /// </summary>
    public class PipeClient
    {
    public static string Send(string command, string service = "love.wallpaper.pipe")
    {
      try
      {
        using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", service, PipeDirection.InOut, PipeOptions.None, TokenImpersonationLevel.Impersonation))
        {
          // Waits at most 100 ms for the server; a timeout throws and ends as null.
          pipeClient.Connect(100);
          StreamString ss = new StreamString(pipeClient);
          var uri = new UriBuilder("pipe", service) { Path = command };
          ss.WriteString(uri.ToString());
          string result = ss.ReadString();
          pipeClient.Close();
          return result;
        }
      }catch { }
      return null;
    }
  }
}
