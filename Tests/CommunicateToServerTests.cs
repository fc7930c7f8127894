/*
 * Runs the client's scroll-text and statistics calls against a local HTTP listener from
 * OfficialSite.Program, each test with a fresh temp folder and port. SoftConfig is one shared
 * object, so the constructor points both ServerUrl and OfficialSite at the listener and clears SSI
 * and LST. Serial test runs, set in CommonTests, keep tests from overwriting each other's
 * settings. The listener adds one line to si.log for each accepted report, and the tests count
 * those lines.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using Common;
using CommunicateToServer;
using Xunit;

public class CommunicateToServerTests : IDisposable
{
    /// <summary>
    /// The same instance the code under test reads, so setting it here redirects that code.
    /// </summary>
    SoftConfig config = SoftConfig.GetInstance();
    string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    string log;
    HttpListener site;

    public CommunicateToServerTests()
    {
        Directory.CreateDirectory(folder);
        log = Path.Combine(folder, "si.log");
        string url = "http://localhost:" + FreePort();
        site = OfficialSite.Program.Start(folder, url + "/");
        config.ServerUrl = config.OfficialSite = url;
        config.SSI = false;
        config.LST = "";
    }

    public void Dispose()
    {
        site.Close();
        Directory.Delete(folder, true);
    }

    static int FreePort()
    {
        // Port 0 makes the system choose an unused port; it is released at once so HttpListener
        // can take it.
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    string[] Logged()
    {
        // No log file means no report was accepted.
        return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
    }

    [Fact]
    public void GetLinesReadsEachLineAndNoneWithoutTheFile()
    {
        File.WriteAllText(Path.Combine(folder, "scrolltext.xml"), "<Lines><Line Text=\"a\" Url=\"http://x/1\" Color=\"Red\"/><Line Text=\"b\" Url=\"http://x/2\" Color=\"Blue\"/></Lines>");
        List<ScrollText.Line> lines = ScrollText.GetLines();
        Assert.Equal(2, lines.Count);
        Assert.Equal("a", lines[0].Text);
        Assert.Equal("http://x/1", lines[0].Url);
        Assert.Equal(Color.Red.ToArgb(), lines[0].ForeColor.ToArgb());
        Assert.Equal("b", lines[1].Text);
        File.Delete(Path.Combine(folder, "scrolltext.xml"));
        // With the file gone the listener answers 404, and an empty list is expected.
        Assert.Empty(ScrollText.GetLines());
    }

    [Fact]
    public void SubmitInfoReportsTheSetupOnceAndSavesIt()
    {
        new StatisticsInfo().SubmitInfo();
        Assert.True(config.SSI);
        XmlDocument saved = new XmlDocument();
        saved.Load(Tool.RootPath + "SoftConfig.xml");
        // SubmitInfo is expected to save the settings to SoftConfig.xml; XmlSerializer writes a
        // bool as lowercase "true".
        Assert.Equal("true", saved.DocumentElement["SSI"].InnerText);
        Assert.Equal(config.LST, saved.DocumentElement["LST"].InnerText);
        Assert.True(Tool.CDate(config.LST) > DateTime.Now.AddMinutes(-1));
        string[] logged = Logged();
        Assert.Single(logged);
        // Log fields are time, method, softid and version, separated by tabs.
        Assert.Equal("1", logged[0].Split('\t')[1]);
        Assert.Equal(Tool.GetVersion(), logged[0].Split('\t')[3]);
        // SSI is now true, so a second call sends nothing.
        new StatisticsInfo().SubmitInfo();
        Assert.Single(Logged());
    }

    [Fact]
    public void SubmitUseInfoReportsOncePerCalendarDay()
    {
        // LST is today, so no use report goes out.
        config.LST = DateTime.Now.ToString();
        new StatisticsInfo().SubmitUseInfo();
        Assert.Empty(Logged());
        // One minute before today's midnight is yesterday, so method 2 is sent and LST moves to
        // today.
        config.LST = DateTime.Today.AddMinutes(-1).ToString();
        new StatisticsInfo().SubmitUseInfo();
        Assert.Equal("2", Logged()[0].Split('\t')[1]);
        Assert.Equal(DateTime.Today, Tool.CDate(config.LST).Date);
    }

    [Fact]
    public void WithoutTheSiteNothingChanges()
    {
        // With the listener closed every request fails, GetGetPage gives "", and the settings must
        // stay as the constructor left them.
        site.Close();
        StatisticsInfo info = new StatisticsInfo();
        info.SubmitInfo();
        info.SubmitUseInfo();
        Assert.False(config.SSI);
        Assert.Equal("", config.LST);
        Assert.Empty(ScrollText.GetLines());
    }
}
