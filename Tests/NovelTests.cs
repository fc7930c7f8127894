/*
 * Exercises the novel library against a real SQLite file: novels, categories, download tasks, the
 * SqliteHelper queries and bookmark files under bookmark/. The constructor deletes the database
 * named in SoftConfig, rebuilds it from DataBase.sql and removes the bookmark folder, so every
 * test starts with empty tables and no bookmark files, which relies on tests running one at a
 * time. AddNovel and AddClass assert that their insert succeeded and return the new ID; novels get
 * the path /books/name.txt, which later lookups use.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Common;
using DataBase;
using Xunit;

public class NovelTests
{
    public NovelTests()
    {
        string db = Tool.RootPath + SoftConfig.GetInstance().DataBasePath;
        if (File.Exists(db))
            File.Delete(db);
        SqliteHelper.ExecuteNonQuery(File.ReadAllText(Tool.RootPath + "DataBase.sql"));
        if (Directory.Exists(Tool.RootPath + "bookmark"))
            Directory.Delete(Tool.RootPath + "bookmark", true);
    }

    static int AddNovel(int novelClass, string name)
    {
        // An empty Bookmark means the novel has no bookmark file yet.
        Novel.Novel novel = new Novel.Novel { NovelClass = novelClass, Name = name, FilePath = "/books/" + name + ".txt", Bookmark = "" };
        int id;
        Assert.True(novel.Add(out id));
        return id;
    }

    static int AddClass(string name)
    {
        int id;
        Assert.True(new Novel.NovelClass { Name = name }.Add(out id));
        return id;
    }

    [Fact]
    public void NovelIsAddedReadUpdatedAndDeleted()
    {
        // Category 0 is the value novels receive when their category is deleted.
        int id = AddNovel(0, "a");
        int again;
        // Same file path under another name: Add refuses and gives 0, so the path is what makes a
        // novel unique.
        Assert.False(new Novel.Novel { Name = "b", FilePath = "/books/a.txt" }.Add(out again));
        Assert.Equal(0, again);
        Assert.Equal(id, Novel.Novel.GetIDByFilePath("/books/a.txt"));

        // Only ID and Name are set; the ReadOne checks below show UpdateName leaves FilePath and
        // the other columns alone.
        Novel.Novel novel = new Novel.Novel { ID = id, Name = "renamed" };
        Assert.True(novel.UpdateName());
        Assert.True(Novel.Novel.UpdateLastReadPosition(id, 1234));
        Assert.True(Novel.Novel.UpdateBookmark(id, "/x.bookmark"));
        // No category 7 exists, and the update still succeeds.
        Assert.True(Novel.Novel.UpdateNovelClass(id, 7));
        Assert.True(novel.ReadOne());
        Assert.Equal("renamed", novel.Name);
        Assert.Equal("/books/a.txt", novel.FilePath);
        Assert.Equal(1234, novel.LastReadPosition);
        Assert.Equal("/x.bookmark", novel.Bookmark);
        Assert.Equal(7, novel.NovelClass);
        Assert.True((DateTime.Now - novel.AddTime).TotalMinutes < 1);

        Assert.True(Novel.Novel.Del(id));
        // Nothing is left to delete, so the second call reports false.
        Assert.False(Novel.Novel.Del(id));
        Assert.False(new Novel.Novel { ID = id }.ReadOne());
    }

    [Fact]
    public void ListFiltersByCategoryNewestReadFirst()
    {
        int c1 = AddClass("one"), c2 = AddClass("two");
        int a = AddNovel(c1, "a"), b = AddNovel(c2, "b"), c = AddNovel(c1, "c");
        // Only a has been read, and List is expected to put it first.
        Assert.True(Novel.Novel.UpdateLastReadTime(a));
        DataTable all = Novel.Novel.List(0);
        Assert.Equal(3, all.Rows.Count);
        Assert.Equal(a, Tool.Cint(all.Rows[0]["id"]));
        DataTable one = Novel.Novel.List(c1);
        // Within category c1, a comes before c because only a has been read.
        Assert.Equal(new[] { a, c }, new[] { Tool.Cint(one.Rows[0]["id"]), Tool.Cint(one.Rows[1]["id"]) });
        Assert.Equal(b, Tool.Cint(Novel.Novel.List(c2).Rows[0]["id"]));
    }

    [Fact]
    public void CategoryIsAddedRenamedAndDeletedMovingItsNovelsToZero()
    {
        int c1 = AddClass("one"), c2 = AddClass("two");
        int a = AddNovel(c1, "a");
        // Two inserts on a fresh schema give two rows, so DataBase.sql seeds no category.
        Assert.Equal(2, Novel.NovelClass.List().Rows.Count);
        Novel.NovelClass nc = new Novel.NovelClass { ID = c2, Name = "second" };
        Assert.True(nc.UpdateName());
        nc = new Novel.NovelClass { ID = c2 };
        Assert.True(nc.ReadOne());
        Assert.Equal("second", nc.Name);

        // Deleting a category moves its novels to 0 instead of deleting them.
        Assert.True(Novel.NovelClass.Del(c1));
        Assert.False(new Novel.NovelClass { ID = c1 }.ReadOne());
        Novel.Novel novel = new Novel.Novel { ID = a };
        novel.ReadOne();
        Assert.Equal(0, novel.NovelClass);
        Assert.Empty(Novel.Novel.List(c1).Rows);
    }

    static DataRow Task(int id)
    {
        // Reads the raw row to check columns that DownloadTask exposes no getter for.
        return SqliteHelper.ExecuteDataRow("select * from T_DownloadTask where id=@id", new SQLiteParameter("@id", id));
    }

    [Fact]
    public void DownloadTaskGoesThroughItsStates()
    {
        int id = DownloadTask.Add("r", "http://x/a.txt", "http://x/", "/tmp", "", false, 0, false, DateTime.Now);
        // The second task is the one List(1) returns while List(0) returns both, and later
        // IsFinished adds the first to List(1), so 1 lists finished tasks.
        int done = DownloadTask.Add("r", "http://x/b.txt", "", "/tmp", "b.txt", true, 100, false, DateTime.Now);
        Assert.Equal(2, DownloadTask.List(0).Rows.Count);
        DataTable finished = DownloadTask.List(1);
        Assert.Single(finished.Rows);
        Assert.Equal(done, Tool.Cint(finished.Rows[0]["id"]));

        // 42.5 is exact in binary, so the float read back as a double compares equal.
        Assert.True(DownloadTask.Pause(id, 42.5f, 300));
        // 5000000000 is beyond int range, so the size column must hold 64-bit values.
        Assert.True(DownloadTask.UpdateSize(id, 5000000000L));
        Assert.True(DownloadTask.UpdateFileName(id, "a.txt"));
        Assert.True(new DownloadTask().ToDustbin(id, true));
        DataRow row = Task(id);
        Assert.Equal(42.5, Convert.ToDouble(row["percent"]));
        Assert.Equal(5000000000L, Convert.ToInt64(row["size"]));
        Assert.Equal(true, row["isDeleted"]);

        // IsFinished replaces the file name and stamps a finished time.
        Assert.True(DownloadTask.IsFinished(id, "a2.txt", true, 400));
        Assert.Equal(2, DownloadTask.List(1).Rows.Count);
        row = Task(id);
        Assert.Equal("a2.txt", row["fileName"]);
        Assert.IsType<DateTime>(row["finishedTime"]);

        // DownloadAgain is expected to clear both flags and set the finished time back to NULL.
        Assert.True(DownloadTask.DownloadAgain(id));
        row = Task(id);
        Assert.Equal(false, row["isFinished"]);
        Assert.Equal(false, row["isDeleted"]);
        Assert.Equal(DBNull.Value, row["finishedTime"]);

        Assert.True(DownloadTask.Del(id));
        Assert.False(DownloadTask.Del(id));
        // Only the other task remains.
        Assert.Single(DownloadTask.List(0).Rows);
    }

    [Fact]
    public void SqliteHelperReadsRowsScalarsAndPages()
    {
        for (int i = 1; i <= 5; i++)
            AddClass("c" + i);
        // No matching row gives null rather than an exception.
        Assert.Null(SqliteHelper.ExecuteDataRow("select * from T_NovelClass where id=99"));
        // SQLite returns count(*) as a 64-bit integer, hence 5L.
        Assert.Equal(5L, SqliteHelper.ExecuteScalar("select count(*) from T_NovelClass"));
        // The reader must be disposed before the next command uses the database.
        using (SQLiteDataReader reader = SqliteHelper.ExecuteReader("select name from T_NovelClass where id>@id order by id", new SQLiteParameter("@id", 3)))
        {
            Assert.True(reader.Read());
            Assert.Equal("c4", reader.GetString(0));
        }

        int count = -1;
        // Rows with id > 1 are c2 to c5, so count is 4; page 2 of size 2 is the third and fourth
        // of those rows, c4 and c5.
        DataTable page = SqliteHelper.ExecutePager(ref count, 2, 2, "select * from T_NovelClass where id>@id order by id", "select count(*) from T_NovelClass where id>@id", new SQLiteParameter("@id", 1)).Tables["result"];
        Assert.Equal(4, count);
        Assert.Equal(new[] { "c4", "c5" }, new[] { page.Rows[0]["name"], page.Rows[1]["name"] });
        count = 99;
        // With no count query the count stays as passed, 99; page 3 of size 2 over c1 to c5 holds
        // only c5.
        page = SqliteHelper.ExecutePager(ref count, 3, 2, "select * from T_NovelClass order by id", null).Tables["result"];
        Assert.Equal(99, count);
        Assert.Equal("c5", Assert.Single(page.Rows.Cast<DataRow>())["name"]);
    }

    static Novel.Bookmark.BookmarkItem Item(string name, int position, string depict)
    {
        return new Novel.Bookmark.BookmarkItem { Name = name, LastReadPosition = position, Depict = depict, Time = DateTime.Now };
    }

    [Fact]
    public void BookmarkItemsAreSavedAndLoadedBack()
    {
        int id = AddNovel(0, "a");
        Novel.Bookmark bookmark = new Novel.Bookmark { NovelID = id };
        Assert.True(bookmark.NewBookmark());
        string err = "";
        // Ampersands and angle brackets check that names and descriptions survive the XML round
        // trip.
        Assert.True(bookmark.AddBookmarkItem(ref err, Item("first & <one>", 10, "<p>one & two</p>")));
        Assert.True(bookmark.AddBookmarkItem(ref err, Item("second", 20, "")));

        Novel.Novel novel = new Novel.Novel { ID = id };
        novel.ReadOne();
        // The file name is the novel name, an underscore, the ID and .bookmark, relative to the
        // bookmark folder.
        Assert.Equal("/a_" + id + ".bookmark", novel.Bookmark);
        Novel.Bookmark loaded = new Novel.Bookmark { BookmarkPath = novel.Bookmark };
        loaded.Load();
        Assert.Equal(2, loaded.Bookmarks.Count);
        Novel.Bookmark.BookmarkItem first = loaded.GetBookmarkItem(loaded.Bookmarks[0].ID);
        Assert.Equal("first & <one>", first.Name);
        Assert.Equal(10, first.LastReadPosition);
        Assert.Equal("<p>one & two</p>", first.Depict);
        Assert.True((DateTime.Now - first.Time).TotalMinutes < 1);
        Assert.Equal(20, loaded.Bookmarks[1].LastReadPosition);
        // An unknown ID gives null.
        Assert.Null(loaded.GetBookmarkItem("none"));
        // IDs stay the same when a later item is added and the file is written again.
        Assert.True(bookmark.AddBookmarkItem(ref err, Item("third", 30, "")));
        loaded.Load();
        Assert.Equal("first & <one>", loaded.GetBookmarkItem(first.ID).Name);

        // A new bookmark file for the same novel does not reuse the old one.
        Assert.True(new Novel.Bookmark { NovelID = id }.NewBookmark());
        novel.ReadOne();
        // A 1 is appended after the ID; with ID 5 this gives /a_51.bookmark.
        Assert.Equal("/a_" + id + "1.bookmark", novel.Bookmark);
    }

    [Fact]
    public void BookmarkFileWithTheOldTagStillLoads()
    {
        Directory.CreateDirectory(Tool.RootPath + "bookmark");
        // The old element name LastReddPosition is still read, and an empty Time is accepted.
        File.WriteAllText(Tool.RootPath + "bookmark/old.bookmark", "<Bookmarks><BookmarkItem><ID>1</ID><Name>n</Name><LastReddPosition>77</LastReddPosition><Time></Time><Depict>d</Depict></BookmarkItem></Bookmarks>");
        Novel.Bookmark bookmark = new Novel.Bookmark { BookmarkPath = "/old.bookmark" };
        bookmark.Load();
        Assert.Equal(77, bookmark.GetBookmarkItem("1").LastReadPosition);
    }

    [Fact]
    public void AddBookmarkItemFailsWithoutABookmarkFile()
    {
        int id = AddNovel(0, "a");
        Assert.True(new Novel.Bookmark { NovelID = id }.NewBookmark());
        string err = "";
        // A fresh object for the novel is expected to fail and leave a message in err.
        Assert.False(new Novel.Bookmark { NovelID = id }.AddBookmarkItem(ref err, Item("x", 1, "")));
        Assert.NotEqual("", err);
        // An ID with no novel row fails as well.
        Assert.False(new Novel.Bookmark { NovelID = id + 1 }.AddBookmarkItem(ref err, Item("x", 1, "")));

        // A file that can't be read whole is not written over.
        string broken = "<Bookmarks><BookmarkItem><ID>1</ID><Name>n</Name><LastReadPosition>1</LastReadPosition><Time></Time><Depict>d</Depict></BookmarkItem><BookmarkItem><ID>2</ID></BookmarkItem></Bookmarks>";
        Directory.CreateDirectory(Tool.RootPath + "bookmark");
        File.WriteAllText(Tool.RootPath + "bookmark/broken.bookmark", broken);
        Assert.True(Novel.Novel.UpdateBookmark(id, "/broken.bookmark"));
        Assert.False(new Novel.Bookmark { NovelID = id }.AddBookmarkItem(ref err, Item("x", 1, "")));
        Assert.Equal(broken, File.ReadAllText(Tool.RootPath + "bookmark/broken.bookmark"));
    }
}
