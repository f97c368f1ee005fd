/*
 * Tests the cross-promotion menu against lists, images and videos written to a temp folder and
 * given by file URL, or in one test served over local HTTP. A test builds entries with Entry,
 * writes them with List, launches with that list's URL, waits for the downloads and reads the
 * promo canvas under Content, the cache folder and the printed lines. A promo fetched during a
 * visit to Main shows only when Main is entered again, which Revisit brings about.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PromoTests : Play
{
    const string Content = "CrossPromo/CrossPromo_Canvas/Content/";
    /// <summary>
    /// Each test gets its own folder, since xUnit builds a new instance of the class for every
    /// test.
    /// </summary>
    readonly string folder = Path.Combine(Path.GetTempPath(), "racing2d-promo-" + Guid.NewGuid().ToString("N"));

    public PromoTests()
    {
        Directory.CreateDirectory(folder);
    }

    string Url(string name)
    {
        return new Uri(Path.Combine(folder, name)).AbsoluteUri;
    }

    // A PNG header, enough for its size, and an MP4 movie header of the given length.
    void Files(int width, int height, string image)
    {
        var png = new byte[24];
        new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82 }.CopyTo(png, 0);
        // Only the low byte of width and height is written, so sizes up to 255 fit; Entry writes
        // 64 by 32.
        png[19] = (byte)width;
        png[23] = (byte)height;
        File.WriteAllBytes(Path.Combine(folder, image), png);
    }

    void Video(string name, int seconds)
    {
        var mp4 = new byte[40];
        // With mvhd at offset 4, the stub's reader takes the time scale from bytes 20 to 23 and
        // the duration from 24 to 27, read big-endian as 1 and seconds, so 3 gives 3 s; more than
        // 255 does not fit.
        System.Text.Encoding.ASCII.GetBytes("mvhd").CopyTo(mp4, 4);
        mp4[23] = 1;
        mp4[27] = (byte)seconds;
        File.WriteAllBytes(Path.Combine(folder, name), mp4);
    }

    string Entry(string package, string type, string color, bool isNew, int skipDelay = 2)
    {
        // Writes the entry's PNG as a side effect; both versions start at 1 so tests can raise
        // them by text replacement.
        Files(64, 32, package + ".png");
        return "{\"gameName\":\"" + package + "\",\"gameURL\":\"https://play.google.com/store/apps/details?id=" + package +
            "\",\"promotionType\":\"" + type + "\",\"imageURL\":\"" + Url(package + ".png") + "\",\"imageVersion\":\"1\",\"videoURL\":\"" +
            Url(package + ".mp4") + "\",\"videoVersion\":\"1\",\"skipDelay\":" + skipDelay + ",\"borderColor_\":\"" + color +
            "\",\"isNew\":" + (isNew ? "true" : "false") + ",\"orientation\":\"Landscape\"}";
    }

    string List(params string[] entries)
    {
        File.WriteAllText(Path.Combine(folder, "list.json"), "{\"count\":" + entries.Length + ",\"data\":[" + string.Join(",", entries) + "]}");
        return Url("list.json");
    }

    // To a race and back to Main, where the menu shows a ready promo.
    void Revisit()
    {
        Do("click Race", "click CharacterSelection/Window/Goku", "click SelectLevel/Window/Level1", "wait 2", "key Escape", "tap Canvas/Pause/GoToMain", "wait 1");
    }

    string CachedList()
    {
        return Path.Combine(Application.persistentDataPath, "CrossPromo", "ec98409s8d4r09013s2r48089zes20");
    }

    [Fact]
    public void PromoIsCachedShownOnTheNextVisitClosedAndLinksToTheStore()
    {
        Launch(promoJsonURL: List(Entry("com.a.game", "Image", "FF0000FF", true), Entry("com.b.game", "Image", "00FF00FF", false)));
        Do("wait 1.5");
        // After 1.5 s the list and the first entry's image are cached, yet nothing has slid in on
        // this visit.
        Assert.True(File.Exists(CachedList()));
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "CrossPromo", "com.a.game.png")));
        Assert.False(Printed("[anim] " + Content.TrimEnd('/') + ": SlideIn"));

        Revisit();
        AssertPrinted("[anim] " + Content.TrimEnd('/') + ": SlideIn");
        Assert.True(Find(Content + "Landscape/Image").activeInHierarchy);
        Assert.Equal("com.a.game", Get<Image>(Content + "Landscape/Image").sprite.name);
        // The border takes the entry's colour, written with a leading #, and New follows isNew.
        Assert.Equal("#FF0000FF", Get<Image>(Content + "Landscape/Borders/Top").color.ToString());
        Assert.True(Find(Content + "Landscape/New").activeSelf);
        // Closing slides the promo out and moves on to the next entry, com.b.game, which is not
        // new.
        Do("tap " + Content + "Landscape/Close", "wait 1.5");
        AssertPrinted("[anim] " + Content.TrimEnd('/') + ": SlideOut");
        Assert.Equal("com.b.game", Get<Image>(Content + "Landscape/Image").sprite.name);
        Assert.False(Find(Content + "Landscape/New").activeSelf);

        Revisit();
        Do("tap " + Content + "Landscape/Image");
        AssertPrinted("[url] https://play.google.com/store/apps/details?id=com.b.game");
        Do("wait 1.5");
        Assert.Equal("64x32", Get<Image>(Content + "Landscape/Image").sprite.name);
    }

    // Serves the video from this machine once the test lets it go, so that it downloads for a while.
    string ServeVideoWhen(ManualResetEvent release, int seconds)
    {
        // Port 0 lets the system choose a free port; the probe is stopped at once so HttpListener
        // can take that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        string prefix = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        var server = new HttpListener();
        server.Prefixes.Add(prefix);
        server.Start();
        Video("served.mp4", seconds);
        // The thread takes one request, holds the reply until release is set or 10 s pass, then
        // sends served.mp4 whatever path was asked and closes the server.
        new Thread(() =>
        {
            var context = server.GetContext();
            release.WaitOne(10000);
            var bytes = File.ReadAllBytes(Path.Combine(folder, "served.mp4"));
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
            server.Close();
        }) { IsBackground = true }.Start();
        return prefix + "com.v.game.mp4";
    }

    [Fact]
    public void VideoPromoShowsAsAnImageWhileItsVideoDownloadsThenPlaysMutingTheRest()
    {
        var release = new ManualResetEvent(false);
        string entry = Entry("com.v.game", "Video", "0000FFFF", false, skipDelay: 2).Replace(Url("com.v.game.mp4"), ServeVideoWhen(release, 3));
        Launch(promoJsonURL: List(entry));
        Do("wait 1.5");
        // While the video is still held back, the promo already shows the image with a plain X to
        // close.
        Assert.Equal("com.v.game", Get<Image>(Content + "Landscape/Image").sprite.name);
        Assert.Equal("X", Get<Text>(Content + "Landscape/Close/Text").text);

        release.Set();
        string cached = Path.Combine(Application.persistentDataPath, "CrossPromo", "com.v.game.mp4");
        // Polls for up to 100 rounds of 50 ms, about 5 s in all, stepping the host 0.02 s each
        // round so it sees the download end.
        for (int i = 0; i < 100 && !File.Exists(cached); i++)
        {
            Thread.Sleep(50);
            Do("wait 0.02");
        }
        // With the video in the cache the close button counts the 2 s skipDelay and is disabled.
        Assert.Equal("2", Get<Text>(Content + "Landscape/Close/Text").text);
        Assert.False(Get<Button>(Content + "Landscape/Close").enabled);

        Revisit();
        AssertPrinted("[video] com.v.game.mp4");
        Assert.True(Find(Content + "Landscape/Video").activeInHierarchy);
        Assert.True(Get<AudioSource>("Main Camera").mute);
        Assert.False(Get<AudioSource>(Content + "CrossPromo_VideoPlayer").mute);
        Assert.Equal("1", Get<Text>(Content + "Landscape/Close/Text").text);
        // 2.5 s later the skip delay and the 3 s video are over: X is back and enabled, and the
        // camera sounds again.
        Do("wait 2.5");
        Assert.Equal("X", Get<Text>(Content + "Landscape/Close/Text").text);
        Assert.True(Get<Button>(Content + "Landscape/Close").enabled);
        Assert.False(Get<AudioSource>("Main Camera").mute);
        AssertPrinted("[anim] " + Content.TrimEnd('/') + ": Shake");
    }

    [Fact]
    public void OfflineTheCachedListAndImageServeAndWithNoCacheTheDownloadIsRetried()
    {
        string url = List(Entry("com.a.game", "Image", "FF0000FF", true));
        Launch(promoJsonURL: url);
        Do("wait 1.5");
        // A non-fresh start whose list URL is missing falls back on the cached list and the cached
        // image.
        Launch(fresh: false, promoJsonURL: Url("missing.json"));
        Do("wait 1.5");
        Assert.Equal("64x32", Get<Image>(Content + "Landscape/Image").sprite.name);
        Revisit();
        AssertPrinted("[anim] " + Content.TrimEnd('/') + ": SlideIn");

        // A fresh start has no cache, and a list that does not yet exist leaves nothing cached.
        Launch(promoJsonURL: Url("later.json"));
        Do("wait 1.5");
        Assert.False(File.Exists(CachedList()));
        File.Copy(Path.Combine(folder, "list.json"), Path.Combine(folder, "later.json"));
        // Once the file appears, waiting 10 s is enough for a retry to fetch it.
        Do("wait 10");
        Assert.True(File.Exists(CachedList()));
        Assert.Equal("com.a.game", Get<Image>(Content + "Landscape/Image").sprite.name);
    }

    [Fact]
    public void LandscapePromoOnAPortraitScreenUsesItsPortraitLayout()
    {
        Launch(promoJsonURL: List(Entry("com.a.game", "Image", "FF0000FF", true)));
        // The orientation is set after Launch yet still decides the layout, so the layout is
        // chosen only when the promo is shown.
        Screen.orientation = ScreenOrientation.Portrait;
        Do("wait 1.5");
        Assert.Equal("com.a.game", Get<Image>(Content + "LandscapeForPortrait/Image").sprite.name);
        Assert.Null(Get<Image>(Content + "Landscape/Image").sprite);

        Launch(promoJsonURL: List(Entry("com.a.game", "Image", "FF0000FF", true)));
        Screen.orientation = ScreenOrientation.LandscapeRight;
        Do("wait 1.5");
        Assert.Equal("com.a.game", Get<Image>(Content + "Landscape/Image").sprite.name);
    }

    [Fact]
    public void VideoDownloadedBeforeTheFirstPrepareIsPreparedByIt()
    {
        // The video is written before launch, so it is already present when the first Prepare
        // runs; the test expects no exception and the 2 s countdown.
        Video("com.v.game.mp4", 3);
        Launch(promoJsonURL: List(Entry("com.v.game", "Video", "0000FFFF", false)));
        Do("wait 1.5");
        Assert.DoesNotContain(lines, line => line.StartsWith("[exception]"));
        Assert.Equal("2", Get<Text>(Content + "Landscape/Close/Text").text);
    }

    // A sprite named after the game is a fresh download; one named by its size comes from the cache.
    [Fact]
    public void ChangedImageVersionIsDownloadedAfterARestartOrWithANewGame()
    {
        string entry = Entry("com.a.game", "Image", "FF0000FF", true);
        Launch(promoJsonURL: List(entry));
        Do("wait 1.5");
        string second = List(entry.Replace("\"imageVersion\":\"1\"", "\"imageVersion\":\"2\""));
        // A start with image version 2 is cut off after 0.5 s and restarted; the restart still
        // downloads the new version.
        Launch(fresh: false, promoJsonURL: second);
        Do("wait 0.5");
        Launch(fresh: false, promoJsonURL: second);
        Do("wait 1.5");
        Assert.Equal("com.a.game", Get<Image>(Content + "Landscape/Image").sprite.name);

        Launch(fresh: false, promoJsonURL: List(entry.Replace("\"imageVersion\":\"1\"", "\"imageVersion\":\"3\""), Entry("com.c.game", "Image", "00FF00FF", false)));
        Do("wait 1.5");
        Assert.Equal("com.a.game", Get<Image>(Content + "Landscape/Image").sprite.name);
    }

    [Fact]
    public void GeneratorWritesAListThatTheControllerReadsBack()
    {
        Launch();
        File.WriteAllText(Path.Combine(folder, "entries.json"), "[" + Entry("com.a.game", "Image", "FF0000FF", true) + "," +
            Entry("com.b.game", "Image", "11223344", false).Replace("\"gameName\":\"com.b.game\"", "\"gameName\":\"B, {the} game\"") + "]");
        string output = Path.Combine(folder, "generated.json");
        // The generate command takes the output path, then a file holding a JSON array of entries.
        Do("generate " + output + " " + Path.Combine(folder, "entries.json"));
        AssertPrinted("generated " + output);

        var list = JsonUtility.FromJson<CrossPromo_Controller.DataWrapper>(File.ReadAllText(output));
        Assert.Equal(2, list.count);
        Assert.Equal("11223344", list.data[1].borderColor_);
        Assert.Equal("B, {the} game", list.data[1].gameName);
        Assert.Equal("com.b.game.png", Path.GetFileName(list.data[1].imageURL));

        Launch(promoJsonURL: new Uri(output).AbsoluteUri);
        Do("wait 1.5");
        Assert.Equal("#FF0000FF", Get<Image>(Content + "Landscape/Close").color.ToString());
        Assert.True(Find(Content + "Landscape/New").activeSelf);
    }
}
