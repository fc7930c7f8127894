/*
 * Holds the program's interface skin settings: the skin's ID, name, image names, a main color,
 * colors derived from it, and font choices. One shared instance is created lazily by GetInstance,
 * which loads the skin whose ID comes from Common.SoftConfig. Reload loads another skin into that
 * same instance and then forces a given main color. Load reads config.xml from a folder under the
 * root path and falls back to defaults on any failure, and ComputeColor then derives all eight
 * group, line and darkest colors from the main color's hue. Save writes back only the name, ID,
 * small image, main color and background image, so the derived colors and fonts are rebuilt on
 * every load.
 */
using System;
using System.Text;
using System.Drawing;
using System.Xml;
using System.IO;
using System.Security;

namespace Skin
{
    /// <summary>
    /// 软件界面（皮肤）参数
    /// </summary>
    public class SkinParam
    {
        /// <summary>
        /// 皮肤编号
        /// </summary>
        private string m_skinID;
        /// <summary>
        /// 皮肤编号
        /// </summary>
        public string SkinID
        {
            get { return this.m_skinID; }
            set { this.m_skinID = value; }
        }

        /// <summary>
        /// 皮肤名称
        /// </summary>
        private string m_name;
        /// <summary>
        /// 皮肤名称
        /// </summary>
        public string Name
        {
            get { return this.m_name; }
            set { this.m_name = value; }
        }

        /// <summary>
        /// 小图标
        /// </summary>
        private string m_smallImage;
        /// <summary>
        /// 小图标
        /// </summary>
        public string SmallImage
        {
            get { return this.m_smallImage; }
            set { this.m_smallImage = value; }
        }
        /// <summary>
        /// 主颜色
        /// </summary>
        private Color m_mainColor;
        /// <summary>
        /// 主颜色
        /// </summary>
        public  Color MainColor
        {
            get { return this.m_mainColor; }
            set { this.m_mainColor = value; }
        }
        /// <summary>
        /// 背景图片
        /// </summary>
        private string m_backgroundImage;
        /// <summary>
        /// 背景图片
        /// </summary>
        public  string BackgroundImage
        {
            get { return this.m_backgroundImage; }
            set { this.m_backgroundImage = value; }
        }
        /// <summary>
        ///  第1组亮背景颜色
        /// </summary>
        private Color m_group1LightColor;
        /// <summary>
        ///  第1组亮背景颜色
        /// </summary>
        public Color Group1LightColor
        {
            get { return this.m_group1LightColor; }
            set { this.m_group1LightColor = value; }
        }
        /// <summary>
        ///第1组暗背景颜色
        /// </summary>
        private Color m_group1DarkColor;
        /// <summary>
        /// 第1组暗背景颜色
        /// </summary>
        public Color Group1DarkColor
        {
            get { return this.m_group1DarkColor; }
            set { this.m_group1DarkColor = value; }
        }
        /// <summary>
        /// 第2组亮背景颜色
        /// </summary>
        private Color m_group2LightColor;
        /// <summary>
        /// 第2组亮背景颜色
        /// </summary>
        public Color Group2LightColor
        {
            get { return this.m_group2LightColor; }
            set { this.m_group2LightColor = value; }
        }
        /// <summary>
        /// 第2组暗背景颜色
        /// </summary>
        private Color m_group2DarkColor;
        /// <summary>
        /// 第2组暗背景颜色
        /// </summary>
        public Color Group2DarkColor
        {
            get { return this.m_group2DarkColor; }
            set { this.m_group2DarkColor = value; }
        }
        /// <summary>
        /// 第3组亮背景颜色
        /// </summary>
        private Color m_group3LightColor;
        /// <summary>
        /// 第3组亮背景颜色
        /// </summary>
        public Color Group3LightColor
        {
            get { return this.m_group3LightColor; }
            set { this.m_group3LightColor = value; }
        }
        /// <summary>
        /// 第3组暗背景颜色
        /// </summary>
        private Color m_group3DarkColor;
        /// <summary>
        /// 第3组暗背景颜色
        /// </summary>
        public Color Group3DarkColor
        {
            get { return this.m_group3DarkColor; }
            set { this.m_group3DarkColor = value; }
        }
        /// <summary>
        /// 所有边框
        /// </summary>
        private Color m_lineColor;
        /// <summary>
        /// 所有边框
        /// </summary>
        public Color LineColor
        {
            get { return this.m_lineColor; }
            set { this.m_lineColor = value; }
        }
        /// <summary>
        /// 最暗背景色
        /// </summary>
        private Color m_bestDarkColor;
        /// <summary>
        /// 最暗背景色
        /// </summary>
        public Color BestDarkColor
        {
            get { return this.m_bestDarkColor; }
            set { this.m_bestDarkColor = value; }
        }
        /// <summary>
        /// 标题字体颜色
        /// </summary>
        private Color m_titleFontColor;
        /// <summary>
        /// 标题字体颜色
        /// </summary>
        public Color TitleFontColor
        {
            get { return this.m_titleFontColor; }
            set { this.m_titleFontColor = value; }
        }
              /// <summary>
        /// 字体颜色
        /// </summary>
        private Color m_fontColor;
        /// <summary>
        /// 字体颜色
        /// </summary>
        public Color FontColor
        {
            get { return this.m_fontColor; }
            set { this.m_fontColor = value; }
        }
        /// <summary>
        /// 皮肤字体
        /// </summary>
        private  string m_skinFontFamily;
        /// <summary>
        /// 皮肤字体
        /// </summary>
        public string SkinFontFamily
        {
            get { return m_skinFontFamily; }
            set { m_skinFontFamily = value; }
        }
        /// <summary>
        /// 因為字體名字的原因 微软雅黑有三個點位 所以要有個偏移
        /// </summary>
        private int m_diffrentFontFamilyY;
        /// <summary>
        /// 因為字體名字的原因 微软雅黑有三個點位 所以要有個偏移
        /// </summary>
        public int DiffrentFontFamilyY
        {
            get { return m_diffrentFontFamilyY; }
            set { m_diffrentFontFamilyY = value; }
        }
        /// <summary>
        /// 皮肤路径
        /// </summary>
        private string m_skinPath;

        /// <summary>
        /// 皮肤路径
        /// </summary>
        public string SkinPath
        {
            get { return this.m_skinPath; }
            set { this.m_skinPath = value; }
        }
        #region 构造函数
        /// <summary>
        /// Leaves every color as Color.Empty and every string null until Load runs; GetInstance
        /// calls Load right after constructing.
        /// </summary>
        public SkinParam()
        {
        }
        #endregion

        /// <summary>
        /// 获取皮肤对象
        /// </summary>
        /// <returns>实例</returns>
        public static SkinParam GetInstance()
        {
            // The first call creates the instance and loads the configured skin; later calls
            // return the same object without reading the file again.
            if (_instance == null)
            {
                _instance = new SkinParam();
                _instance.Load(Common.SoftConfig.GetInstance().SkinID);
            }
            return _instance;
        }
        /// <summary>
        /// 加载皮肤
        /// </summary>
        /// <param name="skinID">皮肤编号</param>
        /// <param name="c">主颜色</param>
        public static void Reload(string skinID,Color c)
        {
            // GetInstance must have run first, because _instance is used here without a null
            // check. Load derives colors from the file's MainColor; the passed color then
            // overrides it, and ComputeColor runs again so the derived colors follow c rather than
            // the file.
            SkinParam._instance.Load(skinID);
            SkinParam._instance.MainColor = c;
            SkinParam._instance.ComputeColor();
        }
        /// <summary>
        /// 加载皮肤
        /// </summary>
        /// <param name="skinID">皮肤编号</param>
        public bool Load(string skinID)
        {
            //先在根目录找 
            string skinFilePath = System.IO.Path.Combine(Common.Tool.RootPath, "skin/" + skinID);
            //如果没有在用户目录找
            if (!System.IO.Directory.Exists(skinFilePath))
                skinFilePath = System.IO.Path.Combine(Common.Tool.RootPath, "skin/user/" + skinID); 
            //皮肤配置文件路径
            string configPath=Path.Combine(skinFilePath, "config.xml");
            //如果不存在
            if (!File.Exists(configPath))
            {
                // Execution continues into the try block after this; opening the missing file then
                // throws, and the catch applies the defaults again, so SkinPath still ends up set
                // to the searched folder.
                LoadDefault();
            }
            try
            {
                // Set before parsing, so a later Save writes into this folder even if reading the
                // XML fails.
                SkinPath = skinFilePath;
                XmlDocument document = new XmlDocument();
                using (FileStream stream = new FileStream(configPath, FileMode.Open, FileAccess.Read))
                    document.Load(stream);
                XmlElement root=document.DocumentElement;
                //加载数据
                SkinID = root.SelectSingleNode("SkinID").InnerText;
                Name = root.SelectSingleNode("Name").InnerText;
                SmallImage = root.SelectSingleNode("SmallImage").InnerText;
                BackgroundImage = root.SelectSingleNode("BackgroundImage").InnerText;
                MainColor = Common.Tool.StringToColor(root.SelectSingleNode("MainColor").InnerText);
                // The font colors are fixed here and are never read from the file.
                FontColor = Color.FromArgb(84,84,84);
                TitleFontColor = Color.FromArgb(1,1,1);
                // Constructing a FontFamily for a font that is not installed throws, so 微软雅黑 is
                // tried with its -3 vertical offset and 宋体 with offset 0 is the fallback.
                FontFamily family=new FontFamily("宋体");
                DiffrentFontFamilyY = 0;
                try
                {
                    family = new FontFamily("微软雅黑");
                    DiffrentFontFamilyY = -3;
                }
                catch (Exception)
                {
                    family = new FontFamily("宋体");
                }

                SkinFontFamily =family.Name;
            }
            catch
            {
                LoadDefault();
            }
            // This runs on every path, including after defaults, so the derived colors are always
            // filled in; Load returns true even when the file could not be read.
            ComputeColor();
            return true;
        }

        /// <summary>
        /// 根据主题颜色进行颜色计算
        /// </summary>
        private void ComputeColor()
        {
            // Only the hue of the main color is kept. Saturation decides the branch: a tinted
            // color gets hue-tinted shades, while a gray such as (128,128,128), with R=G=B, has
            // saturation 0 and takes the gray branch.
            ColorTool.HSB hsbMainColor = ColorTool.RGBtoHSB(this.MainColor.R, this.MainColor.G, this.MainColor.B);
            if (hsbMainColor.Saturation > 0.01)
            {
                // Groups 1 and 2 are pale, with brightness 0.93 to 0.96 and low saturation; group
                // 3 is strong and mid-dark, and BestDarkColor is the darkest and most saturated.
                // Each Dark shade has more saturation or less brightness than its Light partner.
                Group1DarkColor = ColorTool.HSBtoRGB(hsbMainColor.Hue, 0.12, 0.94).GetColor();
                Group1LightColor = ColorTool.HSBtoRGB(hsbMainColor.Hue, 0.09, 0.96).GetColor();
                Group2DarkColor = ColorTool.HSBtoRGB(hsbMainColor.Hue, 0.22, 0.93).GetColor();
                Group2LightColor = ColorTool.HSBtoRGB(hsbMainColor.Hue, 0.14, 0.95).GetColor();
                Group3DarkColor = ColorTool.HSBtoRGB(hsbMainColor.Hue, 0.65, 0.45).GetColor();
                Group3LightColor = ColorTool.HSBtoRGB(hsbMainColor.Hue, 0.62, 0.55).GetColor();
                LineColor = ColorTool.HSBtoRGB(hsbMainColor.Hue, 0.5, 0.7).GetColor();
                BestDarkColor = ColorTool.HSBtoRGB(hsbMainColor.Hue, 0.9, 0.4).GetColor();
            }
            else
            {
                // Saturation is 0 throughout, so the hue has no effect and every result is a gray,
                // ranging from brightness 0.95 down to 0.20.
                Group1DarkColor = ColorTool.HSBtoRGB(hsbMainColor.Hue, 0.00, 0.87).GetColor();
                Group1LightColor = ColorTool.HSBtoRGB(hsbMainColor.Hue, 0.0, 0.95).GetColor();
                Group2DarkColor = ColorTool.HSBtoRGB(hsbMainColor.Hue, 0.00, 0.54).GetColor();
                Group2LightColor = ColorTool.HSBtoRGB(hsbMainColor.Hue, 0.00, 0.60).GetColor();
                Group3DarkColor = ColorTool.HSBtoRGB(hsbMainColor.Hue, 0.00, 0.24).GetColor();
                Group3LightColor = ColorTool.HSBtoRGB(hsbMainColor.Hue, 0.00, 0.36).GetColor();
                LineColor = ColorTool.HSBtoRGB(hsbMainColor.Hue, 0.00, 0.39).GetColor();
                BestDarkColor = ColorTool.HSBtoRGB(hsbMainColor.Hue, 0, 0.20).GetColor();
            }
        }
        /// <summary>
        /// 保存参数信息
        /// </summary>
        /// <returns>保存是否成功</returns>
        public bool Save()
        {
            try
            {
                //生成XML
                StringBuilder writer = new StringBuilder();
                // The XML is built by hand. SecurityElement.Escape replaces <, >, &, " and ' so
                // text values cannot break the markup, and a null value yields an empty element;
                // MainColor goes through ColorToString without escaping.
                writer.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<Param>\r\n");
                writer.Append("<Name>" + SecurityElement.Escape(this.Name) + "</Name>\r\n");
                writer.Append("<SkinID>" + SecurityElement.Escape(this.SkinID) + "</SkinID>\r\n");
                writer.Append("<SmallImage>" + SecurityElement.Escape(this.SmallImage) + "</SmallImage>\r\n");
                writer.Append("<MainColor>" + Common.Tool.ColorToString(this.MainColor) + "</MainColor>\r\n");
                writer.Append("<BackgroundImage>" + SecurityElement.Escape(this.BackgroundImage) + "</BackgroundImage>\r\n");
                writer.Append("</Param>");
                //判断目录是否存在，以创建
                if (!System.IO.Directory.Exists(this.SkinPath))
                    System.IO.Directory.CreateDirectory(this.SkinPath);
                //打开XML控制文件

                FileStream stream = new FileStream(this.SkinPath + "/config.xml", FileMode.Create, FileAccess.Write);
                // Disposing the writer, also when writing fails, flushes the text and closes the
                // underlying file stream.
                using (StreamWriter XMLWriter = new StreamWriter(stream))
                    XMLWriter.Write(writer.ToString());
                // Callers learn of a failure only through this boolean; every exception in
                // building, creating the folder or writing returns false.
                return true;
            }
            catch
            {
                return false;
            }
        }
        #region 私有方法

        /// <summary>
        /// 加载默认参数
        /// </summary>
        private void LoadDefault()
        {       
            // Only these five values are reset. SkinID, Name, SmallImage, SkinPath and
            // DiffrentFontFamilyY keep whatever they held before, which after a Reload can be the
            // previous skin's values.
            this.MainColor = SkinParam.DEFAULTMAINCOLOR;
            this.BackgroundImage = "";
            this.FontColor = Color.FromArgb(84, 84, 84);
            this.TitleFontColor = Color.FromArgb(1, 1, 1);
            this.SkinFontFamily = "宋体";
            
        }

        #endregion

        #region 静态字段
        //默认主颜色
        public static Color DEFAULTMAINCOLOR=Color.FromArgb(133, 206, 243);
        //主题色，暂时以一个为主题
        private static SkinParam _instance = null;
        #endregion

    }
}
