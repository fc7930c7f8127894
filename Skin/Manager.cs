/*
 * Finds, deletes and writes skin folders under Tool.RootPath. Load walks the skin folder and then
 * its optional user folder, turning each subfolder that has a config.xml into a SkinParam through
 * SkinParam.Load. Del looks for an ID in the same two places, and Save writes a SkinParam's fields
 * to config.xml in its SkinPath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text;
using Common;

namespace Skin
{
    /// <summary>
    /// 管理皮肤
    /// </summary>
    public class Manager
    {
        /// <summary>
        /// 获取皮肤
        /// </summary>
        /// <returns>皮肤列表</returns>
        public static List<SkinParam> Load()
        {
            List<SkinParam> list = new List<SkinParam>( );

            // Built-in skins are added first and user skins after them. The user folder itself is
            // also listed here, but it is added only if it has its own config.xml.
            AddSkinsToList( Directory.GetDirectories( Tool.RootPath + "skin" ), ref list );
            // The user folder is optional, but the skin folder is not: GetDirectories above throws
            // if it is absent.
            if ( Directory.Exists( Tool.RootPath + "skin/user" ) )
                AddSkinsToList( Directory.GetDirectories( Tool.RootPath + "skin/user" ), ref list );

            return list;
        }

        /// <summary>
        /// 添加皮肤
        /// </summary>
        /// <param name="folders">文件夹列表</param>
        /// <param name="list">皮肤列表</param>
        private static void AddSkinsToList( string[ ] folders, ref List<SkinParam> list )
        {
            foreach ( string path in folders )
            {
                if ( File.Exists( Tool.CombinePath( path, "config.xml" ) ) )
                {
                    // The ID keeps the leading separator: a folder ending in /skin/blue gives
                    // /blue.
                    string skinID = path.Substring( path.LastIndexOf( Path.DirectorySeparatorChar ) );

                    SkinParam param = new SkinParam( );

                    // The SkinParam is filled from the folder ID alone; the full path is not
                    // passed on.
                    param.Load( skinID );

                    list.Add( param );
                }
            }
        }

        /// <summary>
        /// 删除皮肤
        /// </summary>
        /// <param name="skinID">皮肤ID</param>
        /// <returns>删除是否成功</returns>
        public static bool Del( string skinID )
        {
            // Looks for the ID under skin first, then under skin/user, in the same order as Load.
            string skinPath = Tool.RootPath + "skin/" + skinID;
            if ( !Directory.Exists( skinPath ) )
                skinPath = Tool.RootPath + "skin/user/" + skinID;
            if ( !Directory.Exists( skinPath ) )
                return false;

            // The recursive delete removes the folder and everything in it. Exceptions it raises
            // propagate instead of returning false.
            Directory.Delete( skinPath, true );

            return true;
        }

        /// <summary>
        /// 保存参数
        /// </summary>
        /// <param name="skin">参数对象</param>
        /// <returns>保存是否成功</returns>
        public static bool Save( SkinParam skin )
        {
            try
            {
                StringBuilder sb = new StringBuilder( );

                // Builds the XML by hand. Text fields pass through SecurityElement.Escape, so &,
                // <, > and quotes are written as entities, while MainColor is written exactly as
                // Tool.ColorToString returns it.
                sb.Append( "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<Param>\r\n" );
                sb.Append( "<Name>" + SecurityElement.Escape( skin.Name ) + "</Name>\r\n" );
                sb.Append( "<SkinID>" + SecurityElement.Escape( skin.SkinID ) + "</SkinID>\r\n" );
                sb.Append( "<SmallImage>" + SecurityElement.Escape( skin.SmallImage ) + "</SmallImage>\r\n" );
                sb.Append( "<MainColor>" + Tool.ColorToString( skin.MainColor ) + "</MainColor>\r\n" );
                sb.Append( "<BackgroundImage>" + SecurityElement.Escape( skin.BackgroundImage ) + "</BackgroundImage>\r\n" );
                sb.Append( "</Param>" );

                if ( !Directory.Exists( skin.SkinPath ) )
                    Directory.CreateDirectory( skin.SkinPath );

                // FileMode.Create overwrites any existing config.xml, and StreamWriter's default
                // UTF-8 encoding matches the declaration written above.
                FileStream fs = new FileStream( skin.SkinPath + "/config.xml", FileMode.Create, FileAccess.Write );
                using ( StreamWriter sw = new StreamWriter( fs ) )
                    sw.Write( sb.ToString( ) );

                return true;
            }
            catch
            {
                // Any failure while writing returns false instead of throwing; the writer and
                // the file are closed first.
                return false;
            }
        }
    }
}
