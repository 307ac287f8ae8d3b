/*
 * Exercises the SonicGoogleStock component through its six outputs, with local TCP listeners set
 * as the default web proxy. One test covers empty inputs and requests that fail or get a non-quote
 * page; the other serves quotes, waits for the component to expire, and checks the parsed values
 * and the continuous flag.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Grasshopper.Kernel;
using Xunit;

namespace Tests
{
  public class SonicGoogleStockTests
  {
    SonicGoogleStock.SonicGoogleStock component = new SonicGoogleStock.SonicGoogleStock();
    List<string> quoted = new List<string> { "GOOG", "AAPL" };
    /// <summary>
    /// Six nulls: what a solve that sets no output returns.
    /// </summary>
    List<object>[] none = new List<object>[6];

    List<object>[] Solve(string market, List<string> tickers, object cont)
    {
      GH_DataAccess access = new GH_DataAccess(new object[] { market, tickers, cont }, 6);
      component.Solve(access);
      return access.Outputs;
    }

    [Fact]
    public void EmptyInputsReturnAndAFailedRequestPublishesTheStoredLists()
    {
      Assert.Equal(none, Solve(null, quoted, true));
      Assert.Equal(none, Solve("NASDAQ", new List<string>(), true));
      TcpListener page = new TcpListener(IPAddress.Loopback, 0);
      page.Start();
      // Port 0 gets a free port; this listener then receives the component's request.
      WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)page.LocalEndpoint).Port);
      Assert.Equal(none, Solve("NASDAQ", quoted, null));
      // Closing without a reply makes the request fail.
      page.AcceptTcpClient().Close();
      // No expiry follows the failure, yet the next solve publishes empty lists instead of nulls.
      Assert.False(component.AwaitExpiry(3000));
      Assert.All(Solve("NASDAQ", quoted, null), Assert.Empty);
      Solve("NASDAQ", quoted, null);
      using (TcpClient client = page.AcceptTcpClient())
      {
        StreamReader reader = new StreamReader(client.GetStream());
        while (!string.IsNullOrEmpty(reader.ReadLine())) { }
        new StreamWriter(client.GetStream()) { AutoFlush = true }.Write("HTTP/1.1 200 OK\r\n\r\n<html>");
      }
      Assert.False(component.AwaitExpiry(3000));
      Assert.All(Solve("NASDAQ", quoted, null), Assert.Empty);
    }

    [Fact]
    public void QuotesArriveOnTheSolveAfterTheComponentExpiresAndContinuousOutputKeepsThemWhileARequestIsPending()
    {
      WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", FinanceServer.FinanceServer.Start(0));
      Assert.Equal(none, Solve("NASDAQ", quoted, null));
      Assert.True(component.AwaitExpiry(10000));
      // Values follow the server's table: GOOG changes by 1050.30 - 1040.00 = +10.30, and 100 *
      // 10.30 / 1040.00 gives 0.99 percent; AAPL changes by 171.05 - 173.20 = -2.15, or -1.24
      // percent.
      List<object>[] expected =
      {
        new List<object> { "694653", "22144" },
        new List<object> { "NASDAQ", "NASDAQ" },
        new List<object> { "GOOG", "AAPL" },
        new List<object> { "1050.30", "171.05" },
        new List<object> { "+10.30", "-2.15" },
        new List<object> { "0.99", "-1.24" }
      };
      Assert.Equal(expected, Solve("NASDAQ", quoted, null));
      List<string> other = new List<string> { "MSFT" };
      // With the continuous flag set, new tickers still return the stored quotes while their
      // request is pending.
      Assert.Equal(expected, Solve("NASDAQ", other, true));
      Assert.True(component.AwaitExpiry(10000));
      Assert.Equal(other, Solve("NASDAQ", other, true)[2]);
    }
  }
}
