/*
 * Converts colors between RGB (integer channels 0..255) and HSB (hue 0..360, saturation and
 * brightness 0..1), and samples picture files to judge their colors. GetMainColorByFilePath reads
 * a bitmap, skips a 15 px border and near-white pixels, groups the remaining samples into buckets
 * of similar color and returns the color of the largest bucket. IsDarkColor(path, checkHeight)
 * samples the top rows and lets each pixel vote through IsDarkColor(Color), which converts with
 * RGBtoHSB. Both file readers decode the whole file into a bitmap, read pixels with GetPixel on a
 * coarse grid and dispose the bitmap after sampling.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Common;

namespace Skin
{
    public class ColorTool
    {
        #region 颜色相关
        /// <summary>
        /// Holds a color as hue, saturation and brightness. The constructor and every setter clamp
        /// values into range instead of rejecting them, so HSB(400, -1, 0.5) holds 360, 0 and 0.5.
        /// </summary>
        public struct HSB
        {
            /// <summary>
            /// All three components are zero, the same as default(HSB), so it compares equal to
            /// RGBtoHSB(0, 0, 0).
            /// </summary>
            public static readonly HSB Empty = new HSB( );

            /// <summary>
            /// Compares doubles exactly, so two conversions that differ only in the last bit are
            /// unequal.
            /// </summary>
            public static bool operator ==( HSB item1, HSB item2 )
            {
                if ( item1.Hue == item2.Hue && item1.Saturation == item2.Saturation && item1.Brightness == item2.Brightness )
                    return true;
                return false;
            }

            public static bool operator !=( HSB item1, HSB item2 )
            {
                if ( item1.Hue == item2.Hue && item1.Saturation == item2.Saturation && item1.Brightness == item2.Brightness )
                    return false;
                return true;
            }

            private double hue;
            private double saturation;
            private double brightness;

            public double Hue
            {
                get { return hue; }
                // Clamps to 0..360. Both 0 and 360 are stored as distinct values even though
                // HSBtoRGB treats them as the same hue.
                set { hue = ( value > 360 ) ? 360 : ( ( value < 0 ) ? 0 : value ); }
            }

            public double Saturation
            {
                get { return saturation; }
                set { saturation = ( value > 1 ) ? 1 : ( ( value < 0 ) ? 0 : value ); }
            }

            public double Brightness
            {
                get { return brightness; }
                set { brightness = ( value > 1 ) ? 1 : ( ( value < 0 ) ? 0 : value ); }
            }

            public HSB( double h, double s, double b )
            {
                hue = ( h > 360 ) ? 360 : ( ( h < 0 ) ? 0 : h );
                saturation = ( s > 1 ) ? 1 : ( ( s < 0 ) ? 0 : s );
                brightness = ( b > 1 ) ? 1 : ( ( b < 0 ) ? 0 : b );
            }

            public override bool Equals( object obj )
            {
                // The type check rejects nulls and other boxed types before the unboxing cast,
                // which would otherwise throw.
                if ( obj == null || GetType( ) != obj.GetType( ) ) return false;
                return this == ( HSB )obj;
            }

            public override int GetHashCode( )
            {
                // XORs the component hashes, so equal values give equal hashes as Equals requires.
                return ( ( Hue.GetHashCode( ) ^ Saturation.GetHashCode( ) ^ Brightness.GetHashCode( ) ) );
            }
        }

        /// <summary>
        /// Integer color channels that the constructor and every setter clamp to 0..255, so
        /// RGB(300, -5, 10) stores 255, 0 and 10.
        /// </summary>
        public struct RGB
        {
            public static readonly RGB Empty = new RGB( );

            public static bool operator ==( RGB item1, RGB item2 )
            {
                if ( item1.Red == item2.Red && item1.Green == item2.Green && item1.Blue == item2.Blue )
                    return true;
                return false;
            }

            public static bool operator !=( RGB item1, RGB item2 )
            {
                if ( item1.Red == item2.Red && item1.Green == item2.Green && item1.Blue == item2.Blue )
                    return false;
                return true;
            }

            private int red;
            private int green;
            private int blue;

            public int Red
            {
                get { return red; }
                set { red = ( value > 255 ) ? 255 : ( ( value < 0 ) ? 0 : value ); }
            }

            public int Green
            {
                get { return green; }
                set { green = ( value > 255 ) ? 255 : ( ( value < 0 ) ? 0 : value ); }
            }

            public int Blue
            {
                get { return blue; }
                set { blue = ( value > 255 ) ? 255 : ( ( value < 0 ) ? 0 : value ); }
            }

            public RGB( int R, int G, int B )
            {
                red = ( R > 255 ) ? 255 : ( ( R < 0 ) ? 0 : R );
                green = ( G > 255 ) ? 255 : ( ( G < 0 ) ? 0 : G );
                blue = ( B > 255 ) ? 255 : ( ( B < 0 ) ? 0 : B );
            }

            public override bool Equals( object obj )
            {
                if ( obj == null || GetType( ) != obj.GetType( ) ) return false;
                return this == ( RGB )obj;
            }

            public override int GetHashCode( )
            {
                return ( ( Red.GetHashCode( ) ^ Green.GetHashCode( ) ^ Blue.GetHashCode( ) ) );
            }

            public Color GetColor( )
            {
                // Alpha is always 255, so the resulting Color is opaque.
                return Color.FromArgb( Red, Green, Blue );
            }
        }

        // 把RGB转换为HSB格式
        public static HSB RGBtoHSB( int red, int green, int blue )
        {
            // Scales each channel to 0..1. V is the largest channel and W the smallest, and the
            // hue branch below depends on which channel is largest.
            double _R = red / 255d;
            double _G = green / 255d;
            double _B = blue / 255d;
            double hue = 0;

            double V = Math.Max( _R, Math.Max( _G, _B ) );
            double W = Math.Min( _R, Math.Min( _G, _B ) );

            // When all channels are equal the color is gray and has no hue, so 0 is used.
            if ( V == W )
            {
                hue = 0;
            }
            else if ( V == _R && _G >= _B )
            {
                // Red is largest and green leads blue, so hue falls in 0..60. For example,
                // (255,128,0) gives V=1, W=0 and hue = 60*0.502 ≈ 30.1.
                hue = 60 * ( _G - _B ) / ( V - W );
            }
            else if ( V == _R && _G < _B )
            {
                // Adding 360 lifts the negative angle into 300..360. For example, (255,0,128)
                // gives about 330.
                hue = 60 * ( _G - _B ) / ( V - W ) + 360;
            }
            else if ( V == _G )
            {
                // A tie between red and green is already taken by the red branches above, so this
                // branch runs only when green alone is largest.
                hue = 60 * ( _B - _R ) / ( V - W ) + 120;
            }
            else if ( V == _B )
            {
                hue = 60 * ( _R - _G ) / ( V - W ) + 240;
            }

            // Saturation is the spread between the channels relative to the maximum. Black (V=0)
            // gets 0 so that nothing is divided by zero.
            double S = ( V == 0 ) ? 0 : 1 - W / V;

            // Brightness is simply the largest scaled channel.
            return new HSB( hue, S, V );
        }

        // 把HSB转换为RGB格式
        public static RGB HSBtoRGB( double h, double s, double b )
        {
            double _R = 0, _G = 0, _B = 0;

            // With no saturation the color is a gray at level b, whatever the hue.
            if ( s == 0 )
            {
                _R = _G = _B = b;
            }
            else
            {
                // A hue of 360 is the same as 0.
                double H = h % 360 / 60;
                int I = ( int )Math.Floor( H );

                // f is the position inside the 60-degree sector. m is the lowest channel, n the
                // falling channel and k the rising channel that the sector cases assign.
                double f = H - I;
                double m = b * ( 1 - s );
                double n = b * ( 1 - s * f );
                double k = b * ( 1 - s * ( 1 - f ) );

                switch ( I )
                {
                    // Sector 0 runs from red toward yellow. For example, h=30, s=1, b=1 gives I=0,
                    // f=0.5, m=0 and k=0.5, so red is 1 and green is 0.5.
                    case 0:
                        _R = b;
                        _G = k;
                        _B = m;
                        break;
                    case 1:
                        _R = n;
                        _G = b;
                        _B = m;
                        break;
                    case 2:
                        _R = m;
                        _G = b;
                        _B = k;
                        break;
                    case 3:
                        _R = m;
                        _G = n;
                        _B = b;
                        break;
                    case 4:
                        _R = k;
                        _G = m;
                        _B = b;
                        break;
                    case 5:
                        _R = b;
                        _G = m;
                        _B = n;
                        break;
                }
            }

            // Each channel is rounded to two decimals through a string, then to the nearest int by
            // Convert.ToInt32, which rounds halves to even. So 0.5*255 = 127.5 becomes 128, and
            // the RGB constructor then clamps the result.
            return new RGB(
                 Convert.ToInt32( double.Parse( string.Format( "{0:0.00}", _R * 255 ) ) ),
                 Convert.ToInt32( double.Parse( string.Format( "{0:0.00}", _G * 255 ) ) ),
                 Convert.ToInt32( double.Parse( string.Format( "{0:0.00}", _B * 255 ) ) ) );
        }
        #endregion

        #region 图片相关

        /// <summary>
        /// A mutable bucket for GetMainColorByFilePath that keeps the first sampled color of a
        /// group and how many samples matched it.
        /// </summary>
        class ColorCount
        {
            private Color color;

            public Color Color
            {
                get { return color; }
                set { color = value; }
            }

            private int count;

            public int Count
            {
                get { return count; }
                set { count = value; }
            }
        }

        /// <summary>
        /// 获取指定图片文件背景的主要颜色
        /// </summary>
        /// <param name="filePath">图片文件路径</param>
        public static Color GetMainColorByFilePath( string filePath )
        {
            // If the file is missing, all sampling is skipped and the method falls through to the
            // default color.
            if ( File.Exists( filePath ) )
            {
                List<ColorCount> list = new List<ColorCount>( );

                Bitmap bitmap;
                using ( FileStream fs = new FileStream( filePath, FileMode.Open, FileAccess.Read ) )
                    bitmap = ( Bitmap )Image.FromStream( fs );

                // Takes roughly 60 samples per axis: a 600x300 picture steps 10 px across and 5 px
                // down. Sides shorter than 60 px give a step of 0 here, which is raised to 1
                // below.
                int wStep = bitmap.Width / 60;
                int hStep = bitmap.Height / 60;

                if ( hStep == 0 )
                    hStep = 1;
                if ( wStep == 0 )
                    wStep = 1;

                for ( int x = 0; x < bitmap.Width; x += wStep )
                {
                    for ( int y = 0; y < bitmap.Height; y += hStep )
                    {
                        // Skips the 15 px margin tested by IsNoiseColor. A picture under 30 px in
                        // either direction therefore yields no samples and ends with the default
                        // color.
                        if ( IsNoiseColor( bitmap.Width, bitmap.Height, x, y ) )
                            continue;

                        Color clr = bitmap.GetPixel( x, y );

                        // Near-white pixels are left out so that a white background cannot become
                        // the main color.
                        if ( IsAlikeWhite( clr ) )
                            continue;

                        // A pixel joins the first bucket whose stored color is within 9 of it on
                        // every channel. The bucket keeps its first color, so the groups depend on
                        // scan order.
                        ColorCount color = list.Find( delegate( ColorCount c )
                        { return ( Math.Abs( c.Color.R - clr.R ) < 10 && Math.Abs( c.Color.G - clr.G ) < 10 && Math.Abs( c.Color.B - clr.B ) < 10 ); } );
                        if ( color == null )
                        {
                            color = new ColorCount( );

                            color.Color = clr;
                            color.Count = 1;
                            list.Add( color );
                        }
                        else
                            color.Count = color.Count + 1;
                    }
                }
                bitmap.Dispose( );

                // Sorts with a Tool.Reverser comparer set up for the Count property in the DESC
                // direction, and the return below relies on that order to put the largest bucket
                // at index 0.
                Tool.Reverser<ColorCount> comparer = new Tool.Reverser<ColorCount>( typeof( ColorCount ), "Count", Tool.ReverserInfo.Direction.DESC );
                list.Sort( comparer );

                // The most frequent bucket is returned.
                if ( list.Count > 0 )
                    return list[ 0 ].Color;
            }

            // Reached when the file is missing or when every sample was either border or near
            // white.
            return SkinParam.DEFAULTMAINCOLOR;
        }

        public static bool IsDarkColor( string path, int checkHeight )
        {
            FileInfo file = new FileInfo( path );
            // Only the top checkHeight rows are checked.
            int height = checkHeight;

            if ( file.Exists )
            {
                int darkCount = 0;
                int lightCount = 0;

                Bitmap bitmap;
                using ( FileStream fs = new FileStream( path, FileMode.Open, FileAccess.Read ) )
                    bitmap = ( Bitmap )Image.FromStream( fs );

                // About 10 columns and 10 rows: a 500 px wide picture with a checkHeight of 20
                // gives x = 0, 50 .. 450 and y = 0, 2 .. 18, which is 100 samples.
                int wStep = bitmap.Width / 10;
                // A checkHeight below 10 gives 0 here, which is raised to 1 below, so every top
                // row is read.
                int hStep = height / 10;

                if ( hStep == 0 )
                    hStep = 1;
                if ( wStep == 0 )
                    wStep = 1;

                for ( int x = 0; x < bitmap.Width; x += wStep )
                {
                    // The y < bitmap.Height test keeps pictures shorter than checkHeight in range.
                    for ( int y = 0; y < height && y < bitmap.Height; y += hStep )
                    {
                        Color clr = bitmap.GetPixel( x, y );

                        if ( IsDarkColor( clr ) )
                            darkCount++;
                        else
                            lightCount++;
                    }
                }
                bitmap.Dispose( );

                // Dark must be a strict majority: a tie, including zero samples when checkHeight
                // is 0 or less, gives false.
                return ( darkCount > lightCount );
            }

            return false;
        }

        /// <summary>
        /// Only low-saturation, bright colors count as light. For example, (240,240,240) has S=0
        /// and B≈0.94 and is light, while pure yellow (255,255,0) has S=1 and counts as dark.
        /// </summary>
        public static bool IsDarkColor( Color c )
        {
            HSB hsb = ColorTool.RGBtoHSB( c.R, c.G, c.B );

            if ( hsb.Saturation < 0.2 && hsb.Brightness > 0.8 )
                return false;

            return true;
        }

        /// <summary>
        /// True for points inside the 15 px margin on any edge. The right and bottom tests use
        /// greater-than, so x = w - 15 itself is kept.
        /// </summary>
        public static bool IsNoiseColor( int w, int h, int x, int y )
        {
            int noise = 15;

            if ( x < noise || x > w - noise || y < noise || y > h - noise )
                return true;

            return false;
        }

        /// <summary>
        /// 接近白色的颜色
        /// </summary>
        /// <param name="c">要监测的颜色</param>
        static bool IsAlikeWhite( Color c )
        {
            // Every channel must be within 9 of 255, that is, in 246..255.
            int p = 10;

            return ( Math.Abs( 255 - c.R ) < p && Math.Abs( 255 - c.G ) < p && Math.Abs( 255 - c.B ) < p );
        }
        #endregion
    }
}
