// A small working stand-in for the quote service, on 127.0.0.1, reached as the component's HTTP proxy.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace FinanceServer
{
  public class FinanceServer
  {
    // Symbol: id, last price, previous close.
    static Dictionary<string, decimal[]> quotes = new Dictionary<string, decimal[]>
    {
      { "NASDAQ:GOOG", new decimal[] { 694653, 1050.30m, 1040.00m } },
      { "NASDAQ:AAPL", new decimal[] { 22144, 171.05m, 173.20m } },
      { "NASDAQ:MSFT", new decimal[] { 358464, 84.56m, 83.99m } },
      { "NYSE:IBM", new decimal[] { 18241, 153.42m, 155.10m } }
    };

    public static void Main(string[] args)
    {
      Start(int.Parse(args[0]));
      Thread.Sleep(Timeout.Infinite);
    }

    public static int Start(int port)
    {
      TcpListener listener = new TcpListener(IPAddress.Loopback, port);
      listener.Start();
      new Thread(delegate () { while (true) { Answer(listener.AcceptTcpClient()); } }) { IsBackground = true }.Start();
      return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    static void Answer(TcpClient client)
    {
      using (client)
      {
        NetworkStream stream = client.GetStream();
        StreamReader reader = new StreamReader(stream);
        Uri uri = new Uri(new Uri("http://127.0.0.1/"), reader.ReadLine().Split(' ')[1]);
        while (!string.IsNullOrEmpty(reader.ReadLine())) { }
        string q = uri.AbsolutePath == "/finance/info" ? Regex.Match(uri.Query, "[?&]q=([^&]*)").Groups[1].Value : "";
        JArray array = new JArray();
        foreach (string symbol in Uri.UnescapeDataString(q).Split(','))
        {
          decimal[] quote;
          if (!quotes.TryGetValue(symbol, out quote)) { continue; }
          decimal change = quote[1] - quote[2];
          array.Add(new JObject
          {
            { "id", quote[0].ToString() },
            { "t", symbol.Split(':')[1] },
            { "e", symbol.Split(':')[0] },
            { "l", quote[1].ToString() },
            { "c", change.ToString("+0.00;-0.00") },
            { "cp", (100 * change / quote[2]).ToString("0.00") }
          });
        }
        StreamWriter writer = new StreamWriter(stream);
        writer.Write("HTTP/1.1 " + (array.Count > 0 ? "200 OK" : "400 Bad Request") + "\r\nConnection: close\r\n\r\n// " + array);
        writer.Flush();
      }
    }
  }
}
