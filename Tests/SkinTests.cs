/*
 * Covers skin storage under skin/ beside the program and the colour helpers in ColorTool. Tests
 * that need a picture draw into one temp PNG, and Dispose removes that file and the skin folders
 * the tests create, leaving the shipped default skin in place. Several checks first open a file
 * with FileShare.Read, to show pictures and configs are still read while another reader holds
 * them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Common;
using Skin;
using Xunit;

public class SkinTests : IDisposable
{
    /// <summary>
    /// GetTempFileName creates an empty file; Draw overwrites it with a PNG.
    /// </summary>
    string picture = Path.GetTempFileName();

    public void Dispose()
    {
        File.Delete(picture);
        foreach (string dir in new[] { "skin/t1", "skin/user", "skin/empty" })
            if (Directory.Exists(Tool.RootPath + dir))
                Directory.Delete(Tool.RootPath + dir, true);
    }

    static SkinParam Skin(string id, string path, Color main)
    {
        // The name carries & and angle brackets to check escaping, and SkinPath, a full path,
        // decides the folder the skin is saved in.
        return new SkinParam { SkinID = id, Name = "name & <" + id + ">", SkinPath = Tool.RootPath + path, MainColor = main, SmallImage = "", BackgroundImage = "" };
    }

    /// <summary>
    /// rects alternates Color and Rectangle; any other order fails the casts.
    /// </summary>
    void Draw(Color background, params object[] rects)
    {
        using (Bitmap bitmap = new Bitmap(100, 100))
        using (Graphics g = Graphics.FromImage(bitmap))
        {
            g.Clear(background);
            for (int i = 0; i < rects.Length; i += 2)
                g.FillRectangle(new SolidBrush((Color)rects[i]), (Rectangle)rects[i + 1]);
            bitmap.Save(picture, System.Drawing.Imaging.ImageFormat.Png);
        }
    }

    // Another reader that lets others only read the file.
    static FileStream OpenForReading(string path)
    {
        // Any later open must ask only for read access, or it fails while this stream is open.
        return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
    }

    [Fact]
    public void ManagerListsSavesAndDeletesSkins()
    {
        Assert.True(Manager.Save(Skin("t1", "skin/t1", Color.FromArgb(10, 20, 30))));
        Assert.True(Skin("t2", "skin/user/t2", Color.FromArgb(200, 100, 0)).Save());
        // Three skins are expected: the shipped default, t1, and t2 nested under skin/user; the
        // empty folder counts as none.
        Directory.CreateDirectory(Tool.RootPath + "skin/empty");

        List<SkinParam> skins = Manager.Load();
        Assert.Equal(3, skins.Count);
        Assert.Contains(skins, s => s.SkinID == "default");
        SkinParam t1 = skins.Find(s => s.SkinID == "t1");
        Assert.Equal("name & <t1>", t1.Name);
        Assert.Equal(Color.FromArgb(10, 20, 30).ToArgb(), t1.MainColor.ToArgb());
        Assert.Equal(Color.FromArgb(200, 100, 0).ToArgb(), skins.Find(s => s.SkinID == "t2").MainColor.ToArgb());

        Assert.True(Manager.Del("t2"));
        Assert.False(Directory.Exists(Tool.RootPath + "skin/user/t2"));
        // The folder is gone, so a second delete reports false.
        Assert.False(Manager.Del("t2"));
    }

    [Fact]
    public void SkinParamLoadsTheSkinOrTheDefaultsAndShadesByMainColor()
    {
        SkinParam missing = new SkinParam();
        // Loading an absent skin still succeeds, using the default colours.
        Assert.True(missing.Load("missing"));
        Assert.Equal(SkinParam.DEFAULTMAINCOLOR.ToArgb(), missing.MainColor.ToArgb());

        SkinParam shipped = SkinParam.GetInstance();
        Assert.Equal("default", shipped.SkinID);
        Assert.Equal("Default", shipped.Name);
        Assert.Equal(Color.FromArgb(133, 206, 243).ToArgb(), shipped.MainColor.ToArgb());
        using (OpenForReading(Tool.RootPath + "skin/default/config.xml"))
        {
            SkinParam read = new SkinParam();
            read.Load("default");
            Assert.Equal("Default", read.Name);
        }

        // Reload updates the instance GetInstance returned; a grey main colour, with no
        // saturation, gives a grey shade.
        SkinParam.Reload("default", Color.FromArgb(128, 128, 128));
        Assert.Equal(Color.FromArgb(222, 222, 222).ToArgb(), shipped.Group1DarkColor.ToArgb());
        SkinParam.Reload("default", Color.FromArgb(255, 128, 0));
        // Orange gives a shade with its hue, 30.1, at saturation 0.12 and brightness 0.94.
        Assert.Equal(ColorTool.HSBtoRGB(30.1, 0.12, 0.94).GetColor().ToArgb(), shipped.Group1DarkColor.ToArgb());
        Assert.Equal(Color.FromArgb(255, 128, 0).ToArgb(), shipped.MainColor.ToArgb());
    }

    [Fact]
    public void RgbAndHsbConvertBothWays()
    {
        // Max 255 and min 0 give saturation and brightness 1; hue is 60 × 128/255 ≈ 30.1.
        ColorTool.HSB hsb = ColorTool.RGBtoHSB(255, 128, 0);
        Assert.Equal(30.1, hsb.Hue, 1);
        Assert.Equal(1, hsb.Saturation);
        Assert.Equal(1, hsb.Brightness);
        // Red is max and green is min, so the hue is 360 − 60 × 128/255 ≈ 329.9.
        Assert.Equal(329.9, ColorTool.RGBtoHSB(255, 0, 128).Hue, 1);
        Assert.Equal(0, ColorTool.RGBtoHSB(90, 90, 90).Saturation);
        Assert.Equal(new ColorTool.RGB(255, 128, 0), ColorTool.HSBtoRGB(30, 1, 1));
        Assert.Equal(new ColorTool.RGB(0, 128, 255), ColorTool.HSBtoRGB(210, 1, 1));
        // Saturation 0 gives equal channels, 0.2 × 255 = 51.
        Assert.Equal(new ColorTool.RGB(51, 51, 51), ColorTool.HSBtoRGB(100, 0, 0.2));
        // Hue 360 wraps round to red.
        Assert.Equal(new ColorTool.RGB(255, 0, 0), ColorTool.HSBtoRGB(360, 1, 1));
    }

    [Fact]
    public void GetMainColorByFilePathGivesTheMostFrequentColour()
    {
        Color main = Color.FromArgb(200, 50, 50), other = Color.FromArgb(50, 50, 200);
        // Of 10000 pixels, black covers 5100, the main colour 4900 − 625 − 900 = 3375, the other
        // 625 and white 900; the main colour is still expected, so black and white are passed
        // over.
        Draw(Color.Black, main, new Rectangle(15, 15, 70, 70), other, new Rectangle(20, 20, 25, 25), Color.White, new Rectangle(50, 50, 30, 30));
        Assert.Equal(main.ToArgb(), ColorTool.GetMainColorByFilePath(picture).ToArgb());
        using (OpenForReading(picture))
            Assert.Equal(main.ToArgb(), ColorTool.GetMainColorByFilePath(picture).ToArgb());
        // A path that can't be read gives the default main colour.
        Assert.Equal(SkinParam.DEFAULTMAINCOLOR, ColorTool.GetMainColorByFilePath(picture + ".none"));
    }

    [Fact]
    public void IsDarkColorChecksTheTopRowsOfAPicture()
    {
        Draw(Color.White, Color.Black, new Rectangle(0, 0, 100, 10));
        // The top 10 rows are all black, so they count as dark; over all 100 rows, 90 are white.
        Assert.True(ColorTool.IsDarkColor(picture, 10));
        using (OpenForReading(picture))
            Assert.True(ColorTool.IsDarkColor(picture, 10));
        Assert.False(ColorTool.IsDarkColor(picture, 100));
        Assert.False(ColorTool.IsDarkColor(picture + ".none", 10));
        Assert.False(ColorTool.IsDarkColor(Color.FromArgb(230, 230, 230)));
        // Yellow is expected to count as dark, and light grey not.
        Assert.True(ColorTool.IsDarkColor(Color.Yellow));
        Assert.True(ColorTool.IsNoiseColor(100, 100, 14, 50));
        Assert.False(ColorTool.IsNoiseColor(100, 100, 15, 85));
    }
}
