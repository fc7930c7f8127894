/*
 * Runs each part once from the console against the files beside the program. It makes the database
 * from DataBase.sql when the file named in the settings is absent, adds a category and a novel,
 * saves a bookmark and reads it back, lists the skins, fetches the scroll text and sends both
 * statistics calls. Every part reads the one SoftConfig instance, so DataBasePath, ServerUrl and
 * OfficialSite must be set in SoftConfig.xml before running.
 */
using System;
using System.Data;
using System.IO;
using Common;
using CommunicateToServer;
using Skin;

namespace Example
{
    /// <summary>
    /// Goes once through the parts: the novel library, a bookmark, the skins and the two calls to
    /// the official site named in SoftConfig.xml.
    /// Example.exe [novel name] [novel file path]
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // With no arguments a fixed name and path are used, so repeated runs hit the same
            // novel row.
            string name = args.Length > 0 ? args[0] : "Example";
            string filePath = args.Length > 1 ? args[1] : "/books/example.txt";
            SoftConfig config = SoftConfig.GetInstance();

            // RootPath already ends with a separator, so DataBasePath is a name inside the program
            // folder.
            if (!File.Exists(Tool.RootPath + config.DataBasePath))
            {
                DataBase.SqliteHelper.ExecuteNonQuery(File.ReadAllText(Tool.RootPath + "DataBase.sql"));
                Console.WriteLine("New database " + config.DataBasePath + " made from DataBase.sql");
            }

            int classID;
            new Novel.NovelClass { Name = "Examples" }.Add(out classID);
            Novel.Novel novel = new Novel.Novel { NovelClass = classID, Name = name, FilePath = filePath, Bookmark = "" };
            int novelID;
            // Add is expected to return false and an ID of 0 when the file path is already stored,
            // so the ID is read back by path to cover both a new and an existing novel.
            bool added = novel.Add(out novelID);
            novel.ID = Novel.Novel.GetIDByFilePath(filePath);
            Console.WriteLine((added ? "Novel added: " : "Novel already in the library: ") + novel.ID);
            Console.WriteLine("Categories:");
            foreach (DataRow row in Novel.NovelClass.List().Rows)
                Console.WriteLine("  " + row["id"] + " " + row["name"]);
            Console.WriteLine("Novels, last read first:");
            foreach (DataRow row in Novel.Novel.List(0).Rows)
                Console.WriteLine("  " + row["id"] + " " + row["name"] + " (category " + row["novelClass"] + ") " + row["filePath"]);

            Novel.Bookmark bookmark = new Novel.Bookmark { NovelID = novel.ID };
            string err = "";
            // The && skips adding the item when no bookmark file could be made; err receives the
            // reason when adding fails.
            bool saved = bookmark.NewBookmark() && bookmark.AddBookmarkItem(ref err, new Novel.Bookmark.BookmarkItem { Name = "Chapter 1", LastReadPosition = 100, Time = DateTime.Now, Depict = "The <first> page" });
            // NewBookmark stores the file's path on the novel row, so the row is read again to get
            // it into novel.Bookmark.
            novel.ReadOne();
            Console.WriteLine("Bookmark file " + novel.Bookmark + (saved ? " saved" : " not saved: " + err));
            // A second object loads the file by path alone, showing the item, angle brackets
            // included, survived the write.
            Novel.Bookmark loaded = new Novel.Bookmark { BookmarkPath = novel.Bookmark };
            loaded.Load();
            foreach (Novel.Bookmark.BookmarkItem item in loaded.Bookmarks)
                Console.WriteLine("  " + item.Name + " at " + item.LastReadPosition + ", " + item.Time + ": " + item.Depict);

            Console.WriteLine("Skins:");
            foreach (SkinParam skin in Manager.Load())
                Console.WriteLine("  " + skin.SkinID + " " + skin.Name + " main colour " + Tool.ColorToString(skin.MainColor));
            SkinParam current = SkinParam.GetInstance();
            Console.WriteLine("Current skin " + current.SkinID + ", main colour " + Tool.ColorToString(current.MainColor) + ", line colour " + Tool.ColorToString(current.LineColor));

            Console.WriteLine("Scroll text from " + config.ServerUrl + ":");
            foreach (ScrollText.Line line in ScrollText.GetLines())
                Console.WriteLine("  " + line.Text + " " + line.Url + " " + line.ForeColor.Name);

            StatisticsInfo info = new StatisticsInfo();
            // SubmitInfo sends the setup report while SSI is false; SubmitUseInfo sends at most
            // one use report per calendar day, judged by LST.
            info.SubmitInfo();
            info.SubmitUseInfo();
            Console.WriteLine("Statistics sent to " + config.OfficialSite + ": SSI=" + config.SSI + " LST=" + config.LST);
        }
    }
}
